/*
 * Helpers for RectTransform: moving the pivot while the rect stays in place, centering it in its
 * parent, and dropping z from Vector3 arrays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public static class RectTransformExtensions
{
    public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
    {
        // The shift is the pivot change scaled by rect size, local scale and rotation. For
        // example, moving pivot x from 0.5 to 0 on a 100-wide rect gives 50, so localPosition
        // moves 50 to the left.
        Vector3 deltaPosition = rectTransform.pivot - pivot;
        deltaPosition.Scale(rectTransform.rect.size);
        deltaPosition.Scale(rectTransform.localScale);
        deltaPosition = rectTransform.rotation * deltaPosition;

        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPosition;
    }

    public static void RecenterLocally(this RectTransform rectTransform)
    {
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = Vector2.zero;
    }

    public static Vector2[] ToVector2Array(this Vector3[] v3)
    {
        return Array.ConvertAll<Vector3, Vector2>(v3, GetV3fromV2);
    }

    public static Vector2 GetV3fromV2(Vector3 v3)
    {
        return new Vector2(v3.x, v3.y);
    }
}
