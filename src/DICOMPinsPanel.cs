/*
 * Keeps references for the pins tool's settings window and colors its header and background from
 * the theme. On SetUiTheme it also fires the theme-change callback of every element in the tools
 * listener's shared list.
 */
using UnityEngine;
using UnityEngine.UI;

public class DICOMPinsPanel : PanelBase
{
    public Image _HeaderBackground;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _ClosePinsToolSettingsButtonRect;
    public RectTransform _HidePinsToggleRect;
    public RectTransform _DeletePinsButtonRect;
    public Transform _ColorContainter;
    public GameObject _ColorPreset;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PanelBackground.color = theme._PanelDefaultColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (var coloredElement in DICOMUIManager.instance.DICOM_ToolsUIListeners._ToolsColoredElements)
        {
            coloredElement._OnChangeTheme?.Invoke();
        }
    }
}
