/*
 * Builds and runs the exam UI: a main list of assessment and practice quiz items, and a question
 * panel that draws multiple-choice, true/false or 3D-part questions with an optional image or
 * video stimulus. InitializeFeature loads the shared background sprite, registers the panels with
 * the theme manager, and builds the main panel and then the question panel and its sub-panels in a
 * fixed order. It then publishes public delegates that other code can call to add items, sort
 * them, draw a question or show the offline text. Start, next, previous, apply and submit actions
 * go through the module manager, and FinishListener returns the UI to the main list.
 * DestroyFeature removes the subscriptions, releases the sprite and clears the shared lists.
 */
using Languages;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// Implements IFeature, so its lifecycle is InitializeFeature followed later by DestroyFeature.
/// Every control is created at runtime through AppUIManager, and the creation callbacks fill the
/// panel fields that later methods read. A method that reads such a field before its creation
/// callback has run finds it unset.
/// </summary>
public class ExamVerseUIController : PanelBase, IFeature<ExamVerseUIController>
{
    /// <summary>
    /// Fetched from AppManager in InitializeFeature and set to null in DestroyFeature. Almost every
    /// button handler goes through it, so the controls only work between those two calls.
    /// </summary>
    private ExamverseModuleManager _examModuleManager;

    #region Exam Verse Main Panel

    [Header("ExamVerseMainPanel")]
    [SerializeField]
    private ExamVerseMainPanel _ExamVerseMainPanel;

    /// <summary>
    /// Bound to CreateExamVerseItem at the end of InitializeExamVerseMainPanel and reset to null in
    /// DestroyFeature. The arguments are the item id, a practice flag of 0 or 1, and the quiz data.
    /// </summary>
    public Action<int, int, QuizData> _CreateExamVerseItem;
    /// <summary>
    /// Holds only assessment items, so that SortAssessmentItems can reorder them by date. Practice
    /// items are tracked only in the main panel's item list.
    /// </summary>
    List<ExamverseItem> _assessmentList = new List<ExamverseItem>();

    #endregion Exam Verse Main Panel

    #region Exam Verse Panel

    [Header("ExamVerseQuestionPanel")]
    [SerializeField]
    private ExamVersePanel _ExamversePanel;

    /// <summary>
    /// Bound to CreateOptionItem only after the question panel and the video player have been
    /// initialized, so it is null until then and again after DestroyFeature.
    /// </summary>
    public Action<QuestionElement<QuestionData>> _CreateOptionItem;

    /// <summary>
    /// Assigned near the end of InitializeFeature, after both panels exist.
    /// </summary>
    public Action _SortAssessmentItems;
    /// <summary>
    /// Prefixes for multiple-choice options, indexed by option position: index 0 gives "A." and
    /// index 5 gives "F.". The six entries bound how many options can be prefixed.
    /// </summary>
    string[] _incrementArray = new string[] { "A.", "B.", "C.", "D.", "E.", "F." };
    /// <summary>
    /// Bound to EnableNoInternetText only after the offline text has been created, so the text
    /// exists whenever this delegate is set.
    /// </summary>
    public Action<bool> _EnableNoInternetText;
    private ExamVerseTimeController _examVerseTimeController;
    /// <summary>
    /// True while an assessment is running and false for practice. SetAppQuestion reads it to show
    /// or hide the timer in the 3D question panel.
    /// </summary>
    bool _isCurrentQuizAssessment = false;
    private ExamVerseVideoPlayer _examverseVideoPlayer;

    /// <summary>
    /// Settings toggle on the main panel. It is kept so that the menu's close button and the quiz
    /// start can turn it off without firing its handler.
    /// </summary>
    private MenuToggleInfo _settingToggleInfo;
    /// <summary>
    /// A display-only toggle, made non-interactable when created, that shows whether the current 3D
    /// question has an applied answer.
    /// </summary>
    private ItemToggleInfo _answerIsAppliedToggleInfo;
    /// <summary>
    /// Addressables handle for the background sprite. Both panel initializers read its Result, and
    /// DestroyFeature releases it.
    /// </summary>
    private AsyncOperationHandle<Sprite> _backgroundSprite;
    /// <summary>
    /// Translation entries for the labels on instantiated quiz items. ChangePrimaryLanguage
    /// rewrites their text, and ClearTranslatedTexts destroys them.
    /// </summary>
    List<TranslatedText> _examverseMainPanelTranslatedTexts = new List<TranslatedText>();
    private Text _noIntenetText;
    /// <summary>
    /// Read from the UI data in InitializeFeature. Question bodies use one point more, so a size of
    /// 20 gives 21.
    /// </summary>
    private int _examverseFontSize;
    private int _questionBodyFontSize;
    /// <summary>
    /// A copy of the theme's highlighted ColorBlock, taken once during initialization. ColorBlock
    /// is a struct, so later theme changes do not reach it.
    /// </summary>
    private ColorBlock _customColorBlock;
    [SerializeField]
    private RenderTexture _videoRenderTexture;

    /// <summary>
    /// Taken from parameters[0] in InitializeFeature. When true, an assessment times itself from
    /// the quiz's running_time_seconds, and submitting finishes locally without calling SubmitQuiz.
    /// </summary>
    bool _examVerseCanCreateQuestion = false;
    /// <summary>
    /// Width shared by the multiple-choice holder and the answer scroll view: the panel holder
    /// width minus 60, so a width of 1000 gives 940. Option labels wider than this are given
    /// scrolling text.
    /// </summary>
    private float _multiselectionScaleWidth;

    #endregion Exam Verse Panel

    //-------------------------------------------------------------------------------------
    // General
    //-------------------------------------------------------------------------------------

    #region General

    public IEnumerator InitializeFeature(Action<ExamVerseUIController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // parameters must be non-null and hold a bool at index 0; any other value throws before
        // any UI is built.
        _examVerseCanCreateQuestion = (bool)parameters[0];
        // These widths are set before IntializeTrueFalseItem runs, because that method reads the
        // answer scroll view's width to size the true/false body text.
        _multiselectionScaleWidth = _ExamversePanel._PanelHolder.GetComponent<RectTransform>().sizeDelta.x - 60;
        _ExamversePanel._MultipleChoiceHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(_multiselectionScaleWidth, _ExamversePanel._MultipleChoiceHolder.GetComponent<RectTransform>().sizeDelta.y);
        _ExamversePanel._ScrollViewAnswers.GetComponent<RectTransform>().sizeDelta = new Vector2(_multiselectionScaleWidth, _ExamversePanel._ScrollViewAnswers.GetComponent<RectTransform>().sizeDelta.y);
        _ExamversePanel._ScrollViewAnswers.GetComponent<RectTransform>().sizeDelta = new Vector2(_multiselectionScaleWidth, _ExamversePanel._ScrollViewAnswers.GetComponent<RectTransform>().sizeDelta.y);
        // The video player must exist before InitializeExamVersePanel hands it the panel, the
        // refresh button and the render texture.
        _examverseVideoPlayer = new ExamVerseVideoPlayer();
        // While the loading screen is up, the CanvasGroup blocks input on this panel. The handlers
        // need a CanvasGroup on this GameObject, and DestroyFeature unsubscribes them.
        LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
        LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
        _examModuleManager = AppManager.Instance._ExamverseModuleManager;
        // The time controller sits on the question panel's object. It is fetched before
        // InitializeAppQuestionUI assigns its submit callback and timer texts.
        _examVerseTimeController = _ExamversePanel.GetComponent<ExamVerseTimeController>();
        // The colour block has to be ready before the start button template and the answer-applied
        // toggle are created.
        _customColorBlock = GetSpecificColorblock();


        // The sprite must finish loading before the panel initializers below read
        // _backgroundSprite.Result; the callback only stores the handle.
        yield return LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/ExamVerseBackground.jpg",
            handle =>
            {
                _backgroundSprite = handle;
            });

        _examverseFontSize = AppManager.Instance._UIData._ExamverseFontSize;
        // For example, a configured size of 18 gives question bodies a size of 19.
        _questionBodyFontSize = _examverseFontSize + 1;
        _examVerseTimeController.InitializeTime();
        // Panels are registered with the theme first. InitializeExamVersePanel then relies on the
        // font sizes, time controller, colour block and video player set above.
        yield return AddToThemeManager();
        yield return InitializeExamVerseMainPanel();
        yield return InitializeExamVersePanel();
        // Close button in the module's menu. It closes the menu and turns the settings toggle off
        // without notify, so the toggle's own handler is not run a second time. It relies on
        // _settingToggleInfo, which is assigned while the main panel is built.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _examModuleManager._MenuUIController._CloseButtonPosition.parent, "I0120", "", ItemStatus.Active,
            delegate
            {
                _settingToggleInfo.SetIsOnWithoutNotify(false);
                _examModuleManager._MenuUIController.SetPanelActive(false);
            },
            _examModuleManager._MenuUIController._CloseButtonPosition,
            delegate (MenuButtonInfo menubuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
            });

        // The feature panel and the main list are shown only once everything above has been built.
        SetPanelActive(true);
        _ExamVerseMainPanel.SetPanelActive(true);
        _SortAssessmentItems = SortAssessmentItems;
        // Language changes rewrite the registered item labels. DestroyFeature removes this
        // handler.
        LanguagesController.Instance._SetPrimaryLanguage += ChangePrimaryLanguage;
        yield return null;
    }
    IEnumerator AddToThemeManager()
    {
        // All five panels are added under the "ExamVerse" key before InitializeTheme applies the
        // current theme. DestroyFeature clears this same list.
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Add(_ExamVerseMainPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Add(_ExamversePanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Add(_ExamversePanel.ImageToolFullScreenPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Add(_ExamversePanel._QuizReferenciesPanel);
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Add(_examModuleManager._MenuUIController);
        AppManager.Instance._ThemeManager.InitializeTheme();
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Teardown follows InitializeFeature: the theme list is cleared, the sprite handle is
        // released, the items and their translation entries are removed, and the public delegates
        // and the time controller's submit callback are cleared.
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["ExamVerse"].Clear();
        Addressables.Release(_backgroundSprite);
        DeleteExamVerseItems();
        ClearTranslatedTexts();
        _CreateExamVerseItem = null;
        _SortAssessmentItems = null;
        _CreateOptionItem = null;
        _EnableNoInternetText = null;
        _examVerseTimeController._SubmitQuizUpdate = null;
        _examVerseTimeController.Destroy();
        _examVerseTimeController = null;
        // The video player's teardown is awaited before its reference is dropped.
        yield return _examverseVideoPlayer.DestoryFeature();
        _examverseVideoPlayer = null;
        // Unsubscribes the same handlers that InitializeFeature added, so a later loading screen
        // or language change does not reach this instance.
        LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
        LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
        LanguagesController.Instance._SetPrimaryLanguage -= ChangePrimaryLanguage;
        // Empties the lists that the creation callbacks filled with references into this panel's
        // hierarchy.
        _ExamVerseMainPanel._ColoredElements.Clear();
        _ExamversePanel._QuizReferenciesPanel._QuestionsButtons.Clear();
        _ExamversePanel._MultiselectionButtons.Clear();
        _ExamversePanel._TrueFalseGameobjects.Clear();
        _examModuleManager = null;
        yield return null;
    }

    #endregion General

    //-------------------------------------------------------------------------------------
    // Main Panel
    //-------------------------------------------------------------------------------------

    #region Exam Verse Main Panel

    IEnumerator InitializeExamVerseMainPanel()
    {
        // Uses the sprite loaded in InitializeFeature. The logo sprite is loaded only on desktop
        // and tablet.
        _ExamVerseMainPanel._ExamVerseBackground.sprite = _backgroundSprite.Result;

        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _ExamVerseMainPanel._ExamverseLogo.sprite = Resources.Load<Sprite>("examverselogo");
        }

        // The practice and assessment toggles share the ToggleGroup on _Categories, so turning one
        // on turns the other off. Each handler acts only when its status is true, so the toggle
        // being turned on does the switch.
        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _ExamVerseMainPanel._PracticeRect.parent, "MM0517",
            delegate (bool status)
            {
                if (status)
                {
                    _ExamVerseMainPanel._QuizItemScrollViewAssessment.SetActive(!status);
                    _ExamVerseMainPanel._QuizItemScrollViewPractice.SetActive(status);
                }
            },
            20, _ExamVerseMainPanel._PracticeRect,
            delegate (ItemToggleInfo labeltoggleinfo)
            {
                labeltoggleinfo._Toggle.group = _ExamVerseMainPanel._Categories.GetComponent<ToggleGroup>();
                // Practice is the category that starts selected.
                labeltoggleinfo._Toggle.isOn = true;
                _ExamVerseMainPanel._ColoredElements.Add(labeltoggleinfo);
            });

        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _ExamVerseMainPanel._AssessmentRect.parent, "MM0399",
            delegate (bool status)
            {
                if (status)
                {
                    _ExamVerseMainPanel._QuizItemScrollViewAssessment.SetActive(status);
                    _ExamVerseMainPanel._QuizItemScrollViewPractice.SetActive(!status);
                }
            },
            20, _ExamVerseMainPanel._AssessmentRect,
            delegate (ItemToggleInfo labeltoggleinfo)
            {
                labeltoggleinfo._Toggle.group = _ExamVerseMainPanel._Categories.GetComponent<ToggleGroup>();

                _ExamVerseMainPanel._ColoredElements.Add(labeltoggleinfo);
            });

        // The offline text starts hidden. EnableNoInternetText or a failed submit shows it.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamVerseMainPanel._NoInternetTextRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings, _ExamVerseMainPanel._NoInternetTextRect, "MM0526",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
                _noIntenetText = descriptiontextinfo._LabelText;
                _noIntenetText.gameObject.SetActive(false);
            });

        // Exit button that asks AppManager to close the feature.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ExamVerseMainPanel._ExitToLobbyRect.parent, "I0015", "MM0272", ItemStatus.Active,
            delegate

            {
                AppManager.Instance.CloseExamVerse();
            },
        _ExamVerseMainPanel._ExitToLobbyRect,
            delegate (MenuButtonInfo menubuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
            });

        // The settings toggle opens and closes the shared menu panel. SetUIOnStartQuiz and the
        // menu's close button reset it without notify.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _ExamVerseMainPanel._ExitToLobbyRect.parent, "I0065", "MM0116", ItemStatus.Active,
            delegate (bool status)
            {
                MenuUIController.Instance.SetPanelActive(status);
            },
        _ExamVerseMainPanel._ExitToLobbyRect,
            delegate (MenuToggleInfo menutoggleinfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(menutoggleinfo);
                _settingToggleInfo = menutoggleinfo;
            });

        // The loading screen stays up until RefreshQuizzes calls back. The old items and their
        // translation entries are removed first, so the entries list holds only labels from items
        // built afterwards.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ExamVerseMainPanel._RefreshRect.parent, "I0056", "MM0525", ItemStatus.Active,
            delegate

            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                ClearTranslatedTexts();
                DeleteExamVerseItems();
                _examModuleManager.RefreshQuizzes(delegate
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                });
                Tester.PrintString("Refresh quizzes");
            },
        _ExamVerseMainPanel._RefreshRect,
            delegate (MenuButtonInfo menubuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
            }
);

        // The next four controls are built inside the hidden item template. Instantiate in
        // CreateAssessmenItem and CreatePracticeItem copies them, and Unity remaps the template's
        // _NameText, _TimeText, _StartButton and _DownloadButton references to the copy's own
        // children.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._NameRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._NameRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._NameText = descriptiontextinfo;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._TimeRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._TimeRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._TimeText = descriptiontextinfo;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        // The template buttons have empty click handlers. Each instance adds its own listeners,
        // with its item id captured.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._StartButtonRect.parent, "MM0151",
            delegate
            {
            },
            20,
            _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._StartButtonRect,
            delegate (ItemButtonInfo labelbuttoninfo)
            {
                _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._StartButton = labelbuttoninfo;
                // The start button uses the fixed highlighted colour block instead of the theme
                // colouring.
                labelbuttoninfo._Button.colors = _customColorBlock;
            });

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._DownLoadRect.parent, "MM0496",
            delegate
            {
            },
            20,
            _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._DownLoadRect,
            delegate (ItemButtonInfo labelbuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(labelbuttoninfo);
                _ExamVerseMainPanel._ExamVerseItem.GetComponent<ExamverseItem>()._DownloadButton = labelbuttoninfo;
            });

        // The delegates are published last, so other code cannot create items before the template
        // is complete.
        _EnableNoInternetText = EnableNoInternetText;
        _CreateExamVerseItem = CreateExamVerseItem;
        yield return null;
    }

    /// <summary>
    /// Sends assessments (flag 0) and practice quizzes (flag 1) to their builders. Any other flag,
    /// or null quiz data, creates nothing.
    /// </summary>
    private void CreateExamVerseItem(int itemAssessmentId, int isPractice, QuizData quizData)
    {
        if (isPractice == 0)
        {
            if (quizData != null)
            {
                CreateAssessmenItem(itemAssessmentId, quizData);
            }
        }
        else if (isPractice == 1)
        {
            if (quizData != null)
            {
                CreatePracticeItem(itemAssessmentId, quizData);
            }
        }
    }

    /// <summary>
    /// Builds an assessment item by copying the template into the assessment scroll view.
    /// </summary>
    void CreateAssessmenItem(int itemAssessmentId, QuizData quizData)
    {
        GameObject examVerseItemInstance = Instantiate(_ExamVerseMainPanel._ExamVerseItem, _ExamVerseMainPanel._QuizItemHolderAssessment);
        ExamverseItem examVerseItem = examVerseItemInstance.GetComponent<ExamverseItem>();
        // The button labels are registered so that a language change rewrites them.
        SetTextForTranslation("MM0151", examVerseItem._StartButton._LabelText);
        SetTextForTranslation("MM0496", examVerseItem._DownloadButton._LabelText);
        examVerseItemInstance.SetActive(true);
        examVerseItem._NameText._LabelText.text = quizData.title;
        // The time text comes from the time controller, unlike practice items, which use
        // local_time_formatted and hide it.
        examVerseItem._TimeText._LabelText.text = _examVerseTimeController.ConvertToLocalTime(quizData);

        // An empty title hides the download button. Otherwise a click opens the loading screen and
        // asks the manager to download this id. The first callback disables the button, the second
        // closes the loading screen, and the third shows the error in an OK dialogue.
        if (quizData.title != "")
        {
            examVerseItem._DownloadButton._Button.onClick.AddListener(() =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examModuleManager.DownloadListener(itemAssessmentId,
                      delegate
                      {
                          examVerseItem._DownloadButton._Button.interactable = false;
                      },
                      delegate
                      {
                          LoadingUIManager.Instance.CloseLoadingScreen();
                      },
                      delegate (string error)
                    {
                        DialogueUIManager.Instance.OpenOkDialogue(error);
                    });
            });
        }
        else
        {
            examVerseItem._DownloadButton.gameObject.SetActive(false);
        }

        // A quiz that is already downloaded starts with its download button disabled.
        if (_examModuleManager.IsQuizDownloaded(itemAssessmentId))
        {
            examVerseItem._DownloadButton._Button.interactable = false;
        }

        examVerseItem._StartButton._Button.onClick.RemoveAllListeners();

        // On success the quiz UI replaces the main panel and the timer is set. When question
        // creation is on, the quiz's full running_time_seconds is used instead of the remaining
        // time passed back.
        examVerseItem._StartButton._Button.onClick.AddListener(() =>
        {
            LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0340"));

            _examModuleManager.StartQuizListener(itemAssessmentId,
                  delegate (string remainingtime)
                  {
                      SetUIOnStartQuiz();
                      _isCurrentQuizAssessment = true;
                      if (_examVerseCanCreateQuestion)
                      {
                          _examVerseTimeController.SetSelectedTime(quizData.running_time_seconds);
                      }
                      else
                      {
                          _examVerseTimeController.SetSelectedTime(remainingtime);
                      }
                  },
                  delegate (string error)
                  {
                      DialogueUIManager.Instance.OpenOkDialogue(error);
                  }
                  ,
                  delegate
                  {
                      LoadingUIManager.Instance.CloseLoadingScreen();
                  });
        });

        // Assessment items go into both lists: _assessmentList for date sorting and the panel's
        // list for deletion.
        _assessmentList.Add(examVerseItem);

        _ExamVerseMainPanel._ExamVerseItemList.Add(examVerseItem);
    }

    /// <summary>
    /// Reorders only the assessment items inside their holder. Children not in _assessmentList end
    /// up below them.
    /// </summary>
    void SortAssessmentItems()
    {
        // OrderBy sorts by ascending _dateTime and Reverse visits the newest first. Each item
        // moved to first sibling lands above the one before, so the oldest ends on top. For
        // example, dates 1, 2 and 3 are visited as 3, 2, 1 and end up as 1, 2, 3 from the top.
        var sortedList = _assessmentList.OrderBy(d => d._dateTime).Reverse();

        foreach (var item in sortedList)
        {
            // Unity's null check also skips items that have been destroyed but are still in the
            // list.
            if (item != null)
            {
                item.transform.SetAsFirstSibling();
            }
        }
    }

    /// <summary>
    /// Builds a practice item in the practice scroll view. It has no timer, and its start can be
    /// blocked by status.
    /// </summary>
    void CreatePracticeItem(int itemAssessmentId, QuizData quizData)
    {
        GameObject examVerseItemInstance = Instantiate(_ExamVerseMainPanel._ExamVerseItem, _ExamVerseMainPanel._QuizItemHolderPractice);
        ExamverseItem examVerseItem = examVerseItemInstance.GetComponent<ExamverseItem>();
        SetTextForTranslation("MM0151", examVerseItem._StartButton._LabelText);
        SetTextForTranslation("MM0496", examVerseItem._DownloadButton._LabelText);
        examVerseItemInstance.SetActive(true);
        examVerseItem._NameText._LabelText.text = quizData.title;
        examVerseItem._TimeText._LabelText.text = quizData.local_time_formatted;
        // Practice items hide their time text, although it is still filled in.
        examVerseItem._TimeText.gameObject.SetActive(false);
        examVerseItem._StartButton._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0151");


        // The download button works the same way as for assessments, but this loading screen also
        // shows a translated message.
        if (quizData.title != "")
        {
            examVerseItem._DownloadButton._Button.onClick.AddListener(() =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                _examModuleManager.DownloadListener(itemAssessmentId,
                      delegate
                      {
                          examVerseItem._DownloadButton._Button.interactable = false;
                      },
                      delegate
                      {
                          LoadingUIManager.Instance.CloseLoadingScreen();
                      },
                      delegate (String error)
                    {
                        DialogueUIManager.Instance.OpenOkDialogue(error);
                    });
            });
        }
        else
        {
            examVerseItem._DownloadButton.gameObject.SetActive(false);
        }

        if (_examModuleManager.IsQuizDownloaded(itemAssessmentId))
        {
            examVerseItem._DownloadButton._Button.interactable = false;
        }

        // A quiz with status 4 gets no start listener, and its start button is not interactable.
        if (quizData.status != 4)
        {
            examVerseItem._StartButton._Button.onClick.AddListener(() =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                _examModuleManager.StartQuizListener(itemAssessmentId,
                      delegate (string remainingtime)
                      {
                          SetUIOnStartQuiz();
                          // Practice runs without a timer. Clearing the assessment flag hides the
                          // timer in the 3D panel, and the time controller's _StartExam is set to
                          // false.
                          _isCurrentQuizAssessment = false;
                          _examVerseTimeController._StartExam = false;
                      },
                      delegate (string error)
                      {
                          DialogueUIManager.Instance.OpenOkDialogue(error);
                      },
                      delegate
                      {
                          LoadingUIManager.Instance.CloseLoadingScreen();
                      });
            });
        }
        else
        {
            examVerseItem._StartButton._Button.interactable = false;
        }

        // Practice items are tracked only here, so DeleteExamVerseItems removes them through this
        // list.
        _ExamVerseMainPanel._ExamVerseItemList.Add(examVerseItem);
    }

    /// <summary>
    /// Both lists are walked from the end and then cleared. Practice items appear only in the
    /// second list.
    /// </summary>
    public void DeleteExamVerseItems()
    {
        for (int i = _assessmentList.Count - 1; i >= 0; i--)
        {
            Destroy(_assessmentList[i].gameObject);
        }
        _assessmentList.Clear();

        for (int i = _ExamVerseMainPanel._ExamVerseItemList.Count - 1; i >= 0; i--)
        {
            Destroy(_ExamVerseMainPanel._ExamVerseItemList[i].gameObject);
        }
        _ExamVerseMainPanel._ExamVerseItemList.Clear();
    }

    #endregion Exam Verse Main Panel

    //-------------------------------------------------------------------------------------
    // Panel
    //-------------------------------------------------------------------------------------

    #region Exam Verse Panel

    IEnumerator InitializeExamVersePanel()
    {
        // The full-screen viewer and the 3D question panel are built before the main question
        // widgets.
        _ExamversePanel._Background.sprite = _backgroundSprite.Result;
        yield return InitializeImageFullScreen();

        yield return InitializeAppQuestionUI();
        yield return IntializeTrueFalseItem();
        // Header label above the question counter; it is not stored for later use.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionsRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionsRect, "MM0500",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._NumberOfQuestionsRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._NumberOfQuestionsRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                // SetUpQuestionPanel writes the "index/count" text into this label.
                _ExamversePanel._NumberOfQuestions = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._TimerRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._TimerRect, "00:00",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                // The time controller writes the countdown into this label.
                _examVerseTimeController._TimeHolderExamVersePanel = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionBodyRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionBodyRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                // Question bodies use the larger font size computed in InitializeFeature.
                descriptiontextinfo._LabelText.fontSize = _questionBodyFontSize;
                _ExamversePanel._QuestionBody = descriptiontextinfo._LabelText;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        // Opens the loading screen and asks for the previous question; CreateOptionItem closes it
        // after drawing a question. The icon is mirrored on x about its centre, so it points the
        // opposite way from the next button, which uses the same icon.
        AppUIManager.Instance.CreatePartToolButton(_ExamversePanel._PreviousQuestionRect.parent,
            delegate
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examModuleManager.PreviousQuestion();
            },
            "I0004", "MM0497", _ExamversePanel._PreviousQuestionRect, "", null, false,
            delegate (PartButtonInfo parttoolinfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(parttoolinfo);

                if (AppManager.Instance._IsVR)
                {
                    parttoolinfo._ImagePositionRect.localScale = new Vector3(-1f, 1f, 1f);
                    parttoolinfo._ImagePositionRect.SetPivot(new Vector2(0.5f, 0.5f));
                }
                else
                {
                    parttoolinfo._ImagePositionRect.SetPivot(new Vector2(0.5f, 0.5f));
                    parttoolinfo._ImagePositionRect.localScale = new Vector3(-1f, 1f, 1f);
                }
            });

        AppUIManager.Instance.CreateExamVerseButton(_ExamversePanel._NextQuestionRect.parent,
            delegate
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examModuleManager.NextQuestion();
            },
            "I0004", "MM0129", _ExamversePanel._NextQuestionRect, "", AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor, false,
            delegate (ExamVerseButtonInfo examversebuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(examversebuttoninfo);
            });

        // Submitting asks for confirmation first. Yes goes through SubmitQuizListener; no does
        // nothing.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._SubmitRect.parent, "MM0173",
            delegate
            {
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0519", delegate
                {
                    SubmitQuizListener();
                }
                , delegate { }, "MM0273", "MM0274");
            },
            20,
            _ExamversePanel._SubmitRect,
            delegate (ItemButtonInfo menubuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);

        // Reloads the current video through SetVideo with no url, behind a loading screen.
        GameObject refreshVideoInstance = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ExamversePanel._RefreshVideoRect.parent, "I0056", "", ItemStatus.Active,
           delegate

           {
               LoadingUIManager.Instance.OpenLoadingScreen();
               _examverseVideoPlayer.SetVideo();
           },
       _ExamversePanel._RefreshVideoRect,
           delegate (MenuButtonInfo menubuttoninfo)
           {
               _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
           });


        // _CreateOptionItem is published only after the video player has its panel, refresh button
        // and render texture.
        yield return _examverseVideoPlayer.InitializeVideoPlayer(_ExamversePanel, refreshVideoInstance, _videoRenderTexture);
        _CreateOptionItem = CreateOptionItem;
        yield return null;
    }

    IEnumerator InitializeImageFullScreen()
    {
        // Header text and exit button for the full-screen stimulus viewer.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel.ImageToolFullScreenPanel._ImageToolHeaderRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings, _ExamversePanel.ImageToolFullScreenPanel._ImageToolHeaderRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                _ExamversePanel.ImageToolFullScreenPanel._ImageFullScreenHeader = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ExamversePanel.ImageToolFullScreenPanel._ExitButtonRect.parent, "I0120", "", ItemStatus.Active,
           delegate

           {
               _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(false);
           },
       _ExamversePanel.ImageToolFullScreenPanel._ExitButtonRect,
           delegate (MenuButtonInfo menubuttoninfo)
           {
               _ExamVerseMainPanel._ColoredElements.Add(menubuttoninfo);
           });

        // Clicking the stimulus image opens the full-screen viewer in image mode. The sprite is
        // copied only when one is set; otherwise the viewer keeps the sprite it last showed.
        _ExamversePanel._StimulusImage.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((displayfullscreen) =>
        {
            _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(true);
            _ExamversePanel.ImageToolFullScreenPanel._ImageHolder.SetActive(true);
            _ExamversePanel.ImageToolFullScreenPanel._VideoHolder.SetActive(false);
            if (_ExamversePanel._StimulusImage.GetComponent<Image>().sprite != null)
            {
                _ExamversePanel.ImageToolFullScreenPanel._ImageToDisplay.sprite = _ExamversePanel._StimulusImage.GetComponent<Image>().sprite;
            }
        });
        _ExamversePanel._StimulusImage.gameObject.GetComponent<EventTrigger>().triggers.Add(entry);

        // Clicking the video opens the same viewer with the video holder shown and the image
        // holder hidden.
        _ExamversePanel._StimulusVideo.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entryVideo = new EventTrigger.Entry();
        entryVideo.eventID = EventTriggerType.PointerClick;
        entryVideo.callback.AddListener((video) =>
        {
            _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(true);
            _ExamversePanel.ImageToolFullScreenPanel._ImageHolder.SetActive(false);
            _ExamversePanel.ImageToolFullScreenPanel._VideoHolder.SetActive(true);
        });
        _ExamversePanel._StimulusVideo.gameObject.GetComponent<EventTrigger>().triggers.Add(entryVideo);
        yield return null;
    }

    IEnumerator InitializeAppQuestionUI()
    {
        // Gives the time controller a way to submit through the same path as the submit buttons,
        // including the local finish when question creation is on.
        _examVerseTimeController._SubmitQuizUpdate = () =>
        {
            SubmitQuizListener();
        };

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuizReferenciesPanel._TimerHolderRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuizReferenciesPanel._TimerHolderRect, "00:00",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                // The same text goes to the time controller, so one label serves as both the
                // panel's timer and the controller's output.
                _ExamversePanel._QuizReferenciesPanel._TimerHolder = descriptiontextinfo._LabelText;
                _examVerseTimeController._TimeHolder = _ExamversePanel._QuizReferenciesPanel._TimerHolder;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuizReferenciesPanel._QuestionsHolderRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuizReferenciesPanel._QuestionsHolderRect, "MM0500",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                _ExamversePanel._QuizReferenciesPanel._QuestionsHolderText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuizReferenciesPanel._QuestionTextNameRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuizReferenciesPanel._QuestionTextNameRect, "MM0152",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ExamversePanel._QuizReferenciesPanel._QuestionTextName = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                descriptiontextinfo.gameObject.SetActive(true);
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        // The toggle's handler is empty and the toggle is made non-interactable, so only
        // ApplyAnswer and SetAppQuestion change it. Its checkmark takes the colour block's normal
        // colour.
        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _ExamversePanel._QuizReferenciesPanel._AnswerIsAppliedRect.transform, "MM0516",
            delegate (bool status)
            {
            }, 20, _ExamversePanel._QuizReferenciesPanel._AnswerIsAppliedRect,
            delegate (ItemToggleInfo itemtoggleinfo)
            {
                _answerIsAppliedToggleInfo = itemtoggleinfo;
                _answerIsAppliedToggleInfo._Toggle.interactable = false;
                _answerIsAppliedToggleInfo._Toggle.colors = _customColorBlock;
                _answerIsAppliedToggleInfo._Checkmark.color = _customColorBlock.normalColor;
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuizReferenciesPanel._Question.transform,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuizReferenciesPanel._Question, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.fontSize = _questionBodyFontSize;
                _ExamversePanel._QuizReferenciesPanel._QuestionsText = descriptiontextinfo._LabelText;
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        // Five answer buttons are made once and then reused. They start hidden and
        // non-interactable, SetAppQuestion fills them by answer position (0 to 4), and
        // ReinitialiseAppQuestionButtons blanks them again.
        for (int i = 0; i < 5; i++)
        {
            AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._QuizReferenciesPanel._QuestionsButtonsParent.transform, "",
            delegate
            {
            },
            20,
            _ExamversePanel._QuizReferenciesPanel.PossibleAnswerRect,
            delegate (ItemButtonInfo itembuttoninfo)
            {
                itembuttoninfo._LabelText.fontSize = _examverseFontSize;
                itembuttoninfo._Button.interactable = false;
                itembuttoninfo._Label.SetActive(true);
                _ExamversePanel._QuizReferenciesPanel._QuestionsButtons.Add(itembuttoninfo);
                _ExamVerseMainPanel._ColoredElements.Add(itembuttoninfo);
                itembuttoninfo.gameObject.SetActive(false);
            });
        }

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._QuizReferenciesPanel._Back.parent, "MM0497",
            delegate
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examModuleManager.PreviousQuestion();
            },
            20,
            _ExamversePanel._QuizReferenciesPanel._Back,
            delegate (ItemButtonInfo itembuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(itembuttoninfo);
            });

        // Applies the selected part as the answer and marks the answer-applied toggle.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._QuizReferenciesPanel._ApplyAnswer.parent, "MM0130",
            delegate
            {
                ApplyAnswer();
            },
            20,
            _ExamversePanel._QuizReferenciesPanel._ApplyAnswer,
            delegate (ItemButtonInfo itembuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(itembuttoninfo);
            });

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._QuizReferenciesPanel._Next.parent, "MM0129",
            delegate
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examModuleManager.NextQuestion();
            },
            20,
            _ExamversePanel._QuizReferenciesPanel._Next,
            delegate (ItemButtonInfo itembuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(itembuttoninfo);
            });

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _ExamversePanel._QuizReferenciesPanel._Submit.parent, "MM0173",
            delegate
            {
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0519", delegate
                {
                    SubmitQuizListener();
                }
                , delegate { }, "MM0273", "MM0274");
            },
            20,
            _ExamversePanel._QuizReferenciesPanel._Submit,
            delegate (ItemButtonInfo itembuttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(itembuttoninfo);
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);

        // Passes the hide state of the selected part to the 3D question controller.
        // UpdateUIOnSelection syncs the toggle silently when the selection changes.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _ExamversePanel._QuizReferenciesPanel._HideRect.parent, "I0027", "MM0036", ItemStatus.Active,
          delegate (bool status)
              {
                  _examModuleManager._ExamVerseAppQuestionController.Hide(status);
              },
              _ExamversePanel._QuizReferenciesPanel._HideRect,
           delegate (MenuToggleInfo toggleinfo)
           {
               _ExamversePanel._QuizReferenciesPanel._Hide = toggleinfo;
               _ExamVerseMainPanel._ColoredElements.Add(toggleinfo);
           });

        // Resets the hide toggle silently before going back, so its shown state does not carry
        // over.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _ExamversePanel._QuizReferenciesPanel.BackButton.parent, "I0005", "MM0164", ItemStatus.Active,
            delegate

            {
                _ExamversePanel._QuizReferenciesPanel._Hide.SetIsOnWithoutNotify(false);
                _examModuleManager._ExamVerseAppQuestionController.Back();
            },
        _ExamversePanel._QuizReferenciesPanel.BackButton,
            delegate (MenuButtonInfo buttoninfo)
            {
                _ExamVerseMainPanel._ColoredElements.Add(buttoninfo);
            });

        // On desktop and tablet the 3D question panel can be dragged within this controller's
        // RectTransform.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _ExamversePanel._QuizReferenciesPanel.gameObject.AddComponent<WindowDragger>().Initialize(GetComponent<RectTransform>(), _ExamversePanel._QuizReferenciesPanel.GetComponent<RectTransform>(), true, false);
        }

        yield return null;
    }

    /// <summary>
    /// Builds the true/false row template, which SetTrueFalse instantiates once per statement.
    /// </summary>
    IEnumerator IntializeTrueFalseItem()
    {
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._NumberRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._NumberRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._NumberText = descriptiontextinfo;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                // The number column is fixed at 30 units and moved to first sibling, so it sits
                // left of the body in the row layout.
                descriptiontextinfo.gameObject.AddComponent<LayoutElement>().minWidth = 30.0f;
                descriptiontextinfo.gameObject.GetComponent<LayoutElement>().preferredWidth = 30.0f;
                descriptiontextinfo.gameObject.transform.SetAsFirstSibling();
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._BodyRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._BodyRect, "",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._BodyText = descriptiontextinfo;
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                // The body's minimum width is the answer scroll view width minus 300, so 940 gives
                // 640. This depends on the widths set in InitializeFeature.
                descriptiontextinfo.gameObject.AddComponent<LayoutElement>().minWidth = _ExamversePanel._ScrollViewAnswers.GetComponent<RectTransform>().sizeDelta.x - 300;

                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._TrueToggleTextRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._TrueToggleTextRect, "MM0498",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._TrueText = descriptiontextinfo;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.text.ToUpper();
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._FalseToggleTextRect.parent,
            AppManager.Instance._UIData._BodyTextSettings, _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._FalseToggleTextRect, "MM0499",
            delegate (DescriptionTextInfo descriptiontextinfo)
            {
                descriptiontextinfo._LabelText.fontSize = _examverseFontSize;
                _ExamversePanel._QuestionTrueFalse.GetComponent<QuestionTrueFalseButton>()._FalseText = descriptiontextinfo;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.text.ToUpper();
                _ExamVerseMainPanel._ColoredElements.Add(descriptiontextinfo);
            });

        yield return null;
    }

    /// <summary>
    /// Redraws the question panel for one question. Any playing video is stopped first.
    /// </summary>
    private void CreateOptionItem(QuestionElement<QuestionData> questionData)
    {
        _examverseVideoPlayer.StopVideo();
        // The layout group stays off while children are toggled and rebuilt. It is switched back
        // on and rebuilt once at the end.
        _ExamversePanel._PanelHolder.GetComponent<VerticalLayoutGroup>().enabled = false;
        SetUpQuestionPanel(questionData);
        Tester.Log(questionData._Value.question_type);

        // Every direct child of the panel holder is hidden. The type-specific setter below turns
        // on the parts its question type needs.
        foreach (Transform item in _ExamversePanel._PanelHolder.transform)
        {
            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
        }

        // The body text is set before the layout pass, so its height below reflects the new text.
        _ExamversePanel._QuestionBody.text = questionData._Value.question_body_text;

        //Sets that there is a holder for the stimulus
        _ExamversePanel._StimulusHolder.SetActive(questionData._Value.HasStimulus);

        //Deletes the previous true false buttons
        for (int i = _ExamversePanel._TrueFalseGameobjects.Count - 1; i >= 0; i--)
        {
            if (_ExamversePanel._TrueFalseGameobjects[i] != null)
            {
                Destroy(_ExamversePanel._TrueFalseGameobjects[i].gameObject);
            }
        }

        _ExamversePanel._TrueFalseGameobjects.Clear();
        // Multiple-choice data (MCQ and EMQ) draws its options; the other type strings must match
        // exactly. Any other type leaves all answer areas hidden. The casts throw
        // InvalidCastException if _Value is not the matching class.
        if (questionData._Value is MultipleChoiseQuestionData)
        {
            SetMultiselectionOption((MultipleChoiseQuestionData)questionData._Value);
        }
        //True false question
        else if (questionData._Value.question_type == "True/False (T/F)")
        {
            SetTrueFalse((TrueFalseQuestionData)questionData._Value);
        }
        //AppQuestion
        else if (questionData._Value.question_type == "Anatomy 3D")
        {
            SetAppQuestion((AppQuestionData)questionData._Value);
        }

        // Closes the loading screen opened by next, previous or start. A video stimulus opens it
        // again below.
        LoadingUIManager.Instance.CloseLoadingScreen();

        // With an image stimulus the content is pinned top-left and the video is hidden. A missing
        // sprite hides the image as well.
        if (questionData._Value.stimulus_type == ExamverseModuleManager._StimulusType.image.ToString())
        {
            _ExamversePanel._QuestionBodyScrollViewContent.pivot = new Vector2(0f, 1f);
            _ExamversePanel._StimulusVideo.gameObject.SetActive(false);
            _ExamversePanel._StimulusImage.gameObject.SetActive(true);
            if (questionData._Value.GetSprite() != null)
            {
                _ExamversePanel._StimulusImage.sprite = questionData._Value.GetSprite();
            }
            else
            {
                _ExamversePanel._StimulusImage.gameObject.SetActive(false);
            }
        }
        else if (questionData._Value.stimulus_type == ExamverseModuleManager._StimulusType.video.ToString())
        {
            _ExamversePanel._QuestionBodyScrollViewContent.pivot = new Vector2(0f, 1f);
            _ExamversePanel._StimulusImage.gameObject.SetActive(false);
            _ExamversePanel._StimulusVideo.gameObject.SetActive(true);
            // SetVideo runs inside try, so an exception it throws is logged and the method still
            // goes on to re-enable the layout.
            try
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                _examverseVideoPlayer.SetVideo(questionData._Value.stimulus_url);
            }
            catch
            {
                Tester.PrintString("Cannot play the video");
            }
        }
        else
        {
            // Without a stimulus, a body shorter than 580 units is centred with pivot (0.5, 0.5),
            // as for a height of 400; a height of 700 is pinned to the top with pivot (0, 1).
            if (_ExamversePanel._QuestionBody.rectTransform.sizeDelta.y < 580)
            {
                _ExamversePanel._QuestionBodyScrollViewContent.pivot = new Vector2(0.5f, 0.5f);
            }
            else
            {
                _ExamversePanel._QuestionBodyScrollViewContent.pivot = new Vector2(0f, 1f);
            }
            _ExamversePanel._StimulusImage.gameObject.SetActive(false);
            _ExamversePanel._StimulusVideo.gameObject.SetActive(false);
            Tester.Log("questionData._Value.stimulus_type is empty", "orange");
        }
        _ExamversePanel._PanelHolder.GetComponent<VerticalLayoutGroup>().enabled = true;
        // Forces the layout to update this frame, after all children have changed.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_ExamversePanel._PanelHolder.GetComponent<RectTransform>());
    }
    /// <summary>
    /// Writes the counter as index/count, so question 3 of 10 gives "3/10". 3D questions also show
    /// it in the quiz references panel.
    /// </summary>
    void SetUpQuestionPanel(QuestionElement<QuestionData> questionData)
    {
        if (questionData._Value.question_type == "Anatomy 3D")
        {
            _ExamversePanel._QuizReferenciesPanel._QuestionTextName.text = questionData._Index.ToString() + "/" + questionData._Count.ToString();
        }

        _ExamversePanel._NumberOfQuestions.text = questionData._Index.ToString() + "/" + questionData._Count.ToString();
    }

    /// <summary>
    /// Hides the main list, the menu and the background, and turns the settings toggle off
    /// silently.
    /// </summary>
    void SetUIOnStartQuiz()
    {
        _ExamVerseMainPanel.SetPanelActive(false);
        _examModuleManager._MenuUIController.SetPanelActive(false);
        _ExamVerseMainPanel._ExamVerseBackground.gameObject.SetActive(false);
        _settingToggleInfo.SetIsOnWithoutNotify(false);
    }

    /// <summary>
    /// Shows the multiple-choice panel and hides the 3D panel and the full-screen viewer.
    /// </summary>
    void SetMultiselectionOption(MultipleChoiseQuestionData questionData)
    {
        _ExamversePanel.SetPanelActive(true);
        _ExamversePanel._PanelHolder.SetActive(true);
        _ExamversePanel.MultipleChoicePanel.SetActive(true);
        _ExamversePanel._QuizReferenciesPanel.SetPanelActive(false);
        _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(false);
        // The previous question's toggles are destroyed and the list is cleared first.
        // SetLayoutForMultiselectionButton indexes this list by option position and needs it to
        // start empty.
        for (int i = _ExamversePanel._MultiselectionButtons.Count - 1; i >= 0; i--)
        {
            Destroy(_ExamversePanel._MultiselectionButtons[i].gameObject);
        }

        _ExamversePanel._MultiselectionButtons.Clear();
        // The coroutine's only yield comes at its end, so StartCoroutine builds all options at
        // once, before CreateOptionItem rebuilds the layout.
        CoroutineInvoker.Instance.StartCoroutine(SetLayoutForMultiselectionButton(questionData));

        _ExamversePanel.SetPanelActive(true);
    }

    IEnumerator SetLayoutForMultiselectionButton(MultipleChoiseQuestionData questionData)
    {
        var incrementIndex = 0;

        foreach (var option in questionData.GetPossibleAnswers())
        {
            // temp copies the index so that each toggle's handler keeps its own position. A lambda
            // capturing incrementIndex would see its final value instead.
            var temp = incrementIndex;
            // The label is the prefix, two spaces and the answer, so option index 1 with answer
            // "X" gives "B.  X".
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _ExamversePanel._QuestionMultipleChoice.transform.parent, _incrementArray[temp] + "  " + option._QuestionOptionData.answer,
            delegate (bool status)
            {
                questionData.SetAnswerStatus(status, temp);
            },
            20,
            _ExamversePanel._QuestionMultipleChoice.GetComponent<RectTransform>(),
            delegate (ItemToggleInfo labeltoggleinfo)
            {
                // All options share the holder's ToggleGroup. The saved selection is restored
                // without notify, so SetAnswerStatus is not called again.
                labeltoggleinfo._Toggle.group = _ExamversePanel._MultipleChoiceHolder.GetComponent<ToggleGroup>();

                labeltoggleinfo._LabelText.fontSize = _examverseFontSize;
                _ExamVerseMainPanel._ColoredElements.Add(labeltoggleinfo);
                labeltoggleinfo.SetIsOnWithoutNotify(option._SelectedStatus);

                // The label is anchored and pivoted to the left-middle, so it grows to the right
                // from its start.
                labeltoggleinfo._LabelText.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
                labeltoggleinfo._LabelText.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
                labeltoggleinfo._LabelText.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
                _ExamversePanel._MultiselectionButtons.Add(labeltoggleinfo);
            });

            // Relies on the creation callback having run synchronously and added this toggle at
            // index temp. Labels wider than _multiselectionScaleWidth start scrolling from
            // position zero; narrower ones have scrolling turned off and sit at zero.
            if(_ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<RectTransform>().sizeDelta.x > _multiselectionScaleWidth)
            {
                _ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<ScrollingText_Legacy>()._SetInitialPos = true;
                _ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
                _ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            }
            else
            {
                _ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<ScrollingText_Legacy>().DisableScrollingText();
                _ExamversePanel._MultiselectionButtons[temp]._LabelText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);

            }

            incrementIndex++;
        }

        // The 3D answer buttons are blanked and hidden so that none remain from an earlier 3D
        // question.
        ReinitialiseAppQuestionButtons();
        yield return null;
    }

    /// <summary>
    /// Builds one numbered row for each true/false statement.
    /// </summary>
    void SetTrueFalse(TrueFalseQuestionData questionData)
    {
        _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(false);
        _ExamversePanel.SetPanelActive(true);
        _ExamversePanel._PanelHolder.SetActive(true);
        _ExamversePanel._ScrollViewAnswers.SetActive(true);
        _ExamversePanel._QuizReferenciesPanel.SetPanelActive(false);
        // Rows are numbered from 1.
        var questionNumber = 1;
        foreach (var item in questionData.GetPossibleAnswers())
        {
            var option = Instantiate(_ExamversePanel._QuestionTrueFalse, _ExamversePanel._GeneralAnswersHolder.transform).GetComponent<QuestionTrueFalseButton>();

            // Both icon toggles join the row's ToggleGroup, so at most one is on. Turning true on
            // stores "1", turning false on stores "0", and turning either one off stores an empty
            // string.
            AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, option._TrueToggleRect.parent, "I0013", "", ItemStatus.Active,
                     delegate (bool status)
                     {
                         if (status)
                         {
                             item.SetOptionStatus("1");
                         }
                         else
                         {
                             item.SetOptionStatus("");
                         }
                     },
                     option._TrueToggleRect,
                     delegate (MenuToggleInfo icontoggleinfo)
                     {
                         icontoggleinfo._Toggle.group = option._ToggleGroup;
                         option._ToggleTrueInfo = icontoggleinfo;

                         _ExamVerseMainPanel._ColoredElements.Add(icontoggleinfo);
                     });

            AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, option._FalseToggleRect.parent, "I0013", "", ItemStatus.Active,
                   delegate (bool status)
                   {
                       if (status)
                       {
                           item.SetOptionStatus("0");
                       }
                       else
                       {
                           item.SetOptionStatus("");
                       }
                   },
                   option._FalseToggleRect,
                   delegate (MenuToggleInfo icontoggleinfo)
                   {
                       icontoggleinfo._Toggle.group = option._ToggleGroup;
                       option._ToggleFalseInfo = icontoggleinfo;

                       _ExamVerseMainPanel._ColoredElements.Add(icontoggleinfo);
                   });

            option._NumberText._LabelText.text = questionNumber.ToString();
            option._BodyText._LabelText.text = item._QuestionOptionData.answer;
            option.gameObject.SetActive(true);
            // Rows are tracked so that the next CreateOptionItem destroys them.
            _ExamversePanel._TrueFalseGameobjects.Add(option);
            questionNumber++;

            // The stored answer is restored without notify, so SetOptionStatus is not called
            // again. An empty status leaves both toggles off.
            if (item._OptionStatus == "1")
            {
                option._ToggleTrueInfo.SetIsOnWithoutNotify(true);
            }
            else if (item._OptionStatus == "0")
            {
                option._ToggleFalseInfo.SetIsOnWithoutNotify(true);
            }
        }
        ReinitialiseAppQuestionButtons();
    }

    /// <summary>
    /// Clears the text and hides each of the pre-built 3D answer buttons.
    /// </summary>
    private void ReinitialiseAppQuestionButtons()
    {
        foreach (var item in _ExamversePanel._QuizReferenciesPanel._QuestionsButtons)
        {
            item._LabelText.text = "";
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows a 3D-part question in the quiz references panel instead of the main question panel.
    /// </summary>
    void SetAppQuestion(AppQuestionData questionData)
    {
        _ExamversePanel.ImageToolFullScreenPanel.SetPanelActive(false);

        // The answer-applied mark follows whether a selected id is already stored for this
        // question.
        if (!string.IsNullOrEmpty(questionData.GetPossibleAnswer().selectedId))
        {
            _answerIsAppliedToggleInfo.SetIsOnWithoutNotify(true);
        }
        else
        {
            _answerIsAppliedToggleInfo.SetIsOnWithoutNotify(false);
        }

        _ExamversePanel.SetPanelActive(false);
        _ExamversePanel._QuizReferenciesPanel.SetPanelActive(true);
        Tester.Log(questionData.question_body_text);
        _ExamversePanel._QuizReferenciesPanel._QuestionsText.text = questionData.question_body_text;
        // The timer is shown only during assessments.
        _ExamversePanel._QuizReferenciesPanel._TimerHolder.gameObject.SetActive(_isCurrentQuizAssessment);
        ReinitialiseAppQuestionButtons();
        var incrementIndex = 0;

        // A null answer leaves its button hidden but still advances the index, so button i always
        // shows answer i.
        foreach (var item in questionData.answers)
        {
            if (item != null)
            {
                if (!_ExamversePanel._QuizReferenciesPanel._QuestionsButtons[incrementIndex].gameObject.activeSelf)
                {
                    _ExamversePanel._QuizReferenciesPanel._QuestionsButtons[incrementIndex].gameObject.SetActive(true);
                }

                _ExamversePanel._QuizReferenciesPanel._QuestionsButtons[incrementIndex]._LabelText.text = item.answer;
                _ExamversePanel._QuizReferenciesPanel._QuestionsButtons[incrementIndex]._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            }
            incrementIndex++;
        }

    }

    /// <summary>
    /// Forwards the apply to the 3D question controller and shows the answer-applied mark.
    /// </summary>
    void ApplyAnswer()
    {
        _examModuleManager._ExamVerseAppQuestionController.ApplyAnswer();
        _answerIsAppliedToggleInfo.SetIsOnWithoutNotify(true);
    }

    /// <summary>
    /// Sends the quiz through the manager behind a loading screen. Errors are collected during the
    /// await and handled after it.
    /// </summary>
    private async void SubmitQuiz()
    {
        bool somethingWentWrong = false;
        string errorMessage = "";
        int tries = 0;
        LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0340"));

        // The success callback finishes the quiz, the error callback records the message and the
        // try count, and the last callback closes the loading screen.
        await _examModuleManager.SubmitQuizTest(delegate
        {
            FinishListener();
        },
        delegate (string error, int numberOfTries)
        {
            somethingWentWrong = true;
            errorMessage = error;
            tries = numberOfTries;
        },
         delegate
         {
             LoadingUIManager.Instance.CloseLoadingScreen();
         }
        );

        // Uses the values the error callback stored. Yes retries when tries is 1 or less and
        // finishes otherwise; No always finishes. For example, tries 1 gives a retry and tries 2
        // ends the quiz.
        if (somethingWentWrong)
        {
            DialogueUIManager.Instance.OpenYesNoDialogue(errorMessage, delegate
            {
                if (tries <= 1)
                {
                    SubmitQuizListener();
                }
                else
                {
                    FinishListener();
                }
            }
            , delegate { FinishListener(); }, "MM0503", "MM0301");
            // A failed submit also shows the offline text on the main panel.
            _noIntenetText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the item list, stops the exam flag, tells the manager the quiz is over, and brings
    /// back the main panel.
    /// </summary>
    void FinishListener()
    {
        DeleteExamVerseItems();
        _examVerseTimeController._StartExam = false;
        _examModuleManager.FinishQuiz();
        UpdateQuizUIOnSubmit();
    }

    void SubmitQuizListener()
    {
        // When question creation is on, nothing is submitted and the quiz ends locally.
        if (_examVerseCanCreateQuestion)
        {
            FinishListener();
            return;
        }
        else
        {
            SubmitQuiz();
        }
    }

    /// <summary>
    /// Shows the selection panel only while a part is selected, and syncs the hide toggle to that
    /// part's hidden state without notify.
    /// </summary>
    public void UpdateUIOnSelection()
    {
        if (QuizSelectablePart.S_SelectedPart != null)
        {
            _ExamversePanel._QuizReferenciesPanel._SelectionPanel.SetActive(true);
            // An id that is not among the spawned parts is logged, and the toggle is left as it
            // was.
            if (_examModuleManager._AnatomyDataManager._SpawnedParts.ContainsKey(QuizSelectablePart.S_SelectedPart._Id))
            {
                if (!_examModuleManager._AnatomyDataManager._SpawnedParts[QuizSelectablePart.S_SelectedPart._Id]._PartStateData._IsHidden)
                {
                    _ExamversePanel._QuizReferenciesPanel._Hide.SetIsOnWithoutNotify(false);
                }
                else
                {
                    _ExamversePanel._QuizReferenciesPanel._Hide.SetIsOnWithoutNotify(true);
                }
            }
            else
            {
                Tester.PrintString("The id " + QuizSelectablePart.S_SelectedPart._Id + " was not in the dictionary");
            }

        }
        else
        {
            _ExamversePanel._QuizReferenciesPanel._SelectionPanel.SetActive(false);
        }
    }

    void UpdateQuizUIOnSubmit()
    {
        // Unity's null check also covers a background that has been destroyed.
        if (_ExamVerseMainPanel._ExamVerseBackground != null)
        {
            _ExamVerseMainPanel._ExamVerseBackground.gameObject.SetActive(true);
        }
        // Brings the main list back and hides both question panels.
        _ExamVerseMainPanel.SetPanelActive(true);
        _ExamversePanel.SetPanelActive(false);
        _ExamversePanel._QuizReferenciesPanel.SetPanelActive(false);
    }

    #endregion Exam Verse Panel

    #region Interaction

    public void EnableNoInternetText(bool status)
    {
        // Requires the offline text created in InitializeExamVerseMainPanel.
        _noIntenetText.gameObject.SetActive(status);
    }

    public void EnableInteraction()
    {
        // Both interaction methods require a CanvasGroup on this GameObject.
        GetComponent<CanvasGroup>().interactable = true;
    }

    public void DisableInteraction()
    {
        GetComponent<CanvasGroup>().interactable = false;
    }

    #endregion Interaction

    #region Creations

    /// <summary>
    /// Returns the current theme's highlighted-button ColorBlock with colorMultiplier set to 1.
    /// </summary>
    ColorBlock GetSpecificColorblock()
    {
        ColorBlock colorblock;
        colorblock = new ColorBlock();
        colorblock.normalColor = AppManager.Instance._ThemeManager._CurrentTheme._HighlightedButtonColorblock.normalColor;
        colorblock = AppManager.Instance._ThemeManager._CurrentTheme._HighlightedButtonColorblock;
        colorblock.colorMultiplier = 1;

        return colorblock;
    }

    /// <summary>
    /// Records a label and its translation id so that ChangePrimaryLanguage can rewrite the label
    /// later.
    /// </summary>
    void SetTextForTranslation(string id, Text labelText)
    {
        TranslatedText translatedText = new TranslatedText();
        translatedText._TextId = id;
        translatedText._LabelText = labelText;
        _examverseMainPanelTranslatedTexts.Add(translatedText);
    }

    /// <summary>
    /// Walks from the end so that removing an entry does not skip the next one. Labels destroyed by
    /// Unity compare as null, so their entries are dropped instead of rewritten.
    /// </summary>
    void ChangePrimaryLanguage()
    {
        for (int i = _examverseMainPanelTranslatedTexts.Count - 1; i >= 0; i--)
        {
            if (_examverseMainPanelTranslatedTexts[i]._LabelText != null)
            {
                _examverseMainPanelTranslatedTexts[i]._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(_examverseMainPanelTranslatedTexts[i]._TextId);
            }
            else
            {
                _examverseMainPanelTranslatedTexts.Remove(_examverseMainPanelTranslatedTexts[i]);
            }
        }
    }

    /// <summary>
    /// Destroys each registered label object that is still alive and then empties the list, so
    /// later language changes have no entries.
    /// </summary>
    void ClearTranslatedTexts()
    {
        for (int i = _examverseMainPanelTranslatedTexts.Count - 1; i >= 0; i--)
        {
            if (_examverseMainPanelTranslatedTexts[i]._LabelText != null)
            {
                Destroy(_examverseMainPanelTranslatedTexts[i]._LabelText.gameObject);
            }
            _examverseMainPanelTranslatedTexts.Remove(_examverseMainPanelTranslatedTexts[i]);
        }
        _examverseMainPanelTranslatedTexts.Clear();
    }

    #endregion Creations
}
