/*
 * Builds and drives the quiz user interface on a canvas chosen for the platform. The UI has a
 * selection screen for systems, difficulty, question count and time, a question screen with five
 * answer buttons, and a results list. InitializeFeature picks the canvas for VR, desktop/tablet or
 * phone and waits for its reference component to initialize. It then applies the theme and runs
 * three panel builders, which create labels, buttons, toggles and slider handlers through
 * AppUIManager and record the created elements in _ColoredElements. After that, the quiz
 * controller and the button handlers call the public Update, Open and ReturnToMainPanel methods to
 * move between panels, all sharing the three reference objects whose fields the creation callbacks
 * fill, so the builders must run before any of those methods. DestroyFeature removes the VR event
 * handlers, drops the singleton and destroys the canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton reached through Instance; the private constructor keeps other code from creating a
/// second copy, and DestroyFeature sets _instance back to null so the next access builds a fresh
/// controller.
/// </summary>
public class QuizUIController : IFeature<QuizUIController>
{
    private static QuizUIController _instance;
    private QuizReferencies _quizreferencies;
    /// <summary>
    /// Every UI info object created by the panel builders is appended here, including the VR close
    /// button; DestroyFeature empties the list.
    /// </summary>
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Holds only the anatomical system toggles, so ReturnToMainPanel can switch all of them off
    /// without firing their add and remove callbacks.
    /// </summary>
    private List<UIInfoBase> _systemToggles = new List<UIInfoBase>();
    public QuestionReferencies _questionreferencies;
    private QuizMainPanelReferencies _quizMainPanelReferencies;
    private QuizResultsPanel _quizresultspanel;
    
    /// <summary>
    /// Canvas chosen in InitializeFeature by platform; every reference component is read from it,
    /// and DestroyFeature destroys it.
    /// </summary>
    private GameObject quizcanvas;

    /// <summary>
    /// Index of the question on screen, copied from CurrentAnswerInfo._CurrentIndex by both
    /// question update methods and shown in the question counter.
    /// </summary>
    private int _currentquestionindex;

    private QuizUIController()
    {
    
    }

    public QuizReferencies _QuizRefs => _quizreferencies;


    /// <summary>
    /// Creates the controller on first access; after DestroyFeature has cleared _instance, the next
    /// access creates a new one.
    /// </summary>
    public static QuizUIController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new QuizUIController();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Runs as a coroutine. It selects the SelectQuiz module, picks the canvas, resolves the panel
    /// reference objects, and hooks the controller's OnSelectedSystemsUpdated to
    /// UpdateQuizMainUIPanel. It then waits for the canvas references to initialize before theming
    /// and building the panels. The optional callbacks and parameters are not used here.
    /// </summary>
    public IEnumerator InitializeFeature(Action<QuizUIController> actionOnSelf = null, Action onComplete = null,
        Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.SelectQuiz);

        // In VR a close button is added at the menu's close position that invokes the menu close
        // callback, and the canvas is given a CanvasGroup if it lacks one, which EnableInteraction
        // and DisableInteraction require.
        if (AppManager.Instance._IsVR)
        {
            quizcanvas = QuizModuleManager.Instance._QuizCanvasVR;
             AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, QuizModuleManager.Instance._MenuUIController._CloseButtonPosition.parent, "I0120", "", ItemStatus.Active, () => { MenuUIController.Instance.OnCloseButtonClicked?.Invoke(); }, QuizModuleManager.Instance._MenuUIController._CloseButtonPosition, (button) => { _ColoredElements.Add(button); });
            if (!quizcanvas.GetComponent<CanvasGroup>()) 
            {

                quizcanvas.AddComponent<CanvasGroup>();
            }
            // Subscribed only in VR, so the canvas stops taking input while something is loading;
            // DestroyFeature removes these same handlers under the same VR check.
            LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
        }
        else
        {
            // Desktop and tablet share one canvas, while the phone uses its own.
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
            {
                quizcanvas = QuizModuleManager.Instance._QuizCanvas;
            }
            else if (AppManager.Instance._IsPhone)
            {
                quizcanvas = QuizModuleManager.Instance._QuizCanvasPhone;
            }
        }

        // These four assignments must come before the builders, which dereference the panel
        // references taken from the chosen canvas.
        _quizreferencies = quizcanvas.GetComponent<QuizReferencies>();
        _quizMainPanelReferencies = _quizreferencies._MainQuizPanel;
        _questionreferencies = _quizreferencies._QuestionsPanel;
        _quizresultspanel = _quizreferencies._QuizResultsPanel;

        // Assigned with =, so this replaces any handler already set; each change to the selected
        // systems then resizes the sliders through UpdateQuizMainUIPanel.
        QuizModuleManager.Instance._QuizController.OnSelectedSystemsUpdated = UpdateQuizMainUIPanel;

        // The canvas references finish their own setup before the theme is applied and the panels
        // are built.
        yield return _quizreferencies.InitializeFeature();

        AppManager.Instance._ThemeManager.InitializeTheme();

        // Each builder yields only at its very end, so starting it runs its whole body at once;
        // the three build in this order inside this call, and the outer coroutine does not wait on
        // them.
        CoroutineInvoker.Instance.StartCoroutine(InitializeMainPanel());
        CoroutineInvoker.Instance.StartCoroutine(InitializeQuestionsPanel());
        CoroutineInvoker.Instance.StartCoroutine(InitializeResultsPanel());
        yield return null;
    }

    /// <summary>
    /// Needs the CanvasGroup that the VR branch of InitializeFeature ensures.
    /// </summary>
    public void EnableInteraction()
    {
        quizcanvas.GetComponent<CanvasGroup>().interactable = true;
    }

    public void DisableInteraction()
    {
        quizcanvas.GetComponent<CanvasGroup>().interactable = false;
    }

    /// <summary>
    /// Builds the selection screen: title, question-count and timer labels, the show-options
    /// toggle, the difficulty dropdown, one toggle per anatomical system, the lobby and settings
    /// controls, and the start and analytics buttons. It also wires the two sliders, which start
    /// locked and unlock only when UpdateQuizMainUIPanel receives a nonzero question count.
    /// </summary>
    private IEnumerator InitializeMainPanel()
    {
        //Title
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._quizTitle.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._quizTitle, "MM0142", descriptiontextinfo =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });

        //QUESTIONS
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._ExamQuestionsText.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._ExamQuestionsText, "MM0171", descriptiontextinfo =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });

        // Label for the chosen question count, stored as _ExamNumber so the slider listener
        // further down can rewrite its text.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._ExamQuestionsNum.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._ExamQuestionsNum, "0", descriptiontextinfo => {
                _quizMainPanelReferencies._ExamNumber = descriptiontextinfo.gameObject;
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ColoredElements.Add(descriptiontextinfo);
            });
        

        //TIME
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._TimerText.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._ExamQuestionsText, "MM0144", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // The translated minutes label is wrapped in parentheses, so a text X becomes (X).
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._TimerMin.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._TimerMin, "MM0159", descriptiontextinfo => {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.text =
                    "(" + descriptiontextinfo._LabelText.text + ")";
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Label for the chosen time, stored as _TimeNumber and rewritten by the time slider
        // listener.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._TimerCalculator.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._TimerCalculator, "0", descriptiontextinfo => {
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _quizMainPanelReferencies._TimeNumber = descriptiontextinfo.gameObject;
                _ColoredElements.Add(descriptiontextinfo);
            });

        //SYSTEM
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._ShowOptionsTitleRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._ShowOptionsTitleRect, "MM0149", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Shows or hides the answer buttons' parent on the questions panel; it starts on, so the
        // answers are visible by default.
        AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab,
            _quizMainPanelReferencies._ShowOptionsButtonRect.parent, "I0013", "", ItemStatus.Active,
            (value) =>
            {
                if (value)
                {
                    _questionreferencies._QuestionsButtonsParent.SetActive(true);
                }
                else
                {
                    _questionreferencies._QuestionsButtonsParent.SetActive(false);
                }
            }, _quizMainPanelReferencies._ShowOptionsButtonRect, (icontoggleinfo) =>
            {
                _ColoredElements.Add(icontoggleinfo);
                _quizMainPanelReferencies._ShowOptions = icontoggleinfo.gameObject;
                icontoggleinfo._Toggle.isOn = true;
            });

        //DIFFICULTY//
        
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._DropDownTitleRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._DropDownTitleRect, "MM0437", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ColoredElements.Add(descriptiontextinfo);
            });

        // One dropdown option per difficulty name held by the controller, with each text
        // translated through the id returned by ReturnIdForTranslation.
        List<Dropdown.OptionData> difficultynames = new List<Dropdown.OptionData>();
        
        foreach (string item in QuizModuleManager.Instance._QuizController._DifficultyOptions)
        {
            Dropdown.OptionData option = new Dropdown.OptionData();
            string idfortranslation = ReturnIdForTranslation(item);
           option.text = Languages.LanguagesController.Instance.ReturnTranslationofId(idfortranslation);
            difficultynames.Add(option);
        }

        // The dropdown passes its selection to the controller's SetDifficultyLevel. On tablet a
        // VerticalLayoutGroup and a ContentSizeFitter are added to the list content before the
        // mobile spacing is applied. The phone branch adds neither, so there
        // SetDropdownValuesForMobile finds a layout group only if the content already has one.
        AppUIManager.Instance.CreateDropdownItem(AppManager.Instance._UIData._DropdownPrefab,
            _quizMainPanelReferencies._DropdownRect.parent, difficultynames,
            QuizModuleManager.Instance._QuizController.SetDifficultyLevel,
            _quizMainPanelReferencies._DropdownRect, dropdowninfo =>
            {
                if (AppManager.Instance._IsPhone)
                {
                    SetDropdownValuesForMobile(dropdowninfo);
      
                }
                else if (AppManager.Instance._IsTablet)
                {
                    dropdowninfo._Item.GetComponent<RectTransform>().sizeDelta = new Vector2(120,  30);
                    dropdowninfo._Content.gameObject.AddComponent<VerticalLayoutGroup>();
                    dropdowninfo._Content.gameObject.AddComponent<ContentSizeFitter>();
                    dropdowninfo._Content.gameObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.MinSize;
                    dropdowninfo._Content.gameObject.GetComponent<VerticalLayoutGroup>().childControlHeight = false;
                    SetDropdownValuesForMobile(dropdowninfo);
                }

                _ColoredElements.Add(dropdowninfo);
            });

        //ANATOMICAL SYSTEMS
        
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizMainPanelReferencies._SystemTitleText.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizMainPanelReferencies._SystemTitleText, "MM0150", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ColoredElements.Add(descriptiontextinfo);
            });

        // One toggle per key of the anatomy system map. The icon id is the key prefixed with I,
        // and the label comes from the system function whose _FunctionID equals the key. Switching
        // a toggle adds or removes that system in the quiz controller.
        foreach (var system in QuizModuleManager.Instance
                     ._AnatomyDataManager._SystemInfos.Keys)
        {
            string icon = "I"+system;
            string text = AppManager.Instance._UIData._SystemFunctions.Find(x => x._FunctionID == system)._Label;
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                _quizMainPanelReferencies._QuizSystemTogglesParent.transform,
                icon, text, ItemStatus.Active,  (status) =>
                {
                    if (status)
                    {
                        QuizModuleManager.Instance._QuizController.AddSystem(system);
                    } 
                    else
                    {
                        QuizModuleManager.Instance._QuizController.RemoveSystem(system);
                    }
                }, _quizMainPanelReferencies._SystemToggleRect, (menutoggleinfo) =>
                {
                    _ColoredElements.Add(menutoggleinfo);
                    _systemToggles.Add(menutoggleinfo);
                });
        }

        // Leaves the quiz entirely through AppManager.CloseQuiz.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
            _quizMainPanelReferencies._BackToLobby.parent, "I0015",
            "MM0272", ItemStatus.Active, () => { AppManager.Instance.CloseQuiz(); }
            , _quizMainPanelReferencies._BackToLobby, (menubuttoninfo) =>
            {
                _ColoredElements.Add(menubuttoninfo);
            });

        // Opens or closes the menu panel; the toggle is stored so the menu close callback,
        // ReturnToMainPanel, UpdateQuestionsPanel and UpdateQuizMainUIPanel can change its state
        // or lock it.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
            _quizMainPanelReferencies.Menu.parent, "I0065",
            "MM0116", ItemStatus.Active, (status) => { MenuUIController.Instance.SetPanelActive(status, false); },
            _quizMainPanelReferencies.Menu, (menutoggleinfo) =>
            {
                _quizMainPanelReferencies._SettingsToggle = menutoggleinfo._Toggle;
                _ColoredElements.Add(menutoggleinfo);
            });


        // The menu's close button turns the settings toggle off, keeping the toggle in step with
        // the closed menu.
        MenuUIController.Instance.OnCloseButtonClicked = () => { _quizMainPanelReferencies._SettingsToggle.isOn = false; };

        // Start button, hidden until the question slider reaches 1. On click the module switches
        // to Exam, and the slider value is truncated to an int and used as the number of
        // questions. The controller then creates and starts the quiz, and only after that is the
        // questions panel shown; a slider at 7 gives a 7-question quiz.
        GameObject exambutton = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
            _quizMainPanelReferencies._StartQuizRect.parent, "MM0151",
            () =>
            {
                QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.Exam);
                int number = (int)_quizMainPanelReferencies._QuestionsSlider.value;
                QuizModuleManager.Instance._QuizController.CreateQuiz(number);
                QuizModuleManager.Instance._QuizController.StartQuiz();
                UpdateQuestionsPanel();
            }, 20,
            _quizMainPanelReferencies._StartQuizRect, (labelbuttoninfo) =>
            {
                _ColoredElements.Add(labelbuttoninfo);
                labelbuttoninfo.gameObject.SetActive(false);
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);
        _quizMainPanelReferencies._StartQuiz = exambutton;

        // Swaps the main quiz panel for the analytics panel; its theme callback reapplies the
        // button colors and the selection background whenever the theme changes.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
            _quizMainPanelReferencies._AnalyticsButtonRect.parent, "MM0170",
            () =>
            {
                _quizreferencies._QuizAnalyticsPanel.SetPanelActive(true,false);
                _quizreferencies._MainQuizPanel.SetPanelActive(false,false);
            }, 20,
            _quizMainPanelReferencies._AnalyticsButtonRect, (labelbuttoninfo) =>
            {
                _ColoredElements.Add(labelbuttoninfo);
                labelbuttoninfo.gameObject.SetActive(false);
                labelbuttoninfo._OnChangeTheme = () =>
                {
                    labelbuttoninfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
                    labelbuttoninfo._Background.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                };
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);

        // Writes the slider's integer value into the _ExamNumber label, so 7.0 appears as 7.
        _quizMainPanelReferencies._QuestionsSlider.onValueChanged.AddListener((value) =>
        {
            string number = ((int)value).ToString();
            _quizMainPanelReferencies._ExamNumber.GetComponent<DescriptionTextInfo>()._LabelText.text = number;
           
        });

        // The time slider's upper bound comes from the controller; its lower bound becomes 1 once
        // UpdateQuizMainUIPanel gets a nonzero count.
        _quizMainPanelReferencies._TimeSlider.maxValue = QuizModuleManager.Instance._QuizController._maxtimervalue;
        
        // Each change stores the float value in the controller's _SelectedTime and shows it
        // truncated, so 12.0 appears as 12.
        _quizMainPanelReferencies._TimeSlider.onValueChanged.AddListener((value) =>
        {
            string timenumber = ((int)value).ToString();
            _quizMainPanelReferencies._TimeNumber.GetComponent<DescriptionTextInfo>()._LabelText.text = timenumber;
            QuizModuleManager.Instance._QuizController._SelectedTime = value;
        });
        // Both sliders stay locked until UpdateQuizMainUIPanel receives a nonzero question count.
        _quizMainPanelReferencies._QuestionsSlider.interactable = false;
        _quizMainPanelReferencies._TimeSlider.interactable = false;
        
        
        MenuUIController.Instance.OnCloseButtonClicked = () => { _quizMainPanelReferencies._SettingsToggle.isOn = false; };
        
        
        // Second listener on the question slider: the start button is visible only for a value of
        // 1 or more, so a count of 0 cannot start a quiz.
        _quizMainPanelReferencies._QuestionsSlider.onValueChanged.AddListener((value) =>
        {
            if (value >= 1)
            {
                _quizMainPanelReferencies._StartQuiz .SetActive(true);
            }
            else
            {
                _quizMainPanelReferencies._StartQuiz.SetActive(false);
            }
        });

        yield return null;
    }

    /// <summary>
    /// Puts 20 units between dropdown items and 10 above and below them; the content object must
    /// already carry a VerticalLayoutGroup.
    /// </summary>
    public void SetDropdownValuesForMobile(DropdownInfo dropdowninfo)
    {
        dropdowninfo._Content.GetComponent<VerticalLayoutGroup>().spacing = 20.0f;
        dropdowninfo._Content.GetComponent<VerticalLayoutGroup>().padding.top = 10;
        dropdowninfo._Content.GetComponent<VerticalLayoutGroup>().padding.bottom = 10; 
    }
    /// <summary>
    /// Builds the question screen: timer and counter labels, case and question texts, five answer
    /// buttons, the rationale area, navigation and submit buttons, a confirmation label, the hide
    /// toggle, a back button and the exit tool. Several labels are created hidden and serve only as
    /// text sources that other methods read.
    /// </summary>
    private IEnumerator InitializeQuestionsPanel()
    {
        //TIMER
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._TimerHolderRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._TimerHolderRect, "00:00", descriptiontextinfo =>
            {
                _questionreferencies._TimerHolder = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Hidden label kept as _Timer; UpdateQuestionsPanel copies its text into the visible
        // _TimerHolder when a quiz starts.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._TimerTextRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._TimerTextRect, "00:00", descriptiontextinfo =>
            {
                _questionreferencies._Timer = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo.gameObject.SetActive(false);
                _ColoredElements.Add(descriptiontextinfo);
            });

        //QUESTIONS
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._QuestionsHolderRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._QuestionsHolderRect, "MM0500", descriptiontextinfo =>
            {
                _questionreferencies._QuestionsHolderText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Hidden, but its translated text is read as the prefix of the question counter in
        // UpdateCurrentQuestionUI.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._QuestionTextNameRect.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._QuestionTextNameRect, "MM0152", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _questionreferencies._QuestionTextName = descriptiontextinfo._LabelText; 
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo.gameObject.SetActive(false);
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Hidden counter label, stored as _QuestionsNumber.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._QuestionsCounter.parent,
            AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._QuestionsCounter, "QuestionsCount", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleRight;
                _questionreferencies._QuestionsNumber = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo.gameObject.SetActive(false);
                _ColoredElements.Add(descriptiontextinfo);
            });
        
        //RESULT
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies.ResultTimeRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies.ResultTimeRect, "MM0158", descriptiontextinfo => {
                // Stored as FinishedInMinText and hidden; together with MinText below,
                // UpdateResultPanelUI reads it to frame the elapsed time.
                _questionreferencies.FinishedInMinText = descriptiontextinfo._LabelText;
                _questionreferencies.FinishedInMinText.gameObject.SetActive(false);
                descriptiontextinfo.gameObject.SetActive(false);
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies.ResultTimeMinRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies.ResultTimeMinRect, "MM0159", descriptiontextinfo => {
                _questionreferencies.MinText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _questionreferencies.MinText.gameObject.SetActive(false);
                descriptiontextinfo.gameObject.SetActive(false);
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Hidden; UpdateCurrentAnswerUI places its text between the right-answer count and the
        // question total.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._ResultScoreTextRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._ResultScoreTextRect, "MM0154", descriptiontextinfo =>
            {
                _questionreferencies._ResultScoreText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo.gameObject.SetActive(false);
                _ColoredElements.Add(descriptiontextinfo);
            });

        // The case study and question texts have no position rect and go directly under the _Case
        // and _Question transforms; the update methods write their text.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._Case.transform,
            AppManager.Instance._UIData._BodyTextSettings,
            null, "", descriptiontextinfo =>
            {
                _questionreferencies._CaseStudyText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._Question.transform, AppManager.Instance._UIData._BodyTextSettings,
            null, "MM0152", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                _questionreferencies._QuestionsText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Exactly five answer buttons, matching the indices 0 to 4 that UpdateCurrentQuestionUI
        // draws from. They are created non-interactable with an empty click handler, and the
        // update methods change only their text, visibility and color.
        for (int i = 0; i < 5; i++)
        {
            AppUIManager.Instance.CreateLabelButton(
                AppManager.Instance._UIData._ItemButtonPrefab,
                _questionreferencies._QuestionsButtonsParent.transform,
                "Possible Answer",
                () =>
                {
                   
                }, 20,
                _questionreferencies.PossibleAnswerRect,
                (buttoninfo) =>
                {
                    buttoninfo._Button.interactable = false;
                    _questionreferencies._QuestionsButtons.Add(buttoninfo);
                    _ColoredElements.Add(buttoninfo);
                });
        }

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._RationaleTitleRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _questionreferencies._RationaleTitleRect, "MM0153", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _ColoredElements.Add(descriptiontextinfo);
            });
        
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies.RationaleTextRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _questionreferencies.RationaleTextRect, "", descriptiontextinfo =>
            {
                _questionreferencies._RationaleText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _ColoredElements.Add(descriptiontextinfo);
            });

        // Back, apply and next forward straight to the controller's PreviousQuestion, ApplyAnswer
        // and NextQuestion.
        AppUIManager.Instance.CreateLabelButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _questionreferencies._Back.parent,
            "MM0182",
            () => { QuizModuleManager.Instance._QuizController.PreviousQuestion(); }, 20,
            _questionreferencies._Back,
            (buttoninfo) => { _ColoredElements.Add(buttoninfo); });

        AppUIManager.Instance.CreateLabelButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _questionreferencies._ApplyAnswer.parent,
            "MM0130",
            () => { QuizModuleManager.Instance._QuizController.ApplyAnswer(); }, 20,
            _questionreferencies._ApplyAnswer,
            (buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);
                // Stored as Apply so review mode can hide it and ReturnToMainPanel can show it
                // again.
                _questionreferencies.Apply = buttoninfo.gameObject;
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);

        AppUIManager.Instance.CreateLabelButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _questionreferencies._Next.parent,
            "MM0129",
            () => { QuizModuleManager.Instance._QuizController.NextQuestion(); }, 20,
            _questionreferencies._Next,
            (buttoninfo) => { _ColoredElements.Add(buttoninfo); });

        // The confirmation label starts disabled; EnableConfirmedMessage shows it for half a
        // second.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _questionreferencies._ConfirmedMessageRect.parent, AppManager.Instance._UIData._BodyTextSettings,
            _questionreferencies._ConfirmedMessageRect, "MM0174", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                descriptiontextinfo._LabelText.enabled = false;
                _questionreferencies._ConfirmedMessage = descriptiontextinfo._LabelText;
                _ColoredElements.Add(descriptiontextinfo);
            });
        // Submit asks for confirmation first. On yes the module becomes Result, and
        // OpenResultsPanel counts the answers and writes the right-answer count into
        // _ResultRightScore. That text is then saved to history, so OpenResultsPanel must run
        // before the save. On no the module returns to Exam.
        AppUIManager.Instance.CreateLabelButton(
            AppManager.Instance._UIData._ItemButtonPrefab,
            _questionreferencies._Submit.parent,
            "MM0173",
            () =>
            {
                DialogueUIManager.Instance.OpenYesNoDialogue("MM0175",
                    () => 
                    {
                        QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.Result);
                        OpenResultsPanel();
                        QuizModuleManager.Instance._SaveHistoryXml.SaveResulttoHistoryXml(_quizresultspanel._ResultRightScore.text);
                    },
                    () =>
                    {
                        QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.Exam);
                    });
            }, 40,
            _questionreferencies._Submit,
            (buttoninfo) =>
            {
                buttoninfo._Button.GetComponent<RectTransform>().sizeDelta = new Vector2(180, 40);
                _ColoredElements.Add(buttoninfo);
            }, AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);
        
        //MENU
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _questionreferencies._HideRect.parent,
            "I0027", "MM0036", ItemStatus.Active, (status) =>
            {
                // Forwards the toggle state to the controller's Hide; UpdateUIOnSelection sets
                // this toggle without notification, so syncing it never calls Hide.
                QuizModuleManager.Instance._QuizController.Hide(status);

            }, _questionreferencies._HideRect, (toggleinfo) =>
            {
                _questionreferencies._Hide = toggleinfo;
                _ColoredElements.Add(toggleinfo);
            });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _questionreferencies.BackButton.parent,
            "I0005", "MM0164", ItemStatus.Active, () =>
            {
                QuizModuleManager.Instance._QuizController.Back();

            }, _questionreferencies.BackButton, (buttoninfo) =>
            {
                _ColoredElements.Add(buttoninfo);

            });
        // Exit from a running or reviewed quiz. It returns the module to SelectQuiz, resets the
        // camera on desktop only, then runs this UI's ReturnToMainPanel before the controller's
        // own. The button is hidden at creation and shown by UpdateQuestionsPanel and
        // UpdateResultPanelUI.
        AppUIManager.Instance.CreatePartToolButton(_quizMainPanelReferencies.ExitRect.parent, () =>
        {
            QuizModuleManager.Instance.SetQuizModule(QuizModuleManager.QuizModules.SelectQuiz);
            if (AppManager.Instance._IsDesktop)
            {
                CameraController.s_Instance.ResetCamera(false);
            }
            ReturnToMainPanel();
            QuizModuleManager.Instance._QuizController.ReturnToMainPanel();
        }, "I0015", "MM0134", _quizMainPanelReferencies.ExitRect, "",
            AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor, false, (parttoolbuttoninfo) =>
            {
               
                parttoolbuttoninfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                _quizMainPanelReferencies.ExitButton = parttoolbuttoninfo.gameObject;
                _quizMainPanelReferencies.ExitButton.SetActive(false);
                parttoolbuttoninfo._OnChangeTheme = () =>
                {
                    parttoolbuttoninfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
                    parttoolbuttoninfo._Background.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                };
                _ColoredElements.Add(parttoolbuttoninfo);
            });
        // The main panel is shown once the questions panel has been built.
        _quizMainPanelReferencies.SetPanelActive(true, false);
        yield return null;
    }

    /// <summary>
    /// Builds the results screen. The first three items go inside the template _QuizResultButton,
    /// so each copy made in OpenResultsPanel already has the id text, status circle and question
    /// text it fills.
    /// </summary>
    private IEnumerator InitializeResultsPanel()
    {
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._Title.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizresultspanel._Title, "MM0178", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultsMessage.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizresultspanel._ResultsMessage, "MM0179", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleRight;
                _ColoredElements.Add(descriptiontextinfo);
                
            });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._QuizResultButton._QuestionNumberRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizresultspanel._QuizResultButton._QuestionNumberRect, "QuestionID", descriptiontextinfo =>
            {
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                _quizresultspanel._QuizResultButton._QuizQuestionId = descriptiontextinfo._LabelText;
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            _quizresultspanel._QuizResultButton._QuizCircleRect.parent, "I0013", _quizresultspanel._QuizResultButton._QuizCircleRect,
            imageinfo =>
            {
                _quizresultspanel._QuizResultButton._QuizCircle = imageinfo._ItemImage ;
                _ColoredElements.Add(imageinfo);
            });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._QuizResultButton._QuestionTextRect.parent, AppManager.Instance._UIData._HeaderTextSettings,
            _quizresultspanel._QuizResultButton._QuestionTextRect, "QuestionText", descriptiontextinfo =>
            {
                _quizresultspanel._QuizResultButton.QuizQuestionText = descriptiontextinfo._LabelText;
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
                descriptiontextinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                _ColoredElements.Add(descriptiontextinfo);
            });
        
        // Back from the results resets this UI, then the controller, then hides the results panel.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
            _quizresultspanel._BackButtonRect.parent, "MM0182",
            () => 
            {
                ReturnToMainPanel();
                QuizModuleManager.Instance._QuizController.ReturnToMainPanel();
                _quizresultspanel.SetPanelActive(false, false);
            }, 20,
            _quizresultspanel._BackButtonRect, (buttoninfo) => { _ColoredElements.Add(buttoninfo); },AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor);
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultScoreTitle.parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultScoreTitle, "Right Answers", descriptiontextinfo =>
            {
                _ColoredElements.Add(descriptiontextinfo);
                
            });
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            _quizresultspanel._ResultScoreIcon.parent,
            "I0124", _quizresultspanel._ResultScoreIcon, (imageinfo) => { _ColoredElements.Add(imageinfo); });
        // Stored as _ResultRightScore; OpenResultsPanel writes the count of right answers here,
        // and the submit handler saves this text.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultScoreNum .parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultScoreNum , "Right Answers", descriptiontextinfo =>
            {
                _quizresultspanel._ResultRightScore = descriptiontextinfo._LabelText;

                _ColoredElements.Add(descriptiontextinfo);
            });

        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultTimerTitle.parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultTimerTitle, "Timer", descriptiontextinfo =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            _quizresultspanel._ResultTimerIcon.parent,
            "I0123", _quizresultspanel._ResultTimerIcon, (imageinfo) => { _ColoredElements.Add(imageinfo); });
        // Stored as the results _Timer, which OpenResultsPanel fills with the controller's elapsed
        // minutes text.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultTimerNum.parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultTimerNum, "0", descriptiontextinfo =>
            {
                _quizresultspanel._Timer = descriptiontextinfo._LabelText;
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultWrongTitle.parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultWrongTitle, "Wrong Answers", descriptiontextinfo =>
            {
                _ColoredElements.Add(descriptiontextinfo);
            });
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
            _quizresultspanel._ResultWrongIcon.parent,
            "I0125", _quizresultspanel._ResultWrongIcon, (imageinfo) => { _ColoredElements.Add(imageinfo); });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,
            _quizresultspanel._ResultWrongNum.parent, AppManager.Instance._UIData._BodyTextSettings,
            _quizresultspanel._ResultWrongNum, "Score", descriptiontextinfo =>
            {
                _quizresultspanel._ResultWrongScore = descriptiontextinfo._LabelText;
                _ColoredElements.Add(descriptiontextinfo);
            });
        yield return null;
    }

    /// <summary>
    /// Returns the UI to the selection screen. The main panel is shown and the questions panel and
    /// rationale are hidden, both sliders are reset to 0 and locked, and the start and exit buttons
    /// are hidden. The settings panel, apply button, settings toggle, header and background image
    /// are restored. Assigning a slider value runs its listeners when the value changes, so the
    /// count label and _SelectedTime also go back to 0.
    /// </summary>
    public void ReturnToMainPanel()
    {
        _quizMainPanelReferencies.SetPanelActive(true, false);
        _quizMainPanelReferencies.SetPanelActive(true, false);
        _questionreferencies.SetPanelActive(false, false);
        _questionreferencies._RationaleParent.SetActive(false);
        _quizMainPanelReferencies._QuestionsSlider.minValue = 0;
        _quizMainPanelReferencies._QuestionsSlider.value = 0;
        _quizMainPanelReferencies._QuestionsSlider.interactable = false;
        _quizMainPanelReferencies._TimeSlider.minValue = 0;
        _quizMainPanelReferencies._TimeSlider.value = 0;
        _quizMainPanelReferencies._TimeSlider.interactable = false;
        _quizMainPanelReferencies._StartQuiz.SetActive(false);
        _quizMainPanelReferencies.ExitButton.SetActive(false);
        _questionreferencies._SettingsPanel.SetActive(true);
        _questionreferencies.Apply.SetActive(true);
        _quizMainPanelReferencies._SettingsToggle.interactable = true;
        _quizMainPanelReferencies._quizmainpanelHeader.gameObject.SetActive(true);
        _quizMainPanelReferencies.GetComponent<Image>().enabled = true;
        // System toggles are switched off without notification, so no RemoveSystem call happens
        // here; the callers follow this with the controller's own ReturnToMainPanel.
        foreach (var toggle in _systemToggles)
        {
            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
        }
        
        // Destroys every result entry cloned by OpenResultsPanel and empties the list, so the next
        // results view starts empty.
        foreach (var button in _quizresultspanel.ResultsButtonsList)
        {
            UnityEngine.Object.Destroy(button);
        }
        
        _quizresultspanel.ResultsButtonsList.Clear();

    }

    /// <summary>
    /// Shows a question while it is being answered: stem and lead texts, up to five answer texts in
    /// a drawn order, and the counter.
    /// </summary>
    public void UpdateCurrentQuestionUI(CurrentAnswerInfo question)
    {
        // Only this list's Count, 5, is used, as the exclusive upper bound for Random.Range.
        List<int> random = new List<int> {1, 2, 3, 4, 5};
        
        _questionreferencies._CaseStudyText.text = question._Question.QuestionStem;
        _questionreferencies._QuestionsText.text = question._Question.QuestionLead;

      
        int number;
        HashSet<int> uniqueIndices = new HashSet<int>();
        // Draws indices from 0 to 4 and keeps the distinct ones until there are as many as
        // distractors; with five distractors the loop ends only once all of 0 to 4 have been
        // drawn.
        while (uniqueIndices.Count < question._Question.TextDistractors.Count)
        {
            number = UnityEngine.Random.Range(0, random.Count);
            
            if (!uniqueIndices.Contains(number))
            {
                uniqueIndices.Add(number);
            }
        }

        // Distractors are taken in the order the set yields the indices; a null or empty text
        // hides the button at that position rather than showing a blank answer.
        List<string> Random5list = new List<string>();
        foreach (var index in uniqueIndices)
        {
            Random5list.Add(question._Question.TextDistractors[index]);
        }

        for (var i = 0; i < Random5list.Count; i++)
        {
            if (string.IsNullOrEmpty(Random5list[i]))
            {
                _questionreferencies._QuestionsButtons[i].gameObject.SetActive(false);
            }
            else
            {
                _questionreferencies._QuestionsButtons[i].gameObject.SetActive(true);
                _questionreferencies._QuestionsButtons[i]._LabelText.text = Random5list[i];            
                _questionreferencies._QuestionsButtons[i]._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            }
        }
        
        // The counter reads prefix, current index and slider total, so prefix Question, index 3
        // and a slider at 10 give Question 3/10.
        _currentquestionindex = question._CurrentIndex;
        _questionreferencies._QuestionsHolderText.text =
            $"{_questionreferencies._QuestionTextName.text} {_currentquestionindex}/{(int)_quizMainPanelReferencies._QuestionsSlider.value}";
            
    }

    /// <summary>
    /// Shows an answered question for review, with texts, rationale and all answers in their stored
    /// order. The correct text is colored green, the user's pick is colored red when it is wrong,
    /// and the rest use the theme's normal color. Distractor lists are indexed by button position,
    /// so they need at least as many entries as there are buttons.
    /// </summary>
    public void UpdateCurrentAnswerUI(CurrentAnswerInfo question)
    {
        _questionreferencies._CaseStudyText.text = question._Question.QuestionStem;
        _questionreferencies._QuestionsText.text = question._Question.QuestionLead;
        _questionreferencies._RationaleText.text = question._Question.Rationale;

        // number is the last button index, 4 with five buttons, and lastoptionindex is the last
        // distractor index; the last button is hidden when that distractor text is empty.
        int number = _questionreferencies._QuestionsButtons.Count - 1;
        int lastoptionindex = question._Question.TextDistractors.Count - 1;


        _currentquestionindex = question._CurrentIndex;
        for (int i = 0; i < _questionreferencies._QuestionsButtons.Count; i++)
        {
            if (!_questionreferencies._QuestionsButtons[i].gameObject.activeSelf)
            {
                _questionreferencies._QuestionsButtons[i].gameObject.SetActive(true);   
            }
            _questionreferencies._QuestionsButtons[i]._LabelText.text = question._Question.TextDistractors[i];
            _questionreferencies._QuestionsButtons[i]._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            // Correctness is found by comparing texts, while the user's pick is found by comparing
            // the distractor id at the same position with _AnswerId.
            if (question._Question.TextDistractors[i] == question._Question.TextDistractorCorrect)
            {
                _questionreferencies._QuestionsButtons[i]._Button.targetGraphic.color = Color.green;
               
            }
            else if (question._Question.Distractors[i] == question._AnswerId)
            {
                _questionreferencies._QuestionsButtons[i]._Button.targetGraphic.color = Color.red;
            }
            else
            {
                _questionreferencies._QuestionsButtons[i]._Button.targetGraphic.color = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor;
            }
            _questionreferencies._QuestionsButtons[i]._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
        }

        if (string.IsNullOrEmpty(question._Question.TextDistractors[lastoptionindex]))
        {
            _questionreferencies._QuestionsButtons[number].gameObject.SetActive(false);
        }
        else
        {
            _questionreferencies._QuestionsButtons[number].gameObject.SetActive(true);
        }

       
        // The correct ids may be a comma-separated string, so 12,15 becomes the two items 12 and
        // 15, and a value with no comma becomes a one-item list. The list goes to
        // ShowQuizResultsOnModel only if a handler is set.
        List<string> distractorinfos = new List<string>();
        if (question._Question.DistractorCorrect.Contains(','))
        {
             distractorinfos = question._Question.DistractorCorrect.Split(',').ToList();
        }
        else
        {
            distractorinfos.Add(question._Question.DistractorCorrect);
        }
        
        QuizModuleManager.Instance._QuizController.ShowQuizResultsOnModel?.Invoke(distractorinfos);
        

        // In review the counter shows the right-answer count, the score text and the number of
        // questions, for example 6, the score label, then 10.
        _questionreferencies._QuestionsHolderText.text =
            $"{_quizresultspanel._ResultRightScore.text} {_questionreferencies._ResultScoreText.text} {QuizModuleManager.Instance._QuizController._Questions.Count}";
        
        
    }

    /// <summary>
    /// Switches from the results list to the questions panel in review mode. The timer line is
    /// built from the finished-in text, the elapsed minutes and the minutes text. The rationale and
    /// exit are shown, and the header, settings panel and apply button are hidden; it runs after
    /// the controller's ShowQuizResults calls back.
    /// </summary>
    public void UpdateResultPanelUI()
    {
        _questionreferencies._TimerHolder.text = _questionreferencies.FinishedInMinText.text+" "+QuizModuleManager.Instance._QuizController.timerinminutestext+" "+_questionreferencies.MinText.text;
        _quizresultspanel.SetPanelActive(false, false);
        _questionreferencies.SetPanelActive(true, false);
        _questionreferencies._RationaleParent.SetActive(true);
        _quizMainPanelReferencies.ExitButton.SetActive(true);
        _quizMainPanelReferencies._quizmainpanelHeader.gameObject.SetActive(false);
        _questionreferencies._SettingsPanel.SetActive(false);
        _questionreferencies.Apply.SetActive(false);
    }

    /// <summary>
    /// Handler for the controller's OnSelectedSystemsUpdated, receiving the number of questions
    /// available. With 0, both sliders go back to 0 and lock, and the settings toggle can be used
    /// again. Otherwise the question slider's maximum becomes that number, the time slider's
    /// minimum becomes 1, both unlock, and the settings toggle locks; with 12 questions the slider
    /// reaches up to 12.
    /// </summary>
    public void UpdateQuizMainUIPanel(int questionsnumber)
    {

        if (questionsnumber == 0)
        {
            _quizMainPanelReferencies._QuestionsSlider.minValue = 0;
            _quizMainPanelReferencies._QuestionsSlider.value = 0;
            _quizMainPanelReferencies._QuestionsSlider.interactable = false;
            _quizMainPanelReferencies._TimeSlider.minValue = 0;
            _quizMainPanelReferencies._TimeSlider.value = 0;
            _quizMainPanelReferencies._TimeSlider.interactable = false;
            _quizMainPanelReferencies._SettingsToggle.interactable = true;
        }
        else
        {
            _quizMainPanelReferencies._QuestionsSlider.maxValue = questionsnumber;
            _quizMainPanelReferencies._QuestionsSlider.interactable = true;
            _quizMainPanelReferencies._TimeSlider.minValue = 1;
            _quizMainPanelReferencies._TimeSlider.interactable = true;
            _quizMainPanelReferencies._SettingsToggle.interactable = false;
        }

        
    }

    /// <summary>
    /// Shows the selection panel only while a quiz part is selected, and syncs the hide toggle to
    /// that part's hidden state without notification so Hide is not called. The selected part's _Id
    /// must be a key of _SpawnedParts.
    /// </summary>
    public void UpdateUIOnSelection()
    {
        if (QuizSelectablePart.S_SelectedPart != null)
        {
            _questionreferencies._SelectionPanel.SetActive(true);
            if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[QuizSelectablePart.S_SelectedPart._Id]._PartStateData._IsHidden)
            {
                _questionreferencies._Hide.SetIsOnWithoutNotify(true);
            }
            else
            {
                _questionreferencies._Hide.SetIsOnWithoutNotify(false);
            }
        }
        else
        {
            _questionreferencies._SelectionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Moves from the selection screen to the questions panel when a quiz starts. All answer
    /// buttons first return to the theme's normal color, clearing green and red left by a review.
    /// The timer label takes its start text from the hidden _Timer, the header, background image
    /// and main panel are hidden, and the settings toggle is turned off.
    /// </summary>
    public void UpdateQuestionsPanel()
    {
        for (int i = 0; i < _questionreferencies._QuestionsButtons.Count; i++)
        {
            _questionreferencies._QuestionsButtons[i]._Button.targetGraphic.color = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor;
        }
        _quizMainPanelReferencies.SetPanelActive(false, false);
        _quizMainPanelReferencies.ExitButton.SetActive(true);
        _questionreferencies._TimerHolder.text = _questionreferencies._Timer.text;
        _quizMainPanelReferencies._quizmainpanelHeader.gameObject.SetActive(false);
        _quizMainPanelReferencies._SettingsToggle.isOn = false;
        _quizMainPanelReferencies.GetComponent<Image>().enabled = false;
        _questionreferencies.SetPanelActive(true, false);
    }

    /// <summary>
    /// Fills the results list after submit: sets the elapsed time, swaps the questions panel for
    /// the results panel, and hides exit. Each question gets a copy of the template result button
    /// labeled Question plus its index and showing its stem. A correct answer gets a green circle
    /// and counts as right, any other a red circle and counts as wrong; ten questions with seven
    /// correct give ten entries and totals of 7 and 3.
    /// </summary>
    public void OpenResultsPanel()
    {

        _quizresultspanel._Timer.text = QuizModuleManager.Instance._QuizController.timerinminutestext;

        _questionreferencies.SetPanelActive(false, false);
        _quizresultspanel.SetPanelActive(true, false);
        _quizMainPanelReferencies.ExitButton.SetActive(false);

        int rightanswer = 0;
        int wronganswer = 0;
        
        foreach (CurrentAnswerInfo question in QuizModuleManager.Instance._QuizController._Questions)
        {
            GameObject button = GameObject.Instantiate(_quizresultspanel._QuizResultButton.gameObject);
            button.transform.SetParent(_quizresultspanel._QuizResultsHolder.transform, false);
            button.GetComponent<QuizResultButton>()._QuizQuestionId.text = $"Question {question._CurrentIndex}";

            if (question._AnswerIsCorrect)
            {
                button.GetComponent<QuizResultButton>()._QuizCircle.color = Color.green;
                rightanswer += 1;
            }
            else
            {
                button.GetComponent<QuizResultButton>()._QuizCircle.color = Color.red;
                wronganswer += 1;
            }

            button.GetComponent<QuizResultButton>().QuizQuestionText.text = question._Question.QuestionStem;

            // The closure captures this loop's question, so each entry reviews its own question:
            // the loading screen opens, ShowQuizResults runs as a coroutine, and its callback
            // shows the review panel and closes the loading screen.
            button.GetComponent<QuizResultButton>()._Button.onClick.AddListener(() =>
            {
                LoadingUIManager.Instance.OpenLoadingScreen();
                CoroutineInvoker.Instance.StartCoroutine(QuizModuleManager.Instance._QuizController.ShowQuizResults(question,
                    () =>
                    {
                        UpdateResultPanelUI();
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    }));
                
            });
                
            // Tracked so ReturnToMainPanel can destroy the copies.
            _quizresultspanel.ResultsButtonsList.Add(button);
            button.SetActive(true);

        }

        _quizresultspanel._ResultWrongScore.text = wronganswer.ToString();
        _quizresultspanel._ResultRightScore.text = rightanswer.ToString();
        
        
    }

    /// <summary>
    /// Must be started as a coroutine; it shows the confirmation text for 0.5 seconds, then hides
    /// it again.
    /// </summary>
    public IEnumerator EnableConfirmedMessage()
    {
        _questionreferencies._ConfirmedMessage.enabled = true;
        yield return new WaitForSeconds(0.5f);
        _questionreferencies._ConfirmedMessage.enabled = false;
        
    }

    /// <summary>
    /// Maps a difficulty name from the controller to its translation id; the match is exact and
    /// case sensitive, and any other name yields an empty id.
    /// </summary>
    public string ReturnIdForTranslation(string name)
    {
        string returnid = "";
        if (name == "RANDOM")
        {
            returnid = "MM0438";
        }
        else if (name == "EASY")
        {
            returnid = "MM0439";
        }
        else if (name == "MODERATE")
        {
            returnid = "MM0440";
        }
        else if (name == "HARD")
        {
            returnid = "MM0441";
        }
        return returnid;
    }

    /// <summary>
    /// Clears the element list, removes the VR loading handlers under the same check that added
    /// them, drops the singleton and destroys the canvas.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _ColoredElements.Clear();
        if (AppManager.Instance._IsVR)
        {
            LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
        }

        _instance = null;
        GameObject.Destroy(quizcanvas);
        
        yield return null;
    }
}
