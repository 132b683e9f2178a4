using UnityEngine;

/// <summary>
/// An object a controller can grab, carry and release.
/// </summary>
public interface IGrabbable
{
    bool _IsGrabed { get; }
    void OnGrab(Transform controller);
    void WhileGrabbed();
    void OnGrabRelease();
}
