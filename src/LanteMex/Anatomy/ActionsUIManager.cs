/*
 * Builds and runs the actions panel. InitializeFeature loads three XML text assets through
 * Addressables: a map from action name to thumbnail address, the per-action category indexes
 * (turned into the ListAnimStructure tree), and the category, header and subcategory IDs. It then
 * creates the category toggles, the favourites toggle, the minimize or close controls and the
 * playback controls panel. Turning on a category rebuilds the subcategory headers and buttons.
 * Choosing a subcategory, or favourites, creates action buttons, each with an asynchronously
 * loaded thumbnail and a favourite toggle. Created objects and sprite handles are tracked in lists
 * so DeleteActionButtons and ClearSubCategoriesPanel can destroy or release them before each
 * rebuild, and DestroyFeature releases the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Languages;
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Lazily created singleton. The private constructor makes Instance the only way to get one.
    /// DestroyFeature nulls _instance, so the next Instance access builds a new object with empty
    /// lists that must be initialized again.
    /// </summary>
    public class ActionsUIManager : IFeature
    {
        private static ActionsUIManager _instance;

        /// <summary>
        /// Creates the manager on first access. InitializeFeature must still run before any other
        /// member, because it assigns the panel references every other method reads.
        /// </summary>
        public static ActionsUIManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ActionsUIManager();
                return _instance;
            }
        }

        /// <summary>
        /// Assigned inside creation callbacks. _minimizeActionsToggle is created only outside VR
        /// and _minimizeControlsToggle only on phones, so both stay null elsewhere.
        /// </summary>
        Toggle _playPauseToggle;
        Toggle _minimizeActionsToggle;
        Toggle _minimizeControlsToggle;
        ActionsPanel _actionsPanel;
        ActionControllsPanel actionControlsPanel;

        /// <summary>
        /// Handles of the running slide coroutines. A new request stops the old one first, so two
        /// lerps never write the same anchoredPosition at once.
        /// </summary>
        Coroutine _panelCoroutine;
        Coroutine _arrowCoroutine;
        Coroutine _controlsPanelCoroutine;
        Coroutine _arrowControlsCoroutine;

        /// <summary>
        /// Created lazily on the first UpdateActionTitle call.
        /// </summary>
        private Text _currentActionTitle;
        /// <summary>
        /// Assigned only in the VR branch of InitializeFeature. SetLabelVR returns early while it
        /// is null.
        /// </summary>
        private Text _vrTextLabel;

        /// <summary>
        /// Set true when an opened action finishes loading and cleared by ResetActionsUI.
        /// EnableControlsPanel opens the controls panel only while this is true.
        /// </summary>
        private bool _playerInitialized;
        /// <summary>
        /// Toggle of category "S01", the only category toggle that starts on. ResetActionsUI turns
        /// it back on.
        /// </summary>
        private Toggle initialsystemtoggle;

        /// <summary>
        /// Keyed by the first field of each "key;address" line in the thumbnails XML. EnableActions
        /// looks entries up by the action TextAsset name.
        /// </summary>
        private Dictionary<string, AddressableItem> _actionThumbnailsAddressables = new Dictionary<string, AddressableItem>();
        /// <summary>
        /// Action buttons currently shown, destroyed by DeleteActionButtons.
        /// </summary>
        private List<GameObject> _currentActionButtons = new List<GameObject>();
        public List<GameObject> _CurrentActionButtons
        {
            get
            {
                return _currentActionButtons;
            }
        }
        /// <summary>
        /// Subcategory title labels created by CreateActionButtons, destroyed with the action
        /// buttons.
        /// </summary>
        private List<GameObject> _currentActionHeaders = new List<GameObject>();
        public List<GameObject> _CurrentActionHeaders
        {
            get
            {
                return _currentActionHeaders;
            }
        }
        /// <summary>
        /// Header holders, plus the event-trigger objects of their scrolling labels, destroyed by
        /// ClearSubCategoriesPanel together with the subcategory buttons below.
        /// </summary>
        public List<GameObject> _currentActionSubcategoriesLabels = new List<GameObject>();
        public List<GameObject> _currentActionSubcategoriesButtons = new List<GameObject>();
        /// <summary>
        /// One thumbnail handle per action name, released and cleared in DeleteActionButtons.
        /// </summary>
        private Dictionary<string, AsyncOperationHandle<Sprite>> _currentHandleSprites = new Dictionary<string, AsyncOperationHandle<Sprite>>();

        /// <summary>
        /// CreateSubCategories uses a category's position in this list as the index into
        /// ListAnimStructure._cat.
        /// </summary>
        private List<string> _actionCategories = new List<string>();
        private List<string> _actionNames = new List<string>();
        private List<int> _actionCategoriesIndexes = new List<int>();
        private List<int> _actionSubCategoriesIndexes = new List<int>();
        private List<int> _actionSubCategoryGroupsIndexes = new List<int>();
        /// <summary>
        /// Indexed by the numeric header value stored in CategoriesSet.MainCategories.
        /// </summary>
        private List<string> _actionCategoriesHeaderIds = new List<string>();
        /// <summary>
        /// Indexed by CategoriesSub.SubCategoryIndex.
        /// </summary>
        private List<string> _actionSubCategoriesIds = new List<string>();
        /// <summary>
        /// Category last passed to CreateSubCategories; the back button rebuilds it.
        /// </summary>
        private string _currentCategoryID;
        // lista de buttons del panel donde le seteas propiedades
        public List<UIInfoBase> _ActionsColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Created only outside VR. Every use is behind the same !_IsVR check.
        /// </summary>
        private GameObject _backButton;

        public Action _ResetActionsUI;
        /// <summary>
        /// Action ID of the last clicked action button, reused to retranslate the title when the
        /// language changes.
        /// </summary>
        string currentid;

        /// <summary>
        /// Handles of the three XML assets, released in DestroyFeature.
        /// </summary>
        List<AsyncOperationHandle<TextAsset>> _standardHandles = new List<AsyncOperationHandle<TextAsset>>();

        private ActionsUIManager() { }

        /// <summary>
        /// Opens the panel and its subcategory views while the UI is built, then closes them again
        /// near the end. The three loads are awaited in order. The code after them depends on the
        /// third callback having filled _actionCategories.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _actionsPanel = CanvasUIReferencesHolder.s_Instance._ActionsPanel;
            actionControlsPanel = CanvasUIReferencesHolder.s_Instance._ActionControlsPanel;

            _actionsPanel.SetPanelActive(true, false);
            _actionsPanel._ActionSubCategoriesScrollView.SetActive(true);
            _actionsPanel._SubCategoriesTitlesRect.gameObject.SetActive(true);

            // Each holder path is split on ';' into key and address. A path without a ';' (index
            // out of range) or a repeated key (Dictionary.Add throws) is caught and logged, and
            // the loop moves on to the next path.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Icons/AnimationThumbnails.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _standardHandles.Add(handle);
                LoadDataFromXml xmlLoadData = new LoadDataFromXml();
                xmlLoadData.LoadXMLFromString(handle.Result.text);
                foreach (string path in xmlLoadData.HolderPaths)
                {
                    var splitpath = path.Split(";", StringSplitOptions.None);
                    try
                    {
                        _actionThumbnailsAddressables.Add(splitpath[0], new AddressableItem(splitpath[0], splitpath[1]));
                    }
                    catch
                    {
                        Tester.Log("AddressablesAnimationsPath.xml" + path + " failed");
                    }
                }
            });
            // Copies the four parallel per-action lists and builds the category tree from the same
            // indexing object.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Animations2021/AnimationsList.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _standardHandles.Add(handle);
                ActionDataIndexing controller = new ActionDataIndexing();
                controller.LoadXMLFromString(handle.Result.text);
                _actionNames = controller.DataNameID;
                _actionCategoriesIndexes = controller.DataCategory;
                _actionSubCategoriesIndexes = controller.DataSubCategorie;
                _actionSubCategoryGroupsIndexes = controller.DataChildSubCategorie;
                SetupCategories(controller);
            });
            // Replaces the category, header and subcategory ID lists with the loaded ones.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AnimationCategoriesIds.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _standardHandles.Add(handle);
                AnimationCategoriesIds animationCategoriesIds = new AnimationCategoriesIds();
                animationCategoriesIds.LoadAnimationIdsFromXmls(handle.Result.text);
                _actionCategories = animationCategoriesIds.DataCategories;
                _actionCategoriesHeaderIds = animationCategoriesIds.AnimationHeadersIds;
                _actionSubCategoriesIds = animationCategoriesIds.AnimationSubCategoryIds;
            });
            // List.Remove drops only the first match and does nothing if there is none. Entries
            // after it move down one position, and that position is what CreateSubCategories uses
            // to index ListAnimStructure._cat.
            _actionCategories.Remove("S10");
            // Runs before any toggle exists, so _backButton is already built (outside VR) when a
            // category toggle's callback reaches CreateSubCategories.
            InitializeMainUI();

            foreach (string system in _actionCategories)
            {
                // Captured by the two lambdas below so each toggle knows its own category ID.
                string temp = system;
                // Unavailable systems get a Locked toggle instead of an Active one.
                ItemStatus statusdefault = AnatomyModuleManager.Instance.ActionsSystemIsAvailable(system) ? ItemStatus.Active : ItemStatus.Locked;
                // Assumes every category has a matching entry in _SystemFunctions. Find returns
                // null otherwise, and reading _Label would throw.
                string functionLabel = AppManager.Instance._UIData._SystemFunctions.Find(x => x._FunctionID == system)._Label;

                // In VR the toggle text is empty; SetLabelVR writes the chosen category into the
                // header label instead.
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _actionsPanel._ActionCategoriesHolder, "I" + system, AppManager.Instance._IsVR ? "" : functionLabel, statusdefault, (boolvalue) =>
                {
                    _actionsPanel._ActionsScrollbar.GetComponent<Scrollbar>().value = 1f; // ResetPosition

                    if (AppManager.Instance._IsVR)
                    {
                        SetLabelVR("MM0005", temp);
                    }
                    // Only turning on rebuilds. The toggle that turns off because another one in
                    // the group turned on does nothing here.
                    if (boolvalue)
                    {
                        CreateSubCategories(temp);
                    }
                }, _actionsPanel._ActionsCategoryRect, (toggleInfo) =>
                {
                    // All category toggles, and the favourites toggle, share one ToggleGroup, so
                    // only one can be on at a time.
                    toggleInfo._Toggle.group = CanvasUIReferencesHolder.s_Instance._ActionsPanel._ActionCategoriesHolder.GetComponent<ToggleGroup>();
                    toggleInfo._Toggle.isOn = temp == "S01" ? true : false; // Esto evita un bug de animaciones al reset.
                    if (temp == "S01")
                        initialsystemtoggle = toggleInfo._Toggle;
                    _ActionsColoredElements.Add(toggleInfo);
                });
            }

            // Favourites toggle. Turning it on clears both the subcategory and action panels and
            // lists the favourite action IDs directly. Turning it off removes only the action
            // buttons.
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _actionsPanel._ActionCategoriesHolder, "I0020", "", ItemStatus.Active, (boolvalue) =>
            {
                _actionsPanel._ActionsScrollbar.GetComponent<Scrollbar>().value = 1f; // ResetPosition
                if (boolvalue)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        SetLabelVR("MM0005", "MM0011");
                    }
                    DeleteActionButtons();
                    ClearSubCategoriesPanel();
                    EnableActions(AnatomyModuleManager.Instance.ActionsManager._ActionsFavoriteIds);
                }
                else
                {
                    DeleteActionButtons();
                }
                Tester.Log("FAVOURITE ACTIONS "+boolvalue, "white");

            }, _actionsPanel._ActionsCategoryRect, (toggleInfo) =>
            {
                toggleInfo._Toggle.group = _actionsPanel._ActionCategoriesHolder.GetComponent<ToggleGroup>();
                _ActionsColoredElements.Add(toggleInfo);
            }).transform.SetAsFirstSibling(); // First element is AddActions

            yield return null;// usado para cuando haya addressables y en OnLoad no esta inicializado
            
            
            // Outside VR, adds a minimize arrow. In VR, adds a close button and the header label
            // used by SetLabelVR.
            if (!AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, _actionsPanel._MinimizeActionsTogglePosition.parent, "I0004", "", ItemStatus.Active, (value) =>
                {
                    _actionsPanel._ActionsScrollbar.GetComponent<Scrollbar>().value = 1f; // ResetPosition
                    _actionsPanel._SubCategoriesTitlesRect.gameObject.SetActive(false);
                    // Passing true slides the panel in and false slides it out (see
                    // TogglePanelStatus). The toggle starts on.
                    HandlePanelStatus(value);
                },  _actionsPanel._MinimizeActionsTogglePosition, (toggleInfo) =>
                {
                    toggleInfo._Toggle.isOn = true;
                    _minimizeActionsToggle = toggleInfo._Toggle;
                    // Added after isOn is set, so it reacts only to later changes: on gives an x
                    // scale of 1, off mirrors the arrow with -1.
                    toggleInfo._Toggle.onValueChanged.AddListener((boolValue) =>
                    {
                        toggleInfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? 1f : -1f, 1, 1);
                    });
                    _ActionsColoredElements.Add(toggleInfo);
                });
            }
            else
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, CanvasUIReferencesHolder.s_Instance._ActionsPanel._CloseActionsPosition.parent, "I0005", "", ItemStatus.Active, () =>
                 {
                     // Closing unticks the Actions toggle in the left panel, closes this panel and
                     // opens the main menu.
                     ModelUIManager.s_Instance._LeftPanelToggles.GetValueOrDefault(FunctionsIds.Actions.ToString()).isOn = false;
                     CanvasUIReferencesHolder.s_Instance._ActionsPanel.ClosePanel(false);
                     CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel(false);
                 }, CanvasUIReferencesHolder.s_Instance._ActionsPanel._CloseActionsPosition, (button) =>
                 {
                     _ActionsColoredElements.Add(button);
                 });
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _actionsPanel._Header.parent, "Actions", AppManager.Instance._UIData._HeaderTextSettings, _actionsPanel._Header, "MM0006", (text) =>
                {
                    _vrTextLabel = text._LabelText;
                });
                // Needs at least one category; with an empty list, indexing [0] throws.
                SetLabelVR("MM0005", _actionCategories[0]);
            }
            _actionsPanel._SubCategoriesTitlesRect.gameObject.SetActive(false);
            _actionsPanel.SetPanelActive(false, false);
                
            // Runs after the actions panel is built and hidden. It sets up stop, play and loop,
            // and on phones the controls minimize arrow.
            InitializeControlsPanel();
            
            _ResetActionsUI = new Action(ResetActionsUI);
            
            // Subscribed with a method group so DestroyFeature can remove the same handler with
            // -=.
            LanguagesController.Instance._SetPrimaryLanguage += SetLanguageActionsControlPanel;

            if (AppManager.Instance._IsPhone)
            {
                // Phone only; DestroyFeature unsubscribes under the same condition.
                AnatomyModuleManager.Instance.ActionsManager.ActionOpenedMobile += SelectActionMobile;
            }
            
        }
        
        /// <summary>
        /// Runs when an action button is clicked on a phone. Turning the minimize toggle off slides
        /// the actions panel out. The Unity null check also skips a destroyed toggle.
        /// </summary>
        private void SelectActionMobile()
        {
            if (_minimizeActionsToggle)
            {
                _minimizeActionsToggle.isOn = false;
            }
        }

        /// <summary>
        /// Turning the "S01" toggle on makes the group switch off whichever toggle was on, and its
        /// callback rebuilds that category's subcategories.
        /// </summary>
        public void ResetActionsUI()
        {
            _playerInitialized = false;
            initialsystemtoggle.isOn = true;
        }

        /// <summary>
        /// Stops both running slides before restarting, so a quick double press always animates
        /// toward the latest state. The arrow slides only on phones.
        /// </summary>
        private void HandleControlsPanelStatus(bool status)
        {
            if (_controlsPanelCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_controlsPanelCoroutine);
            }

            if (_arrowControlsCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_arrowControlsCoroutine);
            }
            
            _controlsPanelCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleControlsPanelStatus(status));

            if (AppManager.Instance._IsPhone)
            {
                _arrowControlsCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowControlsStatus(status));
            }
        }

        /// <summary>
        /// With status true the target y is the main menu panel height; with false it is minus the
        /// panel's own height. For example, a 120 high menu and a 200 high panel give 120 and -200.
        /// The 0.4 second lerp starts from the current y, so an interrupted slide continues from
        /// where it stopped.
        /// </summary>
        private IEnumerator ToggleControlsPanelStatus(bool status)
        {
            RectTransform controlsPanelRect = actionControlsPanel.GetComponent<RectTransform>();
            float endPosition = status ? CanvasUIReferencesHolder.s_Instance._MainMenuPanel.GetComponent<RectTransform>().rect.height : -controlsPanelRect.rect.height;
            yield return LerpFunctions.LerpFloat(controlsPanelRect.anchoredPosition.y, endPosition, 0.4f, (floatValue) =>
                {
                    controlsPanelRect.anchoredPosition = new Vector3(controlsPanelRect.anchoredPosition.x, floatValue);
                }
            );
        }

        /// <summary>
        /// With status true the target y is the arrow root height; with false it is that height
        /// plus the controls panel and main menu heights. For example, heights 40, 200 and 120 give
        /// 40 and 360.
        /// </summary>
        private IEnumerator ToggleArrowControlsStatus(bool status)
        {
            RectTransform arrowRootRect = actionControlsPanel._MinimizeActionsControlsRectRoot;
            RectTransform controlsPanelRect = actionControlsPanel.GetComponent<RectTransform>();
            float endPosition = status ? arrowRootRect.rect.height : arrowRootRect.rect.height + controlsPanelRect.rect.height + CanvasUIReferencesHolder.s_Instance._MainMenuPanel.GetComponent<RectTransform>().rect.height;
            yield return LerpFunctions.LerpFloat(arrowRootRect.anchoredPosition.y, endPosition, 0.4f, (floatValue) =>
                {
                    arrowRootRect.anchoredPosition = new Vector3(arrowRootRect.anchoredPosition.x, floatValue);
                }
            );
        }

        /// <summary>
        /// Same stop-then-restart pattern as HandleControlsPanelStatus, for the actions panel and
        /// its arrow background.
        /// </summary>
        private void HandlePanelStatus(bool status)
        {
            if (_panelCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_panelCoroutine);
            }

            if (_arrowCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_arrowCoroutine);
            }
            
            _panelCoroutine = CoroutineInvoker.Instance.StartCoroutine(TogglePanelStatus(status));

            if (AppManager.Instance._IsPhone)
            {
                _arrowCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowStatus(status));
            }
        }

        /// <summary>
        /// Status true lerps x from the panel width down to 0, and false lerps from 0 to the width.
        /// For example, a 300 wide panel moves 300 to 0 or 0 to 300, always from those fixed ends
        /// rather than the current x. Off phones the arrow background's pixelsPerUnitMultiplier
        /// then runs 2.5 to 5 (or back) over 1.2 seconds, after the slide has finished.
        /// </summary>
        private IEnumerator TogglePanelStatus(bool status)
        {
            RectTransform actionsPanelRect = _actionsPanel.GetComponent<RectTransform>();
            Image arrowBackground = _actionsPanel._MinimizeActionsTogglePosition.parent.GetComponent<Image>();
            yield return LerpFunctions.LerpFloat(!status ? 0.0f : actionsPanelRect.rect.width, !status ? actionsPanelRect.rect.width : 0.0f, 0.4f, (floatValue) =>
                {
                    actionsPanelRect.anchoredPosition = new Vector3(floatValue, actionsPanelRect.anchoredPosition.y);
                }
            );
            if (!AppManager.Instance._IsPhone)
            {
                yield return LerpFunctions.LerpFloat(status ? 2.5f : 5f, status ? 5f : 2.5f, 1.2f, (floatValue) =>
                    {
                        arrowBackground.pixelsPerUnitMultiplier = floatValue;
                    }
                );    
            }
        }

        /// <summary>
        /// Status true puts the arrow at minus half its width; false moves it a further panel width
        /// left. For example, a 60 wide arrow and a 300 wide panel give -30 and -330.
        /// </summary>
        private IEnumerator ToggleArrowStatus(bool status)
        {
            RectTransform arrowRootRect = _actionsPanel._MinimizeBackground;
            RectTransform actionsPanelRect = _actionsPanel.GetComponent<RectTransform>();
            float endPosition = status ? -arrowRootRect.sizeDelta.x / 2 : -(arrowRootRect.sizeDelta.x / 2 + actionsPanelRect.rect.width);
            yield return LerpFunctions.LerpFloat(arrowRootRect.anchoredPosition.x, endPosition, 0.4f, (floatValue) =>
                {
                    arrowRootRect.anchoredPosition = new Vector3(floatValue, arrowRootRect.anchoredPosition.y);
                }
            );
        }

        /// <summary>
        /// Finds the label of the function whose ID matches systemID. If one is found, the text is
        /// "region - system", both translated. If none is found, "MM0011" (sent by the favourites
        /// toggle) is translated as the system part itself; any other ID shows only the region
        /// label.
        /// </summary>
        void SetLabelVR(string regionalLabelID, string systemID)
        {
            if (_vrTextLabel == null)
            {
                return;
            }

            string fetchedSystemLabel = "";
            foreach (var function in AppManager.Instance._UIData._SystemFunctions)
            {
                if(function._FunctionID == systemID)
                {
                    fetchedSystemLabel = function._Label;
                    break;
                }
            }

            if (string.IsNullOrEmpty(fetchedSystemLabel))
            {
                if (systemID == "MM0011")
                {
                    _vrTextLabel.text = LanguagesController.Instance.ReturnTranslationofId(regionalLabelID) + " - " + LanguagesController.Instance.ReturnTranslationofId(systemID);
                    return;
                }
                _vrTextLabel.text = LanguagesController.Instance.ReturnTranslationofId(regionalLabelID);
                return;
            }
            _vrTextLabel.text = LanguagesController.Instance.ReturnTranslationofId(regionalLabelID) + " - " + LanguagesController.Instance.ReturnTranslationofId(fetchedSystemLabel);
        }

        /// <summary>
        /// Each control first acts on the local animation. Only when CheckNet passes does it send a
        /// dictionary, whose Order comes from NetworkManager.IncStateCounter, through OnModeAction
        /// with its own code, so offline use still works locally.
        /// </summary>
        private void InitializeControlsPanel()
        {
            GameObject stopButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, actionControlsPanel._ActionStopToggle.parent, "I0072", "", ItemStatus.Active, () =>
            {
                // Unticks play/pause so its state shows the stop.
                if (_playPauseToggle)
                {
                    _playPauseToggle.isOn = false;
                }
                AnatomyModuleManager.Instance.ActionsManager.StopAnimation(true);
                if (!NetworkManager.Instance.CheckNet(false)) { return; }
                var stopDICT = new Dictionary<string, object>()
                {
                    { "Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(6500, stopDICT, null);
            }, actionControlsPanel._ActionStopToggle, (button) =>
            {
                _ActionsColoredElements.Add(button);
            });
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, actionControlsPanel.ActionPlayToggle.parent, "I0049", "", ItemStatus.Active, (status) =>
            {
                AnatomyModuleManager.Instance.ActionsManager.PlayPauseAnimation(status);
                if (!NetworkManager.Instance.CheckNet(false)) { return; }
                var playPauseDICT = new Dictionary<string, object>()
                {
                    { "Status", status },
                    { "Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(6600, playPauseDICT, null);
            }, actionControlsPanel.ActionPlayToggle, (toggleInfo) =>
            {
                toggleInfo._Checkmark.gameObject.SetActive(false); // To activate when stop functionality is disabled
                _playPauseToggle = toggleInfo._Toggle;
                _ActionsColoredElements.Add(toggleInfo);
            }, null, "I0048");
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, actionControlsPanel.ActionLoopToggle.parent, "I0054", "", ItemStatus.Active, (status) =>
            {
                AnatomyModuleManager.Instance.ActionsManager.LoopAnimation(status);
                if (!NetworkManager.Instance.CheckNet(false)) { return; }
                var loopDICT = new Dictionary<string, object>()
                {
                    { "Status", status },
                    { "Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(6700, loopDICT, null);
            }, actionControlsPanel.ActionLoopToggle, (toggleInfo) =>
            {
                // Loop starts on.
                toggleInfo._Toggle.isOn = true;
                _ActionsColoredElements.Add(toggleInfo);
            });

            if (AppManager.Instance._IsPhone)
            {
                AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, actionControlsPanel._MinimizeActionsControlsRect.parent, "I0004", "", ItemStatus.Active, (boolValue) =>
                {
                    HandleControlsPanelStatus(boolValue);
                }, actionControlsPanel._MinimizeActionsControlsRect, (toggleinfo) =>
                {
                    // isOn is forced off, the listener is attached, and then isOn is set on at
                    // 452. That change goes through the listener, which sets the arrow's starting
                    // orientation: rotated on mobile, mirrored otherwise.
                    toggleinfo._Toggle.isOn = false;
                    toggleinfo._Toggle.onValueChanged.AddListener((boolValue) =>
                    {
                        if (AppManager.Instance._IsMobile)
                            toggleinfo._Toggle.gameObject.transform.localEulerAngles = new Vector3(0, 0, boolValue ? -90 : 90);
                        else
                            toggleinfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? -1 : 1, 1, 1);
                    });
                    _minimizeControlsToggle = toggleinfo._Toggle;
                    _ActionsColoredElements.Add(toggleinfo);
                    _minimizeControlsToggle.isOn = true;
                });
            }
            // Plain assignment, so it replaces any handler set earlier. Ticks play/pause once a
            // spawned action starts.
            AnatomyModuleManager.Instance.ActionsManager.OnActionSpawned = () =>
            {
                if (_playPauseToggle)
                {
                    _playPauseToggle.isOn = true;
                }
            };
            // Runs the stop button's own click handler, so an external stop does the same local
            // reset and network message as a user click.
            AnatomyModuleManager.Instance.ActionsManager.OnActionStopped = () =>
            {
                stopButton.GetComponent<MenuButtonInfo>()._Button.onClick?.Invoke();
            };
        }

        void UpdateActionTitle(string newTitle)
        {
            if (_currentActionTitle == null)
            {
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, actionControlsPanel._ActionTitleTextPosition.parent, LanguagesController.Instance.ReturnTranslationofId(newTitle), AppManager.Instance._UIData._HeaderTextSettings, actionControlsPanel._ActionTitleTextPosition, LanguagesController.Instance.ReturnTranslationofId(newTitle), (textInfo) =>
                {
                    _currentActionTitle = textInfo._LabelText;
                    _ActionsColoredElements.Add(textInfo);
                    if (AppManager.Instance._IsVR)
                    {
                        _currentActionTitle.resizeTextForBestFit = true;
                        _currentActionTitle.horizontalOverflow = HorizontalWrapMode.Wrap;
                    }
                });
            }
            _currentActionTitle.text = LanguagesController.Instance.ReturnTranslationofId(newTitle);
            Tester.Log("ACTION TITLE", _currentActionTitle);
        }
        
        /// <summary>
        /// Unsubscribes, releases the XML handles, and destroys the action buttons, which also
        /// releases their thumbnail handles. It then clears the thumbnail map and nulls _instance,
        /// so the next Instance access starts from scratch.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            if (AppManager.Instance._IsPhone)
            {
                AnatomyModuleManager.Instance.ActionsManager.ActionOpenedMobile -= SelectActionMobile;
            }
            foreach (AsyncOperationHandle<TextAsset> handle in _standardHandles)
            {
                Addressables.Release(handle);
            }
            _standardHandles.Clear();
            DeleteActionButtons();
            _actionThumbnailsAddressables.Clear();
            LanguagesController.Instance._SetPrimaryLanguage -= SetLanguageActionsControlPanel;
            _ResetActionsUI = null;
            _instance = null;
            yield return null;
        }

        /// <summary>
        /// categoryID must be in _actionCategories; otherwise IndexOf returns -1 and _cat[-1]
        /// throws. The method clears both panels, hides the action grid and the back button, and
        /// shows the subcategory list. It then builds one tinted header per CategoriesSet and one
        /// button per CategoriesSub beneath it.
        /// </summary>
        void CreateSubCategories(string categoryID)
        {
            _currentCategoryID = categoryID;
            int index = _actionCategories.IndexOf(categoryID);
            ClearSubCategoriesPanel();
            DeleteActionButtons();

            _actionsPanel._ActionSubCategoriesActionButtonsScrollViewGO.SetActive(false);
            if (!AppManager.Instance._IsVR)
            {
                _backButton.SetActive(false);
            }
            _actionsPanel._ActionSubCategoriesScrollView.gameObject.SetActive(true);

            for (int i = 0; i < ListAnimStructure._cat[index]._Cat.Count; i++)
            {
                // MainCategories holds an integer stored as a string, converted back here to index
                // the header IDs; for example, "3" reads _actionCategoriesHeaderIds[3].
                // Convert.ToInt16 throws for values outside the short range.
                int headerID = Convert.ToInt16(ListAnimStructure._cat[index]._Cat[i].MainCategories);
                GameObject imageSubCateggoryHolder = AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, _actionsPanel._SubCategoriesTitlesRect.parent, "", _actionsPanel._SubCategoriesTitlesRect, imageInfo =>
                {
                    imageInfo._ItemImage.color = ThemeManager.Instance._CurrentTheme._HeaderColor;
                });
                _currentActionSubcategoriesLabels.Add(imageSubCateggoryHolder);

                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, imageSubCateggoryHolder.transform, _actionCategoriesHeaderIds[headerID], AppManager.Instance._UIData._HeaderTextSettings, _actionsPanel._SubCategoriesTitlesRect, _actionCategoriesHeaderIds[headerID], (textinfo) =>
                {
                    textinfo._LabelText.fontSize = AppManager.Instance._UIData._PartToolButtonFontSize;
                    // Also tracks the scrolling label's event-trigger object, so
                    // ClearSubCategoriesPanel destroys it as well.
                    _currentActionSubcategoriesLabels.Add(textinfo._LabelText.GetComponent<ScrollingText_Legacy>()._TargetEventTrigger);
                    _ActionsColoredElements.Add(textinfo);
                    textinfo.GetComponent<RectTransform>().RecenterLocally();
                });
                for (int j = 0; j < ListAnimStructure._cat[index]._Cat[i].SubCategories.Count; j++)
                {
                    // A C# for loop reuses one variable across iterations, so these copies keep
                    // each button's indexes. Without them, every click would read the final loop
                    // values. localJ holds i.
                    int localIndex = index;
                    int localJ = i;
                    int localK = j;
                    int subcategoryindex = ListAnimStructure._cat[index]._Cat[i].SubCategories[j].SubCategoryIndex;
                    AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _actionsPanel._ActionSubCategoriesHolder, _actionSubCategoriesIds[subcategoryindex], () =>
                    {
                        // Outside VR, showing actions hides the subcategory list, and the back
                        // button's rebuild clears the old buttons. In VR both stay visible, so the
                        // previous buttons are removed here first.
                        if (AppManager.Instance._IsVR)
                        {
                            DeleteActionButtons();
                        }
                        CreateActionButtons(ListAnimStructure._cat[localIndex]._Cat[localJ].SubCategories[localK].AnimationIDs, _actionSubCategoriesIds[subcategoryindex]);
                    }, AppManager.Instance._UIData._VerticalItemSize, _actionsPanel._SubCategoryRect, (buttoninfo) =>
                    {
                        _currentActionSubcategoriesButtons.Add(buttoninfo.gameObject);
                        _ActionsColoredElements.Add(buttoninfo);
                    });
                }
            }
        }

        /// <summary>
        /// Shows the action grid and, outside VR, the back button while hiding the subcategory
        /// list. It then sizes the item template to the grid cell, adds the subcategory title and
        /// creates the buttons.
        /// </summary>
        void CreateActionButtons(List<string> actionsIDs, string categoryTitle)
        {
            _actionsPanel._ActionSubCategoriesActionButtonsScrollViewGO.SetActive(true);
            if (!AppManager.Instance._IsVR)
            {
                _backButton.SetActive(true);
                _actionsPanel._ActionSubCategoriesScrollView.SetActive(false);
            }
            _actionsPanel._ActionItemPosition.sizeDelta = _actionsPanel._ActionSubCategoriesActionButtonsHolder.GetComponent<GridLayoutGroup>().cellSize;
            
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _actionsPanel._SubcategoryTitlePosition.parent, categoryTitle, AppManager.Instance._UIData._HeaderTextSettings, _actionsPanel._SubcategoryTitlePosition, categoryTitle, (textinfo) =>
            {
                textinfo._LabelText.fontSize = AppManager.Instance._UIData._PartToolButtonFontSize;
                _currentActionHeaders.Add(textinfo.gameObject);
                _ActionsColoredElements.Add(textinfo);
            });
            EnableActions(actionsIDs);
        }

        /// <summary>
        /// Every ID must be a key of ActionXmlFiles, and its TextAsset name a key of the thumbnail
        /// map; a missing key throws KeyNotFoundException. Buttons are appended without clearing,
        /// so callers clear first.
        /// </summary>
        void EnableActions(List<string> ids)
        {
            // The favourites path can arrive with the grid hidden, so this shows it and sizes the
            // template the same way CreateActionButtons does.
            if (!_actionsPanel._ActionSubCategoriesActionButtonsScrollViewGO.activeSelf)
            {
                _actionsPanel._ActionItemPosition.sizeDelta = _actionsPanel._ActionSubCategoriesActionButtonsHolder.GetComponent<GridLayoutGroup>().cellSize;
                _actionsPanel._ActionSubCategoriesActionButtonsScrollViewGO.SetActive(true);
            }

            foreach (string id in ids)
            {

                TextAsset textAsset = AnatomyModuleManager.Instance.ActionsManager.ActionXmlFiles[id];
                GameObject actionButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _actionsPanel._ActionSubCategoriesActionButtonsHolder, "", id, () =>
                {
                    // Records the ID for later retranslation and fires ActionOpenedMobile, which
                    // collapses the panel on phones. The loading screen stays up until
                    // EnableAction's completion callback hides it and marks the player
                    // initialized.
                    currentid = id;
                    AnatomyModuleManager.Instance.ActionsManager.ActionOpenedMobile?.Invoke();
                    AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.ActionsManager.EnableAction(textAsset, () =>
                    {
                        _playerInitialized = true;
                        AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                    }, null);
                    if (!NetworkManager.Instance.CheckNet(false)) { return; }
                    var openActionDICT = new Dictionary<string, object>()
                    {
                        { "ActionID", id },
                        { "Order", NetworkManager.IncStateCounter()}
                    };

                    NetworkManager.OnModeAction?.Invoke(200, openActionDICT, null);
                    actionControlsPanel.SetPanelActive(true, false);
                    UpdateActionTitle(id);
                }, _actionsPanel._ActionItemPosition, (buttoninfo) =>
                {
                    // Registers the button label with the language controller under the action
                    // name, so language switches update it.
                    TranslatedText translatedText = new TranslatedText();
                    translatedText._TextId = textAsset.name;
                    translatedText._LabelText = buttoninfo._LabelText;
                    LanguagesController.Instance._TextsToTranslate.Add(translatedText);
                    _ActionsColoredElements.Add(buttoninfo);
                });

                // Loads the thumbnail asynchronously. If the button was destroyed before loading
                // finished, the Unity null check catches it and the handle is released at once.
                // Otherwise the handle is stored so DeleteActionButtons releases it.
                CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAssetsByList<Sprite>(_actionThumbnailsAddressables[textAsset.name]._Address, (handle) =>
                {
                    if (actionButton == null)
                    {
                        Addressables.Release(handle);
                        return;
                    }
                    actionButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = handle.Result;
                    _currentHandleSprites.Add(textAsset.name, handle);
                }));

                // Favourite toggle on the button's badge area; each change is stored through
                // SetActionsFavoriteStatus under the action name.
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, actionButton.GetComponent<ItemButtonInfo>()._BadgesLayout, "I0020", "", ItemStatus.Active, (boolValue) =>
                {
                    Tester.PrintString("ACTION " + textAsset.name + " IS FAVOURITE " + boolValue.ToString(), "white");
                    AnatomyModuleManager.Instance.ActionsManager.SetActionsFavoriteStatus(textAsset.name, boolValue);
                }, actionButton.GetComponent<ItemButtonInfo>()._BadgePosition, (favoriteToggleinfo) =>
                {
                    if (AnatomyModuleManager.Instance.ActionsManager.IsActionFavorite(textAsset.name))
                    {
                        // Set without notification, so restoring the saved state does not call
                        // SetActionsFavoriteStatus again.
                        AppUIManager.Instance.SetItemToggleIsOnWithouNotify(favoriteToggleinfo._Toggle, "I0021");
                    }
                    if (AppManager.Instance._IsVR)
                    {
                        favoriteToggleinfo._Checkmark.pixelsPerUnitMultiplier = 3;
                        favoriteToggleinfo._Background.pixelsPerUnitMultiplier = 3;
                    }
                    _ActionsColoredElements.Add(favoriteToggleinfo);
                }, null, "I0021");
                _currentActionButtons.Add(actionButton);
            }
        }

        /// <summary>
        /// Retranslates the open action's title from currentid when the primary language changes;
        /// does nothing before any title exists.
        /// </summary>
        public void SetLanguageActionsControlPanel()
        {
            if (_currentActionTitle != null)
            {
                _currentActionTitle.text = LanguagesController.Instance.ReturnTranslationofId(currentid);
            }
        }

        /// <summary>
        /// Opens the controls panel only when asked to and an action has finished loading; any
        /// other call closes it.
        /// </summary>
        public void EnableControlsPanel(bool status)
        {
            if (status && _playerInitialized)
            {
                Tester.PrintString("initialized", "white");
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._ActionControlsPanel.OpenPanel(false);
            }
            else
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._ActionControlsPanel.ClosePanel(false);
            }
        }
        
        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, but the lists are cleared at once.
        /// Thumbnail handles are released here, so their sprites must not be used after this call.
        /// </summary>
        void DeleteActionButtons()
        {
            foreach (var button in _currentActionButtons)
            {
                Object.Destroy(button);
            }
            _currentActionButtons.Clear();
            foreach (var item in _currentActionHeaders)
            {
                Object.Destroy(item);
            }
            _currentActionHeaders.Clear();
            foreach (var handle in _currentHandleSprites.Values)
            {
                Addressables.Release(handle);
            }
            _currentHandleSprites.Clear();
        }

        /// <summary>
        /// Destroys the header holders, label triggers and subcategory buttons from the last
        /// CreateSubCategories call.
        /// </summary>
        void ClearSubCategoriesPanel()
        {
            foreach (var item in _currentActionSubcategoriesLabels)
            {
                Object.Destroy(item);
            }
            _currentActionSubcategoriesLabels.Clear();
            foreach (var item in _currentActionSubcategoriesButtons)
            {
                Object.Destroy(item);
            }
            _currentActionSubcategoriesButtons.Clear();
        }

        /// <summary>
        /// Three-level tree: category, then subcategory set, then child subcategory, then the list
        /// of action IDs. Rebuilt by SetupCategories.
        /// </summary>
        [SerializeField]
        public AnimationDataStructure ListAnimStructure;
        /// <summary>
        /// Walks the parallel lists row by row and groups by the string form of each index, keeping
        /// first-seen order at every level. For example, rows (0,2,5,A), (0,2,5,B) and (0,3,1,C)
        /// give category "0" with set "2" (child "5": A, B) and set "3" (child "1": C). The lists
        /// must all be as long as DataCategory.
        /// </summary>
        public void SetupCategories(ActionDataIndexing actionDataIndexing)
        {
            ListAnimStructure = new AnimationDataStructure();
            for (int i = 0; i < actionDataIndexing.DataCategory.Count; i++)
            {
                int MainCatIndex = ListAnimStructure._cat.FindIndex(MainCat => MainCat.Main == actionDataIndexing.DataCategory[i].ToString());
                if (MainCatIndex == -1)
                {
                    CategoryAnim CatToAdd = new CategoryAnim { Main = actionDataIndexing.DataCategory[i].ToString() };
                    ListAnimStructure._cat.Add(CatToAdd);
                    // Looked up again after Add; this returns the new entry, now last in the list.
                    MainCatIndex = ListAnimStructure._cat.FindIndex(MainCat => MainCat.Main == actionDataIndexing.DataCategory[i].ToString());
                }

                int SecCatIndex = ListAnimStructure._cat[MainCatIndex]._Cat.FindIndex(SecCat => SecCat.MainCategories == actionDataIndexing.DataSubCategorie[i].ToString());
                if (SecCatIndex == -1)
                {
                    CategoriesSet SecCatToAdd = new CategoriesSet { MainCategories = actionDataIndexing.DataSubCategorie[i].ToString(), MainCategoriesIndex = actionDataIndexing.DataSubCategorie[i] };
                    ListAnimStructure._cat[MainCatIndex]._Cat.Add(SecCatToAdd);
                    SecCatIndex = ListAnimStructure._cat[MainCatIndex]._Cat.FindIndex(SecCat => SecCat.MainCategories == actionDataIndexing.DataSubCategorie[i].ToString());
                }

                int ChildSecCatIndex = ListAnimStructure._cat[MainCatIndex]._Cat[SecCatIndex].SubCategories.FindIndex(ChildSecCat => ChildSecCat.SubCategory == actionDataIndexing.DataChildSubCategorie[i].ToString());
                if (ChildSecCatIndex == -1)
                {
                    CategoriesSub ChildSecCatToAdd = new CategoriesSub { SubCategory = actionDataIndexing.DataChildSubCategorie[i].ToString(), SubCategoryIndex = actionDataIndexing.DataChildSubCategorie[i] };
                    ListAnimStructure._cat[MainCatIndex]._Cat[SecCatIndex].SubCategories.Add(ChildSecCatToAdd);
                    ChildSecCatIndex = ListAnimStructure._cat[MainCatIndex]._Cat[SecCatIndex].SubCategories.FindIndex(ChildSecCat => ChildSecCat.SubCategory == actionDataIndexing.DataChildSubCategorie[i].ToString());
                }

                ListAnimStructure._cat[MainCatIndex]._Cat[SecCatIndex].SubCategories[ChildSecCatIndex].AnimationIDs.Add(actionDataIndexing.DataNameID[i]);
            }
        }

        /// <summary>
        /// Opens an action by ID with only the loading screen. It does not set currentid or
        /// _playerInitialized and sends no network message.
        /// </summary>
        public void ActionsListener(string ActionID)
        {
            var path = AnatomyModuleManager.Instance.ActionsManager.ActionXmlFiles[ActionID];
            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
            AnatomyModuleManager.Instance.ActionsManager.EnableAction(path, () =>
            {
                AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
            }, null);
        }

        /// <summary>
        /// Off phones, widens the panel and both scroll views by the scrollbar width and pads the
        /// grids on the right by the same amount. It sizes both scrollbars and insets them by the
        /// grid padding. Outside VR, it creates the back button.
        /// </summary>
        void InitializeMainUI()
        {
            // MAIN UI Phone/VR&PC
            if (!AppManager.Instance._IsPhone)
            {
                RectTransform actionRect = _actionsPanel.GetComponent<RectTransform>(); // Add scrollbar width to system and subanatomy panel
                actionRect.sizeDelta = new Vector2(actionRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, actionRect.sizeDelta.y);
                
                RectTransform subCategoriesScrollListRect = _actionsPanel._ActionSubCategoriesScrollView.GetComponent<RectTransform>();
                subCategoriesScrollListRect.sizeDelta = new Vector2(subCategoriesScrollListRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, subCategoriesScrollListRect.sizeDelta.y);
                
                _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().padding.right += (int)AppManager.Instance._UIData._ScrollbarWidth; // Give rect space so the scrollbar doesnt stain the buttons when hidden
                // Cell width is the scroll view width minus the top and bottom padding. For
                // example, width 300 with padding 10 and 10 gives 280 by _VerticalItemSize.
                _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().cellSize = new Vector2(subCategoriesScrollListRect.sizeDelta.x - (_actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().padding.top + _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().padding.bottom),AppManager.Instance._UIData._VerticalItemSize); // It this way because the scroll bar top and bottom need to be even.

                RectTransform actionClipRect = _actionsPanel._ActionSubCategoriesActionButtonsScrollViewGO.GetComponent<RectTransform>();
                actionClipRect.sizeDelta = new Vector2(actionClipRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, actionClipRect.sizeDelta.y);

                _actionsPanel._ActionSubCategoriesActionButtonsHolder.GetComponent<GridLayoutGroup>().padding.right += (int)AppManager.Instance._UIData._ScrollbarWidth; // Give rect space so the scrollbat doesnt stain the buttons when hidden

                RectTransform arrowBackgroundRect = _actionsPanel._MinimizeBackground;
                // Shifts the minimize arrow left by the extra scrollbar width added to the panel.
                arrowBackgroundRect.anchoredPosition = new Vector2(arrowBackgroundRect.anchoredPosition.x - AppManager.Instance._UIData._ScrollbarWidth, arrowBackgroundRect.anchoredPosition.y);

                RectTransform subCategoryScrollbarRect = _actionsPanel._SubCategoriesScrollbar.GetComponent<RectTransform>();
                subCategoryScrollbarRect.sizeDelta = new Vector2(AppManager.Instance._UIData._ScrollbarWidth, subCategoryScrollbarRect.sizeDelta.y);
                Tester.Log("needs UISettings for VR", "white");
                float padding = _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().padding.top;
                // Insets the scrollbar by the grid's bottom and top padding so it spans only the
                // padded content area.
                subCategoryScrollbarRect.offsetMin = new Vector2(subCategoryScrollbarRect.offsetMin.x, _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().padding.bottom);
                subCategoryScrollbarRect.offsetMax = new Vector2(subCategoryScrollbarRect.offsetMax.x, -padding);

                RectTransform actionScrollbarRect = _actionsPanel._ActionsScrollbar.GetComponent<RectTransform>();
                actionScrollbarRect.sizeDelta = new Vector2(AppManager.Instance._UIData._ScrollbarWidth, actionScrollbarRect.sizeDelta.y);
                actionScrollbarRect.offsetMin = new Vector2(actionScrollbarRect.offsetMin.x, _actionsPanel._ActionSubCategoriesActionButtonsHolder.GetComponent<GridLayoutGroup>().padding.bottom);
                actionScrollbarRect.offsetMax = new Vector2(actionScrollbarRect.offsetMax.x, -_actionsPanel._ActionSubCategoriesActionButtonsHolder.GetComponent<GridLayoutGroup>().padding.top);

                // Subcategory buttons are created from this template, so it matches the grid cell.
                _actionsPanel._SubCategoryRect.sizeDelta = _actionsPanel._ActionSubCategoriesHolder.GetComponent<GridLayoutGroup>().cellSize;
            }

            if (!AppManager.Instance._IsVR)
            {
                _backButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _actionsPanel._BackToSubCategoriesButtonRect.parent, "I0005", "", ItemStatus.Active, () =>
                {
                    // CreateSubCategories turns the list back on after rebuilding the remembered
                    // category.
                    _actionsPanel._ActionSubCategoriesScrollView.gameObject.SetActive(false);
                    CreateSubCategories(_currentCategoryID);
                }, _actionsPanel._BackToSubCategoriesButtonRect, (buttonInfo) =>
                {
                    _ActionsColoredElements.Add(buttonInfo);
                });

                _backButton.SetActive(false); // UISettings set this to active so for mobile we have better control
                // Centres the pivot so the -1 x scale mirrors the button in place.
                _backButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
                _backButton.GetComponent<RectTransform>().localScale = new Vector3(-1, 1, 1);
            }
        }
    }
}
