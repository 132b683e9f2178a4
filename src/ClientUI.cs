/*
 * Holds the layout references for one connected client's row in the client list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClientUI : MonoBehaviour
{
    public string UserID;
    public RectTransform _ClientNamePosition;
    public RectTransform _ClientFunctionsTogglePosition;
    public RectTransform _ClientVoiceTogglePosition;
    public RectTransform _ClientUserIcon;
    public RectTransform _ClientMasterIcon;
    public RectTransform _ClientDicomSyncIconPosition;
    public Image _ClientDicomSyncIcon;
    public Image ClientBackground;

    /// <summary>
    /// The row background takes the theme's normal button color.
    /// </summary>
    public void SetUiTheme(UITheme theme)
    {
        ClientBackground.color = theme._ButtonColors.normalColor;
    }
}
