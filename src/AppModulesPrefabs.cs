using UnityEngine;

/// <summary>
/// The module prefabs, loaded from Resources by AppManager: 0 login, 1 lobby, 2 anatomy, 3 DICOM,
/// 4 ultrasound, 5 quiz, 6 Examverse.
/// </summary>
[CreateAssetMenu(fileName = "AppModulesPrefabs", menuName = "App/AppModulesPrefabs")]
public class AppModulesPrefabs : ScriptableObject
{
    public GameObject[] _AppModules;
}
