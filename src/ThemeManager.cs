/*
 * Holds the current UI theme and pushes it to registered panels, the main camera background and
 * subscribed callbacks. InitializeFeature must run first: it loads the saved or default theme,
 * creates the callback set and adds the fixed category keys that the category methods require.
 * InitializeTheme calls IntializeUITheme on each panel, and ApplyTheme calls SetUiTheme. Both then
 * run every registered theme action with _CurrentTheme. Instance creates the one shared object
 * lazily.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ThemeManager : IFeature
{
    static ThemeManager _instance;



    public UITheme _CurrentTheme;


    private HashSet<Action<UITheme>> _themeActionsList;

    /// <summary>
    /// Creates the single instance on first read; the private constructor prevents construction
    /// from outside.
    /// </summary>
    public static ThemeManager Instance
    {
        get {

            if (_instance == null)
            {
                _instance = new ThemeManager();
            }
            return _instance; 

        }
    }

    /// <summary>
    /// Maps a category name to its panels. InitializeFeature fills it with fixed keys, and the Add,
    /// Remove and Clear methods log an error rather than add a key that is absent.
    /// </summary>
    public Dictionary<string, List<PanelBase>> _ModulePanelsReferencies = new Dictionary<string, List<PanelBase>>();
    
    
    /// <summary>
    /// Maps a theme name to its theme, copied from AppManager's UI data in GetSelectedTheme;
    /// duplicate names there make Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, UITheme> _UIThemes = new Dictionary<string, UITheme>();

    private ThemeManager()
    {
 
    }

    private void GetSelectedTheme()
    {
        Tester.PrintString("Initialize current theme" ,"white");

        foreach (var theme in AppManager.Instance._UIData._UIThemes)
        {
            _UIThemes.Add(theme._Name, theme);
        }
    
        if (PlayerPrefs.HasKey("SelectedTheme") && !string.IsNullOrEmpty(PlayerPrefs.GetString("SelectedTheme")))
        {

            // An empty saved name is treated as nothing saved.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("SelectedTheme")))
            {
                // A saved name that is not among the themes falls back to the theme named Blue,
                // which must then exist or the lookup throws.
                if (_UIThemes.ContainsKey(PlayerPrefs.GetString("SelectedTheme")))
                {
                    _CurrentTheme = _UIThemes[PlayerPrefs.GetString("SelectedTheme")];
                }
                else
                {
                    _CurrentTheme = _UIThemes["Blue"];

                }
            }
        }
        else
        {
            // With nothing or an empty name saved, the first entry of _UIThemes is used; the theme list must not be
            // empty.
            List<UITheme> list = _UIThemes.Values.ToList();

            _CurrentTheme = list[0];


        }
        Tester.PrintString(_CurrentTheme._Name, "white");

    }

    public void InitializeTheme()
    {
        // Panels are grouped by category, and an empty category is skipped entirely.
        foreach (List<PanelBase> panelList in _ModulePanelsReferencies.Values )
        {

            if (panelList.Count != 0)
            {
                foreach (PanelBase panel in panelList)
                {
                    if (panel != null)
                    {
                        // Each panel call is guarded, so one failing IntializeUITheme only logs
                        // and the remaining panels still get the theme.
                        try
                        {
                            panel.IntializeUITheme(_CurrentTheme);
                        }
                        catch
                        {
                            Tester.Error("Missing refs", "red");
                        }
                    }
                }
                // Set once per non-empty category, always to the same colour; if every category is
                // empty, the camera keeps its colour.
                Camera.main.backgroundColor = _CurrentTheme._CameraBackground;
            }
        }

        

        ExecuteThemeActions();
    }

    public void ApplyTheme()
    {
        // Same walk as InitializeTheme but with SetUiTheme and no exception guard, so a throwing
        // panel stops the panels after it.
        foreach (List<PanelBase> panelList in _ModulePanelsReferencies.Values)
        {
    

            if (panelList.Count != 0)
            {
                foreach (PanelBase panel in panelList)
                {
                    if (panel != null)
                    {
                        panel.SetUiTheme(_CurrentTheme);
                     
                    }
                }
                Camera.main.backgroundColor = _CurrentTheme._CameraBackground;
            }
        }
        ExecuteThemeActions();
    }

    public void AddPanelToThemeCategory(string categoryID, PanelBase panelBase)
    {
        if (_ModulePanelsReferencies != null && categoryID != null && _ModulePanelsReferencies.ContainsKey(categoryID))
        {
            _ModulePanelsReferencies[categoryID].Add(panelBase);
        }
        else
        {
            Tester.Error("Missing Panel", "red");
        }
    }

    public void RemovePanelFromThemeCategory(string categoryID, PanelBase panelBase)
    {
        if (_ModulePanelsReferencies != null && categoryID != null && _ModulePanelsReferencies.ContainsKey(categoryID))
        {
            _ModulePanelsReferencies[categoryID].Remove(panelBase);
        }
        else
        {
            Tester.Error("Missing Panel", "red");
        }
    }

    public void ClearThemeCategory(string categoryID)
    {
        if (_ModulePanelsReferencies != null && categoryID != null && _ModulePanelsReferencies.ContainsKey(categoryID))
        {
            _ModulePanelsReferencies[categoryID].Clear();
        }
        else
        {
            Tester.Error("Missing Panel", "red");
        }
    }

    /// <summary>
    /// Null is ignored, and the set keeps one copy of each delegate; delegates compare by target
    /// and method, so the same method on the same object registers once. Needs InitializeFeature to
    /// have created the set.
    /// </summary>
    public void AddThemeAction(Action<UITheme> action)
    {
        if(action == null) { return; }

        if (!_themeActionsList.Contains(action))
        {
            _themeActionsList.Add(action);
        }
    }

    public void RemoveThemeAction(Action<UITheme> action)
    {
        if (action == null) { return; }

        if (_themeActionsList.Contains(action))
        {
            _themeActionsList.Remove(action);
        }
    }

    /// <summary>
    /// Invalid entries are gathered and removed after the loop, because a HashSet cannot be changed
    /// while it is being enumerated.
    /// </summary>
    private void ExecuteThemeActions()
    {
        List<Action<UITheme>> invalidActions = new List<Action<UITheme>>();

        foreach (var action in _themeActionsList)
        {
            if(action != null)
            {
                action?.Invoke(_CurrentTheme);

            }
            else
            {
                invalidActions.Add(action);
            }
        }

        foreach(var action in invalidActions)
        {
            RemoveThemeAction(action);
        }
    }

    /// <summary>
    /// Order matters: the theme is resolved before the action set and the categories exist. A
    /// second run throws, since the category keys and theme names are added with Dictionary.Add.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {

        GetSelectedTheme();
        _themeActionsList = new HashSet<Action<UITheme>>();

        _ModulePanelsReferencies.Add("Anatomy", new List<PanelBase>());
        _ModulePanelsReferencies.Add("Dicom", new List<PanelBase>());
        _ModulePanelsReferencies.Add("Ultrasound", new List<PanelBase>());
        _ModulePanelsReferencies.Add("Quiz", new List<PanelBase>());
        _ModulePanelsReferencies.Add("Dialogue", new List<PanelBase>());
        _ModulePanelsReferencies.Add("Login", new List<PanelBase>());
        _ModulePanelsReferencies.Add("AssetManagement", new List<PanelBase>());
        _ModulePanelsReferencies.Add("ExamVerse", new List<PanelBase>());
        

        yield return null;
    }

    /// <summary>
    /// Finishes at once without touching the registered panels or actions.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield break;
    }
}
