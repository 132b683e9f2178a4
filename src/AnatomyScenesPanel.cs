/*
 * Applies a UITheme to the scenes workspace. It colors the draggable background outside VR, the
 * header, and the optional question-tab images. SetUiTheme reapplies these colors. Outside web
 * builds it then fires the theme callback on the title's ItemTextInfo and on each scene button's
 * ItemButtonInfo from WorkSpaceSceneUIManager. On every platform it then fires the callback for
 * each UIInfoBase in that manager's _UIInfoBases. Most fields are layout references, such as
 * rects, holders and a category prefab, and three private ones are exposed through read-only
 * properties.
 */
using LanteMex;
using LanteMex.Anatomy;
using TMPro;
using TreeDiagramAndTreeList;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This class is responsible for the UI of the Anatomy Scenes workspace! [Scenes Panel | Tabs(Scene|Questions)] 
/// </summary>
public class AnatomyScenesPanel : PanelBase
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================
	//-PANEL ELEMENTS
	[Space(10)]
	public GameObject _ScenesPanelHeader;
	public GameObject _ScenesButtonHolder;
	public GameObject _ScenesPanelTitle;
	public RectTransform _SceneExitButtonRect;
	public GameObject _ScenesPanelDraggable;

	/// <summary>
	/// The newline characters in these Header strings only add spacing to the inspector labels.
	/// </summary>
	[Header("\nControls\n")]
    [SerializeField] Transform _controllButtonsHolder;

    [Header("\nScenes\n")]
    [SerializeField] Transform _sceneButtonHolder;
	[SerializeField] RectTransform _sceneButtonSize;

    public RectTransform _SaveButtonRect;
    public RectTransform _SaveAsButtonRect;

	[Header("\nCategories\n")]
    public GameObject _CategoryButtonPrefab;
    public Transform _CategoryButtonHolder;
	public Button _NewCategoryButton;
	public RectTransform _CategoryButtonRect;
	public Transform _CategoryHeaderHolder;
	public RectTransform _ItemButtonSize;
	public Color _Themecolour;
	public Transform _ValueSearchHolder;
	public GameObject _SelectedCatagoriesButtonHolder;
	public RectTransform _SceneToggleRect;
	public RectTransform _QuestionsToggleRect;
	public GameObject _ScenePanel;
	public Image _ScenePaneVRBackground;

	[Header("Questions")]
	public GameObject _QuestionAnatomyPanel;
    public GameObject _QuestionAnatomyContent;
	public Image  _Divider;
	public Image  _QuestionsScrollBackground;
	public RectTransform _CreateQuestionRect;
	public RectTransform _QuestionAnatomyButtonRect;
	public Image _QuestionsScrollBar;
	public Image _QuestionsScrollHandle;

	//=================================================================================
	//
	// PROPERTIES
	//
	//=================================================================================
	public Transform _SceneButtonHolder { get { return _sceneButtonHolder; } }
	/// <summary>
	/// Getter-only access to the serialized scene button size and the holders, so callers cannot
	/// swap the references.
	/// </summary>
	public RectTransform _SceneButtonSize { get { return _sceneButtonSize; } }
    public Transform _ControllButtonsHolder { get { return _controllButtonsHolder; } }

    //=================================================================================
	//
	// METHODS
	//
	//=================================================================================
	//-INIT
	public override void IntializeUITheme(UITheme theme)
	{
        // This if has no braces, so it governs only the next statement. The header color on the
        // following line is set on every platform.
        if (AppManager.Instance._IsVR == false)
        _ScenesPanelDraggable.GetComponent<Image>().color = theme._PanelDefaultColor;

		_ScenesPanelHeader.GetComponent<Image>().color = theme._HeaderColor;
        
        // The divider is colored only inside this check. That ties it to the scroll background: if
        // the background is assigned, the divider must be assigned too.
        if (_QuestionsScrollBackground != null)
        {
			_QuestionsScrollBackground.color = theme._PanelDefaultColor;
			_Divider.color = theme._SelectionColor;
		}

        // The scrollbar, scroll handle and VR background are each checked on their own, so a
        // layout without the questions tab can leave them unassigned.
        if (_QuestionsScrollBar != null)
        { 
			_QuestionsScrollBar.color = theme._PanelDefaultColor;
		}

        if (_QuestionsScrollHandle != null)
        { 
			_QuestionsScrollHandle.color = theme._SelectionColor;
		}

        if(_ScenePaneVRBackground != null)
        {
            _ScenePaneVRBackground.color = theme._PanelDefaultColor;
        }
	}

	public override void SetUiTheme(UITheme theme)
	{
        IntializeUITheme(theme);
        
		// Web builds skip the title and scene-button callbacks but still reach the _UIInfoBases
		// loop below.
		if (AppManager.Instance._IsWeb == false)
		{
			// The title object must carry an ItemTextInfo component. GetComponent is not checked
			// before _OnChangeTheme is read.
			_ScenesPanelTitle.GetComponent<ItemTextInfo>()._OnChangeTheme?.Invoke();
			foreach (ItemButtonInfo button in ModelUIManager.s_Instance.WorkSpaceSceneUIManager.GetSceneButtonsItemButtonInfos())
			{
				button._OnChangeTheme?.Invoke();
			}
		}

        // Entries are not null-checked here, so every element in _UIInfoBases must be a live
        // object when the theme changes.
        foreach (UIInfoBase uiElement in ModelUIManager.s_Instance.WorkSpaceSceneUIManager._UIInfoBases)
        {
			uiElement._OnChangeTheme?.Invoke();
		}
	}
}
