// Stand-in for the XR Interaction Toolkit's XRInputModalityManager: the mode-change events; nothing tracked raises them
// (anyone may Invoke them to switch between hands and controllers).
using UnityEngine.Events;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRInputModalityManager : MonoBehaviour
    {
        public UnityEvent trackedHandModeStarted = new UnityEvent();
        public UnityEvent motionControllerModeStarted = new UnityEvent();
    }
}
