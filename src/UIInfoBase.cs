using System;
using UnityEngine;

/// <summary>
/// Base of the *Info components that AppUIManager builds. _OnChangeTheme recolours the element
/// with the current theme.
/// </summary>
public class UIInfoBase : MonoBehaviour
{
    public Action _OnChangeTheme;
}
