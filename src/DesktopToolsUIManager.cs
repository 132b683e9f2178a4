/*
 * Adds desktop-specific behavior to the shared tools UI. InitializeFeature runs the base setup
 * first, then adds a close button to the generic tools panel and subscribes handlers to dissolve,
 * explode, mode-change and workspace scene events. DestroyFeature removes those same handlers
 * after the base teardown. The record tool gets its own build path: it is skipped on web and
 * arranged differently in VR. The share panel is also made draggable inside the canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Tools;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static LanteMex.Tools.ToolsUIManager;

public class DesktopToolsUIManager : ToolsUIManager
{
    public override IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // The base coroutine finishes before _genericToolsPanel and _referencies are read below.
        yield return base.InitializeFeature();
        AppUIManager.Instance.CreateMenuButton(
            AppManager.Instance._UIData._MenuButtonPrefab,
            _genericToolsPanel._ClosePanelButtonRect.parent, "I0120", "", ItemStatus.Active,
            () =>
            {
                // The close button turns off the settings window of the current tool and shows the
                // tool toggles again.
                _ToolsWithSettingsWindow[GenericToolsManager.CurrentTool].TurnSettingsOff();
                _referencies._ToolsPanel._ToolsToggleContentHolder.gameObject.SetActive(true);
            },
            _genericToolsPanel._ClosePanelButtonRect, (buttonInfo) => { _ToolsColoredElements.Add(buttonInfo); }
        );
        ((SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).UpdateDissolveUIOnLoadScene += UpdateDissolveUIOnLoadScene;
        // Each subscription here has a matching removal in DestroyFeature. Keep the two lists in
        // sync, or handlers stay attached after teardown and pile up on re-initialization.
        AnatomyModuleManager.Instance._OnModeChange += OnModeChanged;

        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene += UpdateExplodeUIOnLoadScene;

        AnatomyModuleManager.Instance.WorkSpaceSceneManager.ResetToolsUI += ResetToolsUI;
        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnSceneLoadedNotifyUI += SceneLoaded;
    }

    public override IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return base.DestroyFeature();
        AnatomyModuleManager.Instance._OnModeChange -= OnModeChanged;
        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene -= UpdateExplodeUIOnLoadScene;
        ((SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).UpdateDissolveUIOnLoadScene -= UpdateDissolveUIOnLoadScene;
        AnatomyModuleManager.Instance.WorkSpaceSceneManager.ResetToolsUI -= ResetToolsUI;
        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnSceneLoadedNotifyUI -= SceneLoaded;
    }

    protected override Transform GetScreenNoteHolder()
    {
        // Returns null when the generic tools panel has not been created.
        return _genericToolsPanel != null ? _genericToolsPanel.transform.parent : null;
    }

    protected override void CreateMultiselect()
    {
        base.CreateMultiselect();
    }

    protected override void CreateGrowth()
    {
        base.CreateGrowth();
    }

    protected override void CreateSpur()
    {
        base.CreateSpur();
    }

    protected override void CreatePain()
    {
        base.CreatePain();
    }

    protected override void CreateDissolve()
    {
        base.CreateDissolve();
    }

    protected override void CreatePaint()
    {
        base.CreatePaint();
    }

    protected override void CreateMenuDivider()
    {
        AppUIManager.Instance.CreateMenuDivider(
        AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._ToolsPanel._ToolsToggleContentHolder, 8);
    }

    protected override void CreateScreenshot()
    {
        base.CreateScreenshot();
    }

    protected override void CreateExplode()
    {
        base.CreateExplode();
    }

    protected override void CreateShareTool()
    {
        base.CreateShareTool();
    }

    protected override void CreateRecord()
    {
        // On web no record UI is built, so no Record entry is added to _uiTools.
        if (!AppManager.Instance._IsWeb)
        {
            // In VR the toggle joins the artifact toggle group and has no open listener. On
            // desktop it has no group and opens through OpenRecordToolListener.
            ToolToggleWithOptions recordToggleWithOptions = this.CreateToolToggleWithOptions(
                "I0052", "MM0166", AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null,
                AppManager.Instance._IsVR ? null : OpenRecordToolListener);

            recordToggleWithOptions._Toggle.interactable = false;
            // The value set here wins: the toggle is clickable on desktop and not in VR.
            recordToggleWithOptions._Toggle.interactable = !AppManager.Instance._IsVR;

            AppUIManager.Instance.CreateMenuToggle(
                AppManager.Instance._UIData._MenuTogglePrefab, recordToggleWithOptions._OptionsHolder,
                "I0052", "", ItemStatus.Active, RecordingVideo,
                recordToggleWithOptions._ToolOptionRect, (toggleInfo) => {
                    // _recordCurrentToggle and _recordingToggle both reference this same recording
                    // toggle.
                    _recordCurrentToggle = toggleInfo._Toggle;
                    _ToolsColoredElements.Add(toggleInfo);
                    _recordingToggle = toggleInfo._Toggle;
                }
            );

            AppUIManager.Instance.CreateMenuButton(
                AppManager.Instance._UIData._MenuButtonPrefab, recordToggleWithOptions._OptionsHolder,
                "I0019", "", ItemStatus.Active, () =>
                {
                    AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool.OpenVideoLibrary();
                    // The record toggle stays disabled while the video library is open. The
                    // _CloseVideoLibraryUI callback below re-enables it.
                    _recordCurrentToggle.interactable = false;
                },
                recordToggleWithOptions._ToolOptionRect, (buttonInfo) => {
                    _ToolsColoredElements.Add(buttonInfo);
                    _openRecordedFiles = buttonInfo._Button;
                }
            );

            // Only VR gets an explicit close button. It switches the record toggle off, closes the
            // library and re-enables the toggle.
            if (AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateMenuButton(
                    AppManager.Instance._UIData._MenuButtonPrefab, recordToggleWithOptions._OptionsHolder,
                    "I0005", "", ItemStatus.Active, () =>
                    {
                        recordToggleWithOptions._Toggle.isOn = false;
                        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool.CloseVideoLibrary();
                        _recordCurrentToggle.interactable = true;
                    }, recordToggleWithOptions._ToolOptionRect, (buttonInfo) => {
                        _ToolsColoredElements.Add(buttonInfo);
                    }
                );
            }

            if (AppManager.Instance._IsVR)
            {
                // Passing false keeps the options holder's local layout relative to its new VR
                // parent instead of preserving its world position.
                recordToggleWithOptions._OptionsHolder.SetParent(this.toolsPanel._VrToolsSettingsHolder, false);
            }

            // Plain assignment replaces any callback already stored on the video tool.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._Video360Tool._CloseVideoLibraryUI = () =>
            {
                _recordCurrentToggle.interactable = true;
            };

            recordToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();

            // Registering the record tool lets the base manager track it by ToolsIds.Record.
            _uiTools.Add(new UITool(ToolsIds.Record, recordToggleWithOptions));
        }
    }

    protected override void CreateWeb()
    {
        base.CreateWeb();
    }


    protected override void SetUpShareToolPanel()
    {
        base.SetUpShareToolPanel();
        // The dragger is bounded by the canvas RectTransform and moves the share panel's rect.
        _shareToolPanel.gameObject.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(),
               _shareToolPanel._ShareToolPanel.rectTransform, true, true);
    }
    protected override void SetupExplodeUI()
    {
        base.SetupExplodeUI();
    }
    protected override void CreateExplodePanelExitButton()
    {
        base.CreateExplodePanelExitButton();
    }
   
}
