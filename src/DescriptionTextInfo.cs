/*
 * Extends UIInfoBase with a Text reference for a description label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionTextInfo : UIInfoBase
{
    public Text _LabelText;
}
