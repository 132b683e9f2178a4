/*
 * Builds and drives the mobile variant of the tools menu, replacing or extending the base tools UI
 * manager's paint, record, explode and dissolve UI and leaving screenshot and screen-note creation
 * empty. InitializeFeature waits for the base setup and then subscribes to mode changes, dissolve
 * and explode scene-load events and builds a delegate that shows or hides the shared settings
 * holder. DestroyFeature removes those subscriptions before handing back to the base. The AR
 * subscriptions are instead added in CreatePaint. Tool listeners route through OpenSettings or
 * call the delegate directly, so every tool's option holder is parented into that one settings
 * holder and is shown and hidden together with it. Scene loads restore the dissolve state through
 * UpdateUIOnSceneMobile, which uses the _loadedScene flag to keep OpenDissolveToolListener from
 * reopening the settings panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Anatomy;

namespace LanteMex.Tools
{
    public class MobileToolsUIManager : ToolsUIManager
    {
        /// <summary>
        /// Shows or hides toolsPanel._VrToolsSettingsHolder, the holder that CreatePaint and
        /// CreateRecord reparent their option holders into. It is null until InitializeFeature
        /// finishes and again after DestroyFeature, so every caller uses ?.Invoke.
        /// </summary>
        Action<bool> OpenToolOptionsHolder_Mobile;

        /// <summary>
        /// Kept so the AR enable and disable handlers can switch the paint toggle off and lock it
        /// while AR is active.
        /// </summary>
        Toggle _paintToggle;

        /// <summary>
        /// One-shot flag: set by UpdateUIOnSceneMobile just before it calls
        /// OpenDissolveToolListener, and cleared by that listener, so a scene restore does not open
        /// the dissolve settings panel.
        /// </summary>
        bool _loadedScene;
        
        public override IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The base initialization must complete before the subscriptions below, since they
            // reach into tools and managers that the base setup prepares.
            yield return base.InitializeFeature();
            
            AnatomyModuleManager.Instance._OnModeChange += OnModeChanged;
            // The cast assumes the dissolve manager is a SliceDissolvePC; any other type makes
            // this cast throw.
            var dissolveManager = (SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager;
            dissolveManager.UpdateDissolveUIOnLoadScene += UpdateUIOnSceneMobile;

            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene += UpdateExplodeUIOnLoadSceneVR;
            
            // Matches the generic tools panel title to the app-wide header font size.
            _referencies._GenericToolsPanel._ToolNameText.fontSize = AppManager.Instance._UIData._HeaderTextSettings._FontSize;

            OpenToolOptionsHolder_Mobile = status =>
            {
                toolsPanel._VrToolsSettingsHolder.gameObject.SetActive(status);
            };
        }

        public override IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Drops the reset handler that SetupExplodeUI added, so a destroyed UI's text label is
            // no longer written on reset.
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ResetExplodeValue = null;
            AnatomyModuleManager.Instance._OnModeChange -= OnModeChanged;

            var dissolveManager = (SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager;
            dissolveManager.UpdateDissolveUIOnLoadScene -= UpdateUIOnSceneMobile;
            
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene -= UpdateExplodeUIOnLoadSceneVR;

            // These AR handlers are subscribed in CreatePaint rather than InitializeFeature, and
            // are removed here.
            AnatomyModuleManager.Instance._ARManager.OnArEnabled -= SetPaintToggleUninteractableForAR;
            AnatomyModuleManager.Instance._ARManager.OnArDisabled -= SetPaintToggleInteractableForAR;

            OpenToolOptionsHolder_Mobile = null;

            // Runs last, after this class has detached everything it subscribed to.
            yield return base.DestroyFeature(onComplete, onSuccess, onError);
        }

        protected override void CreatePaint()
        {
            // Adds a closed settings-panel status entry for the paint tool before its toggle is
            // created.
            _settingsPanelStatus.Add(false);

            //Parent for the Paint UI
            var toggle = CreateToolToggleWithOptions("I0014", "MM214", toolsPanel._ArtifactToolsToggleGroup, OpenPaintToolListener); //Paint

            _ToolsWithSettingsWindow.Add(ToolsIds.Paint, toggle);

            var viewBrush = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                toggle._OptionsHolder, "I0027", "",
                ItemStatus.Active, HidePaintTool, toggle._ToolOptionRect,
                (toggleinfo) =>
                {
                    // Starts the view-brush toggle on without notifying, so HidePaintTool is not
                    // called during construction.
                    toggleinfo.SetIsOnWithoutNotify(true);
                    _ToolsColoredElements.Add(toggleinfo);
                }).
                GetComponent<MenuToggleInfo>();

            
            var clearPaint = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, toggle._OptionsHolder,
                "I0116", "",
                ItemStatus.Active, _genericToolsManager.ClearPaintTool,
                toggle._ToolOptionRect,
                (buttonInfo) =>
                {
                    _ToolsColoredElements.Add(buttonInfo);
                });

            // Moves the paint options into the shared settings holder, which
            // OpenToolOptionsHolder_Mobile shows and hides.
            toggle._OptionsHolder.SetParent(toolsPanel._VrToolsSettingsHolder, false);

            toggle.AddListenerToToggleSetOptionsPanelStatus();

            _uiTools.Add(new UITool(ToolsIds.Paint, toggle, viewBrush));

            // The paint panel starts hidden until the tool is opened.
            toggle._ToolsPanel.SetActive(false);
            
            _paintToggle = toggle._Toggle;
            // AR entering locks the paint toggle and AR leaving unlocks it. These subscriptions
            // are undone in DestroyFeature.
            AnatomyModuleManager.Instance._ARManager.OnArEnabled += SetPaintToggleUninteractableForAR;
            AnatomyModuleManager.Instance._ARManager.OnArDisabled += SetPaintToggleInteractableForAR;
        }

        /// <summary>
        /// Runs when AR is disabled. If the paint tool is marked visible in _uiTools, it
        /// reactivates the paint tool in the generic tools manager, then makes the toggle clickable
        /// again.
        /// </summary>
        void SetPaintToggleInteractableForAR()
        {
            if (_paintToggle != null)
            {
                if (_uiTools.Find((tool) => tool._ToolId == ToolsIds.Paint)._IsVisible)
                {
                    _genericToolsManager.SetPaintToolActive(true);
                }
                _paintToggle.interactable = true;
            }
        }

        /// <summary>
        /// Runs when AR is enabled. It turns the toggle off if it was on, deactivates the paint
        /// tool if it is marked visible, and then locks the toggle so paint cannot be used during
        /// AR.
        /// </summary>
        void SetPaintToggleUninteractableForAR()
        {
            if (_paintToggle != null)
            {
                if (_paintToggle.isOn)
                {
                    _paintToggle.isOn = false;
                }
                if (_uiTools.Find((tool) => tool._ToolId == ToolsIds.Paint)._IsVisible)
                {
                    _genericToolsManager.SetPaintToolActive(false);
                }
                _paintToggle.interactable = false;
            }
        }

        protected override void CreateMenuDivider()
        {
            // Adds the divider to the tools toggle content holder of the module's canvas.
            AppUIManager.Instance.CreateMenuDivider(AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel._ToolsToggleContentHolder);
        }

        /// <summary>
        /// Left empty, so the mobile tools menu creates no screenshot tool.
        /// </summary>
        protected override void CreateScreenshot()
        {
        }

        /// <summary>
        /// Left empty, so the mobile tools menu creates no screen-note tool.
        /// </summary>
        protected override void CreateScreenNote()
        {
        }

        protected override void CreateRecord()
        {
            // On phones the record toggle joins the artifact toggle group and excludes the other
            // tools. Elsewhere it gets no group and can stay on alongside them.
            var toggle = CreateToolToggleWithOptions("I0052", "MM0166", AppManager.Instance._IsPhone ? toolsPanel._ArtifactToolsToggleGroup : null, OpenRecordToolListener); //Record
           
            _ToolsWithSettingsWindow.Add(ToolsIds.Record, toggle);

            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                toggle._OptionsHolder, "I0052", "",
                ItemStatus.Active, RecordingVideo, toggle._ToolOptionRect,
                (toggleInfo) =>
                {
                    // The same toggle is stored in both _recordCurrentToggle and _recordingToggle.
                    _recordCurrentToggle = toggleInfo._Toggle;
                    _ToolsColoredElements.Add(toggleInfo);
                    _recordingToggle = toggleInfo._Toggle;
                });
                
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, toggle._OptionsHolder,
                "I0019", "",
                ItemStatus.Active, () =>
                {
                    var video360Tool = GenericToolsManager.s_Instance._Video360Tool;
                    video360Tool.OpenVideoLibrary();
                    // Locks the record toggle while the video library is open. The
                    // _CloseVideoLibraryUI callback set below unlocks it.
                    _recordCurrentToggle.interactable = false;
                }, toggle._ToolOptionRect,
                (buttonInfo) =>
                {
                    _ToolsColoredElements.Add(buttonInfo);
                    _openRecordedFiles = buttonInfo._Button;
                });

            toggle._OptionsHolder.SetParent(toolsPanel._VrToolsSettingsHolder, false);

            var video360toolInstace = GenericToolsManager.s_Instance._Video360Tool;
            // Assigned rather than added, so this replaces any earlier close callback on the video
            // tool.
            video360toolInstace._CloseVideoLibraryUI = ()=>
            {
                _recordCurrentToggle.interactable = true;
            };

            toggle.AddListenerToToggleSetOptionsPanelStatus();

            // Record options start hidden until the record tool is opened.
            toggle._OptionsHolder.gameObject.SetActive(false);

            _uiTools.Add(new UITool(ToolsIds.Record, toggle));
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

        //Attach this method to all open tools that need the settings panel to appear.
        void OpenSettings(bool status, Action<bool> OpenToolSettings)
        {
            if (status)
            {
                OpenToolSettings?.Invoke(status);
            }
            else
            {
                _referencies._GenericToolsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
            }
            OpenToolOptionsHolder_Mobile?.Invoke(status);
        }

        public override void OpenShareToolListener(bool status)
        {
            base.OpenShareToolListener(status);
        }

        protected override void OpenGrowthToolListener(bool status)
        {
            base.OpenGrowthToolListener(status);
            // Base handling runs before the settings holder is toggled; growth, spur, pain and
            // paint all follow this same order.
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

        protected override void OpenScreenNoteToolListener(bool status)
        {
            base.OpenScreenNoteToolListener(status);
        }

        protected override void OpenScreenshotToolListener()
        {
        }

        public override void OpenExplodeToolListener(bool status)
        {
            base.OpenExplodeToolListener(status);
        }

        public override void OpenWebToolListener(bool status)
        {
            base.OpenWebToolListener(status);
        }

        /// <summary>
        /// Unlike the other listeners, this one skips the base listener and sets the dissolve state
        /// itself. During a scene restore it only clears _loadedScene and leaves the settings panel
        /// and shared holder unchanged.
        /// </summary>
        protected override void OpenDissolveToolListener(bool status)
        {
            SetDissolveStatus(status);
            if(_loadedScene)
                {
                    _loadedScene = false;
                }
                else
                {
                    OpenDissolveSettings(status);
                    OpenToolOptionsHolder_Mobile?.Invoke(status);
                }
                // The per-platform open state is applied on every call, including during a scene
                // restore.
                SetDissolveToolOpenPerPlatform(status);

                if (!status)
                {
                    // When closing, the dissolve settings panel stops taking layout space.
                    _referencies._DissolveSettingsPanel.GetComponent<LayoutElement>().ignoreLayout = true;
                }
        }

        protected override void OpenRecordToolListener(bool status)
        {
            base.OpenRecordToolListener(status);
            // Record has no tool-specific settings opener, so only the shared holder is toggled.
            OpenToolOptionsHolder_Mobile?.Invoke(status);
        }
        
        protected override void OpenSpurSettings(bool status)
        {
            base.OpenSpurSettings(status);
        }

        protected override void OpenPaintSettings(bool status)
        {
            base.OpenPaintSettings(status);
        }

        protected override void OpenGrowthSettings(bool status)
        {
            base.OpenGrowthSettings(status);
        }

        protected override void OpenPainSettings(bool status)
        {
            base.OpenPainSettings(status);
        }

        protected override void OpenDissolveSettings(bool status)
        {
            base.OpenDissolveSettings(status);
        }

        protected override void SetupExplodeUI()
        {
            // The explode step buttons clamp against these cached limits, so they are read from
            // the explode settings before any button is built.
            _maxExplodeValue = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.MaxValue;
            _minExplodeValue = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.MinValue;
            
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _explodeToolPanel._ExplodeTitleRect.parent,  "MM0402",
                AppManager.Instance._UIData._HeaderTextSettings,
                _explodeToolPanel._ExplodeTitleRect, "MM0402", (text) =>
                {
                    _ToolsColoredElements.Add(text);
                }, false);

              // Adds a handler, which DestroyFeature clears, that writes the raw current explode
              // value into the label whenever the explode tool resets.
              AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ResetExplodeValue += () => _explodeValueText.text = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue.ToString();

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _explodeToolPanel._ExplosionValue.parent,  "0",
                AppManager.Instance._UIData._HeaderTextSettings,
                _explodeToolPanel._ExplosionValue, "", (textInfo) =>
                {
                    // Kept so the reset handler and both step buttons can rewrite this label.
                    _explodeValueText = textInfo._LabelText;

                    _explodeToolPanel._ExplosionValueText = textInfo.gameObject;

                    _explodeValueText.text = ((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - _minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep) * 10f).ToString("0.");

                    _ToolsColoredElements.Add(textInfo);
                }, false);

                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._ResetRect.parent, "I0056", "", ItemStatus.Active, () =>
                {
                    ResetExplodeTool();
                }, _explodeToolPanel._ResetRect, (button) =>
                {
                    _ToolsColoredElements.Add(button);
                });

                //Decrease.
                GameObject decreaseButton = AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._DecreaseExplosionRect.parent, "I0004", "", ItemStatus.Active, () =>
                {
                    // Both buttons are re-enabled first. Only the limit that is actually reached
                    // disables its button again below.
                    _increaseExplodingButton.interactable = true;
                    _decreaseExplodingButton.interactable = true;

                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue -= AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep;

                    // Clamps at the minimum. For example, with min 0, step 0.25 and current 0.1,
                    // subtracting gives -0.15, which is set to 0 and disables decrease.
                    if (AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue <= _minExplodeValue)
                    {
                        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue = _minExplodeValue;
                        _decreaseExplodingButton.interactable = false;
                    }

                    // Sends the clamped value to the explode tool so the model follows the UI.
                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI(AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue);

                    _explodeValueText.text = ((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - _minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep) * 10f).ToString("0.");

                }, _explodeToolPanel._DecreaseExplosionRect, (buttonInfo =>
                {
                    _decreaseExplodingButton = buttonInfo._Button;
                    // The initial state disables decrease when the current value already sits at
                    // the minimum.
                    _decreaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue > _minExplodeValue;
                    
                    _ToolsColoredElements.Add(buttonInfo);
                }), overrideTargetGraphic: _explodeToolPanel._DecreaseButtonBackground);
                // Centering the pivot lets the mirror on the next line flip the shared I0004 icon
                // in place, so one arrow graphic serves both directions.
                decreaseButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
                decreaseButton.transform.localScale = new(-1, 1, 1);
 
                //Increase.
                AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, _explodeToolPanel._IncreaseExplosionRect.parent, "I0004", "", ItemStatus.Active, () =>
                {
                    _increaseExplodingButton.interactable = true;
                    _decreaseExplodingButton.interactable = true;

                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue += AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep;

                    // Clamps at the maximum. For example, with max 1, step 0.25 and current 0.75,
                    // adding gives 1.0, which meets the limit and disables increase.
                    if (AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue >= _maxExplodeValue)
                    {
                        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue = _maxExplodeValue;
                        _increaseExplodingButton.interactable = false;
                    }

                    AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI(AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue);

                    _explodeValueText.text = ((AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue - _minExplodeValue / AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._ExplodeSettings.ValueStep) * 10f).ToString("0.");

                }, _explodeToolPanel._IncreaseExplosionRect, (buttonInfo =>
                {
                    _increaseExplodingButton = buttonInfo._Button;
                    // The initial state disables increase when the current value already sits at
                    // the maximum.
                    _increaseExplodingButton.interactable = AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>()._currentExplodeValue < _maxExplodeValue;
                    
                    _ToolsColoredElements.Add(buttonInfo);
                }), overrideTargetGraphic: _explodeToolPanel._IncreaseButtonBackground);
        }

        protected override void SetUpShareToolPanel()
        {
            base.SetUpShareToolPanel();
        }

        protected override void CloseAllTools()
        {
            base.CloseAllTools();
        }

        protected override Transform GetScreenNoteHolder()
        {
            return base.GetScreenNoteHolder();
        }

        protected override void TriggerExplodeUI(bool status)
        {
            base.TriggerExplodeUI(status);
        }

        
        /// <summary>
        /// Handler for the dissolve manager's scene-load event. It restores the saved dissolve
        /// systems, then reopens or closes the dissolve tool to match status. The _loadedScene flag
        /// set before that call stops the listener from opening the settings panel.
        /// </summary>
        void UpdateUIOnSceneMobile(bool status, bool isVisible, List<FunctionDissolvedData> dissolvedData)
        {
            UpdateDissolveSystemsOnLoadScene(dissolvedData);
            
            _loadedScene = true;
            OpenDissolveToolListener(status);
            // Applies the saved hide state after the tool state is restored.
            SetDissolveHideStatus(isVisible);

            // Ensures the share panel is closed and the tools panel is shown after a load.
            CloseShareToolPanel(false);
            toolsPanel.SetPanelActive(true, false);
            // Marks the left-panel Tools toggle on without notifying, so its listener does not run
            // again.
            ModelUIManager.s_Instance._LeftPanelToggles[FunctionsIds.Tools.ToString()].SetIsOnWithoutNotify(true);
        }
    }
}
