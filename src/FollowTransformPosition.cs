/*
 * Eases this object toward another transform's world position and rotation each frame, moving only
 * while the gap exceeds a distance or angle threshold. It then optionally adds local position and
 * Euler offsets. Position uses Vector3.SmoothDamp and rotation goes through SmoothQuartation; both
 * share the smoothDamp time.
 */
using UnityEngine;

public class FollowTransformPosition : MonoBehaviour
{
    [SerializeField]
    private Transform _targetTransformToMatchPosition;
    [SerializeField]
    private bool _matchWorldPosition;
    [SerializeField]
    private Transform _targetTransformToMatchRotation;
    [SerializeField]
    private bool _matchWorldRotation;
    [SerializeField]
    private float _thresholdDistance = 0.5f;
    [SerializeField]
    private float _thresholdAngle = 0.1f;
    [SerializeField]
    private float smoothDamp = 0.1f;
    [SerializeField]
    private bool _applyLocalPositionOffset;
    [SerializeField]
    private Vector3 _localPositionOffset;
    [SerializeField]
    private bool _applyLocalEulerOffset;
    [SerializeField]
    private Vector3 _localEulerOffset;

    private Vector3 smoothDampVelocity;
    /// <summary>
    /// Angular velocity carried between frames by Mathf.SmoothDampAngle.
    /// </summary>
    private float smoothDampQuartanionVelocity; // could not get smoothdamp work using Vector4 quaternion so using this
    void Update()
    {
        if(_matchWorldPosition && Vector3.Distance(transform.position ,_targetTransformToMatchPosition.position) > _thresholdDistance)
        {
            transform.position = Vector3.SmoothDamp(transform.position, _targetTransformToMatchPosition.position, ref smoothDampVelocity, smoothDamp);
        }
        // The offset is added on every Update, not assigned, so the local position shifts by it
        // each frame while enabled.
        if(_applyLocalPositionOffset)
        {
            transform.localPosition += _localPositionOffset;
        }

        if(_matchWorldRotation && Quaternion.Angle(transform.rotation, _targetTransformToMatchRotation.rotation) > _thresholdAngle)
        {
            SmoothQuartation(_targetTransformToMatchRotation.rotation, ref smoothDampQuartanionVelocity, smoothDamp) ;
        }
        if(_applyLocalEulerOffset)
        {
            transform.localEulerAngles += _localEulerOffset;
        }
    }

    private void SmoothQuartation(Quaternion target, ref float currentVelocity, float smoothTime) {
        var angle = Quaternion.Angle(transform.rotation, target); //Angles between 2 quaternions
     
        if (angle > 0)   {
            var test = Mathf.SmoothDampAngle(angle, 0.0f, ref currentVelocity, smoothTime); //smoothDamp the angle;
            // Turns the damped angle into a slerp fraction: with angle 10 and damped angle 8,
            // amountToMove is 1 - 8/10 = 0.2, so the rotation moves a fifth of the way.
            var amountToMove = 1f - test / angle; //Calculate Amount using 1 - our smoothDamped angle to 0 degrees divided by the angle
            transform.rotation = Quaternion.Slerp(transform.rotation, target, amountToMove); //Slerp using our moved amount
        }
    }
}
