using UnityEngine;

/// <summary>
/// Inspector references of the quiz analytics panel: titles, the system button template and its holder.
/// </summary>
public class QuizAnalyticsPanel : PanelBase
{
    public RectTransform PanelTitleRect;
    public RectTransform PastQuizTitleRect;
    public RectTransform ScoreTitleRect;
    public RectTransform _ExamDateRect;
    public RectTransform ExamScoreRect;
    public RectTransform _ExitRect;
    public RectTransform NewQuizButtonRect;
    public QuizAnalyticsSystemButton _QuizAnalyticsSystemButton;
    public GameObject _SystemSliderHolder;
}
