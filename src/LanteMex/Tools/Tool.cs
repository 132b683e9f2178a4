/*
 * Defines the base contract for tools: a ToolType identity, initialize, reset, loading from a
 * saved JObject, and instance data that can be serialized. Overlay and model tools form two
 * abstract branches. Dissolve is a model tool that only tracks activation and visibility flags and
 * saves nothing.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LanteMex.Tools
{
    public abstract class Tool
    {
        public abstract ToolType ToolID { get; }
        public abstract void Initialize();
        public abstract void Reset();
        public abstract void LoadTool(JObject toolSavedData);

        public abstract ToolInstanceData ToolInstanceData { get; }
        /// <summary>
        /// Returns the instance data by default. DICOMToolsManager.SaveToolData serializes whatever
        /// this returns.
        /// </summary>
        public virtual ToolInstanceData SerializeToolData()
        {
            return ToolInstanceData;
        }
    }

    public abstract class OverlayTool : Tool
    {
        public abstract override void Initialize();
        public abstract override void Reset();
    }

    public abstract class ModelTool : Tool
    {
        public abstract override void Initialize();
        public abstract override void Reset();
    }

    /// <summary>
    /// Records activation and visibility state only. Initialize, Reset and LoadTool do nothing.
    /// </summary>
    public class Dissolve : ModelTool, IActivateable, IVisible
    {
        public override ToolType ToolID => ToolType.Dissolve;

        private bool _isActivated = false;
        public bool IsActivated => _isActivated;

        private bool _isVisible = false;
        public bool IsVisible => _isVisible;
        /// <summary>
        /// Dissolve keeps no per-instance data to save.
        /// </summary>
        public override ToolInstanceData ToolInstanceData => null;

        public override void Initialize()
        {

        }

        public override void Reset()
        {

        }

        public void Activate()
        {
            _isActivated = true;
            Tester.Log($"Activated {ToolID}", "white");
        }

        public void Deactivate()
        {
            _isActivated = false;
        }

        public void Show()
        {
            _isVisible = true;
        }

        public void Hide()
        {
            _isVisible = false;
        }

        public override void LoadTool(JObject toolSavedData)
        {
        }
    }



}
