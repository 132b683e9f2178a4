/*
 * Links a tool toggle to its options panel so the panel opens and closes with the toggle.
 * AssignToggle must come first, because SetOnAndNotify, SetOnWithoutNotify and the listener
 * helpers use _Toggle. When a condition from SetChildTogglesToChangeStatusInsteadOfPanel returns
 * true, the child toggles are shown or hidden while the holder stays open. Otherwise the whole
 * holder follows the status. ResetToolStatus returns to all children shown and the holder closed.
 */
using LanteMex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This is a generic class, attach to toggle to get editable options menu in UI
/// Made for Tools in DICOM Module 
/// </summary>
public class ToolToggleWithOptions : MonoBehaviour
{
    public UnityEngine.UI.Toggle _Toggle { get; private set; }

    public RectTransform _TogglePosition;

    public Transform _OptionsHolder;

    [SerializeField]
    private Image _anotationImage;

    public MenuToggleInfo _MenuToggleInfo;

    public GameObject _ToolsPanel;
    public RectTransform _ToolOptionRect;
    private UnityEngine.UI.Toggle _settingsToggle;
    private List<GameObject> _childTogglesToSetStatus;
    private Func<bool> _conditionToChangeListener;




    public List<GameObject> _ChildTogglesToSetStatus
    {
        get { return _childTogglesToSetStatus; }
    }

    public void AssignToggle(Toggle toggle, MenuToggleInfo menutoggleinfo)
    {
        _Toggle = toggle;
        _MenuToggleInfo = menutoggleinfo;
    }

    public void SetChildTogglesToChangeStatusInsteadOfPanel(List<GameObject> childTogglesToSetStatus,Func<bool> conditionToChangeListener)
    {
        _childTogglesToSetStatus = childTogglesToSetStatus;
        _conditionToChangeListener = conditionToChangeListener;
    }

    private void AddListenerToToggle(UnityEngine.Events.UnityAction<bool> listener)
    {
        if (_Toggle != null)
        {
            _Toggle.onValueChanged.AddListener(listener);
        }
    }

    public void SetOnAndNotify(bool status, Action onPanelClosed = null)
    {
        // Setting isOn fires onValueChanged, so if AddListenerToToggleSetOptionsPanelStatus was
        // used, that listener sets the panel status and the next line sets it again.
        _Toggle.isOn = status;
        SetOptionsPanelStatus(status, onPanelClosed);
    }

    public void SetOnWithoutNotify(bool status, Action onPanelClosed = null)
    {
        // Changes the toggle without running its listeners, so only the call below updates the
        // panel.
        _Toggle.SetIsOnWithoutNotify(status);
        SetOptionsPanelStatus(status, onPanelClosed);
    }

    public void SetOptionsPanelStatus(bool status,Action onPanelClosed = null)
    {
        // The child list is read only when the condition returns true, and it comes from the same
        // setter as the condition. Example: condition true with status false hides each child
        // toggle but keeps _OptionsHolder active; condition false with status false hides
        // _OptionsHolder.
        if (_conditionToChangeListener != null)
        {
            // This is used to deactive the toggles of the options instead of the entire panel
            if (_conditionToChangeListener.Invoke())
            {
                // Deactivate all childtoggles of this options
                foreach (var childToggle in _childTogglesToSetStatus)
                {
                    childToggle.SetActive(status);
                }
                _OptionsHolder.gameObject.SetActive(true);
            }
            else
            {
                _OptionsHolder.gameObject.SetActive(status);

            }
        }
        else
        {
            Tester.Log("CONDITION IS NOOOL", "white");
            _OptionsHolder.gameObject.SetActive(status);

        }

        // on panel close action is used for the Angles toggle that needs to disable the measurement
        if (!status && onPanelClosed != null)
        {
            onPanelClosed.Invoke();
        }

   

    }

    /// <summary>
    /// A null child list is skipped, so this works when no condition was registered.
    /// </summary>
    public void ResetToolStatus()
    {
        if (_childTogglesToSetStatus != null)
        {
            foreach (var childToggle in _childTogglesToSetStatus)
            {
                childToggle.SetActive(true);
            }
        }


        _OptionsHolder.gameObject.SetActive(false);


    }

    public void SetSettingsToggle(Toggle toggle)
    {
        _settingsToggle = toggle;
    }
    /// <summary>
    /// Assigning isOn runs the settings toggle's listeners; nothing happens when no settings toggle
    /// is set or it is already off.
    /// </summary>
    public void TurnSettingsOff()
    {
        if (_settingsToggle != null && _settingsToggle.isOn == true)
        {
            _settingsToggle.isOn = false;
        }
    }

    public void AddListenerToToggleSetOptionsPanelStatus(Action onPanelClosed = null)
    {
        // Each call adds one more listener without removing earlier ones, so calling this twice
        // sets the panel twice on every change.
        AddListenerToToggle((status) => { SetOptionsPanelStatus(status, onPanelClosed); });
    }


    /// <param name="anotationLineColor"></param>
    /// <param name="anotationLineStatus"></param>
    public void Initialize(Color anotationLineColor, bool anotationLineStatus)
    {

        if (_anotationImage)
        {
            _anotationImage.color = anotationLineColor;

            _anotationImage.gameObject.SetActive(anotationLineStatus);
        }
    }


}
