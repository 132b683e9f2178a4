/*
 * Builds and runs the part-tools panel for the selected anatomy part. InitializeFeature creates
 * the name labels, tool toggles and buttons through AppUIManager. Each control's callback calls a
 * manager such as PartToolsManager, and several also send a mode message through NetworkManager
 * when CheckNet passes. It then hooks this class's handlers into selection, language, definition
 * and feature-map events and fills its public Action fields; DestroyFeature reverses those hooks
 * and clears the shared lists, so it belongs after InitializeFeature. _partToolsUIList pairs info
 * toggles with their scroll views, and the OnOpen/OnClose updaters use it to decide what
 * PartScrollViewHolder shows. The _IsPhone, _IsVR and _IsWeb flags decide which controls are
 * created here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Languages;
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;

public class PartToolsUIManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for s_Instance; DestroyFeature sets it back to null so the next access builds
    /// a new instance.
    /// </summary>
    private static PartToolsUIManager _instance;
    public static PartToolsUIManager s_Instance
    {
        get
        {
            // ReferenceEquals compares the raw reference and bypasses Unity's overloaded ==
            // operator, so only a truly unassigned field leads to a new instance.
            if (object.ReferenceEquals(_instance, null))
            {
                _instance = new PartToolsUIManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Filled by InitializeFeature from the canvas reference holder; most methods below dereference
    /// it without a null check, so InitializeFeature has to run before them.
    /// </summary>
    private PartToolsPanel _partToolsPanel;
    public PartToolsPanel PartToolsPanel { get => _partToolsPanel; set => _partToolsPanel = value; }

    private CadaverFullScreenPanel _cadaverFullScreenPanel;
    public CadaverFullScreenPanel _CadaverFullScreenPanel { get => _cadaverFullScreenPanel; }


    /// <summary>
    /// These Action fields are bound to private handlers during InitializeFeature and set to null
    /// in DestroyFeature. _DissectToggleStatus is bound on every platform. _ResetButtonStatus is
    /// bound only in VR, and the two isolate actions only outside VR, so callers need a
    /// null-conditional invoke.
    /// </summary>
    public Action<bool> _DissectToggleStatus;
    public Action<bool> _ResetButtonStatus;
    public Action<bool, string> _IsolateToggleStatus;
    public Action<bool> _SetMultiSelectionPartToolsPanel;
    public Action UpdateHide;
    public Action _SetIsolateToggleNotify;

    /// <summary>
    /// Holds one entry per info tool: its toggle, the scroll view it opens and a label.
    /// InitializeFeature adds Cadaver, Clinical and Definition entries here.
    /// </summary>
    private List<PartToolInfo> _partToolsUIList = new List<PartToolInfo>();
    public List<PartToolInfo> _PartToolsUIList { get => _partToolsUIList; }

    /// <summary>
    /// UI infos created in this class (language labels, dissect toggle, reset button, definition
    /// text) are gathered here; DestroyFeature clears the list.
    /// </summary>
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Game objects of the info-row controls; on phone SetMultiSelectionPartToolsPanel hides or
    /// shows all of them together.
    /// </summary>
    private List<GameObject> _infoTogglesMobile = new List<GameObject>();
    /// <summary>
    /// On phone UpdateInfoTogglesList is attached, so invoking this delegate with a toggle object
    /// appends it to _infoTogglesMobile.
    /// </summary>
    private Action<GameObject> UpdateBonemapsToggles;
    /// <summary>
    /// Set in the Hide toggle's creation callback; SetResetButtonOnWithoutNotify switches that
    /// toggle on.
    /// </summary>
    private PartToggleInfo _resetButton;
    /// <summary>
    /// Private, so instances come only from the s_Instance getter.
    /// </summary>
    private PartToolsUIManager() { }
    /// <summary>
    /// Coroutine that builds every control. It reads the panel references first because each later
    /// creation call parents into them.
    /// </summary>
    public IEnumerator InitializeFeature()
    {
        _partToolsPanel = ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel;
        _cadaverFullScreenPanel = ModelUIManager.s_Instance._CanvasUIReferencesHolder._CadaverFullScreenPanel;

        // The primary-language name label sits at the primary-language rect and starts with the
        // selected part id as its text. The setup callback sets its font, hooks language changes
        // and registers it for colouring.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _partToolsPanel._PrimaryLanguagePositionRect.parent, AppManager.Instance._UIData._BodyTextSettings, _partToolsPanel._PrimaryLanguagePositionRect, PartToolsManager.s_SelectionController._SelectedPartId, (descriptiontextinfo) =>
        {
            if (!AppManager.Instance._IsPhone)
            {
                descriptiontextinfo._LabelText.fontSize = 22;
            }
            else
            {

                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._HeaderTextSettings._FontSize;
            }


            // Best fit with a maximum equal to the chosen font size lets a long part name shrink
            // to fit, but never grow past that size.
            descriptiontextinfo._LabelText.resizeTextForBestFit = true;
            descriptiontextinfo._LabelText.resizeTextMaxSize = descriptiontextinfo._LabelText.fontSize;
            _partToolsPanel._SelectedPrimaryLanguageName = descriptiontextinfo._LabelText;
            descriptiontextinfo._OnChangeTheme = () =>
            {
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
            };
            // Subscribed inside the creation callback, so it takes effect only after the label
            // exists; DestroyFeature removes it.
            Languages.LanguagesController.Instance._SetPrimaryLanguage += SetPrimaryLanguageText;
            _ColoredElements.Add(descriptiontextinfo);
        });

        // The secondary-language label mirrors the primary one, at 16 points off phone or the body
        // font size on phone. It follows _SetSecondaryLanguage instead.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _partToolsPanel._SecondaryLanguagePositionRect.parent, AppManager.Instance._UIData._BodyTextSettings, _partToolsPanel._SecondaryLanguagePositionRect, PartToolsManager.s_SelectionController._SelectedPartId, (descriptiontextinfo) =>
        {

            if (!AppManager.Instance._IsPhone)
            {
                descriptiontextinfo._LabelText.fontSize = 16;
            }
            else
            {
                descriptiontextinfo._LabelText.fontSize = AppManager.Instance._UIData._BodyTextSettings._FontSize;
            }
            descriptiontextinfo._LabelText.resizeTextForBestFit = true;
            descriptiontextinfo._LabelText.resizeTextMaxSize = descriptiontextinfo._LabelText.fontSize;
            // Marks the text graphic dirty so it rebuilds with the new size and best-fit settings.
            descriptiontextinfo._LabelText.SetAllDirty();
            Languages.LanguagesController.Instance._SetSecondaryLanguage += SetSecondaryLanguageText;
            _partToolsPanel._SelectedSecondaryLanguageName = descriptiontextinfo._LabelText;
            _ColoredElements.Add(descriptiontextinfo);

        }, secondarylang: true);


        // VR and phone get a menu toggle and other platforms a label toggle. Both run the same
        // callback, which passes the negated toggle state to EnableDissect and then sends a
        // MICROSCOPIC message.
        if (AppManager.Instance._IsVR || AppManager.Instance._IsPhone)
        {
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _partToolsPanel._DissectToggleRect.parent, "I0068", "", 0, (status) =>
              {
                  AnatomyModuleManager.Instance.MicroscopicManager.EnableDissect(!status);
                  // The local dissect change has already been applied; only the network message
                  // depends on CheckNet.
                  if (!NetworkManager.Instance.CheckNet())
                  {
                      return;
                  }
                  Dictionary<string, object> Data = new Dictionary<string, object>();
                  Data.Add("Status", status);
                  // The message carries the toggle state plus an Order value taken from
                  // IncStateCounter.
                  Data.Add("Order", NetworkManager.IncStateCounter());


                  NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.MICROSCOPIC, Data);
              }, _partToolsPanel._DissectToggleRect, (labeltoggleinfo) =>
              {
                  _partToolsPanel._DissectToggle = labeltoggleinfo;
                  // The toggle is created hidden. SetStatusDissectToggle, reached through
                  // _DissectToggleStatus, shows it.
                  _partToolsPanel._DissectToggle.gameObject.SetActive(false);
                  _ColoredElements.Add(labeltoggleinfo);
              });
        }
        else
        {
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _partToolsPanel._DissectRect.parent, "MM221", (status) =>
                     {
                         AnatomyModuleManager.Instance.MicroscopicManager.EnableDissect(!status);
                         if (!NetworkManager.Instance.CheckNet())
                         {
                             return;
                         }
                         Dictionary<string, object> Data = new Dictionary<string, object>();
                         Data.Add("Status", status);
                         Data.Add("Order", NetworkManager.IncStateCounter());


                         NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.MICROSCOPIC, Data);
                     }, 20, _partToolsPanel._DissectRect, (labeltoggleinfo) =>
                     {
                         _partToolsPanel._DissectToggle = labeltoggleinfo;
                         _partToolsPanel._DissectToggle.gameObject.SetActive(false);
                         _ColoredElements.Add(labeltoggleinfo);
                     });
        }

        // Only VR and phone get the reset-microscopic button, placed at the voice button's rect
        // and created hidden. Only VR binds _ResetButtonStatus to show it.
        if (AppManager.Instance._IsVR || AppManager.Instance._IsPhone)
        {
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _partToolsPanel._VoiceButtonRect.parent, "I0055", "", 0, () =>
            {
                AnatomyModuleManager.Instance.MicroscopicManager.ResetMicroscopic();
                if (!NetworkManager.Instance.CheckNet())
                    return;
                Dictionary<string, object> Data = new Dictionary<string, object>();
                Data.Add("Order", NetworkManager.IncStateCounter());


                NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.RESETMICROSCOPIC, Data);
            }, _partToolsPanel._VoiceButtonRect, (buttonInfo) =>
            {
                _partToolsPanel._ResetMicroButton = buttonInfo._Button;
                _partToolsPanel._ResetMicroButton.gameObject.SetActive(false);
                _ColoredElements.Add(buttonInfo);
            });

        }

        // The Hide toggle forwards its value to ManageSelectedPartsVisibility. Its info is also
        // kept in _resetButton.
        AppUIManager.Instance.CreatePartToolPrefab(_partToolsPanel.PartToolsFuntionsToggles.transform, (value) =>
        {
            AnatomyModuleManager.Instance.PartToolsManager.ManageSelectedPartsVisibility(value);
        }, "I0027", "MM0036", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.Hide = toggleinfo._Toggle;
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            _resetButton = toggleinfo;
        });

        // The Isolate toggle exists only outside VR. This is why ResetAllTools and the isolate
        // actions are guarded by !_IsVR.
        if (!AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreatePartToolPrefab(_partToolsPanel.PartToolsFuntionsToggles.transform, (value) =>
            {
                AnatomyModuleManager.Instance.PartToolsManager.Isolate(value);
            }, "I0032", "MM0042", null, "", null, (toggleinfo) =>
            {
                _partToolsPanel.Isolate = toggleinfo._Toggle;
                _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            });
        }

        // Fade and FadeOther join the functions row's ToggleGroup, so at most one of the two is on
        // at a time.
        AppUIManager.Instance.CreatePartToolPrefab(_partToolsPanel.PartToolsFuntionsToggles.transform, (value) =>
        {
            AnatomyModuleManager.Instance.PartToolsManager.Fade(value);
        }, "I0017", "MM0038", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.Fade = toggleinfo._Toggle;
            toggleinfo._Toggle.group = _partToolsPanel.PartToolsFuntionsToggles.GetComponent<ToggleGroup>();
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
        });

        AppUIManager.Instance.CreatePartToolPrefab(_partToolsPanel.PartToolsFuntionsToggles.transform, (value) =>
        {
            AnatomyModuleManager.Instance.PartToolsManager.FadeOther(value);
        }, "I0018", "MM0040", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.FadeOther = toggleinfo._Toggle;
            toggleinfo._Toggle.group = _partToolsPanel.PartToolsFuntionsToggles.GetComponent<ToggleGroup>();
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
        });

        // The Cadaver toggle sits in the functions row on phone and the info row elsewhere. It
        // always joins the info row's ToggleGroup, so Cadaver, Clinical and Definition stay
        // mutually exclusive on phone too. The callback checks availability again on each change.
        AppUIManager.Instance.CreatePartToolPrefab(AppManager.Instance._IsPhone ? _partToolsPanel.PartToolsFuntionsToggles.transform : _partToolsPanel.PartToolsInfoToggles.transform, (value) =>
        {
            if (AnatomyModuleManager.Instance.GenericFunctionIsAvailable(FunctionsIds.Cadaver.ToString()))
            {
                AnatomyModuleManager.Instance.PartToolsManager.Cadaver(value);
            }
        }, "I0006", "MM0125", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.Cadaver = toggleinfo._Toggle;
            toggleinfo._Toggle.group = _partToolsPanel.PartToolsInfoToggles.GetComponent<ToggleGroup>();
            // The entry links the toggle to the cadaver scroll view, so UpdatePartToolsUIOnClose
            // can show that view while the toggle is on.
            PartToolInfo PartToolInfo = new PartToolInfo();
            PartToolInfo._Toggle = toggleinfo._Toggle;
            PartToolInfo._ScrollView = _partToolsPanel._CadaverScrollView;
            PartToolInfo._Label = FunctionsIds.Cadaver.ToString();
            _partToolsUIList.Add(PartToolInfo);
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            // Initial interactable state from function availability; UpdatePartToolsInfoUI works
            // it out again on each selection.
            toggleinfo._Toggle.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable(FunctionsIds.Cadaver.ToString());
            _infoTogglesMobile.Add(toggleinfo.gameObject);
        });

        // Clinical applies its change locally, then sends a CLINICAL message with its state when
        // CheckNet passes.
        AppUIManager.Instance.CreatePartToolPrefab(AppManager.Instance._IsPhone ? _partToolsPanel.PartToolsFuntionsToggles.transform : _partToolsPanel.PartToolsInfoToggles.transform, (value) =>
        {
            AnatomyModuleManager.Instance.PartToolsManager.Clinical(value);
            if (!NetworkManager.Instance.CheckNet())
                return;
            Dictionary<string, object> Data = new Dictionary<string, object>();
            Data.Add("Status", value);
            Data.Add("Order", NetworkManager.IncStateCounter());
            NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.CLINICAL, Data);
        }, "I0011", "MM0189", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.Clinical = toggleinfo._Toggle;
            toggleinfo._Toggle.group = _partToolsPanel.PartToolsInfoToggles.GetComponent<ToggleGroup>();
            PartToolInfo PartToolInfo = new PartToolInfo();
            PartToolInfo._Toggle = toggleinfo._Toggle;
            PartToolInfo._ScrollView = _partToolsPanel._ClinicalScrollView;
            PartToolInfo._Label = FunctionsIds.Clinical.ToString();
            _partToolsUIList.Add(PartToolInfo);
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            _infoTogglesMobile.Add(toggleinfo.gameObject);
        });

        // After toggling the definition, the scroll view is resized to the definition text's new
        // height.
        AppUIManager.Instance.CreatePartToolPrefab(AppManager.Instance._IsPhone ? _partToolsPanel.PartToolsFuntionsToggles.transform : _partToolsPanel.PartToolsInfoToggles.transform, (value) =>
        {
            AnatomyModuleManager.Instance.PartToolsManager.Definition(value);
            AdjustDefinitionRect();
        }, "I0075", "MM0065", null, "", null, (toggleinfo) =>
        {
            _partToolsPanel.Definition = toggleinfo._Toggle;
            toggleinfo._Toggle.group = _partToolsPanel.PartToolsInfoToggles.GetComponent<ToggleGroup>();
            PartToolInfo PartToolInfo = new PartToolInfo();
            PartToolInfo._Toggle = toggleinfo._Toggle;
            PartToolInfo._ScrollView = _partToolsPanel._DefinitionScrollView;
            PartToolInfo._Label = FunctionsIds.Definition.ToString();
            _partToolsUIList.Add(PartToolInfo);
            _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            _infoTogglesMobile.Add(toggleinfo.gameObject);

        });

        // Creates the definition body text inside the definition holder with placeholder text
        // "text", at 15 points off phone.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _partToolsPanel._DefinitionHolder.transform, AppManager.Instance._UIData._BodyTextSettings, null, "text", (descriptiontextinfo) =>
        {
            _partToolsPanel._DefinitionText = descriptiontextinfo._LabelText;
            if (!AppManager.Instance._IsPhone)
                _partToolsPanel._DefinitionText.fontSize = 15;
            _ColoredElements.Add(descriptiontextinfo);
        });

        // The notes button is not created on phone, and it is non-interactable in VR.
        if (!AppManager.Instance._IsPhone)
        {
            GameObject PartToolsAddNote = AppUIManager.Instance.CreatePartToolButton(AppManager.Instance._IsPhone ? _partToolsPanel.PartToolsFuntionsToggles.transform : _partToolsPanel.PartToolsInfoToggles.transform, AnatomyModuleManager.Instance.PartToolsManager.AddNoteToSelectedPart, "I0045", "MM084", null, "", null, false, (buttoninfo) =>
            {
                _partToolsPanel._partToolTogglesList.Add(buttoninfo);
                buttoninfo._Button.interactable = !AppManager.Instance._IsVR;
                _infoTogglesMobile.Add(buttoninfo.gameObject);

            });
            _partToolsPanel.Notes = PartToolsAddNote;
        }

        // VR-only Flags toggle. It drives label visibility, starts on and gets its label text set
        // directly to "Flags".
        if (AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreatePartToolPrefab(_partToolsPanel.PartToolsFuntionsToggles.transform, (value) =>
            {
                VRLabelManager.Instance.SetLabelsActive(value);
            }, "I0028", "Flags", null, "", null, (toggleinfo) =>
            {

                _partToolsPanel.Flags = toggleinfo._Toggle;
                toggleinfo._Toggle.isOn = true;
                toggleinfo._LabelText.text = "Flags";
                _partToolsPanel._partToolTogglesList.Add(toggleinfo);
            });
        }

        // The voice button exists off web only. Its creation action is empty; the real click
        // listener is added in the callback and reads the selected part id on each click, passing
        // its default translation and the button info to ReadText.
        if (!AppManager.Instance._IsWeb)
        {
            GameObject PartToolsAttachVoice = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _partToolsPanel._VoiceButtonRect.parent, "I0091", "", 0, () => { }, _partToolsPanel._VoiceButtonRect, (buttoninfo) =>
            {
                buttoninfo._Button.onClick.AddListener(() => PartToolsManager.s_Instance.ReadText?.Invoke(LanguagesController.Instance.ReturnDefaultTranslation(PartToolsManager.s_SelectionController._SelectedPartId), buttoninfo));
                _partToolsPanel._partToolTogglesList.Add(buttoninfo);

            });
            _partToolsPanel.Voice = PartToolsAttachVoice;
        }



        // Header label for the full-screen cadaver panel. On phone it is left-aligned at 20 points
        // on tablet and 25 otherwise. The returned object then replaces _CadaverFullScreenHeader.
        GameObject CadaverFullScreenButton = AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _cadaverFullScreenPanel._CadaverFullScreenHeader.transform.parent, "", AppManager.Instance._UIData._HeaderTextSettings, _cadaverFullScreenPanel._CadaverFullScreenHeaderRect, "", (textinfo) =>
        {
            _cadaverFullScreenPanel._ColoredElements.Add(textinfo);

            if (AppManager.Instance._IsPhone)
            {
                textinfo._LabelText.alignment = TextAnchor.MiddleLeft;
                if (AppManager.Instance._IsTablet)
                {
                    textinfo._LabelText.fontSize = 20;
                }
                else
                {
                    textinfo._LabelText.fontSize = 25;
                }

            }
        });

        // The exit button rect takes the cell size of the buttons holder's grid layout.
        _cadaverFullScreenPanel._CadaverButtonRect.sizeDelta = _cadaverFullScreenPanel.CadaverFullScreenButtonsHolder.GetComponent<GridLayoutGroup>().cellSize;
        _cadaverFullScreenPanel._CadaverFullScreenHeader = CadaverFullScreenButton;

        // Spacing is a quarter of the cadaver size rect's current height; a height of 200 gives
        // spacing 50. The rect is read now, so it depends on the layout at initialisation.
        _partToolsPanel._CadaverHolder.GetComponent<VerticalLayoutGroup>().spacing = _partToolsPanel._CadaverSizeRect.rect.size.y / 4;

        // Outside VR, an exit button closes the full-screen cadaver. It switches Cadaver off,
        // hides the panel and sends a CADAVER message with status false and an empty image id.
        if (!AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _cadaverFullScreenPanel._ExitCadaverButtonRect.transform.parent, "I0120", "", ItemStatus.Active, () =>
            {
                // Assigning isOn, not SetIsOnWithoutNotify, runs the Cadaver toggle's callback
                // with false.
                _partToolsPanel.Cadaver.isOn = false;
                _CadaverFullScreenPanel.SetPanelActive(false);

                if (!NetworkManager.Instance.CheckNet())
                    return;
                Dictionary<string, object> Data = new Dictionary<string, object>();
                Data.Add("Status", false);
                Data.Add("CadaverImageID", "");
                Data.Add("Order", NetworkManager.IncStateCounter());


                NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.CADAVER, Data);

            }, _cadaverFullScreenPanel._ExitCadaverButtonRect, (buttonInfo) =>
            {
                _cadaverFullScreenPanel._ColoredElements.Add(buttonInfo);
            });
            // Off phone the tools panel becomes draggable within the canvas and gains a
            // scroll-view scaler; on phone the scaler object is hidden.
            if (!AppManager.Instance._IsPhone)
            {
                _partToolsPanel.PartToolsUIDragablePanel.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), _partToolsPanel.PartToolsUIDragablePanel.GetComponent<RectTransform>(), true);
                _partToolsPanel._PartToolsScrollScale.AddComponent<PartToolsScrollViewScaler>().Initialize(AnatomyModuleManager.Instance.ModelUIManager._Canvas.GetComponent<RectTransform>(), _partToolsPanel.PartScrollViewHolder.GetComponent<RectTransform>());
            }
            else
            {
                _partToolsPanel._PartToolsScrollScale.SetActive(false);
            }


            _DissectToggleStatus = SetStatusDissectToggle;
        }
        // The VR reset toggle clears model placement, quiz UI and open panels. Each spawned part
        // not at its start position gets its transform reset. A part is deselected if it is in the
        // selection (the selected id list under multi-selection, the single selected id
        // otherwise). A PARTSRESET message follows.
        if (AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreatePartToolPrefab(AppManager.Instance._IsPhone ? _partToolsPanel.PartToolsFuntionsToggles.transform : _partToolsPanel.PartToolsInfoToggles.transform, (value) =>
            {
                AnatomyModuleManager.Instance.ResetModelHolder();
                if (ModelUIManager.s_Instance.AnatomyQuestionUIManager != null)
                    ModelUIManager.s_Instance.AnatomyQuestionUIManager.ResetAnatomyQuestionsUI();

                ClosePanelOnChangeMode();
                foreach (PartState Part in AnatomyDataManager.Instance._SpawnedParts.Values)
                {
                    if (!Part._PartStateData._isAtStartingPosition)
                    {
                        Part._PartGameObject.GetComponent<BonePartDemo>().ResetPartTransfrom();
                    }
                    if (SelectionController.s_MultiSelectionEnabled)
                    {
                        if (PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(Part._PartStateData._Id))
                        {
                            Part._PartGameObject.GetComponent<BonePartDemo>().OnDeselect(true);
                        }
                    }
                    else
                    {

                        if (PartToolsManager.s_SelectionController._SelectedPartId == Part._PartStateData._Id)
                        {
                            Part._PartGameObject.GetComponent<BonePartDemo>().OnDeselect(true);
                        }
                    }
                }

                if (!NetworkManager.Instance.CheckNet())
                    return;
                Dictionary<string, object> Data = new Dictionary<string, object>();

                Data.Add("Order", NetworkManager.IncStateCounter());
                NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.PARTSRESET, Data);
            }, "I0055", "MM0001", null, "", null, (toggleInfo) =>
            {
                // This extra listener clears the toggle again without notifying, so the control
                // acts as a push button and each press starts from off.
                toggleInfo._Toggle.onValueChanged.AddListener((value) =>
                {
                    toggleInfo._Toggle.SetIsOnWithoutNotify(false);
                });

                _partToolsPanel._partToolTogglesList.Add(toggleInfo);
            });

            _DissectToggleStatus = SetStatusDissectToggle;
            _ResetButtonStatus = SetStatusResetButton;
        }

        // The Multiselect entry pairs the tools UI's multiselect toggle with
        // MultiselectScrollView. It goes into the list exposed through ModelUIManager's
        // PartToolsUIManager.
        PartToolInfo PartToolInfo2 = new PartToolInfo();
        PartToolInfo2._Toggle = ModelUIManager.s_Instance.ToolsUIManager._ModelSpecificToggleWithOptions[FunctionsIds.Multiselect.ToString()]._Toggle;
        PartToolInfo2._ScrollView = ModelUIManager.s_Instance.PartToolsUIManager.PartToolsPanel.MultiselectScrollView;
        PartToolInfo2._Label = FunctionsIds.Multiselect.ToString();
        ModelUIManager.s_Instance.PartToolsUIManager._PartToolsUIList.Add(PartToolInfo2);

        // Each += below has a matching -= in DestroyFeature. _ClosePartToolsPanel is assigned
        // rather than added, and DestroyFeature sets it back to null.
        AnatomyModuleManager.Instance.PartToolsManager.NotifyUIResetButton += SetResetButtonOnWithoutNotify;
        AnatomyModuleManager.Instance._OnSelectionChangePartTool += PartToolsCheckSelection;
        AnatomyModuleManager.Instance._ClosePartToolsPanel = ClosePartToolsPanel;
        PartToolsManager.s_SelectionController.OnSelectionChange += SetSelectedText;
        AnatomyModuleManager.Instance.FeatureMappingManager.SetHideToggleActive += SetHideToggleActive;
        _SetMultiSelectionPartToolsPanel = SetMultiSelectionPartToolsPanel;
        UpdateHide = UpdateHideUI;
        // Whenever the definition text is set, the scroll view height is recalculated from it.
        AnatomyDataManager.Instance.SetDefinitionText += AdjustDefinitionRect;
        if (!AppManager.Instance._IsVR)
        {
            _IsolateToggleStatus = SetIsolateStatus;
        }

        if (AppManager.Instance._IsPhone)
        {
            // On phone the info row is hidden, since its toggles were placed in the functions row;
            // it stays active so its ToggleGroup keeps the info toggles exclusive.
            _partToolsPanel.PartToolsInfoToggles.transform.localScale = Vector3.zero;
            // ignoreLayout keeps the zero-scaled row from taking space in its parent layout.
            _partToolsPanel.PartToolsInfoToggles.AddComponent<LayoutElement>().ignoreLayout = true;
            UpdateBonemapsToggles += UpdateInfoTogglesList;
        }

        AnatomyModuleManager.Instance.PartToolsManager.OnHideSelectedPartByPressingDelete += TurnOffHideToggleByPressingDelete;

        if (!AppManager.Instance._IsVR)
        {
            _SetIsolateToggleNotify = SetIsolateNotify;
        }
        // Yielding null lets the calling coroutine resume on the next frame.
        yield return null;
    }
    /// <summary>
    /// Undoes InitializeFeature's event hooks and Action assignments, then clears the shared lists
    /// and the static instance.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        if (AppManager.Instance._IsPhone)
        {
            UpdateBonemapsToggles -= UpdateInfoTogglesList;
        }
        AnatomyModuleManager.Instance._OnSelectionChangePartTool -= PartToolsCheckSelection;
        PartToolsManager.s_SelectionController.OnSelectionChange -= SetSelectedText;
        AnatomyDataManager.Instance.SetDefinitionText -= AdjustDefinitionRect;
        AnatomyModuleManager.Instance.PartToolsManager.NotifyUIResetButton -= SetResetButtonOnWithoutNotify;
        AnatomyModuleManager.Instance.FeatureMappingManager.SetHideToggleActive -= SetHideToggleActive;
        AnatomyModuleManager.Instance.PartToolsManager.OnHideSelectedPartByPressingDelete -= TurnOffHideToggleByPressingDelete;
        AnatomyModuleManager.Instance._ClosePartToolsPanel = null;
        _SetMultiSelectionPartToolsPanel = null;
        _DissectToggleStatus = null;
        _ResetButtonStatus = null;
        _IsolateToggleStatus = null;
        UpdateHide = null;
        if (!AppManager.Instance._IsVR)
        {
            _SetIsolateToggleNotify = null;
        }

        _partToolsUIList.Clear();
        _ColoredElements.Clear();
        _infoTogglesMobile.Clear();
        yield return LanguagesController.Instance._SetPrimaryLanguage -= SetPrimaryLanguageText;
        yield return LanguagesController.Instance._SetSecondaryLanguage -= SetSecondaryLanguageText;
        // With the field null, the next s_Instance access creates a new instance.
        PartToolsUIManager._instance = null;
        yield return null;
    }

    /// <summary>
    /// Handler attached to UpdateBonemapsToggles on phone, so toggles passed in later join the
    /// mobile info set.
    /// </summary>
    private void UpdateInfoTogglesList(GameObject newToggle)
    {
        _infoTogglesMobile.Add(newToggle);
    }
    /// <summary>
    /// Each call clones the full-screen cadaver panel as a sibling of the main one and adds a title
    /// label and an exit button. It then shows the clone with the given sprite. The clone's label
    /// and button are registered in the main panel's _ColoredElements list.
    /// </summary>
    public void CreateNewCadaver(Sprite cadaverimg, string cadaverimgtitle)
    {
        CadaverFullScreenPanel _CadaverFullScreenPanelCloned = UnityEngine.Object.Instantiate(ModelUIManager.s_Instance._CanvasUIReferencesHolder._CadaverFullScreenPanel, _cadaverFullScreenPanel.transform.parent);

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _CadaverFullScreenPanelCloned.transform, cadaverimgtitle, AppManager.Instance._UIData._HeaderTextSettings, _CadaverFullScreenPanelCloned._CadaverFullScreenHeaderRect, cadaverimgtitle, (textinfo) =>
        {
            _cadaverFullScreenPanel._ColoredElements.Add(textinfo);

            if (AppManager.Instance._IsVR)
            {
                textinfo._LabelText.horizontalOverflow = HorizontalWrapMode.Wrap;
                textinfo._LabelText.resizeTextForBestFit = true;
            }

        });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _CadaverFullScreenPanelCloned.transform, "I0120", "", ItemStatus.Active, () =>
            {
                // Destroy takes effect after the current frame, so the clone's transform is still
                // readable for the sibling index sent below.
                UnityEngine.Object.Destroy(_CadaverFullScreenPanelCloned.gameObject);

                if (!NetworkManager.Instance.CheckNet())
                    return;
                Dictionary<string, object> Data = new Dictionary<string, object>();
                Data.Add("Status", false);
                // CadaverIndex holds the clone's sibling index under the shared parent, which
                // tells which cadaver view was closed.
                Data.Add("CadaverIndex", _CadaverFullScreenPanelCloned.transform.GetSiblingIndex());
                Data.Add("CadaverImageID", "");
                Data.Add("Order", NetworkManager.IncStateCounter());

                NetworkManager.OnModeAction?.Invoke((int)NetworkManager.Mode.CADAVER, Data);

            }, _CadaverFullScreenPanelCloned._ExitCadaverButtonRect, (buttonInfo) =>
            {
                _cadaverFullScreenPanel._ColoredElements.Add(buttonInfo);
            });




        _CadaverFullScreenPanelCloned.CadaverFullScreenImage.sprite = cadaverimg;
        _CadaverFullScreenPanelCloned.SetPanelActive(true);

    }

    /// <summary>
    /// Setting isOn to false notifies listeners. The dissect callback therefore runs with false,
    /// calling EnableDissect(true) and sending a MICROSCOPIC message if the network check passes.
    /// </summary>
    public void ResetDissectUI()
    {
        _partToolsPanel._DissectToggle.GetComponentInChildren<Toggle>().isOn = false;
    }

    /// <summary>
    /// Shows the Hide toggle as on without running its visibility callback; the Tester line logs
    /// the resulting state.
    /// </summary>
    private void TurnOffHideToggleByPressingDelete()
    {
        _partToolsPanel.Hide.SetIsOnWithoutNotify(true);
        Tester.PrintString("is part tools hide on : " + _partToolsPanel.Hide.isOn, "white");
    }

    /// <summary>
    /// _resetButton is null until the Hide toggle's creation callback has run, hence the check.
    /// </summary>
    private void SetResetButtonOnWithoutNotify()
    {
        if (_resetButton != null)
        {
            _resetButton._Toggle.SetIsOnWithoutNotify(true);
        }
    }
    /// <summary>
    /// Off phone the scroll view height becomes the text's preferred height plus the scroll
    /// scaler's height and the holder's top and bottom padding. For example, 120 + 30 + 10 + 10
    /// gives 170, and the width is kept. On phone only the definition holder is moved back to
    /// position 0,0.
    /// </summary>
    private void AdjustDefinitionRect()
    {
        if (!AppManager.Instance._IsPhone)
        {
            RectTransform view = _partToolsPanel.PartScrollViewHolder.GetComponent<RectTransform>();
            float contentHeight = _partToolsPanel._DefinitionText.preferredHeight + _partToolsPanel._PartToolsScrollScale.GetComponent<RectTransform>().sizeDelta.y + _partToolsPanel._DefinitionHolder.GetComponent<LayoutGroup>().padding.top + _partToolsPanel._DefinitionHolder.GetComponent<LayoutGroup>().padding.bottom;
            view.sizeDelta = new Vector2(view.sizeDelta.x, contentHeight);
        }
        else
        {
            _partToolsPanel._DefinitionHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

        }
    }
    /// <summary>
    /// Acts only under single selection with a non-empty id. Toggle state is refreshed only for
    /// spawned parts, because UpdatePartToolsPartState indexes _SpawnedParts directly; the info UI
    /// is refreshed either way.
    /// </summary>
    public void PartToolsCheckSelection()
    {
        if (!SelectionController.s_MultiSelectionEnabled && !String.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
        {
            if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
            {
                UpdatePartToolsPartState(PartToolsManager.s_SelectionController._SelectedPartId);
            }
            UpdatePartToolsInfoUI();
        }
    }
    /// <summary>
    /// Definition is enabled only when the selected data text is non-empty and is switched off
    /// silently otherwise. Clinical is always enabled. Cadaver needs existing image paths plus
    /// function availability; without paths its view is hidden and it is switched off. It ends by
    /// re-syncing the scroll views.
    /// </summary>
    public void UpdatePartToolsInfoUI()
    {
        if (_partToolsPanel.Definition != null)
        {
            if (String.IsNullOrEmpty(AnatomyDataManager.Instance._SelectedDataTextInfo))
            {
                _partToolsPanel.Definition.interactable = false;
                _partToolsPanel.Definition.SetIsOnWithoutNotify(false);
            }
            else
                _partToolsPanel.Definition.interactable = true;
        }
        _partToolsPanel.Clinical.interactable = true;

        if (PartToolsManager.s_CadaverImages.PathIdExists())
        {
            _partToolsPanel.Cadaver.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable(FunctionsIds.Cadaver.ToString());

        }
        else
        {
            _partToolsPanel.Cadaver.interactable = false;
            _partToolsPanel._CadaverScrollView.SetActive(false);
            _partToolsPanel.Cadaver.SetIsOnWithoutNotify(false);
        }

        UpdatePartToolsUIOnClose();
    }
    /// <summary>
    /// Requires id to be a key of _SpawnedParts. Fade mirrors the part's fade flag, and Hide is
    /// locked while the selected id is a feature-map key.
    /// </summary>
    public void UpdatePartToolsPartState(string id)
    {
        if (AnatomyDataManager.Instance._SpawnedParts[id]._Fade)
        {
            _partToolsPanel.Fade.SetIsOnWithoutNotify(true);
        }
        else
        {
            _partToolsPanel.Fade.SetIsOnWithoutNotify(false);
        }

        if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
        {
            _partToolsPanel.Hide.interactable = false;
        }
        else
        {
            _partToolsPanel.Hide.interactable = true;
        }
    }
    /// <summary>
    /// Shows the scroll view of each listed toggle that is on and has one. The holder is active
    /// only if at least one qualified. For example, Definition alone being on shows its view and
    /// the holder, while none on hides the holder. Views of toggles that are off are not hidden
    /// here.
    /// </summary>
    public void UpdatePartToolsUIOnClose()
    {
        bool valuechanged = false;
        foreach (PartToolInfo e in _partToolsUIList)
        {
            if (e._Toggle.isOn && e._ScrollView != null)
            {
                e._ScrollView.SetActive(true);
                valuechanged = true;
            }
        }

        _partToolsPanel.PartScrollViewHolder.SetActive(valuechanged);
    }
    /// <summary>
    /// Hides the scroll view of every entry whose label differs from label. The holder is shown
    /// whenever an entry with that label is listed, whatever its toggle state.
    /// </summary>
    public void UpdatePartToolsUIOnOpen(string label)
    {
        bool valuechanged = false;
        foreach (PartToolInfo e in _partToolsUIList)
        {
            if (e._Label == label)
            {
                valuechanged = true;
                continue;
            }
            else if (e._Label != label && e._ScrollView != null)
            {
                e._ScrollView.gameObject.SetActive(false);
            }
        }

        _partToolsPanel.PartScrollViewHolder.SetActive(valuechanged);
    }

    /// <summary>
    /// Hide is locked for a selected spawned part flagged as a feature map and unlocked otherwise.
    /// With no selection, or an unspawned part, it is left unchanged.
    /// </summary>
    public void SetHideToggleActive()
    {
        if (!String.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId) && AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
        {
            if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[PartToolsManager.s_SelectionController._SelectedPartId]._PartStateData._IsFeatureMap)
            {
                _partToolsPanel.Hide.interactable = false;
            }
            else
            {
                _partToolsPanel.Hide.interactable = true;
            }
        }
    }
    /// <summary>
    /// Bound to UpdateHide: re-enables Hide and clears it without running its callback.
    /// </summary>
    private void UpdateHideUI()
    {
        _partToolsPanel.Hide.interactable = true;
        _partToolsPanel.Hide.SetIsOnWithoutNotify(false);
    }
    /// <summary>
    /// Does nothing under multi-selection. It activates the panel if needed and rebuilds the layout
    /// immediately so sizes are current before the controls below change.
    /// </summary>
    public void OpenPartToolsPanel(bool hasBonemaps, bool issubpartselected, string systemid = "")
    {
        if (!SelectionController.s_MultiSelectionEnabled)
        {
            if (!_partToolsPanel.IsPanelActive())
            {
                _partToolsPanel.SetPanelActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(_partToolsPanel.GetComponent<RectTransform>());
            }
            if (AppManager.Instance._IsPhone)
            {
                if (!hasBonemaps)
                {
                    foreach (ItemToggleInfo systempick in _partToolsPanel._FeatureMapsToggleDict.Values)
                    {
                        systempick.gameObject.SetActive(false);
                    }
                }
                AnatomyModuleManager.Instance.AnatomyDataManager.DeleteAnatomyHierarchyButtons?.Invoke();
                // On phone the functions row is scrolled back to x = 0 and keeps its y position.
                _partToolsPanel.PartToolsFuntionsToggles.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _partToolsPanel.PartToolsFuntionsToggles.GetComponent<RectTransform>().anchoredPosition.y);
            }
            // A whole-part selection shows the part toggles, voice and bonemaps (off phone). A
            // sub-part selection hides them and switches every info toggle off.
            if (!issubpartselected)
            {
                if (!String.IsNullOrEmpty(systemid))
                {
                    AnatomyModuleManager.Instance.ModelUIManager.FeatureMappingUIManager._UpdateFeatureMapsPanel?.Invoke(systemid);
                }

                if (!AppManager.Instance._IsPhone)
                {
                    _partToolsPanel._BonemapsPanel.SetActive(hasBonemaps);
                }

                // Without bonemaps, every feature-map toggle is cleared silently, so none stays on
                // from the previous part.
                if (!hasBonemaps)
                {
                    foreach (ItemToggleInfo systempick in _partToolsPanel._FeatureMapsToggleDict.Values)
                    {
                        systempick.SetIsOnWithoutNotify(false);
                    }
                }
                _partToolsPanel.PartTogglesHolder.SetActive(true);

                // Voice exists only off web, matching the guard used when it was created.
                if (!AppManager.Instance._IsWeb)
                {
                    _partToolsPanel.Voice.SetActive(true);
                }


                _partToolsPanel._DissectToggle.gameObject.SetActive(false);
                if (AppManager.Instance._IsVR)
                {
                    _partToolsPanel._ResetMicroButton.gameObject.SetActive(false);
                }
            }
            else
            {
                _partToolsPanel.PartTogglesHolder.SetActive(false);
                _partToolsPanel._BonemapsPanel.SetActive(false);
                foreach (ItemToggleInfo systempick in _partToolsPanel._FeatureMapsToggleDict.Values)
                {
                    systempick.SetIsOnWithoutNotify(false);
                }
                if (!AppManager.Instance._IsWeb)
                {
                    _partToolsPanel.Voice.SetActive(false);
                }

                // These assignments notify listeners, so each info tool's callback runs with
                // false. Clinical's callback also sends a CLINICAL message.
                if (_partToolsPanel.Cadaver.isOn)
                {
                    _partToolsPanel.Cadaver.isOn = false;
                }
                if (_partToolsPanel.Definition.isOn)
                {
                    _partToolsPanel.Definition.isOn = false;
                }
                if (_partToolsPanel.Clinical.isOn)
                {
                    _partToolsPanel.Clinical.isOn = false;
                }
                if (_partToolsPanel.Definition.isOn)
                {
                    _partToolsPanel.Definition.isOn = false;
                }
            }


            // Re-syncs scroll views with whichever info toggles remain on.
            UpdatePartToolsUIOnClose();
        }
    }
    /// <summary>
    /// Bound to _SetMultiSelectionPartToolsPanel. Feature-map toggles are cleared and made
    /// interactable according to availability. On phone they and the info controls are hidden while
    /// multi-selection is on and shown when it is off.
    /// </summary>
    private void SetMultiSelectionPartToolsPanel(bool isMultiSelection)
    {
        AnatomyDataManager.Instance.DeleteAnatomyHierarchyButtons?.Invoke();
        foreach (ItemToggleInfo systempick in _partToolsPanel._FeatureMapsToggleDict.Values)
        {
            systempick._Toggle.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable(FunctionsIds.FeatureMaps.ToString());
            systempick.SetIsOnWithoutNotify(false);
        }
        _partToolsPanel._BonemapScrollview.SetActive(false);
        if (AppManager.Instance._IsPhone)
        {

            foreach (KeyValuePair<string, ItemToggleInfo> bonemapbarbutton in _partToolsPanel._FeatureMapsToggleDict)
            {
                bonemapbarbutton.Value.gameObject.SetActive(!isMultiSelection);
            }

            foreach (GameObject infoToggle in _infoTogglesMobile)
            {
                infoToggle.SetActive(!isMultiSelection);
            }
        }
        UpdatePartToolsUIOnClose();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_partToolsPanel.GetComponent<RectTransform>());

        _partToolsPanel.SetPanelActive(isMultiSelection);
        // The primary label shows the count, for example "Selected Parts : 3", and the secondary
        // label's parent is hidden during multi-selection.
        _partToolsPanel._SelectedPrimaryLanguageName.text = string.Format("Selected Parts : {0}", PartToolsManager.s_SelectionController._SelectedPartsIds.Count);
        _partToolsPanel._SecondaryLanguageParent.SetActive(!isMultiSelection);
        _partToolsPanel._BonemapsPanel.SetActive(false);
        _partToolsPanel.Voice.SetActive(false);
        UpdateFeatureMapUI();

        // The part toggles holder only ever gets activated here and is not hidden when it is
        // already active.
        if (!_partToolsPanel.PartTogglesHolder.activeSelf)
        {
            _partToolsPanel.PartTogglesHolder.SetActive(isMultiSelection);
        }
        if (!AppManager.Instance._IsPhone)
        {
            // Off phone the info row is hidden in multi-selection. On phone it is already
            // zero-scaled and its controls are handled above.
            _partToolsPanel.PartToolsInfoToggles.SetActive(!isMultiSelection);
        }

        _partToolsPanel.MultiselectScrollView.SetActive(isMultiSelection);
        // Using the Multiselect label hides every other listed view and leaves the holder shown.
        UpdatePartToolsUIOnOpen(FunctionsIds.Multiselect.ToString());
        // Assigning isOn runs each info tool's callback with false, so no single-part tool stays
        // open during multi-selection.
        if (_partToolsPanel.Cadaver.isOn)
        {
            _partToolsPanel.Cadaver.isOn = false;
        }
        if (_partToolsPanel.Definition.isOn)
        {
            _partToolsPanel.Definition.isOn = false;
        }
        if (_partToolsPanel.Clinical.isOn)
        {
            _partToolsPanel.Clinical.isOn = false;
        }
    }
    /// <summary>
    /// Subscribed to selection changes. Under multi-selection it refreshes the count and hides the
    /// bonemaps panel, and hides the bonemap scroll view when the count reaches zero. Under single
    /// selection an empty id closes the panel and clears the names. Otherwise both names are
    /// translated and Hide is reset to off and interactable.
    /// </summary>
    public void SetSelectedText()
    {
        if (SelectionController.s_MultiSelectionEnabled)
        {
            if (_partToolsPanel != null)
            {
                _partToolsPanel._SelectedPrimaryLanguageName.text = string.Format("Selected Parts : {0}", PartToolsManager.s_SelectionController._SelectedPartsIds.Count);
                _partToolsPanel._BonemapsPanel.SetActive(false);
                if (PartToolsManager.s_SelectionController._SelectedPartsIds.Count == 0)
                {
                    _partToolsPanel._BonemapScrollview.SetActive(false);
                    UpdatePartToolsUIOnClose();
                }
            }

            AnatomyModuleManager.Instance._ClosePartToolsPanel?.Invoke();

        }
        else
        {
            if (_partToolsPanel != null)
            {
                if (String.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    ClosePartToolsPanel();
                    _partToolsPanel._SelectedPrimaryLanguageName.text = "";
                    _partToolsPanel._SelectedSecondaryLanguageName.text = "";
                    AnatomyModuleManager.Instance.FeatureMappingManager._DeleteSelectedFeatureMap?.Invoke();
                }
                else
                {
                    _partToolsPanel._SelectedPrimaryLanguageName.text = LanguagesController.Instance.ReturnTranslationofId(PartToolsManager.s_SelectionController._SelectedPartId);
                    _partToolsPanel._SelectedSecondaryLanguageName.text = LanguagesController.Instance.ReturnTranslationofId(PartToolsManager.s_SelectionController._SelectedPartId, LanguagesController.Instance._SelectedSecondaryLanguage);
                    _partToolsPanel.Hide.SetIsOnWithoutNotify(false);
                    _partToolsPanel.Hide.interactable = true;
                }
            }
        }
    }
    /// <summary>
    /// Closes the panel and clears the hierarchy buttons, outside multi-selection only.
    /// </summary>
    private void ClosePartToolsPanel()
    {
        Tester.PrintString("Close part tools panel", "white");
        if (!SelectionController.s_MultiSelectionEnabled)
        {
            if (_partToolsPanel != null)
            {
                _partToolsPanel.ClosePanel();
            }

            AnatomyDataManager.Instance.DeleteAnatomyHierarchyButtons?.Invoke();
        }
    }
    /// <summary>
    /// Language handlers translate the currently selected id again, so the labels follow a language
    /// switch without a new selection.
    /// </summary>
    private void SetPrimaryLanguageText()
    {
        _partToolsPanel._SelectedPrimaryLanguageName.text = LanguagesController.Instance.ReturnTranslationofId(PartToolsManager.s_SelectionController._SelectedPartId);
    }
    private void SetSecondaryLanguageText()
    {
        _partToolsPanel._SelectedSecondaryLanguageName.text = LanguagesController.Instance.ReturnTranslationofId(PartToolsManager.s_SelectionController._SelectedPartId, LanguagesController.Instance._SelectedSecondaryLanguage);
    }

    /// <summary>
    /// Shows or hides the dissect toggle created hidden in InitializeFeature; the Tester line logs
    /// the status.
    /// </summary>
    private void SetStatusDissectToggle(bool status)
    {
        _partToolsPanel._DissectToggle.gameObject.SetActive(status);
        Tester.Log("CALLED FROM " + status, "white");
    }
    private void SetStatusResetButton(bool status)
    {
        _partToolsPanel._ResetMicroButton.gameObject.SetActive(status);
    }
    /// <summary>
    /// An empty systemid sets Isolate to status directly. Otherwise Isolate is cleared only if the
    /// selected part belongs to that system, which needs the selected id to be a key of _PartInfos.
    /// </summary>
    private void SetIsolateStatus(bool status, string systemid)
    {
        if (String.IsNullOrEmpty(systemid))
        {
            _partToolsPanel.Isolate.SetIsOnWithoutNotify(status);
        }
        else
        {
            if (!String.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId) && systemid == AnatomyDataManager.Instance._PartInfos[PartToolsManager.s_SelectionController._SelectedPartId]._SystemId)
            {
                _partToolsPanel.Isolate.SetIsOnWithoutNotify(false);
                Tester.PrintString("Set isolate false on system close", "white");
            }

        }
    }
    /// <summary>
    /// Closes the panel and removes feature maps, then clears Definition, Isolate (outside VR),
    /// FadeOther and Clinical without running their callbacks. Fade, Hide and Cadaver are left as
    /// they are.
    /// </summary>
    public void ResetAllTools()
    {
        ClosePanelOnChangeMode();
        _partToolsPanel.Definition.SetIsOnWithoutNotify(false);
        if (!AppManager.Instance._IsVR)
        {
            _partToolsPanel.Isolate.SetIsOnWithoutNotify(false);
        }
        _partToolsPanel.FadeOther.SetIsOnWithoutNotify(false);
        _partToolsPanel.Clinical.SetIsOnWithoutNotify(false);
    }
    /// <summary>
    /// The panel's vertical layout is disabled while the feature-maps panel updates with an empty
    /// system id. Re-enabling it marks the layout for rebuild.
    /// </summary>
    public void UpdateFeatureMapUI()
    {
        _partToolsPanel.gameObject.GetComponent<VerticalLayoutGroup>().enabled = false;
        AnatomyModuleManager.Instance.ModelUIManager.FeatureMappingUIManager._UpdateFeatureMapsPanel?.Invoke("");
        _partToolsPanel.gameObject.GetComponent<VerticalLayoutGroup>().enabled = true;
    }

    private void SetIsolateNotify()
    {
        _partToolsPanel.Isolate.SetIsOnWithoutNotify(false);
    }

    /// <summary>
    /// FeatureMappingManager may be null here, hence the null-conditional call before closing the
    /// panel.
    /// </summary>
    public void ClosePanelOnChangeMode()
    {
        AnatomyModuleManager.Instance.FeatureMappingManager?.DeleteAllFeatureMaps();
        ClosePartToolsPanel();
    }

}
