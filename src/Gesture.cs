/*
 * Recognises a configured hand pose from XR hand-tracking joints and raises UnityEvents when the
 * pose is matched. Initialize binds one or both hands from the first XRHandSubsystem and stores
 * the head transform, and it must run before any check. A caller then polls one of the two check
 * methods each frame. The static path fires start, stay and stop as the pose begins, holds and
 * ends. The moving path fires start once per hold, after the palm has travelled past a distance
 * threshold. Each finger is tested by comparing squared distances from the wrist. The palm is
 * tested as an angle against the head's axes.
 */
using System.Collections.Generic;
using UnityEngine.XR.Hands;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "Gesture", menuName = "Interaction", order = 1)]
[System.Serializable]
public class Gesture : ScriptableObject
{
    /// <summary>
    /// Selects which hand or hands Initialize binds, and which branch CheckGesture evaluates.
    /// </summary>
    public Handiness _handiness;
    public enum Handiness { left, right, twoHanded };

    /// <summary>
    /// These fallback thresholds replace any finger sensitivity that is passed as 0.
    /// </summary>
    public float _contractedGeneralSensitivity = 1.0f;
    public float _extendedGeneralSensitivity = 0.6f;

    /// <summary>
    /// When false, every finger test passes 0, so each one uses the general thresholds above.
    /// </summary>
    public bool _PerFingerGestureSensitivity = false;

    public float _contractedGeneralIndexSensitivity = 1.0f;
    public float _extendedGeneralIndexSensitivity = 0.6f;

    public float _contractedGeneralMiddleSensitivity = 1.0f;
    public float _extendedGeneralMiddleSensitivity = 0.6f;

    public float _contractedGeneralRingSensitivity = 1.0f;
    public float _extendedGeneralRingSensitivity = 0.6f;

    public float _contractedGeneralLittleSensitivity = 1.0f;
    public float _extendedGeneralLittleSensitivity = 0.6f;

    public float _contractedGeneralThumbSensitivity = 1.0f;
    public float _extendedGeneralThumbSensitivity = 0.6f;

    /// <summary>
    /// The R and L sets are read only when the gesture is two-handed and per-finger sensitivity is
    /// on.
    /// </summary>
    public float _contractedRIndexSensitivity = 1.0f;
    public float _extendedRIndexSensitivity = 0.6f;

    public float _contractedRMiddleSensitivity = 1.0f;
    public float _extendedRMiddleSensitivity = 0.6f;

    public float _contractedRRingSensitivity = 1.0f;
    public float _extendedRRingSensitivity = 0.6f;

    public float _contractedRLittleSensitivity = 1.0f;
    public float _extendedRLittleSensitivity = 0.6f;

    public float _contractedRThumbSensitivity = 1.0f;
    public float _extendedRThumbSensitivity = 0.6f;

    public float _contractedLIndexSensitivity = 1.0f;
    public float _extendedLIndexSensitivity = 0.6f;

    public float _contractedLMiddleSensitivity = 1.0f;
    public float _extendedLMiddleSensitivity = 0.6f;

    public float _contractedLRingSensitivity = 1.0f;
    public float _extendedLRingSensitivity = 0.6f;

    public float _contractedLLittleSensitivity = 1.0f;
    public float _extendedLLittleSensitivity = 0.6f;

    public float _contractedLThumbSensitivity = 1.0f;
    public float _extendedLThumbSensitivity = 0.6f;

    public bool _isMovingGesture;
    /// <summary>
    /// Holds the palm position captured on the frame the moving pose first matched. Later frames
    /// measure their travel from this point.
    /// </summary>
    public Vector3 palmPositionVector;

    public PalmRotation palmRotation;
    /// <summary>
    /// Any passes without reading the palm joint. Every other value is compared against the head's
    /// axes within 30 degrees.
    /// </summary>
    public enum PalmRotation { up, down, left, right, front, back, any };

    /// <summary>
    /// This set is used for single-handed gestures and for the moving check.
    /// </summary>
    public FingerPosition _indexPosition;
    public FingerPosition _middlePosition;
    public FingerPosition _ringPosition;
    public FingerPosition _littlePosition;
    public FingerPosition _thumbPosition;

    /// <summary>
    /// The right-hand and left-hand sets are used only when the gesture is two-handed.
    /// </summary>
    public FingerPosition _rightHandIndexPosition;
    public FingerPosition _rightHandMiddlePosition;
    public FingerPosition _rightHandRingPosition;
    public FingerPosition _rightHandLittlePosition;
    public FingerPosition _rightHandThumbPosition;

    public FingerPosition _leftHandIndexPosition;
    public FingerPosition _leftHandMiddlePosition;
    public FingerPosition _leftHandRingPosition;
    public FingerPosition _leftHandLittlePosition;
    public FingerPosition _leftHandThumbPosition;

    /// <summary>
    /// Any passes without reading the finger's joints.
    /// </summary>
    public enum FingerPosition { contracted, extended, any };

    public UnityEvent _onGestureStart;
    public UnityEvent _onGestureStay;
    public UnityEvent _onGestureStop;

    /// <summary>
    /// True from the first matching frame of a moving gesture until its start event fires or the
    /// pose is released.
    /// </summary>
    bool _gestureStarted = false;
    XRHand _genericHand;
    XRHand _rHand;
    XRHand _lHand;

    /// <summary>
    /// Records whether the pose matched on the previous check. The start, stay and stop events
    /// follow its changes.
    /// </summary>
    bool _lastFrameGesture;

    Transform _headMountedDisplay;

    /// <summary>
    /// If no hand subsystem exists, the hand fields are left unbound and later joint reads fail
    /// their pose lookups.
    /// </summary>
    public void Initialize(Transform headMountedDisplay)
    {
        _headMountedDisplay = headMountedDisplay;
        List<XRHandSubsystem> subsystems = new List<XRHandSubsystem>();
        SubsystemManager.GetSubsystems(subsystems);

        if (subsystems.Count > 0)
        {
            if (_handiness == Handiness.twoHanded)
            {
                _rHand = subsystems[0].rightHand;
                _lHand = subsystems[0].leftHand;
            }
            else if (_handiness == Handiness.left)
            {
                _genericHand = subsystems[0].leftHand;
            }
            else
            {
                _genericHand = subsystems[0].rightHand;
            }
        }
    }

    /// <summary>
    /// Fires start on the first matching frame and stay on each frame that still matches. Stop
    /// fires once, on the first frame it fails. A frame that fails while nothing was active does
    /// nothing.
    /// </summary>
    public void CheckForStaticGestureAndInvokeEvents()
    {
        if (_lastFrameGesture == false && CheckGesture() == true)
        {
            _onGestureStart.Invoke();
            _lastFrameGesture = true;
        }
        else if (_lastFrameGesture == true && CheckGesture() == true)
        {
            _onGestureStay.Invoke();
        }
        else if (_lastFrameGesture == true)
        {
            _lastFrameGesture = false;
            _onGestureStop.Invoke();
        }
    }

    /// <summary>
    /// Only start is invoked here. Stay and stop are never raised for a moving gesture.
    /// </summary>
    public void CheckForMovingGestureAndInvokeEvents()
    {
        _genericHand.GetJoint(XRHandJointID.Palm).TryGetPose(out Pose palmPose);

        if (_lastFrameGesture == false && CheckMovingGesture() == true)
        {
            palmPositionVector = palmPose.position;
            _gestureStarted = true;
            _lastFrameGesture = true;
        }
        else if (_gestureStarted == true && CheckMovingGesture() == true)
        {
            // Start fires when the palm is more than 0.2 world units from where the pose began.
            // Clearing _gestureStarted keeps it from firing again until the pose is released and
            // matched anew.
            if(Vector3.Distance(palmPositionVector, palmPose.position) > 0.2f)
            {
                _onGestureStart.Invoke();
                _gestureStarted = false;
            }

        }
        else if (_lastFrameGesture == true && CheckMovingGesture() == false)
        {
            _gestureStarted = false;
            _lastFrameGesture = false;
        }
    }

    /// <summary>
    /// Always reads the single bound hand with the general thresholds. The per-finger flag and the
    /// two-handed sets are ignored.
    /// </summary>
    bool CheckMovingGesture()
    {
        if (
            IsIndexCorrectPosition(_indexPosition, _genericHand, 0f, 0f) == true &&
            IsMiddleCorrectPosition(_middlePosition, _genericHand, 0f, 0f) == true &&
            IsRingCorrectPosition(_ringPosition, _genericHand, 0f, 0f) == true &&
            IsLittleCorrectPosition(_littlePosition, _genericHand, 0f, 0f) == true
            && IsThumbCorrectPosition(_thumbPosition, _genericHand, 0f, 0f) == true &&
            IsPalmCorrectRotation(_genericHand) == true
            )
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Every listed check must pass. The &amp;&amp; chain stops at the first failing finger.
    /// </summary>
    bool CheckGesture()
    {
        if (_PerFingerGestureSensitivity == false)
        {
            if (_handiness != Handiness.twoHanded)
            {
                if (
                    IsIndexCorrectPosition(_indexPosition, _genericHand, 0f, 0f) == true &&
                    IsMiddleCorrectPosition(_middlePosition, _genericHand, 0f, 0f) == true &&
                    IsRingCorrectPosition(_ringPosition, _genericHand, 0f, 0f) == true &&
                    IsLittleCorrectPosition(_littlePosition, _genericHand, 0f, 0f) == true &&
                    IsThumbCorrectPosition(_thumbPosition, _genericHand, 0f, 0f) == true &&
                    IsPalmCorrectRotation(_genericHand) == true
                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Two-handed matching tests all ten fingers but does not check palm rotation.
                if (
                    /*--- CHECK RIGHT HAND FINGERS ---*/
                    IsIndexCorrectPosition(_rightHandIndexPosition, _rHand, 0f, 0f) &&
                    IsMiddleCorrectPosition(_rightHandMiddlePosition, _rHand, 0f, 0f) &&
                    IsRingCorrectPosition(_rightHandRingPosition, _rHand, 0f, 0f) &&
                    IsLittleCorrectPosition(_rightHandLittlePosition, _rHand, 0f, 0f) &&
                    IsThumbCorrectPosition(_rightHandThumbPosition, _rHand, 0f, 0f) &&
                    

                    /*--- CHECK LEFT HAND FINGERS ---*/
                    IsIndexCorrectPosition(_leftHandIndexPosition, _lHand, 0f, 0f) &&
                    IsMiddleCorrectPosition(_leftHandMiddlePosition, _lHand, 0f, 0f) &&
                    IsRingCorrectPosition(_leftHandRingPosition, _lHand, 0f, 0f) &&
                    IsLittleCorrectPosition(_leftHandLittlePosition, _lHand, 0f, 0f) &&
                    IsThumbCorrectPosition(_leftHandThumbPosition, _lHand, 0f, 0f) 
                    )
                {
                    return true;
                }
            }
        }
        else
        {
            if (_handiness != Handiness.twoHanded)
            {
                // In single-hand per-finger mode, the per-finger general values are used. Any of
                // them set to 0 still falls back to the general threshold.
                if (
                    IsIndexCorrectPosition(_indexPosition, _genericHand, _contractedGeneralIndexSensitivity, _extendedGeneralIndexSensitivity) == true &&
                    IsMiddleCorrectPosition(_middlePosition, _genericHand, _contractedGeneralMiddleSensitivity, _extendedGeneralMiddleSensitivity) == true &&
                    IsRingCorrectPosition(_ringPosition, _genericHand, _contractedGeneralRingSensitivity, _extendedGeneralRingSensitivity) == true &&
                    IsLittleCorrectPosition(_littlePosition, _genericHand, _contractedGeneralLittleSensitivity, _extendedGeneralLittleSensitivity) == true &&
                    IsThumbCorrectPosition(_thumbPosition, _genericHand, _contractedGeneralThumbSensitivity, _extendedGeneralThumbSensitivity) == true &&
                    IsPalmCorrectRotation(_genericHand) == true
                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (
                    /*--- CHECK RIGHT HAND FINGERS ---*/
                    IsIndexCorrectPosition(_rightHandIndexPosition, _rHand, _contractedRIndexSensitivity, _extendedRIndexSensitivity) &&
                    IsMiddleCorrectPosition(_rightHandMiddlePosition, _rHand, _contractedRMiddleSensitivity, _extendedRMiddleSensitivity) &&
                    IsRingCorrectPosition(_rightHandRingPosition, _rHand, _contractedRRingSensitivity, _extendedRRingSensitivity) &&
                    IsLittleCorrectPosition(_rightHandLittlePosition, _rHand, _contractedRLittleSensitivity, _extendedRLittleSensitivity) &&
                    IsThumbCorrectPosition(_rightHandThumbPosition, _rHand, _contractedRThumbSensitivity, _extendedRThumbSensitivity) &&

                    

                    /*--- CHECK LEFT HAND FINGERS ---*/
                    IsIndexCorrectPosition(_leftHandIndexPosition, _lHand, _contractedLIndexSensitivity, _extendedLIndexSensitivity) &&
                    IsMiddleCorrectPosition(_leftHandMiddlePosition, _lHand, _contractedLMiddleSensitivity, _extendedLMiddleSensitivity) &&
                    IsRingCorrectPosition(_leftHandRingPosition, _lHand, _contractedLRingSensitivity, _extendedLRingSensitivity) &&
                    IsLittleCorrectPosition(_leftHandLittlePosition, _lHand, _contractedLLittleSensitivity, _extendedLLittleSensitivity) &&
                    IsThumbCorrectPosition(_leftHandThumbPosition, _lHand, _contractedLThumbSensitivity, _extendedLThumbSensitivity)
                    )
                {
                    return true;
                }


            }
        }

        return false;

    }

    /// <summary>
    /// A sensitivity of 0 means use the general value. Contracted compares the tip against the
    /// proximal joint, and extended compares it against the intermediate joint.
    /// </summary>
    bool IsIndexCorrectPosition(FingerPosition fingerPos, XRHand hand, float contractedSensitivity = 0f, float extendedSensitivity = 0f)
    {
        if (contractedSensitivity == 0f)
        {
            contractedSensitivity = _contractedGeneralSensitivity;
        }

        if (extendedSensitivity == 0f)
        {
            extendedSensitivity = _extendedGeneralSensitivity;
        }

        if (fingerPos == FingerPosition.contracted)
        {
            return IsFingerContracted(hand, XRHandJointID.IndexTip, XRHandJointID.IndexProximal, contractedSensitivity);
        }
        else if (fingerPos == FingerPosition.extended)
        {
            return IsFingerExtended(hand, XRHandJointID.IndexTip, XRHandJointID.IndexIntermediate, extendedSensitivity);
        }
        else if (fingerPos == FingerPosition.any)
        {
            return true;
        }

        return false;
    }

    bool IsMiddleCorrectPosition(FingerPosition fingerPos, XRHand hand, float contractedSensitivity = 0f, float extendedSensitivity = 0f)
    {
        if (contractedSensitivity == 0f)
        {
            contractedSensitivity = _contractedGeneralSensitivity;
        }

        if (extendedSensitivity == 0f)
        {
            extendedSensitivity = _extendedGeneralSensitivity;
        }

        if (fingerPos == FingerPosition.contracted)
        {
            return IsFingerContracted(hand, XRHandJointID.MiddleTip, XRHandJointID.MiddleProximal, contractedSensitivity);
        }
        else if (fingerPos == FingerPosition.extended)
        {
            return IsFingerExtended(hand, XRHandJointID.MiddleTip, XRHandJointID.MiddleIntermediate, extendedSensitivity);
        }
        else if (fingerPos == FingerPosition.any)
        {
            return true;
        }

        return false;
    }

    bool IsRingCorrectPosition(FingerPosition fingerPos, XRHand hand, float contractedSensitivity = 0f, float extendedSensitivity = 0f)
    {
        if (contractedSensitivity == 0f)
        {
            contractedSensitivity = _contractedGeneralSensitivity;
        }

        if (extendedSensitivity == 0f)
        {
            extendedSensitivity = _extendedGeneralSensitivity;
        }

        if (fingerPos == FingerPosition.contracted)
        {
            return IsFingerContracted(hand, XRHandJointID.RingTip, XRHandJointID.RingProximal, contractedSensitivity);
        }
        else if (fingerPos == FingerPosition.extended)
        {
            return IsFingerExtended(hand, XRHandJointID.RingTip, XRHandJointID.RingIntermediate, extendedSensitivity);
        }
        else if (fingerPos == FingerPosition.any)
        {
            return true;
        }

        return false;
    }

    bool IsLittleCorrectPosition(FingerPosition fingerPos, XRHand hand, float contractedSensitivity = 0f, float extendedSensitivity = 0f)
    {
        if (contractedSensitivity == 0f)
        {
            contractedSensitivity = _contractedGeneralSensitivity;
        }

        if (extendedSensitivity == 0f)
        {
            extendedSensitivity = _extendedGeneralSensitivity;
        }

        if (fingerPos == FingerPosition.contracted)
        {
            return IsFingerContracted(hand, XRHandJointID.LittleTip, XRHandJointID.LittleProximal, contractedSensitivity);
        }
        else if (fingerPos == FingerPosition.extended)
        {
            return IsFingerExtended(hand, XRHandJointID.LittleTip, XRHandJointID.LittleIntermediate, extendedSensitivity);
        }
        else if (fingerPos == FingerPosition.any)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the other fingers, the thumb uses its proximal joint as the reference for both
    /// contracted and extended.
    /// </summary>
    bool IsThumbCorrectPosition(FingerPosition fingerPos, XRHand hand, float contractedSensitivity = 0f, float extendedSensitivity = 0f)
    {
        if (contractedSensitivity == 0f)
        {
            contractedSensitivity = _contractedGeneralSensitivity;
        }

        if (extendedSensitivity == 0f)
        {
            extendedSensitivity = _extendedGeneralSensitivity;
        }

        if (fingerPos == FingerPosition.contracted)
        {
            return IsFingerContracted(hand, XRHandJointID.ThumbTip, XRHandJointID.ThumbProximal, contractedSensitivity);
        }
        else if (fingerPos == FingerPosition.extended)
        {
            return IsFingerExtended(hand, XRHandJointID.ThumbTip, XRHandJointID.ThumbProximal, extendedSensitivity);
        }
        else if (fingerPos == FingerPosition.any)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// If the palm pose lookup fails, the default pose is used.
    /// </summary>
    bool IsPalmCorrectRotation(XRHand hand)
    {
        Pose palmPose;

        XRHandJoint handFrame = hand.GetJoint(XRHandJointID.Palm);
        handFrame.TryGetPose(out palmPose);

        if (palmRotation == PalmRotation.back)
        {
            // Back passes when the palm's negative up axis points toward the viewer, within 30
            // degrees of the head's backward direction. At 45 degrees it fails.
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, -_headMountedDisplay.forward);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.front)
        {
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, _headMountedDisplay.forward);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.right)
        {
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, _headMountedDisplay.right);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.left)
        {
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, -_headMountedDisplay.right);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.up)
        {
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, _headMountedDisplay.up);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.down)
        {
            float angleBetweenAxis = Vector3.Angle(-palmPose.up, -_headMountedDisplay.up);
            if (angleBetweenAxis < 30f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (palmRotation == PalmRotation.any)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false if any of the three joint poses is unavailable.
    /// </summary>
    bool IsFingerContracted(XRHand hand, XRHandJointID tip, XRHandJointID proximal, float contractedSensitivity)
    {
        if (!hand.GetJoint(XRHandJointID.Wrist).TryGetPose(out Pose wristPose) ||
            !hand.GetJoint(tip).TryGetPose(out Pose tipPose) ||
            !hand.GetJoint(proximal).TryGetPose(out Pose proximalPose))
        {
            return false;
        }

        Vector3 toTip = (tipPose.position - wristPose.position);
        Vector3 toIndediate = (proximalPose.position - wristPose.position);
        // With sensitivity 1.0 and a proximal joint 0.08 from the wrist (0.0064 squared), a tip
        // 0.06 away (0.0036) counts as contracted. A tip 0.09 away (0.0081) does not. A higher
        // sensitivity allows the tip to sit farther out.
        return toIndediate.sqrMagnitude * contractedSensitivity >= toTip.sqrMagnitude;
    }

    bool IsFingerExtended(XRHand hand, XRHandJointID tip, XRHandJointID indermediate, float extendedSensitivity)
    {
        if (!hand.GetJoint(XRHandJointID.Wrist).TryGetPose(out Pose wristPose) ||
            !hand.GetJoint(tip).TryGetPose(out Pose tipPose) ||
            !hand.GetJoint(indermediate).TryGetPose(out Pose indermediatePose))
        {
            return false;
        }

        Vector3 toTip = (tipPose.position - wristPose.position);
        Vector3 toIndediate = (indermediatePose.position - wristPose.position);
        // With sensitivity 0.6 and an intermediate joint 0.1 away (0.01), a tip 0.15 away gives
        // 0.0225×0.6 = 0.0135 > 0.01, so it counts as extended. A tip 0.12 away gives 0.00864, so
        // it does not. The tip must reach about 1.29 times the intermediate distance.
        return toTip.sqrMagnitude * extendedSensitivity > toIndediate.sqrMagnitude;
    }
}
