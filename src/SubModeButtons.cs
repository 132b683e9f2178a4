using System.Collections.Generic;

using UnityEngine;

public class SubModeButtons
{
	/// <summary>
	/// This Enum is used to add more MainModes to the DICOMManager (or h-manager from the Library Tools)
	/// </summary>
	public enum MainMode
	{
		Default,
		Library,
		Colorize,
		Shaders,
		Slicing,
		Cutoff,
		Scenes,
		Presets,
		Tools
	}

	/// <summary>
	/// This is the main container. Each mode you want to add should go in here along with its corresponding buttons.
	/// </summary>
	public MainMode _Mode;
	/// <summary>
	/// UIButtonVisualsManager.SelectModeSubButton records a pressed button here only when
	/// _CanGetToggled is false, so toggleable groups keep none.
	/// </summary>
	public GameObject _CurrentButton;
	public List<GameObject> _ModeButtons = new List<GameObject>();
	public bool _CanGetToggled = true;
}
