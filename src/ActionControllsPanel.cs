/*
 * Applies a UITheme to the action-controls panel: the header and toggle strip backgrounds, the
 * slider knob, every slider image and the optional minimize-toggle background. The rest of the
 * class holds the slider, toggle and dragger references and exposes the private ones through
 * read-only properties. SetUiTheme only calls IntializeUITheme, so the first theming and any later
 * theme change follow the same path.
 */
using LanteMex.Anatomy;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for the UI of the Anatomy action controlls panel! [Stop|Pause|Play INFO, Slider, Prev|NextAction, LOOP t/f]
/// </summary>
public class ActionControllsPanel : PanelBase
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-PANEL ELEMENTS
	public GameObject _PanelHeaderBackground;
	public RectTransform _ActionTitleTextPosition;

	/// <summary>
	/// These private serialized references are exposed through the getter-only properties below, so
	/// other code can read them but cannot reassign them.
	/// </summary>
	[SerializeField] Slider _actionTimeSlider;
	[SerializeField] RectTransform _actionStopToggle;
	[SerializeField] RectTransform _actionPlayToggle;
	[SerializeField] RectTransform _actionPauseToggle;
	[SerializeField] RectTransform _actionLoopToggle;

    public RectTransform _MinimizeActionsControlsRectRoot;
    public RectTransform _MinimizeActionsControlsRect;
    public Image _MinimizeActionsToggleBackground;

    public Transform _TogglesPanel;
    public Image _SliderKnobVisual;
    [SerializeField] WindowDragger _actionControllsWindowDragger;
    /// <summary>
    /// Each Image in this list gets the theme's selection color. The list starts empty, so with
    /// nothing assigned the theming loop does nothing.
    /// </summary>
    public List<Image> _SliderImages = new List<Image>();

	//=================================================================================
	//
	// PROPERTIES
	//
	//=================================================================================
	public Slider ActionTimeSlider { get { return _actionTimeSlider; } }

    public RectTransform _ActionStopToggle { get { return _actionStopToggle; } }
	public RectTransform ActionPlayToggle { get { return _actionPlayToggle; } }
	public RectTransform ActionPauseToggle { get { return _actionPauseToggle; } }
	public RectTransform ActionLoopToggle { get { return _actionLoopToggle; } }
    public WindowDragger ActionControllsWindowDragger { get { return _actionControllsWindowDragger; } }

    //=================================================================================
	//
	// METHODS
	//
	//=================================================================================
	//-INIT
	public override void IntializeUITheme(UITheme theme)
	{
		// GetComponent<Image> is used without a check, so this header object must carry an Image
		// or theming stops here with an exception.
		_PanelHeaderBackground.GetComponent<Image>().color = theme._HeaderColor;
	    
        _TogglesPanel.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;

        _SliderKnobVisual.color = theme._PanelDefaultColor;

		foreach (var slider in _SliderImages)
		{
			slider.color = theme._SelectionColor;
		}

        // Only the minimize-toggle background is optional. Every other element themed here must be
        // assigned.
        if (_MinimizeActionsToggleBackground != null)
        {
			_MinimizeActionsToggleBackground.color = theme._ButtonColors.normalColor;
        }
	}

	/// <summary>
	/// Adds no extra work: a theme change reapplies exactly the colors set during initialization.
	/// </summary>
	public override void SetUiTheme(UITheme theme)
	{
		IntializeUITheme(theme);
	}
}
