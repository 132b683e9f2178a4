/*
 * Drives the topographic panel's theme and slides its left sub-panel horizontally. Awake caches
 * the left panel's RectTransform and its starting anchored x, both of which MoveLeftPanel needs.
 * MoveLeftPanel runs HandleLeftPanel as a coroutine on CoroutineInvoker.Instance and keeps at most
 * one slide active. IntializeUITheme colors the panel images with phone-specific branches, and
 * SetUiTheme adds the panels and elements held by the Topographic manager under
 * AnatomyModuleManager.Instance.ModelUIManager.
 */
using PelteNix.Anatomy;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class TopographicPanel : InactivableGOPanel
{
    public GameObject _TopographicSettingsPanel;
    public GameObject Lines;
    public bool _LinesIsOn;
    public GameObject _LinesToggle;
    public List<GameObject> _TopographicPanels;
    public List<TopographicCacheToggle> TopographicCacheToggles = new List<TopographicCacheToggle>();
    public GameObject TopographicRightPanel;
    public GameObject TopographicLeftPanel;
    public Image _TopographicBackground;
    public RectTransform _CloseButtonPosition;
    public Image _CloseButtonBackground;
    public RectTransform _ResetButtonPosition;
    public Image _ResetButtonBackground;
    public List<Image> _HeadersBackground = new List<Image>();
    public List<string> TopographicPanelsHeaderIds = new List<string>() { "MM0044", "MM0045", "MM0046", "MM0047", "MM0048", "MM0049", "MM0050", "MM0051", "MM0052" };
    private RectTransform _leftPanelRectTransform;
    public List<UILineRenderer> _LineRenderers = new List<UILineRenderer>();

    public RectTransform _Header;

    /// <summary>
    /// base.Awake must run first. The cached x is the rest position that every later slide returns
    /// to, and a MoveLeftPanel call before Awake does nothing because the rect is still unset.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _leftPanelRectTransform = TopographicLeftPanel.GetComponent<RectTransform>(); // Get the RectTransform
        _initialPositionX = _leftPanelRectTransform.anchoredPosition.x; // Store initial anchoredPosition x
    }


    private Coroutine _panelHandleCoroutine;
    private float _initialPositionX;  // Store the initial anchoredPosition.x

    public void MoveLeftPanel(float panelWidth, bool status)
    {
        if (!_leftPanelRectTransform) return;


        // Moves the panel only when this client is not a non-master client in a Photon room, or
        // when NetworkManager.ClientWithPrivileges is set; otherwise the call is ignored.
        if (!PhotonNetwork.isNonMasterClientInRoom || NetworkManager.ClientWithPrivileges)
        {

            // Stopping the running slide first keeps two coroutines from writing the same anchored
            // position at once.
            if (_panelHandleCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_panelHandleCoroutine);
            }

            _panelHandleCoroutine = CoroutineInvoker.Instance.StartCoroutine(HandleLeftPanel(panelWidth, status));
        }

    }

    IEnumerator HandleLeftPanel(float panelWidth, bool status)
    {
        // The target is absolute, not relative to the current position. With a starting x of 100
        // and a panelWidth of 300, status true slides to 400 and status false returns to 100, no
        // matter how often it is called.
        float targetX = status ? _initialPositionX + panelWidth : _initialPositionX;

        yield return LerpFunctions.LerpFloat(
           _leftPanelRectTransform.anchoredPosition.x,
           targetX,
            0.5f,
           (value) =>
           {
               // Only x is animated; y is read again on each step, so it stays unchanged.
               _leftPanelRectTransform.anchoredPosition = new Vector2(value, _leftPanelRectTransform.anchoredPosition.y);
           });
    }

    public override void IntializeUITheme(UITheme theme)
    {
        _TopographicSettingsPanel.transform.parent.GetComponent<Image>().color = theme._PanelDefaultColor;

        if (_TopographicBackground != null)
        {
            _TopographicBackground.color = theme._PanelDefaultColor;
        }
        foreach (GameObject topographicPanel in _TopographicPanels)
        {
            topographicPanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        }

        // Header backgrounds and line renderers are recolored only when not on a phone, and the
        // close and reset button backgrounds only on phones.
        if (!AppManager.Instance._IsPhone)
        {
            foreach (Image BackgroundHeader in _HeadersBackground)
            {
                BackgroundHeader.color = theme._HeaderColor;
            }

            foreach (UILineRenderer lineRender in _LineRenderers)
            {
                lineRender.color = theme._FontColor;
            }
        }

        if (AppManager.Instance._IsPhone)
        {

            _CloseButtonBackground.color = theme._PanelDefaultColor;
            _ResetButtonBackground.color = theme._PanelDefaultColor;
        }
    }
    public override void SetUiTheme (UITheme theme)
    {
        IntializeUITheme(theme);
        // Every panel data entry must have both a toggle holder and a panel that carry an Image.
        foreach (TopographicPanelData panelData in AnatomyModuleManager.Instance.ModelUIManager.Topographic._TopographicPanelDict.Values)
        {

            panelData._TransformToggleHolder.gameObject.GetComponent<Image>().color = theme._PanelDefaultColor;
            panelData._panel.GetComponent<Image>().color = theme._PanelDefaultColor;
        }

        foreach (UIInfoBase info in AnatomyModuleManager.Instance.ModelUIManager.Topographic._TopographicColoredElements)
        {
            info._OnChangeTheme?.Invoke();
        }


    }
}
