/*
 * Builds the login screen at runtime and tears it down again. InitializeFeature, a coroutine,
 * first hooks the login manager's credential event. On non-phone devices it loads the background
 * animation clip, and outside phone and VR it also loads three carousel sprites. It then asks
 * AppUIManager to create the input fields, buttons, language toggle, server dropdown and texts at
 * the placeholder rects held in LoginReferencies. Most creation callbacks write the new widget
 * back into LoginReferencies, which the event handlers later read. DestroyFeature reverses this:
 * it releases the Addressables handles kept in the two fields, destroys the screen object,
 * unsubscribes the handlers and clears the singleton.
 */
using System;
using System.Collections;
using LanteMex.Scheduling;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Languages;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections.Generic;

namespace LanteMex{
    /// <summary>
    /// Implements IFeature, so callers drive it through the two coroutines; InitializeFeature must
    /// run before the handlers can find the widgets they update.
    /// </summary>
    public class LoginUIManager : IFeature
    {
        /// <summary>
        /// Created lazily on first access. After DestroyFeature sets _instance to null, the next
        /// access builds a new manager with an empty sprite list and an unset clip handle.
        /// </summary>
        public static LoginUIManager Instance{
            get{
                if (_instance == null){
                    _instance = new LoginUIManager();
                }
                return _instance;
            }
        }
        private static LoginUIManager _instance;

        /// <summary>
        /// Keeps each loaded carousel sprite handle so DestroyFeature can release it; filled only
        /// on the non-phone, non-VR path.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _spriteHandlesList = new List<AsyncOperationHandle<Sprite>>();
        /// <summary>
        /// Stays at its default, invalid value when the clip is never loaded, as on phones, which
        /// is why DestroyFeature checks IsValid before releasing it.
        /// </summary>
        private AsyncOperationHandle<AnimationClip> animHandle;

        /// <summary>
        /// The private constructor leaves Instance as the only way to get a manager.
        /// </summary>
        private LoginUIManager(){}
        
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null){
            // Subscribed before the input fields exist. A notification that arrives before the
            // setup callbacks below have stored the field objects ends in NotifyUICredentials'
            // catch block and is only logged.
            AppManager.Instance._LoginManager.NotifyUICredentials += NotifyUICredentials;
            //if it is not a phone load the animation clip
            if(AppManager.Instance._IsPhone == false){   
                // The yield waits for the load. The callback both sets the clip as the default and
                // registers it under the name "LOGINIMAGEANIM", so it can be played by either
                // route.
                yield return LoadAddressablesRemote.LoadAsset<AnimationClip>("Assets/UI/LoginUI/AnimationLoginImage/LOGINIMAGEANIM.anim", handle => 
                {
                    animHandle = handle;
                    AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<Animation>().clip = handle.Result;
                    AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<Animation>().AddClip(handle.Result, "LOGINIMAGEANIM");
                });
            }
            //if it is not a phone and not a vr headset load the images into the list that will be used for carousel
            if(AppManager.Instance._IsVR == false && AppManager.Instance._IsVRPCPowered == false && AppManager.Instance._IsVRStandAlone == false && AppManager.Instance._IsPhone == false){
                // The first sprite also becomes the default image, shown before the carousel
                // starts.
                yield return LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LoginUI/Cross-platform.jpg", handle => 
                {
                    _spriteHandlesList.Add(handle);
                    AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<LoginScreen_UI_RandomImageSeq>().Images.Add(handle.Result);
                    AppManager.Instance._LoginReferencies._DefaultImage.sprite = handle.Result;
                });
                yield return LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LoginUI/Portrait_OC2_flipped.jpg", handle => 
                {
                    _spriteHandlesList.Add(handle);
                    AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<LoginScreen_UI_RandomImageSeq>().Images.Add(handle.Result);
                });  
                yield return LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LoginUI/New 3DO_loading_screen_01_reverse.jpg", handle => 
                {
                    _spriteHandlesList.Add(handle);
                    AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<LoginScreen_UI_RandomImageSeq>().Images.Add(handle.Result);
                });    
                //start cycling the background images
                AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<LoginScreen_UI_RandomImageSeq>().TransitionImage();
            }
            
            AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._LoginReferencies._LoginInputField, AppManager.Instance._LoginReferencies.__UserNameInputFieldRect.parent, "", (string textvalue) => 
            {
                AppManager.Instance._LoginManager.Email = textvalue.Trim();
            }, AppManager.Instance._LoginReferencies.__UserNameInputFieldRect, (InputFieldInfo inputfieldinfo) => 
            {
                inputfieldinfo._InputField.text = AppManager.Instance._LoginManager.Email;
                inputfieldinfo._PlaceHolderText.color = Color.gray;
                inputfieldinfo._InputFieldText.color = Color.gray;
                inputfieldinfo._InputField.contentType = InputField.ContentType.Standard;
                AppManager.Instance._LoginReferencies._UserNameInputField = inputfieldinfo.gameObject;
                inputfieldinfo.gameObject.SetActive(true);
                // Only the _IsVR flag triggers the single-line, best-fit layout; the other VR
                // flags do not.
                if(AppManager.Instance._IsVR){
                    SetUpUsernameInputfieldUIforVR(inputfieldinfo);
                }
            }, "LS01", true, false);



            // Password is stored untrimmed, so surrounding spaces become part of it.
            AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._LoginReferencies._LoginInputField, AppManager.Instance._LoginReferencies.__PasswordInputFieldRect.parent, "", (string textvalue) => 
            {
                AppManager.Instance._LoginManager.Password = textvalue;
            }, AppManager.Instance._LoginReferencies.__PasswordInputFieldRect, (InputFieldInfo inputfieldinfo) => 
            {
                inputfieldinfo._InputField.text = AppManager.Instance._LoginManager.Password;
                inputfieldinfo._PlaceHolderText.color = Color.gray;
                inputfieldinfo._InputFieldText.color = Color.gray;
                AppManager.Instance._LoginReferencies._PasswordInputField = inputfieldinfo.gameObject;
                inputfieldinfo.gameObject.SetActive(true);
            }, "LS02", true, false);
            
            AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._LoginReferencies._LoginInputField, AppManager.Instance._LoginReferencies.__LicenseInputFieldRect.parent, "", (string textvalue) => 
            {
                AppManager.Instance._LoginManager.LicenseKey = textvalue;
            }, AppManager.Instance._LoginReferencies.__LicenseInputFieldRect, (InputFieldInfo inputfieldinfo) => 
            {
                inputfieldinfo._InputField.text = AppManager.Instance._LoginManager.LicenseKey;
                inputfieldinfo._PlaceHolderText.color = Color.gray;
                inputfieldinfo._InputFieldText.color = Color.gray;
                AppManager.Instance._LoginReferencies._LicenselInputField = inputfieldinfo.gameObject;
                inputfieldinfo.gameObject.SetActive(true);
            }, "LS03", true, true);

            // Clicking calls Login, which works from the Email, Password and LicenseKey values
            // that the setter lambdas above keep up to date.
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, AppManager.Instance._LoginReferencies._LoginButtonRect.parent, "LS04", () => 
            {
                AppManager.Instance._LoginManager.Login();
            }, 37f, AppManager.Instance._LoginReferencies._LoginButtonRect, (ItemButtonInfo itembuttoninfo) => 
            {
                itembuttoninfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                itembuttoninfo._LabelText.color = Color.white;
                AppManager.Instance._LoginReferencies._Loginbutton = itembuttoninfo.gameObject;
            }, new Color32(46,105,118,255));

            // The guest button calls LoginAsGuest, which takes no arguments from this screen.
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, AppManager.Instance._LoginReferencies._GuestButtonRect.parent, "LS26", () => 
            {
                AppManager.Instance._LoginManager.LoginAsGuest();
            }, 37f, AppManager.Instance._LoginReferencies._GuestButtonRect, (ItemButtonInfo itembuttoninfo) => 
            {
                itembuttoninfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                itembuttoninfo._Button.targetGraphic.color = new Color(219, 219, 219, 255);
                itembuttoninfo._LabelText.color = Color.grey;
                AppManager.Instance._LoginReferencies._GuestButton = itembuttoninfo._Button;
            }, new Color32(255,255,255,255));
            
            // The returned GameObject is kept so it can be moved first among its siblings further
            // down. The toggle's status opens or closes the menu panel, but only when a
            // MenuUIController instance exists.
            GameObject _LanguagesPanelToggle = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, AppManager.Instance._LoginReferencies._LanguageToggleRect.parent, "Languages", (bool status) => 
            {
                if(MenuUIController.Instance != null)
                    MenuUIController.Instance.SetPanelActive(status, true);
            }, 37f, AppManager.Instance._LoginReferencies._LanguageToggleRect, (ItemToggleInfo itemtoggleinfo) => 
            {
                itemtoggleinfo._LabelText.fontSize = 14;
                itemtoggleinfo._LabelText.color = Color.grey;
                AppManager.Instance._LoginReferencies._LanguageToggle = itemtoggleinfo._Toggle;
            }, new Color32(255,255,255,255));


            // Builds one option per label in _GlobalData, in list order, so option index i matches
            // list index i. SelectServerByIndex receives that index when the user picks an entry.
            List<Dropdown.OptionData> _DropdownData = new List<Dropdown.OptionData>();
            foreach (string data in AppManager.Instance._LoginReferencies._GlobalData)
            {
                Dropdown.OptionData option = new Dropdown.OptionData();
                option.text = data;

                _DropdownData.Add(option);
            }

            AppUIManager.Instance.CreateDropdownItem(AppManager.Instance._UIData._DropdownPrefab, AppManager.Instance._LoginReferencies._GlobalDropdownRect.parent, _DropdownData, AppManager.Instance._LoginManager.SelectServerByIndex, AppManager.Instance._LoginReferencies._GlobalDropdownRect, (DropdownInfo dropdowninfo) => 
            {
                // SetValueWithoutNotify shows the current server without calling
                // SelectServerByIndex again.
                dropdowninfo._Dropdown.SetValueWithoutNotify(AppManager.Instance._LoginManager.SelectedServerIndex);
                dropdowninfo._Dropdown.captionText.fontSize = 14;
                // Each item under _Content must have its label Text as its third child (index 2);
                // GetChild throws if a child has fewer.
                foreach(Transform child in dropdowninfo._Content){
                    if(child != null){
                        child.GetChild(2).GetComponent<Text>().fontSize = 14;
                        child.GetChild(2).GetComponent<Text>().color = Color.black;
                    }
                }
            }, new Color32(255,255,255,255));

            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, AppManager.Instance._LoginReferencies._AccountButtonRect.parent, "MM0474", () => 
            {
                // Opens the account page in the system browser.
                Application.OpenURL("https://store.example/login?back=my-account");
            }, 37f, AppManager.Instance._LoginReferencies._AccountButtonRect, (ItemButtonInfo itembuttoninfo) => 
            {
                itembuttoninfo._LabelText.fontSize = 14;
                itembuttoninfo._LabelText.color = Color.white;
                AppManager.Instance._LoginReferencies._AccountButton = itembuttoninfo._Button;
            }, new Color32(109,142,176,255));

            // SetAsFirstSibling puts the toggle at the front of its parent's child order, so a
            // layout group places it first.
            if(_LanguagesPanelToggle != null)
                _LanguagesPanelToggle.transform.SetAsFirstSibling();

            // Unity's object test is false for both null and destroyed objects. In that case only
            // an error is logged, and the auto-login texts, icon and cancel listener are not set.
            if(AppManager.Instance._LoginReferencies._AutoLoginGameObject){
                AppManager.Instance._LoginReferencies._AutoLoginText.text = LanguagesController.Instance.ReturnTranslationofId("LS25");
                AppManager.Instance._LoginReferencies._CancelButtonLabel.text = LanguagesController.Instance.ReturnTranslationofId("MM0301");
                AppManager.Instance._LoginReferencies._CancelIcon.sprite = AppUIManager.Instance.GetWhiteIcon("I0120");
                AppManager.Instance._LoginReferencies._CancelButton.onClick.AddListener(CancelAutoLogin);
            }
            else{
                Tester.Error("Missing AutoLogin referencies!!!", "red");
            }

            // Both handlers are removed again in DestroyFeature. Until then the login manager
            // keeps calling into this instance.
            AppManager.Instance._LoginManager.NotifyTimer += SetTimerText;
            AppManager.Instance._LoginManager.OpenAutoLogin += OpenAutoLoginPanel;


            if(MenuUIController.Instance != null){
                // Passes "Login" and the screen canvas's RectTransform as setup arguments. The
                // yield waits for the menu to finish initialising before its close callback is
                // assigned.
                yield return MenuUIController.Instance.InitializeFeature((menuuicontroller) => { }, null, null, null, new object[]{"Login", AppManager.Instance._LoginReferencies.GetComponentInChildren<Canvas>().GetComponent<RectTransform>()});
                // CloseMenu turns the language toggle off, so the toggle matches the closed menu.
                MenuUIController.Instance.OnCloseButtonClicked = CloseMenu;
            }
            
            // The label text is built from Application.version, so version 1.2 shows as "Version
            // 1.2".
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, AppManager.Instance._LoginReferencies._VersionTextRect.parent, AppManager.Instance._UIData._BodyTextSettings, AppManager.Instance._LoginReferencies._VersionTextRect, "Version " + Application.version, (DescriptionTextInfo descriptiontextinfo) => 
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.color = Color.black;
                AppManager.Instance._LoginReferencies._VersionText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
            }, false);

            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, AppManager.Instance._LoginReferencies._CopywriteTextRect.parent, AppManager.Instance._UIData._BodyTextSettings, AppManager.Instance._LoginReferencies._CopywriteTextRect, "MM0080", (DescriptionTextInfo descriptiontextinfo) => 
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo._LabelText.color = Color.black;
                AppManager.Instance._LoginReferencies._CopywriteText = descriptiontextinfo._LabelText;
            }, false);
            
            AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, AppManager.Instance._LoginReferencies._WarningTextRect.parent, AppManager.Instance._UIData._BodyTextSettings, AppManager.Instance._LoginReferencies._WarningTextRect, "MM0081", (DescriptionTextInfo descriptiontextinfo) => 
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo._LabelText.color = Color.grey;
                AppManager.Instance._LoginReferencies._WarningText = descriptiontextinfo._LabelText;
            }, false);

            yield return null;   
        }

        /// <summary>
        /// True shows the auto-login panel and false hides it; nothing happens if the reference is
        /// missing.
        /// </summary>
        private void OpenAutoLoginPanel(bool status){
            if(AppManager.Instance._LoginReferencies._AutoLoginGameObject){
                AppManager.Instance._LoginReferencies._AutoLoginGameObject.SetActive(status);
            }
        }

        /// <summary>
        /// Hooked to the cancel button in InitializeFeature; logs and then asks the login manager
        /// to stop auto-login.
        /// </summary>
        private void CancelAutoLogin(){
            Tester.Log("cancel", "white");
            AppManager.Instance._LoginManager.StopAutoLogin();
        }

        /// <summary>
        /// Writes the raw integer, so 5 shows as "5"; nothing happens if the text reference is
        /// missing.
        /// </summary>
        private void SetTimerText(int timer){
            if(AppManager.Instance._LoginReferencies._TimerText){
                AppManager.Instance._LoginReferencies._TimerText.text = timer.ToString();
            }
        }

        /// <summary>
        /// Called by the manager when the specified credentials need to be set. 
        /// <para name="email">Email address shown in the UI.</para>
        /// <para name="password">Password shown in the UI.</para>
        /// <para name="licence">Licence Key shown in the UI.</para>
        /// </summary>
        private void NotifyUICredentials(string email, string password, string licence){
            // If any field object is null, GetComponent throws, and every assignment after the
            // failing one is skipped. For example, if only the password field is missing, the
            // email is set but the licence is not.
            try{
                AppManager.Instance._LoginReferencies._UserNameInputField.GetComponent<InputField>().text = email;
                AppManager.Instance._LoginReferencies._PasswordInputField.GetComponent<InputField>().text = password;
                AppManager.Instance._LoginReferencies._LicenselInputField.GetComponent<InputField>().text = licence;
            }
            catch{
                Tester.Log("missing input field", "white");
            }
        }
        
        /// <summary>
        /// VR-only layout: a single line whose text shrinks to fit, at most size 16.
        /// </summary>
        private void SetUpUsernameInputfieldUIforVR(InputFieldInfo inputfieldinfo){
            inputfieldinfo._InputField.lineType = InputField.LineType.SingleLine;
            inputfieldinfo._InputFieldText.resizeTextForBestFit = true;
            inputfieldinfo._InputFieldText.resizeTextMaxSize = 16;
        }

        private void CloseMenu(){
            AppManager.Instance._LoginReferencies._LanguageToggle.isOn = false;
        }
        
        /// <summary>
        /// Waits for the menu's teardown first and passes it the caller's callbacks; this method
        /// does not call them itself.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null){
            if(MenuUIController.Instance != null)
                yield return MenuUIController.Instance.DestroyFeature(onComplete, onSuccess, onError);

            //release the animation clip handle
            if(animHandle.IsValid()){
                Addressables.Release(animHandle);
            }

            //if it is not vr or phone release all the images in the image list
            if(AppManager.Instance._IsVR == false && AppManager.Instance._IsVRPCPowered == false && AppManager.Instance._IsVRStandAlone == false && AppManager.Instance._IsPhone == false){
                // The list is filled only under this same condition, so on other platforms it is
                // empty.
                foreach(AsyncOperationHandle<Sprite> handle in _spriteHandlesList){
                    Addressables.Release(handle);
                }

                _spriteHandlesList.Clear();
                // Clears the carousel's list so it no longer refers to the released sprites.
                AppManager.Instance._LoginReferencies._AnimationImage.GetComponent<LoginScreen_UI_RandomImageSeq>().Images.Clear();
            }

            // Destroys the whole login screen, including every widget created in
            // InitializeFeature.
            GameObject.Destroy(AppManager.Instance._LoginReferencies.gameObject);
            
            AppManager.Instance._LoginManager.NotifyUICredentials -= NotifyUICredentials;
            AppManager.Instance._LoginManager.NotifyTimer -= SetTimerText;
            AppManager.Instance._LoginManager.OpenAutoLogin -= OpenAutoLoginPanel;
            // Clears the singleton so the next Instance access starts from a fresh manager.
            _instance = null;
            yield return null;
        }
    }
}
