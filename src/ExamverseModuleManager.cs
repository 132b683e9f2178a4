/*
 * Runs the exam module inside the app. InitializeFeature creates the model holder and canvas for
 * the current platform, then starts the input, pivot, anatomy, regional, feature-mapping and UI
 * subsystems one after another before listing quizzes from the server. A quiz is downloaded with
 * its question list and files, encrypted and saved as a local asset file, and tracked by quiz id
 * in _downloadedQuizzes. Starting a quiz loads that file, asks the server for permission when the
 * user cannot create questions, and hands the questions to QuestionsController, which calls
 * SetUpQuestion on each move. Submitting queues the questions, posts each answer and then posts
 * the submit request, while DestroyFeature tears the subsystems down and clears the shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using LanteMex.Utilities.Web;

/// <summary>
/// InitializeFeature must have finished before any public method is called, because _questions,
/// _fetchedQuestions, _downloadedQuizzes and the UI controller are only created there.
/// </summary>
public class ExamverseModuleManager : MonoBehaviour, IFeature<ExamverseModuleManager>
{
    /// <summary>
    /// Member names are compared with the stimulus_type string through nameof. Only image has a
    /// case in TaskDownloadQuiz, so stimuli of any other type are not fetched.
    /// </summary>
    public enum _StimulusType
    {
        image,
        video
    }

    /// <summary>
    /// Drives the order of questions during a quiz. It is null again after DestroyFeature.
    /// </summary>
    private QuestionsController<QuestionData> _questions;
    /// <summary>
    /// Answers still waiting to be posted. RegisterSubmitQuestions fills it and each successful
    /// post removes its entry, so a later retry resends only the answers that failed.
    /// </summary>
    private List<QuestionData> _questionDataToPost = new List<QuestionData>();
    private Dictionary<string, List<QuestionData>> _questionsPendingForPostDict = new Dictionary<string, List<QuestionData>>();

    /// <summary>
    /// Quizzes from the latest list request, keyed by assessment_id. TaskDownloadQuiz takes the
    /// quiz metadata from here, so a quiz has to appear in the latest refresh before it can be
    /// downloaded.
    /// </summary>
    private Dictionary<int, QuizData> _fetchedQuestions;
    /// <summary>
    /// Local quiz files keyed by the id read back from their metadata. LoadDownLoadedQuizzes builds
    /// it, and SaveQuizToDrive and DeleteLocalQuiz keep it in step with the stored files.
    /// </summary>
    private Dictionary<int, AssetFile> _downloadedQuizzes;
    /// <summary>
    /// The quiz in progress. The answer and submit URLs read its assessment_id, so posting needs a
    /// quiz that has been started.
    /// </summary>
    private QuizFileData _selectedQuiz;

    /// <summary>
    /// Makes RegisterSubmitQuestions queue the questions only once per run of a quiz. TaskStartQuiz
    /// sets it back to false.
    /// </summary>
    private bool _register;

    /// <summary>
    /// Read in the desktop and tablet initialization callbacks and handed to the pivot controller.
    /// Tablet teardown sets it to null.
    /// </summary>
    public ModelTransformInteractionControllerNonVrBase ModelTransformInteractionControllerNonVrBase { get; set; }

    public AnatomyDataManager _AnatomyDataManager { get { return _anatomyDataManager; } }

    /// <summary>
    /// One holder prefab and one canvas prefab are picked per platform. The tablet layout reuses
    /// the PC canvas.
    /// </summary>
    [SerializeField] private GameObject _pcModelHolder;
    [SerializeField] private GameObject _vrModelHolder;
    [SerializeField] private GameObject _mobileModelHolder;
    [SerializeField] private GameObject _pcCanvas;
    [SerializeField] private GameObject _vrCanvas;
    /// <summary>
    /// Instantiated as a child of this object, so destroying this object also removes it.
    /// </summary>
    private Transform _modelHolder;
    private GameObject _currentCanvas;
    /// <summary>
    /// The GameObject passed as parameters[0] to InitializeFeature. The platform controllers are
    /// fetched from its components.
    /// </summary>
    private GameObject _controller;

    //groups
    private AnatomyDataManager _anatomyDataManager;
    private PivotController _pivotController;
    private RegionalManager _regionalManager;
    private FeatureMappingManager _featureMappingManager;
    private ExamVerseUIController _examUIController;

    [HideInInspector] public ExamVerseAppQuestionController _ExamVerseAppQuestionController;
    [HideInInspector] public MenuUIController _MenuUIController;

    /// <summary>
    /// Copied from AppManager at initialization. It selects the admin or user quiz endpoints and
    /// decides whether a start needs server permission.
    /// </summary>
    private bool _examVerseCanCreateQuestion;
    /// <summary>
    /// Counts failed submit attempts and is passed to the submit error callback. It is reset each
    /// time a quiz start completes.
    /// </summary>
    private int _tries;

    /// <summary>
    /// parameters[0] must be the controller GameObject. One of the desktop, VR or tablet flags must
    /// be set, or no canvas is created for the GetComponent call that follows. Each subsystem is
    /// awaited before the next one starts, because later steps read values set in earlier
    /// callbacks, such as _pivotController.
    /// </summary>
    public IEnumerator InitializeFeature(Action<ExamverseModuleManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        LoadingUIManager.Instance.OpenLoadingScreen();

        _anatomyDataManager             = AnatomyDataManager.Instance;
        _regionalManager                = RegionalManager.Instance;
        _featureMappingManager          = FeatureMappingManager.Instance;

        _examVerseCanCreateQuestion = AppManager.Instance._ExamverseCanCreateQuestion;

        if (AppManager.Instance._IsDesktop)
        {
            _modelHolder = Instantiate(_pcModelHolder, transform).transform;
            _currentCanvas = Instantiate(_pcCanvas);
        }
        else if (AppManager.Instance._IsVR)
        {
            _modelHolder = Instantiate(_vrModelHolder, transform).transform;
            _currentCanvas = Instantiate(_vrCanvas);
        }
        else if (AppManager.Instance._IsTablet)
        {
            _modelHolder = Instantiate(_mobileModelHolder, transform).transform;
            _currentCanvas = Instantiate(_pcCanvas);
        }

        _examUIController = _currentCanvas.GetComponent<ExamVerseUIController>();
        _questions = new QuestionsController<QuestionData>();
        _fetchedQuestions = new Dictionary<int, QuizData>();
        _controller = (GameObject)parameters[0];
        _ExamVerseAppQuestionController = new ExamVerseAppQuestionController();

        // Evaluated on each check rather than once, so model interaction stays blocked for as long
        // as no anatomy system has been spawned.
        Func<bool> modelTransformInteractionFunc = () => _anatomyDataManager._SpawnedSystems.Count == 0;

        if (AppManager.Instance._IsDesktop)
        {
            yield return _controller.GetComponent<PcZoomController>().InitializeFeature();
            yield return _controller.GetComponent<Org_MouseInteractorController>().InitializeFeature((Org_MouseInteractorController mouseController)=> 
            {
                // A forced deselect from mouse input also clears the part currently selected in
                // the quiz.
                mouseController.OnForceDeselect = () => QuizSelectablePart.DeselectSelectedPart();
            });
            yield return _controller.GetComponent<PivotController>().InitializeFeature((PivotController pivotController) => { _pivotController = pivotController; });
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerPC>().InitializeFeature((ModelTransformInteractionControllerPC interactionController) => 
            {
                interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
            }, 
            () => 
            {
                // Runs after the pivot controller was stored by the previous step, so the non-VR
                // interaction controller can be attached to it.
                _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase;
            });
        }
        else if (AppManager.Instance._IsVR)
        {
            yield return _controller.GetComponent<FeaturesInitializer>().InitializeFeature();
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerVR>().InitializeFeature((ModelTransformInteractionControllerVR interactionController) =>
            {
                 interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
            });
            yield return SetVRUI();

            // In VR a regional reset smoothly returns the model holder to the origin through
            // ResetModelHolder. DestroyFeature removes this hook.
            _regionalManager.ResetRegionalforVR = new System.Action(ResetModelHolder);
        }
        else if (AppManager.Instance._IsTablet)
        {
            yield return _controller.GetComponent<FeaturesInitializer>().InitializeFeature(() =>
            {
                _controller.GetComponentInChildren<Org_MobileInteractorController>().OnForceDeselect = () => QuizSelectablePart.DeselectSelectedPart();
            });
            yield return _controller.GetComponent<PivotController>().InitializeFeature((PivotController pivotController) => { _pivotController = pivotController; });
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerMobile>().InitializeFeature(() =>
            {
                _pivotController._interactionControllerNonVrBase = ModelTransformInteractionControllerNonVrBase;
            });
        }


        // Must come before the anatomy manager starts, whose new-part hook points at this
        // controller. On VR _pivotController is never assigned here, so it is passed as null.
        yield return _ExamVerseAppQuestionController.Initialize(_anatomyDataManager, _regionalManager, _featureMappingManager, _pivotController,_examUIController, _modelHolder, AppManager.Instance._IsVR);

        yield return _anatomyDataManager.InitializeFeature((AnatomyDataManager dataManager)=> 
        {
            // Each part the anatomy manager spawns gets the quiz part-selection script.
            dataManager.ActionOnNewPart = _ExamVerseAppQuestionController.AssignPartSelectionScript;
        },
        null, null, null, new object[]{ _modelHolder});

        yield return _regionalManager.InitializeFeature();

        // Feature mapping starts without a systems manager, selection controller, hover callbacks
        // or label callbacks.
        yield return _featureMappingManager.InitializeFeature(new FeatureMappingManager.FeatureMappingDepedencies
        {
            _AnatomyDataManager = _anatomyDataManager,
            _RegionalManager = _regionalManager,
            _SystemsManager = null,
            _AnatomyModuleManager = null,
            _HasSelectionController = false,
            OnHoverEnter = null,
            OnHoverExit = null,
            CreateLabel = null,
            DestroyLabel = null 
        });

        // The menu is optional. When present, it receives the module name and the exam canvas
        // RectTransform.
        if(MenuUIController.Instance != null)
        {
            yield return MenuUIController.Instance.InitializeFeature(null, null, null, null, 
            new object[]{AppManager.Instance._AppModule.ToString(), _examUIController.gameObject.GetComponent<RectTransform>()});
            _MenuUIController = MenuUIController.Instance;
        }

        yield return _examUIController.InitializeFeature(null, null, null, null, new object[]{_examVerseCanCreateQuestion});

        // Local quizzes must be loaded before the refresh, because the offline error path of
        // RefreshQuizzes lists _downloadedQuizzes.
        LoadDownLoadedQuizzes();
        RefreshQuizzes();

        // RefreshQuizzes runs as a background task, so the loading screen closes after the request
        // is started, not after the list arrives.
        LoadingUIManager.Instance.CloseLoadingScreen();
        ScreenTransitionUIManager.Instance.TurnScreenOn(1);

        yield return null;
    }

    /// <summary>
    /// Only the menu controller receives the callbacks. Platform parts are torn down in nearly the
    /// reverse order of their setup, then every cached collection and reference is cleared.
    /// Clearing _downloadedQuizzes and _fetchedQuestions needs a completed InitializeFeature.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return _anatomyDataManager.DestroyFeature();
        yield return _regionalManager.DestroyFeature();
        yield return _featureMappingManager.DestroyFeature();

        yield return _ExamVerseAppQuestionController.Destroy();
        yield return _examUIController.DestroyFeature();
        
        if (MenuUIController.Instance != null)
        {
            yield return MenuUIController.Instance.DestroyFeature(onComplete, onSuccess, onError);
        }

        if (AppManager.Instance._IsDesktop)
        {
            yield return _controller.GetComponent<PcZoomController>().DestroyFeature();
            yield return _controller.GetComponent<Org_MouseInteractorController>().DestroyFeature();
            yield return _controller.GetComponent<PivotController>().DestroyFeature();
            _pivotController = null;
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerPC>().DestroyFeature();
        }
        else if (AppManager.Instance._IsVR)
        {
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerVR>().DestroyFeature();
            yield return _controller.GetComponent<FeaturesInitializer>().DestroyFeature();
            _regionalManager.ResetRegionalforVR = null;
        }
        else if (AppManager.Instance._IsTablet)
        {
            yield return _modelHolder.GetComponent<ModelTransformInteractionControllerMobile>().DestroyFeature();
            ModelTransformInteractionControllerNonVrBase = null;
            yield return _controller.GetComponent<FeaturesInitializer>().DestroyFeature();
            yield return _controller.GetComponent<PivotController>().DestroyFeature();
            _pivotController = null;
        }

        _questions = null;
        _fetchedQuestions.Clear();
        _questionDataToPost.Clear();
        _questionsPendingForPostDict.Clear();
        _downloadedQuizzes.Clear();
        _selectedQuiz = null;
        _register = false;
        _ExamVerseAppQuestionController = null;
        _examUIController = null;
        _anatomyDataManager = null;
        _regionalManager = null;
        _featureMappingManager = null;
        _pivotController = null;

        // The model holder goes with this object as its child. The canvas was instantiated at the
        // scene root and needs its own Destroy call.
        Destroy(gameObject);
        Destroy(_currentCanvas);

        yield return null;
    }



    /// <summary>
    /// Sets Camera.main as the world camera of the VR canvas.
    /// </summary>
    private IEnumerator SetVRUI()
    {
        _currentCanvas.GetComponent<Canvas>().worldCamera = Camera.main;

        yield return null;
    }

    /// <summary>
    /// Only the fetched-quiz cache is cleared before the request. Users who can create questions
    /// get the admin endpoint prefix. A repeated assessment_id is logged and skipped, so the first
    /// entry with that id is the one shown.
    /// </summary>
    public void RefreshQuizzes(Action onComplete = null)
    {
        _fetchedQuestions.Clear();

        string prefix = _examVerseCanCreateQuestion ? "https://exam-api.example/api/examverse/admin/quizzes/" : "https://exam-api.example/api/examverse/quizzes/";

        // The last lambda is the callback passed to TaskInvoker, and it is the only place the
        // caller's onComplete runs.
        TaskInvoker.RunTask(TaskListQuizzes(prefix,
           (QuizData[] quizdata) =>
           {
               foreach (QuizData q in quizdata)
               {
                   if (_fetchedQuestions.ContainsKey(q.assessment_id) == false)
                   {
                       _fetchedQuestions.Add(q.assessment_id, q);
                       _examUIController._CreateExamVerseItem?.Invoke(q.assessment_id, q.is_practice, q);
                   }
                   else
                   {
                       Tester.Error($"{q.assessment_id}", "red");
                   }
               }

               _examUIController._SortAssessmentItems?.Invoke();
               _examUIController._EnableNoInternetText?.Invoke(false);
           },
           (string error) =>
           {
               _examUIController._EnableNoInternetText?.Invoke(true);
               Tester.Error(error, "red");

               // With no connection, only downloaded quizzes are listed, with their stored quiz data.
               foreach (int id in _downloadedQuizzes.Keys)
               {
                   // LoadQuiz decrypts and parses each stored file, so this loop reads every
                   // downloaded quiz from storage.
                   QuizData quizData = LoadQuiz(id)._QuizData;
                   _examUIController._CreateExamVerseItem?.Invoke(id, quizData.is_practice, quizData);
               }

               _examUIController._SortAssessmentItems?.Invoke();
           },
           null),
        () =>
        {
            onComplete?.Invoke();
        });
    }

    /// <summary>
    /// Each file's metadata is decrypted and parsed as the quiz id. A file whose metadata cannot be
    /// decrypted or parsed, or whose id is already in the dictionary, throws inside the try and is
    /// skipped.
    /// </summary>
    private void LoadDownLoadedQuizzes()
    {
        _downloadedQuizzes = new Dictionary<int, AssetFile>();

        foreach (AssetFile file in AppManager.Instance._UserAssetsManager.EnumarateLocalFilesByType("examverse"))
        {
            try
            {
                _downloadedQuizzes.Add(int.Parse(Cryptor.Decrypt(file.GetMetaDataString())), file);
            }
            catch
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Answers from the in-memory dictionary only. The local files are not scanned again.
    /// </summary>
    public bool IsQuizDownloaded(int id)
    {
        bool _downloaded = false;

        if (_downloadedQuizzes.ContainsKey(id))
        {
            _downloaded = true;
        }
        else
        {
            _downloaded = false;
        }

        return _downloaded;
    }

    /// <summary>
    /// Does nothing for an id that is not downloaded. Otherwise it deletes the file by its stored
    /// name under the "examverse" type and drops the entry.
    /// </summary>
    private void DeleteLocalQuiz(int quizID)
    {
        if (_downloadedQuizzes.ContainsKey(quizID))
        {
            AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(_downloadedQuizzes[quizID]._Name, "examverse");
            _downloadedQuizzes.Remove(quizID);
        }
    }

    /// <summary>
    /// The URL is the prefix, the login email and a query string. The user form adds an "/app"
    /// segment first, giving {prefix}{email}/app?per_page=1000&amp;page=1. Only the first page of
    /// up to 1000 quizzes is requested.
    /// </summary>
    private async Task TaskListQuizzes(string prefix, Action<QuizData[]> onSuccess, Action<string> onError, Action onComplete = null)
    {
        string examverseClass = _examVerseCanCreateQuestion ? "?per_page=1000&page=1" : "/app?per_page=1000&page=1";

        await WebUtilities.AsyncMakeGetDataRequest<ResponseBody<PagedData<QuizData>>>(
            $"{prefix}{AppManager.Instance._LoginManager.Email}{examverseClass}",
            (ResponseBody<PagedData<QuizData>> responce) =>
            {
                // The response nests the quiz array twice: body data, then paged data.
                onSuccess?.Invoke(responce.data.data);
            },
            onError, onComplete);
    }

    /// <summary>
    /// Throws a KeyNotFoundException for an id that is not in _downloadedQuizzes. The file is
    /// decrypted and parsed again on every call.
    /// </summary>
    private QuizFileData LoadQuiz(int quizID)
    {
        return JsonUtility.FromJson<QuizFileData>(Cryptor.Decrypt(_downloadedQuizzes[quizID].GetFileString()));
    }

    /// <summary>
    /// Deleting any old copy first keeps the later Add from failing on an existing key. The file
    /// name is a random 64-character string with '/' replaced by 'A', so it holds no path
    /// separator. The encrypted id goes into the metadata so LoadDownLoadedQuizzes can map the file
    /// back to its quiz.
    /// </summary>
    private void SaveQuizToDrive(int quizID, QuizFileData quizFileData)
    {
        DeleteLocalQuiz(quizID);
        AppManager.Instance._UserAssetsManager.AddLocalAssetFile(out AssetFile asset, Cryptor.GetRandomString(64).Replace('/', 'A'),
                                                                "examverse",
                                                                Cryptor.Encrypt(JsonUtility.ToJson(quizFileData)),
                                                                Cryptor.Encrypt(quizID.ToString()),
                                                                null);
        _downloadedQuizzes.Add(quizID, asset);
    }


    private async Task TaskDownLoadQuizById(string id, Action<QuestionData[]> onSuccess, Action<string> onError, Action onComplete)
    {
        await WebUtilities.AsyncMakeGetDataRequest<ResponseBody<QuestionsFromRequest>>(
            $"https://exam-api.example/api/examverse/quizzes/{AppManager.Instance._LoginManager.Email}/fetch/{id}",
            (ResponseBody<QuestionsFromRequest> questiondata) =>
            {
                onSuccess?.Invoke(questiondata.data.data);
            },
            onError,
            onComplete);
    }

    /// <summary>
    /// Works in three stages: question details, image stimuli, then app question files. Each stage
    /// that fails calls onError and onComplete and returns, and nothing is saved unless every stage
    /// succeeds. The quiz id must be in _fetchedQuestions for the details callback to find its
    /// metadata.
    /// </summary>
    private async Task TaskDownloadQuiz(int quizID, Action onSuccess, Action<string> onError, Action onComplete)
    {
        bool somethingWentWrong = false;
        string errorMessage = "";
        QuizFileData quizFileData = null;

        #region Details
        await TaskDownLoadQuizById(quizID.ToString(), (QuestionData[] questions) =>
        {
            quizFileData = new QuizFileData();
            quizFileData._QuizData = _fetchedQuestions[quizID];
            quizFileData._QuestionDataArray = questions;
        },
        (string error) =>
        {
            Tester.PrintString("Error download");
            errorMessage = error;
            somethingWentWrong = true;
        },
        () => { onComplete?.Invoke(); });

        // A failed request or a success callback that never ran both leave quizFileData null or
        // flag an error, and either one stops the download.
        if (somethingWentWrong || quizFileData == null)
        {
            onError?.Invoke(errorMessage);
            onComplete?.Invoke();
            return;
        }

        // A quiz that came back with no questions is reported with a translated message and is not
        // saved.
        if (quizFileData.HasQuestions() == false)
        {
            onError?.Invoke(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0529"));
            onComplete?.Invoke();
            Tester.Error("Failed at quiz details fetch", "red");
            return;
        }

        #endregion

        #region Downloading stimuli
        foreach (QuestionData data in quizFileData._QuestionDataArray)
        {
            if (data.HasStimulus)
            {
                switch (data.stimulus_type)
                {
                    case nameof(_StimulusType.image):
                        // Downloads run one at a time. A failed file does not stop the loop, but
                        // the whole download is rejected after it.
                        await WebUtilities.AsyncGetFileBytes(data.stimulus_url,
                            onSuccess: (byte[] bytes) => { quizFileData.AddStimulusFile(data.id, bytes); },
                            onError: (string error) =>
                            {
                                errorMessage = error;
                                somethingWentWrong = true;
                            },
                            onComplete: null, null);
                        break;
                }
            }
        }

        if (somethingWentWrong)
        {
            onError?.Invoke(errorMessage);
            onComplete?.Invoke();
            Tester.Error("Failed at downloading stimuli", "red");
            return;
        }
        #endregion

        #region Downloading question files

        foreach (QuestionData data in quizFileData._QuestionDataArray)
        {
            if (data.IsAppQuestion)
            {
                // App questions fetch their file from the asset host by the file_data name and
                // store it keyed by question id, like the stimuli.
                await WebUtilities.AsyncGetFileBytes("https://assets.exam-api.example/files/examverse_files/" + data.app_assessment_item.file_data,
                    onSuccess: (byte[] bytes) => { quizFileData.AddStimulusFile(data.id, bytes); },
                    onError: (string error) => {
                        errorMessage = error;
                        somethingWentWrong = true;
                    },
                    onComplete: null, null);
            }
        }

        if (somethingWentWrong)
        {
            onError?.Invoke(errorMessage);
            onComplete?.Invoke();
            Tester.Error("Failed at downloading question scene", "red");
            return;
        }

        #endregion

        // Reached only when all three stages succeeded, so a partial quiz is never written to
        // storage.
        SaveQuizToDrive(quizID, quizFileData);

        onSuccess?.Invoke();
        onComplete?.Invoke();
    }

    /// <summary>
    /// Downloads the quiz first when it is not stored locally. The download error is sent to
    /// onError right away, so the later failure check only completes and returns.
    /// </summary>
    private async Task TaskStartQuiz(int quizID, Action<string> onSuccess, Action<string> onError, Action onComplete)
    {
        bool somethingWentWrong = false;
        string errorMessage = "";

        if (_downloadedQuizzes.ContainsKey(quizID) == false)
        {
            await TaskDownloadQuiz(
                quizID,
                null,
                (string error) =>
                {
                    errorMessage = error;
                    somethingWentWrong = true;
                    onError?.Invoke(errorMessage);
                },
                null);
            Tester.Log("Downloaded");
        }
        else
        {
            Tester.Log("Loaded");
        }

        if (somethingWentWrong)
        {
            onComplete?.Invoke();
            return;
        }

        // Rechecks the stored file, which covers quizzes that were saved earlier and not just
        // downloaded.
        if (LoadQuiz(quizID).HasQuestions() == false)
        {
            onError?.Invoke(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0529"));
            onComplete?.Invoke();
            return;
        }


        // Learners must get permission from the server, and onSuccess receives the remaining time
        // it returns. Users who can create questions skip the request and get the literal "time".
        if (_examVerseCanCreateQuestion == false)
        {
            await RequestPermissionToStartQuiz(quizID,
            (string validTime) =>
            {
                onSuccess?.Invoke(validTime);
            },
            (string error) =>
            {
                errorMessage = error;
                somethingWentWrong = true;
            }
            );

            if (somethingWentWrong)
            {
                onError?.Invoke(errorMessage);
                onComplete?.Invoke();
                Tester.Log($"Not allowed because: {errorMessage}");
                return;
            }
        }
        else
        {
            onSuccess?.Invoke("time");
        }

        // onSuccess has already run at this point. The quiz state is reset and the quiz is loaded
        // afterwards, and SetUpQuestion is handed over as the callback that builds each question
        // shown.
        _register = false;
        _questionDataToPost.Clear();
        _selectedQuiz = LoadQuiz(quizID);
        _questions.CreateAndStart(_selectedQuiz.SegregateQuestions(), SetUpQuestion);
        onComplete?.Invoke();
    }

    /// <summary>
    /// Posts to the quiz's enter endpoint. On success it passes on remaining_time, and on rejection
    /// it passes the server's message.
    /// </summary>
    private async Task RequestPermissionToStartQuiz(int quizID, Action<string> onSuccess, Action<string> onError)
    {
        await WebUtilities.AsyncMakePostRequest<StartQuizData>(
                        $"https://exam-api.example/api/examverse/quizzes/{AppManager.Instance._LoginManager.Email}/assessment/{quizID}/enter",
                        (ResponseBody<StartQuizData> sucessResponce) =>
                        {
                            onSuccess?.Invoke(sucessResponce.data.remaining_time);
                        },
                        (ResponseBody<StartQuizData> errorResponce) =>
                        {
                            onError?.Invoke(errorResponce.message);
                        },
                        null, null);     
    }

    /// <summary>
    /// Every completion resets _tries, whether the start succeeded or failed.
    /// </summary>
    public void StartQuizListener(int quizID, Action<string> onSuccess, Action<string> onError, Action onComplete = null)
    {
        TaskInvoker.RunTask(
            TaskStartQuiz(quizID, onSuccess, onError,
            () =>
            {
                _tries = 0;
                Tester.PrintString("OnComplete");
                onComplete?.Invoke();
            }
            ));
    }

    public void DownloadListener(int quizID, Action onSuccess, Action onComplete, Action<string> onError)
    {
        TaskInvoker.RunTask(
            TaskDownloadQuiz(quizID, onSuccess,
                (string error) =>
                {
                    Tester.Error(error);
                    onError?.Invoke(error);
                },
                () => { onComplete?.Invoke(); }
            ));
    }

    #region Question and Answer Handling
    public void NextQuestion()
    {
        _questions.NextQuestion(SetUpQuestion);
    }

    public void PreviousQuestion()
    {
        _questions.PreviousQuestion(SetUpQuestion);
    }

    /// <summary>
    /// Needs a started quiz. A quiz that is not a practice quiz (is_practice 0) loses its local
    /// copy and has to be downloaded again, while practice quizzes stay stored.
    /// </summary>
    public void FinishQuiz()
    {
        _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
        _featureMappingManager.DeleteAllFeatureMaps();

        if (_selectedQuiz._QuizData.is_practice == 0)
        {
            DeleteLocalQuiz(_selectedQuiz._QuizData.assessment_id);
        }

        _selectedQuiz = null;
        RefreshQuizzes();
    }

    /// <summary>
    /// Clears the scene, queues the answers once, then posts them and the submission in that order.
    /// </summary>
    public async Task SubmitQuizTest(Action onSuccess, Action<string, int> onError, Action onComplete = null)
    {
        _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
        _featureMappingManager.DeleteAllFeatureMaps();

        await RegisterSubmitQuestions();
        await PostQuizAsCompleted(onSuccess, onError, onComplete);
    }

    /// <summary>
    /// Only the first call of a quiz run queues the questions. Later calls, such as retries, leave
    /// the list as the previous posts left it. Each call then awaits a 10 ms delay before
    /// returning.
    /// </summary>
    public async Task RegisterSubmitQuestions()
    {
        if (_register == false)
        {
            foreach (QuestionData data in _questions.GetQuestions())
            {
                AddToPendingPostList(data);
            }

            _register = true;
        }

        await Task.Delay(10);
        return;
    }

    /// <summary>
    /// Walks the list from the end because each successful post removes its entry during the loop,
    /// and a backward index stays valid after a removal. For example, with three queued answers
    /// where the middle one fails, indexes 2 and 0 are removed, one answer remains, _tries becomes
    /// 1 and the error is reported.
    /// </summary>
    private async Task<bool> PostQuizAsCompleted(Action onSuccess = null, Action<string, int> onError = null, Action onComplete = null)
    {
        bool somethingWentWrong = false;
        string errorMessage = "";


        for (int i = _questionDataToPost.Count-1; i >= 0; i--)
        {
            // PostAnswerForQuestion returns true when the post failed.
            if (await PostAnswerForQuestion(_questionDataToPost[i], (string error) => { errorMessage = error; }))
            {
                somethingWentWrong = true;
            }
        }

        // The quiz is submitted as completed only once every answer has been posted.
        if (somethingWentWrong)
        {
            _tries++;
            onError?.Invoke(errorMessage, _tries);
            onComplete?.Invoke();
            return false;
        }

        await Task.Delay(100);
        // The submit request carries an empty form. The quiz id in the URL is all it sends.
        await WebUtilities.AsyncMakeGenericPostRequest<GenericResponceData>(
             $"https://exam-api.example/api/examverse/quizzes/{AppManager.Instance._LoginManager.Email}/assessment/{_selectedQuiz._QuizData.assessment_id}/submit",
             new WWWForm(),
          (GenericResponceData success) =>
          {
              Tester.Log($"{_selectedQuiz._QuizData.assessment_id} registered successfully");
              onSuccess?.Invoke();
          },
          (string error) =>
         {
             _tries++;
             errorMessage = error;
             somethingWentWrong = true;
             Tester.Error(errorMessage);
             onError?.Invoke(error, _tries);
         }, () => { onComplete?.Invoke(); });

        onComplete?.Invoke();

        return false;
    }

    /// <summary>
    /// The result is true on failure, not on success. Each post waits 100 ms first, so n answers
    /// take at least n times 100 ms. The URL and form data are logged after the request.
    /// </summary>
    private async Task<bool> PostAnswerForQuestion(QuestionData question, Action<string> onError = null)
    {
        bool somethingWentWrong = false;
        string errorMessage = "";
        await Task.Delay(100);
        await WebUtilities.AsyncMakeGenericPostRequest<GenericResponceData>(
             $"https://exam-api.example/api/examverse/quizzes/{AppManager.Instance._LoginManager.Email}/{_selectedQuiz._QuizData.assessment_id}/question/{question.id}/answer",
             question.ToWWWForm(),
              (GenericResponceData success) =>
              {
                  Tester.Log($"{question.id} uploaded successfully and removed from questionsDataToPost");
                  RemoveFromPendingPostList(question);
              },
            (string error) =>
            {
                errorMessage = error;
                somethingWentWrong = true;
                Tester.Error(errorMessage);
                onError?.Invoke(error);
            }, () =>
            {
            });

        Tester.Log("Post "+ $"https://exam-api.example/api/examverse/quizzes/{AppManager.Instance._LoginManager.Email}/{_selectedQuiz._QuizData.assessment_id}/question/{question.id}/answer");
        question.PrintFormData();
        return somethingWentWrong;
    }

    /// <summary>
    /// Both branches clear the spawned parts and feature maps before building the next question.
    /// For "Anatomy 3D" the value is cast to AppQuestionData, and the options are created only
    /// after its scene has loaded. When the scene XML is null, no option item is created.
    /// </summary>
    private void SetUpQuestion(QuestionElement<QuestionData> questionData)
    {
        if (questionData._Value.question_type == "Anatomy 3D")
        {
            _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
            _featureMappingManager.DeleteAllFeatureMaps();

            if (((AppQuestionData)questionData._Value).GetScene()._SceneXml != null)
            {
                _ExamVerseAppQuestionController.LoadSceneData((AppQuestionData)questionData._Value, () => _examUIController._CreateOptionItem?.Invoke(questionData));
            }
            else
            {
                Tester.PrintString("There is no stimulus to display");
            }
        }
        else
        {
            _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
            _featureMappingManager.DeleteAllFeatureMaps();

            _examUIController._CreateOptionItem?.Invoke(questionData);
        }
    }
    #endregion

    /// <summary>
    /// Starts three one-second lerps on the shared CoroutineInvoker, for position to the origin,
    /// rotation to identity and scale to one. The scale callback applies each value it receives
    /// and, outside VR, also resets the camera each time.
    /// </summary>
    public void ResetModelHolder()
    {
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpWorldPosition(_modelHolder.transform, Vector3.zero, 1));

        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpWorldRotation(_modelHolder.transform, Quaternion.identity, 1));
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_modelHolder.transform.localScale, Vector3.one, 1, actionOnVector3: (Vector3 scale) =>
        {
            _modelHolder.transform.localScale = scale;

            if (AppManager.Instance._IsVR == false)
            {
                CameraController.s_Instance.ResetCamera(false);
            }
        }));
    }

    #region Utility Funcs
    /// <summary>
    /// The Contains check keeps a question from being queued twice.
    /// </summary>
    private void AddToPendingPostList(QuestionData question)
    {
        if (_questionDataToPost.Contains(question) == false)
        {
            _questionDataToPost.Add(question);
        }
    }

    private void RemoveFromPendingPostList(QuestionData question)
    {
        if (_questionDataToPost.Contains(question))
        {
            _questionDataToPost.Remove(question);
        }
    }

    /// <summary>
    /// Clears the model holder as the pivot's rotation target. _pivotController is only assigned on
    /// desktop and tablet.
    /// </summary>
    public void NotifyPivotControllerOnEmptySelection()
    {
        _pivotController.DeselectTransformToRotateAround(_modelHolder);
    }
    #endregion
}
