/*
 * Signs the device in against a license server and routes the result into the app.
 * InitializeFeature loads the saved credentials and server choice, and Login sends them as query
 * parameters. The response then sets the license type and expiry and decides whether the lobby
 * opens. Without internet, or after a server error, it falls back to the stored expiry and license
 * type. Seat licenses keep a coroutine that repeats the login every ten minutes, and Logout clears
 * the stored credentials and ends that loop.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Net;
using System;
using LanteMex;
using LanteMex.Utilities.Web;
using LanteMex.Scheduling.Coroutines;
using System.Linq;

public class LoginManager : IFeature<LoginManager>
{
    private const string GLOBAL_DOMAIN = "license.vendor.example";
    private const string CN_DOMAIN = "license-cn.vendor.example";

    /// <summary>
    /// Host for both request URLs; assigned only in SetDomainByIndex.
    /// </summary>
    private string _selectedDomain;

    public string Email = "";
    public string Password = "";
    public string LicenseKey = "";
    public bool IsSeatLicense { get; private set; }
    public string NetworkTier { get; private set; }
    public int SelectedServerIndex { get; private set; }
    
    /// <summary>
    /// Handle of the running seat relogin loop; each round replaces it, and LogoutSeat stops and
    /// clears it.
    /// </summary>
    public Coroutine KeepConectionAlive;

    public Action<string, string, string> NotifyUICredentials;

    /// <summary>
    /// Called with true when the auto-login countdown starts, and with false when it ends or is
    /// stopped.
    /// </summary>
    public Action<bool> OpenAutoLogin;

    public Action<int> NotifyTimer;

    private Coroutine AutoLoginEnumarator;

    private string _loginURL
    {
        get 
        {   
            // Email and password are URL-encoded, and the other values are appended as they are.
            // For example, an email user+1@host is sent as user%2B1%40host.
            string loginURL = "https://" + _selectedDomain + "/device/login?email=" + 
                            WebUtility.UrlEncode(Email) + 
                            "&password=" + WebUtility.UrlEncode(Password) + 
                            "&license_key=" + LicenseKey + 
                            "&sku=" + AppManager.Instance.Sku + 
                            "&device_id=" + PlayerRegistry.GetDeviceUniqueIdentifier() + 
                            "&device_type=" + AppManager.Instance.DeviceType;
            
            return loginURL;
        }
    }

    private string _logoutURL 
    {
        get 
        {
            // Same query as the login URL; only the path differs.
            string logoutURL = "https://" + _selectedDomain + "/device/logout?email=" + 
                            WebUtility.UrlEncode(Email) + 
                            "&password=" + WebUtility.UrlEncode(Password) + 
                            "&license_key=" + LicenseKey + 
                            "&sku=" + AppManager.Instance.Sku + 
                            "&device_id=" + PlayerRegistry.GetDeviceUniqueIdentifier() + 
                            "&device_type=" + AppManager.Instance.DeviceType;
            
            return logoutURL;
        }
    }

#region IFeature Methods

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Only drops the auto-login handle; it does not stop a countdown that is running.
        AutoLoginEnumarator = null;
        yield return null;
    }

    public IEnumerator InitializeFeature(Action<LoginManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // Restores the last saved credentials and server choice so that a later Login or AutoLogin
        // uses them.
        Email = PlayerRegistry.GetEmail();
        Password = PlayerRegistry.GetPassword();
        LicenseKey = PlayerRegistry.GetLicense();
        AutoLoginEnumarator = null;
        SetDomainByIndex(PlayerRegistry.GetDomainIndex());
        yield return null;
    }

#endregion

    public void Login()
    { 
        Tester.Log(message: "Login: " + _selectedDomain);
        // Online, the request's onComplete closes this screen; offline, LoginOffline either closes
        // it or hands over to OpenLobby.
        LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false);
        if (AppManager.Instance.Internet)
        {
            // Credentials are saved before the request, even if the server rejects them. Only this
            // online path saves them, and LoginOffline compares against these saved values.
            PlayerRegistry.SetEmail(Email);
            PlayerRegistry.SetPassword(Password);
            PlayerRegistry.SetLicense(LicenseKey);
            
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.MakeLoginRequest(url: _loginURL, onSuccess: OnSuccessfullResponse, onLoginByResponceCode: LoginByResponceCode,
            onLoginError: OnUnSuccessfullLogin, onServerError: OnUnSuccessfullResponse, onComplete: LoadingUIManager.Instance.CloseLoadingScreen));
        }
        else
        {
            LoginOffline();
        }
    }

    public void Logout()
    {
        Tester.Log(message: "Logout");
        // The seat is released first, while Email, Password and LicenseKey still hold values,
        // because the logout URL is built from them when LogoutSeat runs.
        if(IsSeatLicense)
        {
            LogoutSeat();
        }

        Email = "";
        Password = "";
        LicenseKey = "";

        PlayerRegistry.SetEmail(Email);
        PlayerRegistry.SetPassword(Password);
        PlayerRegistry.SetLicense(LicenseKey);

        // Also resets the saved expiry and fires the session API's token-removed callback before
        // the UI is told about the cleared values.
        PlayerRegistry.ResetExpirationDate();
        AssetsAPIManager.Instance._SessionAPI.OnTokenRemoved?.Invoke();

        NotifyUICredentials?.Invoke(Email, Password, LicenseKey);
    }

    public void LogoutSeat()
    {            
        if(IsSeatLicense)
        {
            // Stops the ten-minute relogin loop before logging out so it cannot renew the seat
            // afterwards.
            CoroutineInvoker.Instance.StopCoroutine(KeepConectionAlive);
            KeepConectionAlive = null;
            CoroutineInvoker.Instance.StartCoroutine(WebUtilities.MakeGetRequest(url: _logoutURL, onSuccess: dh => { Tester.Log(message: dh.text); }, onError: error =>{ Tester.Error(error); }));
            IsSeatLicense = false;
        }
    }

    /// <summary>
    /// Same as LogoutSeat, but awaits the request, so IsSeatLicense turns false only once the
    /// request completes. Being async void, it cannot be awaited by callers.
    /// </summary>
    public async void LogoutSeatAsync()
    {            
        if(IsSeatLicense)
        {
            CoroutineInvoker.Instance.StopCoroutine(KeepConectionAlive);
            KeepConectionAlive = null;
            await WebUtilities.AsyncMakeGetRequest(url: _logoutURL, onSuccess: dh => { Tester.Log(message: dh.text); }, onError: error =>{ Tester.Error(error); });
            IsSeatLicense = false;
        }
    }

    private void OnSuccessfullResponse(LoginResponse<LoginAllData> loginResponse)
    {
        // Language is stored before the status check, so failed responses record it too. Any value
        // containing CN maps to CN, and everything else maps to EN.
        if(loginResponse.data.language.Contains("CN"))
        {
            PlayerRegistry.SetLicenceLanguage("CN");
        }
        else
        {
            PlayerRegistry.SetLicenceLanguage("EN");
        }

        if(loginResponse.status == "success")
        {
            PlayerRegistry.SetExpirationDate(loginResponse.data.expires);
            // Seat licenses skip the local expiry check and start the relogin loop; other types
            // compare the expiry date with the current time.
            if(loginResponse.data.license_type == "seat")
            {
                IsSeatLicense = true;
                
                KeepConectionAlive = CoroutineInvoker.Instance.StartCoroutine(LoginSeatLicence());
            }
            else
            {
                IsSeatLicense = false;
                // Expects three dash-separated integers in year, month, day order. The date means
                // midnight at the start of that day, so a license that expires today already
                // counts as expired.
                string[] date = loginResponse.data.expires.Split("-");
                if(new DateTime(Int32.Parse(date[0]), Int32.Parse(date[1]), Int32.Parse(date[2])) < DateTime.Now)
                {
                    ExpiredLisence(loginResponse.data);
                    return;
                }
            }
            NetworkTier = loginResponse.data.network;
            // An igloo value of 0 keeps the user out: the expiry is reset and the MM0600 dialog is
            // shown instead of the lobby.
            if(loginResponse.data.igloo == 0)
            {
                PlayerRegistry.ResetExpirationDate();
                DialogueUIManager.Instance.OpenOkDialogue(message: "MM0600");
            }
            else
            {
                // The server's product flags are saved for offline use and also applied to the
                // running app before the lobby opens.
                AppLicenceType newLicense = new AppLicenceType(licence: loginResponse.data.version, xrimagingpro: loginResponse.data.xrimagingpro, assetmanagment: loginResponse.data.assetmanagment, examverse: loginResponse.data.examverse);
                PlayerRegistry.SetLicenseType(appLicenceType: newLicense);
                AppManager.Instance.SetLicenceType(appLicenceType:newLicense);
                OpenLobby();
            }
        }
        else
        {
            // The code text picks the dialog, checked without regard to case: first one containing
            // expired, then one containing already, otherwise LS09.
            PlayerRegistry.ResetExpirationDate();
            if(loginResponse.code.ToLower().Contains("expired"))
		    {
                ExpiredLisence(loginResponse.data);
		    }
            else if(loginResponse.code.ToLower().Contains("already"))
            {
                DialogueUIManager.Instance.OpenOkDialogue(message: "LS07");
            }
            else
            {
                DialogueUIManager.Instance.OpenOkDialogue(message: "LS09");
            }
        }
    }

    private void OnUnSuccessfullLogin(string message)
    {
        DialogueUIManager.Instance.OpenOkDialogue(message: message);
        PlayerRegistry.ResetExpirationDate();
    }

    /// <summary>
    /// After a server error, closing the dialog tries an offline login; an empty message shows LS09
    /// instead.
    /// </summary>
    private void OnUnSuccessfullResponse(string message)
    {
        Tester.Log(message: message);
        if (string.IsNullOrEmpty(message))
        {
            message = "LS09";
        }

        DialogueUIManager.Instance.OpenOkDialogue(message: message, onOkClicked: LoginOffline);
    }

    private void ExpiredLisence(LoginAllData loginData)
    {
        // Only CN-language licenses go on from here: after the dialog, a guest CN license is
        // applied and the lobby opens. Other licenses only see LS06.
        if(loginData.language.Contains("CN"))
		{
            DialogueUIManager.Instance.OpenOkDialogue("LS06", onOkClicked: () => {
                    AppManager.Instance.SetGuestCNLicenceType(loginAllData: loginData ); 
                    OpenLobby();
                });
        }
        else
        {
		    DialogueUIManager.Instance.OpenOkDialogue("LS06");
        }
    }

    private IEnumerator LoginSeatLicence()
    {
        // Waits 600 s, that is ten minutes, then logs in again. Only a success schedules the next
        // round, so any error ends the loop.
        yield return new WaitForSeconds(600f);

        yield return WebUtilities.MakeLoginRequest(url: _loginURL, onLoginByResponceCode: null, onSuccess: loginResponse =>
        {
            // Starts a new coroutine rather than looping, and replaces KeepConectionAlive so that
            // LogoutSeat stops the current round.
            KeepConectionAlive = CoroutineInvoker.Instance.StartCoroutine(LoginSeatLicence());
        }, onLoginError: error =>
        {
            DialogueUIManager.Instance.OpenOkDialogue(message: error, onOkClicked: () => { Tester.Log(message: "log out?"); });
        }, onServerError: serverError => { }, onComplete: () => {Tester.Log(message: "run");});
    }

    public void LoginAsGuest()
	{
        // Credentials are cleared in memory only; PlayerRegistry keeps the saved ones.
        AppManager.Instance.SetGuestLicenceType();
		Email = "";
		Password = "";
		LicenseKey = "";
		OpenLobby();
	}

    private void LoginOffline()
    {
        Tester.Log(message: "LoginOffline");
        // Parsing throws before any check unless the stored expiry has year-month-day parts
        // separated by dashes.
        string[] date = PlayerRegistry.GetExpirationDate().Split("-");
        Tester.Log(message: PlayerRegistry.GetExpirationDate());
        
        DateTime dateTime = new DateTime(Int32.Parse(date[0]), Int32.Parse(date[1]), Int32.Parse(date[2]));
        Tester.Error(dateTime.ToString());
        Tester.Error(PlayerRegistry.GetEmail());
        // Offline access needs the fields in memory to equal the saved values, which match right
        // after InitializeFeature unless the fields were edited since.
        if(PlayerRegistry.GetEmail() == Email && PlayerRegistry.GetPassword() == Password && PlayerRegistry.GetLicense() == LicenseKey)
        {
            // When the license has expired offline, a CN-language license still enters as GuestCN,
            // built from the stored license type; other licenses only close the loading screen.
            if(dateTime < DateTime.Now)
            {
                DialogueUIManager.Instance.OpenOkDialogue("LS06");
                if(PlayerRegistry.GetLicenceLanguage() == "CN")
                {
                    AppLicenceType newLicense = PlayerRegistry.GetLicenseType();
                    newLicense._Licence = "GuestCN";
                    AppManager.Instance.SetLicenceType(newLicense);
                    OpenLobby();
                }
                else
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                }
            }
            else
            {
                AppLicenceType newLicense = PlayerRegistry.GetLicenseType();
                AppManager.Instance.SetLicenceType(newLicense);
                OpenLobby();
            }
        }
        else
        {
            DialogueUIManager.Instance.OpenOkDialogue("LS09");
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
    }

    private void OpenLobby()
    {
        // The loading screen stays up until user assets finish initializing, and that completion
        // also fires the session API's new-token callback.
        LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false);
            AppManager.Instance.InitializeUserPath(PlayerRegistry.GetEmail());
            AppManager.Instance._UserAssetsManager.Initialize(onComplete: () => 
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                Tester.Log(message: "asset ended");
                AssetsAPIManager.Instance._SessionAPI.OnNewTokenSet?.Invoke();
            });

            // These steps are enlisted in this order: fade out over 1 s, tear down the login UI,
            // create the lobby, then fade back in.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOffEnumerator(1f)));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LoginUIManager.Instance.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstantiateLobbyModule()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOnEnumerator(1f)));
    }

    private IEnumerator AutoLogin()
    {
        // Any empty credential cancels the countdown, so only a full saved set triggers
        // auto-login.
        if(string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(LicenseKey))
        {
            Tester.Log(message: "no auto login");
            yield break;
        }

        yield return new WaitForSeconds(0.1f);

        OpenAutoLogin?.Invoke(true);
        // NotifyTimer receives 3, 2 and 1 one second apart, so Login starts about 3.1 s after the
        // coroutine begins.
        for(int i = 3; i > 0; i--)
        {
            NotifyTimer?.Invoke(i);
            yield return new WaitForSeconds(1f);
        }
        OpenAutoLogin?.Invoke(false);

        Login();
    }

    public void StartAutoLogin()
    {
        // Each call starts a new countdown; the handle keeps only the latest one.
        AutoLoginEnumarator = CoroutineInvoker.Instance.StartCoroutine(AutoLogin());
    }

    public void StopAutoLogin()
    {
        CoroutineInvoker.Instance.StopCoroutine(AutoLoginEnumarator);
        OpenAutoLogin?.Invoke(false);
    }

    public void SelectServerByIndex(int index)
    {   
        // Saving the index lets InitializeFeature restore the same server on the next start.
        SetDomainByIndex(index: index);
        PlayerRegistry.SetDomainIndex(index: index);
    }

    private void SetDomainByIndex(int index)
    {
        SelectedServerIndex = index;

        // Index 1 selects the CN host; any other value, including negative ones, selects the
        // global host.
        if (index == 1) // CN Server
        {
            _selectedDomain = CN_DOMAIN;
        }
        else // Global Server
        {
            _selectedDomain = GLOBAL_DOMAIN;
        }
    }

    private void LoginByResponceCode(string responceCode)
    {
        // Known codes map to fixed license types built locally; any other code is only logged.
        if (responceCode == "ASSET_MANAGMENT")
        {
            LoginForAssetManagment();
        }
        else if (responceCode == "EXAMEVERSE_USER")
        {
            LoginForExamverse();
        }
        else
        {
            TesterLogger.LogError(message: "Ivalid code: " + responceCode);
        }
    }


    private void LoginForAssetManagment()
    {
        TesterLogger.Log(value: "LoginForAssetManagment");

        // A fixed license type is built, saved and applied after the stored expiry is reset, and
        // then the lobby opens.
        AppLicenceType appLicence = new AppLicenceType("AssetManagment", 0, 1, "no");
        PlayerRegistry.ResetExpirationDate();
        PlayerRegistry.SetLicenseType(appLicenceType: appLicence);
        AppManager.Instance.SetLicenceType(appLicence);
        OpenLobby();
    }

    private void LoginForExamverse()
    {
        TesterLogger.Log(value: "LoginForExamverse");

        // Same flow as LoginForAssetManagment, with an Examverse license type.
        AppLicenceType appLicence = new AppLicenceType("Examverse", 0, 0, "user");
        PlayerRegistry.ResetExpirationDate();
        PlayerRegistry.SetLicenseType(appLicenceType: appLicence);
        AppManager.Instance.SetLicenceType(appLicence);
        TesterLogger.Log(value: "ENTER EXAMES!!!");
        OpenLobby();
    }
}
