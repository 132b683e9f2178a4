/*
 * Applies a UITheme to a multiple-choice row: the toggle gets the theme's button colors, and both
 * the toggle label and the number label get its font color.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionMultipleChoiceRect : MonoBehaviour
{
    public RectTransform _NumberRect;
    public DescriptionTextInfo _Number;
    public RectTransform _ToggleRect;
    public ItemToggleInfo _ToggleInfo;

    public void SetTheme(UITheme theme)
    {
        _ToggleInfo._Toggle.colors = theme._ButtonColors;
        _ToggleInfo._LabelText.color = theme._FontColor;
        _Number._LabelText.color = theme._FontColor;
    }

}
