/*
 * Sets up and tears down the quiz module. On initialization it picks the canvas and model-holder
 * prefab for the current platform, caches the shared singletons, and enlists each sub-feature's
 * initialization on the coroutine invoker's sequence, with closing the loading screen enlisted
 * last. Each part the anatomy data manager spawns gets a QuizSelectablePart, which can report a
 * selection only in the SelectQuiz and Result stages. Quiz XML is loaded for the selected
 * language, falling back to English from persistent data and then from Resources, and it is
 * reloaded whenever the primary language changes. DestroyFeature reverses this and clears the
 * singleton.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.IO;
using Languages;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class QuizModuleManager : MonoBehaviour, IFeature<QuizModuleManager>
{
    //Static
    public static QuizModuleManager Instance;
    /// <summary>
    /// Created near the end of InitializeFeature and handed to the regional manager; DestroyFeature
    /// dereferences it, so teardown expects initialization to have reached that point.
    /// </summary>
    public static QuizFadeController _QuizFadeController;

    //Serialized Fields
    //Single fields
    [SerializeField] private GameObject _vrModelHolder;
    [SerializeField] private GameObject _pcModelHolder;
    [SerializeField] private GameObject _mobileModelHolder;
    
    // Private Fields
    private GameObject _controller;
    private AnatomyDataManager _anatomyDataManager;
    /// <summary>
    /// Public so other code can reach it; DestroyFeature nulls it after destroying the regional
    /// manager.
    /// </summary>
    public RegionalManager _regionalManager;
    /// <summary>
    /// Replaced by a fresh object on every LoadQuiz call, so a language change swaps the whole
    /// question set rather than merging into it.
    /// </summary>
    public QuizXml.QuizXml _quiz;
    
    //Properties
    public AnatomyDataManager _AnatomyDataManager => _anatomyDataManager;
    /// <summary>
    /// Instantiated from one of the three holder prefabs as a child of this object. The model
    /// transform controllers are fetched from it, and it is passed to the anatomy data manager as
    /// the parent for spawned parts.
    /// </summary>
    public Transform _ModelHolder { get; private set; }
    public QuizModules QuizModule { get; private set; }
    /// <summary>
    /// Never assigned in this class. Its current value is copied into the pivot controller once the
    /// PC or mobile interaction controller has initialized, so it must be set by then.
    /// </summary>
    public ModelTransformInteractionControllerNonVrBase ModelTransformInteractionControllerNonVrBase { get; set; }
    public QuizController _QuizController;
    public MenuUIController _MenuUIController;
    public QuizUIController _quizUIController;
    public QuizAnalyticsUIController _QuizAnalyticsUIController;
    public QuizSelectionController _QuizSelectionController;
    public SaveQuizHistoryXml _SaveHistoryXml;
    private PivotController _pivotController;
    public PivotController _PivotController => _pivotController;

    //Modules
    public GameObject _QuizCanvas;
    public GameObject _QuizCanvasVR;
    public GameObject _QuizCanvasPhone;

    /// <summary>
    /// Current stage of the quiz flow; it decides what ReturnSelection answers and whether spawned
    /// parts are cleared in SetQuizModule.
    /// </summary>
    public enum QuizModules
    {
        SelectQuiz, Exam, Result
    }

    #region Initialization

    /// <summary>
    /// Keeps the first instance as the singleton. A later duplicate destroys only this component,
    /// not its GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// parameters[0] must be the controller GameObject, or the cast throws. Most of the work is
    /// enlisted on CoroutineInvoker as Feature objects rather than run inline; only the setup
    /// before those calls happens directly in this coroutine.
    /// </summary>
    public IEnumerator InitializeFeature(Action<QuizModuleManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // The loading screen stays open until FinishLoading, the last enlisted step, closes it.
        LoadingUIManager.Instance.OpenLoadingScreen(true);
        // The canvas choice tests desktop or tablet, while the model holder choice below tests
        // desktop or WebGL. On a platform that matches none of these flags, no canvas is toggled.
        if (AppManager.Instance._IsVR)
        {
            _QuizCanvas.SetActive(false);
            _QuizCanvasVR.SetActive(true);
        }
        else if(AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _QuizCanvas.SetActive(true) ;
            _QuizCanvasVR.SetActive(false) ;
        }
        else if (AppManager.Instance._IsPhone)
        {
            _QuizCanvas.SetActive(false);
            _QuizCanvasVR.SetActive(false);
            _QuizCanvasPhone.SetActive(true);
        }
        _anatomyDataManager = AnatomyDataManager.Instance;
        _regionalManager = RegionalManager.Instance;
        _QuizController = QuizController.Instance;
        _quizUIController = QuizUIController.Instance;
        _MenuUIController = MenuUIController.Instance;
        _QuizAnalyticsUIController = QuizAnalyticsUIController.Instance;
        // Plain objects created fresh on each initialization, unlike the scene singletons fetched
        // above.
        _QuizSelectionController = new();
        _SaveHistoryXml = new();
        #region ModelHolder
        // Any platform that is neither VR, desktop nor WebGL gets the mobile holder.
        if (AppManager.Instance._IsVR)
        {
            _ModelHolder = Instantiate(_vrModelHolder, transform).transform;
        }
        else if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            _ModelHolder = Instantiate(_pcModelHolder, transform).transform;
        }
        else
        {
            _ModelHolder = Instantiate(_mobileModelHolder, transform).transform;
        }
        // Blocks model transform interaction while no anatomy systems are spawned. The lambda
        // reads the count each time it is called, so it follows later spawns and deletions.
        Func<bool> modelTransformInteractionFunc = () => _anatomyDataManager._SpawnedSystems.Count == 0;
        #endregion

        if (AppManager.Instance._IsVR)
        {
            // In VR, regional resets run ResetModelHolder. DestroyFeature clears this hook again.
            _regionalManager.ResetRegionalforVR = ResetRegionalforVR;
        }

        // Subscribing before the first load means every later primary-language change also reloads
        // the quiz; DestroyFeature unsubscribes.
        LanguagesController.Instance._SetPrimaryLanguage += ChangeQuizLang;
        ChangeQuizLang();

        #region Features
        _controller = (GameObject)parameters[0];
        // Pointer features differ by platform. PC and mobile both capture the pivot controller
        // through a callback, and AssignPartSelectionScript and the interaction-controller
        // callbacks below dereference it. VR never sets it.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<PcZoomController>().InitializeFeature()));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<Org_MouseInteractorController>().InitializeFeature((mouseController) =>
            {
                // Lets the mouse controller clear the current quiz part selection.
                mouseController.OnForceDeselect = QuizSelectablePart.DeselectSelectedPart;
            }, null)));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<PivotController>().InitializeFeature((pivotController) =>
            {
                _pivotController = pivotController;
            })));
        }
        else if (AppManager.Instance._IsMobile)
        {

            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<FeaturesInitializer>().InitializeFeature(),
                () =>
                {
                    // Done in the completion callback because the mobile interactor is looked up
                    // among the controller's children after the features initializer has run.
                    _controller.GetComponentInChildren<Org_MobileInteractorController>().OnForceDeselect = QuizSelectablePart.DeselectSelectedPart;
                }));
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<PivotController>().InitializeFeature((pivotController) =>
            {
                _pivotController = pivotController;
            })));
        }
        else if (AppManager.Instance._IsVR)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_controller.GetComponent<FeaturesInitializer>().InitializeFeature()));
        }
        // The model transform controller on the instantiated holder is chosen by the same flags as
        // the holder prefab, so the component requested matches the prefab that was used.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerPC>().InitializeFeature((interactionController) =>
            {
                interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
            }),
            () =>
            {
                // Copies the interaction controller reference into the pivot controller after this
                // feature completes; _pivotController was captured by the pivot feature enlisted
                // earlier.
                _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase;
            }));
        }
        else if (AppManager.Instance._IsVR)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().InitializeFeature((interactionController) =>
            {
                interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
            })));
        }
        else
        {
            // The mobile variant only wires the pivot controller; unlike PC and VR, it does not
            // assign _IsInteractionBlocked here.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerMobile>().InitializeFeature(() =>
            {
                _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase;
            })));
        }
        // The model holder is passed as parameters[0]. Every part the data manager creates then
        // goes through AssignPartSelectionScript via ActionOnNewPart.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_anatomyDataManager.InitializeFeature((dataManager) =>
        {
            dataManager.ActionOnNewPart = AssignPartSelectionScript;
        }, null, null, null, new object[] {_ModelHolder})));

        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_regionalManager.InitializeFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_QuizController.InitializeFeature()));
        if (AppManager.Instance._IsVR)
        {
            // Enlisted before the quiz UI controllers initialize, so the VR canvas already has its
            // world camera.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(SetVRUI()));
        }
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_quizUIController.InitializeFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_QuizAnalyticsUIController.InitializeFeature()));
        
        // The menu receives the module name and the RectTransform of whichever canvas was
        // activated above for this platform.
        if (MenuUIController.Instance != null)
        {
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(MenuUIController.Instance.InitializeFeature(null, null, null, null,
                    new object[] { AppManager.Instance._AppModule.ToString(), _QuizCanvas.GetComponent<RectTransform>() })));
            }
            else if (AppManager.Instance._IsVR)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(MenuUIController.Instance.InitializeFeature(null, null, null, null,
                    new object[] { AppManager.Instance._AppModule.ToString(), _QuizCanvasVR.GetComponent<RectTransform>() })));
            }
            else if(AppManager.Instance._IsPhone)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(MenuUIController.Instance.InitializeFeature(null, null, null, null,
                    new object[] { AppManager.Instance._AppModule.ToString(), _QuizCanvasPhone.GetComponent<RectTransform>() })));
            }
        }

        _QuizFadeController = new QuizFadeController();
        yield return _QuizFadeController;
        // The fade controller is given to the regional manager before its own initialization is
        // enlisted.
        _regionalManager.fadeController = _QuizFadeController;
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_QuizFadeController.InitializeFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(FinishLoading()));
        #endregion

        yield return null;
    }

    private IEnumerator SetVRUI()
    {

        // Camera.main is resolved when this step runs, so a camera tagged MainCamera must exist by
        // then.
        _QuizCanvasVR.GetComponent<Canvas>().worldCamera = Camera.main;

        yield return null;
    }

    /// <summary>
    /// Passing null clears the pivot's rotation target. This relies on _pivotController, which only
    /// PC and mobile set.
    /// </summary>
    public void NotifyPivotControllerOnEmptySelection()
    {
        _pivotController.DeselectTransformToRotateAround(null);
    }

    /// <summary>
    /// Parses the XML text into a new quiz object, and does all of it before the single yield.
    /// </summary>
    public IEnumerator LoadQuiz(string xmltext)
    {
        _quiz = new QuizXml.QuizXml();
        _quiz.LoadQuestionsXml(xmltext);
        Tester.PrintString("load quiz", "white");
        yield return null;
    }
    private IEnumerator FinishLoading()
    {
        LoadingUIManager.Instance.CloseLoadingScreen();
        ScreenTransitionUIManager.Instance.TurnScreenOn(1);
        yield return null;
    }
    /// <summary>
    /// Installed as ActionOnNewPart. ReturnSelection is assigned before Initialize runs, and the UI
    /// selection callback is assigned after it.
    /// </summary>
    private void AssignPartSelectionScript(GameObject gameObject, string id, PartState partState, bool isSubPart)
    {
        QuizSelectablePart selectablePartInterface = gameObject.AddComponent<QuizSelectablePart>();
        selectablePartInterface.ReturnSelection = ReturnSelection;
        selectablePartInterface.Initialize(id, partState, isSubPart);
        selectablePartInterface.OnSelectionChange = _quizUIController.UpdateUIOnSelection;
        // Pivot notifications are wired only off VR, which matches the platforms where
        // _pivotController is set.
        if (!AppManager.Instance._IsVR)
        {
            selectablePartInterface.OnSelectNotifyPivot += _pivotController.SelectTransformToRotateAround;
            selectablePartInterface.OnDeSelectNotifyPivot += _pivotController.DeselectTransformToRotateAround;
        }
    }

    /// <summary>
    /// Returns true in SelectQuiz and Result and false in Exam. For example, after
    /// SetQuizModule(Exam) every part's ReturnSelection returns false.
    /// </summary>
    bool ReturnSelection()
    {
        bool returnValue = false;
        if (QuizModule == QuizModules.SelectQuiz || QuizModule == QuizModules.Result)
        {
            returnValue = true;
        }
        return returnValue;
    }

    #endregion
    #region Exit
    /// <summary>
    /// Most steps are yielded directly, but the model transform controller's destruction is
    /// enlisted on the invoker instead of being awaited here.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        #region Features

        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            yield return _controller.GetComponent<PcZoomController>().DestroyFeature();
            yield return _controller.GetComponent<Org_MouseInteractorController>().DestroyFeature();
        }

        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerPC>().DestroyFeature()));
        }
        else if (AppManager.Instance._IsVR)
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().DestroyFeature()));
        }
        else
        {
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_ModelHolder.GetComponent<ModelTransformInteractionControllerMobile>().DestroyFeature()));
        }

        LanguagesController.Instance._SetPrimaryLanguage -= ChangeQuizLang;
        if (MenuUIController.Instance != null)
        {
            
            yield return MenuUIController.Instance.DestroyFeature(onComplete, onSuccess, onError);
            
        }

        if (AppManager.Instance._IsVR)
        {
            _regionalManager.ResetRegionalforVR = null;
        }

        yield return _QuizFadeController.DestroyFeature();

        yield return _QuizController.DestroyFeature();

        yield return _quizUIController.DestroyFeature();

        yield return _QuizAnalyticsUIController.DestroyFeature();

        // Clears the quiz panels registered with the theme manager.
        yield return _quizUIController._QuizRefs.DestroyFeature();
        yield return _regionalManager.DestroyFeature();
        yield return _anatomyDataManager.DestroyFeature();
        // Nulled only after both managers have finished their own DestroyFeature.
        _regionalManager = null;
        _anatomyDataManager = null;
        #endregion

        // The singleton is cleared before the whole GameObject is destroyed, so a later instance
        // can register in Awake.
        Instance = null;
        Destroy(this.gameObject);

        yield return null;
    }

    #endregion

    //Main Functions
    #region Regional
    public void SpawnRegional(string regionalId, Action oncomplete = null)
    {
        // The loading screen stays up until the regional manager calls back. oncomplete runs
        // before the screen is hidden.
        LoadingUIManager.Instance.EnableLoadingScreen(true);
        _regionalManager.SpawnNewRegionalById(regionalId, () =>
        {
            oncomplete?.Invoke();
            LoadingUIManager.Instance.EnableLoadingScreen(false);
        });
    }
    public void ResetRegionalforVR()
    {
        ResetModelHolder();
    }
    public void ResetModelHolder()
    {
        // Three lerps start at once, each over one second: world position to the origin, world
        // rotation to identity, and local scale to one.
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpWorldPosition(_ModelHolder.transform, Vector3.zero, 1.0f));
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpWorldRotation(_ModelHolder.transform, Quaternion.identity, 1.0f));
        // localScale is a Vector3 struct, so the starting scale is captured here. The camera reset
        // sits inside the scale callback and runs every time that callback is invoked.
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_ModelHolder.transform.localScale, Vector3.one, 1.0f, (scale) =>
        {
            _ModelHolder.transform.localScale = scale;
            if (!AppManager.Instance._IsVR)
            {
                CameraController.s_Instance.ResetCamera(false);
            }
        }));
    }
    #endregion
    public void ChangeQuizLang()
    {
        // Runs the load through the invoker's sequence. It is called once during initialization
        // and again on every primary-language change.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ChangeQuizLanguage()));
    }

    private IEnumerator ChangeQuizLanguage()
    {
        // HasQuiz 0 goes straight to English. A positive value looks for the language's own file
        // and falls back to English if it is missing. A negative value loads nothing and keeps the
        // current quiz.
        if (LanguagesController.Instance._SelectedLanguage.HasQuiz == 0)
        {
            yield return SetEnglishLang();
        }
        else if (LanguagesController.Instance._SelectedLanguage.HasQuiz > 0)
        {
            // Path.Combine with one argument returns the concatenated string unchanged. For
            // example, a language named German gives persistentDataPath + "/German.xml".
            string _path = Path.Combine(Application.persistentDataPath + "/" + LanguagesController.Instance._SelectedLanguage.LanguageName + ".xml");
            if (File.Exists(_path))
            {
                var _xml = File.ReadAllText(_path);
                Tester.PrintString(LanguagesController.Instance._SelectedLanguage.LanguageName);
                yield return LoadQuiz(_xml);
            }
            else
            {
                yield return SetEnglishLang();
            }
        }
    }

    /// <summary>
    /// Prefers English.xml in persistent data over the bundled English TextAsset. If neither
    /// exists, _quiz keeps its previous value.
    /// </summary>
    public IEnumerator SetEnglishLang()
    {
        string _path = Path.Combine(Application.persistentDataPath + "/" + "English" + ".xml");
        if (File.Exists(_path))
        {
            var _xml = File.ReadAllText(_path);
            Tester.PrintString("English, AppData");
            yield return LoadQuiz(_xml);
        }
        else if (Resources.Load<TextAsset>("English") != null)
        {
            string _text = Resources.Load<TextAsset>("English").text;
            Tester.PrintString("English, Resources");
            yield return LoadQuiz(_text);
        }
    }

    /// <summary>
    /// Entering SelectQuiz or Result deletes the cached spawned parts; entering Exam leaves them in
    /// place.
    /// </summary>
    public void SetQuizModule(QuizModules quizModule)
    {
        QuizModule = quizModule;
        if (QuizModule == QuizModules.SelectQuiz || QuizModule == QuizModules.Result)
        {
            _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
        }
    }
}
