/*
 * Holds the quiz main panel's UI references, which are assigned from outside as public fields, and
 * colours the panel from a UITheme. The two theme methods apply the same colours, so both the
 * initial setup and later theme changes give the same result.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuizMainPanelReferencies : PanelBase
{
    public RectTransform TitleRect; //Transform of the quiz panel tile
    public RectTransform SystemTitleRect;//Transform of the system panel title
    public RectTransform _ExamQuestionsText;
    public RectTransform _ExamQuestionsNum;
    public RectTransform _TimerText;
    public RectTransform _TimerCalculator;
    public RectTransform _TimerMin;
    public RectTransform _SystemTitleText;
    public RectTransform _ShowOptionsTitleRect;
    public RectTransform _DropdownRect;
    public RectTransform _DropDownTitleRect;
    public RectTransform _ShowOptionsButtonRect;
    public RectTransform _StartQuizRect;
    public RectTransform _BackToLobby; //Transform of BackToLobby

    public RectTransform Menu;
    public RectTransform ExitRect; //Exit button Reference Transform
    public RectTransform _AnalyticsButtonRect;
    public RectTransform _SystemToggleRect;
    public GameObject _QuizSystemTogglesParent;
    public GameObject _StartQuiz;
    public GameObject ExitButton; //Exit button GameObject
    public GameObject _ShowOptions;
    public GameObject _ExamNumber;
    public GameObject _TimeNumber;
    public GameObject _QuizMainPanel;
    public GameObject _QuizPanelImage;
    public UnityEngine.UI.Slider _QuestionsSlider;
    public UnityEngine.UI.Slider _TimeSlider;
    public Text _TimerMinText;
    public Toggle _SettingsToggle;
    public RectTransform _quizTitle;
    public Image _quizmainpanelHeader;
    public Image _SliderFillExam;
    public Image _SliderFillTimer;

    /// <summary>
    /// Panel background takes the default panel colour, the header takes the header colour, and
    /// both slider fills take the selection colour. _QuizMainPanel must carry an Image component.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _QuizMainPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        _quizmainpanelHeader.color = theme._HeaderColor;
        _SliderFillExam.color = theme._SelectionColor;
        _SliderFillTimer.color = theme._SelectionColor;
    }
    /// <summary>
    /// Delegates to IntializeUITheme, so a theme change repaints exactly the same elements as the
    /// initial setup.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
    }
}
