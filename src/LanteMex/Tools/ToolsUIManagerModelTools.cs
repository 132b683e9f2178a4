/*
 * Builds the model-tool entries of the tools menu: each Create method makes a
 * ToolToggleWithOptions through CreateToolToggleWithOptions, fills its options holder with menu
 * toggles and buttons from AppUIManager, and records the result in the manager's shared
 * collections (_uiTools, _ToolsWithSettingsWindow, the model-specific lists,
 * _ToolsColoredElements). Growth, Spur, Pain and Dissolve each append one entry to
 * _settingsPanelStatus, so a tool's slot is fixed by the order these methods are called in.
 * Calling them in another order, or adding another entry between them, shifts the slots their
 * listeners read. Growth, Spur and Pain share CreateArtifactTool, while multiselect, dissolve and
 * explode are built by hand.
 */
using System.Collections.Generic;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.Events;

namespace LanteMex.Tools
{
    /// <summary>
    /// The tools that act on the model: multiselect, the artifact markers (Growth, Spur, Pain),
    /// dissolve and explode. Multiselect, dissolve and explode are model-specific: shown only in
    /// Model mode (see OnModeChanged).
    /// </summary>
    public partial class ToolsUIManager
    {
        /// <summary>
        /// Multiselect gets a plain toggle with no toggle group and an empty label, and nothing is
        /// added to its options holder here.
        /// </summary>
        protected virtual void CreateMultiselect()
        {
            ToolToggleWithOptions multiselectToggleWithOptions = CreateToolToggleWithOptions("I0010", "",
                null,
                new UnityAction<bool>(OpenMultiselectListener));

            // The key is the text "Multiselect", which FunctionsIds and ToolsIds both name;
            // dissolve and explode are keyed by ToolsIds names.
            _modelSpecificToggleWithOptions.Add(FunctionsIds.Multiselect.ToString(), multiselectToggleWithOptions);
            _modelSpecificSelectableOptions.Add(multiselectToggleWithOptions.gameObject);

            // Only the main toggle goes into UITool here, as for explode; the artifact tools and
            // dissolve also pass their visibility and settings toggles.
            _uiTools.Add(new UITool(ToolsIds.Multiselect, multiselectToggleWithOptions));
        }

        protected virtual void CreateGrowth()
        {
            // Slot 0, read by OpenGrowthToolListener.
            _settingsPanelStatus.Add(false);
            CreateArtifactTool(ToolsIds.Growth, "I0012", "MM198", OpenGrowthToolListener, HideGrowthArtifacts, OpenGrowthSettings);
        }

        protected virtual void CreateSpur()
        {
            // Slot 1, read by OpenSpurToolListener.
            _settingsPanelStatus.Add(false);
            CreateArtifactTool(ToolsIds.Spur, "I0022", "MM199", OpenSpurToolListener, HideSpurArtifacts, OpenSpurSettings);
        }

        protected virtual void CreatePain()
        {
            // Slot 2, read by OpenPainToolListener.
            _settingsPanelStatus.Add(false);
            CreateArtifactTool(ToolsIds.Pain, "I0023", "MM200", OpenPainToolListener, HidePainArtifacts, OpenPainSettings);
        }

        /// <summary>
        /// An artifact tool's toggle with three options: visibility, settings and clear. While the
        /// tool has markers, clear and settings change their status instead of the options panel.
        /// </summary>
        private void CreateArtifactTool(ToolsIds toolId, string iconId, string label, UnityAction<bool> openToolListener,
            UnityAction<bool> hideArtifactsListener, UnityAction<bool> openSettingsListener)
        {
            // label serves twice: as the toggle's text here and as the translation id stored in
            // _toolsTranslationIDs at the end; the artifact toggles share
            // toolsPanel._ArtifactToolsToggleGroup with dissolve.
            ToolToggleWithOptions toolToggleWithOptions = CreateToolToggleWithOptions(iconId, label,
                toolsPanel._ArtifactToolsToggleGroup,
                openToolListener);

            // Keyed by toolId, e.g. ToolsIds.Spur when called from CreateSpur.
            _ToolsWithSettingsWindow.Add(toolId, toolToggleWithOptions);

            // Visibility option with icon I0027, wired to the tool's own listener, e.g.
            // HideGrowthArtifacts for Growth.
            MenuToggleInfo visibilityToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                toolToggleWithOptions._OptionsHolder,
                "I0027", "", ItemStatus.Active,
                hideArtifactsListener, toolToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    // Markers start shown; on without notify so nothing is hidden while the menu
                    // is built.
                    toggleInfo.SetIsOnWithoutNotify(true);
                    // Every option toggle and button built in this file is added to
                    // _ToolsColoredElements.
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            MenuToggleInfo settingsToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                toolToggleWithOptions._OptionsHolder,
                "I0065", "", ItemStatus.Active,
                openSettingsListener, toolToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    // The settings toggle is handed to the tool toggle, which keeps it as its
                    // settings control.
                    toolToggleWithOptions.SetSettingsToggle(toggleInfo._Toggle);
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            // Clears the markers of the open tool (the spawner's active pool).
            GameObject clearButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                toolToggleWithOptions._OptionsHolder,
                "I0116", "", ItemStatus.Active,
                _genericToolsManager.ClearActiveArtifactTool, toolToggleWithOptions._ToolOptionRect,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));

            toolToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();
            // The lambda captures toolId, so each artifact tool asks
            // ArtifactToolHasArtifactsSpawned about its own markers, e.g. ToolsIds.Pain for
            // CreatePain.
            toolToggleWithOptions.SetChildTogglesToChangeStatusInsteadOfPanel(
                new List<GameObject>
                {
                    clearButton,
                    settingsToggle.gameObject
                },
                () => _genericToolsManager.ArtifactToolHasArtifactsSpawned(toolId));

            _uiTools.Add(new UITool(toolId, toolToggleWithOptions, visibilityToggle, settingsToggle));
            // Only the artifact tools register a translation id here: "MM198", "MM199" or "MM200".
            _toolsTranslationIDs.Add(toolId, label);
        }

        /// <summary>
        /// The dissolve toggle with visibility, settings (the systems panel) and reset. It sets
        /// _dissolveHideToggle and _dissolveSettingsToggle.
        /// </summary>
        protected virtual void CreateDissolve()
        {
            // Reserves the dissolve slot; OpenDissolveSettings writes index 4.
            _settingsPanelStatus.Add(false);

            // Dissolve shares the artifact toggle group and is registered both in the
            // settings-window collection and in the model-specific lists under ToolsIds.Dissolve.
            ToolToggleWithOptions dissolveToggleWithOptions = CreateToolToggleWithOptions("I0025", "",
                toolsPanel._ArtifactToolsToggleGroup,
                new UnityAction<bool>(OpenDissolveToolListener));

            _ToolsWithSettingsWindow.Add(ToolsIds.Dissolve, dissolveToggleWithOptions);
            _modelSpecificToggleWithOptions.Add(ToolsIds.Dissolve.ToString(), dissolveToggleWithOptions);
            _modelSpecificSelectableOptions.Add(dissolveToggleWithOptions.gameObject);

            // Unlike the artifact tools, the visibility toggle is kept in the field
            // _dissolveHideToggle; it starts on the same way.
            _dissolveHideToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                dissolveToggleWithOptions._OptionsHolder,
                "I0027", "", ItemStatus.Active,
                new UnityAction<bool>(HideDissolveTool), dissolveToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    toggleInfo.SetIsOnWithoutNotify(true);
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            MenuToggleInfo dissolveSettingsToggle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                dissolveToggleWithOptions._OptionsHolder,
                "I0065", "", ItemStatus.Active,
                new UnityAction<bool>(OpenDissolveSettings), dissolveToggleWithOptions._ToolOptionRect,
                toggleInfo =>
                {
                    // The field holds the raw Toggle, while the local dissolveSettingsToggle holds
                    // its MenuToggleInfo for UITool.
                    _dissolveSettingsToggle = toggleInfo._Toggle;
                    dissolveToggleWithOptions.SetSettingsToggle(toggleInfo._Toggle);
                    _ToolsColoredElements.Add(toggleInfo);
                }).GetComponent<MenuToggleInfo>();

            // The third option is reset (I0056, ResetDissolve) rather than clear.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                dissolveToggleWithOptions._OptionsHolder,
                "I0056", "", ItemStatus.Active,
                ResetDissolve, dissolveToggleWithOptions._ToolOptionRect,
                buttonInfo => _ToolsColoredElements.Add(buttonInfo));

            // No SetChildTogglesToChangeStatusInsteadOfPanel call follows, so dissolve's options
            // do not switch on ArtifactToolHasArtifactsSpawned.
            dissolveToggleWithOptions.AddListenerToToggleSetOptionsPanelStatus();

            _uiTools.Add(new UITool(ToolsIds.Dissolve, dissolveToggleWithOptions, _dissolveHideToggle, dissolveSettingsToggle));
        }

        /// <summary>
        /// The explode toggle; its steppers live in the explode panel (SetupExplodeUI), whose exit
        /// buttons turn _explodeCurrentToggle off.
        /// </summary>
        protected virtual void CreateExplode()
        {
            // Explode joins the artifact toggle group only in VR and otherwise gets no group;
            // MM0402 is its label, but no translation id is registered for it.
            ToolToggleWithOptions explodeToggleWithOptions = CreateToolToggleWithOptions("I0058", "MM0402",
                AppManager.Instance._IsVR ? toolsPanel._ArtifactToolsToggleGroup : null,
                new UnityAction<bool>(OpenExplodeToolListener));

            _explodeCurrentToggle = explodeToggleWithOptions._Toggle;
            _modelSpecificToggleWithOptions.Add(ToolsIds.Explode.ToString(), explodeToggleWithOptions);
            _modelSpecificSelectableOptions.Add(explodeToggleWithOptions.gameObject);

            // Nothing is added to explode's options holder here, so its UITool has only the main
            // toggle.
            _uiTools.Add(new UITool(ToolsIds.Explode, explodeToggleWithOptions));
        }
    }
}
