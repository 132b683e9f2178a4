/*
 * Sets the required Canvas's scale factor from the screen height on Awake and whenever the
 * RectTransform dimensions change, clamped to between 0.7 and 1.8.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasScaleToHeight : MonoBehaviour
{
    private Canvas _canvas;

    public float _CanvasScaleFactor
    {
        get
        {
            return _canvas.scaleFactor;
        }
    }

    private void Awake()
    {
        _canvas = GetComponent<Canvas>();
        SetCanvasScale();
    }

    void OnRectTransformDimensionsChange()
    {
        SetCanvasScale();
    }

    private void SetCanvasScale()
    {
        // Skips scaling while _canvas is unassigned or destroyed.
        if (_canvas)
        {
            // The scale is screen height over 1000 minus 0.1, so 1080 pixels gives 0.98; heights
            // under 800 fall below 0.7 and heights over 1900 go above 1.8, and both are clamped.
            float tmpscaleFactor = (float)Screen.height / 1000.0f - 0.1f;

            if (tmpscaleFactor < 0.7f)
            {
                _canvas.scaleFactor = 0.7f;
                return;
            }

            if (tmpscaleFactor > 1.8f)
            {
                _canvas.scaleFactor = 1.8f;
                return;
            }

            _canvas.scaleFactor = tmpscaleFactor;
        }
    }
}
