/*
 * Applies a UITheme to the tree-diagram panel: the background, titles, description, scrollbars and
 * each TreeDiagramItem in _DiagramButtons. SetUiTheme then invokes _OnChangeTheme on the non-null
 * elements in TreeDiagramUIManager._ColoredElements. As an InactivableGOPanel it starts
 * force-closed with its GameObject deactivated.
 */
using LanteMex;
using LanteMex.Anatomy;
using System.Collections.Generic;
using TMPro;
using TreeDiagramAndTreeList;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is responsible for the UI of the Anatomy Diagram panel! [Diagram and Selected Diagram]
/// </summary>
public class DiagramPanel: InactivableGOPanel
{
	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================

	//-UTILS
	public DiagramManager _DiagramManager;

	//=================================================================================
	//
	// FIELDS
	//
	//=================================================================================
	//-PANEL ELEMENTS
	public GameObject _DescriptionPanel;

	public Image _TitleImage;
	public Image _SecondaryTitleImage;
	public Image _DescriptionBackgroudImage;
	public Image _ScrollBarBackground;
	public Image _ScrollHandle;

	public Text _PrimaryTitleText;
	public Text _SecondaryTitleText;
	public Text _DescriptionText;
    
    /// <summary>
    /// Each item in this list has its pressed color, its front and rear images, its border and its
    /// name text rewritten on every theming pass.
    /// </summary>
    public List<TreeDiagramItem> _DiagramButtons = new List<TreeDiagramItem>();

	public RectTransform _PrimaryTitleRect;
	public RectTransform _SecondaryTitleRect;
	public RectTransform _DescriptionTextRect;
	public GameObject _DiagramPanelBackground;
	public RectTransform _VrExitButtonPosition;
	public RectTransform _VoiceRect;
	public RectTransform _Header;
	public RectTransform _ContentOfDiagram;
	public RectTransform _BackToDiagramRect;
	public Image _BackToDiagramBackground;

    public Image _TextBackgroundImage;
    public Image _ScrollBarTextBackground;
    public Image _ScrollTextHandle;
	//=================================================================================
	//
	// METHODS
	//
	//=================================================================================
	//-INIT
	public override void IntializeUITheme(UITheme theme)
	{
		_DiagramPanelBackground.GetComponent<Image>().color = theme._PanelDefaultColor;

        // The back-to-diagram background is recolored only on phones. On other platforms it keeps
        // whatever color it already has.
        if (AppManager.Instance._IsPhone == true)
        {
			_BackToDiagramBackground.color = theme._ButtonColors.normalColor;
		}

		foreach (var element in _DiagramButtons)
		{
            // The pressed background is set even when an item has neither a front nor a rear side.
            element.backgroundPressed = theme._ButtonColors.pressedColor;
            
            if (element.rear != null)
            {
				// The default GetComponentsInChildren overload skips inactive children, so Images
				// under an inactive child keep their old color until the next call.
				foreach (var img in element.rear.GetComponentsInChildren<Image>())
				{
					img.color = theme._ButtonColors.normalColor;
				}

				// The border and name text are set in both the rear and front branches. With both
				// sides present they are written twice with the same values. With neither side
				// present they are left untouched.
				element._BorderImage.color = theme._ButtonColors.normalColor;
				element.nameText.color = theme._FontColor;
			}

			if (element.front != null)
			{
				foreach (var img in element.front.GetComponentsInChildren<Image>())
				{
					img.color = theme._ButtonColors.normalColor;
				}

				element._BorderImage.color = theme._ButtonColors.normalColor;
				element.nameText.color = theme._FontColor;
			}
		}

		_TitleImage.color = theme._PanelDefaultColor;
		_DescriptionBackgroudImage.color = theme._PanelDefaultColor;
		_SecondaryTitleImage.color = theme._PanelDefaultColor;
		_ScrollBarBackground.color = theme._PanelDefaultColor;
		_ScrollHandle.color = theme._SelectionColor;

        // The three text-area elements are optional, so each one is null-checked on its own.
        if (_TextBackgroundImage != null)
        {
			_TextBackgroundImage.color = theme._PanelDefaultColor;
        }

        if (_ScrollBarTextBackground!= null)
        {
			_ScrollBarTextBackground.color = theme._PanelDefaultColor;
        }

        if (_ScrollTextHandle != null)
        {
			_ScrollTextHandle.color = theme._SelectionColor;

        }
	}

	public override void SetUiTheme(UITheme theme)
	{
        IntializeUITheme(theme);
		
		foreach (UIInfoBase uiElement in ModelUIManager.s_Instance.TreeDiagramUIManager._ColoredElements)
		{
			// Null entries are skipped but, unlike in the actions panel, they stay in the shared
			// list.
			if (uiElement != null)
			{
				uiElement._OnChangeTheme?.Invoke();
			}
		}
	}
}
