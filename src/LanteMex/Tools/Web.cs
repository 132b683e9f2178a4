/*
 * Overlay tool that only tracks whether it is activated and visible. Activate and Deactivate set
 * one flag, Show and Hide set the other. Activate also logs the tool ID.
 */
using Newtonsoft.Json.Linq;
using System;

namespace LanteMex.Tools
{
    public class Web : OverlayTool, IActivateable, IVisible
    {
        #region Variables

        /// <summary>
        /// Both flags start false until Activate or Show is called.
        /// </summary>
        private bool _isActivated, _isVisible;

        #endregion

        #region Properties

        public override ToolInstanceData ToolInstanceData => throw new NotImplementedException();
        public override ToolType ToolID => ToolType.Web;
        public bool IsActivated => _isActivated;
        public bool IsVisible => _isVisible;

        #endregion

        #region ToolInstanceData and Initialization Methods
        public override void Initialize()
        {
        }

        public override void Reset()
        {
        }

        #endregion

        #region Custom Methods
        public void Activate()
        {
            _isActivated = true;
            // Logs "Activated Web" in white through the tester logger.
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

        #endregion

        #region Feature, Destroy and Load Tool Methods

        public override void LoadTool(JObject toolSavedData)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
