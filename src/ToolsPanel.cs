/*
 * Themes the tools panel's own image, header and content background. SetUiTheme then refreshes the
 * model-specific tool toggles and the registered tool elements, and outside VR it passes the theme
 * to each sub tool options panel's own SetUiTheme.
 */
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

public class ToolsPanel : PanelBase
{
    public GameObject _ToolsPanelGo;
    public Toggle _toolsToggle;
    public Image _HeaderBackground;
    public RectTransform _PanelTitleRect;
    public Transform _ToolsToggleContentHolder;
    public ToggleGroup _ArtifactToolsToggleGroup;
    public GameObject _ToolOptionsPanelPrefab;
    public Image _ToolsContentBackground;
    public GameObject _ToolToggleWithOptionsPrefab;
    public Image _ToolAnotaionPanelImage;


    public Transform _VrToolsSettingsHolder;
    public Transform _VrToolsTogglePosition;
    public Transform _VrSwitchHandButtonPosition;
    public Transform _VrToolsSettingsPanels;
    public RectTransform _ToolsViewportMobile;
    public GameObject _VrPinedPanelsHolder;
    private Toggle _vrMainPanelToggle;
    /// <summary>
    /// A plain wrapper over the private backing field, with no checks on get or set.
    /// </summary>
    public Toggle _VrMainPanelToggle { get { return _vrMainPanelToggle; } set { _vrMainPanelToggle = value; } }
    public Material _RayInteractorRecordMaterial;

    public override void IntializeUITheme(UITheme theme)
    {
        // This component's GameObject must have an Image; the header and content backgrounds are
        // optional and skipped when unassigned.
        this.GetComponent<Image>().color = theme._PanelDefaultColor;

        if(_HeaderBackground != null)
        {
            _HeaderBackground.color = theme._HeaderColor;
        }

        if(_ToolsContentBackground != null)
        {
            _ToolsContentBackground.color = theme._PanelDefaultColor;
        }
    }

    public override void SetUiTheme (UITheme theme)
    {
        IntializeUITheme(theme);
        // The loop runs only when _ModelSpecificSelectableOptions has entries, while the toggles
        // it visits come from _ModelSpecificToggleWithOptions; the _MenuToggleInfo of each toggle
        // is refreshed.
        if(ModelUIManager.s_Instance.ToolsUIManager._ModelSpecificSelectableOptions.Count != 0)
        {
            foreach(ToolToggleWithOptions toogleWithTools in ModelUIManager.s_Instance.ToolsUIManager._ModelSpecificToggleWithOptions.Values)
            {
            toogleWithTools._MenuToggleInfo._OnChangeTheme?.Invoke();
            }

        }


        foreach (UIInfoBase element in ModelUIManager.s_Instance.ToolsUIManager._ToolsColoredElements)
        {
            element._OnChangeTheme?.Invoke();
        }

        // Sub tool options panels are rethemed only outside VR; in VR they keep the colors they
        // already had.
        if (!AppManager.Instance._IsVR)
        {

            foreach (PanelBase subOption in ModelUIManager.s_Instance.ToolsUIManager._SubToolsOptionsPanels)
            {
                subOption.SetUiTheme(theme);
            }
        }
    }
}
