/*
 * Holds the tools bar's layout references and VR toggles. Theming recolors only the toggle content
 * holder's Image and the header, and SetUiTheme adds no listener pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class DICOMToolsPanel : PanelBase
{
    public RectTransform _ToolsToggleRect;
    public Transform _ToolsToggleContentHolder;
    public GameObject _ToolsHolder;

    public RectTransform _ToolsTitleRect;
    public RectTransform _SwitchHandsToggleRect;
    public RectTransform _MinimizePanelsToggleRect;
    public GameObject _VrPinedPanelsHolder;
    public RectTransform _VrToolsTogglePosition;

    public Image _ToolsHeader;

    /// <summary>
    /// Serialized privately and exposed through a plain get/set property with no extra logic.
    /// </summary>
    [SerializeField] private Toggle _vrMainPanelToggle;
    public Toggle _VrMainPanelToggle
    {
        get
        {
            return _vrMainPanelToggle;
        }
        set
        {
            _vrMainPanelToggle = value;
        }
    }
    public Toggle _ToolsToggle;

    public override void IntializeUITheme(UITheme theme)
    {
        // The content holder must carry an Image, or the color assignment fails.
        _ToolsToggleContentHolder.GetComponent<Image>().color = theme._PanelDefaultColor;
        _ToolsHeader.color = theme._HeaderColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
    }
}
