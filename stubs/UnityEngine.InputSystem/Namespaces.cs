// Stand-ins for Input System types in namespaces that src/ names only in using lines
// (UnityEngine.InputSystem.XR, UnityEngine.InputSystem.Users): TrackedPoseDriver tracks nothing, InputUser pairs nothing.
namespace UnityEngine.InputSystem.XR
{
    public class TrackedPoseDriver : MonoBehaviour
    {
    }
}

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
    }
}
