/*
 * Growth tool that only tracks activation and visibility flags for the shared tool interfaces,
 * logging when it is activated. Initialize and Reset do nothing.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace LanteMex.Tools
{
    public class GrowthData
    {

    }
    public class Growth : ModelTool, IActivateable, IVisible
    {
        private bool _isActivated;
        private bool _isVisible;

        private GrowthData _data;

        public override ToolType ToolID => ToolType.Growth;

        public bool IsActivated => _isActivated;
        public bool IsVisible => _isVisible;
        /// <summary>
        /// Growth has no serializable state, so reading this property or calling LoadTool throws
        /// NotSupportedException.
        /// </summary>
        public override ToolInstanceData ToolInstanceData => throw new NotSupportedException();

        public override void Initialize()
        {
            
        }

        public override void Reset()
        {
            
        }

        

        #region ITool

        public void Activate()
        {
            _isActivated = true;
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
            throw new NotSupportedException();
        }
        #endregion
    }
}
