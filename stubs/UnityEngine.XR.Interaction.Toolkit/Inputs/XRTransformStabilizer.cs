// Stand-in for the XR Interaction Toolkit's XRTransformStabilizer (Inputs): keeps its settings; nothing tracked to smooth.
namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public class XRTransformStabilizer : MonoBehaviour
    {
        public float angleStabilization = 20f;
    }
}
