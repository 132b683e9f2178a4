/*
 * Holds references for a themed menu toggle and can change its state without notification while
 * keeping its look in step.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuToggleInfo : UIInfoBase
{
	public Image _Background;
	public Image _Checkmark;
	public Text _Label;
	public Toggle _Toggle;
	public Image _Icon;
	public Action _RefreshMenuToggleOnChangeTheme;
	public Action<bool> _ChangeMenuToggleSecondarySprite;
	public Action<bool> _ChangeMenuToggleColorOnSetInOnWithoutNotify;
	public RectTransform _LabelRect;

	/// <summary>
	/// Sets the toggle without raising onValueChanged, then passes the same value to both visual
	/// callbacks; it does nothing when no Toggle is assigned.
	/// </summary>
	public void SetIsOnWithoutNotify(bool status)
	{
		if (_Toggle != null)
		{
			_Toggle.SetIsOnWithoutNotify(status);
			_ChangeMenuToggleSecondarySprite?.Invoke(status);
			_ChangeMenuToggleColorOnSetInOnWithoutNotify?.Invoke(status);
		}
	}
}
