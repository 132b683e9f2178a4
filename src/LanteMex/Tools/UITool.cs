/*
 * Keeps one tool's UI state in step with up to three toggles: a main toggle with an options panel,
 * plus optional hide and settings toggles. Each Toggle method records the requested state in its
 * own flag, then changes the matching toggle only when it differs, either with change notification
 * or silently. Callers read the flags back through the public getters.
 */
using LanteMex.Anatomy;

namespace LanteMex.Tools
{
    public class UITool
    {
        private readonly ToolsIds _toolId;
        public ToolsIds _ToolId => _toolId;
        private bool _isActive;
        public bool _IsActive => _isActive;
        /// <summary>
        /// Starts true, so a tool built without a hide toggle always reports itself visible,
        /// because ToggleVisibility returns before touching this flag.
        /// </summary>
        private bool _isVisible = true;
        public bool _IsVisible => _isVisible;
        private bool _isSettingsOpen;
        public bool _IsSettingsOpen => _isSettingsOpen;

        private readonly ToolToggleWithOptions _mainToggle;
        private readonly MenuToggleInfo _hideToggle;
        private readonly MenuToggleInfo _settingsToggle;

        /// <summary>
        /// Only the main toggle is required; hide and settings default to null, which turns
        /// ToggleVisibility and ToggleSettings into no-ops.
        /// </summary>
        public UITool(ToolsIds toolId, ToolToggleWithOptions mainToggle, MenuToggleInfo hideToggle = null, MenuToggleInfo settingsToggle = null)
        {
            _toolId = toolId;
            _mainToggle = mainToggle;
            _hideToggle = hideToggle;
            _settingsToggle = settingsToggle;
        }

        public void SetOptionsPanelStatus(bool status)
        {
            _mainToggle.SetOptionsPanelStatus(status);
        }

        public void ToggleTool(bool status, bool notify = false)
        {
            // Set before the match check, so the flag follows the request even when the toggle
            // already shows that state and nothing else happens.
            _isActive = status;

            if (_mainToggle._Toggle.isOn == status)
            {
                return;
            }

            if (notify)
            {
                _mainToggle.SetOnAndNotify(status);
            }
            else
            {
                _mainToggle.SetOnWithoutNotify(status);                
            }
        }

        public void ToggleVisibility(bool status, bool notify = false)
        {
            if (_hideToggle == null)
            {
                return;
            }

            _isVisible = status;

            if (_hideToggle._Toggle.isOn == status)
            {
                return;
            }

            if (notify)
            {
                // Assigning isOn directly is the notifying path here, unlike the main toggle,
                // which uses SetOnAndNotify.
                _hideToggle._Toggle.isOn = status;
            }
            else
            {
                _hideToggle.SetIsOnWithoutNotify(status);
            }
        }

        public void ToggleSettings(bool status, bool notify = false)
        {
            if (_settingsToggle == null)
            {
                return;
            }

            _isSettingsOpen = status;

            if (_settingsToggle._Toggle.isOn == status)
            {
                return;
            }

            if (notify)
            {
                _settingsToggle._Toggle.isOn = status;
            }
            else
            {
                _settingsToggle?.SetIsOnWithoutNotify(status);                
            }
        }

        public void ToggleInteractable(bool status)
        {
            _mainToggle._Toggle.interactable = status;
        }
    }
}
