/*
 * Drives the anatomy main menu. It caches the selected-object data holder's RectTransform on
 * Awake, slides that holder horizontally with a coroutine, and themes the menu background and
 * arrow. SetUiTheme then repaints ModelUIManager's colored elements, pruning nulls, followed by
 * the anatomy data manager's selected-object buttons. Awake must run before any slide, because the
 * move is skipped while the cached transform is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using LanteMex;
using LanteMex.Anatomy;

public class MainMenuPanel : PanelBase
{
    public GameObject _MainFunctionButtonsHolder;
    public GameObject _SecondaryFunctionButtonsHolder;

    public RectTransform _MainFunctionButtonRect;
    public RectTransform _SecondaryFuntionButtonRect;
    public float _StartingLeftPanelPosX = 128;
    public float _EndingLeftPanelPosX = 230;

    public Image _MenuPanelBackground;
    public RectTransform _MenuPanelArrowPosition;
    public RectTransform _MenuPanelArrowRoot;

    public GameObject _SelectedObjectDataHolder0;

    public GameObject _AnatomyButtonPrefab;
    public GameObject _ToolsAnotationArrowGO;
    public GameObject _AnatomyButton;
    public RectTransform _Header;
    public RectTransform _VRSecondaryFunctionsRectTransform;
    public GameObject _VRMainFunctionsPrefab;
    private RectTransform _SelectedObjectDataHolderRectTransform;

    public override void Awake()
    {
        base.Awake();

        _SelectedObjectDataHolderRectTransform = _SelectedObjectDataHolder0.GetComponent<RectTransform>();
    }

    public void MoveSelectedObjectDataHolderPanel(float panelWidth)
    {
        if (_SelectedObjectDataHolderRectTransform)
        {
            // The target is the current x plus panelWidth, so each move is relative. From x 100
            // with a width of 230 the holder ends at 330, and a negative width slides it back.
            float finalPosX = _SelectedObjectDataHolderRectTransform.anchoredPosition.x + panelWidth;
            // Stopping every coroutine on this component cancels an unfinished slide. The new
            // slide then starts from the holder's current, partly moved x, and its target is
            // relative to that position.
            StopAllCoroutines();
            StartCoroutine(LerpFunctions.LerpFloat(_SelectedObjectDataHolderRectTransform.anchoredPosition.x, finalPosX, 0.5f, (float value) =>
            {
                // Only x is animated; y is reread at each step, so it keeps its value.
                _SelectedObjectDataHolderRectTransform.anchoredPosition = new Vector2(value, _SelectedObjectDataHolderRectTransform.anchoredPosition.y);
            }));
        }
    }
    public override void IntializeUITheme(UITheme theme)
    {
        _MenuPanelBackground.GetComponent<Image>().color = theme._PanelDefaultColor;
        if (!AppManager.Instance._IsVR)
        {
            _MenuPanelArrowPosition.transform.parent.GetComponent<Image>().color = theme._PanelDefaultColor;
        }
        // This check runs after the desktop check, so on a phone that is not a tablet the arrow
        // background ends up with the normal button color.
        if (AppManager.Instance._IsMobile && AppManager.Instance._IsTablet == false)
        {
            _MenuPanelArrowPosition.transform.parent.GetComponent<Image>().color = theme._ButtonColors.normalColor;
        }
    }
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        for (int i = ModelUIManager.s_Instance._ColoredElements.Count - 1; i >= 0; i--)
        {
            if (ModelUIManager.s_Instance._ColoredElements[i] != null)
            {
                ModelUIManager.s_Instance._ColoredElements[i]._OnChangeTheme?.Invoke();
            }
            else
            {
                ModelUIManager.s_Instance._ColoredElements.RemoveAt(i);
            }
        }
        if (ModelUIManager.s_Instance.AnatomyDataUIManager._SelectedObjectDataButtonsList.Count != 0)
        {
            for (int i = ModelUIManager.s_Instance.AnatomyDataUIManager._SelectedObjectDataButtonsList.Count - 1; i >= 0; i--)
            {
                if (ModelUIManager.s_Instance.AnatomyDataUIManager._SelectedObjectDataButtonsList[i] != null)
                {
                    ModelUIManager.s_Instance.AnatomyDataUIManager._SelectedObjectDataButtonsList[i]._OnChangeTheme?.Invoke();
                }
            }
        }
    }
}
