using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The theme tab of the menu: one toggle per theme of the product's UI data. Choosing a theme
/// makes it current, saves its name as "SelectedTheme" (read by ThemeManager at the next start)
/// and applies it to every registered panel.
/// </summary>
public class ThemeUIController : PanelBase, IFeature<ThemeUIController>
{
    [SerializeField] private RectTransform _titleRect;
    [SerializeField] private Transform _themeItemsHolder;
    [SerializeField] private ToggleGroup _themesToggleGroup;

    private List<UIInfoBase> _themeColoredElements = new List<UIInfoBase>();
    private List<GameObject> _themeItems = new List<GameObject>();

    /// <summary>
    /// MenuUIController sets this once the whole menu is built. Until then the toggles only show
    /// the current theme and choosing one applies nothing.
    /// </summary>
    public bool IsInitialized { get; set; }

    public IEnumerator InitializeFeature(Action<ThemeUIController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
    {
        actionOnSelf?.Invoke(this);

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _titleRect.parent, "MM0412",
            AppManager.Instance._UIData._HeaderTextSettings, _titleRect, "MM0412",
            (textInfo) =>
            {
                _themeColoredElements.Add(textInfo);
            }, false);

        foreach (UITheme theme in AppManager.Instance._UIData._UIThemes)
        {
            UITheme itemTheme = theme;
            // Theme names are not translation ids, so the label falls back to the name itself.
            _themeItems.Add(AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _themeItemsHolder, theme._Name,
                (status) =>
                {
                    if (status)
                    {
                        SelectTheme(itemTheme);
                    }
                }, AppManager.Instance._UIData._VerticalItemSize, null,
                (toggleInfo) =>
                {
                    toggleInfo._Toggle.group = _themesToggleGroup;
                    toggleInfo.SetIsOnWithoutNotify(itemTheme == ThemeManager.Instance._CurrentTheme);
                    _themeColoredElements.Add(toggleInfo);
                }));
        }

        yield return null;
    }

    private void SelectTheme(UITheme theme)
    {
        if (!IsInitialized || theme == ThemeManager.Instance._CurrentTheme)
        {
            return;
        }
        ThemeManager.Instance._CurrentTheme = theme;
        PlayerPrefs.SetString("SelectedTheme", theme._Name);
        ThemeManager.Instance.ApplyTheme();
    }

    public override void IntializeUITheme(UITheme theme)
    {
        Image background = GetComponent<Image>();
        if (background != null)
        {
            background.color = theme._PanelDefaultColor;
        }
    }

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        foreach (UIInfoBase element in _themeColoredElements)
        {
            element._OnChangeTheme?.Invoke();
        }
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        foreach (GameObject item in _themeItems)
        {
            if (item != null)
            {
                Destroy(item);
            }
        }
        foreach (UIInfoBase element in _themeColoredElements)
        {
            if (element != null)
            {
                Destroy(element.gameObject);
            }
        }
        _themeItems.Clear();
        _themeColoredElements.Clear();
        IsInitialized = false;
        yield return null;
    }
}
