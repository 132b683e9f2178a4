/*
 * Builds and runs the tools menu for the anatomy model. InitializeFeature creates a toggle with an
 * options panel for each tool, three shared stepper layouts, a color picker, the explode and share
 * panels and one toggle per dissolvable system, then subscribes to scene, mode, reset and language
 * events; DestroyFeature removes most of those subscriptions. Each tool's listener opens or closes
 * the tool on GenericToolsManager and records the change on a UITool in _uiTools, which
 * GetToolsForScene saves and SceneLoaded restores. The stepper buttons call AdjustValue delegates
 * that each Open*Settings call replaces, so the settings opened last own the shared buttons. Many
 * changes are also broadcast through NetworkManager.OnModeAction with a numeric action code and an
 * incremented Order value, after a CheckNet or master-client check.
 */
using UnityEngine;
using LanteMex.Anatomy;
using Languages;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using System;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Linq;
using LanteMex.Tools;

namespace LanteMex.Tools
{
    public partial class ToolsUIManager : IFeature
    {
        /// <summary>
        /// Named selectables. CreateWeb stores the web tool's toggle here under the key
        /// "WebToggle", which the _WebToggle property reads back and casts.
        /// </summary>
        public Dictionary<string, Selectable> _ToolsSelectables;
        public Dictionary<ToolsIds, ToolToggleWithOptions> _ToolsWithSettingsWindow;
        /// <summary>
        /// Throws KeyNotFoundException if CreateWeb did not add the entry, which happens when
        /// AppManager.Instance._IsWeb is true.
        /// </summary>
        public UnityEngine.UI.Toggle _WebToggle { get { return (UnityEngine.UI.Toggle)_ToolsSelectables["WebToggle"]; } }

        /// <summary>
        /// Keyed by the name string of a FunctionsIds or ToolsIds value. The multiselect helpers
        /// and TriggerToggleWithOptionsOnlyUI look up toggles here this way.
        /// </summary>
        public Dictionary<string, ToolToggleWithOptions> _ModelSpecificToggleWithOptions { get { return _modelSpecificToggleWithOptions; } }
        public List<GameObject> _ModelSpecificSelectableOptions { get { return _modelSpecificSelectableOptions; } }

        /// <summary>
        /// Read through AnatomyModuleManager on each access, so it gives the mode at the moment of
        /// the call, not a cached one.
        /// </summary>
        private ModelModes _currentModelMode { get => AnatomyModuleManager.Instance.ModelMode; }
        /// <summary>
        /// Set only when a Growth, Spur, Pain or Paint settings panel opens; closing settings
        /// leaves it unchanged. UpdateToolTranslation uses it to retranslate the panel title after
        /// a language change.
        /// </summary>
        private ToolsIds _currentToolID;

        /// <summary>
        /// Three clones of the generic panel's adjust-value layout, made by GenerateToolSettings.
        /// Each Open*Settings method shows the ones its tool uses, and ResetGenericToolsPanel hides
        /// all three.
        /// </summary>
        private GameObject _objectSizeLayout;
        private GameObject _densityLayout;
        private GameObject _brushSizeLayout;
        /// <summary>
        /// Components on the three cloned layouts. They hold the value label and the stepper
        /// positions each settings method writes to.
        /// </summary>
        private AdjustToolSettingsLayout _objectSizeSettings;
        private AdjustToolSettingsLayout _densitySettings;
        private AdjustToolSettingsLayout _brushSizeSettings;

        /// <summary>
        /// Object-size stepper buttons keyed by direction. Filled once by GenerateToolSettings,
        /// where a second Add for the same key would throw. The settings methods disable a
        /// direction when the value reaches its limit.
        /// </summary>
        private Dictionary<IncrementAdjustment, Button> _sizeButtons = new Dictionary<IncrementAdjustment, Button>();
        /// <summary>
        /// Replaced by each call to OpenGrowthSettings, OpenSpurSettings or OpenPainSettings. The
        /// size stepper buttons invoke it with -1 or +1 through a null-conditional call, so
        /// pressing them before any settings open does nothing.
        /// </summary>
        private Action<int> AdjustValueSize;
        /// <summary>
        /// Density stepper buttons. Only OpenSpurSettings sets their interactable state.
        /// </summary>
        private Dictionary<IncrementAdjustment, Button> _densityButtons = new Dictionary<IncrementAdjustment, Button>();
        /// <summary>
        /// Assigned only by OpenSpurSettings. Stays null until Spur settings open once.
        /// </summary>
        private Action<int> AdjustValueDensity;
        /// <summary>
        /// Brush-size stepper buttons, shared by the Spur and Paint settings.
        /// </summary>
        private Dictionary<IncrementAdjustment, Button> _brushSizeButtons = new Dictionary<IncrementAdjustment, Button>();
        /// <summary>
        /// Assigned by OpenSpurSettings and OpenPaintSettings, whichever ran last.
        /// </summary>
        private Action<int> AdjustValueBrushSize;

        /// <summary>
        /// Color-preset toggle last chosen for each tool. SetupColorPicker starts each one at that
        /// tool's default color toggle, and SetupToolColorToggles updates it when a preset is
        /// picked. The settings methods turn it back on to reselect that color.
        /// </summary>
        private Toggle _growthCurrentToggle;
        private Toggle _painCurrentToggle;
        private Toggle _paintCurrentToggle;

        /// <summary>
        /// Explode stepper buttons. They are assigned in the callbacks of CreateIconButton inside
        /// SetupExplodeUI, so they are null before that runs.
        /// </summary>
        protected Button _increaseExplodingButton;
        protected Button _decreaseExplodingButton;
        /// <summary>
        /// Label showing the scaled explode level. It is computed as (value - min / step) * 10, as
        /// traced in UpdateExplodeUIOnLoadScene.
        /// </summary>
        protected Text _explodeValueText;

        protected ExplodeToolPanel _explodeToolPanel;
        protected ShareToolPanel _shareToolPanel;

        /// <summary>
        /// Collects the menu controls this class creates. DestroyFeature clears it.
        /// </summary>
        public List<UIInfoBase> _ToolsColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Background and mask images of the three cloned adjust layouts, three per layout.
        /// </summary>
        public List<Image> _BackgroundImages = new List<Image>();

        /// <summary>
        /// Explode range copied from the Explode tool's settings in SetupExplodeUI. The stepper
        /// clamps to these values.
        /// </summary>
        protected float _maxExplodeValue;
        protected float _minExplodeValue;

        protected GenericToolsManager _genericToolsManager;

        /// <summary>
        /// Whether each tool's settings were left open, read by position: the listeners use 0 for
        /// Growth, 1 for Spur, 2 for Pain, 3 for Paint and 4 for Dissolve. CloseAllTools indexes it
        /// by the numeric ToolsIds value instead, so the list must be long enough for every key of
        /// _ToolsWithSettingsWindow.
        /// </summary>
        protected List<bool> _settingsPanelStatus;
        protected Dictionary<string, ToolToggleWithOptions> _modelSpecificToggleWithOptions;

        protected List<GameObject> _modelSpecificSelectableOptions;

        protected CanvasUIReferencesHolder _referencies;
        protected GenericToolsSettings _genericToolsPanel;

        protected ToolsPanel toolsPanel;

        /// <summary>
        /// Maps a tool to the translation ID of its settings title. CreatePaint adds the Paint
        /// entry.
        /// </summary>
        protected Dictionary<ToolsIds, string> _toolsTranslationIDs = new Dictionary<ToolsIds, string>();

        /// <summary>
        /// Option panels of each tool toggle. They are themed and registered as
        /// CreateToolToggleWithOptions instantiates them.
        /// </summary>
        public List<PanelBase> _SubToolsOptionsPanels = new List<PanelBase>();

        protected MenuToggleInfo _dissolveHideToggle;
        protected Toggle _dissolveSettingsToggle;

        /// <summary>
        /// Placeholder buttons for purchasable dissolve systems, keyed by function ID. The purchase
        /// confirmation destroys the button and removes its entry.
        /// </summary>
        private Dictionary<string, GameObject> _purchasableObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Toggles for Active and Inactive dissolve systems, keyed by function ID.
        /// UpdateDissolveSystemsOnLoadScene sets them without notification.
        /// </summary>
        private Dictionary<string, MenuToggleInfo> _dissolveSystemToggles = new Dictionary<string, MenuToggleInfo>();

        protected Toggle _explodeCurrentToggle;

        /// <summary>
        /// Library button. RecordingVideo disables it while a recording runs.
        /// </summary>
        protected Button _openRecordedFiles;
        /// <summary>
        /// Both fields are set to the same record toggle in CreateRecord. The stop-recording button
        /// turns _recordCurrentToggle off.
        /// </summary>
        protected Toggle _recordCurrentToggle;
        protected Toggle _recordingToggle;

        /// <summary>
        /// One entry per created tool, holding its active, visible and settings-open state.
        /// GetUITool searches this list in order and returns null for a tool that was never
        /// created.
        /// </summary>
        protected readonly List<UITool> _uiTools = new List<UITool>();

        /// <summary>
        /// Coroutine that builds the tools UI. The order matters: the creators add toggles under
        /// the content holder in call order, and GenerateToolSettings, SetupExplodeUI and the color
        /// picker must exist before any settings or explode method runs. The onComplete, onSuccess
        /// and onError callbacks are not invoked here.
        /// </summary>
        public virtual IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Cached so the listeners do not have to walk AnatomyModuleManager on every call.
            _genericToolsManager = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager;
            _ToolsSelectables = new Dictionary<string, Selectable>();
            _referencies = ModelUIManager.s_Instance._CanvasUIReferencesHolder;

            _settingsPanelStatus = new List<bool>();

            _modelSpecificSelectableOptions = new List<GameObject>();
            _modelSpecificToggleWithOptions = new Dictionary<string, ToolToggleWithOptions>();

            _ToolsWithSettingsWindow = new Dictionary<ToolsIds, ToolToggleWithOptions>();
            _genericToolsPanel = _referencies._GenericToolsPanel;
            // Gives the screen-note manager a delegate for its note holder. This class's
            // GetScreenNoteHolder logs an error and returns null unless a subclass overrides it.
            _genericToolsManager._ScreenNoteManager._ScreenNotesHolder = GetScreenNoteHolder;
            _explodeToolPanel = _referencies._ExplodeToolPanel;
            _shareToolPanel = _referencies._ShareToolPanel;

            toolsPanel = AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel;
            // Tints the annotation panel with the current theme's selection color.
            toolsPanel._ToolAnotaionPanelImage.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;

            // Each creator instantiates its toggle as the last child of the tools content holder,
            // so this call order is the on-screen order.
            CreateMultiselect();
            CreateGrowth();
            CreateSpur();
            CreatePain();
            CreateDissolve();
            CreatePaint();
            CreateMenuDivider();
            CreateScreenshot();
            CreateExplode();
            CreateScreenNote();
            CreateRecord();
            CreateWeb();
            CreateShareTool();
            // Must follow the creators. It builds the stepper buttons, the value labels and the
            // color toggles that the Open*Settings methods read.
            GenerateToolSettings();
            GenerateSystemDisolveToggles();
            // Lets the model UI and the selection controller change the multiselect toggle without
            // firing its listener.
            AnatomyModuleManager.Instance.ModelUIManager.SetMultiselectOffWithoutNotify += SetMultiselectOffWithoutNotify;
            AnatomyModuleManager.Instance.ModelUIManager.SetMultiselectInteractable += SetMultiselectInteractable;
            PartToolsManager.s_SelectionController.SetMulitiselectOnWithoutNotify += SetMultiselectOnWithoutNotify;

            CreateExplodePanelExitButton();
            CreateStopRecordingButton();
            // Reads the Explode tool's range and creates the explode buttons. ResetExplodeTool
            // needs these, and it is subscribed to _ResetToolsUI just above.
            SetupExplodeUI();
            SetUpShareToolPanel();

            // Installs the Spawner callbacks that refresh tool option panels after artifacts are
            // spawned or the scene is reset.
            SetupSceneLoadingEvent();
            SetupNewSceneEvent();

            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.UpdateNotesUIOnLoadScene += UpdateNotesUIOnLoadScene;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.UpdateArtifactsOnLoadScene += UpdateArtifactsOnLoadScene;

            // Both handlers run on a tools reset: the general UI reset first, then the explode
            // level goes back to zero.
            AnatomyModuleManager.Instance._ResetToolsUI += ResetToolsUI;
            AnatomyModuleManager.Instance._ResetToolsUI += ResetExplodeTool;

            // The 360 video feature is initialized only when the app is not a web build. The
            // coroutine waits for it to finish, passing the video player panel as its only
            // parameter.
            if (!AppManager.Instance._IsWeb)
            {
                object[] parameters = new object[] { _referencies._VideoPlayerPanel };
                yield return AnatomyModuleManager.Instance.ModelUIManager
                    .Video360UIManager.InitializeFeature(parameters: parameters);
            }

            // Subscribed after the optional wait above, so a language change during that wait does
            // not reach UpdateToolTranslation.
            LanguagesController.Instance._SetPrimaryLanguage += UpdateToolTranslation;
        }

        /// <summary>
        /// Empties the collections and removes the event handlers, then yields one frame. After
        /// this, InitializeFeature can run again without duplicate dictionary keys in the stepper
        /// dictionaries.
        /// </summary>
        public virtual IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _settingsPanelStatus.Clear();

            _modelSpecificSelectableOptions.Clear();
            _modelSpecificToggleWithOptions.Clear();

            _ToolsSelectables.Clear();
            _uiTools.Clear();
            // Same call the Paint clear button makes. It removes the drawn lines.
            _genericToolsManager.ClearPaintTool();

            _ToolsColoredElements.Clear();
            _toolsTranslationIDs.Clear();
            _sizeButtons.Clear();
            _densityButtons.Clear();
            _brushSizeButtons.Clear();

            // Assigning null drops every handler on _ResetExplodeValue, including the one
            // SetupExplodeUI added.
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ResetExplodeValue = null;

            PartToolsManager.s_SelectionController.SetMulitiselectOnWithoutNotify -= SetMultiselectOnWithoutNotify;
            AnatomyModuleManager.Instance._OnModeChange -= OnModeChanged;
            AnatomyModuleManager.Instance.ModelUIManager.SetMultiselectOffWithoutNotify -= SetMultiselectOffWithoutNotify;

            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.UpdateNotesUIOnLoadScene -= UpdateNotesUIOnLoadScene;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.UpdateArtifactsOnLoadScene -= UpdateArtifactsOnLoadScene;

            AnatomyModuleManager.Instance._ResetToolsUI -= ResetToolsUI;
            AnatomyModuleManager.Instance._ResetToolsUI -= ResetExplodeTool;

            LanguagesController.Instance._SetPrimaryLanguage -= UpdateToolTranslation;

            yield return null;
        }

        /// <summary>
        /// Builds the Paint tool. Its toggle belongs to the artifact tools group, and its options
        /// hold a visibility toggle, a settings toggle and a clear button. It then registers a
        /// UITool and the title's translation ID. It also appends one entry to
        /// _settingsPanelStatus, and the Paint methods use index 3 of that list.
        /// </summary>
        protected virtual void CreatePaint()
        {
            _settingsPanelStatus.Add(false);

            ToolToggleWithOptions paintToggleWithOptions = CreateToolToggleWithOptions("I0014", "MM214",
            toolsPanel._ArtifactToolsToggleGroup,
            (bool status) => OpenPaintToolListener(status));

            // Registering here lets CloseAllTools, SetupSceneLoadingEvent and SetupNewSceneEvent
            // reach the Paint options.
            _ToolsWithSettingsWindow.Add(ToolsIds.Paint, paintToggleWithOptions);
            // The main Paint toggle starts non-interactable.
            paintToggleWithOptions._Toggle.interactable = false;

            // The visibility toggle starts on without calling HidePaintTool, so creating it hides
            // nothing.
            MenuToggleInfo paintVisibilityToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                paintToggleWithOptions._OptionsHolder,
                "I0027", "", ItemStatus.Active,
                new UnityEngine.Events.UnityAction<bool>(HidePaintTool), paintToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    toggleInfo.SetIsOnWithoutNotify(true);
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            // The settings toggle opens OpenPaintSettings. It is also handed to the
            // toggle-with-options through SetSettingsToggle.
            MenuToggleInfo paintSettingsToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                paintToggleWithOptions._OptionsHolder,
                "I0065", "", ItemStatus.Active,
                new UnityEngine.Events.UnityAction<bool>(OpenPaintSettings), paintToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    paintToggleWithOptions.SetSettingsToggle(toggleInfo._Toggle);
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            // The clear button calls ClearPaintTool directly, with no network message.
            GameObject paintClearButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                paintToggleWithOptions._OptionsHolder,
                "I0116", "", ItemStatus.Active,
                _genericToolsManager.ClearPaintTool, paintToggleWithOptions._ToolOptionRect,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));

            paintToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();
            // The clear button and the settings toggle are passed with PaintToolHasLines as the
            // condition the toggle-with-options evaluates for them.
            paintToggleWithOptions.SetChildTogglesToChangeStatusInsteadOfPanel(
                new List<GameObject>
                {
                    paintClearButton,
                    paintSettingsToggle.gameObject
                },
                _genericToolsManager.PaintToolHasLines);

            // The UITool keeps the visibility and settings toggles so that ToggleVisibility and
            // ToggleSettings, including the calls from SceneLoaded, can drive them.
            _uiTools.Add(new UITool(ToolsIds.Paint, paintToggleWithOptions, paintVisibilityToggle, paintSettingsToggle));
            // Lets UpdateToolTranslation retitle the panel while Paint is _currentToolID.
            _toolsTranslationIDs.Add(ToolsIds.Paint, "MM214");
        }

        protected virtual void CreateMenuDivider()
        {
        }

        /// <summary>
        /// Adds a one-shot button rather than a toggle, and only when the app is neither web nor
        /// mobile. It has no UITool, so screenshots are not part of the saved tool state. Its
        /// position comes from the tool toggle prefab's _TogglePosition.
        /// </summary>
        protected virtual void CreateScreenshot()
        {
            if (!AppManager.Instance._IsWeb && !AppManager.Instance._IsMobile)
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel._ToolsToggleContentHolder,
                "I0060", "MM0010",
                ItemStatus.Active, OpenScreenshotToolListener, toolsPanel._ToolToggleWithOptionsPrefab.GetComponent<ToolToggleWithOptions>()._TogglePosition,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));
            }
        }

        /// <summary>
        /// Builds the screen-notes tool. In VR its toggle joins the artifact tools group; otherwise
        /// the group is null and the toggle stands alone. Its options hold a visibility toggle, an
        /// add-note button and a close-all button.
        /// </summary>
        protected virtual void CreateScreenNote()
        {
            ToolToggleWithOptions screenNoteToggleWithOptions = CreateToolToggleWithOptions("I0045", "MM084",
                AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null,
                new UnityEngine.Events.UnityAction<bool>(OpenScreenNoteToolListener));

            // Starts on without notification, so notes stay visible when the tool is created.
            MenuToggleInfo screenNoteVisibilityToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                                                screenNoteToggleWithOptions._OptionsHolder,
                                                                "I0027", "", ItemStatus.Active,
                                                                new UnityEngine.Events.UnityAction<bool>(HideScreenNotesTool), screenNoteToggleWithOptions._ToolOptionRect,
                                                                toggleInfo =>
                                                                {
                                                                    toggleInfo.SetIsOnWithoutNotify(true);
                                                                    _ToolsColoredElements.Add(toggleInfo);
                                                                }).GetComponent<MenuToggleInfo>();

            // Each press creates a new note inside the generic tools panel's _ScreenNoteHolder.
            GameObject addScreenNoteButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                screenNoteToggleWithOptions._OptionsHolder,
                "I0094", "", ItemStatus.Active,
                () => { AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.CreateNewNote(_genericToolsPanel._ScreenNoteHolder); },
                screenNoteToggleWithOptions._ToolOptionRect,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));

            GameObject closeScreenNotesButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                screenNoteToggleWithOptions._OptionsHolder,
                "I0116", "", ItemStatus.Active,
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.CloseAllNotes,
                screenNoteToggleWithOptions._ToolOptionRect,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));

            // The add and close buttons are passed with a condition that is true while at least
            // one note exists. For example, with zero notes, GetAllNotesData().Count is 0 and the
            // condition is false.
            screenNoteToggleWithOptions.SetChildTogglesToChangeStatusInsteadOfPanel(
                new List<GameObject>
                {
                    addScreenNoteButton,
                    closeScreenNotesButton
                },
                () => AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.GetAllNotesData().Count > 0);

            screenNoteToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();

            // Has no settings toggle, so ToggleSettings on this UITool has no settings toggle to
            // drive.
            _uiTools.Add(new UITool(ToolsIds.ScreenNotes, screenNoteToggleWithOptions, screenNoteVisibilityToggle, null));
        }

        /// <summary>
        /// Builds the record tool everywhere except WebGL. In VR the main toggle joins the artifact
        /// group, gets no listener and is made non-interactable.
        /// </summary>
        protected virtual void CreateRecord()
        {
            if (!AppManager.Instance._IsWebGL)
            {
                ToolToggleWithOptions recordToggleWithOptions = CreateToolToggleWithOptions("I0052", "MM0166",
                    AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null,
                    AppManager.Instance._IsVR ? null : (new UnityEngine.Events.UnityAction<bool>(OpenRecordToolListener)));

                recordToggleWithOptions._Toggle.interactable = !AppManager.Instance._IsVR;

                // The inner toggle starts and stops recording through RecordingVideo. The same
                // toggle is stored as both _recordCurrentToggle and _recordingToggle.
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                    recordToggleWithOptions._OptionsHolder, "I0052", "",
                    ItemStatus.Active, new UnityEngine.Events.UnityAction<bool>(RecordingVideo), recordToggleWithOptions._ToolOptionRect,
                    toggleInfo =>
                    {
                        _recordCurrentToggle = toggleInfo._Toggle;
                        _ToolsColoredElements.Add(toggleInfo);
                        _recordingToggle = toggleInfo._Toggle;
                    });

                // Opening the video library disables the record toggle, so recording cannot start
                // while the library is open.
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                    recordToggleWithOptions._OptionsHolder,
                    "I0019", "", ItemStatus.Active,
                    () =>
                    {
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool.OpenVideoLibrary();
                        _recordCurrentToggle.interactable = false;
                    },
                    recordToggleWithOptions._ToolOptionRect,
                    buttonInfo =>
                    {
                        _ToolsColoredElements.Add(buttonInfo);
                        _openRecordedFiles = buttonInfo._Button;
                    });

                // Callback for closing the library. It re-enables the record toggle that the
                // library button disabled.
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool._CloseVideoLibraryUI =
                    () =>
                    {
                        _recordCurrentToggle.interactable = true;
                    };

                recordToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();

                // Has neither a visibility toggle nor a settings toggle.
                _uiTools.Add(new UITool(ToolsIds.Record, recordToggleWithOptions, null, null));
            }
        }

        /// <summary>
        /// Builds the web tool only when the app is not a web build. That is also the only place
        /// the "WebToggle" entry is added.
        /// </summary>
        protected virtual void CreateWeb()
        {
            if (!AppManager.Instance._IsWeb)
            {

                ToolToggleWithOptions webToggleWithOptions = CreateToolToggleWithOptions("I0121", "MM0401",
                    null,
                    (new UnityEngine.Events.UnityAction<bool>(OpenWebToolListener)));

                // Stored under the key the _WebToggle property reads.
                _ToolsSelectables["WebToggle"] = webToggleWithOptions._Toggle;

                _uiTools.Add(new UITool(ToolsIds.Web, webToggleWithOptions, null, null));
            }
        }

        /// <summary>
        /// Builds the share tool. Its toggle stays non-interactable unless the module reports
        /// "Share" as available.
        /// </summary>
        protected virtual void CreateShareTool()
        {
            ToolToggleWithOptions shareToggleWithOptions = CreateToolToggleWithOptions("I0066",
            "MM0476",
            AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null,
            new UnityEngine.Events.UnityAction<bool>(OpenShareToolListener));

            _uiTools.Add(new UITool(ToolsIds.Share, shareToggleWithOptions, null, null));
            // Runs after the Add above, because GetUITool looks the tool up in _uiTools.
            GetUITool(ToolsIds.Share).ToggleInteractable(AnatomyModuleManager.Instance.ToolIsAvailable("Share"));
        }
        /// <summary>
        /// Multiselect is switched locally first. A client that is in a Photon room but is not its
        /// master client stops there, so it neither broadcasts action 1400 nor updates the UITool
        /// state.
        /// </summary>
        protected virtual void OpenMultiselectListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Multiselect");
            PartToolsManager.s_SelectionController.ToggleMultiSelection(status);

            if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
            {
                return;
            }

            // The Order value comes from NetworkManager.IncStateCounter, so each broadcast carries
            // a new counter value.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "Status", status },
                { "Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke(1400, data);

            GetUITool(ToolsIds.Multiselect).ToggleTool(status);
        }

        /// <summary>
        /// Opening first hides every generic settings panel, so only one tool's settings are shown,
        /// then opens the artifact tool. If _settingsPanelStatus[0] shows Growth's settings were
        /// left open, they reopen too. Closing does not clear that flag, so Growth's settings come
        /// back the next time it opens.
        /// </summary>
        protected virtual void OpenGrowthToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Growth");
            if (status)
            {
                HideGenericToolsPanelSetting();
                _genericToolsManager.OpenArtifactTool(ToolsIds.Growth);
                if (_settingsPanelStatus[0])
                {
                    OpenGrowthSettings(true);
                }
            }
            else
            {
                _genericToolsManager.CloseArtifactTool(ToolsIds.Growth);
                HideGenericToolsPanelSetting();
            }

            GetUITool(ToolsIds.Growth).ToggleTool(status);
        }

        /// <summary>
        /// Same open and close sequence as Growth, using Spur's tool ID and the flag at index 1.
        /// </summary>
        protected virtual void OpenSpurToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Spur");
            if (status)
            {
                HideGenericToolsPanelSetting();
                _genericToolsManager.OpenArtifactTool(ToolsIds.Spur);
                if (_settingsPanelStatus[1])
                {
                    OpenSpurSettings(true);
                }
            }
            else
            {
                _genericToolsManager.CloseArtifactTool(ToolsIds.Spur);
                HideGenericToolsPanelSetting();
            }

            GetUITool(ToolsIds.Spur).ToggleTool(status);
        }

        /// <summary>
        /// Same open and close sequence as Growth, using Pain's tool ID and the flag at index 2.
        /// </summary>
        protected virtual void OpenPainToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Pain");
            if (status)
            {
                HideGenericToolsPanelSetting();
                _genericToolsManager.OpenArtifactTool(ToolsIds.Pain);
                if (_settingsPanelStatus[2])
                {
                    OpenPainSettings(true);
                }
            }
            else
            {
                _genericToolsManager.CloseArtifactTool(ToolsIds.Pain);
                HideGenericToolsPanelSetting();
            }

            GetUITool(ToolsIds.Pain).ToggleTool(status);
        }

        /// <summary>
        /// Paint has no artifact tool to open. SetPaintToolOpen is called for both states before
        /// the panels are handled, and the remembered settings flag sits at index 3.
        /// </summary>
        protected virtual void OpenPaintToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Draw");
            _genericToolsManager.SetPaintToolOpen(status);
            if (status)
            {
                HideGenericToolsPanelSetting();
                if (_settingsPanelStatus[3])
                {
                    OpenPaintSettings(true);
                }
            }
            else
            {
                HideGenericToolsPanelSetting();
            }

            GetUITool(ToolsIds.Paint).ToggleTool(status);
        }

        /// <summary>
        /// Split into SetDissolveStatus and the virtual SetDissolveToolOpenPerPlatform so a
        /// platform can replace how the dissolve tool is opened. Its remembered settings flag sits
        /// at index 4, and OpenDissolveSettings may still refuse to open when the dissolve settings
        /// toggle is off.
        /// </summary>
        protected virtual void OpenDissolveToolListener(bool status)
        {
            SetDissolveStatus(status);
            SetDissolveToolOpenPerPlatform(status);

            if (status)
            {
                HideGenericToolsPanelSetting();
                if (_settingsPanelStatus[4])
                {
                    OpenDissolveSettings(true);
                }
            }
            else
            {
                HideGenericToolsPanelSetting();
            }
        }

        /// <summary>
        /// Records analytics under "Slice" and updates the Dissolve UITool.
        /// </summary>
        protected void SetDissolveStatus(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Slice");
            GetUITool(ToolsIds.Dissolve).ToggleTool(status);
        }

        protected virtual void SetDissolveToolOpenPerPlatform(bool status)
        {
            _genericToolsManager.SetDissolveToolOpen(status);
        }

        /// <summary>
        /// Counts as an opening for analytics. The capture receives FlashScreenForScreenShot as its
        /// callback, which is given the saved file path.
        /// </summary>
        protected virtual void OpenScreenshotToolListener()
        {
            AddToolAsAnalyticsEntry(true, "Screenshot");
            _genericToolsManager.CaptureScreenshot(FlashScreenForScreenShot);
        }

        /// <summary>
        /// The explosion status is applied locally before the CheckNet gate. When CheckNet returns
        /// false the method returns there, so action 2300 is not sent and the explode panel and the
        /// UITool state are not updated.
        /// </summary>
        public virtual void OpenExplodeToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Explode");

            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionStatus(status);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
             {
                    { "status", status },
                    { "Order", NetworkManager.IncStateCounter() }
             };
            NetworkManager.OnModeAction?.Invoke(2300, data);

            TriggerExplodeUI(status);
            GetUITool(ToolsIds.Explode).ToggleTool(status);
        }

        /// <summary>
        /// Only analytics and the UITool change here. Showing and hiding notes goes through
        /// HideScreenNotesTool.
        /// </summary>
        protected virtual void OpenScreenNoteToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Notes");
            GetUITool(ToolsIds.ScreenNotes).ToggleTool(status);
        }

        protected virtual void OpenRecordToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Record");
            GetUITool(ToolsIds.Record).ToggleTool(status);
        }

        /// <summary>
        /// The web view status changes locally first. As with Explode, when CheckNet returns false
        /// the UITool state is left unchanged and action 2400 is not sent.
        /// </summary>
        public virtual void OpenWebToolListener(bool status)
        {
            AddToolAsAnalyticsEntry(status, "Web");
            WebViewManager.Instance.SetWebViewStatus(status);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> webData = new Dictionary<string, object>
            {
                    { "status", status },
                    { "Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke(2400, webData);

            GetUITool(ToolsIds.Web).ToggleTool(status);
        }

        /// <summary>
        /// Only shows or hides the share panel. Nothing is broadcast.
        /// </summary>
        public virtual void OpenShareToolListener(bool status)
        {
            _shareToolPanel.SetPanelActive(status);
            GetUITool(ToolsIds.Share).ToggleTool(status);
        }

        #region Hide Artifacts

        /// <summary>
        /// Shows or hides the placed Growth artifacts and records the visibility on the UITool.
        /// UpdateArtifactsOnLoadScene replays it from the saved visibility.
        /// </summary>
        protected void HideGrowthArtifacts(bool status)
        {
            _genericToolsManager.SetActiveArtifactToolInActive(ToolsIds.Growth, status);
            GetUITool(ToolsIds.Growth).ToggleVisibility(status);
        }

        protected void HideSpurArtifacts(bool status)
        {
            _genericToolsManager.SetActiveArtifactToolInActive(ToolsIds.Spur, status);
            GetUITool(ToolsIds.Spur).ToggleVisibility(status);
        }

        protected void HidePainArtifacts(bool status)
        {
            _genericToolsManager.SetActiveArtifactToolInActive(ToolsIds.Pain, status);
            GetUITool(ToolsIds.Pain).ToggleVisibility(status);
        }

        #endregion

        #region Hide Dissolve

        /// <summary>
        /// Sets the slicing flag to the new status for each system that is also in
        /// _CurrentlyDissolvables. It then rebuilds the dissolve materials, shows or hides the
        /// dissolve manager's GameObject, records the visibility and broadcasts action 2600 if
        /// CheckNet passes. Systems not currently dissolvable keep their flag.
        /// </summary>
        protected virtual void HideDissolveTool(bool status)
        {
            // The keys are copied to a list first because the loop writes back into the same
            // dictionary, and changing a Dictionary while enumerating its key collection can throw
            // InvalidOperationException.
            List<string> alwaysDissolvable = new List<string>(AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve.Keys);
            foreach (string item in alwaysDissolvable)
            {
                if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Contains(item))
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[item] = status;
                    Tester.Log($"CURRENTLY DISSOLVING {item} {status}");
                }
            }

            // Materials are rebuilt after the flags change, so only the newly chosen systems are
            // set dissolvable.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.GetMaterialsAndSetDissolvable();
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible = status;
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.gameObject.SetActive(status);

            SetDissolveHideStatus(status);

            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            // The payload includes a fixed "toolsid" of 4 next to the status and the Order
            // counter.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "status", status },
                { "toolsid", 4 },
                { "Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke(
                2600,
                data
            );
        }

        /// <summary>
        /// Public entry point that runs the same hide logic, including the broadcast.
        /// </summary>
        public virtual void HideDissolveListener(bool status)
        {
            HideDissolveTool(status);
        }

        protected void SetDissolveHideStatus(bool status)
        {
            GetUITool(ToolsIds.Dissolve).ToggleVisibility(status);
        }

        #endregion

        /// <summary>
        /// Shows or hides the drawn lines without closing the Paint tool. SceneLoaded calls it with
        /// the restored visibility.
        /// </summary>
        protected void HidePaintTool(bool status)
        {
            _genericToolsManager.SetPaintToolActive(status);
            GetUITool(ToolsIds.Paint).ToggleVisibility(status);
        }

        /// <summary>
        /// Shows or hides the screen notes and records the visibility on the UITool.
        /// </summary>
        protected void HideScreenNotesTool(bool status)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.SetActiveNodes(status);
            GetUITool(ToolsIds.ScreenNotes).ToggleVisibility(status);
        }

        /// <summary>
        /// Retitles the settings panel in the new language. _currentToolID must have an entry in
        /// _toolsTranslationIDs, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private void UpdateToolTranslation()
        {
            _referencies._GenericToolsPanel._ToolNameText.text = LanguagesController.Instance.ReturnTranslationofId(_toolsTranslationIDs[_currentToolID]);
        }

        /// <summary>
        /// Shows the shared panel with only the object-size stepper and the color picker, computes
        /// Growth's step and label, and sets the stepper buttons at the range limits. It also
        /// installs an AdjustValueSize closure that captures this call's status and step. Turning
        /// the remembered color toggle on reselects the color last picked for Growth.
        /// </summary>
        protected virtual void OpenGrowthSettings(bool status)
        {
            if (status)
            {
                _currentToolID = ToolsIds.Growth;
            }

            _settingsPanelStatus[0] = status;
            _referencies._GenericToolsPanel.SetPanelActive(status);
            // Called after SetPanelActive so that the layouts of the tool shown before are hidden
            // and only this tool's layout is switched back on.
            ResetGenericToolsPanel();

            _objectSizeLayout.SetActive(status);

            // The range is split into _GrowthToolsStep equal steps. For example, min 1, max 3 and
            // 4 steps give a toolStep of 0.5.
            float toolStep = (_genericToolsManager.GetGrowthToolSizeSettingValues().MaxValue - _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue) / AppManager.Instance._UIData._GrowthToolsStep;
            // The label counts steps from 1. With min 1 and toolStep 0.5, a size of 2 gives (2 -
            // 1) / 0.5 + 1 = 3, which the "0." format shows as "3". The maximum 3 would show "5".
            _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue) / toolStep) + 1).ToString("0.");
            _referencies._GenericToolsPanel._ToolNameText.text = LanguagesController.Instance.ReturnTranslationofId("MM198");
            // Increase is enabled only while the size is below the maximum, and Decrease only
            // while it is above the minimum.
            _sizeButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolObjectSize < _genericToolsManager.GetGrowthToolSizeSettingValues().MaxValue;
            _sizeButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolObjectSize > _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue;

            // Each press adds value times toolStep, then clamps to the range and disables the
            // button that hit the limit. With toolStep 0.5 and size 2.8, a +1 press gives 3.3,
            // which is clamped to 3 and disables Increase. In this Growth version both buttons are
            // re-enabled before the status check, even when status is false.
            AdjustValueSize = (value) =>
            {
                _sizeButtons[IncrementAdjustment.Increase].interactable = true;
                _sizeButtons[IncrementAdjustment.Decrease].interactable = true;
                if (status)
                {
                    GenericToolsManager.CurrentToolObjectSize += value * toolStep;
                    if (GenericToolsManager.CurrentToolObjectSize >= _genericToolsManager.GetGrowthToolSizeSettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetGrowthToolSizeSettingValues().MaxValue;
                        _sizeButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolObjectSize <= _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue;
                        _sizeButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetGrowthToolSizeSettingValues().MinValue) / toolStep) + 1).ToString("0.");

                    // The local change and the label update happen first; the value is broadcast
                    // as action 3000 only if CheckNet passes.
                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolObjectSize },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(
                        3000,
                        data
                    );
                }
            };

            // Growth shows the color picker. Spur hides it.
            _referencies._GenericToolsPanel._ColorPicker.SetActive(status);

            // Unity's Toggle fires onValueChanged only when the value changes, so the color
            // listener runs only if this toggle was off.
            _growthCurrentToggle.isOn = true;
            GetUITool(ToolsIds.Growth).ToggleSettings(status);
        }

        /// <summary>
        /// Shows all three steppers for Spur: object size, density and brush size. Each gets its
        /// own step from the Spur settings divided by _SpurToolsStep, its label, its limit checks
        /// and its AdjustValue closure. The color picker is hidden.
        /// </summary>
        protected virtual void OpenSpurSettings(bool status)
        {
            if (status)
            {
                _currentToolID = ToolsIds.Spur;
            }

            _settingsPanelStatus[1] = status;
            _referencies._GenericToolsPanel.SetPanelActive(status);
            _referencies._GenericToolsPanel._ToolNameText.text = LanguagesController.Instance.ReturnTranslationofId("MM199");
            ResetGenericToolsPanel();

            _objectSizeLayout.SetActive(status);

            // The same step arithmetic as Growth, using the Spur size range and _SpurToolsStep.
            float sizeToolStep = (_genericToolsManager.GetSpurToolSizeSettingValues().MaxValue - _genericToolsManager.GetSpurToolSizeSettingValues().MinValue) / AppManager.Instance._UIData._SpurToolsStep;
            _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetSpurToolSizeSettingValues().MinValue) / sizeToolStep) + 1).ToString("0.");

            _sizeButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolObjectSize < _genericToolsManager.GetSpurToolSizeSettingValues().MaxValue;
            _sizeButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolObjectSize > _genericToolsManager.GetSpurToolSizeSettingValues().MinValue;
            // Unlike the Growth version, both buttons are re-enabled only when status is true, so
            // a closure installed while closing leaves them unchanged.
            AdjustValueSize = (value) =>
            {
                if (status)
                {
                    _sizeButtons[IncrementAdjustment.Increase].interactable = true;
                    _sizeButtons[IncrementAdjustment.Decrease].interactable = true;
                    GenericToolsManager.CurrentToolObjectSize += value * sizeToolStep;
                    if (GenericToolsManager.CurrentToolObjectSize >= _genericToolsManager.GetSpurToolSizeSettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetSpurToolSizeSettingValues().MaxValue;
                        _sizeButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolObjectSize <= _genericToolsManager.GetSpurToolSizeSettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetSpurToolSizeSettingValues().MinValue;
                        _sizeButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetSpurToolSizeSettingValues().MinValue) / sizeToolStep) + 1).ToString("0.");

                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolObjectSize },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(
                        3000,
                        data
                    );
                }
            };

            // Density is used only by Spur, so this is the one method that shows the density
            // layout.
            _densityLayout.SetActive(status);

            // Density uses its own range but the same _SpurToolsStep count.
            float densityToolStep = (_genericToolsManager.GetSpurToolDensitySettingValues().MaxValue - _genericToolsManager.GetSpurToolDensitySettingValues().MinValue) / AppManager.Instance._UIData._SpurToolsStep;
            _densitySettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectDensity - _genericToolsManager.GetSpurToolDensitySettingValues().MinValue) / densityToolStep) + 1).ToString("0.");

            _densityButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolObjectDensity < _genericToolsManager.GetSpurToolDensitySettingValues().MaxValue;
            _densityButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolObjectDensity > _genericToolsManager.GetSpurToolDensitySettingValues().MinValue;
            // Density changes are clamped the same way as size and broadcast as action 3100.
            AdjustValueDensity = (value) =>
            {
                if (status)
                {
                    _densityButtons[IncrementAdjustment.Increase].interactable = true;
                    _densityButtons[IncrementAdjustment.Decrease].interactable = true;
                    GenericToolsManager.CurrentToolObjectDensity += value * densityToolStep;
                    if (GenericToolsManager.CurrentToolObjectDensity >= _genericToolsManager.GetSpurToolDensitySettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolObjectDensity = _genericToolsManager.GetSpurToolDensitySettingValues().MaxValue;
                        _densityButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolObjectDensity <= _genericToolsManager.GetSpurToolDensitySettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolObjectDensity = _genericToolsManager.GetSpurToolDensitySettingValues().MinValue;
                        _densityButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _densitySettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectDensity - _genericToolsManager.GetSpurToolDensitySettingValues().MinValue) / densityToolStep) + 1).ToString("0.");

                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolObjectDensity },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(
                        3100,
                        data
                    );
                }
            };


            _brushSizeLayout.SetActive(status);

            // Uses the Spur brush range. The Paint settings compute their own step from the Paint
            // brush range, so the label depends on which settings were opened last.
            float brushSizeToolStep = (_genericToolsManager.GetSpurToolBrushSettingValues().MaxValue - _genericToolsManager.GetSpurToolBrushSettingValues().MinValue) / AppManager.Instance._UIData._SpurToolsStep;
            _brushSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolBrushSize - _genericToolsManager.GetSpurToolBrushSettingValues().MinValue) / brushSizeToolStep) + 1).ToString("0.");

            _brushSizeButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolBrushSize < _genericToolsManager.GetSpurToolBrushSettingValues().MaxValue;
            _brushSizeButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolBrushSize > _genericToolsManager.GetSpurToolBrushSettingValues().MinValue;
            AdjustValueBrushSize = (value) =>
            {
                if (status)
                {
                    _brushSizeButtons[IncrementAdjustment.Increase].interactable = true;
                    _brushSizeButtons[IncrementAdjustment.Decrease].interactable = true;
                    GenericToolsManager.CurrentToolBrushSize += value * brushSizeToolStep;
                    if (GenericToolsManager.CurrentToolBrushSize >= _genericToolsManager.GetSpurToolBrushSettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolBrushSize = _genericToolsManager.GetSpurToolBrushSettingValues().MaxValue;
                        _brushSizeButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolBrushSize <= _genericToolsManager.GetSpurToolBrushSettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolBrushSize = _genericToolsManager.GetSpurToolBrushSettingValues().MinValue;
                        _brushSizeButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _brushSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolBrushSize - _genericToolsManager.GetSpurToolBrushSettingValues().MinValue) / brushSizeToolStep) + 1).ToString("0.");

                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolBrushSize },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    // Spur brush size changes are sent as action 3200, the same code Paint uses
                    // for brush size.
                    NetworkManager.OnModeAction?.Invoke(
                        3200,
                        data
                    );
                }
            };

            // Spur has no color choice in this panel, so the picker stays hidden whatever the
            // status.
            _referencies._GenericToolsPanel._ColorPicker.SetActive(false);
            GetUITool(ToolsIds.Spur).ToggleSettings(status);
        }

        /// <summary>
        /// Same layout as Growth: the object-size stepper and the color picker. It uses the Pain
        /// size range and _PainToolsStep and broadcasts size changes as action 3000.
        /// </summary>
        protected virtual void OpenPainSettings(bool status)
        {
            if (status)
            {
                _currentToolID = ToolsIds.Pain;
            }

            _settingsPanelStatus[2] = status;
            _referencies._GenericToolsPanel.SetPanelActive(status);
            _referencies._GenericToolsPanel._ToolNameText.text = LanguagesController.Instance.ReturnTranslationofId("MM200");
            ResetGenericToolsPanel();

            _objectSizeLayout.SetActive(status);

            // For example, a Pain range of 0 to 2 with 4 steps gives 0.5 per step, and a size of 1
            // shows (1 - 0) / 0.5 + 1 = 3.
            float painToolStep = (_genericToolsManager.GetPainToolSizeSettingValues().MaxValue - _genericToolsManager.GetPainToolSizeSettingValues().MinValue) / AppManager.Instance._UIData._PainToolsStep;
            _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetPainToolSizeSettingValues().MinValue) / painToolStep) + 1).ToString("0.");

            _sizeButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolObjectSize < _genericToolsManager.GetPainToolSizeSettingValues().MaxValue;
            _sizeButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolObjectSize > _genericToolsManager.GetPainToolSizeSettingValues().MinValue;
            AdjustValueSize = (value) =>
            {
                if (status)
                {
                    _sizeButtons[IncrementAdjustment.Increase].interactable = true;
                    _sizeButtons[IncrementAdjustment.Decrease].interactable = true;
                    GenericToolsManager.CurrentToolObjectSize += value * painToolStep;
                    if (GenericToolsManager.CurrentToolObjectSize >= _genericToolsManager.GetPainToolSizeSettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetPainToolSizeSettingValues().MaxValue;
                        _sizeButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolObjectSize <= _genericToolsManager.GetPainToolSizeSettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolObjectSize = _genericToolsManager.GetPainToolSizeSettingValues().MinValue;
                        _sizeButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _objectSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolObjectSize - _genericToolsManager.GetPainToolSizeSettingValues().MinValue) / painToolStep) + 1).ToString("0.");

                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolObjectSize },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(
                        3000,
                        data
                    );
                }
            };

            _referencies._GenericToolsPanel._ColorPicker.SetActive(status);

            // Turning the remembered Pain color toggle on reselects that color, through the same
            // change-only rule as Growth.
            _painCurrentToggle.isOn = true;

            GetUITool(ToolsIds.Pain).ToggleSettings(status);
        }

        /// <summary>
        /// Shows only the brush-size stepper and the color picker. It uses the Paint brush range
        /// and _PaintToolsStep and broadcasts changes as action 3200.
        /// </summary>
        protected virtual void OpenPaintSettings(bool status)
        {
            if (status)
            {
                _currentToolID = ToolsIds.Paint;
            }

            _settingsPanelStatus[3] = status;
            _referencies._GenericToolsPanel.SetPanelActive(status);
            _referencies._GenericToolsPanel._ToolNameText.text = LanguagesController.Instance.ReturnTranslationofId("MM214");
            ResetGenericToolsPanel();
            _brushSizeLayout.SetActive(status);

            // For example, a brush range of 0.1 to 1.1 with 10 steps gives 0.1 per step, and a
            // brush size of 0.5 shows (0.5 - 0.1) / 0.1 + 1 = 5.
            float toolStep = (_genericToolsManager.GetPaintToolBrushSettingValues().MaxValue - _genericToolsManager.GetPaintToolBrushSettingValues().MinValue) / AppManager.Instance._UIData._PaintToolsStep;
            _brushSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolBrushSize - _genericToolsManager.GetPaintToolBrushSettingValues().MinValue) / toolStep) + 1).ToString("0.");

            _brushSizeButtons[IncrementAdjustment.Increase].interactable = GenericToolsManager.CurrentToolBrushSize < _genericToolsManager.GetPaintToolBrushSettingValues().MaxValue;
            _brushSizeButtons[IncrementAdjustment.Decrease].interactable = GenericToolsManager.CurrentToolBrushSize > _genericToolsManager.GetPaintToolBrushSettingValues().MinValue;
            AdjustValueBrushSize = (value) =>
            {
                if (status)
                {
                    _brushSizeButtons[IncrementAdjustment.Increase].interactable = true;
                    _brushSizeButtons[IncrementAdjustment.Decrease].interactable = true;
                    GenericToolsManager.CurrentToolBrushSize += value * toolStep;
                    if (GenericToolsManager.CurrentToolBrushSize >= _genericToolsManager.GetPaintToolBrushSettingValues().MaxValue)
                    {
                        GenericToolsManager.CurrentToolBrushSize = _genericToolsManager.GetPaintToolBrushSettingValues().MaxValue;
                        _brushSizeButtons[IncrementAdjustment.Increase].interactable = false;
                    }

                    if (GenericToolsManager.CurrentToolBrushSize <= _genericToolsManager.GetPaintToolBrushSettingValues().MinValue)
                    {
                        GenericToolsManager.CurrentToolBrushSize = _genericToolsManager.GetPaintToolBrushSettingValues().MinValue;
                        _brushSizeButtons[IncrementAdjustment.Decrease].interactable = false;
                    }

                    _brushSizeSettings._AdjustValueText.text = (((GenericToolsManager.CurrentToolBrushSize - _genericToolsManager.GetPaintToolBrushSettingValues().MinValue) / toolStep) + 1).ToString("0.");

                    if (!NetworkManager.Instance.CheckNet())
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                    {
                        { "value", GenericToolsManager.CurrentToolBrushSize },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(
                        3200,
                        data
                    );
                }
            };

            _referencies._GenericToolsPanel._ColorPicker.SetActive(status);

            _paintCurrentToggle.isOn = true;
            GetUITool(ToolsIds.Paint).ToggleSettings(status);
        }

        /// <summary>
        /// Opening is refused while the dissolve settings toggle is off; closing always goes
        /// through. For example, OpenDissolveToolListener(true) with the flag at index 4 set but
        /// the toggle off leaves the panel closed and the flag unchanged.
        /// </summary>
        protected virtual void OpenDissolveSettings(bool status)
        {
            if (_dissolveSettingsToggle.isOn == false)
            {
                if (status == true)
                {
                    return;
                }
            }

            _settingsPanelStatus[4] = status;
            _referencies._DissolveSettingsPanel.SetPanelActive(status);
            GetUITool(ToolsIds.Dissolve).ToggleSettings(status);
        }

        /// <summary>
        /// Turns off each tool that has a settings window, with notification so their listeners
        /// close the tools. It then clears each such tool's settings flag, turns off the dissolve
        /// settings toggle and the screen-notes tool, and shows the tools content holder again.
        /// </summary>
        protected virtual void CloseAllTools()
        {
            Tester.PrintString("Close all tools");
            foreach (ToolsIds ids in _ToolsWithSettingsWindow.Keys)
            {
                _ToolsWithSettingsWindow[ids]._Toggle.isOn = false;
                // Indexes by the numeric ToolsIds value, unlike the listeners, which use fixed
                // positions.
                _settingsPanelStatus[(int)ids] = false;
            }

            if (_dissolveSettingsToggle != null)
            {
                _dissolveSettingsToggle.isOn = false;
            }

            if (GetUITool(ToolsIds.ScreenNotes) != null)
            {
                // The second argument is true here, as in the other calls that switch a tool off
                // during resets and loads.
                GetUITool(ToolsIds.ScreenNotes).ToggleTool(false, true);
            }

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(true);
        }

        /// <summary>
        /// Virtual so a platform can show or hide the explode panel its own way. This version goes
        /// through the static canvas references instance.
        /// </summary>
        protected virtual void TriggerExplodeUI(bool status)
        {
            CanvasUIReferencesHolder.s_Instance._ExplodeToolPanel.SetPanelActive(status);
        }

        /// <summary>
        /// Placeholder that logs an error and returns null. A platform subclass is expected to
        /// return the Transform that screen notes go under.
        /// </summary>
        protected virtual Transform GetScreenNoteHolder()
        {
            Tester.Error("Missing implementation", "red");
            return null;
        }

        /// <summary>
        /// Instantiates a tool toggle-with-options under the tools content holder, themes its
        /// options panel and adds it to _SubToolsOptionsPanels. It then creates the main menu
        /// toggle with the given icon, label and listener. Callers read _Toggle right after this
        /// returns, so they depend on AssignToggle having run inside CreateMenuToggle by then.
        /// </summary>
        protected ToolToggleWithOptions CreateToolToggleWithOptions(string iconId, string label, ToggleGroup toggleGroup,
            UnityEngine.Events.UnityAction<bool> togglelistener, Action<GameObject> callBackOnToggleOptionsGO = null)
        {
            // The prefab copy is appended as the last child of the content holder, which is why
            // creation order is display order.
            GameObject walkToggle = UnityEngine.Object.Instantiate(toolsPanel._ToolToggleWithOptionsPrefab, toolsPanel._ToolsToggleContentHolder);
            walkToggle.SetActive(true);
            ToolToggleWithOptions toolToggleWithOptions = walkToggle.GetComponent<ToolToggleWithOptions>();
            toolToggleWithOptions._ToolsPanel.GetComponent<PanelBase>().IntializeUITheme(AppManager.Instance._ThemeManager._CurrentTheme);
            _SubToolsOptionsPanels.Add(toolToggleWithOptions._ToolsPanel.GetComponent<PanelBase>());
            // The second argument is false in VR and true elsewhere.
            toolToggleWithOptions.Initialize(AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor, !AppManager.Instance._IsVR);

            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                toolToggleWithOptions.transform,
                iconId, label, ItemStatus.Active,
                togglelistener,
                toolToggleWithOptions._TogglePosition,
                toggleInfo =>
                {
                    toolToggleWithOptions.AssignToggle(toggleInfo._Toggle, toggleInfo);
                    // A null group leaves the toggle independent. Toggles that share a group
                    // switch off when another in the group turns on.
                    toggleInfo._Toggle.group = toggleGroup;
                    _ToolsColoredElements.Add(toggleInfo);
                });

            // An optional hook for callers that need the instantiated GameObject itself.
            if (callBackOnToggleOptionsGO != null)
            {
                callBackOnToggleOptionsGO(walkToggle);
            }

            return toolToggleWithOptions;
        }

        /// <summary>
        /// Shows or hides the options panel, the annotation image, the tools panel's own Image and
        /// the content background together.
        /// </summary>
        protected void ToggleSearchPanel(bool status)
        {
            _referencies._ToolsPanel._ToolOptionsPanelPrefab.SetActive(status);
            _referencies._ToolsPanel._ToolAnotaionPanelImage.gameObject.SetActive(status);
            _referencies._ToolsPanel.GetComponent<Image>().enabled = status;
            _referencies._ToolsPanel._ToolsContentBackground.gameObject.SetActive(status);
        }

        /// <summary>
        /// Starts or stops recording and shows the recording window. The library button is disabled
        /// while recording.
        /// </summary>
        protected void RecordingVideo(bool status)
        {
            _genericToolsManager.ToggleRecording(status);
            _genericToolsPanel._RecordingWindow.SetActive(status);
            _openRecordedFiles.interactable = !status;
        }

        /// <summary>
        /// Restores dissolve state from a loaded scene. It sets each system's flag and toggle,
        /// turns the dissolve settings toggle on if any system is not dissolved, reopens the
        /// settings in Model mode, collapses the Dissolve options panel and finally runs the
        /// dissolve listener with the saved status.
        /// </summary>
        protected void UpdateDissolveUIOnLoadScene(bool status, bool isVisible, List<FunctionDissolvedData> dissolvedData)
        {
            UpdateDissolveSystemsOnLoadScene(dissolvedData);

            // For example, with two systems where one has _IsDissolved false, Any returns true and
            // the settings toggle turns on. With an empty list it returns false.
            bool dissolveSettingsStatusValue = dissolvedData.Any(x => !x._IsDissolved);
            // Set without notification so that restoring the toggle does not run its listener. The
            // panel is then handled explicitly below.
            _dissolveSettingsToggle.SetIsOnWithoutNotify(dissolveSettingsStatusValue);

            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Model)
            {
                OpenDissolveSettings(dissolveSettingsStatusValue);
            }

            _ToolsWithSettingsWindow[ToolsIds.Dissolve].SetOptionsPanelStatus(false);

            // Runs last so that the settings flag and toggle set above decide whether
            // OpenDissolveToolListener reopens the settings panel.
            OpenDissolveToolListener(status);
        }

        /// <summary>
        /// For each system function with an entry in the saved data, the saved _IsDissolved value
        /// becomes that system's slicing flag and its toggle state, set without notification.
        /// Systems with no saved entry keep their current values.
        /// </summary>
        protected void UpdateDissolveSystemsOnLoadScene(List<FunctionDissolvedData> dissolvedData)
        {
            foreach (FunctionData systemFunction in AppManager.Instance._UIData._SystemFunctions)
            {
                if (dissolvedData.Exists(x => x._FunctionId == systemFunction._FunctionID))
                {
                    bool systemValue = dissolvedData.Find(x => x._FunctionId == systemFunction._FunctionID)._IsDissolved;
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[systemFunction._FunctionID] = systemValue;
                    _dissolveSystemToggles[systemFunction._FunctionID].SetIsOnWithoutNotify(systemValue);
                }
            }
        }

        /// <summary>
        /// Hides the generic panel, its steppers and color picker, and the dissolve settings panel.
        /// Every tool listener calls it before showing its own settings.
        /// </summary>
        protected void HideGenericToolsPanelSetting()
        {
            _referencies._GenericToolsPanel.SetPanelActive(false);
            ResetGenericToolsPanel();
            _referencies._DissolveSettingsPanel.SetPanelActive(false);
        }

        /// <summary>
        /// Hides the three stepper layouts and the color picker but leaves the panel itself as it
        /// is.
        /// </summary>
        protected void ResetGenericToolsPanel()
        {
            _objectSizeLayout.SetActive(false);
            _densityLayout.SetActive(false);
            _brushSizeLayout.SetActive(false);
            _referencies._GenericToolsPanel._ColorPicker.SetActive(false);
        }

        protected void ResetDissolve()
        {
            _genericToolsManager.ResetDissolveTool();
        }

        /// <summary>
        /// Model-specific toggles are shown only in Model mode. When leaving Model mode, any that
        /// are on get their settings turned off and are switched off with notification, so their
        /// tools close. Diagram mode also closes the Paint settings, and the dissolve settings
        /// follow the mode.
        /// </summary>
        protected void OnModeChanged(ModelModes modelMode)
        {
            foreach (ToolToggleWithOptions toolToggle in _modelSpecificToggleWithOptions.Values)
            {
                toolToggle.gameObject.SetActive(modelMode == ModelModes.Model);

                if (!(modelMode == ModelModes.Model))
                {
                    if (toolToggle._Toggle.isOn)
                    {
                        toolToggle.TurnSettingsOff();
                        // Setting isOn with notification runs the tool's listener, so the tool
                        // itself closes and not just its toggle.
                        toolToggle._Toggle.isOn = false;
                    }
                }
            }
            if (modelMode == ModelModes.Diagram)
            {
                OpenPaintSettings(false);
            }
            // Passing true still leaves the dissolve settings closed if the dissolve settings
            // toggle is off, because of the check in OpenDissolveSettings.
            UpdateDissolveOnModeChanged(modelMode == ModelModes.Model);
        }

        /// <summary>
        /// Runs on AnatomyModuleManager's _ResetToolsUI event. It re-shows the model-specific
        /// toggles, switches every UITool off, clears every settings flag and hides the explode
        /// panel. If the Tools menu is on it closes it through its listener, then sets the left
        /// menu toggle off without notification.
        /// </summary>
        protected void ResetToolsUI()
        {
            OnModeChanged(ModelModes.Model);
            _uiTools.ForEach(x => x.ToggleTool(false, true));
            for (int i = 0; i < _settingsPanelStatus.Count; i++)
            {
                _settingsPanelStatus[i] = false;
            }

            TriggerExplodeUI(false);

            if (AnatomyModuleManager.Instance.ModelUIManager.IsToolsOn())
            {
                AnatomyModuleManager.Instance.ModelUIManager.TriggerMenuToggleListener(FunctionsIds.Tools.ToString(), false);
            }
            // Applied even when the menu was already closed, so the left menu toggle ends up off
            // either way.
            ModelUIManager.s_Instance._LeftMenuToggles[FunctionsIds.Tools.ToString()].SetIsOnWithoutNotify(false);
        }

        /// <summary>
        /// Applies saved tool states from a scene, matched by tool ID. Active state and visibility
        /// are always restored. Settings panels are restored only outside a Photon room or on the
        /// true master. It then opens or closes the Tools menu to match and reapplies the Paint
        /// visibility.
        /// </summary>
        protected void SceneLoaded(List<ToolsUISceneElement> toolsUISceneElements)
        {
            foreach (UITool uiTool in _uiTools)
            {
                // Find returns the first element with a matching tool ID.
                ToolsUISceneElement uiSceneElement = toolsUISceneElements.Find(x => x._ToolId == uiTool._ToolId);
                uiTool.ToggleTool(uiSceneElement._IsActive, true);
                uiTool.ToggleVisibility(uiSceneElement._IsVisible, true);

                if (!PhotonNetwork.inRoom || NetworkManager.isTrueMaster)
                {
                    uiTool.ToggleSettings(uiSceneElement._IsSettingsOpen, true);
                }
            }

            // Runs after the loop so that AnyToolOpen sees the restored tool states.
            OpenTools();
            HidePaintTool(GetUITool(ToolsIds.Paint)._IsVisible);
        }

        /// <summary>
        /// Adds an exit button to the explode panel that hides the panel and switches the Explode
        /// UITool off, without touching the explosion level.
        /// </summary>
        protected virtual void CreateExplodePanelExitButton()
        {
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ExitExplodeSettingsRect.parent,
                "I0005", "", ItemStatus.Active, () =>
                {
                    TriggerExplodeUI(false);
                    GetUITool(ToolsIds.Explode).ToggleTool(false, true);
                }, _explodeToolPanel._ExitExplodeSettingsRect, button => _ToolsColoredElements.Add(button));
        }

        /// <summary>
        /// The stop button turns the record toggle off with notification, which calls
        /// RecordingVideo(false).
        /// </summary>
        private void CreateStopRecordingButton()
        {
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _genericToolsPanel._StopRecordingRect.parent,
                "I0072", "", ItemStatus.Active, () =>
                {
                    _recordCurrentToggle.isOn = false;
                }, _genericToolsPanel._StopRecordingRect, button => _ToolsColoredElements.Add(button));
        }

        /// <summary>
        /// After Spawner places artifacts, each spawned tool's options panel is collapsed, and
        /// Paint's too when saved paint was loaded. Each integer is cast to ToolsIds and must be a
        /// key of _ToolsWithSettingsWindow, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void SetupSceneLoadingEvent()
        {
            Spawner.s_Instance.UpdateUIAfterArtifacts = (artifacts, savedPaint) =>
            {
                foreach (int artifact in artifacts)
                {
                    _ToolsWithSettingsWindow[(ToolsIds)artifact].SetOptionsPanelStatus(false);
                }

                if (savedPaint)
                {
                    _ToolsWithSettingsWindow[ToolsIds.Paint].SetOptionsPanelStatus(false);
                }
            };
        }

        /// <summary>
        /// After Spawner resets everything, each tool that has a settings window has its
        /// toggle-with-options status reset.
        /// </summary>
        private void SetupNewSceneEvent()
        {
            Spawner.s_Instance.UpdateUIAfterResettingAll = () =>
            {
                foreach (ToolsIds ids in _ToolsWithSettingsWindow.Keys)
                {
                    _ToolsWithSettingsWindow[ids].ResetToolStatus();
                }
            };
        }

        #region Explode

        /// <summary>
        /// Restores the explode UI from a saved level. The tool counts as on only when the level is
        /// above zero in Model mode. For example, with min 0 and ValueStep 0.1, a level of 0.3
        /// shows (0.3 - 0 / 0.1) * 10 = 3, formatted as "3".
        /// </summary>
        protected void UpdateExplodeUIOnLoadScene(float explodeValue)
        {
            // A saved level of 0, or any level outside Model mode, leaves the toggle as it is and
            // hides the panel.
            bool status = explodeValue > 0 && _currentModelMode == ModelModes.Model;
            _explodeValueText.text = (((explodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0."));

            // The buttons follow the Explode tool's current value, not the explodeValue argument.
            _increaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue < _maxExplodeValue;
            _decreaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue > _minExplodeValue;

            TriggerToggleWithOptionsOnlyUI(status, ToolsIds.Explode);
            TriggerExplodeUI(status);
        }
        /// <summary>
        /// VR version of the restore. It updates the label, the buttons and the toggle but leaves
        /// the explode panel alone.
        /// </summary>
        protected void UpdateExplodeUIOnLoadSceneVR(float explodeValue)
        {
            bool status = explodeValue > 0 && _currentModelMode == ModelModes.Model;

            _explodeValueText.text = (((explodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0."));

            _increaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue < _maxExplodeValue;
            _decreaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue > _minExplodeValue;
            TriggerToggleWithOptionsOnlyUI(status, ToolsIds.Explode);
        }
        /// <summary>
        /// Turns a model-specific toggle on or off with notification, but does nothing if it is
        /// already on. The tool's name must be a key in _modelSpecificToggleWithOptions, or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        private void TriggerToggleWithOptionsOnlyUI(bool status, ToolsIds tool)
        {
            if (_modelSpecificToggleWithOptions[tool.ToString()]._Toggle.isOn == true)
            {
                return;
            }
            _modelSpecificToggleWithOptions[tool.ToString()].SetOnAndNotify(status);
        }

        /// <summary>
        /// Reads the explode range and builds the explode panel: a title, the value label, a reset
        /// button, exit buttons that differ between VR and other platforms, and the decrease and
        /// increase stepper buttons. The stepper buttons step the Explode tool's level and clamp it
        /// to the range.
        /// </summary>
        protected virtual void SetupExplodeUI()
        {
            _maxExplodeValue = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.MaxValue;
            _minExplodeValue = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.MinValue;

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _explodeToolPanel._ExplodeTitleRect.parent, "MM0402",
            AppManager.Instance._UIData._HeaderTextSettings, _explodeToolPanel._ExplodeTitleRect, "MM0402",
            (text) => _ToolsColoredElements.Add(text), false);

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _explodeToolPanel._ExplosionValue.parent, "0",
                AppManager.Instance._UIData._HeaderTextSettings, _explodeToolPanel._ExplosionValue, "",
                (textInfo) =>
                {
                    _explodeValueText = textInfo._LabelText;
                    _explodeToolPanel._ExplosionValueText = textInfo.gameObject;
                    // Starts the label from the tool's current level with the same formula as the
                    // steppers. For example, a level of 0 with min 0 shows "0".
                    _explodeValueText.text = ((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0.");
                    _ToolsColoredElements.Add(textInfo);
                }, false);

            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ResetRect.parent,
                "I0056", "", ItemStatus.Active, () =>
                {
                    ResetExplodeTool();
                }, _explodeToolPanel._ResetRect, (button) => _ToolsColoredElements.Add(button));

            // When the Explode tool reports a reset, the label shows the raw current value, not
            // the scaled number.
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ResetExplodeValue += () =>
            {
                _explodeValueText.text = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue.ToString();
            };

            // Outside VR the exit button turns the explode toggle off with notification. In VR a
            // second button at the reset position turns it off and shows the tools content holder
            // again.
            if (!AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ExitExplodeSettingsRect.parent,
                "I0120", "", ItemStatus.Active, () =>
                {
                    _explodeCurrentToggle.isOn = false;
                }, _explodeToolPanel._ExitExplodeSettingsRect, (button) => _ToolsColoredElements.Add(button));
            }
            else
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ResetRect.parent,
                "I0065", "", ItemStatus.Active, () =>
                {
                    _explodeCurrentToggle.isOn = false;
                    _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(true);
                }, _explodeToolPanel._ResetRect, (button) => _ToolsColoredElements.Add(button));
            }

            // Decrease
            GameObject decreaseExplosionButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._DecreaseExplosionRect.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    // Both buttons are re-enabled before stepping, so leaving a limit unlocks the
                    // opposite direction.
                    _increaseExplodingButton.interactable = true;
                    _decreaseExplodingButton.interactable = true;
                    // For example, with ValueStep 0.1 and min 0, a level of 0.05 drops to -0.05,
                    // is clamped to 0, and Decrease becomes non-interactable.
                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue -= AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep;

                    if (AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue <= _minExplodeValue)
                    {
                        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue = _minExplodeValue;
                        _decreaseExplodingButton.interactable = false;
                    }

                    // The clamped level is pushed to the Explode tool, then the label is
                    // recomputed from it.
                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI(AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue);
                    _explodeValueText.text = (((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0."));
                }, _explodeToolPanel._DecreaseExplosionRect,
                (MenuButtonInfo buttonInfo) =>
                {
                    _decreaseExplodingButton = buttonInfo._Button;
                    // The initial interactable state is taken from the current level when the
                    // button is created.
                    _decreaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue > _minExplodeValue;
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _explodeToolPanel._DecreaseButtonBackground);
            // The pivot is centered so that the -1 x scale mirrors the shared "I0004" icon in
            // place instead of moving the button across its pivot.
            decreaseExplosionButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            decreaseExplosionButton.transform.localScale = new Vector3(-1, 1, 1);

            // Increase
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._IncreaseExplosionRect.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    // Mirror of the decrease button: it steps up by ValueStep, clamps to
                    // _maxExplodeValue and disables Increase at the top. For example, with max 1
                    // and step 0.1, a level of 0.95 becomes 1.05, is clamped to 1 and disables
                    // Increase.
                    _increaseExplodingButton.interactable = true;
                    _decreaseExplodingButton.interactable = true;
                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue += AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep;

                    if (AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue >= _maxExplodeValue)
                    {
                        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue = _maxExplodeValue;
                        _increaseExplodingButton.interactable = false;
                    }

                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI(AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue);
                    _explodeValueText.text = (((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0."));
                }, _explodeToolPanel._IncreaseExplosionRect,
                (MenuButtonInfo buttonInfo) =>
                {
                    _increaseExplodingButton = buttonInfo._Button;
                    _increaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue < _maxExplodeValue;
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _explodeToolPanel._IncreaseButtonBackground);

            // Outside VR this adds another exit button at _ExitExplodeSettingsRect with the same
            // action as the one above.
            if (!AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ExitExplodeSettingsRect.parent,
                "I0120", "", ItemStatus.Active, () =>
                {
                    _explodeCurrentToggle.isOn = false;
                }, _explodeToolPanel._ExitExplodeSettingsRect, (button) => _ToolsColoredElements.Add(button));
            }
        }

        /// <summary>
        /// Sets the Explode level to 0, pushes it to the tool and updates the label and the
        /// buttons. With min 0, the label shows "0", Decrease is disabled and Increase stays
        /// enabled while max is above 0.
        /// </summary>
        protected void ResetExplodeTool()
        {
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue = 0;
            _explodeValueText.text = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue.ToString();
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI(AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue);
            _explodeValueText.text = (((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - (_minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep)) * 10f).ToString("0."));
            _increaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue < _maxExplodeValue;
            _decreaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue > _minExplodeValue;
        }

        #endregion

        #region Tool Settings

        /// <summary>
        /// Clones the generic panel's adjust-value layout three times, for object size, density and
        /// brush size. Each clone gets a mirrored decrease button, a value label and an increase
        /// button that call the matching AdjustValue delegate. Its title is registered for
        /// translation, and the color picker is built last.
        /// </summary>
        private void GenerateToolSettings()
        {
            // The clone goes into the same parent as the template, so the three layouts sit beside
            // it.
            _objectSizeLayout = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._AdjustValueLayout, _referencies._GenericToolsPanel._AdjustValueLayout.transform.parent);
            _objectSizeSettings = _objectSizeLayout.GetComponent<AdjustToolSettingsLayout>();
            _BackgroundImages.Add(_objectSizeSettings._AdjustValueBackground);
            _BackgroundImages.Add(_objectSizeSettings._IncreaseBackgroundMask);
            _BackgroundImages.Add(_objectSizeSettings._DecreaseBackgroundMask);

            //ReduceValue
            GameObject reduceSizeButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _objectSizeSettings._ReduceValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    // Null-conditional, because AdjustValueSize is unset until one of the settings
                    // methods runs.
                    AdjustValueSize?.Invoke(-1);
                }, _objectSizeSettings._ReduceValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    // Dictionary.Add throws if the key already exists, so this method must run
                    // only once per InitializeFeature, with DestroyFeature clearing in between.
                    _sizeButtons.Add(IncrementAdjustment.Decrease, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _objectSizeSettings._DecreaseBackgroundMask);
            // The same centered-pivot mirroring as the explode decrease button, reusing the
            // increase icon.
            reduceSizeButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            reduceSizeButton.transform.localScale = new Vector3(-1, 1, 1);

            //AdjustValueText
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _objectSizeSettings._AdjustValueRect.parent, "0",
                AppManager.Instance._UIData._HeaderTextSettings, _objectSizeSettings._AdjustValueRect, "",
                (textInfo) =>
                {
                    // The label created here becomes the _AdjustValueText that the settings
                    // methods write the step count into.
                    _objectSizeSettings._AdjustValueText = textInfo._LabelText;
                    _ToolsColoredElements.Add(textInfo);
                }, false);

            //IncreaseValue
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _objectSizeSettings._IncreaseValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    AdjustValueSize?.Invoke(1);
                }, _objectSizeSettings._IncreaseValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    _sizeButtons.Add(IncrementAdjustment.Increase, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _objectSizeSettings._IncreaseBackgroundMask);

            // Hidden until a settings method shows it.
            _objectSizeLayout.SetActive(false);
            // Adding the title to _TextsToTranslate lets LanguagesController retranslate it later.
            // It is also set once now for the current language.
            TranslatedText objectSizeText = new TranslatedText();
            objectSizeText._LabelText = _objectSizeSettings._AdjustValueTitle;
            objectSizeText._TextId = "MM202";
            LanguagesController.Instance._TextsToTranslate.Add(objectSizeText);
            _objectSizeSettings._AdjustValueTitle.text = LanguagesController.Instance.ReturnTranslationofId("MM202");

            // The density layout is built the same way and drives AdjustValueDensity.
            _densityLayout = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._AdjustValueLayout, _referencies._GenericToolsPanel._AdjustValueLayout.transform.parent);
            _densitySettings = _densityLayout.GetComponent<AdjustToolSettingsLayout>();
            _BackgroundImages.Add(_densitySettings._AdjustValueBackground);
            _BackgroundImages.Add(_densitySettings._IncreaseBackgroundMask);
            _BackgroundImages.Add(_densitySettings._DecreaseBackgroundMask);
            //ReduceValue
            GameObject reduceDensityButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _densitySettings._ReduceValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    AdjustValueDensity?.Invoke(-1);
                }, _densitySettings._ReduceValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    _densityButtons.Add(IncrementAdjustment.Decrease, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _densitySettings._DecreaseBackgroundMask);
            reduceDensityButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            reduceDensityButton.transform.localScale = new Vector3(-1, 1, 1);

            //AdjustValueText
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _densitySettings._AdjustValueRect.parent, "0",
                AppManager.Instance._UIData._HeaderTextSettings, _densitySettings._AdjustValueRect, "",
                (textInfo) =>
                {
                    _densitySettings._AdjustValueText = textInfo._LabelText;
                    _ToolsColoredElements.Add(textInfo);
                }, false);

            //IncreaseValue
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _densitySettings._IncreaseValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    AdjustValueDensity?.Invoke(1);
                }, _densitySettings._IncreaseValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    _densityButtons.Add(IncrementAdjustment.Increase, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _densitySettings._IncreaseBackgroundMask);

            _densityLayout.SetActive(false);
            TranslatedText densityText = new TranslatedText();
            densityText._LabelText = _densitySettings._AdjustValueTitle;
            densityText._TextId = "MM203";
            LanguagesController.Instance._TextsToTranslate.Add(densityText);
            _densitySettings._AdjustValueTitle.text = LanguagesController.Instance.ReturnTranslationofId("MM203");

            // The brush-size layout is built the same way and drives AdjustValueBrushSize.
            _brushSizeLayout = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._AdjustValueLayout, _referencies._GenericToolsPanel._AdjustValueLayout.transform.parent);
            _brushSizeSettings = _brushSizeLayout.GetComponent<AdjustToolSettingsLayout>();
            _BackgroundImages.Add(_brushSizeSettings._AdjustValueBackground);
            _BackgroundImages.Add(_brushSizeSettings._IncreaseBackgroundMask);
            _BackgroundImages.Add(_brushSizeSettings._DecreaseBackgroundMask);
            //ReduceValue
            GameObject reduceBrushSizeButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _brushSizeSettings._ReduceValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    AdjustValueBrushSize?.Invoke(-1);
                }, _brushSizeSettings._ReduceValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    _brushSizeButtons.Add(IncrementAdjustment.Decrease, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _brushSizeSettings._DecreaseBackgroundMask);
            reduceBrushSizeButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            reduceBrushSizeButton.transform.localScale = new Vector3(-1, 1, 1);

            //AdjustValueText
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _brushSizeSettings._AdjustValueRect.parent, "0",
                AppManager.Instance._UIData._HeaderTextSettings, _brushSizeSettings._AdjustValueRect, "",
                (textInfo) =>
                {
                    _brushSizeSettings._AdjustValueText = textInfo._LabelText;
                    _ToolsColoredElements.Add(textInfo);
                }, false);

            //IncreaseValue
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _brushSizeSettings._IncreaseValuePosition.parent,
                "I0004", "", ItemStatus.Active, () =>
                {
                    AdjustValueBrushSize?.Invoke(1);
                }, _brushSizeSettings._IncreaseValuePosition,
                (MenuButtonInfo buttonInfo) =>
                {
                    _brushSizeButtons.Add(IncrementAdjustment.Increase, buttonInfo._Button);
                    _ToolsColoredElements.Add(buttonInfo);
                }, null, null, _brushSizeSettings._IncreaseBackgroundMask);

            _brushSizeLayout.SetActive(false);
            TranslatedText brushSizeText = new TranslatedText();
            brushSizeText._LabelText = _brushSizeSettings._AdjustValueTitle;
            brushSizeText._TextId = "MM193";
            LanguagesController.Instance._TextsToTranslate.Add(brushSizeText);
            _brushSizeSettings._AdjustValueTitle.text = LanguagesController.Instance.ReturnTranslationofId("MM193");

            // Built after the layouts, so its SetAsLastSibling call places the picker after
            // children that already exist in its parent.
            SetupColorPicker();
        }

        /// <summary>
        /// Creates one toggle per color preset plus one for each tool's default color: Growth, Pain
        /// and Paint. Each toggle, when turned on, sets the color of
        /// GenericToolsManager.CurrentTool, refreshes the paint ball, remembers the toggle for that
        /// tool and broadcasts action 3300 with the color.
        /// </summary>
        private void SetupColorPicker()
        {
            foreach (Color item in AppManager.Instance._UIData._ColorPresets)
            {
                // Each lambda below captures this per-iteration copy, so each toggle keeps its own
                // preset color.
                Color color = item;
                // The template's graphic is tinted before cloning, so the new toggle is created
                // already showing the preset color.
                _referencies._GenericToolsPanel._ColorPreset.GetComponent<UnityEngine.UI.Toggle>().targetGraphic.color = color;
                GameObject newColorPreset = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._ColorPreset, _referencies._GenericToolsPanel._ColorPicker.transform);
                newColorPreset.SetActive(true);
                newColorPreset.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener((bool status) =>
                {
                    // Turning a toggle off does nothing; only selecting one applies a color.
                    if (status)
                    {
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolColor(GenericToolsManager.CurrentTool, color);
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.RefreshPaintBallColor();
                        SetupToolColorToggles(GenericToolsManager.CurrentTool, newColorPreset.GetComponent<UnityEngine.UI.Toggle>());

                        if (!NetworkManager.Instance.CheckNet())
                        {
                            return;
                        }

                        // Only r, g and b are sent, as a Vector3. ColorSelectListener rebuilds the
                        // color from the same three components.
                        Dictionary<string, object> data = new Dictionary<string, object>
                        {
                            { "value", new Vector3(color.r, color.g, color.b) },
                            { "Order", NetworkManager.IncStateCounter() }
                        };
                        NetworkManager.OnModeAction?.Invoke(
                            3300,
                            data
                        );
                    }
                });
            }

            // The default-color toggles are built like the presets, but they broadcast unless the
            // client is in a Photon room without being master client, instead of checking
            // CheckNet.
            _referencies._GenericToolsPanel._ColorPreset.GetComponent<UnityEngine.UI.Toggle>().targetGraphic.color = AppManager.Instance._UIData._GrowthColor;
            GameObject growthColorToggle = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._ColorPreset, _referencies._GenericToolsPanel._ColorPicker.transform);
            Color growthColor = AppManager.Instance._UIData._GrowthColor;
            growthColorToggle.SetActive(true);
            growthColorToggle.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolColor(GenericToolsManager.CurrentTool, growthColor);
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.RefreshPaintBallColor();
                    SetupToolColorToggles(GenericToolsManager.CurrentTool, growthColorToggle.GetComponent<UnityEngine.UI.Toggle>());

                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                            {
                                { "value", new Vector3(growthColor.r, growthColor.g, growthColor.b) },
                                { "Order", NetworkManager.IncStateCounter() }
                            };
                    NetworkManager.OnModeAction?.Invoke(
                        3300,
                        data
                    );
                }
            });
            // Registers the default Growth color. Dictionary.Add throws if _ToolColors already
            // holds a Growth entry.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors.Add(ToolsIds.Growth, growthColor);
            // The default toggle is the one OpenGrowthSettings turns on until another preset is
            // picked.
            _growthCurrentToggle = growthColorToggle.GetComponent<Toggle>();

            _referencies._GenericToolsPanel._ColorPreset.GetComponent<UnityEngine.UI.Toggle>().targetGraphic.color = AppManager.Instance._UIData._PainColor;
            GameObject painColorToggle = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._ColorPreset, _referencies._GenericToolsPanel._ColorPicker.transform);
            Color painColor = AppManager.Instance._UIData._PainColor;
            painColorToggle.SetActive(true);
            painColorToggle.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolColor(GenericToolsManager.CurrentTool, painColor);
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.RefreshPaintBallColor();
                    SetupToolColorToggles(GenericToolsManager.CurrentTool, painColorToggle.GetComponent<UnityEngine.UI.Toggle>());

                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                            {
                                { "value", new Vector3(painColor.r, painColor.g, painColor.b) },
                                { "Order", NetworkManager.IncStateCounter() }
                            };
                    NetworkManager.OnModeAction?.Invoke(
                        3300,
                        data
                    );
                }
            });
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors.Add(ToolsIds.Pain, painColor);
            _painCurrentToggle = painColorToggle.GetComponent<Toggle>();

            _referencies._GenericToolsPanel._ColorPreset.GetComponent<UnityEngine.UI.Toggle>().targetGraphic.color = AppManager.Instance._UIData._PaintColor;
            GameObject paintColorToggle = UnityEngine.Object.Instantiate(_referencies._GenericToolsPanel._ColorPreset, _referencies._GenericToolsPanel._ColorPicker.transform);
            Color paintColor = AppManager.Instance._UIData._PaintColor;
            paintColorToggle.SetActive(true);
            paintColorToggle.GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener((bool status) =>
            {
                if (status)
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolColor(GenericToolsManager.CurrentTool, paintColor);
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.RefreshPaintBallColor();
                    SetupToolColorToggles(GenericToolsManager.CurrentTool, paintColorToggle.GetComponent<UnityEngine.UI.Toggle>());

                    if (PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient)
                    {
                        return;
                    }

                    Dictionary<string, object> data = new Dictionary<string, object>
                            {
                                { "value", new Vector3(paintColor.r, paintColor.g, paintColor.b) },
                                { "Order", NetworkManager.IncStateCounter() }
                            };
                    NetworkManager.OnModeAction?.Invoke(
                        3300,
                        data
                    );
                }
            });
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors.Add(ToolsIds.Paint, paintColor);
            _paintCurrentToggle = paintColorToggle.GetComponent<Toggle>();

            // Hidden until a settings method that uses color shows it.
            _referencies._GenericToolsPanel._ColorPicker.SetActive(false);
            _referencies._GenericToolsPanel._ColorPicker.transform.SetAsLastSibling();
        }

        #endregion

        /// <summary>
        /// Builds the share panel contents only when "Share" is available: a title, a hash input
        /// field, a download button and a close button. The input field's change callback does
        /// nothing; the field is read only when Download is pressed.
        /// </summary>
        protected virtual void SetUpShareToolPanel()
        {
            if (AnatomyModuleManager.Instance.ToolIsAvailable("Share"))
            {
                //Title Text
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _shareToolPanel._HeaderTextRect.parent, "MM0476",
                    AppManager.Instance._UIData._HeaderTextSettings, _shareToolPanel._HeaderTextRect, "MM0476",
                    (textInfo) =>
                    {
                        _shareToolPanel._ColoredElements.Add(textInfo);
                    }, false);

                //InputField
                AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _shareToolPanel._InputFieldRect.parent,
                                "Enter Hash ", (text) =>
                                { }, _shareToolPanel._InputFieldRect,
                                (inputfieldinfo) =>
                                {
                                    // The download and close actions read and clear this field.
                                    _shareToolPanel._InputField = inputfieldinfo._InputField;
                                    _shareToolPanel._ColoredElements.Add(inputfieldinfo);
                                }, "MM0477",
                                false, true);

                //Download button
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._DownloadButtonRect.parent,
                    "I0096", "", ItemStatus.Active, () =>
                    {
                        // The first two callbacks clear the field, close the panel and switch the
                        // Share UITool off; the first also logs. The third only clears the field
                        // and leaves the panel open.
                        GenericToolsManager.s_Instance.DownloadAssetByHash(_shareToolPanel._InputField.text, () =>
                        {
                            _shareToolPanel._InputField.text = "";
                            _shareToolPanel.SetPanelActive(false);
                            GetUITool(ToolsIds.Share).ToggleTool(false, true);
                            Tester.Log($"Download has been completed  {_shareToolPanel._InputField.text}");

                        }, () =>
                        {
                            _shareToolPanel._InputField.text = "";
                            _shareToolPanel.SetPanelActive(false);
                            GetUITool(ToolsIds.Share).ToggleTool(false, true);
                        }, () =>
                        {
                            _shareToolPanel._InputField.text = "";
                        });
                    }, _shareToolPanel._DownloadButtonRect,
                    (menubuttoninfo) =>
                    {
                        _shareToolPanel._ColoredElements.Add(menubuttoninfo);
                    });

                //Close button
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._ExitButtonRect.parent,
                    "I0120", "", ItemStatus.Active, () =>
                    {
                        // Closes with notify true, unlike the default used by other callers of
                        // CloseShareToolPanel.
                        CloseShareToolPanel(notify: true);
                    }, _shareToolPanel._ExitButtonRect,
                    (menubuttoninfo) =>
                    {
                        _shareToolPanel._ColoredElements.Add(menubuttoninfo);
                    });
            }
        }

        /// <summary>
        /// Remembers the picked toggle for Growth, Pain or Paint. Spur and other IDs keep nothing.
        /// </summary>
        private void SetupToolColorToggles(ToolsIds toolId, Toggle toggle)
        {
            switch (toolId)
            {
                case ToolsIds.Growth:
                    _growthCurrentToggle = toggle;
                    break;
                case ToolsIds.Spur:
                    break;
                case ToolsIds.Pain:
                    _painCurrentToggle = toggle;
                    break;
                case ToolsIds.Paint:
                    _paintCurrentToggle = toggle;
                    break;
            }
        }

        /// <summary>
        /// Builds the dissolve settings panel: a header, a close button and one entry per system
        /// function. Active and Inactive systems get a toggle that starts on. Purchase systems get
        /// a placeholder button that turns into a toggle after a Yes/No confirmation. Systems with
        /// any other status get no control.
        /// </summary>
        private void GenerateSystemDisolveToggles()
        {
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _referencies._DissolveSettingsPanel._LabelRect.parent, "Dissolvable Systems",
                AppManager.Instance._UIData._HeaderTextSettings, _referencies._DissolveSettingsPanel._LabelRect, "MM0408",
                (text) => _ToolsColoredElements.Add(text), false);

            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _referencies._DissolveSettingsPanel._ClosePanelRect.parent,
                "I0005", "", ItemStatus.Active,
                    () =>
                    {
                        // Turns the settings toggle off with notification and shows the tools
                        // content holder again.
                        _dissolveSettingsToggle.isOn = false;
                        _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(true);
                    }, _referencies._DissolveSettingsPanel._ClosePanelRect,
                    button => _ToolsColoredElements.Add(button));

            foreach (FunctionData data in AppManager.Instance._UIData._SystemFunctions)
            {
                switch (data._FunctionStatus)
                {
                    case ItemStatus.Active:
                    case ItemStatus.Inactive:
                        // Copied to a local so each toggle's listener captures its own function
                        // ID.
                        string temp = data._FunctionID;
                        // Each listed system starts slicable. Dictionary.Add throws if two
                        // functions share an ID.
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve.Add(temp, true);

                        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                            _referencies._DissolveSettingsPanel._SystemToggleHolder,
                            data._IconID, "", data._FunctionStatus,
                            (bool value) =>
                            {
                                // The listener keeps _CurrentlyDissolvables in step with the flag,
                                // adding the ID without duplicates and removing it when the flag
                                // is false.
                                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[temp] = value;

                                if (value)
                                {
                                    if (!AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Contains(temp))
                                    {
                                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Add(temp);
                                    }
                                }
                                else
                                {
                                    if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Contains(temp))
                                    {
                                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Remove(temp);
                                    }
                                }

                                // Materials are rebuilt after each change, and action 4100 is sent
                                // with the system and status only if CheckNet passes.
                                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.GetMaterialsAndSetDissolvable();

                                if (!NetworkManager.Instance.CheckNet())
                                {
                                    return;
                                }

                                Dictionary<string, object> dictionary = new Dictionary<string, object>
                                {
                                    { "System", temp },
                                    { "Status", value },
                                    { "Order", NetworkManager.IncStateCounter() }
                                };
                                NetworkManager.OnModeAction?.Invoke(4100, dictionary);
                            },
                            _referencies._DissolveSettingsPanel._SystemToggle,
                            toggleinfo =>
                            {
                                // Starts on without running the listener, matching the true flag
                                // added above.
                                toggleinfo._Toggle.SetIsOnWithoutNotify(true);
                                _ToolsColoredElements.Add(toggleinfo);
                                // Recorded so UpdateDissolveSystemsOnLoadScene can set it from
                                // saved data.
                                _dissolveSystemToggles.Add(temp, toggleinfo);
                            });
                        break;
                    case ItemStatus.Purchase:
                        // The number of active children before this button is added, which is the
                        // position the button takes if all earlier children are active. The
                        // purchased toggle is moved there later.
                        int gameObjectIndex = _referencies._DissolveSettingsPanel._SystemToggleHolder.ChildCountActive();

                        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                            _referencies._DissolveSettingsPanel._SystemToggleHolder, data._IconID, data._Label,
                            data._FunctionStatus,
                            () =>
                            {
                                // The purchase runs only on the Yes action. Every other argument
                                // passed to OpenYesNoDialogue is null.
                                DialogueUIManager.Instance.OpenYesNoDialogue("Pay", () =>
                                {
                                    string purchasedFunctionId = data._FunctionID;
                                    // Registers the purchased system as slicable. This Add throws
                                    // if the ID is already a key.
                                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve.Add(purchasedFunctionId, true);
                                    GameObject newDissolveToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                            _referencies._DissolveSettingsPanel._SystemToggleHolder,
                                            data._IconID, data._Label, data._FunctionStatus,
                                            (bool value) =>
                                            {
                                                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[purchasedFunctionId] = value;

                                                if (value)
                                                {
                                                    if (!AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Contains(purchasedFunctionId))
                                                    {
                                                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Add(purchasedFunctionId);
                                                    }
                                                }
                                                else
                                                {
                                                    if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Contains(purchasedFunctionId))
                                                    {
                                                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._CurrentlyDissolvables.Remove(purchasedFunctionId);
                                                    }
                                                }

                                                // In VR each independent movement group clears its
                                                // dissolve materials and sets them again; other
                                                // platforms rebuild through the dissolve manager.
                                                if (AppManager.Instance._IsVR)
                                                {
                                                    foreach (SystemIndependentMovementGroupComponent group in SystemIndependentMovementManager.s_Instance._SystemGroups)
                                                    {
                                                        group._GroupDissolve.GetComponent<DissolveController>().RemoveAllMaterials();
                                                        group.SetDissolveMaterials();
                                                    }
                                                }
                                                else
                                                {
                                                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.GetMaterialsAndSetDissolvable();
                                                }

                                                if (!NetworkManager.Instance.CheckNet())
                                                {
                                                    return;
                                                }

                                                Dictionary<string, object> dictionary = new Dictionary<string, object>
                                                {
                                                    { "System", purchasedFunctionId },
                                                    { "Status", value },
                                                    { "Order", NetworkManager.IncStateCounter() }
                                                };
                                                NetworkManager.OnModeAction?.Invoke(4100, dictionary);
                                            },
                                            _referencies._DissolveSettingsPanel._SystemToggle,
                                            toggleinfo =>
                                            {
                                                toggleinfo._Toggle.SetIsOnWithoutNotify(true);
                                                _ToolsColoredElements.Add(toggleinfo);
                                            });
                                    // The placeholder is destroyed and its dictionary entry
                                    // removed, so the same function cannot be purchased twice
                                    // through this button.
                                    UnityEngine.Object.Destroy(_purchasableObjects[data._FunctionID]);
                                    _purchasableObjects.Remove(data._FunctionID);
                                    // Puts the new toggle where the placeholder stood instead of
                                    // at the end of the holder.
                                    newDissolveToggle.transform.SetSiblingIndex(gameObjectIndex);
                                }, null, null, null, null, null, null);
                            },
                            _referencies._DissolveSettingsPanel._SystemToggle,
                            (buttonInfo) =>
                            {
                                _purchasableObjects.Add(data._FunctionID, buttonInfo.gameObject);
                                _ToolsColoredElements.Add(buttonInfo);
                            });
                        break;
                }
            }

            // Forces the panel's layout to be rebuilt now, so its size reflects the new children
            // in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_referencies._DissolveSettingsPanel.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Unchecks the multiselect toggle without running its listener. The ContainsKey guard
        /// makes this a no-op when no multiselect toggle is registered.
        /// </summary>
        private void SetMultiselectOffWithoutNotify()
        {
            if (_modelSpecificToggleWithOptions.ContainsKey(FunctionsIds.Multiselect.ToString()))
            {
                _modelSpecificToggleWithOptions[FunctionsIds.Multiselect.ToString()]._MenuToggleInfo.SetIsOnWithoutNotify(false);
            }
        }

        private void SetMultiselectOnWithoutNotify()
        {
            if (_modelSpecificToggleWithOptions.ContainsKey(FunctionsIds.Multiselect.ToString()))
            {
                _modelSpecificToggleWithOptions[FunctionsIds.Multiselect.ToString()]._MenuToggleInfo.SetIsOnWithoutNotify(true);
            }
        }

        private void SetMultiselectInteractable(bool status)
        {
            if (_modelSpecificToggleWithOptions.ContainsKey(FunctionsIds.Multiselect.ToString()))
            {
                _modelSpecificToggleWithOptions[FunctionsIds.Multiselect.ToString()]._Toggle.interactable = status;
            }
        }

        /// <summary>
        /// Returns null for tools that were never created, such as Record on WebGL or Web on web
        /// builds. Callers that skip the null check expect the tool to exist.
        /// </summary>
        private UITool GetUITool(ToolsIds toolID)
        {
            return _uiTools.Find(x => x._ToolId == toolID);
        }

        #region Screenshot

        /// <summary>
        /// Flashes the screenshot panel and then shows a toast with the saved path. In VR the panel
        /// is first moved under the dialogue UI's parent and placed at the main camera, with no
        /// local rotation and unit scale.
        /// </summary>
        private void FlashScreenForScreenShot(string path)
        {
            if (AppManager.Instance._IsVR)
            {
                _referencies.ScreenShotFlashPanel.transform.SetParent(DialogueUIManager.Instance.transform.parent.transform);
                _referencies.ScreenShotFlashPanel.transform.position = Camera.main.transform.position;
                _referencies.ScreenShotFlashPanel.transform.localRotation = Quaternion.identity;
                _referencies.ScreenShotFlashPanel.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            _referencies.ScreenShotFlashPanel.SetActive(true);
            Image flashImage = _referencies.ScreenShotFlashPanel.GetComponent<Image>();
            Color tempColor = flashImage.color;
            // Alpha is reset to 0 while keeping the panel's own RGB, so each flash starts
            // transparent.
            flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, 0);
            // Fades alpha from 0 up to 0.4 and, once that fade completes, starts a second fade
            // back to 0.
            CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(0f, 0.4f, 0.1f, (float alpha) =>
            {
                flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, alpha);
            },
            () =>
            {
                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(0.4f, 0f, 0.1f, (float alpha) =>
                {
                    flashImage.color = new Color(tempColor.r, tempColor.g, tempColor.b, alpha);
                },
                () =>
                {
                    // The panel is hidden and the toast shown only after the fade-out finishes.
                    _referencies.ScreenShotFlashPanel.SetActive(false);
                    ToastMessageUIManager.Instance.ShowToastMessage($"Saved at: {path}");
                }));
            }));
        }

        #endregion

        #region Event update

        /// <summary>
        /// Called from OnModeChanged with true only in Model mode. Opening still depends on the
        /// dissolve settings toggle being on.
        /// </summary>
        private void UpdateDissolveOnModeChanged(bool status)
        {
            OpenDissolveSettings(status);
        }

        /// <summary>
        /// Outside VR, reapplies the saved notes visibility after a scene load. It skips the call
        /// when no screen-notes tool exists.
        /// </summary>
        private void UpdateNotesUIOnLoadScene()
        {
            if (!AppManager.Instance._IsVR)
            {
                UITool screenNoteTool = GetUITool(ToolsIds.ScreenNotes);
                if (screenNoteTool != null)
                {
                    HideScreenNotesTool(screenNoteTool._IsVisible);
                }
            }
        }
        /// <summary>
        /// Reapplies each artifact tool's recorded visibility after a scene load. Pain, Growth and
        /// Spur must all have UITools.
        /// </summary>
        private void UpdateArtifactsOnLoadScene()
        {
            HidePainArtifacts(GetUITool(ToolsIds.Pain)._IsVisible);
            HideGrowthArtifacts(GetUITool(ToolsIds.Growth)._IsVisible);
            HideSpurArtifacts(GetUITool(ToolsIds.Spur)._IsVisible);
        }

        /// <summary>
        /// Brings the Tools menu in line with whether any tool is open, doing nothing if they
        /// already match. Otherwise it runs the menu's listener and then sets the left menu toggle
        /// without notification.
        /// </summary>
        private void OpenTools()
        {
            bool status = _genericToolsManager.AnyToolOpen();

            if (status == ModelUIManager.s_Instance.IsToolsOn())
            {
                return;
            }

            AnatomyModuleManager.Instance.ModelUIManager.TriggerMenuToggleListener(FunctionsIds.Tools.ToString(), status);
            ModelUIManager.s_Instance._LeftMenuToggles[FunctionsIds.Tools.ToString()].SetIsOnWithoutNotify(status);
        }

        #endregion

        /// <summary>
        /// Records an analytics entry under "Anatomy/Tools/" plus the given ID, and only when a
        /// tool is switched on.
        /// </summary>
        private void AddToolAsAnalyticsEntry(bool status, string entryID)
        {
            if (status)
            {
                AnalyticsManager.RegisterEntry($"Anatomy/Tools/{entryID}");
            }
        }

        #region External Calls

        /// <summary>
        /// Receiving end of a color broadcast. It turns the Vector3 back into a Color, whose alpha
        /// defaults to 1, for the current tool and refreshes the paint ball.
        /// </summary>
        public void ColorSelectListener(Vector3 value)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool] = new Color(value.x, value.y, value.z);

            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.RefreshPaintBallColor();
        }

        /// <summary>
        /// Receiving end of a system dissolve change. It sets the system's flag and rebuilds
        /// materials but leaves _CurrentlyDissolvables and the system toggles unchanged.
        /// </summary>
        public void SystemDissolveListener(string system, bool status)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[system] = status;
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.GetMaterialsAndSetDissolvable();
        }

        /// <summary>
        /// Snapshots each UITool's active, visible and settings-open flags, in _uiTools order.
        /// SceneLoaded matches these entries back by tool ID.
        /// </summary>
        public List<ToolsUISceneElement> GetToolsForScene()
        {
            List<ToolsUISceneElement> sceneElements = new List<ToolsUISceneElement>();

            foreach (UITool uiTool in _uiTools)
            {
                sceneElements.Add(new ToolsUISceneElement()
                {
                    _ToolId = uiTool._ToolId,
                    _IsActive = uiTool._IsActive,
                    _IsVisible = uiTool._IsVisible,
                    _IsSettingsOpen = uiTool._IsSettingsOpen
                });
            }

            return sceneElements;
        }

        #endregion

        #region Generic Tools Panel Setup

        /// <summary>
        /// Hides a slider panel, clears its label and removes all its listeners, so the next setup
        /// does not stack handlers.
        /// </summary>
        private void ResetGenericToolsPanelSetting(SliderSettings sliderSettings)
        {
            sliderSettings._SliderSettingPanel.SetActive(false);
            sliderSettings._SliderSettingText.text = "";
            sliderSettings._SliderSettingSlider.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// Shows a slider panel with the given label and the range from the settings values, then
        /// forwards slider changes to onValueChanged.
        /// </summary>
        private void SetupGenericToolsPanelSetting(SliderSettings sliderSettings, string labelName, ArtifactToolSettingsValues artifactToolSettingsValues, Action<float> onValueChanged)
        {
            sliderSettings._SliderSettingPanel.SetActive(true);
            sliderSettings._SliderSettingText.text = labelName;
            sliderSettings._SliderSettingSlider.minValue = artifactToolSettingsValues.MinValue;
            sliderSettings._SliderSettingSlider.maxValue = artifactToolSettingsValues.MaxValue;
            sliderSettings._SliderSettingSlider.onValueChanged.AddListener((float value) =>
            {
                onValueChanged?.Invoke(value);
            });
            // The value is set after the listener is attached, so if the value changes,
            // onValueChanged runs once with the current value.
            sliderSettings._SliderSettingSlider.value = artifactToolSettingsValues.CurrentValue;
        }

        /// <summary>
        /// Stores the profile's color as its tool's color, replacing any existing entry.
        /// </summary>
        private void SetupGenericToolsPanelColorSetting(ToolProfile toolProfile)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[toolProfile.Tool] = toolProfile.ToolColorVal;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the dissolve manager is a non-null object
        /// of another type. A null manager gives false.
        /// </summary>
        private bool GetDissolveToolActive()
        {
            SliceDissolvePC dissolveManager = (SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager;
            return dissolveManager != null &&
                    dissolveManager._IsActive;
        }

        #endregion

        #region Share Tool
        /// <summary>
        /// Hides the share panel, switches the Share UITool off and clears the hash field. notify
        /// is passed through as ToggleTool's second argument.
        /// </summary>
        protected virtual void CloseShareToolPanel(bool notify = false)
        {
            _shareToolPanel.SetPanelActive(false);
            GetUITool(ToolsIds.Share).ToggleTool(false, notify);
            _shareToolPanel._InputField.text = "";
        }

        #endregion
        /// <summary>
        /// Enables or disables a tool's toggle at runtime. The tool must have a UITool, or
        /// GetUITool returns null and the call throws.
        /// </summary>
        public void ToolToggleInterractable(bool active, ToolsIds id)
        {
            GetUITool(id).ToggleInteractable(active);
        }
    }
}
