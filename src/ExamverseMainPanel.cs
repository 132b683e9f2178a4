/*
 * Applies a UITheme to a panel with two scrolling lists and a set of themed child elements.
 * SetUiTheme first recolors the panel's own background and both scroll views through
 * IntializeUITheme. It then fires each registered element's change callback and calls SetTheme on
 * each list item, removing destroyed entries, which compare equal to null, as it goes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExamVerseMainPanel : PanelBase
{
    /// <summary>
    /// Elements whose _OnChangeTheme callback fires on each theme change; null entries are removed
    /// during SetUiTheme.
    /// </summary>
    [HideInInspector]
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    [HideInInspector]
    public List<ExamverseItem> _ExamVerseItemList = new List<ExamverseItem>();

    #pragma warning disable 
    public Image _ExamVerseBackground = null;
    public Image _Background = null;
    public GameObject _ExamVerseItem = null;
    public GameObject _QuizItemScrollViewPractice = null;
    public GameObject _QuizItemScrollViewAssessment = null;
    public Transform _QuizItemHolderPractice = null;
    public Transform _QuizItemHolderAssessment = null;
    public Transform _Categories = null;
    public RectTransform _NoInternetTextRect = null;

    public Image _ScrollViewBackgroundP = null;
    public Image _ScrollbarP = null;
    public Image _ScrollHandleP = null;

    public Image _ScrollViewBackgroundA = null;
    public Image _ScrollbarA = null;
    public Image _ScrollHandleA = null;

  
   public RectTransform _ExitToLobbyRect = null;
   public RectTransform _PracticeRect = null;
   public RectTransform _AssessmentRect = null;
   public RectTransform _RefreshRect = null;
   public Image _ExamverseLogo;
    #pragma warning restore CS0108 

 public override void IntializeUITheme(UITheme theme)
    {
        // For both the A and P views, tracks and backgrounds take the panel default color and
        // handles take the selection color.
        _ScrollbarA.color = theme._PanelDefaultColor;
        _ScrollHandleA.color = theme._SelectionColor;
        _ScrollViewBackgroundA.color = theme._PanelDefaultColor;
        _ScrollbarP.color = theme._PanelDefaultColor;
        _ScrollHandleP.color = theme._SelectionColor;
        _ScrollViewBackgroundP.color = theme._PanelDefaultColor;
        _Background.color = theme._PanelDefaultColor;
    }

     public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        // Walking backwards keeps indices valid after RemoveAt. For example, with three entries
        // where index 1 was destroyed: index 2 is themed, index 1 is removed, then index 0 is
        // themed.
        for (int i = _ColoredElements.Count - 1; i >= 0; i--)
        {
            if(_ColoredElements[i] != null)
            {
                _ColoredElements[i]._OnChangeTheme?.Invoke();
            }
            else
            {
                _ColoredElements.RemoveAt(i);
            }
        }

        for(int i = _ExamVerseItemList.Count -1; i >= 0; i--)
        {
            if(_ExamVerseItemList[i] != null)
            {
                _ExamVerseItemList[i].SetTheme(theme);
            }
            else
            {
                _ExamVerseItemList.RemoveAt(i);
            }
        }
    }   
}
