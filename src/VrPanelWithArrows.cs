/*
 * Pages through the children of _panelsHolder one at a time, with left and right arrow buttons and
 * one indicator image per page. The current page's indicator uses the theme's pressed color. The
 * layout is rebuilt by a coroutine at Awake and again whenever RegionalUIManager raises
 * _OnThumbnailsCreated. OnDestroy removes that subscription.
 */
using LanteMex.Anatomy;
using LanteMex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VrPanelWithArrows : MonoBehaviour
{

    #region Inspector Variables

    [SerializeField]
    Transform _leftArrowPosition;

    [SerializeField]
    Transform _rightArrowPosition;

    [SerializeField]
    Transform _panelNumberIndicatorPosition;

    [SerializeField]
    Transform _panelsHolder;

    #endregion

    #region Private Variables

    int activePanelIndex;
    Button _leftArrowButton;
    Button _rightArrowButton;

    GameObject _leftArrowGo;
    GameObject _rightArrowGo;

    #endregion

    #region Life Cycle Methods

    void Awake()
    {
        // Subscribing here is paired with the removal in OnDestroy, so each rebuild request
        // restarts the layout.
        RegionalUIManager.Instance._OnThumbnailsCreated += ManagePanelsAndArrowsWithDelay;

        ManagePanelsAndArrowsWithDelay();
    }

    void ManagePanelsAndArrowsWithDelay()
    {
        // The coroutine is started by its string name, so renaming ManagePanelsAndArrows also
        // requires changing this string.
        StartCoroutine("ManagePanelsAndArrows");
    }

    IEnumerator ManagePanelsAndArrows()
    {
        // Waiting until the end of the frame lets childCount include panels added earlier in that
        // frame.
        yield return new WaitForEndOfFrame();

        // The count is taken first. Destroy is deferred, so GetChild(i) still indexes the old
        // indicators while the loop runs.
        int panelIndicatorsCount = _panelNumberIndicatorPosition.childCount;

        //Destroy all panel indicator children
        for (int i = 0; i < panelIndicatorsCount; i++)
        {
            Destroy(_panelNumberIndicatorPosition.GetChild(i).gameObject);
        }

        // With a single panel, the arrows are removed and the panel is shown without indicators;
        // later rebuilds recreate the arrows if panels are added.
        if (_panelsHolder.childCount == 1)
        {
            if (_rightArrowGo != null)
                Destroy(_rightArrowGo);
            if (_leftArrowGo != null)
                Destroy(_leftArrowGo);

            _panelsHolder.GetChild(0).gameObject.SetActive(true);

            yield break;
        }

        if (_leftArrowGo == null)
        {
            // Each arrow is created only once and reused across rebuilds. The last callback stores
            // its Button, which is later toggled by interactable.
            _leftArrowGo = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
            _leftArrowPosition, "I0004", "", ItemStatus.Active,
            () => ManageArrowBehaviour("Left"), _leftArrowPosition.GetComponent<RectTransform>(), (MenuButtonInfo buttoninfo) => { _leftArrowButton = buttoninfo._Button; });
            // Centers the created button on its anchor transform.
            _leftArrowGo.transform.localPosition = Vector3.zero;
        }


        if (_rightArrowGo == null)
        {
            _rightArrowGo = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
            _rightArrowPosition, "I0004", "", ItemStatus.Active,
            () => ManageArrowBehaviour("Right"), _rightArrowPosition.GetComponent<RectTransform>(), (MenuButtonInfo buttoninfo) => { _rightArrowButton = buttoninfo._Button; });
            _rightArrowGo.transform.localPosition = Vector3.zero;
        }

        //Set Panel Indicators
        for (int i = 0; i < _panelsHolder.childCount; i++)
        {
            // One indicator per panel, in panel order, so indicator i matches panel i for
            // ManageArrowBehaviour.
            Image panelIndicatorImage = AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab,
                    _panelNumberIndicatorPosition, "I0013", null).GetComponentInChildren<Image>();

            if (i == 0)
            {
                panelIndicatorImage.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;
            }
            else
            {
                panelIndicatorImage.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
            }
        }

        //Manage Panels
        activePanelIndex = 0;
        // Reset to the first page: left is disabled and right enabled. With three panels, child 0
        // is shown and children 1 and 2 are hidden.
        _leftArrowButton.interactable = false;
        _rightArrowButton.interactable = true;

        _panelsHolder.GetChild(0).gameObject.SetActive(true);

        for (int i = 1; i < _panelsHolder.childCount; i++)
        {
            _panelsHolder.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// No bounds check here; the index stays in range only because each arrow is made
    /// non-interactable at its end. Trace with three panels from index 0: Right shows panel 1 and
    /// enables left. A second Right reaches index 2, which equals childCount - 1, so right is
    /// disabled.
    /// </summary>
    void ManageArrowBehaviour(string arrowDirection)
    {
        if (arrowDirection == "Left")
        {
            //Disable old panel
            _panelsHolder.GetChild(activePanelIndex).gameObject.SetActive(false);

            //Update Panel indicator
            _panelNumberIndicatorPosition.GetChild(activePanelIndex).GetComponentInChildren<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;

            //Enable new panel
            _panelsHolder.GetChild(activePanelIndex - 1).gameObject.SetActive(true);

            //Update Panel indicator
            _panelNumberIndicatorPosition.GetChild(activePanelIndex - 1).GetComponentInChildren<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;

            //Decrease Panel Index
            activePanelIndex--;

            // Back on the first page, so moving further left is blocked.
            if (activePanelIndex == 0)
            {
                _leftArrowButton.interactable = false;
            }

            // Leaving the last page makes the right arrow usable again.
            if (_rightArrowButton.interactable == false)
            {
                _rightArrowButton.interactable = true;
            }

        }
        else
        {
            //Disable old panel
            _panelsHolder.GetChild(activePanelIndex).gameObject.SetActive(false);

            //Update Panel indicator
            _panelNumberIndicatorPosition.GetChild(activePanelIndex).GetComponentInChildren<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;

            //Enable new panel
            _panelsHolder.GetChild(activePanelIndex + 1).gameObject.SetActive(true);

            //Update Panel indicator
            _panelNumberIndicatorPosition.GetChild(activePanelIndex + 1).GetComponentInChildren<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor;

            //Increase Panel Index
            activePanelIndex++;

            //If reached end of Panels Disable Right Arrow
            if (activePanelIndex == _panelsHolder.childCount - 1)
            {
                _rightArrowButton.interactable = false;
            }

            if (_leftArrowButton.interactable == false)
            {
                _leftArrowButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Unsubscribing stops the manager's event from starting a coroutine on this destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        RegionalUIManager.Instance._OnThumbnailsCreated -= ManagePanelsAndArrowsWithDelay;
    }

    #endregion

}
