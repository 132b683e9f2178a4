/*
 * Shifts a divider's line sideways; each SetLineOffset call adds to the current local x, so two
 * calls with 5 move it 10.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuDivider : MonoBehaviour
{
    public RectTransform _lineRectTransform;

    public void SetLineOffset(float lineOffset)
    {
        _lineRectTransform.localPosition += new Vector3(lineOffset,0,0);
    }
}
