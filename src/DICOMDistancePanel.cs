/*
 * Keeps references for the distance tool's settings window. Theming recolors only its header and
 * background, then fires the theme-change callback of each element in the tools listener list it
 * shares with the other tool panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class DICOMDistancePanel : PanelBase
{
    public Image _HeaderBackground;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _CloseDistanceToolSettingsButtonRect;
    public RectTransform _HideDistanceToggleRect;
    public RectTransform _DeleteDistanceButtonRect;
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
            // The null-conditional skips elements that have no callback attached.
            coloredElement._OnChangeTheme?.Invoke();
        }
    }
}
