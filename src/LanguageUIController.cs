/*
 * Builds and themes the language menu: four localized section headers plus one LanguageUIItem per
 * language known to LanguagesController. Each item has download, primary and secondary toggles.
 * InitializeFeature creates everything and wires each item's toggles back to LanguagesController,
 * putting primary and secondary toggles in two ToggleGroups. Download toggles go through
 * DownloadOrRemoveLanguage, which shows the loading screen and changes which toggles can be
 * selected. DestroyFeature destroys the created objects and empties both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Languages;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

/*
This panel provides the user interface for the language menu.
*/
public class LanguageUIController : PanelBase, IFeature<LanguageUIController>
{
    #region Variables

    [SerializeField] private RectTransform _LanguagesTitleRect;
    [SerializeField] private RectTransform _DownloadTitleRect;
    [SerializeField] private RectTransform _PrimaryTitleRect;
    [SerializeField] private RectTransform _SecondaryTitleRect;
    [SerializeField] private GameObject _languageItemPrefab;
    [SerializeField] private Transform _languageItemContentHolder;
    [SerializeField] private Image _languageScrollHandle;
    [SerializeField] private ToggleGroup _primaryToggleGroup;
    [SerializeField] private ToggleGroup _secondaryToggleGroup;
    /// <summary>
    /// Header texts created in InitializeFeature, recolored by SetUiTheme and destroyed by
    /// DestroyFeature.
    /// </summary>
    private List<UIInfoBase> _languageColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Filled in LanguagesController.Languages order. DownloadOrRemoveLanguage indexes it by
    /// LanguageIndex, so the two orders must match.
    /// </summary>
    private List<LanguageUIItem> _LanguageUIItems;

    #endregion

    #region Language Item Wireups

    /// <summary>
    /// This function either starts the download or deletion of a language pack on the device.
    /// </summary>
    /// <param name="language">The language pack source information used to identify what should be download/deleted.</param>
    /// <param name="status">A bool if the language should be downloaded (true) or deleted (false).</param>
    private void DownloadOrRemoveLanguage(Language language, bool status)
    {
        // Language index 0 is never downloaded or removed here; LanguageUIItem also makes its
        // download toggle non-interactable.
        if (language.LanguageIndex == "0") return;
        LoadingUIManager.Instance.OpenLoadingScreen();
        // A language can be chosen as primary or secondary only while downloaded, so its choice is
        // enabled on download and disabled on removal. For example, removing the language at index
        // 3 disables item 3's primary and secondary toggles.
        _LanguageUIItems[(Convert.ToInt16(language.LanguageIndex))].SetInteractable(status);
        if (status)
        {
            LanguagesController.Instance.AddLanguage(language,LoadingUIManager.Instance.CloseLoadingScreen);
        }
        else
        {
            var index = (Convert.ToInt16(language.LanguageIndex));
            // The first callback moves the primary mark to item 0, and the second moves the
            // secondary mark to item 1. Each also clears the removed item's mark without going
            // through the toggle's normal change path.
            LanguagesController.Instance.RemoveLanguage(language,
                ()=>
                    {
                    _LanguageUIItems[0].SetIsOnWithoutNotifyPrimary(true);
                    _LanguageUIItems[index].SetIsOnWithoutNotifyPrimary(false);
                    },
                ()=>
                    {
                        _LanguageUIItems[1].SetIsOnWithoutNotifySecondary(true);
                        _LanguageUIItems[index].SetIsOnWithoutNotifySecondary(false);
                    });
            // In this branch the loading screen closes right after RemoveLanguage is called. The
            // add branch instead passes CloseLoadingScreen to AddLanguage as its callback.
            LoadingUIManager.Instance.CloseLoadingScreen();
        }
    }
    #endregion

    #region PanelBase Functions

    public IEnumerator InitializeFeature(Action<LanguageUIController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null,
     Action onError = null, object[] parameters = null)
    {
        // Header elements from an earlier run stay in _languageColoredElements unless
        // DestroyFeature has cleared them.
        _LanguageUIItems = new List<LanguageUIItem>();
        // Keys MM0396, MM0397, MM0409 and MM0410 fill the languages, download, primary and
        // secondary title slots. Each created text is kept for theming and cleanup.
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,_LanguagesTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,_LanguagesTitleRect,"MM0396",
            panel=>
                {
                    _languageColoredElements.Add(panel);
                });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,_DownloadTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,_DownloadTitleRect,"MM0397",
            panel=>
                {
                    _languageColoredElements.Add(panel);
                });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,_PrimaryTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,_PrimaryTitleRect,"MM0409",
            panel=>
                {
                    _languageColoredElements.Add(panel);
                });
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab,_SecondaryTitleRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings,_SecondaryTitleRect,"MM0410",
            panel=>
                {
                    _languageColoredElements.Add(panel);
                });

        foreach (var language in LanguagesController.Languages)
        {
            var item = Instantiate(_languageItemPrefab, _languageItemContentHolder).GetComponent<LanguageUIItem>();
            item.gameObject.SetActive(true);
            var temp = language;
            // An item starts as primary or secondary when its LanguageName equals that of the
            // controller's selected primary or secondary language. The last two callbacks put the
            // item's toggles into this panel's groups.
            item.Initialise(language,
                LanguagesController.Instance._SelectedLanguage.LanguageName == language.LanguageName, LanguagesController.Instance._SelectedSecondaryLanguage.LanguageName == language.LanguageName,
                status =>
                    {
                        DownloadOrRemoveLanguage(temp, status);
                    },
                status =>
                    {
                        LanguagesController.Instance.SetPrimaryLanguage(temp, status);
                    },
                status =>
                    {
                        LanguagesController.Instance.SetSecondaryLanguage(temp, status);
                    },
                primary =>
                    {
                        primary.group = _primaryToggleGroup;
                    },
                secondary =>
                    {
                        secondary.group = _secondaryToggleGroup;
                    });

            _LanguageUIItems.Add(item);
        }

        // All the work above runs synchronously; the coroutine yields only once, at the end.
        yield return null;
    }

    public override void IntializeUITheme(UITheme theme)
    {
        GetComponent<Image>().color = theme._PanelDefaultColor;
        _languageScrollHandle.GetComponent<Image>().color = theme._SelectionColor;
    }

    /// <summary>
    /// Needs InitializeFeature to have created _LanguageUIItems. Each item recolors its own label
    /// and toggles.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (var item in _LanguageUIItems)
        {
            item.SetUiTheme(theme);
        }
        foreach (var item in _languageColoredElements)
        {
            item._OnChangeTheme?.Invoke();
        }
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Null checks skip items already destroyed elsewhere. Clearing the lists afterwards leaves
        // SetUiTheme with nothing to recolor.
        foreach (var li in _LanguageUIItems)
        {
            if(li!=null)
                Destroy(li.gameObject);
        }
        foreach (var element in _languageColoredElements)
        {
            if(element!=null)
                Destroy(element.gameObject);
        }
        _languageColoredElements.Clear();
        _LanguageUIItems.Clear();

        yield return null;
    }
    #endregion
}
