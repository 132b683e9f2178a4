/*
 * Wraps UnityWebRequest GET, POST and DELETE calls as coroutines or Tasks that report through
 * callbacks. Each request builder sends its request as soon as it is created. Callers then poll
 * isDone, once per frame for coroutines and every 100 ms for Tasks, while reporting download or
 * upload progress. Finally a result handler chooses between onSuccess and onError, calls
 * onComplete and, except in ManageResultResponce, disposes the request. Authorized builders add a
 * Basic Authorization header built from a constant. Handlers differ in how they read the body: as
 * a raw DownloadHandler, as a RequestBody<T> wrapper whose data must be non-null, directly as T,
 * or as a ResponseBody<T> judged by its status field.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace LanteMex.Utilities.Web {
    public class WebUtilities {
        /// <summary>
        /// Appended after "Basic " in the Authorization header; every authorized request sends the
        /// same value.
        /// </summary>
        private const string BASIC_SEED = "BASIC_AUTH_TOKEN_PLACEHOLDER";

        /// <summary>
        /// Unauthenticated GET that hands the raw DownloadHandler to onSuccess.
        /// </summary>
        public static IEnumerator MakeSimpleGetRequest(string link, Action<DownloadHandler> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = UnauthorizedGetUnityWebRequest(link);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        /// <summary>
        /// Expects a body shaped as RequestBody&lt;T&gt;; onSuccess receives only its data member,
        /// and a body with no data fails as "Error parsing json".
        /// </summary>
        public static IEnumerator MakeSimpleDataRequest<T>(string link, Action<T> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = UnauthorizedGetUnityWebRequest(link);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult<T>(unityWebRequest, onSuccess, onError, onComplete);
        }

        /// <summary>
        /// Authenticated GET whose body is tried against three response shapes in order, moving on
        /// only when the previous attempt throws. The shapes are a user-name login, a seat-number
        /// login and a bare status/code reply. Both login shapes become one LoginAllData so
        /// onSuccess sees a single type. Transport and HTTP errors skip all parsing and go to
        /// onServerError, which serves as MakeGetRequest's onError.
        /// </summary>
        public static IEnumerator MakeLoginRequest(string url, Action<LoginResponse<LoginAllData>> onSuccess, Action<string> onLoginByResponceCode, Action<string> onLoginError = null, Action<string> onServerError = null, Action onComplete = null, Action<float> actionOnProgress = null) {

            yield return MakeGetRequest(url,
                            (DownloadHandler dh) => {

                                TesterLogger.Log(dh.text, "green");
                                // if was login by [Username]
                                try {

                                    LoginResponse<LoginData> loginData_loginByUserName = JsonUtility.FromJson<LoginResponse<LoginData>>(dh.text);

                                    LoginAllData loginAllData = new LoginAllData(loginData_loginByUserName.data);
                                    LoginResponse<LoginAllData> loginResponseWithAllData = new LoginResponse<LoginAllData> {
                                        status = loginData_loginByUserName.status,
                                        code = loginData_loginByUserName.code,
                                        message = loginData_loginByUserName.message,
                                        data = loginAllData
                                    };
                                    onSuccess?.Invoke(loginResponseWithAllData);
                                }
                                catch (Exception loginDataException) {
                                    TesterLogger.LogError(loginDataException.Message, "red");
                                    // if Login by [SeatNumber]
                                    try {
                                        // Reached only when reading the user-name shape, or
                                        // building LoginAllData from it, threw.
                                        LoginResponse<LoginSeatData> loginData_loginBySeat = JsonUtility.FromJson<LoginResponse<LoginSeatData>>(dh.text);
                                        LoginAllData loginAllData = new LoginAllData(loginData_loginBySeat.data);
                                        LoginResponse<LoginAllData> loginResponseWithAllData = new LoginResponse<LoginAllData> {
                                            status = loginData_loginBySeat.status,
                                            code = loginData_loginBySeat.code,
                                            message = loginData_loginBySeat.message,
                                            data = loginAllData
                                        };
                                        onSuccess?.Invoke(loginResponseWithAllData);
                                    }
                                    catch {
                                        try {                                       
                                            // A success status with one of the two known codes is
                                            // forwarded as that code string; any other parsed
                                            // reply sends its message to onLoginError.
                                            LoginResponseWithouData r = JsonUtility.FromJson<LoginResponseWithouData>(dh.text);
                                            if (r != null && r.status == "success" && r.code == "ASSET_MANAGMENT") {
                                                onLoginByResponceCode?.Invoke("ASSET_MANAGMENT");
                                            }
                                            else if (r != null && r.status == "success" && r.code == "EXAMEVERSE_USER") {
                                                onLoginByResponceCode?.Invoke("EXAMEVERSE_USER");
                                            }
                                            else {
                                                onLoginError?.Invoke(r.message);
                                            }
                                        }
                                        catch (Exception e) {
                                            // Any exception in this last attempt reports the
                                            // generic "Error" and logs the exception message.
                                            onServerError?.Invoke("Error");
                                            TesterLogger.LogInfo(e.Message);
                                        }
                                    }
                                }
                            }, onServerError,
                            onComplete, actionOnProgress);
        }

        public static IEnumerator MakeGetRequest(string url, Action<DownloadHandler> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = AuthorizedGetUnityWebRequest(url);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        /// <summary>
        /// Parses the whole body directly as T, not as a wrapper; a null result or a parse
        /// exception becomes "Error parsing json".
        /// </summary>
        public static IEnumerator MakeGetDataRequest<T>(string url, Action<T> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) where T : class {
            UnityWebRequest unityWebRequest = AuthorizedGetUnityWebRequest(url);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageGenericResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static IEnumerator DownloadFileFromLink(string link, Action<DownloadHandler> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {

            UnityWebRequest unityWebRequest = UnauthorizedGetUnityWebRequest(link);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, (DownloadHandler downloadHandler) => {
                    string userPath = AppManager.Instance._UserPath;
                    string[] linkList = link.Split('/');
                    // The file is named after the link's last '/'-separated segment, so
                    // ".../files/config.xml" is saved as config.xml under the user path. It is
                    // written before onSuccess runs.
                    File.WriteAllText(Path.Combine(userPath, linkList[linkList.Length - 1]), downloadHandler.text);
                    onSuccess?.Invoke(downloadHandler);
                },
                onError, onComplete);
            // One extra frame passes after the callbacks before the coroutine ends.
            yield return null;
        }

        public static IEnumerator LoadFileFromLink(string link, Action<byte[]> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = UnauthorizedGetUnityWebRequest(link);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            // Only the byte array is passed on; the request is disposed once the callbacks return.
            ManageResult(unityWebRequest, (DownloadHandler downloadHandler) => { onSuccess?.Invoke(downloadHandler.data); },
                onError, onComplete);
            yield return null;
        }

        #region AWAIT

        /// <summary>
        /// Makes the GET request with Authorization header
        /// </summary>
        public static async Task AsyncMakeGetRequest(string url, Action<DownloadHandler> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {

            UnityWebRequest unityWebRequest = AuthorizedGetUnityWebRequest(url);

            // Polls every 100 ms with Task.Delay instead of once per frame.
            await AsyncWaitForResult(unityWebRequest, actionOnProgress);

            ManageResult(unityWebRequest, onSuccess, onError, onComplete);

            return;
        }

        public static async Task AsyncMakeGetDataRequest<T>(string url, Action<T> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) where T : class {
            UnityWebRequest unityWebRequest = AuthorizedGetUnityWebRequest(url);
            await AsyncWaitForResult(unityWebRequest, actionOnProgress);
            ManageGenericResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        /// <summary>
        /// Task form of LoadFileFromLink, without the extra trailing frame.
        /// </summary>
        public static async Task AsyncGetFileBytes(string link, Action<byte[]> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = UnauthorizedGetUnityWebRequest(link);
            await AsyncWaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, (DownloadHandler downloadHandler) => { onSuccess?.Invoke(downloadHandler.data); },
                onError, onComplete);
        }

        #endregion AWAIT

        public static IEnumerator MakeSimplePostRequest(string link,
            string bodyJsonString,
            Action<DownloadHandler> onSuccess,
            Action<string> onError = null,
            Action onComplete = null,
            Action<float> actionOnProgress = null) {
            // The string body is sent as application/json with no Authorization header.
            UnityWebRequest unityWebRequest = UnauthorizedPostUnityWebRequest(link, bodyJsonString, "application/json");
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static async Task AsyncMakeSimplePostRequest(string link,
            string bodyJsonString,
            Action<DownloadHandler> onSuccess,
            Action<string> onError = null,
            Action onComplete = null,
            Action<float> actionOnProgress = null) {

            UnityWebRequest unityWebRequest = UnauthorizedPostUnityWebRequest(link, bodyJsonString, "application/json");
            await AsyncWaitForResult(unityWebRequest, actionOnProgress);

            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static IEnumerator MakePostRequest(string link, WWWForm form, Action<DownloadHandler> onSuccess,
            Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = AuthorizedPostUnityWebRequest(link, form);
            // Reports uploadProgress and, unlike WaitForResult, keeps waiting through a connection
            // error until isDone.
            yield return WaitForUploadResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static IEnumerator MakeGenericPostRequest<T>(string link, WWWForm form, Action<T> onSuccess,
            Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = AuthorizedPostUnityWebRequest(link, form);
            yield return WaitForUploadResult(unityWebRequest, actionOnProgress);
            // Reads the body as a RequestBody<T> wrapper, while AsyncMakeGenericPostRequest parses
            // it directly as T, so the same T needs a different response shape in each method.
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static async Task AsyncMakeGenericPostRequest<T>(string link, WWWForm form, Action<T> onSuccess,
            Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) where T : class {
            UnityWebRequest unityWebRequest = AuthorizedPostUnityWebRequest(link, form);
            await AsyncWaitForUploadResult(unityWebRequest, actionOnProgress);
            ManageGenericResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static async Task AsyncMakePostRequest<T>(string link, Action<ResponseBody<T>> onSuccess,
            Action<ResponseBody<T>> onError, Action onComplete = null, Action<float> actionOnProgress = null) where T : class {
            // Posts an empty form; success or failure is decided by the body's status field rather
            // than by the transport result.
            UnityWebRequest unityWebRequest = AuthorizedPostUnityWebRequest(link, new WWWForm());
            await AsyncWaitForUploadResult(unityWebRequest, actionOnProgress);
            ManageResultResponce(unityWebRequest, onSuccess, onError, onComplete);
        }

        public static IEnumerator MakeDeleteRequest(string link, Action<DownloadHandler> onSuccess, Action<string> onError = null, Action onComplete = null, Action<float> actionOnProgress = null) {
            UnityWebRequest unityWebRequest = AuthorizedDeleteUnityWebRequest(link);
            yield return WaitForResult(unityWebRequest, actionOnProgress);
            ManageResult(unityWebRequest, onSuccess, onError, onComplete);
        }

        private static UnityWebRequest AuthorizedGetUnityWebRequest(string link) {
            UnityWebRequest unityWebRequest = UnityWebRequest.Get(link);
            unityWebRequest.SetRequestHeader("Authorization", "Basic " + BASIC_SEED);
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            // Sending here means the request is already in flight when it is returned, so callers
            // only wait on isDone.
            unityWebRequest.SendWebRequest();
            return unityWebRequest;
        }

        private static UnityWebRequest UnauthorizedGetUnityWebRequest(string link) {
            UnityWebRequest unityWebRequest = UnityWebRequest.Get(link);
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            unityWebRequest.SendWebRequest();
            return unityWebRequest;
        }

        private static UnityWebRequest AuthorizedDeleteUnityWebRequest(string link) {
            UnityWebRequest unityWebRequest = UnityWebRequest.Delete(link);
            unityWebRequest.SetRequestHeader("Authorization", "Basic " + BASIC_SEED);
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            unityWebRequest.SendWebRequest();

            return unityWebRequest;
        }

        private static UnityWebRequest AuthorizedPostUnityWebRequest(string link, WWWForm form) {
            UnityWebRequest unityWebRequest = UnityWebRequest.Post(link, form);
            unityWebRequest.SetRequestHeader("Authorization", "Basic " + BASIC_SEED);
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            unityWebRequest.SendWebRequest();
            return unityWebRequest;
        }

        private static UnityWebRequest UnauthorizedPostUnityWebRequest(string link, string postData, string contentType) {
            UnityWebRequest unityWebRequest = UnityWebRequest.Post(link, postData, contentType);
            unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            unityWebRequest.SendWebRequest();
            return unityWebRequest;
        }

        private static IEnumerator WaitForResult(UnityWebRequest unityWebRequest, Action<float> actionOnProgress) {
            while(!unityWebRequest.isDone) {
                // Ends the wait early; ManageResult still sees ConnectionError and routes the
                // request to onError.
                if(unityWebRequest.result == UnityWebRequest.Result.ConnectionError) {
                    yield break;
                }
                actionOnProgress?.Invoke(unityWebRequest.downloadProgress);
                yield return null;
            }
        }

        private static IEnumerator WaitForUploadResult(UnityWebRequest unityWebRequest, Action<float> actionOnProgress) {
            while(!unityWebRequest.isDone) {
                actionOnProgress?.Invoke(unityWebRequest.uploadProgress);
                yield return null;
            }
        }

        private static async Task AsyncWaitForUploadResult(UnityWebRequest unityWebRequest, Action<float> actionOnProgress) {
            while(!unityWebRequest.isDone) {
                actionOnProgress?.Invoke(unityWebRequest.uploadProgress);
                // Progress is reported at the same 100 ms rate as the polling.
                await Task.Delay(100);
            }
        }

        private static async Task AsyncWaitForResult(UnityWebRequest unityWebRequest, Action<float> actionOnProgress) {
            while(!unityWebRequest.isDone) {
                actionOnProgress?.Invoke(unityWebRequest.downloadProgress);
                await Task.Delay(100);
            }
        }

        private static void ManageResult(UnityWebRequest unityWebRequest, Action<DownloadHandler> onSuccess, Action<string> onError, Action onComplete) {


            // ProtocolError covers HTTP error status codes, for example 404 or 500.
            bool hasError = (unityWebRequest.result == UnityWebRequest.Result.ConnectionError || unityWebRequest.result == UnityWebRequest.Result.ProtocolError);
            if(hasError) {
                onError?.Invoke(unityWebRequest.error);
            }
            else {
                onSuccess?.Invoke(unityWebRequest.downloadHandler);
            }

            onComplete?.Invoke();
            // Disposal comes after both callbacks, so a DownloadHandler given to onSuccess should
            // be read during that call.
            unityWebRequest.Dispose();
        }


        private static void ManageResult<T>(UnityWebRequest unityWebRequest, Action<T> onSuccess, Action<string> onError, Action onComplete) {
            bool hasError = (unityWebRequest.result == UnityWebRequest.Result.ConnectionError || unityWebRequest.result == UnityWebRequest.Result.ProtocolError);
            if(hasError) {
                onError?.Invoke(unityWebRequest.error);

            }
            else {
                RequestBody<T> responseBody = null;
                try {
                    responseBody = JsonUtility.FromJson<RequestBody<T>>(unityWebRequest.downloadHandler.text);
                    // A body that parses but has no data is pushed into the catch, so it fails
                    // with the same message as invalid JSON.
                    if(responseBody.data == null) {
                        throw new Exception();
                    }
                }
                catch {
                    responseBody = null;
                }

                if(responseBody != null) {
                    onSuccess?.Invoke(responseBody.data);
                }
                else {
                    onError?.Invoke("Error parsing json");
                }

            }
            onComplete?.Invoke();
            unityWebRequest.Dispose();
        }

        private static void ManageGenericResult<T>(UnityWebRequest unityWebRequest, Action<T> onSuccess, Action<string> onError, Action onComplete) where T : class {

            bool hasError = (unityWebRequest.result == UnityWebRequest.Result.ConnectionError || unityWebRequest.result == UnityWebRequest.Result.ProtocolError);
            if(hasError) {
                onError?.Invoke(unityWebRequest.error);
            }
            else {
                T jsonData = null;
                try {
                    // A parse exception and a null result are treated alike.
                    jsonData = JsonUtility.FromJson<T>(unityWebRequest.downloadHandler.text);
                }
                catch {
                    jsonData = null;
                }

                if(jsonData != null) {
                    onSuccess?.Invoke(jsonData);
                }
                else {
                    onError?.Invoke("Error parsing json");
                }

            }
            onComplete?.Invoke();
            unityWebRequest.Dispose();
        }

        private static void ManageResultResponce<T>(UnityWebRequest unityWebRequest, Action<ResponseBody<T>> onSuccess, Action<ResponseBody<T>> onError, Action onComplete) where T : class {

            ResponseBody<T> responseBody;

            try {
                // The body is parsed without first checking the transport result.
                responseBody = JsonUtility.FromJson<ResponseBody<T>>(unityWebRequest.downloadHandler.text);
            }
            catch {
                responseBody = null;
            }
            if(responseBody != null) {
                // Status 1 means success and 0 a reported failure; any other value also goes to
                // onError and is logged as well.
                if(responseBody.status == 1) {
                    onSuccess?.Invoke(responseBody);
                }
                else if(responseBody.status == 0) {
                    onError?.Invoke(responseBody);
                }

                else {
                    onError?.Invoke(responseBody);
                    TesterLogger.LogError("Unexpected status: " + responseBody.status, "red");
                }
            }
            else {
                // For example, an unparsable 500 reply yields status 500 and the request's error
                // text as the message, so status here can be an HTTP code rather than 0 or 1.
                onError?.Invoke(new ResponseBody<T> { status = (int)unityWebRequest.responseCode, message = unityWebRequest.error });
            }
            onComplete?.Invoke();
        }

        private T GetObject<T>(params object[] lstArgument) {
            return (T)Activator.CreateInstance(typeof(T), lstArgument);
        }
    }
}
