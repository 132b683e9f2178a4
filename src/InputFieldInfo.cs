/*
 * Holds inspector references to an input field, its placeholder and entered text, and two
 * RectTransforms.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldInfo : UIInfoBase
{
#pragma warning disable 
    public InputField _InputField = null;
    public Text _PlaceHolderText = null;
    public Text _InputFieldText = null;
    public RectTransform _ToggleGroupsRect = null;
    public RectTransform _ClearAllButtonRect = null;

#pragma warning restore CS0108
}
