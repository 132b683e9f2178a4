/*
 * Builds one row of the language menu through AppUIManager: the language's name in its own
 * language, a download toggle, and primary and secondary selection toggles. The owning panel
 * supplies the toggle callbacks and toggle groups in Initialise. It later uses SetInteractable and
 * the SetIsOnWithoutNotify methods to change toggle state. Created elements are kept in
 * _uiElements so SetUiTheme can recolor them.
 */
using System;
using System.Collections.Generic;
using Languages;
using LanteMex;
using UnityEngine;
using UnityEngine.UI;

/*
This prefab script manages the UI of the language items regarding language menu.
*/

public class LanguageUIItem : MonoBehaviour
{
    #region Variables

    [SerializeField] private Image _flagImage;
    private Toggle _downLoadToggle;
    private Toggle _primaryToggle;
    private Toggle _secondaryToggle;

    [SerializeField] private RectTransform _languageTextRectTransform;
    [SerializeField] private RectTransform _downLoadToggleRectTransform;
    [SerializeField] private RectTransform _primaryToggleRectTransform;
    [SerializeField] private RectTransform _secondaryToggleRectTransform;

    private List<UIInfoBase> _uiElements;
    #endregion

    /// <summary>
    /// Indexed by LanguageIndex: for example, index 3 shows Italiano. Any index past the 16 entries
    /// falls back to the language's LanguageName.
    /// </summary>
    private List<string> _languagesTranslatedHeaders = new List<string>()
    {
        "English",
        "Latin",
        "Français",
        "Italiano",
        "简体中文",
        "繁體中文",
        "Deutsch",
        "Polski",
        "ქართული",
        "Español",
        "Português",
        "Русский",
        "Українська",
        "ไทย",
        "Ελληνικά",
        "Nederlands"
    };
    
    /// <summary>
    /// Only the primary and secondary toggles change; the download toggle stays usable, so a
    /// language can still be downloaded or removed.
    /// </summary>
    public void SetInteractable(bool status)
    {
        _primaryToggle.interactable = status;
        _secondaryToggle.interactable = status;
    }
    public void SetIsOnWithoutNotifyPrimary(bool status)
    {
        // Uses the MenuToggleInfo component on the toggle, as Initialise does when setting the
        // starting state.
        _primaryToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(status);
    }
    public void SetIsOnWithoutNotifySecondary(bool status)
    {
        _secondaryToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(status);
    }

    /// <summary>
    /// Builds the item: the language's own name, its download toggle, and the primary and
    /// secondary toggles, which joinPrimaryGroup and joinSecondaryGroup put in the panel's groups.
    /// Only a downloaded language can be chosen, and language 0 can't be removed.
    /// </summary>
    public void Initialise(Language language, bool isPrimary, bool isSecondary, Action<bool> onDownload, Action<bool> onPrimary, Action<bool> onSecondary,
        Action<Toggle> joinPrimaryGroup, Action<Toggle> joinSecondaryGroup)
    {
        _uiElements = new List<UIInfoBase>();
        UIInitializationSettings uiData = AppManager.Instance._UIData;
        int index = Convert.ToInt16(language.LanguageIndex);
        string header = index < _languagesTranslatedHeaders.Count ? _languagesTranslatedHeaders[index] : language.LanguageName;

        AppUIManager.Instance.CreateTextLabel(uiData._LabelPrefab, _languageTextRectTransform.parent, header, uiData._BodyTextSettings,
            _languageTextRectTransform, "", text => _uiElements.Add(text));

        AppUIManager.Instance.CreateMenuToggle(uiData._MenuTogglePrefab, _downLoadToggleRectTransform.parent, "I0096", "", ItemStatus.Active,
            status => onDownload?.Invoke(status), _downLoadToggleRectTransform, toggleInfo =>
            {
                _downLoadToggle = toggleInfo._Toggle;
                toggleInfo.SetIsOnWithoutNotify(language.IsDownloaded);
                // Language index 0 cannot be downloaded or removed, so its download toggle is
                // locked.
                _downLoadToggle.interactable = index != 0;
                _uiElements.Add(toggleInfo);
            });

        AppUIManager.Instance.CreateMenuToggle(uiData._MenuTogglePrefab, _primaryToggleRectTransform.parent, "I0026", "", ItemStatus.Active,
            status => onPrimary?.Invoke(status), _primaryToggleRectTransform, toggleInfo =>
            {
                _primaryToggle = toggleInfo._Toggle;
                // The toggle joins the panel's primary group before its starting state is set.
                joinPrimaryGroup?.Invoke(_primaryToggle);
                toggleInfo.SetIsOnWithoutNotify(isPrimary);
                _uiElements.Add(toggleInfo);
            });

        AppUIManager.Instance.CreateMenuToggle(uiData._MenuTogglePrefab, _secondaryToggleRectTransform.parent, "I0026", "", ItemStatus.Active,
            status => onSecondary?.Invoke(status), _secondaryToggleRectTransform, toggleInfo =>
            {
                _secondaryToggle = toggleInfo._Toggle;
                joinSecondaryGroup?.Invoke(_secondaryToggle);
                toggleInfo.SetIsOnWithoutNotify(isSecondary);
                _uiElements.Add(toggleInfo);
            });

        // Uses the toggles assigned in the creation callbacks above. A language that isn't
        // downloaded starts with both selection toggles disabled.
        SetInteractable(language.IsDownloaded);
        IntializeUITheme(ThemeManager.Instance._CurrentTheme);
    }

    #region UI Functions
    public void IntializeUITheme(UITheme theme)
    {
        // The row's own Image takes the normal button color of the theme manager's current theme.
        GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
    }

    public void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        // Each created label and toggle recolors itself through its theme callback.
        foreach (var item in _uiElements)
        {
            item._OnChangeTheme?.Invoke();
        }
    }
    #endregion
}
