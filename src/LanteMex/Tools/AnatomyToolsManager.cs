/*
 * Bundles the services the anatomy tools need and runs their lifecycle. InitializeFeature stores
 * the dependency bundle, then initializes the Explode tool with its settings and the regional,
 * workspace, anatomy-data and feature-mapping managers, and only then the generic tools manager.
 * DestroyFeature tears them down in the opposite order. ResetTools clears the generic tools'
 * state, then resets each active tool.
 */
using LanteMex.Anatomy;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#nullable enable
namespace LanteMex.Tools
{
    /// <summary>
    /// Plain holder filled once by the constructor; the nullable-marked managers are read only when
    /// the Explode dependencies are built.
    /// </summary>
    public class AnatomyToolsManagerDependencies : ToolsManagerDependencies
    {
        public AnatomyDataManager? _AnatomyDataManager;
        public FeatureMappingManager? _FeatureMappingManager;
        public WorkSpaceSceneManager? _WorkspaceSceneManager;
        public RegionalManager? _RegionalManager;
        public GenericToolsManager _GenericToolsManager;
        public ModuleToolData _ToolData;
        public ToolSettings _ToolSettings;
        public AnatomyToolsManagerDependencies(
            GenericToolsManager genericToolsManager,
            ModuleToolData toolData,
            ToolSettings toolSettings,
            WorkSpaceSceneManager workspaceSceneManager,
            AnatomyDataManager anatomyDataManager,
            FeatureMappingManager featureMappingManager,
            RegionalManager regionalManager)
        {
            _GenericToolsManager = genericToolsManager;
            _ToolData = toolData;
            _ToolSettings = toolSettings;
            _WorkspaceSceneManager = workspaceSceneManager;
            _AnatomyDataManager = anatomyDataManager;
            _FeatureMappingManager = featureMappingManager;
            _RegionalManager = regionalManager;
        }
    }

    public class AnatomyToolsManager : ToolsManager<AnatomyToolsManagerDependencies>
    {
        /// <summary>
        /// Assigned only in InitializeFeature; until then the _GenericToolsManager property
        /// dereferences null, so ResetTools or DestroyFeature called first throw a
        /// NullReferenceException.
        /// </summary>
        AnatomyToolsManagerDependencies _dependencies;

        [System.Obsolete("Will be replaced by ToolsManager")]
        public GenericToolsManager _GenericToolsManager { get { return _dependencies._GenericToolsManager; } }

        /// <summary>
        /// ResetTools calls Reset on the Tool of each entry; with an empty list only the generic
        /// clearing steps run.
        /// </summary>
        List<ToolObject> _activeTools = new List<ToolObject>();

        public override IEnumerator InitializeFeature(AnatomyToolsManagerDependencies dependencies, System.Action? onComplete = null, System.Action? onSuccess = null, System.Action? onError = null)
        {
            // Must happen before anything else, because the _GenericToolsManager property used
            // below reads through this field.
            _dependencies = dependencies;
            _ToolData = _dependencies._ToolData;

            // When GetTool finds no Explode the null-conditional yields null and initialization
            // still goes on to the generic manager.
            yield return GetTool<Explode>()?.InitializeFeature(new ExplodeDependencies(
                            _dependencies._ToolSettings.ExplodeSettings,
                            _dependencies._RegionalManager,
                            _dependencies._WorkspaceSceneManager,
                            _dependencies._AnatomyDataManager,
                            _dependencies._FeatureMappingManager));
            yield return _GenericToolsManager.InitializeFeature();
        }

        public override IEnumerator DestroyFeature(System.Action? onComplete = null, System.Action? onSuccess = null, System.Action? onError = null)
        {
            yield return _GenericToolsManager.DestroyFeature();
            yield return GetTool<Explode>()?.DestroyFeature();
        }


        public override void ResetTools()
        {
            _GenericToolsManager._ScreenNoteManager.CloseAllNotes();

            _GenericToolsManager.spawner.ClearAll();
            _GenericToolsManager.ClearPaintTool();
            _GenericToolsManager.ResetDissolveTool();

            foreach (var tool in _activeTools)
            {
                tool.Tool.Reset();
            }
        }
    }
}
