/*
 * Settings component with a serialized reference to its camera scriptable asset and a private
 * field of view starting at 60.
 */
using LanteMex.RTI.Settings;
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    public class DesktopCameraFunctionaliySettings : FunctionalitySettings
    {
        [SerializeField] private DesktopCameraFunctionaliySettingsScriptable desktopCameraFunctionaliySettingsScriptable;

        private float _fov = 60;
    }
}
