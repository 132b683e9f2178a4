/*
 * Applies a UITheme to the actions workspace panel. The background, arrow and scrollbar get fixed
 * theme roles, and the minimize background depends on the AppManager platform flags. Because it
 * derives from InactivableGOPanel, the panel starts force-closed with its GameObject deactivated.
 * SetUiTheme reapplies these colors, then invokes _OnChangeTheme on every colored element
 * registered in ActionsUIManager and drops null entries from that shared list.
 */
using LanteMex;
using LanteMex.Anatomy;
using TMPro;
using TreeDiagramAndTreeList;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for the UI of the Anatomy actions workspace panel! [Categories,SubCategory,Actions]
/// </summary>
public class ActionsPanel : InactivableGOPanel
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-PANEL ELEMENTS
	[SerializeField] Transform _actionCategoriesHolder;

	public RectTransform _ActionsCategoryRect;
	[SerializeField] Transform _actionSubCategoriesHolder;
	/// <summary>
	/// Holds the scroll view of the action buttons. It is exposed below through a read-only
	/// property with the same name in capitals.
	/// </summary>
	[SerializeField] GameObject _actionSubCategoriesActionButtonsScrollViewGO; //scroll view visual 
	[SerializeField] Transform _actionSubCategoriesActionButtonsHolder;
	public GameObject _ActionPanelsContainer;

    public RectTransform _ActionItemPosition;
	public RectTransform _MinimizeBackground;
	public RectTransform _MinimizeActionsTogglePosition;
    public RectTransform _BackToSubCategoriesButtonRect;

	public Image _ArrowBackgroundImage;
	public RectTransform _SubcategoryTitlePosition;
	public RectTransform _SubCategoriesTitlesRect;
    public GameObject _SubCategoriesScrollbar;
    public GameObject _ActionsScrollbar;
    public GameObject _ActionSubCategoriesScrollView;
    public RectTransform _SubCategoryRect;

    public GameObject _ActionsPanelBackground;
	public GameObject _MinimizeBackgroundPanel;
	public GameObject _ActionsPanelHeader;
	public Image _ScrollbarBackground;

    public RectTransform _CloseActionsPosition;
	public RectTransform _Header;
	//=================================================================================
	//
	// PROPERTIES
	//
	//=================================================================================
	public Transform _ActionCategoriesHolder { get { return _actionCategoriesHolder; } }
	/// <summary>
	/// These underscore-prefixed properties expose the private serialized holders read-only. Other
	/// code can fill the holders but cannot replace them.
	/// </summary>
	public Transform _ActionSubCategoriesHolder { get { return _actionSubCategoriesHolder; } }
	public GameObject _ActionSubCategoriesActionButtonsScrollViewGO { get { return _actionSubCategoriesActionButtonsScrollViewGO; } }
	public Transform _ActionSubCategoriesActionButtonsHolder { get { return _actionSubCategoriesActionButtonsHolder; } }

	//=================================================================================
	//
	// METHODS
	//
	//=================================================================================
	//-INIT
	public override void IntializeUITheme(UITheme theme)
	{
        _ActionsPanelBackground.GetComponent<Image>().color = theme._PanelDefaultColor;

        _ArrowBackgroundImage.color = theme._PanelDefaultColor;

        // The two platform checks run in order, and the phone branch overwrites the first. A
        // non-VR phone ends with the button normal color, not the panel default. A VR phone also
        // gets the normal color. A VR non-phone leaves this background unchanged.
        if (AppManager.Instance._IsVR == false)
        {
            _MinimizeBackgroundPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        }

        if (AppManager.Instance._IsPhone == true)
        {
            _MinimizeBackgroundPanel.GetComponent<Image>().color = theme._ButtonColors.normalColor;
        }

		// The scrollbar background takes the selection color rather than the panel default, so it
		// stands out against the panel.
		_ScrollbarBackground.color = theme._SelectionColor;
	}

	public override void SetUiTheme(UITheme theme)
	{
        IntializeUITheme(theme);

		if (ModelUIManager.s_Instance.ActionsUIManager._ActionsColoredElements.Count != 0)
		{
			// Iterates backward so that RemoveAt(i) only shifts entries that were already visited.
			// For example, with three entries where index 1 is null, removing it moves the old
			// index 2 down to 1, and that entry has already been processed.
			for (int i = ModelUIManager.s_Instance.ActionsUIManager._ActionsColoredElements.Count - 1; i >= 0; i--)
			{
                if (ModelUIManager.s_Instance.ActionsUIManager._ActionsColoredElements[i] != null)
				{
					ModelUIManager.s_Instance.ActionsUIManager._ActionsColoredElements[i]._OnChangeTheme?.Invoke();
				}
				else
				{
					// Null entries are removed from the shared ActionsUIManager list instead of
					// being invoked, so a theme change also compacts that list.
					ModelUIManager.s_Instance.ActionsUIManager._ActionsColoredElements.RemoveAt(i);
				}
			}
		}
	}
}
