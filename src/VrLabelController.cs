using Languages;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A VR name label (the VRLabelManager prefab): shows the translated name of a part id above the
/// part, turned to the camera, with its line (if any) drawn down to the part. It follows the part
/// every frame until closed.
/// </summary>
public class VrLabelController : MonoBehaviour
{
    [SerializeField] private float _heightAbovePart = 0.05f;

    private Transform _target;

    public void OpenLabel(string id, Transform target)
    {
        _target = target;
        GetComponentInChildren<Text>(true).text = LanguagesController.Instance.ReturnTranslationofId(id);
        FollowTarget();
    }

    public void CloseLabel()
    {
        _target = null;
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (_target != null)
        {
            FollowTarget();
        }
    }

    private void FollowTarget()
    {
        Renderer partRenderer = _target.GetComponentInChildren<Renderer>();
        Bounds bounds = partRenderer != null ? partRenderer.bounds : new Bounds(_target.position, Vector3.zero);
        transform.position = bounds.center + Vector3.up * (bounds.extents.y + _heightAbovePart);

        Transform eye = CameraController.s_Instance._CameraRef.transform;
        transform.rotation = Quaternion.LookRotation(transform.position - eye.position);

        LineRenderer line = GetComponentInChildren<LineRenderer>(true);
        if (line != null)
        {
            line.positionCount = 2;
            line.SetPosition(0, transform.position);
            line.SetPosition(1, bounds.center);
        }
    }
}
