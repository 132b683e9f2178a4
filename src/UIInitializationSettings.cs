/*
 * Holds the assets and tuning values used to build the interface: prefabs, materials, slicing and
 * tool settings, font and layout sizes, text settings, and lists of function entries. Each
 * instance is an asset made through the Unity create menu and filled in the inspector. Every read
 * of the button function list picks the VR or PC list, and StatusOfToggle looks up a system
 * function by its ID.
 */
using LanteMex;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UI Settings File", menuName = "UI/UI Data", order = 1)]
public class UIInitializationSettings : ScriptableObject {
	public Sprite _StaticLogo;

	[Header("\nPrefabs\n")]
	public GameObject _MenuButtonPrefab;
	public GameObject _ItemButtonPrefab;
	public GameObject _PresetButtonPrefab;
	public GameObject _MenuTogglePrefab;
	public GameObject _ItemTogglePrefab;
	public GameObject _InputfieldPrefab;
	public GameObject _ItemImagePrefab;
	public GameObject _MenuDivider;
	
	public Sprite _CircleFullSprite;

	public GameObject _TransferFunctionPrefab;
	public GameObject _DICOMScreenshotCamera;
	public Material _DICOMColorSchemeMaterial;
	public GameObject _DICOMNodePrefab;
	public Material _DICOMGraphMaterial;
	public List<GameObject> DICOMSlicingPanelsPrefabs;
	public Material _DICOMSliceSaggitalMaterial;
	public Material _DICOMSliceTransverseMaterial;
	public Material _DICOMSliceFrontalMaterial;
	public GameObject _DICOMCutoffBoxPrefab;

	public GameObject _DescriptionPrefab;
	public GameObject _PartTogglePrefab;
	public GameObject _PartButtonPrefab;
	public GameObject _ExamVerseButtonPrefab;

	[Header("\nGeneric Tool Settings\n")]
	[Range(1, 10)] public int _GrowthToolsStep;
	[Range(1, 10)] public int _SpurToolsStep;
	[Range(1, 10)] public int _PainToolsStep;
	[Range(1, 10)] public int _PaintToolsStep;
	[Range(1, 20)] public int _ExplodeToolStep;
	public Color _GrowthColor;
	public Color _PainColor;
	public Color _PaintColor;
	public float _FadeApha;

	[Header("FontSize")]
	public int _LoginFontSize;
	public int _ExamverseFontSize;
	public int _DialogueFontSize;
	public int _InputFieldFontSize;
	public int _PartToolButtonFontSize;

	[Header("\nButton Sizes\n")] 
	public float _LabelItemHeight;

	[Header("\nScroll Settings\n")]
	public float _ScrollSensitivity;
	public float _ScrollbarWidth;

	/// <summary>
	/// Stacked headers all draw above the next field, so all three appear over _VerticalItemSize.
	/// </summary>
	[Header("\nLayout Settings\n")]
	[Header("\nHorizontal")]
	[Header("\nVertical")]
	public float _VerticalItemSize;

	[Header("\nGrid\n")]
	public Vector2 _CellSize;

	[Header("\nText\n")]
	public Font _Font;
	public GameObject _LabelPrefab;
	public GameObject _DropdownPrefab;

	public LabelData _HeaderTextSettings;
	public LabelData _BodyTextSettings;

	[Header("\nText Filter\n")]
	public char[] _InvalidChars;

	public Material _PCSliceMaterial;
	public Material _FadeMaterial;

	/// <summary>
	/// Evaluated on each access, so it follows the current mode; it needs AppManager.Instance to
	/// exist when read.
	/// </summary>
	public List<FunctionData> _ButtonFunctions => (AppManager.Instance._IsVR) ? _ButtonFunctionsVR : _ButtonFunctionsPC;

	/// <summary>
	/// Scans only _SystemFunctions, not _AdditionalSystemFunctions, and does not stop at the first
	/// match, so with duplicate IDs the last one wins; returns null when the list is empty or no ID
	/// matches.
	/// </summary>
	public FunctionData StatusOfToggle(string id) {
		FunctionData data = null;

		foreach (FunctionData sysData in _SystemFunctions) {
			if (sysData._FunctionID == id) {
				data = sysData;
			}
		}
		return data;
	}

	[Header("\nEnabled Functions\n")]
	[Header("Anatomy")]
	public List<FunctionData> _ButtonFunctionsVR = new List<FunctionData>();
	public List<FunctionData> _ButtonFunctionsPC = new List<FunctionData>();
	public List<FunctionData> _SystemFunctions = new List<FunctionData>();
	public List<FunctionData> _AdditionalSystemFunctions = new List<FunctionData>();
	[Header("DICOM")]
	public List<FunctionData> _DICOMButtonFunctions = new List<FunctionData>();

	[Header("\nUI Themes\n")]
	public List<UITheme> _UIThemes = new List<UITheme>();
	public List<Color> _ColorPresets = new List<Color>();

	[Header("\nMisc\n")]
	public string HELP_URL = "https://www.helpcenter.example/knowledge-base/";
}
