/*
 * Applies a UITheme to the DICOM colorize window: its background, scrollbar, header, colour-picker
 * knobs and their backgrounds, and the slider outlines. SetUiTheme reapplies these colors, then
 * invokes _OnChangeTheme on each element registered with DICOM_ColorsUIManager and on every value
 * in its _ColorSchemes dictionary. The other fields are layout references for the transfer
 * function, the HU range slider, node input and the save and reset controls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for the UI of the DICOM colorize panel! [Transfer Function, Color PickerVR, System Color and more]
/// </summary>
public class DICOMColorizePanel : PanelBase
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-PANEL ELEMENTS
	public GameObject _ColorsMainWindow;

	public Image _HeaderBackground;
	public Image _ColorsWindowBackground;
	public Image _ScrollbarBackground;
	/// <summary>
	/// These lists have no initializer, so the theming loops rely on Unity serialization to create
	/// them.
	/// </summary>
	public List<Image> _ColorPickerKnobs;
	public List<Image> _ColorPickerKnobsBackground;

	public RectTransform _WindowTitleRect;

	public GameObject _Histogram;

	public Transform _TransferFunctionContainer;
	public GameObject _RemovingNodesPanel;
	public RectTransform _CloseColorsButtonPosition;

	public RectTransform _AddingNodesModeTogglePosition;
	public RectTransform _RemovingNodesModeTogglePosition;
	public RectTransform _ColorPickerTogglePosition;
	public RectTransform _ResetColorSchemeButtonPosition;
	public RectTransform _ConfirmSavingColorSchemeButtonPosition;
	public GameObject _HUValuePanel;
	public Text _HUValue;
	public GameObject _ColorPicker;
	public RectTransform _ColorSchemeRect;
	public SliderRange _HUSlider;
    public List<Image> _SliderOutlineImages;
	public RectTransform _MinimumHUVisibleRect;
	public RectTransform _MaximumHUVisibleRect;

	public GameObject _NodeInputPanel;

	public RectTransform _HUInputTitleRect;
	public RectTransform _AlphaInputTitleRect;
	public RectTransform _HUInputRect;
	public RectTransform _AlphaInputRect;

	public override void IntializeUITheme(UITheme theme)
	{
		_ColorsWindowBackground.color = theme._PanelDefaultColor;
		_ScrollbarBackground.color = theme._SelectionColor;
		_HeaderBackground.color = theme._HeaderColor;

		// Knobs take the panel default color while their backgrounds take the selection color, so
		// each knob contrasts with the area behind it.
		foreach (var knob in _ColorPickerKnobs)
		{
			knob.color = theme._PanelDefaultColor;
		}

		foreach (var knob in _ColorPickerKnobsBackground)
		{
			knob.color = theme._SelectionColor;
		}

		// Slider outlines use the font color, not a panel or selection color.
		foreach (var image in _SliderOutlineImages)
		{
			image.color = theme._FontColor;
		}
	}

	public override void SetUiTheme(UITheme theme)
	{
		IntializeUITheme(theme);

        // Registered elements are not null-checked here, so each one must still exist when the
        // theme changes.
        foreach (var element in DICOMUIManager.instance.DICOM_ColorsUIManager._ColorsColoredElements)
        {
            element._OnChangeTheme?.Invoke();
        }

		// Only the dictionary values are used. Enumeration order is not defined, so no scheme can
		// rely on being recolored before another.
		foreach (var scheme in DICOMUIManager.instance.DICOM_ColorsUIManager._ColorSchemes)
		{
            scheme.Value._OnChangeTheme?.Invoke();
		}
	}
}
