/*
 * Holds references for the explode tool panel and its increase, decrease, reset and value
 * controls. Theming colors the panel's own Image, its header and the three control backgrounds. It
 * then fires the theme callbacks of ModelUIManager's tools colored-element list, not the DICOM
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Anatomy;

public class ExplodeToolPanel : PanelBase
{
    public GameObject _ExplodePanel;
    public RectTransform _ExitExplodeSettingsRect;
    public GameObject _ExplodeButtonsHolder;

    public RectTransform _ExplodeTitleRect;
    public RectTransform _IncreaseExplosionRect;
    public RectTransform _DecreaseExplosionRect;
    public RectTransform _ResetRect;
    public RectTransform _ExplosionValue;

    public Image _IncreaseButtonBackground;
    public Image _DecreaseButtonBackground;
    public Image _ValueBackground;

    public GameObject _ExplosionValueText;
    public Image _ExplodePanelHeader;

    public override void IntializeUITheme(UITheme theme)
    {
        // The panel color goes on the Image component of _ExplodePanel itself, which is fetched on
        // every call.
        _ExplodePanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        _ExplodePanelHeader.color = theme._HeaderColor;
        _IncreaseButtonBackground.color = theme._ButtonColors.normalColor;
        _DecreaseButtonBackground.color = theme._ButtonColors.normalColor;
        _ValueBackground.color = theme._ButtonColors.normalColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (var coloredElement in ModelUIManager.s_Instance.ToolsUIManager._ToolsColoredElements)
        {
            coloredElement._OnChangeTheme?.Invoke();
        }
    }
}
