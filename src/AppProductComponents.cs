using UnityEngine;

/// <summary>
/// What one product (platform and device) is built from: its UI settings and the prefabs the
/// start creates.
/// </summary>
[CreateAssetMenu(fileName = "AppProductComponents", menuName = "App/AppProductComponents")]
public class AppProductComponents : ScriptableObject
{
    public UIInitializationSettings _UIData;
    public GameObject _LoadingUIManagerPrefab;
    public GameObject _LoginManagerPrefab;
    public GameObject _OverlayUtilitiesCanvasPrefab;
    public GameObject _TTSPrefab;
}
