/*
 * Themed settings panel that exposes its toggle holder, label rect and toggle rect through
 * read-only properties. It recolours its background and header from a UITheme, and SetUiTheme
 * simply reruns IntializeUITheme.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using UnityEngine.EventSystems;

public class DissolveSettingsPanel : PanelBase
{
    // Panel Controls
    [SerializeField] private Transform _systemToggleHolder;
    [SerializeField] public RectTransform _ClosePanelRect;
    [SerializeField] public Image _PanelHeader;
    [SerializeField] private RectTransform _labelRect;
    [SerializeField] private RectTransform _systemToggle;
    [SerializeField] public Image _DissolveImageBackground;


    //---//
    public Transform _SystemToggleHolder { get { return _systemToggleHolder; } }
    public RectTransform _LabelRect { get { return _labelRect; } }
    public RectTransform _SystemToggle { get { return _systemToggle; } }

    // UI Methods  
    public override void IntializeUITheme(UITheme theme)
    {
        gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
        _PanelHeader.color = theme._HeaderColor;

        // The dissolve image background is recoloured only on phones; elsewhere it keeps its
        // current colour.
        if(AppManager.Instance._IsPhone){
            _DissolveImageBackground.color = theme._PanelDefaultColor;    
        }
    }

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
    }
}
