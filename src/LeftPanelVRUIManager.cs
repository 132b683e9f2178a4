/*
 * Moves this panel between a free-standing parent and a parent held in the hand, restoring a saved
 * position, rotation and scale for each. Awake caches the RectTransform and records both layouts.
 * InitializeFeature then builds a menu toggle whose callback pins or unpins the panel and switches
 * the registered draggables. SendToPin and SendToUnpin rely on the RectTransform cached in Awake.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static LanteMex.AppUIManager;

public class LeftPanelVRUIManager : MonoBehaviour, IFeature<LeftPanelVRUIManager>
{
  [SerializeField] private Transform _unpinedParent;
  [SerializeField] private Transform _pinedParent;
  [SerializeField] private RectTransform _pinToggleRectTransform;
  [SerializeField] private Transform _pinnedPositionInHand;
  [SerializeField] private RectTransform _sceneToggleRectTransform;
  public RectTransform SceneToggleRectTransform { get => _sceneToggleRectTransform; set => _sceneToggleRectTransform = value; }

  Vector3 _unpinedPosition;
  Vector3 _unpinedRotation;
  Vector3 _unpinedScale;
  Vector3 _pinedPosition;
  Vector3 _pinedRotation;
  Vector3 _pinedScale;

  [SerializeField] public Toggle _VrMainPanelToggle;
  public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
  public List<VrUiDrag> _Draggables = new List<VrUiDrag>();
  public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
  {
    yield return null;
  }

  public IEnumerator InitializeFeature(Action<LeftPanelVRUIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
  {
    // parameters[0] must be a Toggle: an empty array throws IndexOutOfRangeException and any other
    // type throws InvalidCastException.
    _VrMainPanelToggle = (Toggle)parameters[0];
    AppUIManager.Instance.CreateMenuToggle(
      AppManager.Instance._UIData._MenuTogglePrefab, _pinToggleRectTransform.parent,
      "I0042", "",
      ItemStatus.Active, (value) =>
      {
        // Turning the toggle on pins the panel and turning it off unpins it.
        if (value) SendToPin();
        else SendToUnpin();

        if (_Draggables.Count > 0)
        {
          foreach (var item in _Draggables)
          {
            // Draggables are disabled while pinned and re-enabled when unpinned.
            item.enabled = !value;
          }
        }

      }, _pinToggleRectTransform, (toggleinfo) => _ColoredElements.Add(toggleinfo), null, "I0024");
    actionOnSelf?.Invoke(this);
    yield return null;
  }

  void Awake()
  {
    rectTransform = GetComponent<RectTransform>();
    // The starting layout becomes the unpinned layout, so unpinning returns the panel to where it
    // began.
    _unpinedPosition = rectTransform.anchoredPosition3D;
    _unpinedRotation = rectTransform.localEulerAngles;
    _unpinedScale = rectTransform.localScale;

    // The hand anchor's localPosition is reused as an anchoredPosition3D. Without an anchor, a
    // fixed position is used.
    _pinedPosition = _pinnedPositionInHand == null ? new Vector3(171.67f, 292.3f) : _pinnedPositionInHand.localPosition;
    _pinedRotation = new Vector3(0, 180, 0);
    _pinedScale = Vector3.one * .8f;
  }

  RectTransform rectTransform;
  void SendToPin()
  {
    // Setting parent keeps world placement, but the next three lines overwrite the local values
    // anyway.
    rectTransform.parent = _pinedParent;
    rectTransform.anchoredPosition3D = _pinedPosition;
    rectTransform.localEulerAngles = _pinedRotation;
    rectTransform.localScale = _pinedScale;
    // The main panel toggle is switched on and shown while pinned, and switched off and hidden
    // when unpinned.
    if (_VrMainPanelToggle != null)
    {
      _VrMainPanelToggle.isOn = true;
      _VrMainPanelToggle.gameObject.SetActive(true);
    }
  }

  void SendToUnpin()
  {
    rectTransform.parent = _unpinedParent;
    rectTransform.anchoredPosition3D = _unpinedPosition;
    rectTransform.localEulerAngles = _unpinedRotation;
    rectTransform.localScale = _unpinedScale;
    // Moving to first sibling draws the panel beneath its later siblings in the UI.
    rectTransform.SetAsFirstSibling();
    if (_VrMainPanelToggle != null)
    {
      _VrMainPanelToggle.isOn = false;
      _VrMainPanelToggle.gameObject.SetActive(false);
    }
  }
}
