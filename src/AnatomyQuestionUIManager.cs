/*
 * Builds and drives the user interface for authoring anatomy questions. A lazily created singleton
 * is set up by the InitializeFeature coroutine from a dependency bundle. It creates the editor
 * panel's title, add-answer, submit and cancel controls, and a create-question button on the
 * scenes panel. It then gives every local or uploaded question file a list button with
 * delete-local, modify, delete-remote and upload menu buttons, tracked by question name with a
 * status object. Other code calls in through public Action fields that InitializeFeature binds to
 * private methods, so those fields are null before it runs and after DestroyFeature. Opening the
 * editor locks the other function toggles; closing it unlocks them and destroys the
 * selected-object rows.
 */
using LanteMex;
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Because DestroyFeature nulls the static instance, the next Instance access builds a fresh object
/// whose delegates and panel references stay null until InitializeFeature runs again.
/// </summary>
public class AnatomyQuestionUIManager : IFeatureWithDependencies<AnatomyQuestionUIManager.AnatomyQuestionsUIManagerDepedencies>
{
    /// <summary>
    /// Bundle handed to InitializeFeature; its toggles are keyed by FunctionsIds names so
    /// OpenOrClosePanel can look them up with the same strings.
    /// </summary>
    public class AnatomyQuestionsUIManagerDepedencies
    {
        public AnatomyQuestionPanel _AnatomyQuestionsPanel;
        public AnatomyScenesPanel _AnatomyScenesPanel;
        public SystemsUIManager _SystemUIManager;
        public Dictionary<string, Toggle> _togglesToClose = new Dictionary<string, Toggle>();


        /// <summary>
        /// Dictionary.Add throws on a repeated key, so the six FunctionsIds names must be distinct;
        /// OpenOrClosePanel indexes and dereferences all six, so those toggles need to be non-null
        /// whenever the panel opens or closes.
        /// </summary>
        public AnatomyQuestionsUIManagerDepedencies(Toggle system, Toggle scene, Toggle micro, Toggle actions, Toggle diagram, Toggle topographic, AnatomyScenesPanel anatomyScenesPanel, AnatomyQuestionPanel anatomyQuestionsPanel, SystemsUIManager systemUIManager)
        {
            _togglesToClose.Add(FunctionsIds.Systems.ToString(), system);
            _togglesToClose.Add(FunctionsIds.Scenes.ToString(), scene);
            _togglesToClose.Add(FunctionsIds.Microscopic.ToString(), micro);
            _togglesToClose.Add(FunctionsIds.Actions.ToString(), actions);
            _togglesToClose.Add(FunctionsIds.Diagram.ToString(), diagram);
            _togglesToClose.Add(FunctionsIds.Topographic.ToString(), topographic);
            _AnatomyScenesPanel = anatomyScenesPanel;
            _AnatomyQuestionsPanel = anatomyQuestionsPanel;
            _SystemUIManager = systemUIManager;
        }


    }
    #region Singleton
    public static AnatomyQuestionUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AnatomyQuestionUIManager();
            }
            return _instance;
        }
    }
    private static AnatomyQuestionUIManager _instance;
    private AnatomyQuestionUIManager() { }
    #endregion
    AnatomyQuestionPanel _anatomyQuestionPanel;
    AnatomyScenesPanel _anatomyScenesPanel;
    /// <summary>
    /// Assigned by the title text callback in InitializeQuestionPanel; OpenOrClosePanel writes the
    /// question name into it.
    /// </summary>
    Text _TitleText;

    /// <summary>
    /// List button whose modify action was pressed last; ModifyQuestionButtonXmlSprite refreshes
    /// its thumbnail and then clears it.
    /// </summary>
    ItemButtonInfo _questionXmlCurrentButton;
    SystemsUIManager _systemUIManager;

    /// <summary>
    /// Bound to CreateSelectedObjectButton in InitializeQuestionPanel; called with an object id to
    /// add a removable row to the selected-objects list.
    /// </summary>
    public Action<string> _CreateButtonOnSelection;


    /// <summary>
    /// First list button created for each question name; later buttons with the same name go to
    /// _QuestionsXmlButtonsList instead.
    /// </summary>
    private Dictionary<string, GameObject> _QuestionAnatomyButtonDict = new Dictionary<string, GameObject>();
    /// <summary>
    /// Per-name status object holding the list button and its four menu buttons; SetStatus is
    /// called on it after uploads and after deletions that leave the file in place.
    /// </summary>
    public Dictionary<string, QuestionButtonStatus> _QuestionAnatomyStatus = new Dictionary<string, QuestionButtonStatus>();

    public Action<string> _DeleteButtonOnSelection;


    /// <summary>
    /// These four delegates, like _DeleteButtonOnSelection, are bound in InitializeFeature after
    /// the panels are built.
    /// </summary>
    public Action<string> _CreateQuestionButtonXml;
    public Action<string> _ModifyQuestionXmlSprite;
    public Action<string> _UpdateQuestionButtonStatus;
    public Action<string, bool> _DeleteQuestionXmlButton;

    /// <summary>
    /// Rows made by CreateSelectedObjectButton, each named after its object id so
    /// DeleteSelectionButton can match by name.
    /// </summary>
    public List<GameObject> _SelectedButtonsList = new List<GameObject>();

    public Dictionary<string, UnityEngine.UI.Toggle> _TogglesToClose = new Dictionary<string, UnityEngine.UI.Toggle>();

    /// <summary>
    /// Buttons for names already in _QuestionAnatomyButtonDict, renamed to the question name;
    /// DeleteQuestionXmlButton works only on the dictionary entries.
    /// </summary>
    public List<GameObject> _QuestionsXmlButtonsList = new List<GameObject>();


    /// <summary>
    /// Order matters: panel references are copied before InitializeQuestionPanel, which
    /// dereferences _anatomyQuestionPanel, and InitializeUI runs last because each list button
    /// needs both panels. The onComplete, onSuccess and onError callbacks are not invoked here.
    /// </summary>
    public IEnumerator InitializeFeature(AnatomyQuestionsUIManagerDepedencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        foreach (var toggle in dependencies._togglesToClose)
        {
            // Add throws on a key already present, so _TogglesToClose must be empty, as it is
            // after construction or DestroyFeature.
            _TogglesToClose.Add(toggle.Key, toggle.Value);
        }
        _anatomyQuestionPanel = dependencies._AnatomyQuestionsPanel;
        _anatomyScenesPanel = dependencies._AnatomyScenesPanel;
        _systemUIManager = dependencies._SystemUIManager;

        yield return InitializeQuestionPanel();

        // Create-question button on the scenes panel; it opens a text input dialogue that uses
        // FileNotExist as the validator for the typed name.
        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _anatomyScenesPanel._CreateQuestionRect.parent, "MM0451", () =>
        {
            DialogueUIManager.Instance.OpenUserInputDialogue(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0452"), (string userInput) =>
            {
                // An empty name becomes "QuestionAnatomy_" plus the current tick count, e.g.
                // QuestionAnatomy_638400000000000000, so separate empty submissions normally get
                // different names.
                if ( userInput == "" )
                {
                    userInput = $"QuestionAnatomy_{DateTime.Now.Ticks}";
                }
                // The scenes panel is hidden first, then the editor opens with the name as its
                // title, locking the other toggles, and only then is the question created in the
                // question manager.
                _anatomyScenesPanel.SetPanelActive(false);
                OpenOrClosePanel(userInput, true);
                AnatomyModuleManager.Instance.AnatomyQuestionManager.CreateQuestion(userInput);

            }, "MM0294", "MM0301", "MM0294",
                    (string userInput) =>
                    {
                        return AnatomyModuleManager.Instance.AnatomyQuestionManager.FileNotExist(userInput);
                    }, "MM0365", () => { Tester.Log("Canceled", "white"); }, "MM0058");

        }, 20, _anatomyScenesPanel._CreateQuestionRect, (ItemButtonInfo menutoggleinfo) =>
        {

            // Every created element is added to _ColoredElements; DestroyFeature empties that
            // list.
            _anatomyQuestionPanel._ColoredElements.Add(menutoggleinfo);
        });
        // From here other code can use the public delegates; before this point calling them
        // throws.
        _CreateQuestionButtonXml = CreateQuestionXmlButton;
        _ModifyQuestionXmlSprite = ModifyQuestionButtonXmlSprite;
        _UpdateQuestionButtonStatus = UpdateQuestionButtonStatus;
        _DeleteQuestionXmlButton = DeleteQuestionXmlButton;
        _DeleteButtonOnSelection = DeleteSelectionButton;

        // In VR the systems manager's ClosePanel also closes the editor with an empty title;
        // DestroyFeature clears it under the same condition.
        if ( AppManager.Instance._IsVR )
        {
            _systemUIManager.ClosePanel = () =>
            {
                OpenOrClosePanel("", false);
            };
        }
        InitializeUI();
        yield return null;
    }



    /// <summary>
    /// Local files come first, skipping null entries. Uploaded files then get a button only if none
    /// exists under that name, so a question that is both local and uploaded shows one button. A
    /// local entry with a null value that is also uploaded gets its button in the second loop.
    /// </summary>
    public void InitializeUI()
    {
        foreach ( var asset in AnatomyModuleManager.Instance.AnatomyQuestionManager._LocalFiles )
        {
            if ( asset.Value != null )
            {
                CreateQuestionXmlButton(asset.Key);

            }
        }

        foreach ( var asset in AnatomyModuleManager.Instance.AnatomyQuestionManager._UploadedFiles )
        {
            if ( !_QuestionAnatomyButtonDict.ContainsKey(asset.Key) )
            {
                CreateQuestionXmlButton(asset.Key);
            }
        }

    }


    /// <summary>
    /// Clears lists, dictionaries and delegates without destroying their GameObjects, then drops
    /// the panel references and the singleton.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Dereferences _anatomyQuestionPanel before it is nulled below, so this needs a prior
        // InitializeFeature.
        _anatomyQuestionPanel._ColoredElements.Clear();
        _SelectedButtonsList.Clear();
        _TogglesToClose.Clear();
        _QuestionAnatomyButtonDict.Clear();
        _QuestionsXmlButtonsList.Clear();

        _CreateButtonOnSelection = null;
        _DeleteButtonOnSelection = null;
        _CreateQuestionButtonXml = null;
        _ModifyQuestionXmlSprite = null;
        _UpdateQuestionButtonStatus = null;
        _DeleteQuestionXmlButton = null;
        if ( AppManager.Instance._IsVR )
        {
            _systemUIManager.ClosePanel = null;
        }

        _anatomyQuestionPanel = null;
        _anatomyScenesPanel = null;
        _systemUIManager = null;
        // With the static cleared, Instance will construct a new manager on next access.
        _instance = null;
        yield return null;

    }




    /// <summary>
    /// Creates the editor panel's fixed controls, title text, add-answer, submit and cancel
    /// buttons, then binds _CreateButtonOnSelection. On desktop and tablet it adds a WindowDragger
    /// bounded by the model canvas.
    /// </summary>
    public IEnumerator InitializeQuestionPanel()
    {
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _anatomyQuestionPanel._TitleRect.parent, AppManager.Instance._UIData._HeaderTextSettings, _anatomyQuestionPanel._TitleRect, "", (DescriptionTextInfo textinfo) =>
        {
            // OpenOrClosePanel writes to this field, so the callback has to have run before the
            // panel is opened or closed.
            _TitleText = textinfo._LabelText;
            _anatomyQuestionPanel._ColoredElements.Add(textinfo);
        });
        if ( AppManager.Instance._IsVR )
        {
            // Moving the drag handle to the end of its parent's children makes Unity UI draw it
            // above its earlier siblings.
            _anatomyQuestionPanel._VRUIDrag.transform.SetAsLastSibling();
        }

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
                           _anatomyQuestionPanel.AddSelectionButtonRect.parent, "MM0453", () =>
                           {
                               AnatomyModuleManager.Instance.AnatomyQuestionManager.AddPossibleAnswer();
                           }, 20, _anatomyQuestionPanel.AddSelectionButtonRect, (ItemButtonInfo buttoninfo) =>
                           {

                               _anatomyQuestionPanel._ColoredElements.Add(buttoninfo);
                           });


        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
                    _anatomyQuestionPanel.SubmitRectButton.parent, "MM0173", () =>
                    {
                        // The toast depends on isCreated, but the panel is closed immediately
                        // afterwards without waiting for this callback.
                        AnatomyModuleManager.Instance.AnatomyQuestionManager.SaveOrModifyAnatomyQuestion((bool isCreated) =>
                        {
                            if ( isCreated )
                            {
                                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0469", 1f);
                            }
                            else
                            {
                                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0523", 1f);

                            }
                        });
                        // With openPanel defaulting to false this clears the title, hides the
                        // panel, destroys the selection rows and unlocks the toggles.
                        OpenOrClosePanel("");
                    }, 20, _anatomyQuestionPanel.SubmitRectButton, (ItemButtonInfo itemButtonInfo) =>
                    {

                        _anatomyQuestionPanel._ColoredElements.Add(itemButtonInfo);
                    });


        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab,
            _anatomyQuestionPanel.CancelRectButton.parent, "MM0301", () =>
            {
                // The panel is closed before the question manager is told to cancel.
                OpenOrClosePanel("");
                AnatomyModuleManager.Instance.AnatomyQuestionManager.CancelAnatomyQuestion();
            }, 20, _anatomyQuestionPanel.CancelRectButton, (ItemButtonInfo itemtoggleinfo) =>
            {

                _anatomyQuestionPanel._ColoredElements.Add(itemtoggleinfo);
            });



        #region Selected Button
        _CreateButtonOnSelection = CreateSelectedObjectButton;
        #endregion

    

        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _anatomyQuestionPanel.gameObject.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _anatomyQuestionPanel.gameObject.GetComponent<RectTransform>());
        }

        yield return null;
    }





    /// <summary>
    /// Instantiates a row from the panel's template under the holder and names it after the id. It
    /// adds a scrolling label showing the id and a delete button that removes the id from the
    /// question manager before destroying the row.
    /// </summary>
    private void CreateSelectedObjectButton(string selectedObjectId)
    {
        GameObject newButton = UnityEngine.Object.Instantiate(_anatomyQuestionPanel._SelectedObjectItem, _anatomyQuestionPanel._SelectedObjectButtonHolder.transform, false);
        newButton.name = selectedObjectId;
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, newButton.GetComponent<SelectedObjectItem>()._SelectedButtonNameRect.parent, "", AppManager.Instance._UIData._BodyTextSettings,
            newButton.GetComponent<SelectedObjectItem>()._SelectedButtonNameRect, selectedObjectId, (ItemTextInfo textinfo) =>
            {
                textinfo._LabelText.fontSize = AppManager.Instance._UIData._ExamverseFontSize;
                textinfo._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
                _anatomyQuestionPanel._ColoredElements.Add(textinfo);
            });
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, newButton.GetComponent<SelectedObjectItem>()._DeleteButtonRect.parent,
            "I0116", "", ItemStatus.Active, () =>
            {
                AnatomyModuleManager.Instance.AnatomyQuestionManager.RemoveId(selectedObjectId);
                DeleteSelectionButton(selectedObjectId);

            }, newButton.GetComponent<SelectedObjectItem>()._DeleteButtonRect, (MenuButtonInfo menubuttoninfo) =>
            {
                _anatomyQuestionPanel._ColoredElements.Add(menubuttoninfo);
            });

        newButton.SetActive(true);
        _SelectedButtonsList.Add(newButton);

    }

    /// <summary>
    /// Iterates backwards so removing at index i does not skip an element; every row named id is
    /// removed, so repeated ids all go.
    /// </summary>
    void DeleteSelectionButton(string id)
    {
        for ( int i = _SelectedButtonsList.Count - 1; i >= 0; i-- )
        {
            if ( _SelectedButtonsList[i].name == id )
            {
                // Unity destroys the object at the end of the frame, but the list entry is removed
                // right away.
                UnityEngine.Object.Destroy(_SelectedButtonsList[i]);
                _SelectedButtonsList.Remove(_SelectedButtonsList[i]);
            }
        }
    }

    /// <summary>
    /// Destroys every row and then empties the list; used when the panel closes and on reset.
    /// </summary>
    private void ClearSelectionButtonList()
    {
        foreach ( var selectedButton in _SelectedButtonsList )
        {
            UnityEngine.Object.Destroy(selectedButton);

        }
        _SelectedButtonsList.Clear();
    }

    /// <summary>
    /// The list button's own click does nothing; its work is in the four menu buttons. The
    /// thumbnail comes from downloaded metadata for remote-only files or from stored metadata for
    /// local ones. A local file whose metadata cannot be parsed has its button hidden.
    /// </summary>
    private void CreateQuestionXmlButton(string questionName)
    {

        GameObject questionXmlButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _anatomyScenesPanel._QuestionAnatomyContent.transform, "", questionName, () =>
        {
        }, _anatomyScenesPanel._QuestionAnatomyButtonRect, (ItemButtonInfo itembuttoninfo) =>
        {
            itembuttoninfo.ActivateBorderOnHover();
            // Remote-only files fetch metadata and GetThumbnailRemotely sets the sprite; download
            // errors are only logged.
            if ( AnatomyModuleManager.Instance.AnatomyQuestionManager.IsRemote(questionName) && !AnatomyModuleManager.Instance.AnatomyQuestionManager.IsLocal(questionName) )
            {
                AppManager.Instance._UserAssetsManager.DownloadFileMetaData(AnatomyModuleManager.Instance.AnatomyQuestionManager._UploadedFiles[questionName], ( byte[] thumbnailBytes ) =>
                {
                    GetThumbnailRemotely(thumbnailBytes, itembuttoninfo.gameObject);
                }, ( error ) =>
                {
                    Tester.PrintString(error, "white");
                }, null, "http://files.example/files/examverse_files/");
            }
            else if ( AnatomyModuleManager.Instance.AnatomyQuestionManager._LocalFiles.ContainsKey(questionName) )
            {
                // Null here means the metadata JSON failed to parse or the local entry could not
                // be read.
                var metaData = AnatomyQuestionMetaDataExists(questionName);
                if ( metaData != null )
                {
                    var sprite = ReturnMetaDataImage(metaData._Thumbnail);
                    itembuttoninfo._Foreground.sprite = sprite;

                }
                else
                {
                    Tester.PrintString($"Thumbnail of local file {questionName} does not exist", "white");
                    itembuttoninfo.gameObject.SetActive(false);

                }
            }
            _anatomyQuestionPanel._ColoredElements.Add(itembuttoninfo);
        });

        #region Delete Local File
        // After the question manager deletes the local copy, DeleteQuestionXmlButton decides
        // whether the button goes or only its status refreshes.
        var deleteLocalSceneButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", ItemStatus.Active, () =>
        {
            AnatomyModuleManager.Instance.AnatomyQuestionManager.DeleteLocalFile(questionName, () =>
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0454", 1f);
                DeleteQuestionXmlButton(questionName);
            });

        }, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonPosition);
        #endregion


        #region Modify Xml
        // Remembers this button for ModifyQuestionButtonXmlSprite. It hides the scenes panel,
        // clears cached parts, opens the editor, recreates the question and loads it. The loading
        // screen closes in ModifyOrLoadQuestion's completion callback.
        var modifyQuestionButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0045", "", ItemStatus.Active, () =>
        {
            _questionXmlCurrentButton = questionXmlButton.GetComponent<ItemButtonInfo>();
            _anatomyScenesPanel.SetPanelActive(false);
            AnatomyModuleManager.Instance.AnatomyQuestionManager.DeleteAndClearCachedParts();
            OpenOrClosePanel(questionName, true);
            AnatomyModuleManager.Instance.AnatomyQuestionManager.CreateQuestion(questionName);
            LoadingUIManager.Instance.OpenLoadingScreen();
            AnatomyModuleManager.Instance.AnatomyQuestionManager.ModifyOrLoadQuestion(questionName, () => { LoadingUIManager.Instance.CloseLoadingScreen(); }, true);

        }, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonPosition);
        #endregion
        #region Delete Remote File
        // The loading screen opens first; the second callback closes it, and the third shows a
        // toast and closes it as well.
        var deleteRemoteSceneButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0132", "", ItemStatus.Active, () =>
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            AnatomyModuleManager.Instance.AnatomyQuestionManager.DeleteRemoteFile(questionName, () =>
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0455", 1f);
                DeleteQuestionXmlButton(questionName);
            },
            () => { LoadingUIManager.Instance.CloseLoadingScreen(); },
            () =>
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0456", 1f);
                LoadingUIManager.Instance.CloseLoadingScreen();
            });

        }, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonPosition);
        #endregion
        #region Upload File
        // The first callback refreshes the status and shows a toast, the second closes the loading
        // screen, and the third shows a different toast.
        var uploadSceneButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0109", "", ItemStatus.Active, () =>
        {
            LoadingUIManager.Instance.OpenLoadingScreen();
            AnatomyModuleManager.Instance.AnatomyQuestionManager.UploadAnatomyQuestion(questionName, () =>
            {
                UpdateQuestionButtonStatus(questionName);
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0457", 1f);
            }, () => { LoadingUIManager.Instance.CloseLoadingScreen(); },
            () =>
            {
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0510", 1f);
            });

        }, questionXmlButton.GetComponent<ItemButtonInfo>()._ButtonPosition);

        #endregion

        // Built on every call, but stored only when this is the first button for the name.
        QuestionButtonStatus questionStatus = new QuestionButtonStatus(questionName, questionXmlButton, deleteLocalSceneButton, uploadSceneButton, deleteRemoteSceneButton, modifyQuestionButton);
        if ( !_QuestionAnatomyButtonDict.ContainsKey(questionName) )
        {
            _QuestionAnatomyButtonDict.Add(questionName, questionXmlButton);
            if ( !_QuestionAnatomyStatus.ContainsKey(questionName) )
            {
                _QuestionAnatomyStatus.Add(questionName, questionStatus);
            }
        }
        else
        {
            // Duplicate name: the button stays in the scene and in _QuestionsXmlButtonsList but
            // has no status entry.
            questionXmlButton.name = questionName;
            _QuestionsXmlButtonsList.Add(questionXmlButton);

        }

    }


    /// <summary>
    /// Removes the button and its status only when FileNotExist reports true; otherwise it only
    /// calls SetStatus through UpdateQuestionButtonStatus.
    /// </summary>
    private void DeleteQuestionXmlButton(string questionName, bool overwrite = false)
    {
        if ( AnatomyModuleManager.Instance.AnatomyQuestionManager.FileNotExist(questionName) )
        {
            if ( _QuestionAnatomyButtonDict.ContainsKey(questionName) )
            {
                UnityEngine.Object.Destroy(_QuestionAnatomyButtonDict[questionName]);
                _QuestionAnatomyButtonDict.Remove(questionName);
                if ( _QuestionAnatomyStatus.ContainsKey(questionName) )
                {
                    _QuestionAnatomyStatus.Remove(questionName);
                }
            }
        }
        else
        {
            UpdateQuestionButtonStatus(questionName);

        }
    }

    private void UpdateQuestionButtonStatus(string questionName)
    {
        if ( _QuestionAnatomyStatus.ContainsKey(questionName) )
        {
            _QuestionAnatomyStatus[questionName].SetStatus();
        }
    }
    /// <summary>
    /// Re-enables every non-null toggle, clears the possible answers, destroys the selection rows
    /// and hides the panel. Unlike OpenOrClosePanel, it leaves the title and the Scenes and Systems
    /// toggle states unchanged.
    /// </summary>
    public void ResetAnatomyQuestionsUI()
    {
        foreach ( var toggle in _TogglesToClose )
        {
            if ( toggle.Value != null )
            {
                toggle.Value.interactable = true;
            }
        }
        AnatomyModuleManager.Instance.AnatomyQuestionManager._possibleAnswers.Clear();
        ClearSelectionButtonList();
        _anatomyQuestionPanel.SetPanelActive(false);

    }

    /// <summary>
    /// The null check makes this a no-op before initialization and after DestroyFeature. Opening
    /// unchecks Scenes without notifying and sets Systems on, which does notify; closing destroys
    /// the selection rows. In both cases the five non-Systems toggles get interactable =
    /// !openPanel, so opening locks them.
    /// </summary>
    public void OpenOrClosePanel(string userInput = "", bool openPanel = false)
    {
        if ( _anatomyQuestionPanel != null )
        {
            _TitleText.text = userInput;
            _anatomyQuestionPanel.SetPanelActive(openPanel);
            if ( openPanel )
            {
                _TogglesToClose[FunctionsIds.Scenes.ToString()].GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
                _TogglesToClose[FunctionsIds.Systems.ToString()].isOn = true;
            }
            else
            {
                ClearSelectionButtonList();
            }
            _TogglesToClose[FunctionsIds.Scenes.ToString()].interactable = !openPanel;
            _TogglesToClose[FunctionsIds.Microscopic.ToString()].interactable = !openPanel;
            _TogglesToClose[FunctionsIds.Actions.ToString()].interactable = !openPanel;
            _TogglesToClose[FunctionsIds.Diagram.ToString()].interactable = !openPanel;
            _TogglesToClose[FunctionsIds.Topographic.ToString()].interactable = !openPanel;

        }
    }

    /// <summary>
    /// Only local files get a refreshed thumbnail; the remembered button is cleared afterwards, so
    /// each modify press supports one refresh.
    /// </summary>
    private void ModifyQuestionButtonXmlSprite(string questionName)
    {
        if ( AnatomyModuleManager.Instance.AnatomyQuestionManager._LocalFiles.ContainsKey(questionName) )
        {
            var metaData = AnatomyQuestionMetaDataExists(questionName);
            var sprite = ReturnMetaDataImage(metaData._Thumbnail);
            _questionXmlCurrentButton._Foreground.sprite = sprite;
        }
        _questionXmlCurrentButton = null;

    }


    /// <summary>
    /// The _LocalFiles indexer sits inside the try, so a missing name and invalid JSON are both
    /// logged and produce null.
    /// </summary>
    private AnatomyQuestionMetaData AnatomyQuestionMetaDataExists(string questionName)
    {
        AnatomyQuestionMetaData metaData = null;
        try
        {
            metaData = JsonUtility.FromJson<AnatomyQuestionMetaData>(AnatomyModuleManager.Instance.AnatomyQuestionManager._LocalFiles[questionName].GetMetaDataString());

        }
        catch
        {
            Tester.PrintString($"Could not parse the json for question with name {questionName}", "white");
        }
        return metaData;
    }
    /// <summary>
    /// Decodes the bytes as UTF-8 JSON; if the thumbnail yields a sprite it is used, otherwise the
    /// button shows the white I0121 icon.
    /// </summary>
    public void GetThumbnailRemotely(byte[] thumbnailBytes, GameObject itembutton)
    {
        var meta = JsonUtility.FromJson<AnatomyQuestionMetaData>(System.Text.Encoding.UTF8.GetString(thumbnailBytes));
        if ( ReturnMetaDataImage(meta._Thumbnail) != null )
        {
            var sprite = ReturnMetaDataImage(meta._Thumbnail);
            itembutton.GetComponent<ItemButtonInfo>()._Foreground.sprite = sprite;

        }
        else
        {
            itembutton.GetComponent<ItemButtonInfo>()._Foreground.sprite = AppUIManager.Instance.GetWhiteIcon("I0121");
        }
    }


    /// <summary>
    /// Null bytes give a null sprite. The 100 by 100 size is only a starting point, since
    /// Texture2D.LoadImage resizes the texture to the decoded image.
    /// </summary>
    private Sprite ReturnMetaDataImage(byte[] thumbnailBytes)
    {
        Sprite sprite = null;
        if ( thumbnailBytes != null )
        {
            Texture2D texture = new Texture2D(100, 100);
            texture.LoadImage(thumbnailBytes);
            sprite = HelperFunctions.CreateThumbnail(texture);

        }
        return sprite;

    }


}
