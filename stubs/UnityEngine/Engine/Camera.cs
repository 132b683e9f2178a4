// Stand-in for Unity's UnityEngine.Camera (CoreModule): keeps its settings and does the pinhole maths from its transform; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private float? _aspect;

        // The first enabled camera on an active object tagged MainCamera, as Unity's Camera.main.
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        // Nothing is drawn: rendering into a target only leaves the clear colour in it, which ReadPixels then reads.
        public void Render()
        {
            // With no target texture Unity renders the view to the screen, but this stub does
            // nothing at all.
            if (targetTexture == null) return;
            // Unity draws the skybox under the Skybox flag, while this stub fills the target with
            // black instead; under Depth or Nothing the stub leaves the texture's earlier fill as
            // it was.
            if (clearFlags == CameraClearFlags.SolidColor) targetTexture._fill = backgroundColor;
            else if (clearFlags == CameraClearFlags.Skybox) targetTexture._fill = Color.black;
        }

        private float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Camera space: x right, y up, z forward along the transform's forward; scale is ignored as by a view matrix.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float sx = orthographic ? orthographicSize * aspect : TanHalfFov * aspect * v.z;
            float sy = orthographic ? orthographicSize : TanHalfFov * v.z;
            var local = new Vector3((2 * v.x - 1) * sx, (2 * v.y - 1) * sy, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float sx = orthographic ? orthographicSize * aspect : TanHalfFov * aspect * l.z;
            float sy = orthographic ? orthographicSize : TanHalfFov * l.z;
            return new Vector3((l.x / sx + 1) * 0.5f, (l.y / sy + 1) * 0.5f, l.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));

        // The ray starts on the near plane, as Unity's.
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }
}
