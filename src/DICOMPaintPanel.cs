/*
 * Themes the paint tool's settings window, including the increase, decrease and value backgrounds
 * of its AdjustToolSettingsLayout, and then notifies the shared tools colored-element list.
 */
using UnityEngine;
using UnityEngine.UI;

public class DICOMPaintPanel : PanelBase
{
    public Image _HeaderBackground;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _ClosePaintToolSettingsButtonRect;
    public RectTransform _HidePaintToggleRect;
    public RectTransform _DeletePaintButtonRect;
    public Transform _ColorContainter;
    public GameObject _ColorPreset;
    public AdjustToolSettingsLayout _PaintSettings;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PanelBackground.color = theme._PanelDefaultColor;
        // _PaintSettings is dereferenced without a null check, so it must be assigned before any
        // theme is applied.
        _PaintSettings._IncreaseBackgroundMask.color = theme._ButtonColors.normalColor;
        _PaintSettings._DecreaseBackgroundMask.color = theme._ButtonColors.normalColor;
        _PaintSettings._AdjustValueBackground.color = theme._ButtonColors.normalColor;
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (var coloredElement in DICOMUIManager.instance.DICOM_ToolsUIListeners._ToolsColoredElements)
        {
            coloredElement._OnChangeTheme?.Invoke();
        }
        // Background images registered with the tools listener are recolored directly rather than
        // through a callback. They take the same normal button color as the adjust-value controls
        // above.
        foreach (var backgroundImage in DICOMUIManager.instance.DICOM_ToolsUIListeners._BackgroundImages)
        {
            backgroundImage.color = theme._ButtonColors.normalColor;
        }
    }
}
