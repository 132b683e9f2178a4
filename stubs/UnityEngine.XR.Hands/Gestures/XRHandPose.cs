// Stand-in for the XR Hands gesture XRHandPose: a pose asset whose conditions need a tracked hand; none is tracked, so it never matches.
namespace UnityEngine.XR.Hands.Gestures
{
    public class XRHandPose : ScriptableObject
    {
        public bool CheckConditions(XRHandJointsUpdatedEventArgs eventArgs)
        {
            return false;
        }
    }
}
