/*
 * A true/false question row that only holds references to its layout rects, its text and toggle
 * info components and a ToggleGroup, with the info components hidden from the Inspector. SetTheme
 * has an empty body, so applying a theme leaves the row unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionTrueFalseButton : MonoBehaviour
{
    public RectTransform _NumberRect;
    [HideInInspector] public DescriptionTextInfo _NumberText;
    public RectTransform _BodyRect;
    [HideInInspector] public DescriptionTextInfo _BodyText;
    public RectTransform _TrueToggleRect;
    [HideInInspector] public DescriptionTextInfo _TrueText;
    public RectTransform _FalseToggleRect;
    [HideInInspector] public DescriptionTextInfo _FalseText;
    public RectTransform _TrueToggleTextRect;
    public RectTransform _FalseToggleTextRect;
    [HideInInspector] public MenuToggleInfo _ToggleTrueInfo;
    [HideInInspector] public MenuToggleInfo _ToggleFalseInfo;

    public ToggleGroup _ToggleGroup;

    public void SetTheme(UITheme theme)
    {

    }
}
