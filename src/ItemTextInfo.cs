/*
 * Extends UIInfoBase with a label Text and its mask object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemTextInfo : UIInfoBase
{
    #region Variables

    public GameObject _TextMask = null;
    public Text _LabelText = null;

    #endregion
}
