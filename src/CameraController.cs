/*
 * Moves this object toward a destination by restarting a lerp coroutine, and keeps the first
 * instance reachable through s_Instance. Each time the start position is read, it is shifted onto
 * the anatomy model holder's x and y, and that shifted value is used to clamp targets and to
 * reset.
 */
using System.Collections;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CameraController : MonoBehaviour
{
    public static CameraController s_Instance;
    public Vector3 _cameraStartPos;
    /// <summary>
    /// Adds the holder's x and y to the stored offset, while z comes from the offset alone. For
    /// example, a holder at (2,1,5) with an offset of (0,1.5,-3) gives (2,2.5,-3). With no manager
    /// or holder, the raw offset is returned.
    /// </summary>
    public Vector3 _CameraStartPos
    {
        get 
        {
            if (AnatomyModuleManager.Instance != null && AnatomyModuleManager.Instance._ModelHolder != null)
            {
                var startPosOffset = AnatomyModuleManager.Instance._ModelHolder.transform.position;
                var cameraHeight = _cameraStartPos;
                return new Vector3(startPosOffset.x,startPosOffset.y,0) + cameraHeight;
            }
            else
            {
                return _cameraStartPos;
            }
        }
    }
    public Vector3 _CameraDestination;
    [HideInInspector] public Camera _CameraRef;
    private float _cameraMoveSmoothness;
    Vector3 vel = Vector3.zero;
    void Awake()
    {
        if (s_Instance == null)
        {
            s_Instance = this;
        }
        else
        {
            // Only this component is destroyed on a duplicate, so its GameObject stays alive.
            Destroy(this);
        }
    }
    public Vector3 GetCameraPosition()
    {
        return _CameraDestination;
    }
    public Vector3 GetCurrentCameraPosition()
    {
        return _CameraRef.transform.position;
    }

    public void SetCameraPosition(Vector3 position)
    {
        // Any target whose z is greater than the start z is replaced by the start position.
        if (position.z > _CameraStartPos.z)
        {
            _CameraDestination = _CameraStartPos;
        }
        else
        {
            _CameraDestination = position;
        }
        // Stopping by name first means only one lerp runs, and it heads to the newest destination.
        StopCoroutine("StartLerp");
        StartCoroutine("StartLerp");
    }

    IEnumerator StartLerp()
    {
        // Passes this object's own transform, not _CameraRef's.
        yield return LerpFunctions.LerpWorldPosition(transform, _CameraDestination, (_cameraMoveSmoothness));
    }

    public void ResetCamera(bool isHardResset = false)
    {
        if (!isHardResset)
        {
            if (_CameraDestination == _CameraStartPos)
                return;
            _CameraDestination = _CameraStartPos;
        }
        else
        {
            // A hard reset targets the raw offset, ignores the holder's position and always
            // restarts the lerp.
            _CameraDestination = _cameraStartPos;
        }
        StopCoroutine("StartLerp");
        StartCoroutine("StartLerp");
    }

    public void ResetCameraTransform()
    {
        _CameraRef.transform.localPosition = Vector3.zero;
        _CameraRef.transform.localEulerAngles = Vector3.zero;
        _CameraRef.transform.localScale = Vector3.one;
    }

    public void SetCamera(Camera camera)
    {
        _CameraRef = camera;
    }
}
