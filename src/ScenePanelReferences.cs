/*
 * Holds the scene panel's inspector-assigned UI references and exposes them through read-only
 * properties, so other code can wire the panel's buttons, input field and label without being able
 * to replace them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenePanelReferences : MonoBehaviour
{
    [SerializeField] private GameObject _sceneButtonPrefab;
    [SerializeField] private Transform _sceneButtonHolder;
    [SerializeField] private Button _newButton;
    [SerializeField] private Button _saveButton;
    [SerializeField] private Button _saveAsButton;

    [SerializeField] private InputField _sceneNameInputField;

    [SerializeField] private Text _selectedSceneName;
    [SerializeField] private RectTransform _sceneButtonSize;


    /// <summary>
    /// Each getter only returns its serialized field, which stays null until it is assigned in the
    /// inspector; no setters exist.
    /// </summary>
    public GameObject _SceneButtonPrefab { get => _sceneButtonPrefab; }
    public Transform _SceneButtonHolder { get => _sceneButtonHolder; }
    public Button _NewButton { get => _newButton; }
    public Button _SaveButton { get => _saveButton; }
    public Button _SaveAsButton { get => _saveAsButton; }
    public InputField _SceneNameInputField { get => _sceneNameInputField; }
    public Text _SelectedSceneName { get => _selectedSceneName; }
    public RectTransform _SceneButtonSize => _sceneButtonSize;
}
