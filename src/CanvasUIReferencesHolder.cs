/*
 * Singleton component that holds inspector-assigned references to the anatomy module's panels and
 * acts as a feature that registers and unregisters them. Awake claims s_Instance for the first
 * instance. InitializeFeature adds panels to the theme manager's "Anatomy" collection, which
 * SetUiTheme-style theming can then reach, and rebuilds UIPanels, which UIMainPanels exposes.
 * DestroyFeature empties both. The two sets differ: the theme collection has _RightHandPanel but
 * not _MenuUiController, UIPanels has the reverse, and _NetworkInfoPanel, _NetworkChatPanel and
 * _CanvasScaleToHeight are in neither.
 */
using LanteMex;
using LanteMex.Anatomy;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Scheduling.Coroutines;


public class CanvasUIReferencesHolder : MonoBehaviour, IFeature
{

    [HideInInspector]
    private List<PanelBase> UIPanels = new List<PanelBase>();

    /// <summary>
    /// Returns the live list, not a copy, so callers see Clear and can change it. It stays empty
    /// until InitializeFeature runs. Because InitializeFeature assigns a new list, a reference
    /// taken before that keeps pointing at the old one.
    /// </summary>
    public List<PanelBase> UIMainPanels
    {
        get
        {
            return UIPanels;
        }
    }

    public Referencies _Referencies;
    public GameObject ScreenShotFlashPanel;
    public GameObject BlockPanel;
    public GameObject ScreenNotesVRSpawn;
    public Transform _DesktopToolsPanelHolder;
    public Transform _SimpleBrowserParent;

    #region Panels

    [Header("Panels")]
    [Space(20)]
    public SystemsPanel _SystemsPanel;
    public RegionalPanel _RegionalPanel;
    public ActionsPanel _ActionsPanel;
    public MicroscopicPanel _MicroPanel;
    public GenericToolsSettings _GenericToolsPanel;
    public DissolveSettingsPanel _DissolveSettingsPanel;
    public ToolsPanel _ToolsPanel;
    public VideoPlayerPanel _VideoPlayerPanel;
    public SearchPanel _SearchPanel;
    public PartToolsPanel _PartToolsPanel;
    public TopographicPanel _TopographicPanel;
    public ExplodeToolPanel _ExplodeToolPanel;
    public ShareToolPanel _ShareToolPanel;
    public ActionControllsPanel _ActionControlsPanel;
    public AnatomyScenesPanel _ScenesPanel;
    public MainMenuPanel _MainMenuPanel;
    public ViewportPanel _ViewportPanel;
    public CadaverFullScreenPanel _CadaverFullScreenPanel;
    public DiagramPanel _DiagramPanel;
    public ImageToolFullScreenPanel _ImageToolFullScreenPanel;
    public AnatomyQuestionPanel _AnatomyQuestionPanel;
    public NetworkPanel _NetworkPanel;
    public NetworkInfoPanel _NetworkInfoPanel;
    public MenuUIController _MenuUiController;
    public CanvasScaleToHeight _CanvasScaleToHeight;
    public NetworkChatPanel _NetworkChatPanel;
    #endregion
    public GestureUIController _LeftHandPanel;
    public GestureUIController _RightHandPanel;

    /// <summary>
    /// Set by the first instance to run Awake and not cleared by any code here.
    /// </summary>
    public static CanvasUIReferencesHolder s_Instance;
    private void Awake()
    {
        if (s_Instance == null)
        {
            s_Instance = this;
        }
        else
        {
            // Destroys only this component; its GameObject and the other components on it stay
            // alive.
            Destroy(this);
        }

    }

    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        // Clears every entry under "Anatomy", including any that this class did not add.
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Clear();
        UIPanels.Clear();

        // Yields once, so a caller waiting on the coroutine resumes on the next frame.
        yield return null;
    }

    /// <summary>
    /// Nothing here removes earlier entries before adding. A second call without DestroyFeature in
    /// between adds the same panels again, and DestroyFeature's Clear is the only thing that
    /// empties the collection between runs.
    /// </summary>
    public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_SystemsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_RegionalPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ActionsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_MicroPanel);

        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ToolsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_VideoPlayerPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ShareToolPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_SearchPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_PartToolsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_TopographicPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ExplodeToolPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ActionControlsPanel);

        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_GenericToolsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_DissolveSettingsPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ScenesPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_MainMenuPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ViewportPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_NetworkPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_DiagramPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_CadaverFullScreenPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_LeftHandPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_RightHandPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_ImageToolFullScreenPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Anatomy"].Add(_AnatomyQuestionPanel);

        // Replaces the list instead of clearing and refilling it, so this list keeps its own
        // order, which differs from the theme collection above.
        UIPanels = new List<PanelBase>()
        {
            _SystemsPanel,
            _RegionalPanel,
            _ActionsPanel ,
            _MicroPanel,
            _GenericToolsPanel,
            _DissolveSettingsPanel,
            _ToolsPanel,
            _VideoPlayerPanel,
            _ShareToolPanel,
            _SearchPanel,
            _PartToolsPanel,
            _TopographicPanel,
            _ExplodeToolPanel,
            _ActionControlsPanel,
            _ScenesPanel,
            _MainMenuPanel,
            _ViewportPanel,
            _CadaverFullScreenPanel,
            _DiagramPanel,
            _NetworkPanel,
            _MenuUiController,
            _LeftHandPanel,
            _ImageToolFullScreenPanel,
            _AnatomyQuestionPanel
        };

        yield return null;
    }
}
