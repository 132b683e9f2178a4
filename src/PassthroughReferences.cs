/*
 * Switches camera passthrough on or off by enabling or disabling the AR Foundation camera
 * background and camera manager together.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class PassthroughReferences : MonoBehaviour
{
    public ARCameraBackground _ArCameraBackground;
    public ARCameraManager _ArCameraManager;

    /// <summary>
    /// Calls the platform hook first, then gives both AR components the same status.
    /// </summary>
    public void SetPassthrough(bool status)
    {
        SetPlatformPassthrough(status);
        _ArCameraBackground.enabled = status;
        _ArCameraManager.enabled = status;
    }

    private void SetPlatformPassthrough(bool status)
    {
    }
}
