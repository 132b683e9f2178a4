/*
 * Plain holders for UI references set in the inspector: TranslatedText pairs an id string with a
 * label, and the behaviour groups an adjustable value's texts, rectangles and background images.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslatedText
{
    public string _TextId;
    public Text _LabelText;
}

public class AdjustToolSettingsLayout : MonoBehaviour 
{
    public Text _AdjustValueText;
    public Text _AdjustValueTitle;
    public RectTransform _AdjustValueRect;
    public RectTransform _IncreaseValuePosition;
    public RectTransform _ReduceValuePosition;
    public Image _IncreaseBackgroundMask;
    public Image _DecreaseBackgroundMask;
    public Image _AdjustValueBackground;
}
