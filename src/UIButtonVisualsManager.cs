using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// <br><b> Class Description: </b> Class used to provide the scene with the Assigned Colors from the Color Palette </br>
/// </summary>
public class UIButtonVisualsManager : MonoBehaviour
{
	public static UIButtonVisualsManager instance;
	public Color _SelectedButtonColor;
	public Color _DefaultButtonColor;

	public GameObject _CurrentActiveButton;

	public List<SubModeButtons> _ModeSubButtons = new List<SubModeButtons>();

	private void Awake()
	{
		// Unity's bool check also treats a destroyed previous instance as absent.
		if (!instance)
		{
			instance = this;
			return;
		}

		if (instance != this)
		{
			Destroy(this);
		}
	}

	/// <summary>
	/// Keeps one main mode button highlighted; pressing the highlighted one again clears the
	/// selection.
	/// </summary>
	public void SelectModeButton(GameObject button)
	{
		// If the activeButton equals the one you pressed - de-select the button and reset the param
		if (button == _CurrentActiveButton)
		{
			button.GetComponent<Image>().color = _DefaultButtonColor;

			_CurrentActiveButton = null;
			return;
		}


		/* 
		 * in case there is an active button in the param (and its not the same button), assign its default color.
		 * keep in mind that following this, you will be re-assigning the color anyway so the previous comment may sound kinda contradictory.
		 */
		if (_CurrentActiveButton != null)
		{
			_CurrentActiveButton.GetComponent<Image>().color = _DefaultButtonColor;
		}

		/* 
		 * assign the newly selected button in the _CurrentActiveButton (Color palette Param) 
		 */
		_CurrentActiveButton = button;

		// hover in the newly updated _CurrentActiveButton Param to re-assign the color from the palette
		HoverButton(button);
	}

	public void HoverButton(GameObject button)
	{
		button.GetComponent<Image>().color = _SelectedButtonColor;
	}

	/// <summary>
	/// The selected button keeps its highlight when the pointer leaves.
	/// </summary>
	public void ExitHoverButton(GameObject button)
	{
		if (button != _CurrentActiveButton)
		{
			button.GetComponent<Image>().color = _DefaultButtonColor;
		}
	}

	public void ExitHoverSubButton(SubModeButtons.MainMode mode, GameObject buttonToExit, bool canGetToggled = false, bool isCurrent = false)
	{
		// With no group for the mode, index stays 0 and the first group is used; an empty list
		// throws.
		var index = 0;
		for (var i = 0; i < _ModeSubButtons.Count; i++)
		{
			if (_ModeSubButtons[i]._Mode != mode) continue;
			index = i;
			break;
		}

		if (canGetToggled && isCurrent) return;

		// Toggleable groups always lose the highlight on exit unless isCurrent; other groups keep
		// it on their recorded button.
		if (canGetToggled || buttonToExit != _ModeSubButtons[index]._CurrentButton)
		{
			buttonToExit.GetComponent<Image>().color = _DefaultButtonColor;
		}
	}

	/// <summary>
	/// One SubModeButtons per mode; canGetToggled counts only when the mode is first registered.
	/// </summary>
	public void AddNewModeSubButton(SubModeButtons.MainMode mode, GameObject buttonToAdd, bool canGetToggled = false)
	{
		var buttons = new SubModeButtons();
		var addedOnce = false;

		foreach (var modeButton in _ModeSubButtons)
		{
			if (modeButton._Mode != mode) continue;
			addedOnce = true;
			buttons = modeButton;
			break;
		}


		if (addedOnce)
		{
			buttons._ModeButtons.Add(buttonToAdd);
		}
		else
		{
			buttons._Mode = mode;
			buttons._CanGetToggled = canGetToggled;
			buttons._ModeButtons.Add(buttonToAdd);
			_ModeSubButtons.Add(buttons);
		}
	}

	public void SelectModeSubButton(SubModeButtons.MainMode mode, GameObject button)
	{
		var Index = 0;
		for (var i = 0; i < _ModeSubButtons.Count; i++)
		{
			if (_ModeSubButtons[i]._Mode != mode) continue;

			Index = i;
			break;
		}

		if (button == _ModeSubButtons[Index]._CurrentButton && _ModeSubButtons[Index]._CanGetToggled)
		{
			button.GetComponent<Image>().color = _DefaultButtonColor;
			_ModeSubButtons[Index]._CurrentButton = null;
			return;
		}

		if (_ModeSubButtons[Index]._CurrentButton != null)
		{
			_ModeSubButtons[Index]._CurrentButton.GetComponent<Image>().color = _DefaultButtonColor;
		}

		// A toggleable group records no current button, so its highlight lasts until an exit
		// resets it.
		if (!_ModeSubButtons[Index]._CanGetToggled)
		{
			_ModeSubButtons[Index]._CurrentButton = button;
		}

		// hover in the newly updated _CurrentActiveButton Param to re-assign the color from the palette
		HoverButton(button);
	}

	public void ExitHoverAllSubModeButtons(SubModeButtons.MainMode mode)
	{
		var Index = 0;
		for (var i = 0; i < _ModeSubButtons.Count; i++)
		{
			if (_ModeSubButtons[i]._Mode != mode) continue;

			Index = i;
			break;
		}

		// Resets every button in the group except the recorded current one.
		foreach (var button in _ModeSubButtons[Index]._ModeButtons)
		{
			if (button == _ModeSubButtons[Index]._CurrentButton) continue;

			button.GetComponent<Image>().color = _DefaultButtonColor;
		}
	}
}
