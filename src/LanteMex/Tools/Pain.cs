/*
 * Tracks activation and visibility flags for a model tool whose setup, reset and loading do
 * nothing. Activate, Deactivate, Show and Hide only set the two booleans that IsActivated and
 * IsVisible report.
 */
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LanteMex.Tools
{
    public class Pain : ModelTool, IActivateable, IVisible
    {
        private bool _isActivated = false;
        private bool _isVisible = false;
        public override ToolType ToolID { get => ToolType.Pain; }

        public bool IsActivated => _isActivated;

        public bool IsVisible => _isVisible;

        /// <summary>
        /// Returns null, so there is no per-instance state to save, and LoadTool ignores what it is
        /// given.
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
            // Only activation is logged; the other toggles change their flag silently.
            Tester.Log($"Activated {ToolID}");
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
