/*
 * Holds the references of a quiz question screen: question, timer, counter and result text rects,
 * navigation button rects, and the selection and settings panels. It also applies theme colors to
 * its two main panel images. SetUiTheme additionally asks the quiz UI controller's colored
 * elements to recolor themselves.
 */
using LanteMex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestionReferencies : PanelBase
{
    public GameObject _QuestionMainPanel;
    public GameObject _QuestionsButtonsParent;
    public RectTransform _TimerTextRect;
    public RectTransform _QuestionsCounter;
    public RectTransform _QuestionTextNameRect;
    public RectTransform _TimerHolderRect;
    public RectTransform _QuestionsHolderRect;
    public RectTransform _ResultScoreTextRect;
    public RectTransform _CaseStudy;
    public RectTransform _AnswerIsAppliedRect;
    public RectTransform _Question;
    public RectTransform PossibleAnswerRect;
    /// <summary>
    /// The Text fields marked HideInInspector are not assigned in the inspector, and nothing in
    /// this class sets them.
    /// </summary>
    [HideInInspector]
    public Text _CaseStudyText;
    [HideInInspector]
    public Text _QuestionsText;
    [HideInInspector]
    public Text _QuestionsNumber;
    [HideInInspector]
    public Text _QuestionTextName;
    [HideInInspector]
    public Text _Timer;
    [HideInInspector]
    public Text _TimerHolder;
    [HideInInspector]
    public Text _ResultScoreText;
    [HideInInspector]
    public Text _QuestionsHolderText;
    [HideInInspector]
    public Text _ConfirmedMessage;
    public RectTransform _Back;
    public RectTransform _ApplyAnswer;
    public RectTransform _Submit;
    public RectTransform _Next;
    public GameObject _Case;
    public GameObject _QuestionButton;
    public GameObject Submit;
    public GameObject Apply;
    public RectTransform _ConfirmedMessageRect;

    public List<ItemButtonInfo> _QuestionsButtons = new List<ItemButtonInfo>();

    public GameObject _SelectionPanel;
    public GameObject _SettingsPanel;

    public RectTransform _HideRect;
    public MenuToggleInfo _Hide;

    public RectTransform BackButton;

    [Header("Quiz Result")]
    public RectTransform RationaleTextRect;

    [Header("Quiz Result")]
    public RectTransform _RationaleTitleRect;

    [Header("Quiz Result")]
    public RectTransform ResultTimeRect;

    [Header("Quiz Result")]
    public RectTransform ResultTimeMinRect;
    [HideInInspector]
    public Text _RationaleText;
    [HideInInspector]
    public Text FinishedInMinText;
    [HideInInspector]
    public Text MinText;

    [HideInInspector]
    public GameObject _RationaleParent;

    /// <summary>
    /// Only the settings panel and the main question panel backgrounds are colored here, both with
    /// the panel default color. Each of them needs an Image component.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _SettingsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        _QuestionMainPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        // The quiz UI's elements are recolored only while the quiz module manager exists. Null
        // entries in the list are skipped, and an element without a handler is left unchanged.
        if (QuizModuleManager.Instance != null)
            foreach (var item in QuizModuleManager.Instance._quizUIController._ColoredElements)
                if (item != null)
                    item._OnChangeTheme?.Invoke();
    }
}
