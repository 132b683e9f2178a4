using UnityEngine;

/// <summary>
/// Inspector references of one system entry of the quiz analytics panel.
/// </summary>
public class QuizAnalyticsSystemButton : MonoBehaviour
{
    public RectTransform _SystemTitleRect;
    public RectTransform _AnalyticsTextRect;
    public RectTransform _SystemImageRect;
}
