/*
 * Scriptable asset holding one field-of-view value for the desktop camera.
 */
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    public class DesktopCameraFunctionaliySettingsScriptable : ScriptableObject
    {
        public float fov;
    }
}
