/*
 * Component holding inspector references to a sub-panel's header image, title, line renderer and
 * toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopographicSubPanel : MonoBehaviour
{
    public Image _HeaderBackground;
    public RectTransform _TitleRect;
    public Transform _LineRenderer;
    public Transform _ToggleHolder;
    public RectTransform _ToggleRect;
}
