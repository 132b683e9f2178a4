// Stand-in for Unity's XR Hands package (Handedness, XRHandJointID, XRHand, XRHandJoint, XRHandSubsystem,
// XRHandTrackingEvents, XRHandJointsUpdatedEventArgs): no hand is tracked, so no joint has a pose.
using UnityEngine.Events;

namespace UnityEngine.XR.Hands
{
    public enum Handedness
    {
        Invalid,
        Left,
        Right
    }

    public enum XRHandJointID
    {
        Invalid,
        Wrist,
        Palm,
        ThumbProximal,
        ThumbTip,
        IndexProximal,
        IndexIntermediate,
        IndexTip,
        MiddleProximal,
        MiddleIntermediate,
        MiddleTip,
        RingProximal,
        RingIntermediate,
        RingTip,
        LittleProximal,
        LittleIntermediate,
        LittleTip
    }

    public struct XRHandJoint
    {
        public bool TryGetPose(out Pose pose)
        {
            pose = default;
            return false;
        }
    }

    public struct XRHand
    {
        public XRHandJoint GetJoint(XRHandJointID id)
        {
            return default;
        }
    }

    public class XRHandSubsystem
    {
        public XRHand leftHand { get; }
        public XRHand rightHand { get; }
    }

    public class XRHandJointsUpdatedEventArgs
    {
    }

    public class XRHandTrackingEvents : MonoBehaviour
    {
        /// <summary>
        /// Nothing here invokes it, while Unity's component raises it whenever tracked joints
        /// update.
        /// </summary>
        public UnityEvent<XRHandJointsUpdatedEventArgs> jointsUpdated = new UnityEvent<XRHandJointsUpdatedEventArgs>();
    }
}
