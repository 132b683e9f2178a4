// Stand-in for Unity's AR Foundation components (ARSession, ARPlaneManager, ARCameraManager, ARCameraBackground):
// no AR device, so no session runs, no plane is tracked and no camera image is drawn.
namespace UnityEngine.XR.ARFoundation
{
    public class ARSession : MonoBehaviour
    {
    }

    public class ARPlaneManager : MonoBehaviour
    {
        // Shows or hides the tracked planes; none is tracked.
        public void SetTrackablesActive(bool active)
        {
        }
    }

    public class ARCameraManager : MonoBehaviour
    {
    }

    public class ARCameraBackground : MonoBehaviour
    {
    }
}
