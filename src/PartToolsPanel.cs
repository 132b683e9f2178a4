/*
 * Applies a UITheme to the part tools panel and to elements owned by other managers.
 * IntializeUITheme colors the panel's own images directly: the language name parents,
 * _BonemapsPanel, the toggle holder, the line renderer, the header, the scroll view children and
 * the scrollbar backgrounds. SetUiTheme first runs IntializeUITheme and then invokes
 * _OnChangeTheme on the elements of several collections so that each element recolors itself. Some
 * of these collections are held here, and others are reached through ModelUIManager.s_Instance,
 * the PartToolsManager statics and AnatomyDataUIManager.Instance.
 */
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.ScrollRect;
using LanteMex.Anatomy;

public class PartToolsPanel : PanelBase
{
    public GameObject _PartToolsHeader;
    public Image _HeaderBackground;
    public RectTransform _ClosePanelButtonRect;

    public GameObject PartToolsUIDragablePanel;
    public GameObject _PartToolsScrollScale;
    public Text _SelectedPrimaryLanguageName;
    public Text _SelectedSecondaryLanguageName;
    public GameObject _PrimaryLanguageNameParent;
    public RectTransform _PrimaryLanguagePositionRect;
    public GameObject _SecondaryLanguageParent;
    public RectTransform _SecondaryLanguagePositionRect;
    public RectTransform _DissectRect;
    public UIInfoBase _DissectToggle;
    public Button _ResetMicroButton;

    [Header("Multiselection")]
    public GameObject MultiselectScrollView;
    public GameObject MultiselectContent;
    public GameObject _MultiSelectionLineRenderer;
    /// <summary>
    /// Line renderer GameObjects keyed by string, created empty together with the panel.
    /// </summary>
    public Dictionary<string, GameObject> _MultiSelectLineRenderers = new Dictionary<string, GameObject>();
    public GameObject PartTogglesHolder;
    public GameObject PartToolsFuntionsToggles;
    public GameObject PartToolsInfoToggles;
    public GameObject PartScrollViewHolder;
    public GameObject _LineRendererPosLeft;
    public GameObject _LineRendererPosRight;
    public Toggle Hide;
    public Toggle Isolate;
    public Toggle Fade;
    public Toggle FadeOther;
    public Toggle Cadaver;
    public Toggle Clinical;
    public Toggle Definition;
    public Toggle Flags;
    public GameObject Voice;
    public GameObject Notes;

    public GameObject _CadaverScrollView;
    public GameObject _CadaverHolder;
    public RectTransform _CadaverSizeRect;

    public GameObject _ClinicalHolderToggles;
    public GameObject _ClinicalScrollView;
    public GameObject _ClinicalButtonHolder;
    public GameObject _ClinicalButton;
    public GameObject _ClinicalTextDescription;
    public GameObject _ClinicalHeader;

    public GameObject _DefinitionScrollView;
    public GameObject _DefinitionHolder;
    public RectTransform _DefinitionTextRect;
    public Text _DefinitionText;

    public GameObject _BonemapsPanel;
    public RectTransform _BonemapsButton;
    public GameObject _BonemapScrollview;
    public ScrollRect  _FeatureMapScrollRect;
    public List<UIInfoBase> _partToolTogglesList = new List<UIInfoBase>();
    /// <summary>
    /// Feature map toggles keyed by string; SetUiTheme refreshes its values and skips null entries.
    /// </summary>
    public Dictionary<string, ItemToggleInfo> _FeatureMapsToggleDict = new Dictionary<string, ItemToggleInfo>();
    /// <summary>
    /// These images get the theme's selection color, not the panel color, in IntializeUITheme.
    /// </summary>
    public List<Image> _ScrollbarsBackground = new List<Image>();
    public List<UIInfoBase> _SubFeatureMapTogglesList;

    public GameObject _SubLandmarkFeatureHolder;

    public GameObject _MultiselectionButton;
    public RectTransform _VoiceButtonRect;
    public RectTransform _DissectToggleRect;
    public UILineRenderer _LineRenderer;

    public override void IntializeUITheme(UITheme theme)
    {
        _PrimaryLanguageNameParent.GetComponent<Image>().color = theme._PanelDefaultColor;
        _SecondaryLanguageParent.GetComponent<Image>().color = theme._PanelDefaultColor;
        _BonemapsPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        PartTogglesHolder.GetComponent<Image>().color = theme._PanelDefaultColor;
        _LineRenderer.color = theme._FontColor;

        // If setting the header color throws, the error is reported with the message shown and the
        // rest of the theming still runs.
        try
        {
            _HeaderBackground.color = theme._HeaderColor;
        }
        catch
        {
            Tester.Error("Missing VR Implementation", "red");
        }

        // Each direct child of PartScrollViewHolder must carry an Image and have at least two
        // children, and the second child (index 1) must also carry an Image. A child without these
        // makes GetComponent or GetChild fail and stops the method.
        foreach (Transform child in PartScrollViewHolder.transform)
        {
            child.GetComponent<Image>().color = theme._PanelDefaultColor;
            child.GetChild(1).GetComponent<Image>().color = theme._PanelDefaultColor;
        }

        foreach (Image scrollbar in _ScrollbarsBackground)
        {
            scrollbar.color = theme._SelectionColor;
        }

    }

    public override void SetUiTheme (UITheme theme)
    {
        // Running the initial theming first means SetUiTheme covers the direct image colors as
        // well as the callback-driven elements below.
        IntializeUITheme(theme);
        foreach (ItemToggleInfo toggle in _FeatureMapsToggleDict.Values)
        {
            if (toggle != null)
            {
                toggle._OnChangeTheme?.Invoke();
                
            }
        }

        foreach (UIInfoBase element in ModelUIManager.s_Instance.PartToolsUIManager._ColoredElements)
        {
            if (element != null)
            {
                element._OnChangeTheme?.Invoke();

            }
        }

        // Entries here are not null-checked, so every element of _partToolTogglesList must be
        // assigned.
        foreach (UIInfoBase element in _partToolTogglesList)
        {
            element._OnChangeTheme?.Invoke();
        }

        if(PartToolsManager.s_CadaverImages._SpawnedCadaverImages.Count != 0)
        {
            foreach(UIInfoBase element in PartToolsManager.s_CadaverImages._SpawnedCadaverImages)
            {
                if(element != null)
                {
                    element._OnChangeTheme?.Invoke();
                }
            }
        }

        // The clinical header's DescriptionTextInfo is refreshed only when at least one clinical
        // button exists, so with an empty list the header keeps its previous colors.
        if(PartToolsManager.s_Clinical._ClinicalButtonList.Count != 0)
        {
            foreach(UIInfoBase element in PartToolsManager.s_Clinical._ClinicalButtonList)
            {
                if(element != null)
                {
                    element._OnChangeTheme?.Invoke();
                }
            }
            _ClinicalHeader.GetComponent<DescriptionTextInfo>()._OnChangeTheme?.Invoke();
        }

        // Only the values of _MultiselectButtonsList are visited; its keys play no part in
        // theming.
        if(AnatomyDataUIManager.Instance._MultiselectButtonsList.Count != 0)
        {
            foreach(UIInfoBase element in AnatomyDataUIManager.Instance._MultiselectButtonsList.Values)
            {
                if(element != null)
                {
                    element._OnChangeTheme?.Invoke();

                }


            }

        }


        if(_SubFeatureMapTogglesList.Count != 0)
        {
            foreach(UIInfoBase element in _SubFeatureMapTogglesList)
            {
                if(element != null)
                {
                    element._OnChangeTheme?.Invoke();
                }
            }
        }
    }
}
