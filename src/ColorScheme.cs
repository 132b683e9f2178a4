/*
 * Holds references to a color scheme entry's delete button position, visuals and label.
 */
using LanteMex;
using UnityEngine;
using UnityEngine.UI;
public class ColorScheme : MonoBehaviour
{
    public RectTransform _DeleteColorSchemeButtonPosition;
    public GameObject _ColorSchemeVisuals;
    public Text _Label;
}
