/*
 * Holds inspector references to seven view-direction button objects: front, back, left, right,
 * top, bottom and center.
 */
using UnityEngine;

public class ViewportButtons : MonoBehaviour
{
    public GameObject _FrontButton = null;
    public GameObject _BackButton = null;
    public GameObject _LeftButton = null;
    public GameObject _RightButton = null;
    public GameObject _TopButton = null;
    public GameObject _BottomButton = null;
    public GameObject _CenterButton = null;
}
