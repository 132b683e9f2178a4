using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Sits on a multi-selection guide line (a child of the button's right anchor). While active it
/// draws a line from the button to the focused part's place on screen, every frame, so the line
/// follows the camera and the model. Desktop starts the line at the anchor on the part's side of
/// the button; the phone starts it at the button itself.
/// </summary>
public class SetTargetOnMultiSelection : MonoBehaviour
{
    public string partToFocus;
    public GameObject buttonToFocus;
    public GameObject _LineRendererLeft;
    public GameObject _LineRendererRight;

    private bool _fromButtonCenter;

    public void SetLinesOnObject()
    {
        _fromButtonCenter = false;
        gameObject.SetActive(true);
        UpdateLine();
    }

    public void DisplayTargetMobile()
    {
        _fromButtonCenter = true;
        gameObject.SetActive(true);
        UpdateLine();
    }

    private void LateUpdate()
    {
        UpdateLine();
    }

    private void UpdateLine()
    {
        // A part despawned while its line is shown takes the line down with it.
        if (string.IsNullOrEmpty(partToFocus) || !AnatomyDataManager.Instance._SpawnedParts.TryGetValue(partToFocus, out PartState part) || part._PartGameObject == null)
        {
            gameObject.SetActive(false);
            return;
        }

        Renderer partRenderer = part._PartGameObject.GetComponentInChildren<Renderer>();
        Vector3 target = partRenderer != null ? partRenderer.bounds.center : part._PartGameObject.transform.position;
        Vector2 targetOnScreen = CameraController.s_Instance._CameraRef.WorldToScreenPoint(target);

        Canvas canvas = GetComponentInParent<Canvas>();
        Camera uiCamera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        RectTransform rect = (RectTransform)transform;

        GameObject start = buttonToFocus;
        if (!_fromButtonCenter)
        {
            Vector2 buttonOnScreen = RectTransformUtility.WorldToScreenPoint(uiCamera, buttonToFocus.transform.position);
            start = targetOnScreen.x < buttonOnScreen.x ? _LineRendererLeft : _LineRendererRight;
        }

        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, targetOnScreen, uiCamera, out Vector2 end);
        GetComponent<UILineRenderer>().Points = new Vector2[] { transform.InverseTransformPoint(start.transform.position), end };
    }
}
