/*
 * Holds references for the shader settings window, its rendering-mode toggles, its density slider
 * and its tissue filter range slider. IntializeUITheme recolors the header, the background and
 * every listed slider part. SetUiTheme adds a pass over the shaders manager's colored-element
 * list, which is separate from the tools list used by the tool panels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DICOMShadersPanel : PanelBase
{
    public Image _HeaderBackground;
    public GameObject _ShaderSettingsWindow;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _CloseShaderSettingsButtonPosition;
    public RectTransform _DirectRenderingTogglePosition;
    public RectTransform _IsosurfaceRenderingTogglePosition;
    public RectTransform _ResetSettingsButtonPosition;

    public Slider _DensitySlider;
    public RectTransform _DensityTitle;
    public RectTransform _DensityValueTextPosition;
    public RectTransform _TissueFilterTitlePosition;
    public SliderRange _TissueFilterSlider;
    public RectTransform _MinLayerTextPosition;
    public RectTransform _MaxLayerTextPosition;
    public List<Image> _SliderHandlersOutlines;
    public List<Image> _SliderHandlersBackground;
    public List<Image> _SliderBackgrounds;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PanelBackground.color = theme._PanelDefaultColor;

        // Handle outlines take the font color, handle fills take the normal button color and
        // slider tracks take the selection color; any of these lists may be empty.
        foreach (var handlerImage in _SliderHandlersOutlines)
        {
            handlerImage.color = theme._FontColor;
        }
        foreach (var handlerImage in _SliderHandlersBackground)
        {
            handlerImage.color = theme._ButtonColors.normalColor;
        }
        foreach (var sliderBackground in _SliderBackgrounds)
        {
            sliderBackground.color = theme._SelectionColor;
        }
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        // Only elements registered with the shaders manager are repainted here.
        foreach (var coloredElement in DICOMUIManager.instance.DICOM_ShadersUIManager._ShadersColoredElements)
        {
            coloredElement._OnChangeTheme?.Invoke();
        }
    }
}
