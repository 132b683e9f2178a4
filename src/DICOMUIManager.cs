/*
 * Builds the DICOM module's side menu from the function list in the app's UI data and wires each
 * menu entry to its panel, tool or sub-manager. For most entries it also broadcasts the state
 * change over the network when NetworkManager.CheckNet() allows it. InitializeFeature drives
 * setup: it resolves the sub-manager singletons, resets the listener and control tables, and runs
 * SetupMainMenu to fill the tables and create the menu controls. It then queues panel registration
 * and each sub-manager's initialization on CoroutineInvoker. Desktop and VR take different paths
 * for toggle groups, panels, the main bar and the final loading step, and DestroyFeature tears the
 * sub-managers down and clears the registered panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using LanteMex.Utilities.Web;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Manager UI for the DICOM Module
/// </summary>

public class DICOMUIManager : MonoBehaviour, IFeature
{
	/// <summary>
	/// Singleton reference, set by the first instance to run Awake; any later instance removes
	/// itself.
	/// </summary>
	public static DICOMUIManager instance;

	/// <summary>
	/// Menu toggles and buttons keyed by DICOMFunctionsIds names. They are filled only by the
	/// creation callbacks in the callback tables. InitializeFeature indexes the toggle table
	/// directly, so a function missing from the UI data makes those lookups throw
	/// KeyNotFoundException.
	/// </summary>
	public Dictionary<string, Toggle> _LeftPanelToggles;
	public Dictionary<string, Button> _LeftPanelButtons;

	/// <summary>
	/// Sub-manager references are reassigned on every InitializeFeature from each singleton's
	/// Instance, except ShareHashUIManager, which is constructed anew each time.
	/// </summary>
	[field: Tooltip("Desktop UI specific modules")]
	public DICOMLibraryUIManager DICOM_LibraryUIManager { get; private set; }
    public DICOMColorsUIManager DICOM_ColorsUIManager { get; private set; }
    public DICOMShadersUIManager DICOM_ShadersUIManager { get; private set; }
    public DICOMToolsUIListeners DICOM_ToolsUIListeners { get; private set; }
    public DICOMScenesUIListeners DICOM_ScenesUIListeners { get; private set; }
    public MenuUIController MenuUIController { get; private set; }
    public ShareHashUIManager ShareHashUIManager { get; private set; }
	public NetworkUIManager NetworkUIManager { get; private set; }

    [Header("Panels")]
    [Space(20)]
    public DICOMMainMenuPanel _DICOMMainMenuPanel;
    public DICOMLibraryPanel _DICOMLibraryPanel;
    public DICOMColorizePanel _DICOMColorizePanel;
    public DICOMShadersPanel _DICOMShadersPanel;
    public DICOMSlicingPanel _DICOMSlicingPanel;
    public DICOMCutoffPanel _DICOMCutoffPanel;
    public DICOMPinsPanel _DICOMPinsPanel;
    public DICOMPaintPanel _DICOMPaintPanel;
    public DICOMDistancePanel _DICOMDistancePanel;
    public DICOMScenesPanel _DICOMScenesPanel;
    public DICOMPresetsPanel _DICOMPresetsPanel;
    public DICOMToolsPanel _DICOMToolsPanel;
    public ViewportPanel _ViewportPanel;

    public LeftPanelVRUIManager _LeftPanelVRUIManager;
	public NetworkPanel _NetworkPanel;
	public NetworkInfoPanel _NetworkInfoPanel;
	public NetworkChatPanel _NetworkChatPanel;
    public ShareToolPanel _ShareToolPanel;
    public GameObject _ScreenshotFlashPanel;

    /// <summary>
    /// Replaced at runtime with the gesture controller's DICOM hand panels when hand tracking is
    /// available.
    /// </summary>
    public GestureUIController _LeftHandPanel;
    public GestureUIController _RightHandPanel;

	public CadaverFullScreenPanel _SliceViewsFullscreenPanel;

    /// <summary>
    /// Per-function actions keyed by DICOMFunctionsIds names. The first two hold what a toggle or
    /// button does when used. The last two receive the newly created control so it can be grouped
    /// and recorded. Dictionary.Add throws on a repeated key, so InitializeFeature clears these
    /// before SetupMainMenu fills them again.
    /// </summary>
    Dictionary<string, UnityAction<bool>> _menuToggleListeners = new Dictionary<string, UnityAction<bool>>();
    Dictionary<string, UnityAction> _menuButtonListeners = new Dictionary<string, UnityAction>();
    Dictionary<string, UnityAction<Toggle>> _menuToggleCallbackListeners = new Dictionary<string, UnityAction<Toggle>>();
    Dictionary<string, UnityAction<Button>> _menuButtonCallbackListeners = new Dictionary<string, UnityAction<Button>>();

    /// <summary>
    /// UI infos collected from every created menu control, from the main bar arrow and, in VR, from
    /// the left panel manager.
    /// </summary>
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

    [Tooltip("VR UI specific modules")]
    int _modulesLoaded = 0;
	private int _totalModules = 10;

	/// <summary>
	/// Main bar arrow toggle, created only on desktop in InitializeMainUI and switched on at the
	/// end of the desktop initialization sequence.
	/// </summary>
	private Toggle _mainBarToggle;

    private void Awake()
    {
        // Destroy(this) removes only this component, not its GameObject, so a duplicate manager
        // leaves the first instance in place.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Registers this module's panels with the theme manager, in the list keyed by the current
    /// AppModule name, so that InitializeTheme can style them. That call runs in the action paired
    /// with this feature. VR additionally registers the pins, paint and distance panels, and
    /// desktop registers the fullscreen slice views panel. The key must already exist in
    /// _ModulePanelsReferencies or the indexer throws.
    /// </summary>
    public IEnumerator SetupPanels()
	{
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMMainMenuPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMLibraryPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMColorizePanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMShadersPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMSlicingPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMCutoffPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_ShareToolPanel);
		if (AppManager.Instance._IsVR)
		{
			AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMPinsPanel);
			AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMPaintPanel);
			AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMDistancePanel);
		}
		else
		{
            AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_ShareToolPanel);
			AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_SliceViewsFullscreenPanel);
		}
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMScenesPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMPresetsPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_DICOMToolsPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_ViewportPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_LeftHandPanel);
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Add(_RightHandPanel);
		
		yield return null;
	}

    /// <summary>
    /// Awaits each sub-manager's own DestroyFeature in turn through CoroutineInvoker, then empties
    /// this module's panel list so the next SetupPanels starts from nothing. The callback
    /// parameters are not used.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return CoroutineInvoker.Instance.StartCoroutine(MenuUIController.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(ShareHashUIManager.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(DICOM_ScenesUIListeners.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(DICOM_ToolsUIListeners.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(DICOM_ColorsUIManager.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(DICOM_ShadersUIManager.DestroyFeature());
        yield return CoroutineInvoker.Instance.StartCoroutine(DICOM_LibraryUIManager.DestroyFeature());

		// Clears only this module's list; entries stored under other module names are untouched.
		AppManager.Instance._ThemeManager._ModulePanelsReferencies[AppManager.Instance._AppModule.ToString()].Clear();
    }

    /// <summary>
    /// Builds the menu inside this coroutine, then queues panel registration and sub-manager
    /// initialization with EnlistSequenceFeature. Most features are paired with an action that
    /// advances the loading bar. onComplete is invoked once everything has been queued; onSuccess
    /// and onError are not used.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        DICOM_LibraryUIManager = DICOMLibraryUIManager.Instance;
        DICOM_ColorsUIManager = DICOMColorsUIManager.Instance;
        DICOM_ShadersUIManager = DICOMShadersUIManager.Instance;
        DICOM_ToolsUIListeners = DICOMToolsUIListeners.Instance;
        DICOM_ScenesUIListeners = DICOMScenesUIListeners.Instance;
        MenuUIController = MenuUIController.Instance;
        ShareHashUIManager = new ShareHashUIManager();
		NetworkUIManager = NetworkUIManager.Instance;

		// The control tables are replaced with fresh dictionaries. The listener tables are
		// cleared, because the Populate methods use Add, which throws on keys left over from an
		// earlier initialization.
		_LeftPanelToggles = new Dictionary<string, Toggle>();
		_LeftPanelButtons = new Dictionary<string, Button>();
		_menuToggleListeners.Clear();
		_menuButtonListeners.Clear();
		_menuToggleCallbackListeners.Clear();
		_menuButtonCallbackListeners.Clear();

		// Must complete before the features below are built. Their arguments read
		// _LeftPanelToggles at the moment each call is made, and toggles are only recorded when
		// CreateFunctionsMenu's creation callbacks run.
		yield return SetupMainMenu();

		yield return new WaitForEndOfFrame();

		// Queued first; its paired action updates progress and initializes the theme over the
		// panels just registered.
		CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(SetupPanels(), () =>
		{
			UpdateProgress("Updating Main Menu ");
			AppManager.Instance._ThemeManager.InitializeTheme();
		}));

        // The menu controller receives the module name and this object's RectTransform. No
        // progress action is attached, so it does not advance the loading bar.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(
            MenuUIController.InitializeFeature(null, null, null,null,AppManager.Instance._AppModule.ToString(),GetComponent<RectTransform>())));

        // The library, colors and shaders managers each receive their panel and the matching left
        // panel toggle.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOM_LibraryUIManager.InitializeFeature(null, null, null, null, _DICOMLibraryPanel, _LeftPanelToggles[DICOMFunctionsIds.Library.ToString()]), () =>
        {
            UpdateProgress("Updating Transfer Functions [T]");
        }));

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOM_ColorsUIManager.InitializeFeature(null, null, null, null, _DICOMColorizePanel, _LeftPanelToggles[DICOMFunctionsIds.Colorize.ToString()]), () =>
        {
            UpdateProgress("Setting up Shader Settings [T]");
        }));

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOM_ShadersUIManager.InitializeFeature(null, null, null, null, _DICOMShadersPanel, _LeftPanelToggles[DICOMFunctionsIds.Shaders.ToString()]), () =>
        {
            UpdateProgress("Fetching Tools [T]");
        }));

        // The tools manager's callback links it to the module's color and shader managers. Color
        // updates and min/max filter changes are routed to the tools UI, and the tools UI takes
        // its grey-scale handler from the color manager. Each link is skipped when its manager is
        // null, and the assignments replace any delegate set earlier. The screenshot flash panel
        // is passed only in VR; desktop passes null.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOM_ToolsUIListeners.InitializeFeature(toolsUI =>
        {
            if (DICOMModuleManager.Instance.DICOMColorManager != null)
            {
                // Plain assignment: whatever handler UpdateDICOMColors held before is dropped in
                // favour of the tools UI.
                DICOMModuleManager.Instance.DICOMColorManager.UpdateDICOMColors = toolsUI.OnShadingUpdated;
                toolsUI.ShowGreyScale = DICOMModuleManager.Instance.DICOMColorManager.ShowGreyScale;
            }


            if (DICOMModuleManager.Instance.DICOMShaderManager != null)
            {
                DICOMModuleManager.Instance.DICOMShaderManager.MinFilterChanged = toolsUI.OnMinFilterChanged;
                DICOMModuleManager.Instance.DICOMShaderManager.MaxFilterChanged = toolsUI.OnMaxFilterChanged;
            }

        }, null, null, null, _LeftPanelToggles, _DICOMSlicingPanel, _DICOMCutoffPanel, _DICOMPaintPanel, _DICOMPinsPanel, _DICOMDistancePanel, (AppManager.Instance._IsVR ? _ScreenshotFlashPanel : null), _ShareToolPanel, _SliceViewsFullscreenPanel), () =>
        {
            UpdateProgress("Searching for Scenes and Presets [T]");
        }));

        // Scenes and presets share one manager, which receives both panels and both toggles.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOM_ScenesUIListeners.InitializeFeature(null, null, null, null, _DICOMScenesPanel, _LeftPanelToggles[DICOMFunctionsIds.Scenes.ToString()], _DICOMPresetsPanel, _LeftPanelToggles[DICOMFunctionsIds.Presets.ToString()]), () =>
        {
            UpdateProgress("Finalizing ");
        }));

        //Setup viewports and VR Left Panel...
        if (!AppManager.Instance._IsVR)
        {
            // Desktop ends with the viewport setup, anchored to the module's info holder
            // transform. Its action opens the main menu, closes the loading screen, stops the
            // module's stopwatch and switches the main bar toggle on. That toggle exists only on
            // desktop, and switching it on fires its onValueChanged listeners, including the arrow
            // mirroring added in InitializeMainUI.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ViewportUIListeners.instance.InitializeFeature(null, null, null, null, _ViewportPanel, DICOMModuleManager.Instance.DICOMInfoHolder.transform, GetComponent<RectTransform>())
                , () =>
                {
                    UpdateProgress();
                    _DICOMMainMenuPanel.SetPanelActive(true);
                    LoadingUIManager.Instance.CloseLoadingScreen();
                    DICOMModuleManager.Instance.sw.Stop();
                    _mainBarToggle.isOn = true;
                }));
        }
        else
        {
            // VR ends with the left panel manager. Its callback adopts that manager's UI infos and
            // hands it the tools panel's VR main panel toggle; the paired action opens the main
            // menu and closes the loading screen.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LeftPanelVRUIManager.InitializeFeature(LeftPanelVRUIManager =>
            {
                _ColoredElements.AddRange(LeftPanelVRUIManager._ColoredElements);
                LeftPanelVRUIManager._VrMainPanelToggle = _DICOMToolsPanel._VrMainPanelToggle;
            }, null, null, null, _DICOMToolsPanel._VrMainPanelToggle)
            , () =>
            {
                UpdateProgress();
                _DICOMMainMenuPanel.SetPanelActive(true);
                LoadingUIManager.Instance.CloseLoadingScreen();
            }));
        }

        yield return new WaitForEndOfFrame();
		// The Network toggle is passed twice, once alongside the network panel and once alongside
		// the info panel.
		CoroutineInvoker.Instance.EnlistSequenceFeature(
			new Feature(NetworkUIManager.InitializeFeatureDicom(null, null, null, null, new object[] { _NetworkPanel, _LeftPanelToggles[DICOMFunctionsIds.Network.ToString()], _NetworkInfoPanel, _LeftPanelToggles[DICOMFunctionsIds.Network.ToString()], _NetworkChatPanel })));
		yield return new WaitForEndOfFrame();
		// The lobby join and create checks are queued after the network UI initialization.
		CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForJoinLobbyRoom()));
		CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(NetworkUIManager.Instance.CheckForCreateLobbyRoom()));

		// Cloud storage backgrounds are shown only while AppManager reports an internet
		// connection.
		_DICOMLibraryPanel._CloudStorageBackground.gameObject.SetActive(AppManager.Instance.Internet);
        _DICOMScenesPanel._CloudStorageBackground.gameObject.SetActive(AppManager.Instance.Internet);
        _DICOMPresetsPanel._CloudStorageBackground.gameObject.SetActive(AppManager.Instance.Internet);

        // With hand tracking, the serialized hand panels are swapped for the gesture controller's
        // DICOM ones. These are then initialized with true for the left hand and false for the
        // right.
        if (VRControllerManager.Instance != null && VRControllerManager.Instance.HasHandTracking)
        {
            _LeftHandPanel = VRControllerManager.Instance.GesturesController.LeftHandUIController_DICOM;
			_RightHandPanel = VRControllerManager.Instance.GesturesController.RightHandUIController_DICOM;
			VRControllerManager.Instance.GesturesController.LeftHandUIController_DICOM.Initialize(true);
            VRControllerManager.Instance.GesturesController.RightHandUIController_DICOM.Initialize(false);
        }

        onComplete?.Invoke();

        yield return null;
    }

    /// <summary>
    /// Fills all four listener tables before CreateFunctionsMenu, which looks up each function's
    /// entries by ID while creating the controls.
    /// </summary>
    IEnumerator SetupMainMenu()
    {
        yield return PopulateToggleListeners();
        yield return PopulateButtonListeners();

        yield return PopulateToggleCallbackListeners();
        yield return PopulateButtonCallbackListeners();

        yield return CreateFunctionsMenu();
    }

    /// <summary>
    /// Each toggle that was on fires its onValueChanged listeners when switched off, so the panels
    /// and tool modes it drives close as well. Null toggles are skipped.
    /// </summary>
    public void ResetModuleUI()
    {
        foreach (Toggle t in _LeftPanelToggles.Values)
        {
            if (t != null)
                t.isOn = false;
        }
    }

    /// <summary>
    /// Settings toggle handler. In VR, opening settings first resets all hand panels. The VR main
    /// functions are hidden while settings is open and shown again when it closes. The menu
    /// controller panel follows the toggle on both platforms.
    /// </summary>
    void SettingsListener(bool status)
    {
        if (AppManager.Instance._IsVR && status)
        {
            DICOMToolsUIListeners.Instance.ResetAllHandPanels();
        }

        if (AppManager.Instance._IsVR)
        {
            _DICOMMainMenuPanel._MainFunctionsVR.SetActive(!status);
        }

        MenuUIController.SetPanelActive(status, true);
    }

    IEnumerator PopulateToggleListeners()
    {
        // The menu's close button works by switching the Settings toggle off, which runs
        // SettingsListener(false). The toggle is looked up at click time rather than here, so it
        // only needs to be recorded by then.
        MenuUIController.OnCloseButtonClicked = () =>
        {
            _LeftPanelToggles[DICOMFunctionsIds.Settings.ToString()].isOn = false;
        };

        _menuToggleListeners.Add(DICOMFunctionsIds.Settings.ToString(), SettingsListener);

        // Share drives the share tool panel only on desktop; in VR this handler does nothing. It
        // is not broadcast.
        _menuToggleListeners.Add(DICOMFunctionsIds.Share.ToString(),
            delegate (bool status)
            {
                if (!AppManager.Instance._IsVR)
                {
                    _ShareToolPanel.SetPanelActive(status);
                }
            });

        // In VR the main menu closes only when CheckNet(true) returns true. The library state is
        // not broadcast.
        _menuToggleListeners.Add(DICOMFunctionsIds.Library.ToString(),
            delegate (bool status)
            {
                _DICOMLibraryPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR && NetworkManager.Instance.CheckNet(true))
                {
                    _DICOMMainMenuPanel.ClosePanel();
                }
            });

		// Network only shows or hides the network panel and is not broadcast.
		_menuToggleListeners.Add(DICOMFunctionsIds.Network.ToString(),
			delegate (bool status)
			{
				Tester.Log("OPEN NET DICOM", "white");
				_NetworkPanel.SetPanelActive(status);
			});

		// The broadcasting handlers share this pattern. The change is applied locally first, and
		// the handler returns if NetworkManager.CheckNet() is false. Otherwise it sends a package
		// with Mode, Value and an Order taken from IncStateCounter. The action code is the
		// handler's base plus 1 when on: Colorize on sends 21, off sends 20.
		_menuToggleListeners.Add(DICOMFunctionsIds.Colorize.ToString(),
            delegate (bool status)
            {
                _DICOMColorizePanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR)
                {
                    _DICOMMainMenuPanel.ClosePanel();
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Colorize.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(20 + Convert.ToInt32(status), package, null);
			});

        // Same pattern with base 30: on sends 31, off sends 30.
        _menuToggleListeners.Add(DICOMFunctionsIds.Shaders.ToString(),
            delegate (bool status)
            {
                _DICOMShadersPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR)
                {
                    _DICOMMainMenuPanel.ClosePanel();
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Shaders.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(30 + Convert.ToInt32(status), package, null);
			});

        // Slicing records an analytics entry only when switched on. In VR the tools holder is
        // hidden while the slicing panel is open. The culling tools manager's slice mode follows
        // the toggle, and the broadcast base is 40.
        _menuToggleListeners.Add(DICOMFunctionsIds.Slicing.ToString(),
            delegate (bool status)
            {
                if (status)
                    AnalyticsManager.RegisterEntry("Dicom/Tools/Slice");

                _DICOMSlicingPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR)
                {
                    _DICOMToolsPanel._ToolsHolder.SetActive(!status);
                }

                DICOMModuleManager.Instance.DICOMCullingToolsManager.ToggleSliceToolMode(status);

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Slicing.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(40 + Convert.ToInt32(status), package, null);
			});

        // Same flow as slicing, for the cutoff tool, with broadcast base 50.
        _menuToggleListeners.Add(DICOMFunctionsIds.Cutoff.ToString(),
            delegate (bool status)
            {
                if (status)
                    AnalyticsManager.RegisterEntry("Dicom/Tools/Cutoff");

                _DICOMCutoffPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR)
                {
                    _DICOMToolsPanel._ToolsHolder.SetActive(!status);
                }

                DICOMModuleManager.Instance.DICOMCullingToolsManager.ToggleCutoffToolMode(status);

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Cutoff.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(50 + Convert.ToInt32(status), package, null);
			});

        // Paint only changes its panel and the active tool in VR, returning to ToolType.None when
        // switched off. On desktop only the broadcast, base 50, is sent.
        _menuToggleListeners.Add(DICOMFunctionsIds.Paint.ToString(),
            delegate (bool status)
            {
                if (AppManager.Instance._IsVR)
                {
                    _DICOMPaintPanel.SetPanelActive(status);
                    DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool(status ? ToolType.Paint : ToolType.None);
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Paint.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(50 + Convert.ToInt32(status), package, null);
			});

        // Same flow as paint, selecting ToolType.Pin.
        _menuToggleListeners.Add(DICOMFunctionsIds.Pins.ToString(),
            delegate (bool status)
            {
                if (AppManager.Instance._IsVR)
                {
                    _DICOMPinsPanel.SetPanelActive(status);
                    DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool(status ? ToolType.Pin : ToolType.None);
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Pins.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(50 + Convert.ToInt32(status), package, null);
			});

        // Same flow as paint, selecting ToolType.Ruler.
        _menuToggleListeners.Add(DICOMFunctionsIds.Distance.ToString(),
            delegate (bool status)
            {
                if (AppManager.Instance._IsVR)
                {
                    _DICOMDistancePanel.SetPanelActive(status);
                    DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool(status ? ToolType.Ruler : ToolType.None);
                }


				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Distance.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(50 + Convert.ToInt32(status), package, null);
			});

        // Scenes closes the VR main menu under the same CheckNet(true) condition as the library,
        // but unlike the library it also broadcasts, with base 50.
        _menuToggleListeners.Add(DICOMFunctionsIds.Scenes.ToString(),
            delegate (bool status)
            {
                _DICOMScenesPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR && NetworkManager.Instance.CheckNet(true))
                {
                    _DICOMMainMenuPanel.ClosePanel();
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Scenes.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(50 + Convert.ToInt32(status), package, null);
			});

        // Presets follows the scenes flow with broadcast base 60.
        _menuToggleListeners.Add(DICOMFunctionsIds.Presets.ToString(),
            delegate (bool status)
            {
                _DICOMPresetsPanel.SetPanelActive(status);
                if (AppManager.Instance._IsVR && NetworkManager.Instance.CheckNet(true))
                {
                    _DICOMMainMenuPanel.ClosePanel();
                }

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Presets.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(60 + Convert.ToInt32(status), package, null);
			});

        // Views drives the viewport panel on both platforms and broadcasts with base 70.
        _menuToggleListeners.Add(DICOMFunctionsIds.Views.ToString(),
            delegate (bool status)
            {
                _ViewportPanel.SetPanelActive(status);

				if (!NetworkManager.Instance.CheckNet())
					return;

				Dictionary<string, object> package = new Dictionary<string, object>();
				package["Mode"] = DICOMFunctionsIds.Views.ToString();
				package["Value"] = status;
				package["Order"] = NetworkManager.IncStateCounter();
				NetworkManager.OnModeAction?.Invoke(70 + Convert.ToInt32(status), package, null);
			});

        yield return null;
    }

    IEnumerator PopulateButtonListeners()
    {
        // Reset switches the menu toggles off before resetting the module, so open panels close
        // through their own handlers first. Its broadcast uses code 1100 with a Reset flag instead
        // of Mode and Value.
        _menuButtonListeners.Add(DICOMFunctionsIds.Reset.ToString(), delegate
        {
            AnalyticsManager.RegisterEntry("Dicom/Reset");
            ResetModuleUI();
            DICOMModuleManager.Instance.ResetModule();

			if (!NetworkManager.Instance.CheckNet())
				return;

			Dictionary<string, object> package = new Dictionary<string, object>();
			package["Reset"] = true;
			package["Order"] = NetworkManager.IncStateCounter();
			NetworkManager.OnModeAction?.Invoke(1100, package, null);
		});

        // Exit asks for confirmation. Only on yes does it close the DICOM module and, when in a
        // Photon room, leave that room.
        _menuButtonListeners.Add(DICOMFunctionsIds.Exit.ToString(), delegate
        {
            DialogueUIManager.Instance.OpenYesNoDialogue("MM0272D", () =>
            {
                AppManager.Instance.CloseDICOM();
                if (PhotonNetwork.inRoom)
                    NetworkManager.Instance.LeaveRoom();
            });
        });

        // Screenshot is a one-shot button: it activates the screenshot tool and has no matching
        // off state.
        _menuButtonListeners.Add(DICOMFunctionsIds.Screenshot.ToString(), delegate
        {
            AnalyticsManager.RegisterEntry("Dicom/Tools/Screenshot");
            DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool(ToolType.Screenshot);
        });

        yield return null;
    }

    /// <summary>
    /// Each creation callback assigns the new toggle's group and records the toggle under its ID.
    /// Toggles sharing a Unity ToggleGroup switch each other off, so at most one panel in a group
    /// is open. Network and Views never join a group, and Settings and Share join one only in VR.
    /// In VR the tool toggles use the tools panel's group, separate from this object's.
    /// </summary>
    IEnumerator PopulateToggleCallbackListeners()
    {
        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Settings.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? GetComponent<ToggleGroup>() : null;
            // Add throws if the ID is already recorded, so each callback can succeed once per
            // initialization; InitializeFeature ensures this by creating fresh dictionaries.
            _LeftPanelToggles.Add(DICOMFunctionsIds.Settings.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Share.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? GetComponent<ToggleGroup>() : null;
            _LeftPanelToggles.Add(DICOMFunctionsIds.Share.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Library.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Library.ToString(), toggle);
        });

		_menuToggleCallbackListeners.Add(DICOMFunctionsIds.Network.ToString(), delegate (Toggle toggle)
		{
			toggle.group = null;
			_LeftPanelToggles.Add(DICOMFunctionsIds.Network.ToString(), toggle);
		});

		_menuToggleCallbackListeners.Add(DICOMFunctionsIds.Colorize.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Colorize.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Shaders.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Shaders.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Slicing.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Slicing.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Cutoff.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? _DICOMToolsPanel.GetComponent<ToggleGroup>() : GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Cutoff.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Paint.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? _DICOMToolsPanel.GetComponent<ToggleGroup>() : GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Paint.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Pins.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? _DICOMToolsPanel.GetComponent<ToggleGroup>() : GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Pins.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Distance.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? _DICOMToolsPanel.GetComponent<ToggleGroup>() : GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Distance.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Screenshot.ToString(), delegate (Toggle toggle)
        {
            toggle.group = AppManager.Instance._IsVR ? _DICOMToolsPanel.GetComponent<ToggleGroup>() : GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Screenshot.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Scenes.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Scenes.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Presets.ToString(), delegate (Toggle toggle)
        {
            toggle.group = GetComponent<ToggleGroup>();
            _LeftPanelToggles.Add(DICOMFunctionsIds.Presets.ToString(), toggle);
        });

        _menuToggleCallbackListeners.Add(DICOMFunctionsIds.Views.ToString(), delegate (Toggle toggle)
        {
            toggle.group = null;
            _LeftPanelToggles.Add(DICOMFunctionsIds.Views.ToString(), toggle);
        });

        yield return null;
    }

    /// <summary>
    /// Buttons are only recorded under their IDs; they join no group.
    /// </summary>
    IEnumerator PopulateButtonCallbackListeners()
    {
        _menuButtonCallbackListeners.Add(DICOMFunctionsIds.Screenshot.ToString(), delegate (Button button)
        {
            _LeftPanelButtons.Add(DICOMFunctionsIds.Screenshot.ToString(), button);
        });

        _menuButtonCallbackListeners.Add(DICOMFunctionsIds.Reset.ToString(), delegate (Button button)
        {
            _LeftPanelButtons.Add(DICOMFunctionsIds.Reset.ToString(), button);
        });

        _menuButtonCallbackListeners.Add(DICOMFunctionsIds.Exit.ToString(), delegate (Button button)
        {
            _LeftPanelButtons.Add(DICOMFunctionsIds.Exit.ToString(), button);
        });

        yield return null;
    }

    /// <summary>
    /// Active and Inactive entries become a toggle or a button according to their item type,
    /// Purchase entries always become a button, and any other status is skipped. Each control's
    /// handler and creation callback are looked up by _FunctionID, so every listed ID needs entries
    /// in the matching tables or the indexer throws KeyNotFoundException. For a Purchase entry that
    /// means the button tables.
    /// </summary>
    IEnumerator CreateFunctionsMenu()
    {
        InitializeMainUI();

        // C# foreach gives each iteration its own data variable, so every creation callback below
        // sees its own entry.
        foreach (FunctionData data in AppManager.Instance._UIData._DICOMButtonFunctions)
        {
            ItemStatus itemStatus = data._FunctionStatus;
            if (itemStatus == ItemStatus.Inactive || itemStatus == ItemStatus.Active)
            {
                // Toggles get their handler from the toggle table. For an Exit button, when either
                // JoinRoomFromLobby or CreateRoomFromLobby is set, the secondary icon and a
                // different label key are used instead of the entry's own.
                if (data._ItemType == ItemType.Toggle)
                    AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, GetFunctionParent(data._FunctionPriority), data._IconID, data._Label, data._FunctionStatus, _menuToggleListeners[data._FunctionID], GetFunctionRect(data._FunctionPriority),
                        toggleinfo =>
                        {
                            // The toggle is recorded and grouped through its creation callback
                            // before its info is added to the colored elements.
                            _menuToggleCallbackListeners[data._FunctionID].Invoke(toggleinfo._Toggle);
                            _ColoredElements.Add(toggleinfo);
                        });
                else
                    AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, GetFunctionParent(data._FunctionPriority), (data._FunctionID == "Exit" && (NetworkManager.JoinRoomFromLobby != null || NetworkManager.CreateRoomFromLobby != null)) ? data._SecondaryIconID : data._IconID, (data._FunctionID == "Exit" && (NetworkManager.JoinRoomFromLobby != null || NetworkManager.CreateRoomFromLobby != null)) ? "MM0097" : data._Label, data._FunctionStatus, _menuButtonListeners[data._FunctionID], GetFunctionRect(data._FunctionPriority),
                        buttoninfo =>
                        {
                            _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                            _ColoredElements.Add(buttoninfo);
                        });
            }
            else if (itemStatus == ItemStatus.Purchase)
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, GetFunctionParent(data._FunctionPriority), data._IconID, data._Label, data._FunctionStatus, _menuButtonListeners[data._FunctionID], GetFunctionRect(data._FunctionPriority),
                    buttoninfo =>
                    {
                        _menuButtonCallbackListeners[data._FunctionID].Invoke(buttoninfo._Button);
                        _ColoredElements.Add(buttoninfo);
                    });
            }
        }

        yield return null;
    }

    /// <summary>
    /// Desktop gets an arrow toggle at the main bar's minimize position that slides the menu
    /// through HandlePanelStatus; VR gets a localized title label instead. Both then set the main
    /// camera's background colour from the current theme.
    /// </summary>
    void InitializeMainUI()
    {
        if (!AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, _DICOMMainMenuPanel._MinimizeMainBarArrowPosition.parent, "I0004", "", ItemStatus.Active, boolValue =>
            {
                HandlePanelStatus(boolValue);
            }, _DICOMMainMenuPanel._MinimizeMainBarArrowPosition, toggleinfo =>
            {
                // The arrow starts off and is mirrored horizontally, with an x scale of -1, while
                // on. It is stored so InitializeFeature can switch it on at the end of setup.
                toggleinfo._Toggle.isOn = false;
                toggleinfo._Toggle.onValueChanged.AddListener(boolValue =>
                {
                    toggleinfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? -1 : 1, 1, 1);
                });
                _mainBarToggle = toggleinfo._Toggle;
                _ColoredElements.Add(toggleinfo);
            }).GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
        }
        else
        {
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _DICOMMainMenuPanel._PanelTitleRect.parent, "Main Menu", AppManager.Instance._UIData._HeaderTextSettings, _DICOMMainMenuPanel._PanelTitleRect, "MM0116");
        }

        Camera.main.backgroundColor = AppManager.Instance._ThemeManager._CurrentTheme._CameraBackground;
    }

    /// <summary>
    /// Slides the main menu panel horizontally by its own width: toward positive x when status is
    /// true, negative when false. With x at 0 and a width of 300, opening targets 300 and closing
    /// targets -300. The arrow background's pixelsPerUnitMultiplier animates from 2.5 to 5 on open
    /// and back to 2.5 on close.
    /// </summary>
    void HandlePanelStatus(bool status)
    {
        RectTransform menuPanelRect = _DICOMMainMenuPanel.GetComponent<RectTransform>();
        Image arrowBackground = _DICOMMainMenuPanel._MinimizeMainBarArrowPosition.transform.parent.GetComponent<Image>();

        float targetXAnchorPos = menuPanelRect.anchoredPosition.x + (status ? 1 : -1) * menuPanelRect.sizeDelta.x;

        // Stops coroutines started on this component, so a new slide replaces one still running
        // instead of competing with it. The arrow animation runs on CoroutineInvoker and is not
        // stopped here.
        StopAllCoroutines();
        StartCoroutine(LerpFunctions.LerpFloat(menuPanelRect.anchoredPosition.x, targetXAnchorPos, 0.5f, floatValue =>
        {
            menuPanelRect.anchoredPosition = new Vector3(floatValue, menuPanelRect.anchoredPosition.y);
        }));
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(status ? 2.5f : 5, status ? 5 : 2.5f, 1.2f, floatValue =>
        {
            arrowBackground.pixelsPerUnitMultiplier = floatValue;
        }));
    }

    /// <summary>
    /// Maps progress onto the upper half of the loading bar as loaded × 0.5 / total + 0.5. With
    /// _totalModules at 10, the first call gives 0.55 and the tenth gives 1.0. The description
    /// replaces the previous one and is empty when omitted.
    /// </summary>
    void UpdateProgress(string description = "")
    {
        _modulesLoaded++;
        LoadingUIManager.Instance.LoadingPercent((float)_modulesLoaded * 0.5f / (float)_totalModules + 0.5f);
        LoadingUIManager.Instance.SetProgressDescription(description);
    }

    /// <summary>
    /// Main maps to the toggle container and Secondary to the secondary container; any other
    /// priority falls back to the toggle container.
    /// </summary>
    Transform GetFunctionParent(ItemPriority functionPriority)
    {
        Transform parentTransform = _DICOMMainMenuPanel._ToggleContainer;
        switch (functionPriority)
        {
            case ItemPriority.Main:
                parentTransform = _DICOMMainMenuPanel._ToggleContainer;
                break;
            case ItemPriority.Secondary:
                parentTransform = _DICOMMainMenuPanel._SecondaryContainer;
                break;
        }
        return parentTransform;
    }

    /// <summary>
    /// Same mapping as GetFunctionParent, returning the layout rect for the control instead of its
    /// parent.
    /// </summary>
    RectTransform GetFunctionRect(ItemPriority functionPriority)
    {
        RectTransform parentTransform = _DICOMMainMenuPanel._ToggleRect;
        switch (functionPriority)
        {
            case ItemPriority.Main:
                parentTransform = _DICOMMainMenuPanel._ToggleRect;
                break;
            case ItemPriority.Secondary:
                parentTransform = _DICOMMainMenuPanel._SecondaryButtonRect;
                break;
        }
        return parentTransform;
    }

    /// <summary>
    /// Applies a mode's state from outside the menu, by its DICOMFunctionsIds name. On desktop a
    /// live toggle is switched, so its own handler runs and the control shows the new state; if the
    /// recorded toggle is null or destroyed, the handler is called directly. In VR the handler is
    /// always called directly, and switching a mode off reopens the main menu panel.
    /// </summary>
    public void FunctionsListener(string Mode, bool status)
    {
        Tester.Log("OPEN: " + Mode, "white");
        if (!AppManager.Instance._IsVR)
        {
            if (_LeftPanelToggles[Mode])
                _LeftPanelToggles[Mode].isOn = status;
            else _menuToggleListeners[Mode](status);
        }

        if (AppManager.Instance._IsVR)
        {
            _menuToggleListeners[Mode](status);
            if (!status)
                _DICOMMainMenuPanel.OpenPanel();
        }
    }
}
