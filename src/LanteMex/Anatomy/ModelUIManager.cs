/*
 * Builds the anatomy module's function menu and routes menu input to panels, model modes and
 * network broadcasts. InitializeFeature resolves the child UI managers and fills four dictionaries
 * keyed by function ID: change handlers for toggles and buttons, and creation callbacks that
 * record each built control in _LeftPanelToggles or _LeftPanelButtons. It then builds the menu
 * from the app's function list and initializes the children in a fixed order. The dictionaries
 * must be filled before the menu is built, and the menu before any child that reads
 * _LeftPanelToggles. Mode handlers swap panels, change the model mode behind the loading screen
 * and broadcast the new state, and DestroyFeature tears the children down and clears shared
 * delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using Newtonsoft.Json;
using PelteNix.Anatomy;

/// <summary>
/// Main UI manager for the model
/// </summary>
namespace LanteMex.Anatomy
{

    /// <summary>
    /// Singleton MonoBehaviour, with s_Instance set in Awake, that implements IFeature. Its working
    /// life runs from the InitializeFeature coroutine to the DestroyFeature coroutine, and most
    /// public members are only usable between the two.
    /// </summary>
    public class ModelUIManager : MonoBehaviour, IFeature
    {
        #region Variables ---------------------

        /// <summary>
        /// The references to the UI elements
        /// </summary>
        [HideInInspector] public Referencies _Referencies;
        /// <summary>
        /// Minimize/expand toggle created by InitializeMainUI outside VR. It stays null in VR,
        /// which is why TriggerPanelStatusToggle checks it before setting it on.
        /// </summary>
        private Toggle _minimizeToggle;

        public Color _BackgroundColor;
        public Color _SelectionColor;
        public Color _HoveredColor;

        // HOUSE KEEPING
        public GameObject _vrCanvas;
        public GameObject _pcCanvas;
        public GameObject _MobileCanvas;
        public GameObject _ipadCanvas;
        /// <summary>
        /// The children of the model manager
        /// </summary>
        public ActionsUIManager ActionsUIManager { get; private set; }
        public SystemsUIManager SystemsUIManager { get; private set; }
        public RegionalUIManager RegionalUIManager { get; private set; }
        public FeatureMappingUIManager FeatureMappingUIManager { get; private set; }
        public SearchUIManager SearchUIManager { get; private set; }
        public MicroscopicUIManager MicroscopicUIManager { get; private set; }
        public ToolsUIManager ToolsUIManager { get; private set; }
        public PartToolsUIManager PartToolsUIManager { get; private set; }
        public WorkSpaceSceneUIManager WorkSpaceSceneUIManager { get; private set; }
        public AnatomyQuestionUIManager AnatomyQuestionUIManager { get; private set; }
        public WorkSpaceSceneSequenceUIManager WorkSpaceSceneSequenceUIManager { get; private set; }
        public AnatomyDataUIManager AnatomyDataUIManager { get; private set; }
        public Topographic Topographic { get; set; }
        public MenuUIController MenuUIController { get; private set; }
        public Video360UIManager Video360UIManager { get; private set; }
        public NetworkUIManager NetworkUIManager { get; private set; }
        public TreeDiagramUIManager TreeDiagramUIManager { get; private set; }
        public LeftPanelVRUIManager LeftPanelVRUIManager { get; private set; }
        /// <summary>
        /// The on/off controls for each canvas
        /// </summary>
        public GameObject _Canvas;
        public float _CanvasWidth;
        /// <summary>
        /// Set by the first instance to run Awake. A later instance destroys its own component and
        /// leaves this value unchanged, so every caller reaches the same manager.
        /// </summary>
        public static ModelUIManager s_Instance;
        /// <summary>
        /// The reference holder that contains all the ui references
        /// </summary>
        public CanvasUIReferencesHolder _CanvasUIReferencesHolder;
        /// <summary>
        /// The current active panel in VR
        /// </summary>
        public PanelBase _CurrentActivePanelVR;

        /// <summary>
        /// All toggle listeners set to the scipt holding information about UI element types referenced
        /// </summary>
        private Dictionary<string, UnityAction<bool>> _menuToggleListeners = new Dictionary<string, UnityAction<bool>>();
        /// <summary>
        /// Click handlers for menu buttons, keyed by function ID like the toggle handlers above.
        /// PopulateButtonListeners fills them and the menu builders pass them to CreateMenuButton.
        /// Dictionary.Add throws on a duplicate key, so each key can be added only once while this
        /// component lives.
        /// </summary>
        private Dictionary<string, UnityAction> _menuButtonListeners = new Dictionary<string, UnityAction>();

        /// <summary>
        /// All toggle listeners set to the TOGGLE components on UI element types referenced
        /// </summary>
        private Dictionary<string, UnityAction<Toggle>> _menuToggleCallbackListeners = new Dictionary<string, UnityAction<Toggle>>();
        /// <summary>
        /// Creation callbacks for buttons, keyed like _menuButtonListeners. Each one receives the
        /// Button that was built and records it in _LeftPanelButtons under a FunctionsIds name. The
        /// key it is stored under is not always the function ID it came from: the VR Environment
        /// button is stored under Views.
        /// </summary>
        private Dictionary<string, UnityAction<Button>> _menuButtonCallbackListeners = new Dictionary<string, UnityAction<Button>>();

        /// <summary>
        /// All UIInfoBase instances listed
        /// </summary>
        public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
        [HideInInspector] public GameObject _SystemsToggle;

        /// <summary>
        /// Main function toggles listed (PC UI)
        /// </summary>
        public Dictionary<string, Toggle> _LeftPanelToggles;
        /// <summary>
        /// _LeftPanelButtons and _LeftPanelToggles are null until InitializeFeature creates them.
        /// Only the creation callbacks fill them, so a key is present only if that function's
        /// control was actually built on this platform.
        /// </summary>
        public Dictionary<string, Button> _LeftPanelButtons;
        /// <summary>
        /// Filled only by the non-VR CreateFunctionsMenu, which adds each created toggle's
        /// MenuToggleInfo under its function ID. IsToolsOn reads the Tools entry from here, not
        /// from _LeftPanelToggles.
        /// </summary>
        public Dictionary<string, MenuToggleInfo> _LeftMenuToggles  = new Dictionary<string, MenuToggleInfo>();

        #endregion Variables

        #region General methods ---------------

        /// <summary>
        /// Delegates assigned by other components and always invoked here with ?.Invoke, so an
        /// unassigned one is skipped. SetStatusForModelSpecificFunctions and the Topographic
        /// listener use them to switch multiselect and search off or change whether they are
        /// interactable.
        /// </summary>
        public Action SetMultiselectOff;
        public Action<bool> SetMultiselectInteractable;
        public Action SetMultiselectOffWithoutNotify;

        public Action SetSearchOff;
        public Action<bool> SetSearchInteractable;

        /// <summary>
        /// Keeps a single instance. A second ModelUIManager destroys only this component, not its
        /// GameObject, and returns before it can overwrite s_Instance.
        /// </summary>
        private void Awake()
        {
            //initialize the instance
            if (s_Instance != null)
            {
                Destroy(this);
                return;
            }

            s_Instance = this;
        }

        /// <summary>
        /// Arrow root position captured during non-VR initialization. The Tools listener places the
        /// arrow relative to this fixed base rather than to its current position, so toggling Tools
        /// repeatedly does not add up offsets.
        /// </summary>
        private Vector2 _menuPanelArrowInitialPosition;

        /// <summary>
        /// Handles of the running panel and arrow animations. HandlePanelStatus keeps them so it
        /// can stop an unfinished animation before it starts the opposite one.
        /// </summary>
        private Coroutine _panelCoroutine;
        private Coroutine _arrowCoroutine;

        /// <summary>
        /// Every step runs strictly in sequence, because each yield return waits for the nested
        /// coroutine to finish before the next line executes. That sequencing is what the later
        /// steps rely on, since they read controls and managers set up by earlier ones.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {

            // Outside VR, the arrow root's anchored position is stored for the Tools listener. In
            // VR, the main menu panel starts as the current panel, and the mode listeners later
            // replace it.
            if (!AppManager.Instance._IsVR)
            {
                _menuPanelArrowInitialPosition = new Vector2(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowRoot.anchoredPosition.x, CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowRoot.anchoredPosition.y);
            }
            else
            {
                _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
            }

            // Most children are existing scene singletons fetched through their Instance
            // properties. They must already exist when this runs, because the InitializeFeature
            // calls below use them directly.
            ActionsUIManager = Anatomy.ActionsUIManager.Instance;
            SystemsUIManager = Anatomy.SystemsUIManager.Instance;
            PartToolsUIManager = PartToolsUIManager.s_Instance;
            FeatureMappingUIManager = Anatomy.FeatureMappingUIManager.Instance;
            SearchUIManager = Anatomy.SearchUIManager.Instance;
            RegionalUIManager = Anatomy.RegionalUIManager.Instance;
            MicroscopicUIManager = Anatomy.MicroscopicUIManager.Instance;

            // The tools manager is the only child created per platform. VR is checked first, then
            // phone, then tablet, with desktop as the fallback, so a VR device gets
            // VRToolsUIManager even if another flag is also set. SettingsListener casts back to
            // that type.
            if (AppManager.Instance._IsVR)
            {
                ToolsUIManager = new VRToolsUIManager();
            }
            else if (AppManager.Instance._IsPhone)
            {
                ToolsUIManager = new MobileToolsUIManager();
            }
            else if (AppManager.Instance._IsTablet)
            {
                ToolsUIManager = new TabletToolsUIManager();
            }
            else
            {
                ToolsUIManager = new DesktopToolsUIManager();
            }

            Topographic = PelteNix.Anatomy.Topographic.Instance;
            MenuUIController = MenuUIController.Instance;
            AnatomyDataUIManager = AnatomyDataUIManager.Instance;
            WorkSpaceSceneUIManager = WorkSpaceSceneUIManager.Instance;

            // The question manager is fetched only when question creation is allowed and the
            // device is not a phone. The same condition guards its initialization and teardown.
            // Otherwise the property stays null, which the Reset listener checks for.
            if (AppManager.Instance._ExamverseCanCreateQuestion && !AppManager.Instance._IsPhone)
            {
                AnatomyQuestionUIManager = global::AnatomyQuestionUIManager.Instance;
            }

            // Unlike the fetched singletons, a new sequence manager object is created on every
            // initialization.
            WorkSpaceSceneSequenceUIManager = new WorkSpaceSceneSequenceUIManager();
            NetworkUIManager = NetworkUIManager.Instance;
            Video360UIManager = Video360UIManager.Instance;
            TreeDiagramUIManager = Anatomy.TreeDiagramUIManager.Instance;

            //initialize the theme
            AppManager.Instance._ThemeManager.InitializeTheme();

            //initialize the toggle manager
            _LeftPanelToggles = new Dictionary<string, Toggle>();
            // Both registries are recreated empty here, before any creation callback adds to them.
            // They are null before this point, which is why CloseMenuPanel checks
            // _LeftPanelToggles for null.
            _LeftPanelButtons = new Dictionary<string, Button>();

            if (AppManager.Instance._IsVR)
            {
                // The VR left panel must be found before CreateFunctionsMenuVR runs, because that
                // builder parents the VR Scenes toggle under this panel's
                // SceneToggleRectTransform.
                LeftPanelVRUIManager = CanvasUIReferencesHolder.s_Instance.GetComponentInChildren<LeftPanelVRUIManager>();
            }

            // The four listener dictionaries are filled before either menu builder runs, because
            // both builders index them by function ID for every control they create. A function ID
            // in the menu data with no entry throws KeyNotFoundException. The non-VR builder
            // catches this for toggles and non-purchase buttons; the VR builder does not.
            yield return PopulateToggleListeners();
            yield return PopulateButtonListeners();

            yield return PopulateToggleCallbackListeners(); 
            yield return PopulateButtonCallbackListeners();

            //create the UI functions menu
            yield return AppManager.Instance._IsVR ? CreateFunctionsMenuVR() : CreateFunctionsMenu();

            // Viewport listeners are set up only outside VR, and DestroyFeature uses the same
            // check to decide whether to tear them down.
            if (!AppManager.Instance._IsVR)
            {
                yield return ViewportUIListeners.instance.InitializeFeature(null, null, null, null,
                    _CanvasUIReferencesHolder._ViewportPanel,
                    AnatomyModuleManager.Instance._ModelHolder.transform,
                    _Canvas.GetComponent<RectTransform>()
                );
            }

            // Children are initialized only after the menu exists. The question and network
            // managers below read _LeftPanelToggles entries directly, so the creation callbacks
            // must have registered those toggles by this point.
            yield return AnatomyDataUIManager.InitializeFeature(null, null, null);
            yield return SystemsUIManager.InitializeFeature(null, null, null);
            yield return RegionalUIManager.InitializeFeature(null, null, null);
            yield return ActionsUIManager.InitializeFeature(null, null, null);

            // Search is not initialized on phones.
            if (!AppManager.Instance._IsPhone)
            {
                yield return SearchUIManager.InitializeFeature(null, null, null);
            }

            yield return MicroscopicUIManager.InitializeFeature(null, null, null);
            yield return ToolsUIManager.InitializeFeature(null, null, null);
            yield return PartToolsUIManager.InitializeFeature();
            yield return FeatureMappingUIManager.InitializeFeature(null, null, null);

            // Scenes, questions and the scene sequence manager are skipped on web builds. This
            // matches the menu builders, which drop the Scenes and Network entries there.
            if (!AppManager.Instance._IsWeb)
            {
                yield return WorkSpaceSceneUIManager.InitializeFeature(null, null, null, null, AnatomyModuleManager.Instance, _CanvasUIReferencesHolder._ScenesPanel, AppManager.Instance._HasAssetManagement);

                if (AppManager.Instance._ExamverseCanCreateQuestion && !AppManager.Instance._IsPhone)
                {
                    // Passes the left-panel toggles for Systems, Scenes, Microscopic, Actions,
                    // Diagram and Topographic. If any of these is missing from _LeftPanelToggles,
                    // the lookup throws here, so each function must be in the menu data with a
                    // status that gets it built.
                    yield return AnatomyQuestionUIManager.InitializeFeature(new AnatomyQuestionUIManager.AnatomyQuestionsUIManagerDepedencies(
                        _LeftPanelToggles[FunctionsIds.Systems.ToString()],
                        _LeftPanelToggles[FunctionsIds.Scenes.ToString()],
                        _LeftPanelToggles[FunctionsIds.Microscopic.ToString()],
                        _LeftPanelToggles[FunctionsIds.Actions.ToString()],
                        _LeftPanelToggles[FunctionsIds.Diagram.ToString()],
                        _LeftPanelToggles[FunctionsIds.Topographic.ToString()],
                        _CanvasUIReferencesHolder._ScenesPanel,
                        _CanvasUIReferencesHolder._AnatomyQuestionPanel,
                        SystemsUIManager)
                        , null, null, null);
                }

                yield return WorkSpaceSceneSequenceUIManager.InitializeFeature(null, null, null);
            }

            yield return Topographic.InitializeFeature(null, null, null);
            yield return TreeDiagramUIManager.InitializeFeature(null, null, null);

            if (AppManager.Instance._IsVR)
            {
                // The completion callback appends the VR left panel's coloured elements to this
                // manager's own _ColoredElements list.
                yield return LeftPanelVRUIManager.InitializeFeature(
                    (LeftPanelVRUIManager LeftPanelVRUIManager) => {
                         _ColoredElements.AddRange(LeftPanelVRUIManager._ColoredElements);
                    }, 
                    null, 
                    null, 
                    null,
                    CanvasUIReferencesHolder.s_Instance._ToolsPanel._VrMainPanelToggle
                );

                // With hand tracking, the gesture controller's left and right hand UI controllers
                // are stored on the reference holder and then initialized, the left with true and
                // the right with false.
                if (VRControllerManager.Instance != null && VRControllerManager.Instance.HasHandTracking)
                {
                    _CanvasUIReferencesHolder._LeftHandPanel = VRControllerManager.Instance.GesturesController.LeftHandUIController;
                    _CanvasUIReferencesHolder._RightHandPanel = VRControllerManager.Instance.GesturesController.RightHandUIController;

                    VRControllerManager.Instance.GesturesController.LeftHandUIController.Initialize(true);
                    VRControllerManager.Instance.GesturesController.RightHandUIController.Initialize(false);
                }
            }

            // Network UI is skipped on web builds. No Network toggle is registered there, so the
            // _LeftPanelToggles lookup below would otherwise fail.
            if (!AppManager.Instance._IsWeb)
            {
                yield return NetworkUIManager.InitializeFeature(null, null, null,
                    null,
                    _CanvasUIReferencesHolder._NetworkPanel,
                    _LeftPanelToggles[FunctionsIds.Network.ToString()],
                    _CanvasUIReferencesHolder._NetworkInfoPanel,
                    _LeftPanelToggles[FunctionsIds.Systems.ToString()],
                    _CanvasUIReferencesHolder._NetworkChatPanel
                );
            }

            // The menu controller receives the current app module's name and the main canvas
            // RectTransform.
            yield return MenuUIController.InitializeFeature(null, null, null,
                null,
                AppManager.Instance._AppModule.ToString(),
                _Canvas.GetComponent<RectTransform>());

            // Assigned last, once every toggle exists. Setting a toggle's isOn raises its
            // onValueChanged event, and the shared ToggleGroup turns the previously selected main
            // toggle off. Model selects Systems, Action selects Actions and Micro selects
            // Microscopic; any other mode leaves the toggles as they are.
            AnatomyModuleManager.Instance.SetModelModeAndNotifyUI = delegate (ModelModes module)
            {
                if (module == ModelModes.Model)
                {
                    _LeftPanelToggles[FunctionsIds.Systems.ToString()].isOn = true;
                }

                else if (module == ModelModes.Action)
                {
                    _LeftPanelToggles[FunctionsIds.Actions.ToString()].isOn = true;
                }

                else if (module == ModelModes.Micro)
                {
                    _LeftPanelToggles[FunctionsIds.Microscopic.ToString()].isOn = true;
                }
            };
        }

        public bool IsToolsOn()
        {
            // Reads the Tools entry of _LeftMenuToggles, which only the non-VR menu builder fills.
            // Calling this in VR, or before a Tools toggle was built, throws KeyNotFoundException.
            return _LeftMenuToggles[FunctionsIds.Tools.ToString()]._Toggle.isOn;
        }

        /// <summary>
        /// Triggers the panel status
        /// </summary>
        public void TriggerPanelStatusToggle()
        {
            //handle the toggle status
            if (_minimizeToggle != null)
                _minimizeToggle.isOn = true;

            //handle the systems manager canvas
            if (SystemsUIManager != null && NetworkManager.JoinRoomFromLobby == null)
                SystemsUIManager.TriggerPanelStatusToggle();
        }

        /// <summary>
        /// Checks if a function is a main function
        /// </summary>
        /// <param name="functionId">The ID of the function to check</param>
        /// <returns>True if main, false if secondary</returns>
        private bool IsMainFuntion(string functionId)
        {
            // Seven function IDs count as main, compared as exact, case-sensitive strings against
            // the enum names. In the VR builder these get a labelled prefab in the main holder.
            // Other toggles and buttons go to the secondary holder, or to the left panel's scene
            // slot for Scenes.
            if (functionId == FunctionsIds.Systems.ToString()
                || functionId == FunctionsIds.Regional.ToString()
                || functionId == FunctionsIds.Topographic.ToString()
                || functionId == FunctionsIds.Microscopic.ToString()
                || functionId == FunctionsIds.Actions.ToString()
                || functionId == FunctionsIds.Network.ToString()
                || functionId == FunctionsIds.Diagram.ToString())
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Thin wrappers over the loading UI singleton. The mode listeners show the loading screen
        /// before ChangeModelMode and hide it in that call's completion callback.
        /// </summary>
        public void SetLoadingScreenActive(bool status)
        {
            LoadingUIManager.Instance.EnableLoadingScreen(status);
        }
        public void SetTotalProgress(string progress)
        {
            LoadingUIManager.Instance.SetTotalProgress(progress);
        }
        public void SetBundleLoading(string bundleName)
        {
            // Clears the loading screen's progress description text.
            LoadingUIManager.Instance.SetProgressDescription("");
        }

        /// <summary>
        /// Handles the panel status
        /// </summary>
        /// <param name="status">The new status</param>
        private void HandlePanelStatus(bool status)
        {
            // Both running animations are stopped first, so an old lerp cannot keep writing the
            // panel or arrow position while the new one runs. The panel animation then always
            // restarts from the panel's current position.
            if (_panelCoroutine != null)
                CoroutineInvoker.Instance.StopCoroutine(_panelCoroutine);

            if (_arrowCoroutine != null)
                CoroutineInvoker.Instance.StopCoroutine(_arrowCoroutine);

            _panelCoroutine = CoroutineInvoker.Instance.StartCoroutine(TogglePanelStatus(status));

            // The arrow animation runs only on phones, meaning mobile devices that are not
            // tablets.
            if (AppManager.Instance._IsMobile && !AppManager.Instance._IsTablet)
                _arrowCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowStatus(status));
        }

        /// <summary>
        /// Toggles the panel status
        /// </summary>
        /// <param name="status">The new status</param>
        /// <returns>Yield enumerator</returns>
        private IEnumerator TogglePanelStatus(bool status)
        {
            RectTransform menuPanelRect = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelBackground.GetComponent<RectTransform>();
            Image arrowBackground = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowPosition.parent.GetComponent<Image>();

            // On phones the panel slides vertically; elsewhere it slides horizontally. Opening
            // moves it to 0, and closing moves it by minus its own size. For example, a panel 300
            // wide goes from x 0 to x -300 over 0.5 s.
            if(AppManager.Instance._IsPhone)
            {
                float newPosition = status ? 0 : -menuPanelRect.sizeDelta.y;

                yield return LerpFunctions.LerpFloat(menuPanelRect.anchoredPosition.y, newPosition, 0.5f, delegate (float floatValue)
                {
                    menuPanelRect.anchoredPosition = new Vector3(menuPanelRect.anchoredPosition.x, floatValue);
                });
            }

            else
            {
                float newPosition = status ? 0 : -menuPanelRect.sizeDelta.x;

                yield return LerpFunctions.LerpFloat(menuPanelRect.anchoredPosition.x, newPosition, 0.5f, delegate (float floatValue)
                {
                    menuPanelRect.anchoredPosition = new Vector3(floatValue, menuPanelRect.anchoredPosition.y);
                });

                // After the slide finishes, the arrow background's pixelsPerUnitMultiplier
                // animates over 1.2 s: from 2.5 to 5 when opening, and from 5 to 2.5 when closing.
                yield return LerpFunctions.LerpFloat(status ? 2.5f : 5f, status ? 5f : 2.5f, 1.2f, delegate (float floatValue)
                {
                    arrowBackground.pixelsPerUnitMultiplier = floatValue;
                });
            }
        }

        /// <summary>
        /// Toggles the arrow status
        /// </summary>
        /// <param name="status">The new status</param>
        /// <returns>Yield enumerator</returns>
        private IEnumerator ToggleArrowStatus(bool status)
        {
            RectTransform arrowRootRect = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowRoot;
            RectTransform menuPanelRect = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelBackground.GetComponent<RectTransform>();

            // When a tools panel exists, its mobile viewport's left offset is set immediately, not
            // animated. It is 0 while the menu is open; when closed it is one tool prefab width
            // plus half the arrow root height. Its y offset is kept.
            if (CanvasUIReferencesHolder.s_Instance._ToolsPanel != null)
            {
                ToolsPanel toolsPanel = CanvasUIReferencesHolder.s_Instance._ToolsPanel;

                toolsPanel._ToolsViewportMobile.offsetMin =
                    new Vector2(status
                    ? 0
                    : (toolsPanel._ToolToggleWithOptionsPrefab.GetComponent<RectTransform>().sizeDelta.x + arrowRootRect.sizeDelta.y / 2)
                    , toolsPanel._ToolsViewportMobile.offsetMin.y);
            }

            // The arrow's target y is half its own height when open, plus the menu panel height
            // when closed. With an arrow 80 high and a menu 200 high, y animates to 40 or 240 over
            // 0.5 s.
            float newPosition = status ? arrowRootRect.sizeDelta.y / 2 : arrowRootRect.sizeDelta.y / 2 + menuPanelRect.sizeDelta.y;

            yield return LerpFunctions.LerpFloat(arrowRootRect.anchoredPosition.y, newPosition, 0.5f, delegate (float floatValue)
            {
                arrowRootRect.anchoredPosition = new Vector3(arrowRootRect.anchoredPosition.x, floatValue);
            });
        }

        /// <summary>
        /// Closes the menu panel
        /// </summary>
        private void CloseMenuPanel()
        {
            // Registered as the menu controller's close-button handler. It turns off the Settings
            // toggle, which its creation callback stored under the Menu key. The null and key
            // checks make it a no-op before initialization or when no Settings toggle was built.
            if (_LeftPanelToggles != null)
            {
                if (_LeftPanelToggles.ContainsKey(FunctionsIds.Menu.ToString()))
                {
                    _LeftPanelToggles[FunctionsIds.Menu.ToString()].isOn = false;
                }
            }
        }

        /// <summary>
        /// Toggles the settings panel on/off
        /// </summary>
        /// <param name="status">Whether the panel should be on or off</param>
        private void SettingsListener(bool status)
        {
            // In VR, opening settings resets all hand panels. It also hides the menu arrow and the
            // main function buttons while settings are open, and shows them again when settings
            // close.
            if (AppManager.Instance._IsVR && status)
            {
                (ToolsUIManager as VRToolsUIManager).ResetAllHandPanels();
            }

            if (AppManager.Instance._IsVR)
            {
                CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowPosition.gameObject.SetActive(!status);
                CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.gameObject.SetActive(!status);
            }

            // The menu controller's panel follows the toggle state on every platform.
            MenuUIController.SetPanelActive(status, true);
        }

        public void TriggerMenuToggleListener(string key, bool status)
        {
            // The ?. only skips a null handler. A key that was never registered still throws
            // KeyNotFoundException. Keys are the function ID strings used when the listeners were
            // added, such as "Systems" or "Tools".
            _menuToggleListeners[key]?.Invoke(status);
        }

        /// <summary>
        /// Main function toggle listeners
        /// </summary>
        private IEnumerator PopulateToggleListeners()
        {

            // The menu controller's close button is routed to CloseMenuPanel, which switches the
            // Settings toggle back off.
            MenuUIController.OnCloseButtonClicked = CloseMenuPanel;

            // Each handler added here is passed to CreateMenuToggle for the toggle whose function
            // ID matches its key. Network, Scenes and AR are added only on the platforms where
            // those toggles are built.
            _menuToggleListeners.Add("Settings", SettingsListener);

            if (!AppManager.Instance._IsWeb)
            {
                _menuToggleListeners.Add("Network", delegate (bool status)
                {
                    // The network panel follows the toggle. AddUserInteractionAsAnalyticsEntry
                    // logs openings only.
                    _CanvasUIReferencesHolder._NetworkPanel.SetPanelActive(status);

                    AddUserInteractionAsAnalyticsEntry(status, "Network");
                });
            }

            _menuToggleListeners.Add("Diagram", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Diagram");

                // The handler does its work only when the diagram panel's state actually changes.
                // Otherwise it returns from the else branch below, so a repeated call neither
                // changes the mode nor broadcasts.
                if (_CanvasUIReferencesHolder._DiagramPanel.IsPanelActive() != status)
                {
                    _CanvasUIReferencesHolder._DiagramPanel.SetPanelActive(status);

                    if (!AppManager.Instance._IsVR)
                    {
                        if (status)
                        {
                            // Diagram data is built the first time the diagram opens, when no
                            // series exist yet.
                            if (TreeDiagramAndTreeList.DiagramManager.s_Series.Count == 0)
                            {
                                TreeDiagramAndTreeList.DiagramManager.s_Instance.InitializeDiagram();
                            }
                            Tester.Log("close tools", "white");
                            // While the diagram is open, Tools and Views are switched off and made
                            // non-interactable, along with Network (except on web) and Reset.
                            // Model moving, zooming and part interaction are also disabled.
                            if (_LeftPanelToggles[FunctionsIds.Tools.ToString()].isOn)
                            {
                                _LeftPanelToggles[FunctionsIds.Tools.ToString()].isOn = false;
                            }
                            _LeftPanelToggles[FunctionsIds.Tools.ToString()].interactable = false;

                            if (_LeftPanelToggles[FunctionsIds.Views.ToString()].isOn)
                            {
                                _LeftPanelToggles[FunctionsIds.Views.ToString()].isOn = false;
                            }
                            _LeftPanelToggles[FunctionsIds.Views.ToString()].interactable = false;

                            if (!AppManager.Instance._IsWeb)
                            {
                                _LeftPanelToggles[FunctionsIds.Network.ToString()].interactable = false;
                            }

                            _LeftPanelButtons[FunctionsIds.Reset.ToString()].interactable = false;
                            // Desktop and WebGL use the PC transform controller, and mobile uses
                            // the mobile one. No other platform's movement flag is changed.
                            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                            {
                                ModelTransformInteractionControllerPC.s_Instance._CanMove = false;
                            }

                            else if (AppManager.Instance._IsMobile)
                            {
                                ModelTransformInteractionControllerMobile.s_Instance._CanMove = false;
                            }

                            ZoomController._CanZoom = false;
                            Org_InteractorController._CanInteract = false;
                            // Tools are reset and the loading screen stays up until the Diagram
                            // mode change reports completion.
                            SetLoadingScreenActive(true);
                            AnatomyModuleManager.Instance._ToolsManager.ResetTools();
                            AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Diagram, () => SetLoadingScreenActive(false));

                            // The model holder's transform values are reset after the Diagram mode
                            // has been requested.
                            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                            {
                                ModelTransformInteractionControllerPC.s_Instance.ResetModelHolderTransformValues();
                            }

                            else if (AppManager.Instance._IsMobile)
                            {
                                ModelTransformInteractionControllerMobile.s_Instance.ResetModelHolderTransformValues();
                            }
                        }

                        else
                        {
                            // Closing the diagram re-enables those controls only when this client
                            // is not in a Photon room or is the true master; otherwise they stay
                            // locked. The Tools and Views toggles are made interactable but are
                            // not switched back on.
                            if (!PhotonNetwork.inRoom || NetworkManager.isTrueMaster)
                            {
                                _LeftPanelToggles[FunctionsIds.Tools.ToString()].interactable = true;

                                if (!AppManager.Instance._IsWeb)
                                {
                                    _LeftPanelToggles[FunctionsIds.Network.ToString()].interactable = true;
                                }
                                _LeftPanelToggles[FunctionsIds.Views.ToString()].interactable = true;
                                _LeftPanelButtons[FunctionsIds.Reset.ToString()].interactable = true;

                                if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
                                {
                                    ModelTransformInteractionControllerPC.s_Instance._CanMove = true;
                                }

                                else if (AppManager.Instance._IsMobile)
                                {
                                    ModelTransformInteractionControllerMobile.s_Instance._CanMove = true;
                                }

                                ZoomController._CanZoom = true;
                                Org_InteractorController._CanInteract = true;
                            }

                        }
                    }

                    else
                    {
                        // In VR, opening the diagram gives the model holder a default
                        // ModelHolderNonVRTransformValues, closes the main menu, makes the diagram
                        // panel current, and locks the tools toggle until the diagram closes.
                        if (status)
                        {
                            if (TreeDiagramAndTreeList.DiagramManager.s_Series.Count == 0)
                            {
                                TreeDiagramAndTreeList.DiagramManager.s_Instance.InitializeDiagram();
                            }
                            ModelTransformInteractionControllerVR.s_Instance.SetModelHolderTransformValues(
                                new ModelHolderNonVRTransformValues());
                            _CanvasUIReferencesHolder._MainMenuPanel.ClosePanel(false);
                            _CurrentActivePanelVR = _CanvasUIReferencesHolder._DiagramPanel;
                            SetLoadingScreenActive(true);
                            AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Diagram, () => SetLoadingScreenActive(false));

                            CanvasUIReferencesHolder.s_Instance._ToolsPanel._toolsToggle.interactable = false;
                        }
                        else
                        {
                            CanvasUIReferencesHolder.s_Instance._ToolsPanel._toolsToggle.interactable = true;
                            _CanvasUIReferencesHolder._MainMenuPanel.OpenPanel(false);
                            _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                        }

                        // Closing in VR also sets the model mode to None and returns to the main
                        // menu. VR interaction is allowed only while the diagram is closed.
                        if (!status)
                        {
                            AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                            _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                        }

                        Org_VRInteractorController.SetAllowInteractionStatus(!status);
                        Tester.Log(!status, "white");
                    }
                }
                else
                {
                    return;
                }

                // Broadcast step shared by the mode listeners. When CheckNet(false) returns false,
                // nothing is sent; local changes above have already happened. The event code is a
                // base broadcast value plus 1 when turning on and plus 0 when turning off. For
                // example, turning a mode on sends its base + 1.
                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                // Mode names the function, Value carries the new state, and Order takes the next
                // value from IncStateCounter, so every broadcast carries its own counter value.
                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Diagram" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeSystems + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Systems", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Systems");
                // The systems panel always follows the toggle. The model mode changes only when
                // the toggle turns on and the anatomy module has finished initializing.
                CanvasUIReferencesHolder.s_Instance._SystemsPanel.SetPanelActive(status);

                if (status && AnatomyModuleManager.Instance._InitializationFinished)
                {
                    SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Model, () => SetLoadingScreenActive(false));
                    SearchUIManager.ClearSearchButtonList();

                    // Systems, Topographic and Regional pass true, which makes search and
                    // multiselect interactable again. Microscopic and Actions pass false, which
                    // switches them off.
                    SetStatusForModelSpecificFunctions(true);
                    AnatomyModuleManager.Instance.SetCheckMode(CheckModes.System);
                }

                // In VR this branch runs for both on and off: the main menu closes and the systems
                // panel becomes current. When turning off, the branch below then sets the mode to
                // None and makes the main menu current again.
                if (AppManager.Instance._IsVR)
                {
                    _CanvasUIReferencesHolder._MainMenuPanel.ClosePanel(false);
                    _CurrentActivePanelVR = _CanvasUIReferencesHolder._SystemsPanel;
                }

                if (!status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                    }
                }

                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Systems" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeSystems + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Topographic", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Topographic");

                _CanvasUIReferencesHolder._TopographicPanel.SetPanelActive(status);

                if (status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        _CanvasUIReferencesHolder._MainMenuPanel.ClosePanel(false);
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._TopographicPanel;
                    }

                    // Moved to the first sibling, so it renders behind the other panels under the
                    // same parent.
                    _CanvasUIReferencesHolder._TopographicPanel.transform.SetAsFirstSibling();
                    SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.SetCheckMode(CheckModes.Topographic);
                    // The check mode is set before the mode change. CacheSpawnedParts runs only in
                    // the completion callback, after the Model mode has finished loading.
                    AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Model, () =>
                    {
                        SetLoadingScreenActive(false);
                        AnatomyModuleManager.Instance.ModelUIManager.Topographic.CacheSpawnedParts();
                    });
                    SearchUIManager.ClearSearchButtonList();
                    SetStatusForModelSpecificFunctions(true);
                    // Multiselect is switched off without notifying its listeners.
                    SetMultiselectOffWithoutNotify?.Invoke();
                }

                else
                {
                    if (AppManager.Instance._IsVR)
                    {
                        AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                    }
                    else
                    {
                        // Outside VR, closing Topographic also switches its lines toggle off.
                        _CanvasUIReferencesHolder._TopographicPanel._LinesToggle.GetComponent<Toggle>().isOn = false;
                    }
                }

                // This runs after SetStatusForModelSpecificFunctions(true), so while Topographic
                // is on, multiselect ends up non-interactable, and turning it off makes
                // multiselect interactable again.
                SetMultiselectInteractable?.Invoke(!status);

                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Topographic" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeTopographic + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Regional", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Regional");

                // Same sequence as Systems, except that the check mode becomes Regional, it is set
                // after the mode change is requested, and the change does not wait for module
                // initialization to finish.
                CanvasUIReferencesHolder.s_Instance._RegionalPanel.SetPanelActive(status);

                if (status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        _CanvasUIReferencesHolder._MainMenuPanel.ClosePanel(false);
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._RegionalPanel;
                    }

                    SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Model, () => SetLoadingScreenActive(false));
                    SearchUIManager.ClearSearchButtonList();
                    AnatomyModuleManager.Instance.SetCheckMode(CheckModes.Regional);
                    SetStatusForModelSpecificFunctions(true);
                }

                if (!status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                    }
                }

                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Regional" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeRegional + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Microscopic", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Microscopic");
                CanvasUIReferencesHolder.s_Instance._MicroPanel.SetPanelActive(status);

                if (AppManager.Instance._IsVR)
                {
                    // In VR the main menu is hidden with SetPanelActive(!status) rather than
                    // ClosePanel. The micro panel becomes current for both values until the off
                    // branch below resets it.
                    _CanvasUIReferencesHolder._MainMenuPanel.SetPanelActive(!status);
                    _CurrentActivePanelVR = _CanvasUIReferencesHolder._MicroPanel;
                }

                if (status)
                {
                    AnatomyModuleManager.Instance.SetCheckMode(CheckModes.Microscopic);
                    SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Micro, () => SetLoadingScreenActive(false));
                    SearchUIManager.ClearSearchButtonList();
                    // Passing false switches multiselect and search off and keeps them
                    // non-interactable while microscopic view is active.
                    SetStatusForModelSpecificFunctions(false);
                }

                if (!status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                    }
                }

                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Microscopic" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeMicro + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Actions", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Actions");
                _CanvasUIReferencesHolder._ActionsPanel.SetPanelActive(status);

                // The action controls panel follows the toggle. In VR it is this controls panel,
                // not the actions panel, that becomes current.
                ActionsUIManager.EnableControlsPanel(status);

                if (status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        _CanvasUIReferencesHolder._MainMenuPanel.ClosePanel(false);
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._ActionControlsPanel;
                    }

                    SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.Action, () => SetLoadingScreenActive(false));
                    SearchUIManager.ClearSearchButtonList();
                    SetStatusForModelSpecificFunctions(false);
                }

                if (!status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, () => SetLoadingScreenActive(false));
                        _CurrentActivePanelVR = _CanvasUIReferencesHolder._MainMenuPanel;
                    }
                }

                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }

                Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Mode", "Actions" },
                    { "Value", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeActions + Convert.ToInt32(status), statePar);
            });

            _menuToggleListeners.Add("Tools", delegate (bool status)
            {
                AddUserInteractionAsAnalyticsEntry(status, "Tools");

                // Tools only moves and shows panels. It never changes the model mode and never
                // broadcasts.
                CanvasUIReferencesHolder.s_Instance._ToolsPanel.SetPanelActive(status);

                if (!AppManager.Instance._IsVR)
                {
                    // Outside VR, the topographic left panel and the selected-object data panel
                    // shift by the tools panel width: positive when opening, negative when
                    // closing.
                    CanvasUIReferencesHolder.s_Instance._TopographicPanel.MoveLeftPanel(CanvasUIReferencesHolder.s_Instance._ToolsPanel.GetComponent<RectTransform>().sizeDelta.x, status);
                    CanvasUIReferencesHolder.s_Instance._MainMenuPanel.MoveSelectedObjectDataHolderPanel((status ? 1 : -1) * CanvasUIReferencesHolder.s_Instance._ToolsPanel.GetComponent<RectTransform>().sizeDelta.x);

                    RectTransform arrowRootRect = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowRoot;

                    float offset = CanvasUIReferencesHolder.s_Instance._ToolsPanel.GetComponent<RectTransform>().sizeDelta.x;
                    // The arrow is placed absolutely from the stored initial position. With a
                    // tools width of 250 and an initial x of 30, x is 280 while tools are open and
                    // 30 when closed.
                    arrowRootRect.anchoredPosition = new Vector2(_menuPanelArrowInitialPosition.x + (status ? 1 : 0) * offset, _menuPanelArrowInitialPosition.y);
                }
            });

            if (!AppManager.Instance._IsWeb)
            {
                // Scenes exists only outside web builds and just opens or closes the workspace
                // scene panel.
                _menuToggleListeners.Add("Scenes", (bool status) =>
                {
                    AddUserInteractionAsAnalyticsEntry(status, "Scenes");
                    WorkSpaceSceneUIManager.OpenWorkSpaceScenePanel(status);
                });
            }

            if (AppManager.Instance._IsMobile)
            {
                // AR is registered only on mobile and forwards the state to the AR manager.
                _menuToggleListeners.Add("AR", delegate (bool status)
                {
                    AnatomyModuleManager.Instance._ARManager.ToggleAR(status);
                });
            }

            _menuToggleListeners.Add("Views", (bool status) =>
            {
                AddUserInteractionAsAnalyticsEntry(status, "Views");
                CanvasUIReferencesHolder.s_Instance._ViewportPanel.SetPanelActive(status);
            });
            yield return null;
        }

        /// <summary>
        /// Main button listeners
        /// </summary>
        private IEnumerator PopulateButtonListeners()
        {

            if (AppManager.Instance._IsVR)
            {
                // The Environment button exists only in VR and cycles to the next environment.
                _menuButtonListeners.Add("Environment", delegate
                {
                    //trigger the environment to switch
                    EnvironmentListener();
                });
            }

            if (!AppManager.Instance._IsVR)
            {
                _menuButtonListeners.Add("Reset", delegate ()
                {
                    AddUserInteractionAsAnalyticsEntry(true, "Reset");

                    // When CheckNet(false) returns false, the handler stops here, so neither the
                    // broadcast nor the local reset runs. Otherwise the reset is broadcast first,
                    // and then the anatomy, tools and question UI are reset locally.
                    if (!NetworkManager.Instance.CheckNet(false))
                    {
                        return;
                    }

                    Dictionary<string, object> statePar = new Dictionary<string, object>
                {
                    { "Reset", true },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                    // Reset is sent as the misc broadcast with offset 0, carrying only the Reset
                    // flag and the next state counter value.
                    NetworkManager.OnModeAction?.Invoke((int)NetworkBroadcasts.ModeMisc + 0, statePar);

                    //reset the anatomy
                    AnatomyModuleManager.Instance.ResetAnatomy();

                    //reset all tools
                    PartToolsUIManager.ResetAllTools();

                    if (AnatomyQuestionUIManager != null)
                    {
                        AnatomyQuestionUIManager.ResetAnatomyQuestionsUI();
                    }
                });
            }

            // Exit asks for confirmation first. Only after a yes does it leave the Photon room, if
            // in one, and then close the anatomy module.
            _menuButtonListeners.Add("Exit", delegate ()
            {
                //trigger the yes/no dialogue box
                DialogueUIManager.Instance.OpenYesNoDialogue("Exit to Lobby?", delegate ()
                {
                    //if in network, disconnect the user
                    if (PhotonNetwork.inRoom)
                    {
                        NetworkManager.Instance.LeaveRoom();
                    }

                    //close the anatomy
                    AppManager.Instance.CloseAnatomy();
                });

            });

            yield return null;
        }

        private IEnumerator PopulateToggleCallbackListeners()
        {
            // Creation callbacks register each control under a FunctionsIds name; Settings is
            // stored under Menu. Toggles with a null group act independently. The others join the
            // main holder's ToggleGroup, so only one main function can be on at a time.
            _menuToggleCallbackListeners.Add("Settings", delegate (Toggle toggle)
            {
                toggle.group = null;
                _LeftPanelToggles.Add(FunctionsIds.Menu.ToString(), toggle);
            });

            if (!AppManager.Instance._IsWeb)
            {
                _menuToggleCallbackListeners.Add("Network", delegate (Toggle toggle)
                {
                    toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                    _LeftPanelToggles.Add(FunctionsIds.Network.ToString(), toggle);
                    // The Network toggle starts non-interactable.
                    toggle.interactable = false;
                });
            }

            _menuToggleCallbackListeners.Add("Diagram", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                _LeftPanelToggles.Add(FunctionsIds.Diagram.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Systems", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();

                // Outside VR, Systems is switched on while its toggle is created, making it the
                // initially selected main function.
                if (!AppManager.Instance._IsVR)
                {
                    toggle.isOn = true;
                }

                _LeftPanelToggles.Add(FunctionsIds.Systems.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Topographic", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                _LeftPanelToggles.Add(FunctionsIds.Topographic.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Regional", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                _LeftPanelToggles.Add(FunctionsIds.Regional.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Microscopic", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                _LeftPanelToggles.Add(FunctionsIds.Microscopic.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Actions", delegate (Toggle toggle)
            {
                toggle.group = CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.GetComponent<ToggleGroup>();
                _LeftPanelToggles.Add(FunctionsIds.Actions.ToString(), toggle);
            });

            _menuToggleCallbackListeners.Add("Tools", delegate (Toggle toggle)
            {
                toggle.group = null;
                _LeftPanelToggles.Add(FunctionsIds.Tools.ToString(), toggle);
            });

            if (!AppManager.Instance._IsWeb)
            {
                _menuToggleCallbackListeners.Add("Scenes", delegate (Toggle toggle)
                {
                    toggle.group = null;
                    _LeftPanelToggles.Add(FunctionsIds.Scenes.ToString(), toggle);
                });
            }

            if (AppManager.Instance._IsMobile)
            {
                _menuToggleCallbackListeners.Add("AR", delegate (Toggle toggle)
                {
                    toggle.group = null;
                    _LeftPanelToggles.Add(FunctionsIds.AR.ToString(), toggle);
                });
            }

            _menuToggleCallbackListeners.Add("Views", delegate (Toggle toggle)
            {
                toggle.group = null;
                _LeftPanelToggles.Add(FunctionsIds.Views.ToString(), toggle);
            });
            yield return null;

        }

        /// <summary>
        /// Populates the UI callback button listeners
        /// </summary>
        private IEnumerator PopulateButtonCallbackListeners()
        {
            if (AppManager.Instance._IsVR)
            {
                _menuButtonCallbackListeners.Add("Environment", delegate (Button button)
                {
                    // The VR Environment button is stored under the Views key.
                    _LeftPanelButtons.Add(FunctionsIds.Views.ToString(), button);
                });
            }

            if (!AppManager.Instance._IsVR)
            {
                _menuButtonCallbackListeners.Add("Reset", delegate (Button button)
                {
                    _LeftPanelButtons.Add(FunctionsIds.Reset.ToString(), button);
                });
            }

            _menuButtonCallbackListeners.Add("Exit", delegate (Button button)
            {
                // Exit is registered on every platform.
                _LeftPanelButtons.Add(FunctionsIds.Exit.ToString(), button);
            });

            yield return null;
        }

        /// <summary>
        /// Creates the functions menu
        /// </summary>
        /// <returns>Yield enumerator</returns>
        private IEnumerator CreateFunctionsMenuVR()
        {
            //initialize the main UI functionality
            InitializeMainUI();

            //loop through the functions
            foreach (FunctionData data in AppManager.Instance._UIData._ButtonFunctions)
            {
                //check the status
                switch (data._FunctionStatus)
                {
                    // NotPossible and Paused entries are skipped entirely. Purchase entries always
                    // become an unlabelled button in the main holder, wired to the button
                    // dictionaries whatever their item type.
                    case ItemStatus.NotPossible:
                    case ItemStatus.Paused:
                        continue;
                    case ItemStatus.Purchase:
                        //create the menu button
                        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                            _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform,
                            data._IconID, default, data._FunctionStatus, _menuButtonListeners[data._FunctionID],
                            null,
                            delegate (MenuButtonInfo buttoninfo)
                            {
                                _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                                _ColoredElements.Add(buttoninfo);
                            });

                        break;
                    default:
                        //skip for web build
                        if (AppManager.Instance._IsWeb)
                        {
                            // On web, Scenes and Network are skipped, because their listeners are
                            // not registered there.
                            if (data._FunctionID == FunctionsIds.Scenes.ToString() ||
                                data._FunctionID == FunctionsIds.Network.ToString())
                            {
                                continue;
                            }
                        }

                        //check the item type
                        switch (data._ItemType)
                        {
                            case ItemType.Toggle:
                                // Main toggles are built from the VR main-functions prefab. Child
                                // 0 receives the text label and child 1's place receives the
                                // toggle, both parented under the prefab instance.
                                if (IsMainFuntion(data._FunctionID))
                                {
                                    //create the menu toggle
                                    GameObject toggle = Instantiate(_CanvasUIReferencesHolder._MainMenuPanel._VRMainFunctionsPrefab, _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform);
                                    toggle.SetActive(true);
                                    AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, toggle.transform.GetChild(0).parent,
                                        data._Label, AppManager.Instance._UIData._HeaderTextSettings,
                                        toggle.transform.GetChild(0).GetComponent<RectTransform>(), data._Label);

                                    // The toggle is Active only when the module reports the
                                    // function as available, and NotPossible otherwise. The
                                    // creation callback registers it and adds it to the coloured
                                    // elements.
                                    AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                        toggle.transform.GetChild(1).parent, data._IconID, default,
                                        (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                        ItemStatus.Active : ItemStatus.NotPossible),
                                        _menuToggleListeners[data._FunctionID], toggle.transform.GetChild(1).GetComponent<RectTransform>(), delegate (MenuToggleInfo toggleinfo)
                                        {
                                            _menuToggleCallbackListeners[data._FunctionID](toggleinfo._Toggle);
                                            _ColoredElements.Add(toggleinfo);
                                        });
                                }
                                else
                                {
                                    // Secondary toggles go to the secondary holder, except Scenes,
                                    // which is placed at the VR left panel's scene slot.
                                    if (data._ItemType == ItemType.Toggle)
                                    {
                                        //create the main function toggle
                                        if (data._FunctionID != FunctionsIds.Scenes.ToString())
                                        {

                                            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                                _CanvasUIReferencesHolder._MainMenuPanel._SecondaryFunctionButtonsHolder.transform,
                                                data._IconID, string.Empty, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                                ItemStatus.Active : ItemStatus.NotPossible), _menuToggleListeners[data._FunctionID],
                                                _CanvasUIReferencesHolder._MainMenuPanel._VRSecondaryFunctionsRectTransform, delegate (MenuToggleInfo toggleinfo)
                                                {
                                                    _menuToggleCallbackListeners[data._FunctionID].Invoke(toggleinfo._Toggle);
                                                    _ColoredElements.Add(toggleinfo);
                                                });
                                        }
                                        else
                                        {
                                            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                                LeftPanelVRUIManager.SceneToggleRectTransform.parent,
                                                data._IconID, string.Empty, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                                ItemStatus.Active : ItemStatus.NotPossible), _menuToggleListeners[data._FunctionID],
                                                LeftPanelVRUIManager.SceneToggleRectTransform, delegate (MenuToggleInfo toggleinfo)
                                                {
                                                    _menuToggleCallbackListeners[data._FunctionID].Invoke(toggleinfo._Toggle);
                                                    _ColoredElements.Add(toggleinfo);
                                                });
                                        }


                                    }
                                }

                                break;
                            case ItemType.Button:
                                // Main-function buttons go in the main holder, all others in the
                                // secondary holder. Both use the same availability check and
                                // callbacks as the toggles.
                                if (IsMainFuntion(data._FunctionID))
                                {
                                    //create the menu button
                                    AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform,
                                        data._IconID, default, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                        ItemStatus.Active : ItemStatus.NotPossible), _menuButtonListeners[data._FunctionID],
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonRect, delegate (MenuButtonInfo buttoninfo)
                                        {
                                            _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                                            _ColoredElements.Add(buttoninfo);
                                        });
                                }
                                else
                                {
                                    AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                        _CanvasUIReferencesHolder._MainMenuPanel._SecondaryFunctionButtonsHolder.transform,
                                        data._IconID, string.Empty, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                        ItemStatus.Active : ItemStatus.NotPossible), _menuButtonListeners[data._FunctionID],
                                        _CanvasUIReferencesHolder._MainMenuPanel._VRSecondaryFunctionsRectTransform, delegate (MenuButtonInfo buttoninfo)
                                        {
                                            _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                                            _ColoredElements.Add(buttoninfo);
                                        });
                                }

                                break;
                        }

                        break;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Creates the functions menu
        /// </summary>
        /// <returns>Yield enumerator</returns>
        private IEnumerator CreateFunctionsMenu()
        {
            //initialize the main UI functionality
            InitializeMainUI();

            //loop through the functions
            foreach (FunctionData data in AppManager.Instance._UIData._ButtonFunctions)
            {
                //check the status
                switch (data._FunctionStatus)
                {
                    // Unlike the VR builder, NotPossible and Paused use break here, so the divider
                    // check after the switch still runs for them.
                    case ItemStatus.NotPossible:
                    case ItemStatus.Paused:
                        break;
                    // Purchase entries become labelled buttons in the main holder, wired to the
                    // button dictionaries whatever their item type.
                    case ItemStatus.Purchase:
                        //create the menu button
                        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                            _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform,
                            data._IconID, data._Label, data._FunctionStatus, _menuButtonListeners[data._FunctionID],
                            _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonRect,
                            delegate (MenuButtonInfo buttoninfo)
                            {
                                _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                                _ColoredElements.Add(buttoninfo);
                            });

                        break;
                    default:
                        //skip for web build
                        if (AppManager.Instance._IsWeb)
                        {
                            if (data._FunctionID == FunctionsIds.Scenes.ToString() ||
                                data._FunctionID == FunctionsIds.Network.ToString())
                            {
                                continue;
                            }
                        }
                        // Errors while creating a toggle or button, including a function ID with
                        // no listener entry, are caught and logged, so the rest of the menu is
                        // still built. That entry may then have no registry entry.
                        try
                        {
                            //check the item type
                            switch (data._ItemType)
                            {
                                case ItemType.Toggle:
                                    //create the main function toggle
                                    GameObject createdToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform,
                                        data._IconID, data._Label, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                        ItemStatus.Active : ItemStatus.NotPossible), _menuToggleListeners[data._FunctionID],
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonRect, delegate (MenuToggleInfo toggleinfo)
                                        {
                                            _menuToggleCallbackListeners[data._FunctionID].Invoke(toggleinfo._Toggle);
                                            _ColoredElements.Add(toggleinfo);
                                        });

                                    // The created toggle's MenuToggleInfo is also kept in
                                    // _LeftMenuToggles, which IsToolsOn reads.
                                    _LeftMenuToggles.Add(data._FunctionID, createdToggle.GetComponent<MenuToggleInfo>());

                                    break;
                                default:

                                    // Any item type other than Toggle becomes a button. When the
                                    // session came from a lobby join or create, the Exit button
                                    // uses its secondary icon and the MM0097 label key instead of
                                    // its own icon and label.
                                    AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonsHolder.transform,
                                        data._FunctionID == FunctionsIds.Exit.ToString() &&
                                        (NetworkManager.JoinRoomFromLobby != null || NetworkManager.CreateRoomFromLobby != null) ?
                                        data._SecondaryIconID :
                                        data._IconID,
                                        data._FunctionID == FunctionsIds.Exit.ToString() &&
                                        (NetworkManager.JoinRoomFromLobby != null || NetworkManager.CreateRoomFromLobby != null) ? "MM0097" : data._Label, (AnatomyModuleManager.Instance.MenuFunctionIsAvailable(data._FunctionID) ?
                                        ItemStatus.Active : ItemStatus.NotPossible), _menuButtonListeners[data._FunctionID],
                                        _CanvasUIReferencesHolder._MainMenuPanel._MainFunctionButtonRect, delegate (MenuButtonInfo buttoninfo)
                                        {
                                            _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                                            _ColoredElements.Add(buttoninfo);
                                        });
                                    break;
                            }
                        }
                        catch
                        {
                            Tester.Log("catch", "white");
                        }
                        break;
                }

                //create a menu divider after top 2 buttons
                if (data._FunctionID == FunctionsIds.Diagram.ToString() || data._FunctionID == FunctionsIds.Regional.ToString())
                {
                    AppUIManager.Instance.CreateMenuDivider(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MainFunctionButtonsHolder.transform, 0);
                }
            }
            SetUpToolAnotationArrow();
            yield return null;
        }

        private void SetUpToolAnotationArrow()
        {
            _LeftPanelToggles.ContainsKey(FunctionsIds.Tools.ToString());
        }

        /// <summary>
        /// Sets up the main UI functionality
        /// </summary>
        private void InitializeMainUI()
        {
            // Applies the theme's panel colour and shows the main menu before any controls are
            // added to it.
            CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelBackground.color = ThemeManager.Instance._CurrentTheme._PanelDefaultColor;
            CanvasUIReferencesHolder.s_Instance._MainMenuPanel.SetPanelActive(true);

            //setup the minimize toggle if main menu
            if (!AppManager.Instance._IsVR)
            {
                // Outside VR, the minimize toggle is created at the arrow position. Its change
                // handler animates the panel through HandlePanelStatus.
                GameObject toggleObject = AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                    CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowPosition.transform.parent,
                    "I0004", string.Empty, ItemStatus.Active, delegate (bool boolValue)
                    {
                        HandlePanelStatus(boolValue);
                    }, CanvasUIReferencesHolder.s_Instance._MainMenuPanel._MenuPanelArrowPosition,
                    delegate (MenuToggleInfo toggleinfo)
                    {
                        // The toggle starts off. A second listener then rotates the icon on phones
                        // (-90 degrees when on, 90 when off) and mirrors it horizontally on other
                        // devices.
                        toggleinfo._Toggle.isOn = false;

                        toggleinfo._Toggle.onValueChanged.AddListener(delegate (bool boolValue)
                        {
                            if(AppManager.Instance._IsPhone)
                            {
                                toggleinfo._Toggle.gameObject.transform.localEulerAngles = new Vector3(0, 0, boolValue ? -90f : 90f);
                            }

                            else
                            {
                                toggleinfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? -1 : 1, 1, 1);
                            }
                        });

                        // Stored so TriggerPanelStatusToggle can reopen the panel, and added to
                        // the coloured elements.
                        _minimizeToggle = toggleinfo._Toggle;
                        _ColoredElements.Add(toggleinfo);
                    });
                if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
                {
                    // On desktop and tablet the pivot is centred, so the x-scale flip mirrors the
                    // icon about its centre.
                    toggleObject.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
                }
            }

            else
            {
                // In VR, a header label is created instead, with the MM0116 label key.
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, CanvasUIReferencesHolder.s_Instance._MainMenuPanel._Header.parent,
                        "Main Menu", AppManager.Instance._UIData._HeaderTextSettings, CanvasUIReferencesHolder.s_Instance._MainMenuPanel._Header, "MM0116");
            }


            //Set up UI Colors
            Camera.main.backgroundColor = ThemeManager.Instance._CurrentTheme._CameraBackground;
            // The logo gets the theme's sprite and is reparented under the systems panel at a
            // fixed anchored position. A pointer-click trigger opens a web page.
            _Referencies._Logo.GetComponent<Image>().sprite = ThemeManager.Instance._CurrentTheme._LogoSprite;
            _Referencies._Logo.transform.SetParent(CanvasUIReferencesHolder.s_Instance._SystemsPanel.transform);
            _Referencies._Logo.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-97.2f, -9.400024f);
            _Referencies._Logo.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerClick,
                delegate ()
                {
                    Application.OpenURL("www.anatomy-vendor.example");
                });
        }

        /// <summary>
        /// The listener called when the environment is switched
        /// </summary>
        private void EnvironmentListener()
        {
            // Advances the environment manager to its next environment.
            AnatomyModuleManager.Instance.EnvironmentManager.CycleEnvironmets();
        }

        /// <summary>
        /// Sets the status for model specific functions (in/accessible)
        /// </summary>
        /// <param name="status">The new status</param>
        private void SetStatusForModelSpecificFunctions(bool status)
        {
            // false first switches multiselect and search off, then makes both non-interactable.
            // true only makes them interactable again and leaves their on/off state unchanged.
            if (!status)
            {
                SetMultiselectOff?.Invoke();
                SetSearchOff?.Invoke();
            }

            SetSearchInteractable?.Invoke(status);
            SetMultiselectInteractable?.Invoke(status);
        }
        public void LoadingPercent(float percent)
        {
            // The percentage is passed to the loading UI as the float's default string form, so
            // 0.5 becomes "0.5".
            LoadingUIManager.Instance.SetTotalProgress(percent.ToString());
        }

        #endregion General methods
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Tears down roughly in reverse order of initialization. Hand-tracking controllers are
            // hidden first.
            if (VRControllerManager.Instance != null && VRControllerManager.Instance.HasHandTracking)
            {
                VRControllerManager.Instance.GesturesController.LeftHandUIController.SetControllerVisible(false);
                VRControllerManager.Instance.GesturesController.RightHandUIController.SetControllerVisible(false);
            }

            // Delegates held by other singletons are cleared, so they no longer call into this
            // manager after teardown.
            AnatomyDataManager.Instance.OpenMultiselection = null;
            AnatomyModuleManager.Instance.SetModelModeAndNotifyUI = null;

            yield return MenuUIController.DestroyFeature();
            yield return Topographic.DestroyFeature();

            // Uses the same guards as InitializeFeature, so a child that was never initialized is
            // not destroyed.
            if (!AppManager.Instance._IsWeb)
            {
                yield return WorkSpaceSceneUIManager.DestroyFeature();

                if (AppManager.Instance._ExamverseCanCreateQuestion && !AppManager.Instance._IsPhone)
                {
                    yield return AnatomyQuestionUIManager.DestroyFeature();
                }
            }

            yield return ToolsUIManager.DestroyFeature();
            yield return PartToolsUIManager.DestroyFeature();
            yield return FeatureMappingUIManager.DestroyFeature();
            yield return MicroscopicUIManager.DestroyFeature();
            yield return SearchUIManager.DestroyFeature();
            yield return ActionsUIManager.DestroyFeature();
            yield return RegionalUIManager.DestroyFeature();
            yield return SystemsUIManager.DestroyFeature();
            yield return AnatomyDataUIManager.DestroyFeature();
            yield return TreeDiagramUIManager.DestroyFeature();

            if (!AppManager.Instance._IsVR)
            {
                yield return ViewportUIListeners.instance.DestroyFeature();
            }


            // Destroys every registered left-panel toggle's GameObject, then clears the registry.
            foreach (Toggle toggle in _LeftPanelToggles.Values)
            {
                Destroy(toggle.gameObject);
            }

            _LeftPanelToggles.Clear();

            // Child references are released, and then the whole canvas is destroyed.
            WorkSpaceSceneUIManager = null;
            AnatomyQuestionUIManager = null;
            AnatomyDataUIManager = null;
            Topographic = null;
            PartToolsUIManager = null;
            ToolsUIManager = null;
            MicroscopicUIManager = null;
            RegionalUIManager = null;
            SearchUIManager = null;
            FeatureMappingUIManager = null;
            SystemsUIManager = null;
            ActionsUIManager = null;
            Destroy(_Canvas);

            yield return null;
        }

        private void AddUserInteractionAsAnalyticsEntry(bool status, string entryID)
        {
            // Only openings are logged, as an "Anatomy/" entry followed by the ID; closing records
            // nothing.
            if (status)
            {
                AnalyticsManager.RegisterEntry("Anatomy/" + entryID);
            }
        }

        void Update()
        {
            try
            {
                // Every frame, the action time slider follows the actions manager's current time.
                // Any exception, for example when the panel or manager is not available, is
                // swallowed so Update keeps running.
                CanvasUIReferencesHolder.s_Instance._ActionControlsPanel.ActionTimeSlider.value = AnatomyModuleManager.Instance.ActionsManager.GetActionTime();
            }
            catch
            {

            }

        }
        /// <summary>
        /// Method used to open and close functions, param string is the module UI called to open or close. param status is the bool we want to set the UI
        /// </summary>
        /// <param name="Mode"></param>
        /// <param name="status"></param>
        public void FunctionsListener(string Mode, bool status)
        {
            Tester.Log("OPEN: " + Mode, "white");

            //PC and Mobile call methods slightly different, therefore we have to differentiate between these two platforms.
            if (!AppManager.Instance._IsVR)
            {
                // Outside VR, Mode must be a key of _LeftPanelToggles, that is, a FunctionsIds
                // name; an unregistered key throws. Unity's object check treats a destroyed toggle
                // as false.
                if (_LeftPanelToggles[Mode]) //if the toggle exists, set its status
                {
                    _LeftPanelToggles[Mode].isOn = status;
                }
                else //if button has a button, call the module method and trigger it
                {
                    _LeftPanelToggles[Mode].isOn = status;
                    _menuToggleListeners[Mode].Invoke(status);
                }

            }
            //VR has a different set up where each main module has their own manager with methods, therefore we do not need to verify if module has toggle or button. 
            else if (AppManager.Instance._IsVR)
            {
                //if Mode has a toggle component and mode is not microscoping (micro is on a special button in vr)
                if (_LeftPanelToggles[Mode] && Mode != "Microscopic")
                {
                    _LeftPanelToggles[Mode].isOn = status;
                }
                else
                {
                    // In VR, Microscopic, or a toggle that fails the object check, is driven by
                    // calling its registered listener directly, without changing any toggle state.
                    _menuToggleListeners[Mode].Invoke(status);
                }
            }
        }
    }
}
