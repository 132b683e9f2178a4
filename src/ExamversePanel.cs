/*
 * Holds the references for a question view: body and header text, answer holders, stimulus image
 * and video, a web view and footer navigation. It recolors its layout background, divider and two
 * scrollbars from a UITheme. SetUiTheme only forwards to IntializeUITheme, so the answer toggle
 * and true/false lists are not rethemed here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using LanteMex;

public class ExamVersePanel : PanelBase
{
	/// <summary>
	/// Answer button lists; none of this class's own methods read or write them.
	/// </summary>
	public List<ItemToggleInfo> _MultiselectionButtons = new List<ItemToggleInfo>();
	public List<QuestionTrueFalseButton> _TrueFalseGameobjects = new List<QuestionTrueFalseButton>();

	#pragma warning disable 

	public ImageToolFullScreenPanel ImageToolFullScreenPanel = null;

	public QuestionReferencies _QuizReferenciesPanel = null;
	[Header("Panels")]
	public GameObject _PanelHolder = null;
	public GameObject _ScrollViewAnswers = null;
	public GameObject MultipleChoicePanel = null;
	public RectTransform _QuestionBodyRect = null;

	public RectTransform _WebViewRect = null;
	public RectTransform _TimerRect = null;
	public RectTransform _QuestionsRect = null;
	public RectTransform _NumberOfQuestionsRect = null;
	public RectTransform _RefreshVideoRect = null;
	public CanvasWebViewPrefab _WebViewPrefab = null;

	public GameObject _GeneralAnswersHolder = null;
	public GameObject _MultipleChoiceHolder = null;

	public GameObject _QuestionTrueFalse = null;
	public GameObject _QuestionMultipleChoice = null;

	public Image _ScrollViewBackground = null;
	public Image _MultipleChoiceBackground = null;
	public Image _ScrollBar = null;
	public Image _ScrollHandle = null;
	public Image _Divider = null;

	public Image _PanelLayoutBackground = null;

	public Image _Background = null;

	/// <summary>
	/// These three Text fields are hidden from the inspector, so they cannot be assigned there and
	/// must be set from code.
	/// </summary>
	[HideInInspector]
	public Text _QuestionBody;

	[HideInInspector]
	public Text _QuestionHeader;

	[HideInInspector]
	public Text _NumberOfQuestions;

	public GameObject _StimulusHolder = null;

	public Image _StimulusImage;

	public RawImage _StimulusVideo;

	[Header("Footer")]
	public RectTransform _NextQuestionRect = null;

	public RectTransform _PreviousQuestionRect = null;

	public RectTransform _SubmitRect = null;
	
    public Image _QuestionScrollBar = null;
    
    public Image _QuestionScrollHandle = null;

	public RectTransform _QuestionBodyScrollViewContent = null;
	#pragma warning restore CS0108 

	public override void IntializeUITheme(UITheme theme)
    {
		// The layout background and scrollbar tracks take the panel default color, while the
		// divider and handles take the selection color. _ScrollViewBackground,
		// _MultipleChoiceBackground and _Background are left unchanged.
		_PanelLayoutBackground.color = theme._PanelDefaultColor;
		_Divider.color = theme._SelectionColor;
		_ScrollHandle.color =  theme._SelectionColor;
		_ScrollBar.color =  theme._PanelDefaultColor;

		_QuestionScrollBar.color = theme._PanelDefaultColor;
		_QuestionScrollHandle.color =  theme._SelectionColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
		IntializeUITheme(theme);
    }
}
