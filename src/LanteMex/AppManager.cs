/*
 * Boots the application and then switches it between its modules: login, lobby, anatomy, DICOM,
 * ultrasound, quiz and examverse. Start resolves the platform flags and the singleton managers. It
 * then enlists a chain of initialization features on CoroutineInvoker: settings, the Igloo player,
 * two server lookups, theme, languages, dialogue UI, input and addressables, ending with the first
 * module and FinishInitialization. Each module is spawned from a fixed index in _AppModules and
 * announced through OnModuleChanged. Each Close method destroys its module's feature and enlists
 * the lobby again, and LogoutFromModule enlists the login module instead. Licence calls pick
 * entries from the licence lists by position, and those entries gate which modules, DICOM tools
 * and file types are available.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LanteMex.Input;
using LanteMex.Scheduling;
using LanteMex.Anatomy;
using LanteMex.Ultrasound;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using LanteMex.RTI.Settings;
using LanteMex.Tools;
using UnityEngine.Networking;
using System.IO;

namespace LanteMex
{
    /// <summary>
    /// The app manager. This is the game manager for the app.
    /// </summary>
    public class AppManager : MonoBehaviour
    {
        // base URL for accessing bundles online, you could also place all your bundle locations here
        public const string FILE_SERVER_URL = "http://download.vendor.example/files/";

        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static AppManager Instance;

        /// <summary>
        /// The module currently shown. Each Instantiate method sets it before raising
        /// OnModuleChanged, and LogoutFromModule reads it to choose which manager to destroy.
        /// </summary>
        public AppModule _AppModule;
        /// <summary>
        /// The type of the product.
        /// </summary>
        [HideInInspector] public ProductType _ProductType;
        /// <summary>
        /// The selected product.
        /// </summary>
        [HideInInspector] public AppProductComponents _CurrentProductComponents;
        /// <summary>
        /// Read by ProductHasModule; it is not assigned anywhere in this class, so it must be set
        /// from outside before file types are checked.
        /// </summary>
        [HideInInspector] public ProductProfile _CurrentProductProfile;

        /// <summary>
        /// The PlayerController.
        /// </summary>
        [HideInInspector] public GameObject _PlayerController;

        /// <summary>
        /// Kept from InstatiateDICOMModule so CloseDICOM and LogoutFromModule can destroy the same
        /// instance later; the quiz and ultrasound fields below serve their modules the same way.
        /// </summary>
        private DICOMModuleManager _dicomInstance;

        private QuizModuleManager quizModuleManager;

        private LanteMex.Ultrasound.UltrasoundManager _ultrasoundManager;

        [HideInInspector] public ExamverseModuleManager _ExamverseModuleManager;

        [HideInInspector] public UIInitializationSettings _UIData;
        [HideInInspector] public LicenseSettings _SelectedLicenseSettings;

        /// <summary>
        /// Array containing the different app module's prefabs.
        /// </summary>
        public GameObject[] _AppModules;

        public GameObject NetworkManagerPrefab;

        /// <summary>
        /// The platform flags below are computed on each read from _ProductType. _IsWeb covers both
        /// web targets, while _IsWebGL covers only the non-VR one.
        /// </summary>
        public bool _IsVR => _ProductType == ProductType.vr_windows || _ProductType == ProductType.vr_android || _ProductType == ProductType.vr_webgl;
        public bool _IsDesktop => _ProductType == ProductType.windows || _ProductType == ProductType.mac;
        public bool _IsWebGL => _ProductType == ProductType.webgl;
        public bool _IsWeb => _ProductType == ProductType.webgl || _ProductType == ProductType.vr_webgl;
        public bool _IsMobile => _ProductType == ProductType.android || _ProductType == ProductType.ios;
        /// <summary>
        /// These two re-measure the screen through IsTablet on every read; on non-mobile products
        /// both are false.
        /// </summary>
        public bool _IsTablet => _IsMobile && IsTablet();
        public bool _IsPhone => _IsMobile && !IsTablet();

        public bool _IsVRStandAlone => _ProductType == ProductType.vr_android;
        public bool _IsVRPCPowered => _ProductType == ProductType.vr_windows;

        /// <summary>
        /// Mac and vr_windows both count as PC based, while vr_android counts with the phones as
        /// stand-alone.
        /// </summary>
        public bool _IsPcBased => _ProductType == ProductType.windows || _ProductType == ProductType.vr_windows || _ProductType == ProductType.mac;
        public bool _IsStandAloneBased => _ProductType == ProductType.android || _ProductType == ProductType.ios || _ProductType == ProductType.vr_android;

        public List<AppModule> _AvailableModules { get; private set; }

        public ThemeManager _ThemeManager;
        public RTISettingsManager _RTISettingsManager;
        public InputManager _InputManager;
        public AddressablesManager _AddressablesManager;
        public AppUIManager _AppUIManager;
        public Languages.LanguagesController _LanguagesController;
        public LoginManager _LoginManager;
        public UserAssetsManager _UserAssetsManager;

        public string _UserPath { get; private set; }
        // The user's scene folder and remote-file cache (UserAssetsManager keeps its files there).
        public string _LocalXMLCachePath => Path.Combine(_UserPath, UserAssetsManager.ANATOMY_SCENES_DIRECTORY);
        public string _RemoteXMLCachePath => Path.Combine(_UserPath, UserAssetsManager.CACHE_DIRECTORY);

        /// <summary>
        /// The list of all licenses presets.
        /// </summary> 
        public List<LicenseSettings> _LicenseSettingsList;
        public List<AppProductComponents> _AndroidPhoneAndTabComponents;
        public List<AppProductComponents> _iOSPhoneAndTabComponents;

        public bool Internet { get; private set; }

        /// <summary>
        /// Returns true if internet is conected and if new bundles we're identified
        /// </summary>
        public bool BundlesCanUpdate => Internet && _bundlesNeedUpdate;
        bool _bundlesNeedUpdate;

        /// <summary>
        /// Use <see cref="ProductType"/> as product type string.
        /// Use <see cref="DeviceType"/> as device type string.
        /// </summary>
        public string Sku { get; private set; }

        /// <summary>
        /// Use <see cref="ProductType"/> as product type string.
        /// Use <see cref="DeviceType"/> as device type string.
        /// </summary>
        public string DeviceType { get; private set; }

        /// <summary>
        /// Raised at the end of each module instantiation with the new module, after its manager
        /// has been created.
        /// </summary>
        public Action<AppModule> OnModuleChanged;

        private Dictionary<string, ProductProfile> _productProfilesDict;
        private Dictionary<string, FunctionData> _functionsDictionary;

        /// <summary>
        /// Derived from the examverse string of the last SetLicenceType call; "superadmin" and
        /// "admin" can create questions, and "user" only gets _HasExamverse.
        /// </summary>
        public bool _ExamverseCanCreateQuestion => _examverseLicence == "admin" || _examverseLicence == "superadmin";

        private DynamicSetting[] _dynamicSettings;

        /// <summary>
        /// Inactive holder that discarded objects are parented to; created in Start and replaced
        /// each time ClearDiscardedGameObjects empties it.
        /// </summary>
        private Transform _bin;

        private string _examverseLicence;
        public bool _HasAssetManagement { get; private set; }
        public bool _HasExamverse => _examverseLicence == "user" || _examverseLicence == "admin" || _examverseLicence == "superadmin";
        /// <summary>
        /// Fixed at false; no licence or setting changes it.
        /// </summary>
        public bool _HasIgloo => false;

        public UnityNewtonsoftJsonSerializer CustomSerializer;

        /// <summary>
        /// Element 0 : Premium License Settings <br/>
        /// Element 1 : Standard License Settings
        /// </summary>        
        [Tooltip("Element 0 : Premium License Settings \nElement 1 : Standard License Settings")]
        public List<DICOMLicenseSettings> _DICOMLicenseSettingsList;
        /// <summary>
        /// Starts as the standard entry, because Start calls SetDICOMLicenceType(0). SetLicenceType
        /// replaces it from the licence's imaging flag.
        /// </summary>
        public DICOMLicenseSettings _SelectedDICOMLicenseSettings;

        public GameObject _DICOMVolumePrefab;

        /// <summary>
        /// Only the first instance becomes Instance; a later instance keeps running but does not
        /// replace it.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            LogInfo();
        }

        private LoginReferencies loginreferencies;

        public LoginReferencies _LoginReferencies
        {
            get => loginreferencies;
            set => loginreferencies = value;
        }

        /// <summary>
        /// The order of enlisted features matters. The first callback assigns _PlayerController,
        /// which InstantiateDialogueUIManager and every module instantiation read later.
        /// </summary>
        private void Start()
        {
            CreateBinForDiscardedGameObjects();
            // Analytics receives the product type before any module starts, so later analytics
            // content is tagged with it.
            AnalyticsManager.SetProductType(_ProductType.ToString());
            // Web builds go straight to the lobby with no login step, which matches the web branch
            // in the addressables callback below.
            if (_IsWeb)
                _AppModule = AppModule.Lobby;
            else
                _AppModule = AppModule.Login;

            // Replaces whatever array was set in the inspector. The module methods rely on fixed
            // indices: 0 login, 1 lobby, 2 anatomy, 3 DICOM, 4 ultrasound, 5 quiz, 6 examverse.
            _AppModules = Resources.Load<AppModulesPrefabs>("AppModulesPrefabs")._AppModules;
            _UserAssetsManager = UserAssetsManager.Instance;
            Cryptor.SetIsVR(_IsVR);
            _RTISettingsManager = RTISettingsManager.s_Instance;
            _InputManager = InputManager.s_Instance;
            _ThemeManager = ThemeManager.Instance;
            _AddressablesManager = AddressablesManager.Instance;
            _AppUIManager = AppUIManager.Instance;
            _LanguagesController = Languages.LanguagesController.Instance;
            _LoginManager = new LoginManager();
            _productProfilesDict = new Dictionary<string, ProductProfile>();

            // On mobile the screen is kept awake. Tablets are locked to landscape and phones to
            // portrait.
            if (_IsMobile)
            {
                InitializeMobileLogic();
                
                if (IsTablet())
                {
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                }
                else
                {
                    // Phones switch to element 0 of _iOSPhoneAndTabComponents on iOS and of
                    // _AndroidPhoneAndTabComponents otherwise. Tablets keep the components
                    // assigned in the inspector.
                    _CurrentProductComponents = _ProductType == ProductType.ios ? _iOSPhoneAndTabComponents[0] : _AndroidPhoneAndTabComponents[0];
                    Screen.orientation = ScreenOrientation.Portrait;
                }
            }

            // Read after the phone branch, so phones take UI data from the swapped phone
            // components rather than the inspector ones.
            _UIData = _CurrentProductComponents._UIData;

            // Created before the first use of CoroutineInvoker.Instance below.
            new GameObject("CoroutineInvoker", new Type[]{typeof(CoroutineInvoker)});

            // Logging stays on, but the filter is set to LogType.Error, so ordinary Debug.Log
            // output is filtered out.
            Debug.unityLogger.logEnabled = true;
            Debug.unityLogger.filterLogType = LogType.Error;
            
            // The instance is kept in a local so the addressables callback can initialize its
            // NetworkManager component after the first module is queued.
            GameObject NetworkManager = Instantiate(NetworkManagerPrefab);

            CoroutineInvoker.Instance.EnlistSequenceFeature
            (
                new Feature
                (
                    _RTISettingsManager.InitializeFeature(),
                    () =>
                    {
                        _PlayerController = Igloo.Common.Singleton<IglooController>.instance.gameObject;
                        // In VR the loading UI is parented to the player camera so it moves with
                        // the view; on other platforms it sits at the scene root.
                        Instantiate(_CurrentProductComponents._LoadingUIManagerPrefab, _IsVR ? _PlayerController.GetComponentInChildren<Camera>().transform : null);
                        LoadingUIManager.Instance.OpenLoadingScreen();
                    }
                )
            );
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InitializeIgloo()));
            
            CoroutineInvoker.Instance.EnlistSequenceFeature
            (
                new Feature
                (
                    WebUtilities.MakeSimpleDataRequest<DynamicSetting[]>("https://license.vendor.example/api/dynamic-settings/list",
                    (DynamicSetting[] dynamicSettings) =>
                    {
                        TesterLogger.Log("I am INTERNET", "green");
                        CheckForInternetAndUpdates(dynamicSettings);
                    },
                    (string error) =>
                    {
                        TesterLogger.LogError("No internet  " + error);
                    },
                    null,
                    (float progress) =>
                    {
                    })
                )
            );

            CoroutineInvoker.Instance.EnlistSequenceFeature
            (
                new Feature
                (
                    WebUtilities.MakeSimpleDataRequest<DynamicLink[]>("https://license.vendor.example/api/dynamic-links/list",
                    (DynamicLink[] dynamicLinks) =>
                    {
                        _AddressablesManager.SetLinks(dynamicLinks);
                    },
                    (string error) =>
                    {
                        TesterLogger.LogError(error);
                    },
                    null,
                    (float progress) =>
                    {
                    })
                )
            );
            // Runs immediately rather than as a feature, so a DICOM setting exists before any
            // licence arrives; it selects the second (standard) entry.
            SetDICOMLicenceType(0);
            
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ThemeManager.InitializeFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LanguagesController.InitializeFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateDialogueUIManager()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_InputManager.InitializeFeature()));

            CoroutineInvoker.Instance.EnlistSequenceFeature
            (
                new Feature
                (
                    _AddressablesManager.InitializeFeature(null,
                    () =>
                    {
                        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_AppUIManager.InitializeFeature()));
                        
                        if(!_IsWeb)
                        {
                            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLoginModule()));
                        }
                        else
                        {
                            // Web builds get a fixed licence. "Premium" selects
                            // _LicenseSettingsList[2], the zeros select standard DICOM and no
                            // asset management, and "no" leaves _HasExamverse false.
                            SetLicenceType(new AppLicenceType("Premium", 0, 0, "no"));
                            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule()));
                        }

                        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkManager.GetComponent<global::NetworkManager>().InitializeFeature()));
                        if(!_IsWeb)
                            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(FinishInitialization(), () => _LoginManager.StartAutoLogin()));
                        else
                            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(FinishInitialization()));
                    })
                )
            );
        }

        /// <summary>
        /// The bin is inactive, so reparenting also deactivates the object in the hierarchy without
        /// destroying it.
        /// </summary>
        public void DiscardGameObject(GameObject gameObject)
        {
            TesterLogger.Log("Leaked "+gameObject.name, gameObject, "red");
            gameObject.transform.SetParent(_bin);
        }

        /// <summary>
        /// Does nothing while the bin is empty. Otherwise it destroys the whole bin with its
        /// children and makes a fresh one at once, so DiscardGameObject always has a parent to use.
        /// </summary>
        public void ClearDiscardedGameObjects()
        {
            if(_bin != null && _bin.childCount > 0)
            {
                TesterLogger.Log("Garbage found!", "red");
                Destroy(_bin.gameObject);
                CreateBinForDiscardedGameObjects();
            }
        }

        private void CreateBinForDiscardedGameObjects()
        {
            GameObject binGameObject = new ("Bin");
            binGameObject.SetActive(false);
            _bin = binGameObject.transform;
            _bin.SetParent(transform);
        }

        /// <summary>
        /// Waits one frame before closing the loading screen, then warns when the dynamic-settings
        /// request did not succeed.
        /// </summary>
        private IEnumerator FinishInitialization()
        {
            yield return null;

            LoadingUIManager.Instance.CloseLoadingScreen();

            if (!Internet)
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0370");
            }

            ScreenTransitionUIManager.Instance.TurnScreenOn(1);
        }

        /// <summary>
        /// Reached only from a successful dynamic-settings response, which is what marks Internet
        /// as available. Unknown setting names are ignored.
        /// </summary>
        private void CheckForInternetAndUpdates(DynamicSetting[] dynamicSettings)
        {
            Internet = true;
            foreach (DynamicSetting dynamicSetting in dynamicSettings)
            {
                if(dynamicSetting.setting_name == "addressables_build_number")
                {
                    CheckIfBundlesNeedUpdate(dynamicSetting.value);
                }

                if(dynamicSetting.setting_name == "product_type")
                {
                    try
                    {
                        // The product_type value is split on ';' into product type, SKU and device
                        // type. For "a;b;c" with _ProductType "a", Sku becomes "b" and DeviceType
                        // "c". A matching value with fewer than three parts throws
                        // IndexOutOfRangeException, which the catch logs; a non-matching first
                        // part leaves both unchanged.
                        if (dynamicSetting.value.Split(";")[0] == _ProductType.ToString())
                        {
                            Sku = dynamicSetting.value.Split(";")[1];
                            DeviceType = dynamicSetting.value.Split(";")[2];
                            TesterLogger.Log(Sku + " " + DeviceType);
                        }
                    }
                    catch
                    {
                        TesterLogger.LogError("Wrong server settings");
                    }
                    
                }
            }
        }

        private void InitializeMobileLogic()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// Compares the server build number with the one stored in PlayerPrefs; a missing key is
        /// seeded as 0. With 0 stored and a server value of "42", it stores 42 and sets the flag.
        /// The next launch finds 42 stored and does not set it again. A value that does not parse
        /// as an integer changes nothing.
        /// </summary>
        private void CheckIfBundlesNeedUpdate(string value)
        {
            TesterLogger.Log("version " + value);

            if (!PlayerPrefs.HasKey("addressables_build_number"))
            {
                PlayerPrefs.SetInt("addressables_build_number", 0);
            }

            if (Int32.TryParse(value, out int build_number))
            {
                if(PlayerPrefs.GetInt("addressables_build_number") != build_number)
                {
                    PlayerPrefs.SetInt("addressables_build_number", build_number);
                    _bundlesNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// Screen size in pixels divided by dots per inch gives inches. For 1080x2400 at 400 dpi:
        /// 2.7 and 6.0 inches, diagonal sqrt(7.29 + 36) ≈ 6.58. A dpi of 0 makes both float
        /// divisions infinite, so the diagonal is infinite.
        /// </summary>
        private float DeviceDiagonalSizeInInches()
        {
            float screenWidth = Screen.width / Screen.dpi;
            float screenHeight = Screen.height / Screen.dpi;
            float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

            return diagonalInches;
        }

        /// <summary>
        /// Threshold in inches, default 6.9. The 6.58-inch example counts as a phone, and an
        /// unknown dpi of 0 counts as a tablet.
        /// </summary>
        private bool IsTablet(float ratio = 6.9f)
        {
            return DeviceDiagonalSizeInInches() > ratio;
        }

        /// <summary>
        /// Must run before _LocalXMLCachePath or _RemoteXMLCachePath is read, since Path.Combine
        /// throws on a null path. A null or empty username shares the "User" folder; otherwise
        /// invalid characters are replaced first. CreateDirectory is skipped when the folder
        /// exists.
        /// </summary>
        public void InitializeUserPath(string username)
        {
            if (string.IsNullOrEmpty(username))
                _UserPath = Path.Combine(Application.persistentDataPath, "User");
            else
                _UserPath = Path.Combine(Application.persistentDataPath, HelperFunctions.ReplaceInvalidChars(username));

            if (!Directory.Exists(_UserPath))
                Directory.CreateDirectory(_UserPath);
        }

        /// <summary>
        /// Instantiate the login module in the game.
        /// </summary>
        public IEnumerator InstantiateLoginModule()
        {
            // Slot 0 is refilled from the current product components every time, so phones and
            // tablets get their own login prefab.
            _AppModules[0] = _CurrentProductComponents._LoginManagerPrefab;

            InputManager.ClearSubscribedActions();
            _AppModule = AppModule.Login;
            GameObject login = Instantiate(_AppModules[0]);
            yield return _LoginManager.InitializeFeature();
            // Assigns the login references from the new login object and yields that same value,
            // so this step only waits one frame.
            yield return _LoginReferencies = login.GetComponent<LoginReferencies>();
            yield return LoginUIManager.Instance.InitializeFeature();

            // Raised only after the login manager and login UI have finished initializing.
            OnModuleChanged?.Invoke(_AppModule);
        }

        public IEnumerator InstantiateLobbyModule()
        {
            // Input subscriptions from the previous module are cleared before the lobby is
            // spawned, just as on the login path.
            InputManager.ClearSubscribedActions();
            
            _AppModule = AppModule.Lobby;
            Instantiate(_AppModules[1]);

            yield return LobbyManager.Instance.InitializeFeature();

            OnModuleChanged?.Invoke(_AppModule);
        }

        /// <summary>
        /// Instantiate the anatomy module in the game.
        /// </summary>
        public IEnumerator InstatiateAnatomyModule()
        {
            _AppModule = AppModule.Anatomy;
            GameObject anatomyModule = Instantiate(_AppModules[2]);
            // The anatomy manager receives the player controller directly; it has no
            // initialization feature to wait for here.
            anatomyModule.GetComponent<AnatomyModuleManager>()._PlayerController = _PlayerController;
            OnModuleChanged?.Invoke(_AppModule);

            yield return null;
        }

        public IEnumerator InstatiateDICOMModule()
        {
            _AppModule = AppModule.Dicom;
            // Instantiating the component clones its whole prefab object and returns the copy's
            // DICOMModuleManager.
            DICOMModuleManager dicomModuleManager = Instantiate(_AppModules[3].GetComponent<DICOMModuleManager>());

            dicomModuleManager._PlatformController = _PlayerController;
            yield return InputManager.s_Instance.InitializeFeature();
            // The DICOM initialization is enlisted rather than yielded, so this coroutine does not
            // wait for it, and OnModuleChanged fires before it has run.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(dicomModuleManager.InitializeFeature()));

            _dicomInstance = dicomModuleManager;

            OnModuleChanged?.Invoke(_AppModule);
            yield return null;
        }

        public IEnumerator InstantiateUSModule()
        {
            _AppModule = AppModule.Ultrasound;
            GameObject UsModuleManager = Instantiate(_AppModules[4]);
            _ultrasoundManager = UsModuleManager.GetComponent<LanteMex.Ultrasound.UltrasoundManager>();
            // The player controller is passed in the trailing object array; quiz and examverse
            // pass it the same way.
            yield return _ultrasoundManager.InitializeFeature(null, null, null, new object[]{_PlayerController});

            OnModuleChanged?.Invoke(_AppModule);
            yield return null;
        }

        public IEnumerator InstantiateQuizModule()
        {
            _AppModule = AppModule.Quiz;
            GameObject quizModule = Instantiate(_AppModules[5]);
            quizModuleManager = quizModule.GetComponent<QuizModuleManager>();

            yield return quizModuleManager.InitializeFeature(null, null, null, null, new object[]{_PlayerController});

            OnModuleChanged?.Invoke(_AppModule);
            yield return null;           
        }

        public IEnumerator InstantiateExamVerseModule()
        {
            _AppModule = AppModule.Examverse;

            GameObject examverse = Instantiate(_AppModules[6]);
            _ExamverseModuleManager = examverse.GetComponent<ExamverseModuleManager>();

            yield return _ExamverseModuleManager.InitializeFeature(null, null, null, null, new object[]{_PlayerController});

            OnModuleChanged?.Invoke(_AppModule);
            yield return null;
        }

        public IEnumerator InstantiateDialogueUIManager()
        {
            // On VR and phones the overlay canvas is parented to the player camera, which must
            // already exist from the first Start feature.
            Transform parentToDialogue = _IsVR || _IsPhone ? _PlayerController.GetComponentInChildren<Camera>().transform : null;

            GameObject dialogue = Instantiate(_CurrentProductComponents._OverlayUtilitiesCanvasPrefab, parentToDialogue);

            // The prefab must have its DialogueUIManager on its second child (index 1).
            DialogueUIManager dialogueUIManager = dialogue.transform.GetChild(1).GetComponent<DialogueUIManager>();
            yield return dialogueUIManager.InitializeFeature();
        }

        /// <summary>
        /// The loading screen stays open from before the anatomy teardown until the lobby feature
        /// finishes, then its callback closes it.
        /// </summary>
        public void CloseAnatomy()
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AnatomyModuleManager.Instance.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        public void LogoutFromModule()
        {
            // Captured before any feature runs, so the branch follows the module active when
            // logout was requested.
            AppModule currentModule = _AppModule;

            LoadingUIManager.Instance.OpenLoadingScreen();
            if (currentModule == AppModule.Anatomy)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AnatomyModuleManager.Instance.DestroyFeature(), _LoginManager.Logout));
            }
            else if (currentModule == AppModule.Ultrasound)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ultrasoundManager.DestroyFeature(), _LoginManager.Logout));
            }
            else if (currentModule == AppModule.Dicom)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_dicomInstance.DestroyFeature(), _LoginManager.Logout));
            }
            else if (currentModule == AppModule.Quiz)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(quizModuleManager.DestroyFeature(), _LoginManager.Logout));
            }
            else if (currentModule == AppModule.Examverse)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ExamverseModuleManager.DestroyFeature(), _LoginManager.Logout));
            }
            else if (currentModule == AppModule.Lobby)
            {
                // The lobby UI is destroyed in its own feature before the lobby manager, and
                // logout runs only after the manager is gone.
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LobbyUIManager.Instance.DestroyFeature()));
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LobbyManager.Instance.DestroyFeature(), _LoginManager.Logout));
            }
            else if(currentModule == AppModule.Login)
            {
                // Already on the login screen: it logs out directly and returns without spawning
                // another login module.
                _LoginManager.Logout();
                LoadingUIManager.Instance.CloseLoadingScreen();
                return;
            }
            else
            {
                // A module value with no branch here logs an error and closes the loading screen
                // without logging out.
                TesterLogger.LogError("Missing module logout");
                LoadingUIManager.Instance.CloseLoadingScreen();
                return;
            }

            // Reached only from the module branches above; it rebuilds the login module after
            // teardown and closes the loading screen when done.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLoginModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        /// <summary>
        /// Same sequence as CloseAnatomy, using the ultrasound manager kept by InstantiateUSModule;
        /// the DICOM, quiz and examverse closers below follow it too.
        /// </summary>
        public void CloseUltrasound()
        {            
            LoadingUIManager.Instance.OpenLoadingScreen();
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ultrasoundManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        public void CloseDICOM()
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_dicomInstance.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        public void CloseQuiz()
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(quizModuleManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        public void CloseExamVerse()
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ExamverseModuleManager.DestroyFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(InstantiateLobbyModule(), LoadingUIManager.Instance.CloseLoadingScreen));
        }

        /// <summary>
        /// An unknown id logs an error and counts as inactive; a known id is active only when its
        /// status is ItemStatus.Active.
        /// </summary>
        public bool IsFunctionActive(string functionId)
        {
            if (_functionsDictionary.ContainsKey(functionId))
                return _functionsDictionary[functionId]._FunctionStatus == ItemStatus.Active;
            TesterLogger.LogError($"Function {functionId} does not exit");
            return false;
        }

        /// <summary>
        /// Premium with both flags 1 and "superadmin" gives premium DICOM settings, asset
        /// management and question creation.
        /// </summary>
        public void SetDebugLicenceType()
        {
            SetLicenceType(new AppLicenceType("Premium", 1, 1, "superadmin"));
        }

        public void SetGuestLicenceType()
        {
            SetLicenceType(new AppLicenceType("Guest", 0, 0, "no"));
        }

        /// <summary>
        /// The guest-CN licence takes its imaging, asset and examverse values from the login data.
        /// </summary>
        public void SetGuestCNLicenceType(LoginAllData loginAllData)
        {
            SetLicenceType(new AppLicenceType("GuestCN", loginAllData.xrimagingpro, loginAllData.assetmanagment, loginAllData.examverse));
        }

        /// <summary>
        /// Picks a licence preset by position: Guest 0, unmatched names 1, Premium 2, GuestCN 3,
        /// AssetManagment 4, Examverse 5, so the list needs six entries. It also sets the DICOM
        /// preset, asset management (only when the flag is 1) and the examverse role string.
        /// </summary>
        public void SetLicenceType(AppLicenceType appLicenceType)
        {
            TesterLogger.Log(string.Format("Anatomy: {0}, Dicom: {1}, Asset: {2}, Exame: {3}",appLicenceType._Licence, appLicenceType._Xrimagingpro, appLicenceType._Assetmanagment, appLicenceType._Examverse));
            if (appLicenceType._Licence == "Guest")
            {
                _SelectedLicenseSettings = _LicenseSettingsList[0];
            }
            else if (appLicenceType._Licence == "Premium")
            {
                _SelectedLicenseSettings = _LicenseSettingsList[2];
            }
            else if (appLicenceType._Licence == "GuestCN")
            {
                _SelectedLicenseSettings = _LicenseSettingsList[3];
            }
            else if(appLicenceType._Licence == "AssetManagment")
            {
                _SelectedLicenseSettings = _LicenseSettingsList[4];
            }
            else if (appLicenceType._Licence == "Examverse")
            {
                _SelectedLicenseSettings = _LicenseSettingsList[5];
            }
            else
            {
                _SelectedLicenseSettings = _LicenseSettingsList[1];
            }
            
            SetDICOMLicenceType(appLicenceType._Xrimagingpro);

            _HasAssetManagement = appLicenceType._Assetmanagment == 1;

            _examverseLicence = appLicenceType._Examverse;
        }

        /// <summary>
        /// Only 1 selects the premium entry (index 0); any other code, 0 included, selects the
        /// standard entry (index 1).
        /// </summary>
        private void SetDICOMLicenceType(int responceCode)
        {
            if (responceCode == 1)
            {
                _SelectedDICOMLicenseSettings = _DICOMLicenseSettingsList[0];
            }
            else
            {
                _SelectedDICOMLicenseSettings = _DICOMLicenseSettingsList[1];
            }
        }

        /// <summary>
        /// A tool is available unless the selected DICOM preset lists it as removed; the
        /// generic-function check below works the same way.
        /// </summary>
        public bool DICOMProductHasTool(ToolType toolType)
        {
            return !_SelectedDICOMLicenseSettings.RemovedTools.Contains(toolType);
        }

        public bool DICOMProductHasFunction(string genericFunction)
        {
            return !_SelectedDICOMLicenseSettings._MissingGenericFunctions.Contains(genericFunction);
        }

        /// <summary>
        /// A module must be in both the product profile and the selected licence preset;
        /// CheckIfFileTypeIsValid requires both checks.
        /// </summary>
        public bool ProductHasModule(AppModule appModule)
        {
            return _CurrentProductProfile._ProductModules.Contains(appModule);
        }

        public bool LicenseHasModule(AppModule appModule)
        {
            return _SelectedLicenseSettings._AvailableModules.Contains(appModule);
        }

        /// <summary>
        /// Substring matching, tested in order, so a type containing both "dicom" and "anatomy"
        /// maps to Dicom. Anything else maps to Login, which passes only if both the product
        /// profile and the licence preset list Login.
        /// </summary>
        AppModule FileTypeToAppModule(string fileType)
        {
            if (fileType.Contains("dicom"))
                return AppModule.Dicom;
            else if (fileType.Contains("anatomy"))
                return AppModule.Anatomy;
            else
                return AppModule.Login;
        }

        /// <summary>
        /// On success it invokes OnSuccess and returns true. Otherwise it reports one translation
        /// key and returns false, and the product check wins: when both checks fail, the product
        /// key is sent.
        /// </summary>
        public bool CheckIfFileTypeIsValid(string fileType, Action OnSuccess, Action<string> NotSupported)
        {
            AppModule appModule = FileTypeToAppModule(fileType);

            bool hasProductCapabilities = ProductHasModule(appModule);
            bool hasLicenseCapabilities = LicenseHasModule(appModule);

            if (hasProductCapabilities && hasLicenseCapabilities)
            {
                OnSuccess?.Invoke();
                return true;
            }
            else if (!hasProductCapabilities)
            {
                NotSupported?.Invoke("MM0504");
            }
            else if (!hasLicenseCapabilities)
            {
                NotSupported?.Invoke("MM0505");
            }
            else
            {
                NotSupported?.Invoke("MM0504");
            }

            return false;
        }

        /// <summary>
        /// Moves the loading canvas behind other canvases (sort order 0) or in front of them (99).
        /// </summary>
        public void SwapCanvasPriority(bool setBehind)
        {
            LoadingUIManager.Instance.GetComponent<Canvas>().sortingOrder = setBehind ? 0 : 99;
        }

        /// <summary>
        /// Skipped when Start never created the login manager. Neither the seat logout nor the
        /// analytics post is awaited here.
        /// </summary>
        public void OnApplicationQuit()
        {
            if(_LoginManager != null)
            {
                TesterLogger.Log("log out license seat");    
                _LoginManager.LogoutSeatAsync();
                PostAnalytics();
            }
        }

        [ContextMenu("TEST")]
        public void Test()
        {
            StartCoroutine(AddressablesLoader.LoadAddressableEnumeratorTaskHandle<LicenseSettings>("LicenseSettingsGuest", Foo, (string error) => { TesterLogger.Log(error); }, () => { TesterLogger.Log("Done"); }));
        }

        private void Foo(LicenseSettings licenseSettings)
        {
            TesterLogger.Log(licenseSettings._AvailableModules[0].ToString());
            System.Threading.Thread.Sleep(3000);
            TesterLogger.Log("OnSuccess done");
        }

        /// <summary>
        /// Posts the analytics JSON to a path built from the logged-in user's email; responses and
        /// errors are only logged.
        /// </summary>
        private async void PostAnalytics()
        {
            TesterLogger.Log("Start task");
            await WebUtilities.AsyncMakeSimplePostRequest("https://license.vendor.example/api/app/functionality/use/"+_LoginManager.Email,
            AnalyticsManager.GetAnalyticsJSONContent(),
            (DownloadHandler dh) =>
            {
                TesterLogger.Log(dh.text);
            },
            (string error) =>
            {
                TesterLogger.Log(error);
            },
            () =>
            {
                TesterLogger.Log("complete");
            });
        }

        /// <summary>
        /// Called from Awake, so the app version, bundle build number and each bundle hash are
        /// logged before Start. A missing hash is logged as an empty line.
        /// </summary>
        private void LogInfo()
        {
            TesterLogger.LogInfo("########################################################################");
            TesterLogger.LogInfo("App Version: " + Application.version);
            TesterLogger.LogInfo($"Data Version: {PlayerRegistry.GetBundlesBuildNumber()}");
            TesterLogger.LogInfo($"Data Count: {PlayerRegistry.GetBundlesCount()}");
            for (int i = 0; i < PlayerRegistry.GetBundlesCount(); i++)
            {
                TesterLogger.LogInfo(PlayerRegistry.GetBundleHash(i.ToString()) ?? "");
            }
            TesterLogger.LogInfo("########################################################################");
        }
        /// <summary>
        /// Creates the Igloo setup, turns on its player and camera, and passes that camera to
        /// CameraController. Start enlists this before the two server requests.
        /// </summary>
        IEnumerator InitializeIgloo()
        {
            Igloo.Common.Singleton<Igloo.Common.IglooManager>.instance.CreateIgloo(null, null);
            Igloo.Common.Singleton<Igloo.Common.IglooManager>.instance.PlayerManager.UsePlayer = true;
            Igloo.Common.Singleton<Igloo.Common.IglooManager>.instance.PlayerManager.m_Camera.gameObject.SetActive(true);

            CameraController.s_Instance.SetCamera(Igloo.Common.Singleton<Igloo.Common.IglooManager>.instance.PlayerManager.m_Camera);
            yield return null;
        }
    }
}
