/*
 * Holds the inspector references for the cutoff tool's settings window and recolors them from a
 * UITheme. SetUiTheme first applies the theme to this panel's own images. It then asks each
 * element registered in the tools listener's colored-element list to repaint itself. The distance,
 * paint, pins and slicing panels repaint that same list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DICOMCutoffPanel : PanelBase
{
    public Image _HeaderBackground;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _CloseCutoffToolSettingsButtonPosition;
    public RectTransform _ResetCutoffToolSettingsButtonPosition;
    public RectTransform _CutoffInclusiveTogglePosition;
    public RectTransform _CutoffExclusiveTogglePosition;
    public RectTransform _ScaleTitleRect;
    public GameObject _CutoffToolSettingsWindow;
    public GameObject _MovingSlidersContainer;
    public Slider _CutoffMoveAxisX;
    public Slider _CutoffMoveAxisY;
    public Slider _CutoffMoveAxisZ;
    public Slider _CutoffToolScale;
    public Image _ScaleHandlerBackground;
    public List<Image> _SliderHandlersOutline;
    public List<Image> _SlidersBackgrounds;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PanelBackground.color = theme._PanelDefaultColor;
        _ScaleHandlerBackground.color = theme._ButtonColors.normalColor;
        // Handle outlines take the font color and slider tracks take the selection color; an empty
        // list leaves nothing to recolor.
        foreach (var handlerImage in _SliderHandlersOutline)
        {
            handlerImage.color = theme._FontColor;
        }
        foreach (var sliderBackground in _SlidersBackgrounds)
        {
            sliderBackground.color = theme._SelectionColor;
        }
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
