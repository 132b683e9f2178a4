/*
 * Holds references for the slice tool's settings window, its three axis sliders and the sagittal,
 * transverse and frontal slice views. Theming colors the header, background, slider tracks, handle
 * outlines and slice view covers, then notifies the tools listener's shared colored-element list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DICOMSlicingPanel : PanelBase
{
    public Image _HeaderBackground;
    public GameObject _SliceToolSettingsWindow;
    public GameObject _SliceMovingSliders;

    public RectTransform _PanelTitleRect;

    public Image _PanelBackground;

    public RectTransform _CloseSliceToolSettingsButtonPosition;
    public RectTransform _ResetSliceToolSettingsButtonPosition;
    public Slider _SliceMoveAxisX;
    public Slider _SliceMoveAxisY;
    public Slider _SliceMoveAxisZ;
    public List<Image> _SlidersBackgrounds;
    public List<Image> _SliderHandlersOutline;
    /// <summary>
    /// Hidden from the inspector, so it cannot be filled there, though Unity still serializes the
    /// public field; the cover loop in IntializeUITheme recolors whatever entries it holds.
    /// </summary>
    [HideInInspector] public List<Image> _SliceViewsCovers;
    [Header("Slice Views")]
    public GameObject _SliceAxisViewPanel;
    public RectTransform _SaggitalViewRect;
    public RectTransform _TransverseViewRect;
    public RectTransform _FrontalViewRect;
    public RectTransform _ToggleColorsRect;

    public override void IntializeUITheme(UITheme theme)
    {
        _HeaderBackground.color = theme._HeaderColor;
        _PanelBackground.color = theme._PanelDefaultColor;
        foreach (var sliderBackground in _SlidersBackgrounds)
        {
            sliderBackground.color = theme._SelectionColor;
        }
        foreach (var handlerOutline in _SliderHandlersOutline)
        {
            handlerOutline.color = theme._FontColor;
        }
        // Slice view covers take the normal button color rather than the panel color.
        foreach (var sliceViewCover in _SliceViewsCovers)
        {
            sliceViewCover.color = theme._ButtonColors.normalColor;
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
