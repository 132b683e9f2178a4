using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene objects of the anatomy canvas that the module's UI managers reach directly.
/// </summary>
public class Referencies : MonoBehaviour
{
    public GameObject _Logo;
    public Image _ButtonHoverCircle;
    public GameObject _DisplaySubfeatureImage;
}
