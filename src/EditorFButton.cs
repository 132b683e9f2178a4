using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script will be a custom button which you can use 
/// to press a normal buttons behavior through a context menu.
/// Simply attach the button reference to trigger and right click.
/// FAVORITES TG will be a toggle on the button which will check on all favoraties
/// PS this only works in editor
/// </summary>
public class EditorFButton : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Start with the Button on this GameObject, so a value set in the Inspector is
    /// replaced.
    /// </summary>
    public Button BT;
    public GameObject RegionalTG;
    public GameObject FavoritesTG;

    void Start()
    {
        BT = GetComponent<Button>();
    }

    [ContextMenu("Trigger Button")]
    public void TriggerButton()
    {
        BT.onClick.Invoke();
    }

    /// <summary>
    /// Acts only while the favorites toggle is on: it flips the regional toggle, then fires the
    /// button. FavoritesTG needs a Toggle and RegionalTG an EditorFToggle.
    /// </summary>
    public void CheckFavorites()
    {
        //Checks to see if favorites are enabled and triggers the regional allowing all favorites to turn on
        if(FavoritesTG.GetComponent<Toggle>().isOn)
        {
            RegionalTG.GetComponent<EditorFToggle>().TriggerToggle();
            BT.onClick.Invoke();
        }
    }
}
