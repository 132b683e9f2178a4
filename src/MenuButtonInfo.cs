/*
 * Holds inspector references to a menu button's background, label, button and icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuButtonInfo: UIInfoBase
{
    public Image _Background;
    public Text _Label;
    public Button _Button;
    public Image _Icon;
}
