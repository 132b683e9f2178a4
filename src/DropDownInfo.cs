/*
 * Holds inspector references to a dropdown control and its template image, label, content parent
 * and item object.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownInfo : UIInfoBase
{
#pragma warning disable 
    public Dropdown _Dropdown = null;

    public Image _Template = null;

    public Text _LabelText = null;

    public Transform _Content = null;

    public GameObject _Item = null;

#pragma warning disable CS0108
}
#pragma warning restore CS0108
