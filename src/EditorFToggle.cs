using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script will be a custom toggle which you can use 
/// to press a normal toggles behavior through a context menu.
/// Simply attach the toggle reference to trigger and right click.
/// PS this only works in editor
/// </summary>
public class EditorFToggle : MonoBehaviour
{
    public Toggle TG;

    void Start()
    {
        TG = GetComponent<Toggle>();
    }

    [ContextMenu("Trigger Toggle")]
    public void TriggerToggle()
    {
        // Setting isOn fires onValueChanged, as a click would.
        TG.isOn = !TG.isOn;
    }
}
