/*
 * Builds the quiz analytics panel: a score area with a title and one image per anatomy system, and
 * a past-quizzes list with column titles, an exit button and a new-quiz button. The controller is
 * a lazily created plain C# singleton. InitializeFeature picks the quiz canvas for the running
 * platform, takes its analytics panel from the canvas's QuizReferencies, and fills the two areas
 * in order. Each created element whose callback fires is collected in _ColoredElements for later
 * recoloring. DestroyFeature only releases the singleton.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuizAnalyticsUIController : IFeature<QuizAnalyticsUIController>
{
    /// <summary>
    /// Backing field for Instance; DestroyFeature sets it back to null.
    /// </summary>
    private static QuizAnalyticsUIController _instance;

    private GameObject _quizcanvas;
    private QuizReferencies _quizreferencies;
    private QuizAnalyticsPanel quizAnalyticsPanel;

    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

    /// <summary>
    /// Created on first access; the private constructor leaves this property as the only way to
    /// obtain an instance.
    /// </summary>
    public static QuizAnalyticsUIController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new QuizAnalyticsUIController();
            }
            return _instance;
        }
    }

    private QuizAnalyticsUIController() { }

    public IEnumerator InitializeFeature(System.Action<QuizAnalyticsUIController> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null, object[] parameters = null)
    {
        // The canvas is chosen by platform flag, with VR checked first. If no flag is set,
        // _quizcanvas keeps its earlier value, which is null on a first run, and the lookup below
        // needs a canvas.
        if (AppManager.Instance._IsVR)
        {
            _quizcanvas = QuizModuleManager.Instance._QuizCanvasVR;
        }
        else if (AppManager.Instance._IsTablet || AppManager.Instance._IsDesktop)
        {
            _quizcanvas = QuizModuleManager.Instance._QuizCanvas;
        }
        else if (AppManager.Instance._IsPhone)
        {
            _quizcanvas = QuizModuleManager.Instance._QuizCanvasPhone;
        }

        // The analytics panel comes from the canvas's QuizReferencies, so that component must be
        // on the chosen canvas.
        _quizreferencies = _quizcanvas.GetComponent<QuizReferencies>();
        quizAnalyticsPanel = _quizreferencies._QuizAnalyticsPanel;

        // The score area is built before the past-quiz list.
        yield return InitializeQuizScoreHolder();
        yield return InitializeQuizScrollViewHolder();

        yield return null;
    }

    IEnumerator InitializeQuizScoreHolder()
    {
        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel.PanelTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,
            quizAnalyticsPanel.PanelTitleRect,
            "MM0140",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        // The system title and analytics labels go onto the template system button before any copy
        // of it is made.
        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel._QuizAnalyticsSystemButton._SystemTitleRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            quizAnalyticsPanel._QuizAnalyticsSystemButton._SystemTitleRect,
            "SystemTItle",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel._QuizAnalyticsSystemButton._AnalyticsTextRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            quizAnalyticsPanel._QuizAnalyticsSystemButton._AnalyticsTextRect,
            "Analytics",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        // Makes one copy of the template button per key of _SystemInfos, in key order. With keys A
        // and B there are two copies, whose image items get the ids IA and IB.
        foreach (string id in QuizModuleManager.Instance._AnatomyDataManager._SystemInfos.Keys)
        {
            GameObject toggleGO = Object.Instantiate(quizAnalyticsPanel._QuizAnalyticsSystemButton.gameObject);
            // worldPositionStays false keeps the copy's local position, rotation and scale when it
            // moves under the slider holder.
            toggleGO.transform.SetParent(quizAnalyticsPanel._SystemSliderHolder.transform, false);

            AppUIManager.Instance.CreateImageItem(
                AppManager.Instance._UIData._ItemImagePrefab,
                toggleGO.GetComponent<QuizAnalyticsSystemButton>()._SystemImageRect.parent,
                "I" + id,
                toggleGO.GetComponent<QuizAnalyticsSystemButton>()._SystemImageRect,
                (descriptiontextinfo) =>
                {
                    _ColoredElements.Add(descriptiontextinfo);
                }
                );

            // Each copy is activated only after its image item has been added.
            toggleGO.SetActive(true);
        }

        yield return null;
    }

    IEnumerator InitializeQuizScrollViewHolder()
    {
        // Column titles for the past-quizzes list: a header-styled list title, then body-styled
        // score, date and score labels.
        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel.PastQuizTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,
            quizAnalyticsPanel.PastQuizTitleRect,
            "MM0139",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel.ScoreTitleRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            quizAnalyticsPanel.ScoreTitleRect,
            "MM0141",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel._ExamDateRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            quizAnalyticsPanel._ExamDateRect,
            "Date",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        AppUIManager.Instance.CreateDescriptionText(
            AppManager.Instance._UIData._DescriptionPrefab,
            quizAnalyticsPanel.ExamScoreRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            quizAnalyticsPanel.ExamScoreRect,
            "Score",
            (descriptiontextinfo) =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            },
            false
            );

        // Exit swaps panels: it hides analytics and shows the main quiz panel again.
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            quizAnalyticsPanel._ExitRect.parent,
            "I0120",
            "",
            ItemStatus.Active,
            () =>
            {
                quizAnalyticsPanel.SetPanelActive(false);
                _quizreferencies._MainQuizPanel.SetPanelActive(true);
            },
            quizAnalyticsPanel._ExitRect,
            (menubuttoninfo) =>
            {
                _ColoredElements.Add(menubuttoninfo);
            });

        AppUIManager.Instance.CreateLabelButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            quizAnalyticsPanel.NewQuizButtonRect.parent,
            "MM0138",
            () =>
            {
            },
            20f,
            quizAnalyticsPanel.NewQuizButtonRect,
            (labelbuttoninfo) =>
            {
                _ColoredElements.Add(labelbuttoninfo);
                // This assignment replaces any recolor handler the button came with. On a theme
                // change the button takes the current theme's label button colors, and its
                // background gets the selection color.
                labelbuttoninfo._OnChangeTheme = () =>
                {
                    labelbuttoninfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
                    labelbuttoninfo._Background.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                };
            }
            );

        yield return null;
    }

    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        // Only the static reference is cleared. The next access to Instance builds a new
        // controller whose _ColoredElements list starts empty.
        _instance = null;

        yield return null;
    }
}
