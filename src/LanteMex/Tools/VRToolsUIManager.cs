/*
 * Builds and drives the VR variant of the tools menu on top of ToolsUIManager: it creates the
 * VR-only toggles and buttons, moves tool option panels under a shared VR settings holder, and
 * decides which panels take part in layout as tools open and close. InitializeFeature must run
 * first. It creates the controls, registers the model-specific toggles and subscribes to dissolve,
 * explode, mode-change and reset events, which DestroyFeature removes again. Most tool listeners
 * call the base behaviour and then show or hide the settings holder through the
 * OpenToolOptionsHolder_VR delegate. The loadedScene flag passes state from the scene-load handler
 * to the next dissolve listener call.
 */
using LanteMex.Anatomy;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    public class VRToolsUIManager : ToolsUIManager
    {
        /// <summary>
        /// Set in InitializeFeature to show or hide toolsPanel._VrToolsSettingsHolder. It is null
        /// before initialization and after DestroyFeature, so every call uses ?.Invoke.
        /// </summary>
        private System.Action<bool> OpenToolOptionsHolder_VR;

        /// <summary>
        /// Filled in by the search toggle's creation callback so CloseAllTools can switch search
        /// off. It stays null if that callback never ran.
        /// </summary>
        private Toggle _searchCurrentToggleVR;

        /// <summary>
        /// Set by the scene-load handler just before it calls OpenDissolveToolListener. That
        /// listener clears it on its next call and skips its usual panel changes once.
        /// </summary>
        private bool loadedScene;

        private Dictionary<string, bool> _temporarydissolvedict = new Dictionary<string, bool>();

        public override IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // Runs the base setup to completion before any VR controls are built.
            yield return base.InitializeFeature();

            OpenToolOptionsHolder_VR = (bool status) => {
                toolsPanel._VrToolsSettingsHolder.gameObject.SetActive(status);
            };
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, toolsPanel._PanelTitleRect.parent, "Tools ", AppManager.Instance._UIData._HeaderTextSettings, toolsPanel._PanelTitleRect, "MM0120",
            (textInfo) => {
                _ToolsColoredElements.Add(textInfo);
            });

            // Search toggle. Its listener returns early when the Search function is unavailable.
            // Otherwise it sets the search panel to the toggle state and passes the inverse to
            // ToggleSearchPanel.
            ToolToggleWithOptions searchToggleWithOptions = CreateToolToggleWithOptions("I0062", "MM0009",
                toolsPanel._ArtifactToolsToggleGroup, (status) => {
                    if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search"))
                        return;
                    _referencies._SearchPanel.SetPanelActive(status);
                    ToggleSearchPanel(!status);
                }, (togglegameobject) => {
                    _searchCurrentToggleVR = togglegameobject.GetComponent<ToolToggleWithOptions>()._Toggle;
                });
            // The toggle is also made non-interactable when Search is unavailable, so in that case
            // users cannot turn it on at all.
            searchToggleWithOptions._Toggle.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search");
            // Lets the search UI close itself by switching this toggle off. Setting isOn through
            // the property raises the Toggle's value-changed event, so its listeners run as well.
            ModelUIManager.s_Instance.SearchUIManager.CloseSearch = () =>
            {
                searchToggleWithOptions._Toggle.isOn = false;
            };
            // Registering the toggle here lets OnModeChangeVR show it only in Model mode and turn
            // it off on other mode changes.
            _modelSpecificToggleWithOptions.Add(FunctionsIds.Search.ToString(), searchToggleWithOptions);

            // The hand-panel toggle and the tools toggle share this group, so turning one on turns
            // the other off. allowSwitchOff lets both be off at the same time.
            ToggleGroup toolsMenuToggleGroup = _referencies._ToolsPanel._VrToolsTogglePosition.parent.gameObject.AddComponent<ToggleGroup>();
            toolsMenuToggleGroup.allowSwitchOff = true;

            GameObject handstatus = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _referencies._ToolsPanel._VrToolsTogglePosition.parent, "I0127", "", ItemStatus.Active, (value) =>
            {
                CanvasUIReferencesHolder.s_Instance._ToolsPanel._VrPinedPanelsHolder.SetActive(value);
            }, _referencies._ToolsPanel._VrToolsTogglePosition.GetComponent<RectTransform>(),
            (toggleinfo) => {
                _ToolsColoredElements.Add(toggleinfo);
                toggleinfo._Toggle.group = toolsMenuToggleGroup;
                CanvasUIReferencesHolder.s_Instance._ToolsPanel._VrMainPanelToggle = toggleinfo._Toggle;
            });
            // The hand-panel toggle is created hidden and placed first among its siblings.
            handstatus.SetActive(false);
            handstatus.transform.SetAsFirstSibling();

            // In VR, turning the tools toggle on first force-closes every sibling panel, then
            // opens the tools panel with the extra true argument. Turning it off, or any use
            // outside VR, only sets the panel state.
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _referencies._ToolsPanel._VrToolsTogglePosition, "I0077", "", ItemStatus.Active, (value) => {
                if (AppManager.Instance._IsVR && value)
                {
                    ResetAllHandPanels();
                    CanvasUIReferencesHolder.s_Instance._ToolsPanel.SetPanelActive(value, true);
                }
                else
                {
                    CanvasUIReferencesHolder.s_Instance._ToolsPanel.SetPanelActive(value);
                }
            }, _referencies._ToolsPanel._VrToolsTogglePosition.GetComponent<RectTransform>(),
            (toggleinfo) => {
                CanvasUIReferencesHolder.s_Instance._ToolsPanel._toolsToggle = toggleinfo._Toggle;
                _ToolsColoredElements.Add(toggleinfo);
                toggleinfo._Toggle.group = toolsMenuToggleGroup;
            });
            // Reads the _toolsToggle assigned in the creation callback above, so that callback
            // must already have run at this point.
            CanvasUIReferencesHolder.s_Instance._ToolsPanel._toolsToggle.transform.localPosition = Vector3.zero;

            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _referencies._ToolsPanel._VrSwitchHandButtonPosition, "I0111", "", ItemStatus.Active, (() =>
            {
                // Moves the tools panel to the other hand and switches the controllers, in that
                // order.
                VrOnHandUiPanelsController.ChangeToolsPanelHand();
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SwitchControllers();
            }), _referencies._ToolsPanel._VrSwitchHandButtonPosition.GetComponent<RectTransform>(), (buttonInfo) =>
            {
                _ToolsColoredElements.Add(buttonInfo);
            }).transform.localPosition = Vector3.zero;

            ///CLOSE BUTTON
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _genericToolsPanel._ClosePanelButtonRect.parent, "I0005", "", ItemStatus.Active, () =>
            {
                CloseAllTools();
            }, _genericToolsPanel._ClosePanelButtonRect, (buttonInfo) =>
            {
                _ToolsColoredElements.Add(buttonInfo);
            });

            ((SliceDissolveVR)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).UpdateDissolveUIOnLoadScene += UpdateLoadSceneUIOnLoadVR;
            // These subscriptions must match the unsubscriptions in DestroyFeature. The dissolve
            // manager is cast to SliceDissolveVR on both sides, and the cast throws if the manager
            // is another type.
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene += UpdateExplodeUIOnLoadSceneVR;
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible = true;
            // Applies the None mode once so the model-specific toggles start hidden. This happens
            // before subscribing to later mode changes.
            OnModeChangeVR(ModelModes.None);
            AnatomyModuleManager.Instance._OnModeChange += OnModeChangeVR;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.ResetToolsUI += ResetToolsUIVR;
        }

        public override IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // Clears the dictionary before the base teardown, then drops the delegate and removes
            // each handler added in InitializeFeature.
            _temporarydissolvedict.Clear();
            yield return base.DestroyFeature();
            OpenToolOptionsHolder_VR = null;
            AnatomyModuleManager.Instance._OnModeChange -= OnModeChangeVR;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.ResetToolsUI -= ResetToolsUIVR;
            ((SliceDissolveVR)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).UpdateDissolveUIOnLoadScene -= UpdateLoadSceneUIOnLoadVR;
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene -= UpdateExplodeUIOnLoadSceneVR;

        }
        /// <summary>
        /// Restores the dissolve UI from loaded scene data. loadedScene is set before
        /// OpenDissolveToolListener runs, so that call skips hiding the toggle content and opening
        /// dissolve settings. The lines after it then show the content, hide the settings holder,
        /// close sharing and show the tools panel.
        /// </summary>
        private void UpdateLoadSceneUIOnLoadVR(bool status, bool isVisible, List<FunctionDissolvedData> dissolvedData)
        {
            UpdateDissolveSystemsOnLoadScene(dissolvedData);
            loadedScene = true;
            OpenDissolveToolListener(status);
            SetDissolveHideStatus(isVisible);
            toolsPanel._ToolsToggleContentHolder.gameObject.SetActive(true);
            OpenToolOptionsHolder_VR?.Invoke(false);
            CloseShareToolPanel();
            toolsPanel.SetPanelActive(true);
        }

        /// <summary>
        /// Walks every child of the tools panel's parent, including the tools panel itself. Each
        /// child that has a PanelBase is force-closed, and its name is logged first.
        /// </summary>
        public void ResetAllHandPanels()
        {
            foreach (Transform child in CanvasUIReferencesHolder.s_Instance._ToolsPanel.transform.parent)
            {
                if (child.GetComponent<PanelBase>())
                {
                    Tester.Log(child.name);
                    child.GetComponent<PanelBase>().ForceClosePanel();
                }
            }
        }

        /// <summary>
        /// While explode is on, its panel joins the layout, and both the tool toggle content and
        /// its parent are hidden. Turning explode off reverses all three.
        /// </summary>
        protected override void TriggerExplodeUI(bool status)
        {
            base.TriggerExplodeUI(status);
            _referencies._ExplodeToolPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
            _referencies._ToolsPanel._ToolsToggleContentHolder.parent.gameObject.SetActive(!status);
        }

        /// <summary>
        /// In VR, screen notes are placed under the VR spawn transform.
        /// </summary>
        protected override Transform GetScreenNoteHolder()
        {
            return CanvasUIReferencesHolder.s_Instance.ScreenNotesVRSpawn.transform;
        }

        protected override void CreateMultiselect()
        {
            base.CreateMultiselect();
        }

        protected override void CreatePaint()
        {
            // Adds a false entry to _settingsPanelStatus, the list that OnModeChangeVR reads by
            // index.
            _settingsPanelStatus.Add(false);
            ToolToggleWithOptions toggleWithOptions = CreateToolToggleWithOptions("I0014", "MM214",
                toolsPanel._ArtifactToolsToggleGroup, OpenPaintToolListener);
            _ToolsWithSettingsWindow.Add(ToolsIds.Paint, toggleWithOptions);
            MenuToggleInfo paintToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, toggleWithOptions._OptionsHolder,
                "I0027", "", ItemStatus.Active, HidePaintTool, toggleWithOptions._ToolOptionRect,
                (toggleinfo) => {
                    // The hide-paint toggle starts on without raising HidePaintTool.
                    toggleinfo.SetIsOnWithoutNotify(true);
                    _ToolsColoredElements.Add(toggleinfo);
                }).GetComponent<MenuToggleInfo>();
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, toggleWithOptions._OptionsHolder, "I0116", "",
                ItemStatus.Active, _genericToolsManager.ClearPaintTool, toggleWithOptions._ToolOptionRect, (buttonInfo) => {
                    _ToolsColoredElements.Add(buttonInfo);
                });
            // worldPositionStays is false, so the options keep their local layout once moved under
            // the VR settings holder.
            toggleWithOptions._OptionsHolder.SetParent(toolsPanel._VrToolsSettingsHolder, false);
            toggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();
            _uiTools.Add(new UITool(ToolsIds.Paint, toggleWithOptions, paintToggle));
            _toolsTranslationIDs.Add(ToolsIds.Paint, "MM214");
        }

        protected override void CreateMenuDivider()
        {
            base.CreateMenuDivider();
        }

        protected override void CreateExplode()
        {
            base.CreateExplode();
        }

        /// <summary>
        /// Left empty without calling the base, so no screen-note tool is created in this class.
        /// </summary>
        protected override void CreateScreenNote()
        {
        }

        protected override void CreateRecord()
        {
            // Recording is never created on web. Outside VR the toggle gets no toggle group.
            if (!AppManager.Instance._IsWeb)
            {
                ToolToggleWithOptions toggleWithOptions = CreateToolToggleWithOptions("I0052", "MM0166", 
                    AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null, OpenRecordToolListener);

                GameObject recordCaptureButton = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, toggleWithOptions._OptionsHolder, "I0052", "", ItemStatus.Active, (status) =>
                {
                    // Starting or stopping a capture also changes the line renderer material on
                    // both hand controllers.
                    RecordingVideo(status);
                    Org_VRInteractorController.s_RightHandInstance.ChangeLineRendererMaterial(status);
                    Org_VRInteractorController.s_LeftHandInstance.ChangeLineRendererMaterial(status);
                }, toggleWithOptions._ToolOptionRect, (toggleInfo) => {
                    // The same capture toggle is stored in both _recordCurrentToggle and
                    // _recordingToggle.
                    _recordCurrentToggle = toggleInfo._Toggle;
                    _ToolsColoredElements.Add(toggleInfo);
                    _recordingToggle = toggleInfo._Toggle;
                });

                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, toggleWithOptions._OptionsHolder, "I0019", "", ItemStatus.Active, (() =>
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool.OpenVideoLibrary();
                    // Opening the video library disables the capture toggle. The close button or
                    // _CloseVideoLibraryUI enables it again.
                    _recordCurrentToggle.interactable = false;
                }), toggleWithOptions._ToolOptionRect, (buttonInfo) => {
                    _ToolsColoredElements.Add(buttonInfo);
                    _openRecordedFiles = buttonInfo._Button;
                });

                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, toggleWithOptions._OptionsHolder, "I0005", "", ItemStatus.Active, (() =>
                {
                    // The close button turns the record tool off, restores both line materials and
                    // closes the library. It then stops recording and resets the capture toggle
                    // without notify, so RecordingVideo is not called a second time.
                    toggleWithOptions._Toggle.isOn = false;
                    Org_VRInteractorController.s_RightHandInstance.ChangeLineRendererMaterial(false);
                    Org_VRInteractorController.s_LeftHandInstance.ChangeLineRendererMaterial(false);
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool.CloseVideoLibrary();
                    RecordingVideo(false);
                    recordCaptureButton.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
                    _recordCurrentToggle.interactable = true;
                }), toggleWithOptions._ToolOptionRect, (buttonInfo) => {
                    _ToolsColoredElements.Add(buttonInfo);
                });

                toggleWithOptions._OptionsHolder.SetParent(toolsPanel._VrToolsSettingsHolder, false);
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool._CloseVideoLibraryUI = () =>
                {
                    _recordCurrentToggle.interactable = true;
                    toggleWithOptions._Toggle.isOn = false;
                };
                toggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();
                // Record is registered with a null second toggle, unlike Paint.
                _uiTools.Add(new UITool(ToolsIds.Record, toggleWithOptions, null));
            }
        }

        protected override void CreateWeb()
        {
            base.CreateWeb();
        }

        protected override void CreateShareTool()
        {
            base.CreateShareTool();
        }

        protected override void OpenMultiselectListener(bool status)
        {
            base.OpenMultiselectListener(status);
        }

        /// <summary>
        /// Opening calls the tool-specific settings opener. Closing only takes the generic tools
        /// panel out of layout. In both cases the VR settings holder follows the status.
        /// </summary>
        private void OpenSettings(bool status, System.Action<bool> OpenToolSettings)
        {
            if (status)
            {
                OpenToolSettings?.Invoke(status);
            }
            else
            {
                _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
            }
            OpenToolOptionsHolder_VR?.Invoke(status);
        }

        protected override void OpenGrowthToolListener(bool status)
        {
            base.OpenGrowthToolListener(status);
            OpenSettings(status, OpenGrowthSettings);
        }
        protected override void OpenSpurToolListener(bool status)
        {
            base.OpenSpurToolListener(status);
            OpenSettings(status, OpenSpurSettings);
        }
        protected override void OpenPainToolListener(bool status)
        {
            base.OpenPainToolListener(status);
            OpenSettings(status, OpenPainSettings);
        }
        protected override void OpenPaintToolListener(bool status)
        {
            base.OpenPaintToolListener(status);
            OpenSettings(status, OpenPaintSettings);
        }
        /// <summary>
        /// Sets the dissolve status first. On the call that follows a scene load, the flag is only
        /// cleared. Otherwise the toggle content is hidden while dissolve is open and the dissolve
        /// settings are opened. Closing always removes the dissolve settings panel from layout.
        /// </summary>
        protected override void OpenDissolveToolListener(bool status) //Vr
        {
            SetDissolveStatus(status);
            if (loadedScene)
            {
                //No need to know state from here
                loadedScene = false;
            }
            else
            {
                _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
                OpenDissolveSettingsVR(status);
            }
            if (!status)
            {
                _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
            }
            SetDissolveToolOpenPerPlatform(status);
            // Nothing is sent when the network check fails. Otherwise the status and the next
            // value of the state counter go to OnModeAction under code 2200.
            if (!NetworkManager.Instance.CheckNet())
            {
                return;
            }

            Dictionary<string, object> data = new Dictionary<string, object> {
            { "Status", status },
            { "Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke(2200, data);
        }
        protected override void OpenScreenshotToolListener()
        {
            base.OpenScreenshotToolListener();
        }
        public override void OpenExplodeToolListener(bool status)
        {
            base.OpenExplodeToolListener(status);
            OpenToolOptionsHolder_VR?.Invoke(status);
        }
        protected override void OpenScreenNoteToolListener(bool status)
        {
            base.OpenScreenNoteToolListener(status);
            // Both branches hide the generic panel settings first. Only opening shows the
            // screen-note settings, and only closing takes the generic panel out of layout.
            if (status)
            {
                HideGenericToolsPanelSetting();
                OpenScreenNotesSettings(true);
            }
            else
            {
                HideGenericToolsPanelSetting();
                _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
            }
            OpenToolOptionsHolder_VR?.Invoke(status);

        }
        protected override void OpenRecordToolListener(bool status)
        {
            base.OpenRecordToolListener(status);
            // The toggle content is hidden while recording options are open.
            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
            OpenToolOptionsHolder_VR?.Invoke(status);
        }
        public override void OpenWebToolListener(bool status)
        {
            base.OpenWebToolListener(status);
        }
        public override void OpenShareToolListener(bool status)
        {
            base.OpenShareToolListener(status);
            // While sharing is open, its panel joins the layout and the toggle content and its
            // parent are hidden.
            _shareToolPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
            _referencies._ToolsPanel._ToolsToggleContentHolder.parent.gameObject.SetActive(!status);
        }

        /// <summary>
        /// The generic panel takes part in layout only while it is open. Dissolve settings are
        /// always taken out. The panel is then reset and titled with the ScreenNotes enum name.
        /// </summary>
        private void OpenScreenNotesSettings(bool status)
        {
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
            _referencies._GenericToolsPanel.SetPanelActive(status);
            ResetGenericToolsPanel();
            _referencies._GenericToolsPanel._ToolNameText.text = ToolsIds.ScreenNotes.ToString();
        }

        /// <summary>
        /// Growth, Spur, Pain and Paint all follow one pattern. The generic panel is in layout only
        /// while open, the dissolve settings panel is always removed, and the toggle content is
        /// hidden while open.
        /// </summary>
        protected override void OpenGrowthSettings(bool status)
        {
            base.OpenGrowthSettings(status);
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
        }
        protected override void OpenSpurSettings(bool status)
        {
            base.OpenSpurSettings(status);
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
        }
        protected override void OpenPainSettings(bool status)
        {
            base.OpenPainSettings(status);
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
        }
        protected override void OpenPaintSettings(bool status)
        {
            base.OpenPaintSettings(status);
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;

            _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(!status);
        }
        /// <summary>
        /// The inverse of the generic settings pattern: the generic panel leaves layout and the
        /// dissolve panel joins it while open. The Dissolve entry must exist in
        /// _modelSpecificToggleWithOptions, or the indexer throws.
        /// </summary>
        private void OpenDissolveSettingsVR(bool status)
        {
            base.OpenDissolveSettings(status);
            _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
            _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = !status;
            OpenToolOptionsHolder_VR?.Invoke(status);
            _modelSpecificToggleWithOptions[ToolsIds.Dissolve.ToString()].SetOptionsPanelStatus(status);
        }

        protected override void HideDissolveTool(bool status)
        {
            base.HideDissolveTool(status);
            // _IsVisible is set before SetDissolveToolOpenPerPlatform runs. As a result, that call
            // opens the tool exactly when status is true.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible = status;
            SetDissolveToolOpenPerPlatform(status);
            SetDissolveHideStatus(status);
        }
        public override void HideDissolveListener(bool status)
        {
            HideDissolveTool(status);
        }

        /// <summary>
        /// Toggles are visible only in Model mode. An enabled toggle has its settings turned off
        /// and is switched off, but only when the new mode is not None. For example, the initial
        /// call with None hides everything and switches nothing off.
        /// </summary>
        public void OnModeChangeVR(ModelModes modelMode)
        {
            foreach (var toggle in _modelSpecificToggleWithOptions.Values)
            {
                toggle.gameObject.SetActive(modelMode == ModelModes.Model);
                if (!(modelMode != ModelModes.None && toggle._Toggle.isOn))
                {
                    continue;
                }
                toggle.TurnSettingsOff();
                toggle._Toggle.isOn = false;
            }

            // When the flag at index 3 is true, the paint listener runs again with true. Dissolve
            // settings then open only in Model mode.
            if (_settingsPanelStatus[3])
            {
                OpenPaintToolListener(_settingsPanelStatus[3]);
            }
            OpenDissolveSettings(modelMode == ModelModes.Model);
        }

        protected override void CloseAllTools()
        {
            base.CloseAllTools();
            // The search toggle is switched off only if its creation callback has stored it.
            if (_searchCurrentToggleVR != null)
            {
                _searchCurrentToggleVR.isOn = false;
            }
        }

        protected override void SetupExplodeUI()
        {
            base.SetupExplodeUI();
        }

        protected override void SetUpShareToolPanel()
        {
            base.SetUpShareToolPanel();

            // The paste button copies the system clipboard into the share input field. An empty or
            // null clipboard leaves the field unchanged.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _shareToolPanel._PasteButtonRect.parent, "I0133", "", ItemStatus.Active, () =>
            {
                if (!string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
                {
                    string patientId = GUIUtility.systemCopyBuffer;

                    _shareToolPanel._InputField.text = patientId;
                }
            }, _shareToolPanel._PasteButtonRect, (menubuttoninfo) =>
            {
                _shareToolPanel._ColoredElements.Add(menubuttoninfo);
            });

        }

        protected override void CreateExplodePanelExitButton()
        {
            base.CreateExplodePanelExitButton();
        }

        /// <summary>
        /// This equals SetDissolveToolOpen(status &amp;&amp; _IsVisible). For example, status true
        /// with _IsVisible false passes false. Status false always passes false.
        /// </summary>
        protected override void SetDissolveToolOpenPerPlatform(bool status)
        {
            if (status)
            {
                if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible)
                {
                    _genericToolsManager.SetDissolveToolOpen(status);
                }
                else
                {
                    _genericToolsManager.SetDissolveToolOpen(!status);
                }
            }
            else
            {
                _genericToolsManager.SetDissolveToolOpen(status);
            }
        }

        protected override void CloseShareToolPanel(bool notify = false)
        {
            // The base always receives true, whatever value the caller passes. The share panel is
            // then removed from layout.
            base.CloseShareToolPanel(true);
            _shareToolPanel.GetComponent<LayoutElement>().ignoreLayout = true;
        }

        private void ResetToolsUIVR()
        {
            // Calls ToggleTool(false, true) on every registered UI tool in this handler for the
            // workspace ResetToolsUI event.
            _uiTools.ForEach(x => x.ToggleTool(false, true));
        }
    }
}
