/*
 * Tablet-specific tool UI built on ToolsUIManager. InitializeFeature runs the base setup, then
 * subscribes to dissolve, explode, scene-load and mode-change events; DestroyFeature removes those
 * handlers and the AR handlers before running the base teardown. CreatePaint builds the paint tool
 * control with a line toggle, a toggle that opens paint settings and a clear button, registers it
 * in the shared tool lists, and hooks AR events. While AR is on, those hooks switch the paint
 * toggle off and lock it; when AR ends, they unlock it. The share panel is also made draggable.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    public class TabletToolsUIManager : ToolsUIManager
    {
        /// <summary>
        /// Cached by CreatePaint and null until it runs, so the AR handlers do nothing if AR events
        /// fire earlier.
        /// </summary>
        private Toggle _paintToggle;

        #region Initialisation and Deinitialization Flow
        public override IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // The base setup finishes before any of the event subscriptions below are made.
            yield return base.InitializeFeature();
            ((SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).UpdateDissolveUIOnLoadScene += UpdateDissolveUIOnLoadScene;
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene += UpdateExplodeUIOnLoadScene;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnSceneLoadedNotifyUI += SceneLoaded;
            AnatomyModuleManager.Instance._OnModeChange += OnModeChanged;
        }

        public override IEnumerator
            DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            ((SliceDissolvePC)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager)
                .UpdateDissolveUIOnLoadScene -= UpdateDissolveUIOnLoadScene;
            AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplodeUIOnLoadScene -= UpdateExplodeUIOnLoadScene;
            // These two handlers are subscribed in CreatePaint rather than InitializeFeature, but
            // are removed here with the others.
            AnatomyModuleManager.Instance._ARManager.OnArEnabled -= SetPaintToggleUninteractableForAR;
            AnatomyModuleManager.Instance._ARManager.OnArDisabled -= SetPaintToggleInteractableForAR;
            AnatomyModuleManager.Instance._OnModeChange -= OnModeChanged;
            AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnSceneLoadedNotifyUI -= SceneLoaded;
            // The base teardown runs only after every handler above is removed, and it receives
            // the callbacks.
            yield return base.DestroyFeature(onComplete, onSuccess, onError);
        }

        protected override void CreatePaint()
        {
            // Adds a false entry to _settingsPanelStatus for the paint tool before its toggle is
            // created and registered.
            _settingsPanelStatus.Add(false);
            ToolToggleWithOptions paintToggleWithOptions = CreateToolToggleWithOptions("I0014", "MM214",
                toolsPanel._ArtifactToolsToggleGroup, OpenPaintToolListener, null);
            _ToolsWithSettingsWindow.Add(ToolsIds.Paint, paintToggleWithOptions);

            MenuToggleInfo lineToggle = AppUIManager.Instance.CreateMenuToggle(
                    togglePrefab: AppManager.Instance._UIData._MenuTogglePrefab,
                    parent: paintToggleWithOptions._OptionsHolder, iconId: "I0027", label: "",
                    functionStatus: ItemStatus.Active,
                    positionInCanvas: paintToggleWithOptions._ToolOptionRect, callbackOnToggle: toggleinfo =>
                    {
                        // The line toggle starts switched on without firing its listener, and is
                        // added to the elements that get tool coloring.
                        toggleinfo.SetIsOnWithoutNotify(true);
                        _ToolsColoredElements.Add(toggleinfo);
                    }, toggleCall: HidePaintTool)
                .GetComponent<MenuToggleInfo>();
            MenuToggleInfo eraserToggle = AppUIManager.Instance.CreateMenuToggle(
                AppManager.Instance._UIData._MenuTogglePrefab,
                paintToggleWithOptions._OptionsHolder, toggleCall: OpenPaintSettings, iconId: "I0065", label: "",
                functionStatus: ItemStatus.Active,
                positionInCanvas: paintToggleWithOptions._ToolOptionRect, callbackOnToggle: toggleinfo =>
                {
                    // The second toggle becomes the settings toggle of the paint control, so it is
                    // the one that opens the paint settings panel.
                    paintToggleWithOptions.SetSettingsToggle(toggleinfo._Toggle);
                    _ToolsColoredElements.Add(toggleinfo);
                }).GetComponent<MenuToggleInfo>();

            GameObject clear = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                paintToggleWithOptions._OptionsHolder, buttonCall: _genericToolsManager.ClearPaintTool, iconId: "I0116", label: "",
                functionStatus: ItemStatus.Active,
                positionInCanvas: paintToggleWithOptions._ToolOptionRect, callbackOnButton: buttonInfo =>
                {
                    _ToolsColoredElements.Add(buttonInfo);
                });
            paintToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();
            // For the clear button and the second toggle, clicks change their status instead of
            // the options panel, using PaintToolHasLines as the condition.
            paintToggleWithOptions.SetChildTogglesToChangeStatusInsteadOfPanel(
                new List<GameObject>() { clear, eraserToggle.gameObject }, _genericToolsManager.PaintToolHasLines);

            _uiTools.Add(new UITool(ToolsIds.Paint, paintToggleWithOptions, lineToggle,
                eraserToggle));
            // The toggle is cached here, and only from this point can the AR handlers below act on
            // it.
            _paintToggle = paintToggleWithOptions._Toggle;
            AnatomyModuleManager.Instance._ARManager.OnArEnabled += SetPaintToggleUninteractableForAR;
            AnatomyModuleManager.Instance._ARManager.OnArDisabled += SetPaintToggleInteractableForAR;
        }

        void SetPaintToggleInteractableForAR()
        {
            if (_paintToggle != null)
            {
                // The paint tool is reactivated only when the Paint entry in _uiTools is marked
                // visible; the toggle is made interactable either way.
                if (_uiTools.Find(tool => tool._ToolId == ToolsIds.Paint)._IsVisible)
                {
                    _genericToolsManager.SetPaintToolActive(true);
                }
                _paintToggle.interactable = true;
            }
        }

        protected override Transform GetScreenNoteHolder()
        {
            // With no generic tools panel there is no holder for screen notes; otherwise the notes
            // go under that panel's parent.
            if(_genericToolsPanel==null)
                return null;
            return _genericToolsPanel.transform.parent;
        }

        void SetPaintToggleUninteractableForAR()
        {
            if (_paintToggle != null)
            {
                // The toggle is turned off first, so its change listeners run before it is locked
                // out of user input.
                if (_paintToggle.isOn)
                {
                    _paintToggle.isOn = false;
                }
                if (_uiTools.Find(tool => tool._ToolId == ToolsIds.Paint)._IsVisible)
                {
                    _genericToolsManager.SetPaintToolActive(false);
                }
                _paintToggle.interactable = false;
            }
        }

        #endregion

        protected override void SetUpShareToolPanel()
        {
            base.SetUpShareToolPanel();
            // Makes the share panel draggable, passing the model canvas RectTransform and the
            // panel's own rect to WindowDragger.
            _shareToolPanel.gameObject.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(),
                _shareToolPanel._ShareToolPanel.rectTransform, true, true);
        }

    }
}
