// Stand-in for the XR Interaction Toolkit's TrackedDeviceGraphicRaycaster (UI; src/ names the namespace in using lines): no tracked device casts.
namespace UnityEngine.XR.Interaction.Toolkit.UI
{
    public class TrackedDeviceGraphicRaycaster : MonoBehaviour
    {
    }
}
