// Stand-in for XR Core Utilities' XROrigin (src/ names Unity.XR.CoreUtils in using lines): the rig's root; nothing tracked.
namespace Unity.XR.CoreUtils
{
    public class XROrigin : UnityEngine.MonoBehaviour
    {
    }
}
