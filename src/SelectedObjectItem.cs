using UnityEngine;

/// <summary>
/// Inspector references of one possible-answer entry of the anatomy question panel: its name label and delete button.
/// </summary>
public class SelectedObjectItem : MonoBehaviour
{
    public RectTransform _SelectedButtonNameRect;
    public RectTransform _DeleteButtonRect;
}
