/*
 * Base for non-VR model holders. It keeps the pivot that the subclasses' rotation uses, the
 * network send counter they share, and helpers to read, reset or apply the holder's position,
 * rotation and scale. SmoothMoveObject and SmoothRotObject start named coroutines that interpolate
 * toward a target over a set time. These act on _TargetObject in the Dicom module and on this
 * object otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using UnityEngine;

/// <summary>
/// Base class for Model Transform Controller for non Vr(Mobile and Desktop) base
/// </summary>
public class ModelTransformInteractionControllerNonVrBase : MonoBehaviour
{
    #region Private Variables

    internal Transform _transformToRotateAround = null;
    public Vector3 _TargetPosition;
    public bool NullTarget;

    private float OverTime;
    private Vector3 TargetPos;
    private Quaternion TargetRot;
    #endregion

    #region Protected Variables

    /// <summary>
    /// A copied world position, not a live reference: it does not follow the transform it came from
    /// when that transform moves, until a setter runs again.
    /// </summary>
    protected Vector3 positionToRotateAround = Vector3.zero;

    protected int netcounter = 0;

    public bool _CanRotate = true, _CanMove = true;

    #endregion

    #region Public Functions

    public Transform _TargetObject;

    public void SetTargetPosition(Transform targetPosition)
    {
        // A null target keeps the previous pivot and only sets NullTarget, which the mobile
        // subclass's RotateObject checks to scale by window size.
        if(targetPosition == null) NullTarget = true;
        else
        {
            positionToRotateAround = targetPosition.position;
            NullTarget = false;
        }
        
    }

    public void ResetTargetPosition()
    {
        positionToRotateAround = transform.position;
        NullTarget = false;
    }

    /// <summary>
    /// Null is stored as the rotation transform but leaves the pivot unchanged.
    /// </summary>
    public void SetTransformToRotateAround(Transform transformToRotateAround)
    {
        _transformToRotateAround = transformToRotateAround;
        if (transformToRotateAround != null)
        {
            positionToRotateAround = transformToRotateAround.position;
        }
    }

    public void SetPositionToRotateAround(Vector3 pos)
    {
        positionToRotateAround = pos;
    }

    public ModelHolderNonVRTransformValues GetModelHolderTransformValues()
    {
        return new ModelHolderNonVRTransformValues(transform.position, transform.rotation, transform.localScale);
    }

    public void ResetModelHolderTransformValues()
    {
        transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        transform.localScale = Vector3.one;
    }

    public void SetModelHolderTransformValues(ModelHolderNonVRTransformValues values)
    {
        // On mobile with AR enabled, the given values are ignored and the transform stays as it
        // is.
        if (AppManager.Instance._IsMobile)
            if (ArManager.s_IsArEnabled)
                return;

        transform.SetPositionAndRotation(values._Position, values._Rotation);
        transform.localScale = values._Scale;
    }

    IEnumerator SmoothMoveObjectEnum()
    {
        float startTime = Time.time;
        
        Vector3 source;

        if(AppManager.Instance._AppModule == AppModule.Dicom)
            source = _TargetObject.position;
        else
            source = transform.position;

        // The fraction grows from 0 toward 1 over OverTime seconds; with OverTime 2, one second
        // in, the position is halfway. If OverTime is zero or negative the loop is skipped and the
        // final assignment places the object at once. The module is checked again every frame.
        while (Time.time < startTime + OverTime)
        {
            if(AppManager.Instance._AppModule == AppModule.Dicom)
                _TargetObject.position = Vector3.Lerp(source, TargetPos, (Time.time - startTime) / OverTime);
            else
                transform.position = Vector3.Lerp(source, TargetPos, (Time.time - startTime) / OverTime);
                
            yield return null;
        }

        if(AppManager.Instance._AppModule == AppModule.Dicom)
            _TargetObject.position = TargetPos;
        else
            transform.position = TargetPos;
    }

    IEnumerator SmoothRotObjectEnum()
    {
        float startTime = Time.time;
        Quaternion source;

        if(AppManager.Instance._AppModule == AppModule.Dicom)
            source = _TargetObject.rotation;
        else
            source = transform.rotation;

        while (Time.time < startTime + OverTime)
        {
            if(AppManager.Instance._AppModule == AppModule.Dicom)
                _TargetObject.rotation = Quaternion.Lerp(source, TargetRot, (Time.time - startTime) / OverTime);
            else
                transform.rotation = Quaternion.Lerp(source, TargetRot, (Time.time - startTime) / OverTime);
                
            yield return null;
        }

        if(AppManager.Instance._AppModule == AppModule.Dicom)
            _TargetObject.rotation = TargetRot;
        else
            transform.rotation = TargetRot;
    }

    private Vector3 _rotPosition;

    public void SmoothMoveObject(Vector3 target, float overTime)
    {
        TargetPos = target;
        OverTime = overTime;
        // Stopping by name before starting by name restarts the interpolation from the current
        // position, so calls in quick succession do not leave two coroutines running at once.
        StopCoroutine("SmoothMoveObjectEnum");
        StartCoroutine("SmoothMoveObjectEnum");
    }

    public void SmoothRotObject(Quaternion target, Vector3 rotPosition, float overTime)
    {
        TargetRot = target;
        TargetPos = rotPosition;
        _rotPosition = rotPosition;
        OverTime = overTime;
        // The rotation also moves the object to rotPosition over the same time. Both coroutines
        // read OverTime every frame, and the move coroutine reads TargetPos, so a later
        // SmoothMoveObject call changes ones still running.
        StopCoroutine("SmoothMoveObjectEnum");
        StartCoroutine("SmoothMoveObjectEnum");
        StopCoroutine("SmoothRotObjectEnum");
        StartCoroutine("SmoothRotObjectEnum");
    }
    #endregion
}



[System.Serializable]
public struct RotationData
{
    public readonly UnityEngine.Vector3 TargetRotation;
    public readonly UnityEngine.Vector3 TargetPosition;

    public RotationData(UnityEngine.Vector3 rot, UnityEngine.Vector3 pos)
    {
        TargetPosition = pos;
        TargetRotation = rot;
    }
}
#region Data Structure for storing transform values

[System.Serializable]
public class ModelHolderNonVRTransformValues
{
    public Vector3 _Position;
    public Quaternion _Rotation;
    public Vector3 _Scale;

    public ModelHolderNonVRTransformValues(Vector3 _position, Quaternion _rotation, Vector3 _scale)
    {
        _Position = _position;
        _Rotation = _rotation;
        _Scale = _scale;
    }
    /// <summary>
    /// Matches the state ResetModelHolderTransformValues applies: origin, no rotation, unit scale.
    /// </summary>
    public ModelHolderNonVRTransformValues()
    {
        _Position = Vector3.zero;
        _Rotation = Quaternion.identity;
        _Scale = Vector3.one;
    }
}
#endregion
