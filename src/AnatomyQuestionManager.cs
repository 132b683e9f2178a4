/*
 * Keeps anatomy questions, each a saved workspace scene plus the part ids accepted as answers.
 * They are stored as local asset files of type "anatomy_question" and can be uploaded through
 * ExamVerse. InitializeFeature must run first: it stores the injected managers, fills _LocalFiles
 * from the user assets manager, and fills _UploadedFiles once the remote is ready. CreateQuestion
 * starts authoring; selections then reach _possibleAnswers through AddPossibleAnswer, and
 * SaveOrModifyAnatomyQuestion prunes, stores and resets that state. Both dictionaries are keyed by
 * question name and back the local and remote checks that upload, download and delete depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;

public class AnatomyQuestionManager : IFeatureWithDependencies<AnatomyQuestionManager.AnatomyQuestionDepedencies>
{
    #region ATTRIB
    /// <summary>
    /// Remote questions keyed by ExamVerseData.name. Filled when the remote initializes and after a
    /// successful upload; an entry leaves only when a remote delete succeeds.
    /// </summary>
    public Dictionary<string, ExamVerseData> _UploadedFiles = new Dictionary<string, ExamVerseData>();
    /// <summary>
    /// Local question asset files keyed by file name. They are the source for loading and
    /// uploading, and for the IsLocal and QuestionFileExists checks.
    /// </summary>
    public Dictionary<string, AssetFile> _LocalFiles = new Dictionary<string, AssetFile>();
    /// <summary>
    /// Part ids accepted as answers for the question being authored. AddId keeps this list free of
    /// empty and repeated ids.
    /// </summary>
    public List<string> _possibleAnswers;
    /// <summary>
    /// Gate for AddPossibleAnswer. CreateQuestion sets it; a save or a cancel clears it.
    /// </summary>
    private bool AnatomyQuestionIsActive;
    /// <summary>
    /// Name the next save stores the question under, which is also its key in _LocalFiles.
    /// </summary>
    private string _fileName;
    public ExamVerseRemote _ExamVerseRemote;
    private AnatomyDataManager _anatomyDataManager;
    private SystemsManager _systemsManager;
    private RegionalManager _regionalManager;
    private FeatureMappingManager _featureMappingManager;
    private WorkSpaceSceneManager _workspaceSceneManager;
    #endregion

    #region INIT AND OPEN
    /// <summary>
    /// The managers must be assigned before InitializeAnatomyQuestionFiles runs, because that call
    /// hooks _systemsManager. The callback parameters are never invoked here.
    /// </summary>
    public IEnumerator InitializeFeature(AnatomyQuestionDepedencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _anatomyDataManager = dependencies._AnatomyDataManager;
        _regionalManager = dependencies._RegionalManager;
        _systemsManager = dependencies._SystemsManager;
        _featureMappingManager = dependencies._FeatureMappingManager;
        _workspaceSceneManager = dependencies._WorkSpaceSceneManager;
        _possibleAnswers = new List<string>();
        yield return InitializeAnatomyQuestionFiles();
    }

    /// <summary>
    /// Undoes initialization in order: unhooks the gender callback, empties all three collections,
    /// waits for the remote to shut down, then drops every manager reference. InitializeFeature
    /// must run again before further use.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _systemsManager._OnChangeGenderComplete = null;
        _possibleAnswers.Clear();
        _UploadedFiles.Clear();
        _LocalFiles.Clear();
        yield return _ExamVerseRemote.Destroy();
        _ExamVerseRemote = null;
        _anatomyDataManager = null;
        _regionalManager = null;
        _systemsManager = null;
        _featureMappingManager = null;
        _workspaceSceneManager = null;
    }

    public IEnumerator InitializeAnatomyQuestionFiles()
    {
        // Dictionary.Add throws ArgumentException if two local files share the same _Name.
        foreach (AssetFile assetFile in AppManager.Instance._UserAssetsManager.EnumarateLocalFilesByType("anatomy_question"))
        {
            _LocalFiles.Add(assetFile._Name, assetFile);
        }
        // From this point every completed gender change prunes answers whose part belongs to
        // another gender.
        _systemsManager._OnChangeGenderComplete = DeletePossibleAnswersOnGenderChange;
        _ExamVerseRemote = new ExamVerseRemote();
        // The lambda runs only once the remote is ready. Until then _UploadedFiles is empty, so
        // IsRemote and IsBoth return false for every name.
        yield return _ExamVerseRemote.Initialize(() =>
        {
            foreach (var item in _ExamVerseRemote.GetRemoteFilesFromDictionary())
            {
                _UploadedFiles.Add(item.Value.name, item.Value);
            }
        });
    }
    #endregion

    #region POSSIBLE ANSWERS
    // Adds one or multiple possible answers, considering if the multi selection is on (When the user chooses the limb and the fibular ligaments), or not (only the distal fibular ligaments).
    public void AddPossibleAnswer()
    {
        // Outside of question authoring, selections are ignored.
        if (AnatomyQuestionIsActive == true)
        {
            // With single selection only the one selected id is tried. With multi-selection each
            // selected id goes through AddId, so ids already listed trigger the toast instead of
            // being added twice.
            if (SelectionController.s_MultiSelectionEnabled == false)
            {
                string possibleAnswerId = PartToolsManager.s_SelectionController._SelectedPartId;
                AddId(possibleAnswerId);
            }
            else
            {
                foreach (string possibleAnswerId in PartToolsManager.s_SelectionController._SelectedPartsIds)
                {
                    AddId(possibleAnswerId);
                }
            }
        }
    }

    // Verifies if an id should be added to the list of possible answers.
    private void AddId(string id)
    {
        // A null or empty id, meaning nothing is selected, is dropped without any message.
        if (string.IsNullOrEmpty(id) == false)
        {
            if (_possibleAnswers.Contains(id) == false)
            {
                _possibleAnswers.Add(id);
                // The UI listener, if any, builds a button for the new answer; the
                // null-conditional skips the call when no listener is set.
                ModelUIManager.s_Instance.AnatomyQuestionUIManager._CreateButtonOnSelection?.Invoke(id);
            }
            else
            {
                // A repeated id is not added; a translated toast is shown instead, with a duration
                // argument of 1.
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0468", 1f);
            }
        }
    }

    // Removes an id from the list of possible answers.
    public void RemoveId(string id)
    {
        // Only the list changes here; no UI event is raised, unlike AddId and the gender pruning.
        if (_possibleAnswers.Contains(id))
        {
            _possibleAnswers.Remove(id);
        }
    }

    //Deletes the possible answers that don't exist on the scene.
    public void DeletePossibleAnswersOnGenderChange(Gender gender)
    {

        // Walks backwards so removing entry i leaves the entries still to visit unchanged. An
        // answer is removed only if its id is in _PartInfos and that part's gender is neither the
        // new gender nor SHARED; ids unknown to _PartInfos are kept.
        for (int i = _possibleAnswers.Count - 1; i >= 0; i--)
        {
            if (_anatomyDataManager._PartInfos.ContainsKey(_possibleAnswers[i]) && _anatomyDataManager._PartInfos[_possibleAnswers[i]]._Gender != gender && _anatomyDataManager._PartInfos[_possibleAnswers[i]]._Gender != Gender.SHARED)
            {
                ModelUIManager.s_Instance.AnatomyQuestionUIManager._DeleteButtonOnSelection?.Invoke(_possibleAnswers[i]);
                // Remove by value deletes the first match; because AddId keeps ids unique, that
                // match is entry i.
                _possibleAnswers.Remove(_possibleAnswers[i]);
            }
        }
    }
    #endregion

    #region CREATE
    /// <summary>
    /// Opens AddPossibleAnswer and fixes the name for the next save. The answer list is not cleared
    /// here, so answers left from a load with modify stay in it.
    /// </summary>
    public void CreateQuestion(string userInputTitle)
    {
        AnatomyQuestionIsActive = true;
        _fileName = userInputTitle;
    }

    public void SaveOrModifyAnatomyQuestion(Action<bool> isCreated)
    {
        // Answers whose part is no longer spawned are pruned first, so the stored list matches the
        // scene captured on the next line.
        CheckIfPossibleAnswerExistsOnScene();
        AnatomyQuestionData anatomyQuestionData = SaveAnatomyQuestionData();
        // The metadata carries a main-camera screenshot, so the view at the moment of saving
        // becomes the question's thumbnail.
        string jsonObjectString = JsonUtility.ToJson(SaveAnatomyQuestionMetaData(_fileName));

        // An existing local name is overwritten through ModifyAssetFile; a new name is added and
        // then registered in _LocalFiles. Each branch reports true or false through isCreated.
        if (QuestionFileExists(_fileName) == false)
        {
            if (AppManager.Instance._UserAssetsManager.AddLocalAssetFile<AnatomyQuestionData>(
                _fileName,
                "anatomy_question",
                anatomyQuestionData,
                jsonObjectString,
                null))
            {
                // The file is read back from the assets manager, so _LocalFiles holds the
                // AssetFile that the manager now stores.
                _LocalFiles.Add(_fileName, AppManager.Instance._UserAssetsManager.GetLocalAssetFile(_fileName, "anatomy_question"));
                ModelUIManager.s_Instance.AnatomyQuestionUIManager._CreateQuestionButtonXml?.Invoke(_fileName);
                isCreated?.Invoke(true);

            }
            else
            {
                isCreated?.Invoke(false);
            }
        }
        else
        {
            Tester.Log("The anatomy question exists");
            if (AppManager.Instance._UserAssetsManager.ModifyAssetFile<AnatomyQuestionData>(
                _fileName,
                "anatomy_question",
                anatomyQuestionData,
                jsonObjectString,
                null))
            {
                ModelUIManager.s_Instance.AnatomyQuestionUIManager._ModifyQuestionXmlSprite?.Invoke(_fileName);
                isCreated?.Invoke(true);

            }
            else
            {
                isCreated?.Invoke(false);
            }
        }

        // The authoring state is reset on both success and failure of the store above.
        AnatomyQuestionIsActive = false;
        _fileName = "";
        _possibleAnswers.Clear();
    }
    /// <summary>
    /// Unlike a save, this keeps _fileName; the next CreateQuestion overwrites it.
    /// </summary>
    public void CancelAnatomyQuestion()
    {
        _possibleAnswers.Clear();
        AnatomyQuestionIsActive = false;
    }

    /// <summary>
    /// Removes all spawned parts and all feature maps from the workspace.
    /// </summary>
    public void DeleteAndClearCachedParts()
    {
        _anatomyDataManager.DeleteAndClearCachedSpawnedParts();
        _featureMappingManager.DeleteAllFeatureMaps();
    }

    /// <summary>
    /// With modify true, the loaded question's answers are added to the current answer list.
    /// Otherwise only its scene is restored.
    /// </summary>
    public void ModifyOrLoadQuestion(string questionName, Action onComplete, bool modify = false)
    {
        Tester.Log("Modify Question", "yellow");
        LoadQuestionData(questionName, onComplete, modify);
    }
    private AnatomyQuestionData SaveAnatomyQuestionData()
    {
        SceneXML sceneXml = _workspaceSceneManager.SaveSceneData();
        // The data object refers to the live _possibleAnswers list, not a copy;
        // SaveOrModifyAnatomyQuestion clears that list at its end.
        AnatomyQuestionData anatomyQuestionData = new AnatomyQuestionData
        {
            _PossibleAnswers = _possibleAnswers,
            _SceneXml = sceneXml,
        };
        return anatomyQuestionData;
    }

    public Texture2D GetTextureImage()
    {
        // Captures a 256x256 RGB24 image from the main camera, used as the question thumbnail.
        return HelperFunctions.GetScreenShot(Camera.main, 256, 256, TextureFormat.RGB24, false);
    }

    private AnatomyQuestionMetaData SaveAnatomyQuestionMetaData(string fileName)
    {
        Texture2D screenshotForDisplay = GetTextureImage();
        return new AnatomyQuestionMetaData(fileName, screenshotForDisplay, null);
    }

    // Loads the body structures of the questions.
    private void LoadQuestionData(string questionName, Action onComplete, bool modify = false)
    {
        TesterLogger.Log("Load QuestionData " + questionName);
        AnatomyQuestionData anatomyQuestionData = null;
        // An empty or unknown name leaves the data null. The load then ends by invoking
        // onComplete, with no change to the scene.
        if (questionName != "" && _LocalFiles.ContainsKey(questionName))
        {
            anatomyQuestionData = _LocalFiles[questionName].GetFileXML<AnatomyQuestionData>();
        }
        if (anatomyQuestionData == null)
        {
            TesterLogger.Log("No local question data for " + questionName);
            onComplete?.Invoke();
            return;
        }

        // For desktop and tablet always reset the parts so they follow the defaults for each data set.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            // Each stored part state whose id is in _PartInfos is reset from its default info
            // before caching. Null entries and unknown ids stay as stored.
            foreach (PartStateData partStateData in anatomyQuestionData._SceneXml._PartStateData)
            {
                if (partStateData != null && _anatomyDataManager._PartInfos.ContainsKey(partStateData._Id))
                {
                    PartInfo defaultPartInfo = _anatomyDataManager._PartInfos[partStateData._Id];
                    partStateData.ResetPartStateData(defaultPartInfo);
                }
            }
        }

        _anatomyDataManager.CachePartsFromScene(anatomyQuestionData._SceneXml);
        // Gender and feature maps are applied only after the cached parts have spawned, and
        // onComplete fires after both.
        _regionalManager.SpawnCachedParts(() =>
        {
            _systemsManager.EditChangeGender(anatomyQuestionData._SceneXml._Gender);
            _featureMappingManager.SpawnFeatureMapsFromScene(anatomyQuestionData._SceneXml._FeatureMapInfos);
            onComplete?.Invoke();
        });

        // This runs right after the spawn request, not inside its callback. Answers go through
        // AddId, which skips empty and repeated ids but does not check the scene.
        if (modify == true)
        {
                //Copies Possible Answers to the current question.
            foreach (string answer in anatomyQuestionData._PossibleAnswers)
            {
                AddId(answer);
            }
        }
    }
    #endregion

    #region EXAMVERSE
    public void UploadAnatomyQuestion(string questionName, System.Action OnSuccess, System.Action OnComplete, System.Action OnError)
    {
        // Both byte arrays come from the stored asset file, looked up once for each array.
        byte[] qfile = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(questionName, "anatomy_question").GetFileBytes();
        byte[] qmeta = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(questionName, "anatomy_question").GetMetaDataBytes();

        // The answer list is read from the parsed file and sent alongside the raw bytes.
        AnatomyQuestionData questionXml = _LocalFiles[questionName].GetFileXML<AnatomyQuestionData>();

        CoroutineInvoker.Instance.StartCoroutine(UserAssetsManager_EXAMVERSE.UploadQuestion(questionName, questionXml._PossibleAnswers, qfile, qmeta, (ExamVerseData responce) =>
        {
            // The response is registered under the local question name, so IsRemote and IsBoth
            // become true for it.
            _UploadedFiles.Add(questionName, responce);
            OnSuccess?.Invoke();
        },
        (string error) =>
        {
            Tester.Log("Error: " + error);
            OnError?.Invoke();
        },
        () =>
        {
            Tester.Log("Complete");
            OnComplete?.Invoke();
        }));
    }

    /// <summary>
    /// The entry is removed from _LocalFiles before the stored file is deleted. onComplete runs
    /// only when the file was local, but the UI status update runs in both cases.
    /// </summary>
    public void DeleteLocalFile(string questionName, Action onComplete)
    {
        if (IsLocal(questionName))
        {

            _LocalFiles.Remove(questionName);
            AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(questionName, "anatomy_question");
            onComplete?.Invoke();
        }
        else
        {
            Tester.PrintString("The local file with " + questionName + " does not exist");
        }
        ModelUIManager.s_Instance.AnatomyQuestionUIManager._UpdateQuestionButtonStatus?.Invoke(questionName);
    }

    public void DeleteRemoteFile(string questionName, Action onSuccess, Action onComplete, Action onError)
    {
        // A name not in _UploadedFiles is ignored and no callback fires.
        if (_UploadedFiles.ContainsKey(questionName))
        {
            // The entry leaves _UploadedFiles only in the success callback; a failed delete keeps
            // it.
            CoroutineInvoker.Instance.StartCoroutine(UserAssetsManager_EXAMVERSE.DeleteRemoteFile(questionName, "anatomy_question", () =>
            {
                _UploadedFiles.Remove(questionName);
                onSuccess?.Invoke();
            },
            () =>
            {
                onComplete?.Invoke();
            },
            (string error) =>
            {
                Tester.PrintString(error);
                onError?.Invoke();
            }));
        }
    }

    public void DownLoadQuestion(string questionName, System.Action onComplete = null, System.Action<string> onError = null)
    {
        // A local copy must go first. After the user confirms, the button and the local file are
        // deleted, and the delete's completion calls this method again; IsLocal is then false, so
        // the download branch runs.
        if (IsLocal(questionName))
        {
            Action onYesAction = () =>
            {
                ModelUIManager.s_Instance.AnatomyQuestionUIManager._DeleteQuestionXmlButton?.Invoke(questionName, true);
                DeleteLocalFile(questionName, () =>
                {
                    DownLoadQuestion(questionName, onComplete, onError);
                });
            };
            DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", onYesAction);
        }
        else
        {
            // The loading screen opened here is closed by the final lambda passed to DownloadFile.
            LoadingUIManager.Instance.OpenLoadingScreen();
            AppManager.Instance._UserAssetsManager.DownloadFile(_UploadedFiles[questionName],
                (AssetFile assetfile) =>
                {
                    ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0447", 1f);
                    // The new entry is keyed by the downloaded file's _Name.
                    _LocalFiles.Add(assetfile._Name, assetfile);
                    onComplete?.Invoke();
                    ModelUIManager.s_Instance.AnatomyQuestionUIManager._UpdateQuestionButtonStatus?.Invoke(questionName);
                },
                (string error) =>
                {
                    onError?.Invoke(error);
                    ModelUIManager.s_Instance.AnatomyQuestionUIManager._UpdateQuestionButtonStatus?.Invoke(questionName);
                    ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0448", 1f);
                },
                null,
                () =>
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                },
                "http://files.example/files/examverse_files/");
        }
    }
    #endregion

    #region UTILS
    private void CheckIfPossibleAnswerExistsOnScene()
    {
        // Walks backwards so RemoveAt(i) skips nothing, and keeps only ids present in
        // _SpawnedParts. Example: answers [a, b, c] with only a and c spawned leave [a, c].
        for (int i = _possibleAnswers.Count - 1; i >= 0; i--)
        {
            if (_anatomyDataManager._SpawnedParts.ContainsKey(_possibleAnswers[i]) == false)
            {
                _possibleAnswers.RemoveAt(i);
            }
        }
    }

    public bool QuestionFileExists(string questionName)
    {
        if (_LocalFiles.ContainsKey(questionName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the name is in neither dictionary, i.e. it is unused both locally and
    /// remotely.
    /// </summary>
    public bool FileNotExist(string questionName)
    {
        bool fileExists = false;
        if ((!_LocalFiles.ContainsKey(questionName)) && (!_UploadedFiles.ContainsKey(questionName)))
        {
            fileExists = true;
        }
        return fileExists;
    }

    /// <summary>
    /// True only when the question exists both locally and as an upload.
    /// </summary>
    public bool IsBoth(string questionName)
    {
        bool isBoth = false;
        if (_LocalFiles.ContainsKey(questionName) && _UploadedFiles.ContainsKey(questionName))
        {
            isBoth = true;
        }
        return isBoth;
    }

    public bool IsLocal(string questionName)
    {
        bool isLocal = false;
        if (_LocalFiles.ContainsKey(questionName))
        {
            isLocal = true;
        }
        return isLocal;
    }

    public bool IsRemote(string questionName)
    {
        bool isRemote = false;
        if (_UploadedFiles.ContainsKey(questionName))
        {
            isRemote = true;
        }
        return isRemote;
    }
    #endregion
    /// <summary>
    /// The managers passed to InitializeFeature. Each one is stored and then used directly by the
    /// methods above.
    /// </summary>
    public class AnatomyQuestionDepedencies
    {
        public AnatomyDataManager _AnatomyDataManager;
        public SystemsManager _SystemsManager;
        public RegionalManager _RegionalManager;
        public FeatureMappingManager _FeatureMappingManager;
        public WorkSpaceSceneManager _WorkSpaceSceneManager;
    }
}
