/*
 * Holds the label object, its input field and a flag for one pin.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinLabel : MonoBehaviour
{   
    public GameObject _Label;
    public InputField _LabelText;
    public bool _labelRemains;
}
