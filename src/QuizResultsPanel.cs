/*
 * Holds editor-assigned references for the quiz results panel and recolors its header, background,
 * scroll view and result button template from a UI theme. QuizResultButton only groups the
 * references of one result row.
 */
using LanteMex.Anatomy;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuizResultsPanel : PanelBase
{
    #region ComponentsInEditor
    public Image _PanelHeader;
    public Image _ResultScrollView;
    public Image _ResultScrollViewSlidingArea;
    public Image _ResultScrollViewHandler;
    public RectTransform _Title;
    public RectTransform _ResultsMessage;
    public RectTransform _TotalScore;
    public RectTransform _TotalScoreNum;
    public RectTransform _TotalTime;
    public RectTransform _TotalTimeNum;
    public RectTransform _BackButtonRect;
    public GameObject _QuizResultsHolder;
    public QuizResultButton _QuizResultButton;
    public GameObject _ResultHolderParent;

    public RectTransform _ResultScoreIcon;
    public RectTransform _ResultScoreNum;
    public RectTransform _ResultScoreTitle;
    public RectTransform _ResultTimerIcon;
    public RectTransform _ResultTimerNum;
    public RectTransform _ResultTimerTitle;
    public RectTransform _ResultWrongIcon;
    public RectTransform _ResultWrongNum;
    public RectTransform _ResultWrongTitle;

    public Text _ResultWrongScore;
    public Text _ResultRightScore;
    public Text _Timer;

    #endregion


    /// <summary>
    /// Public list of result row objects; this class neither fills nor reads it.
    /// </summary>
    public List<GameObject> ResultsButtonsList = new();
    /// <summary>
    /// Colors the Image on this GameObject, so the panel must carry one. Only the template button
    /// is recolored, not rows already held in ResultsButtonsList.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _PanelHeader.color = theme._HeaderColor;
        _ResultScrollViewHandler.color = theme._SelectionColor;
        _ResultScrollViewSlidingArea.color = theme._PanelDefaultColor;
        this.GetComponent<Image>().color = theme._PanelDefaultColor;
        _ResultScrollView.color = theme._PanelDefaultColor;
        _QuizResultButton._ButtonImage.color = theme._PanelDefaultColor;
    }

    /// <summary>
    /// Theme changes go through the same path as initialization, so both set exactly the same
    /// colors.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
    }
}
/// <summary>
/// Reference holder for one result row: its number, circle, question text and clickable button
/// image.
/// </summary>
public class QuizResultButton : UIInfoBase
{
    public RectTransform _QuestionNumberRect;
    public RectTransform _QuizCircleRect;
    public RectTransform _QuestionTextRect;
    public Image _QuizCircle;
    public Text _QuizQuestionId;
    public Text QuizQuestionText;
    public Button _Button;
    public Image _ButtonImage;
}
