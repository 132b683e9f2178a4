// Stand-in for the XR Interaction Toolkit's XRRayInteractor: the ray starts at the interactor and points along its forward axis.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRRayInteractor : MonoBehaviour
    {
        public bool GetLineOriginAndDirection(out Vector3 origin, out Vector3 direction)
        {
            origin = transform.position;
            direction = transform.forward;
            return true;
        }
    }
}
