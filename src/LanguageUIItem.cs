using System.Collections.Generic;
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
    /// Language names written in their own languages and scripts.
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
    /// Only the primary and secondary toggles change; the download toggle stays usable.
    /// </summary>
    public void SetInteractable(bool status)
    {
        _primaryToggle.interactable = status;
        _secondaryToggle.interactable = status;
    }
    /// <summary>
    /// Sets the state without firing the toggle's listeners, so controller code can correct
    /// selections without re-triggering language changes.
    /// </summary>
    public void SetIsOnWithoutNotifyPrimary(bool status)
    {
        _primaryToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(status);
    }
    public void SetIsOnWithoutNotifySecondary(bool status)
    {
        _secondaryToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(status);
    }

    #region UI Functions
    public void IntializeUITheme(UITheme theme)
    {
        // The colour comes from the theme manager's current theme, not from the theme argument.
        GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
    }

    public void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);

        foreach (var item in _uiElements)
        {
            item._OnChangeTheme?.Invoke();
        }
    }
    #endregion
}
