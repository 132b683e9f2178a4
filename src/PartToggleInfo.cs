/*
 * Holds the toggle and checkmark image of a selectable UI part.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PartToggleInfo : PartSelectableInfo
{
    public Toggle _Toggle;
    public Image _Checkmark;
}
