using UnityEngine;

/// <summary>
/// Base of the PC and mobile zoom. The subclasses read the input and set _currentZoomVelocity
/// and _IsZooming; Zoom (called each frame) moves this transform by that velocity and lets it
/// die out. ZoomListener applies a velocity received from the network.
/// </summary>
public class ZoomController : MonoBehaviour
{
    public static bool _CanZoom;
    public static float s_ZoomMultiplier = 1f;

    protected float _zoomStrength;
    protected float _zoomThreshold;
    [SerializeField] protected float _scrollSensitivity = 0.5f;
    private const float _zoomDamping = 8f;
    protected float _lastScrollTime;
    protected int _uILayer;
    protected Camera _cameraRef;
    protected Vector3 _currentZoomVelocity;
    protected bool _IsZooming;

    protected float _zoomInStrength => _zoomStrength;
    protected float _zoomOutStrength => _zoomStrength;

    public void ZoomListener(Vector3 zoomVelocity)
    {
        _currentZoomVelocity = zoomVelocity;
        _IsZooming = true;
    }

    protected void Zoom()
    {
        if (!_IsZooming)
        {
            return;
        }
        transform.position += _currentZoomVelocity * Time.deltaTime;
        _currentZoomVelocity = Vector3.Lerp(_currentZoomVelocity, Vector3.zero, Mathf.Clamp01(_zoomDamping * Time.deltaTime));
        if (_currentZoomVelocity.sqrMagnitude < 0.000001f)
        {
            _currentZoomVelocity = Vector3.zero;
            _IsZooming = false;
        }
    }
}
