/*
 * Holds Inspector-assigned references for the profile panel: layout rects, its background image,
 * and an avatar holder, sprite list and prefab. NetworkPanel colors that background; this class
 * adds no behavior to PanelBase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileNetworkPanel : PanelBase
{
    public GameObject _ProfilePanelHeader;
    public RectTransform _ProfilePanelTitle;
    public RectTransform _CloseProfileButtonPosition;
    public RectTransform _UserNameTitlePosition;
    public RectTransform _UserNameInputPosition;
    public RectTransform _AvatarTitlePosition;
    public Image _ProfileNetworkPanelBackground;

    public GameObject AvatarHolder;
    public List<Sprite> AvatarIcons;
    public GameObject AvatarIconPrefab;
}
