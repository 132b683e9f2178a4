/*
 * Holds references for a toggle list item and lets callers set the toggle's state without firing
 * its onValueChanged event. The secondary sprite and colour callbacks are still run, but only when
 * they are set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemToggleInfo : UIInfoBase
{
    public Image _Background;
    public Image _Checkmark;
    public RectTransform _DeleteFileButtonPosition;
    public RectTransform _UploadFileButtonPosition;
    public RectTransform _FavouriteFileButtonPosition;
    public Toggle _Toggle;
    public GameObject _Label;
    public Text _LabelText;
    public Action<bool> _ChangeItemToggleSecondarySprite;
    public Action<bool> _ChangeItemToggleLabel;
    public Action<bool> _ChangeItemToggleColorOnSetInOnWithoutNotify;

    public void SetIsOnWithoutNotify(bool status)
    {
        // When _Toggle is unassigned, nothing runs, including the callbacks. Unity's bool
        // conversion also treats a destroyed toggle as missing.
        if(_Toggle)
        {
            _Toggle.SetIsOnWithoutNotify(status);
            _ChangeItemToggleSecondarySprite?.Invoke(status);
            _ChangeItemToggleColorOnSetInOnWithoutNotify?.Invoke(status);
        }
    }
}
