/*
 * Builds and drives the 360-video player panel. InitializeFeature receives the panel as
 * parameters[0], creates its playback, stop, loop, close, title and optional fullscreen controls,
 * and adds a library item for each captured non-.png file. The capture controller owns the
 * VideoPlayer, so this class forwards clicks to it. It also registers UpdateProgressBar and
 * CreateVideoItem as controller callbacks, which lets the controller push progress and new
 * captures back into the UI. Outside VR, layout start values are recorded after the UI is built,
 * so the fullscreen and minimize animations can return to them. DestroyFeature detaches handlers
 * and clears the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Anatomy;
using IO = System.IO;

public class Video360UIManager : IFeature<Video360UIManager>
{

    /// <summary>
    /// Lazily created singleton. DestroyFeature clears it, so a later Instance access builds a new
    /// manager that needs InitializeFeature again.
    /// </summary>
    private static Video360UIManager _instance;
    public static Video360UIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Video360UIManager();
            }

            return _instance;
        }
    }

    private Text _currentVideoTitle;
    private VideoPlayerPanel _videoPlayerPanel;
    private UnityEngine.Video.VideoPlayer _videoPlayer;
    /// <summary>
    /// Invoked after the controller's CloseVideoLibrary when the close button is clicked.
    /// InitializeFeature takes its value from the controller's _CloseVideoLibraryUI.
    /// </summary>
    public System.Action _CloseVideoLibrary;
    /// <summary>
    /// Collects every control and library item created by this manager. DeleteVideo removes a
    /// video's two entries before destroying its item.
    /// </summary>
    public List<UIInfoBase> _VideoPlayerColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Set in the play toggle's creation callback. The stop button, UpdateButtonsOnEnd and library
    /// item clicks all change its state through this reference.
    /// </summary>
    private MenuToggleInfo _playPauseToggle;

    /// <summary>
    /// Recorded in InitializeFeature only outside VR. FullScreenMode and HandlePanelStatus animate
    /// back to these values; neither mode is wired in VR.
    /// </summary>
    private Vector2 _playerStartSizeDelta;
    private Vector2 _playerStartAnchoredPosition;

    private Vector2 _controlPanelStartoffsetMin;
    private Vector2 _controlPanelStartoffsetMax;
    private Vector2 _controlPanelStartAnchoredPosition;

    private Vector2 _arrowStartPosition;


    /// <summary>
    /// Private, so the only instance comes from Instance.
    /// </summary>
    private Video360UIManager()
    {
    }

    /// <summary>
    /// Creates each control through AppUIManager at its placeholder rect in the panel, and each
    /// creation callback adds the resulting info to _VideoPlayerColoredElements. Needs
    /// _videoPlayerPanel and the capture controller to be set.
    /// </summary>
    private void InitializeUI()
    {        
        AppUIManager uiManager = AppUIManager.Instance;

        // The play/pause toggle forwards its state to the controller. Its creation callback hides
        // the checkmark, hands the Toggle to the controller, keeps the info for later syncing and
        // subscribes to the player's loopPointReached event.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _videoPlayerPanel._Video360PlayTogglePosition.parent, "I0049", "", ItemStatus.Active,
            new UnityEngine.Events.UnityAction<bool>((status) =>
        {
            Video360CaptureController.s_Instance.ToggleVideoPlay(status);
        }), _videoPlayerPanel._Video360PlayTogglePosition, delegate (MenuToggleInfo toggleinfo)
        {
            toggleinfo._Checkmark.gameObject.SetActive(false);
            Video360CaptureController.s_Instance._Video360PlayToggle = toggleinfo._Toggle;
            _playPauseToggle = toggleinfo;
            _VideoPlayerColoredElements.Add(toggleinfo);

            // DestroyFeature unsubscribes this handler. Without that, the event would keep calling
            // into a discarded manager.
            Video360CaptureController.s_Instance._VideoPlayer.loopPointReached += UpdateButtonsOnEnd;

        }, null, "I0048");

        // STOP Button
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _videoPlayerPanel._Video360StopTogglePosition.parent, "I0072", "", ItemStatus.Active,
            new UnityEngine.Events.UnityAction(() =>
            {
                Video360CaptureController.s_Instance.StopVideo();
                // Resets the toggle and slider without notify, so their listeners don't call
                // ToggleVideoPlay or SetVideoTime while the video is stopping.
                _playPauseToggle.SetIsOnWithoutNotify(false);
                _videoPlayerPanel._Video360Slider.SetValueWithoutNotify(0f);
            }), _videoPlayerPanel._Video360StopTogglePosition, delegate (MenuButtonInfo buttonInfo)
            {
                _VideoPlayerColoredElements.Add(buttonInfo);
            });


        // Loop Toggle
        uiManager.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _videoPlayerPanel._Video360LoopTogglePosition.parent, "I0054", "", ItemStatus.Active, new UnityEngine.Events.UnityAction<bool>(
            (status) =>
            {
                // Sets looping directly on the controller's VideoPlayer. UpdateButtonsOnEnd reads
                // this flag when a video reaches its end.
                Video360CaptureController.s_Instance._VideoPlayer.isLooping = status;
            }), _videoPlayerPanel._Video360LoopTogglePosition, delegate (MenuToggleInfo toggleinfo)
            {
                _VideoPlayerColoredElements.Add(toggleinfo);
            });


        // Close video library
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _videoPlayerPanel._ClosePlayerButtonRect.parent, "I0005", "", ItemStatus.Active, new UnityEngine.Events.UnityAction(() =>
        {
            Video360CaptureController.s_Instance.CloseVideoLibrary();
            // Null-conditional because the delegate taken from the controller may be unset.
            _CloseVideoLibrary?.Invoke();
            
        }), _videoPlayerPanel._ClosePlayerButtonRect, delegate (MenuButtonInfo buttonInfo)
        {
            _VideoPlayerColoredElements.Add(buttonInfo);
        });


        // Header title
        AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _videoPlayerPanel._PanelTitleRect.parent, AppManager.Instance._UIData._HeaderTextSettings, _videoPlayerPanel._PanelTitleRect, "MM0395",
            delegate (DescriptionTextInfo textInfo )
            {
                // Kept so a library item's click handler can show the chosen file name in the
                // header.
                _currentVideoTitle = textInfo._LabelText;
                _VideoPlayerColoredElements.Add( textInfo );
            }, false);


        // Fullscreen Toggle
        if (!AppManager.Instance._IsVR && !AppManager.Instance._IsPhone)
        {
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _videoPlayerPanel._Video360FullscreenTogglePosition.parent, "I0024", "", ItemStatus.Active, new UnityEngine.Events.UnityAction<bool>(
                (status) =>
                {
                    FullScreenMode(status);
                }), _videoPlayerPanel._Video360FullscreenTogglePosition,
                delegate (MenuToggleInfo toggleInfo)
                {
                    _VideoPlayerColoredElements.Add(toggleInfo);
                });
        }


        // Slider of video
        _videoPlayerPanel._Video360Slider.onValueChanged.AddListener(Video360CaptureController.s_Instance.SetVideoTime);

        // Minimize Panel Toggle
        if (!AppManager.Instance._IsVR)
        {
            _videoPlayerPanel._MinimizeToggle.GetComponent<Toggle>().onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>((status) =>
            {
                HandlePanelStatus(status);
                _videoPlayerPanel._MinimizeToggle.transform.localScale = new Vector3(status?-1f:1f, 1f, 1f);
            }));
        }

    }

    /// <summary>
    /// Slides the controls panel up by its own height when status is true and down by that height
    /// when false. It also moves the arrow between its start position and start plus that height,
    /// over 0.5 s. For example, with height 80, a panel at y -80 targets 0 on open, and a panel at
    /// 0 targets -80 on close.
    /// </summary>
    private void HandlePanelStatus(bool status)
    {
        RectTransform currentControlPanelRect = _videoPlayerPanel._PlayerControlsPanelRect;

        RectTransform arrowRect = _videoPlayerPanel._MinimizeInteraction.GetComponent<RectTransform>();

        Vector2 newArrowPosition = status ? new Vector2(_arrowStartPosition.x, _arrowStartPosition.y + _videoPlayerPanel._PlayerControlsPanelRect.sizeDelta.y) : _arrowStartPosition;

        float newYPosition = currentControlPanelRect.anchoredPosition.y + (status? _videoPlayerPanel._PlayerControlsPanelRect.sizeDelta.y: - _videoPlayerPanel._PlayerControlsPanelRect.sizeDelta.y);

        // Do Lerp Open panel
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(currentControlPanelRect.anchoredPosition.y, newYPosition, 0.5f, (floatValue) =>
        {
            currentControlPanelRect.anchoredPosition = new Vector2(currentControlPanelRect.anchoredPosition.x, floatValue);
        }, null));

        // Do Lerp Arrow position
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(arrowRect.anchoredPosition, newArrowPosition, 0.5f, (Vector2Value) =>
        {
            arrowRect.anchoredPosition = Vector2Value;
        }));
    }

    /// <summary>
    /// Sets the slider to playback time divided by duration, where duration is frameCount /
    /// frameRate. For example, 300 frames at 30 fps gives 10 s, so a time of 2.5 s sets the slider
    /// to 0.25. It uses SetValueWithoutNotify so the update doesn't seek.
    /// </summary>
    private void UpdateProgressBar()
    {
        if (_videoPlayerPanel._Video360Slider != null)
        {
            _videoPlayerPanel._Video360Slider.SetValueWithoutNotify((float)(_videoPlayer.time / ( (float)_videoPlayer.frameCount / _videoPlayer.frameRate)));
        }
    }

    /// <summary>
    /// At the end of a video, the play toggle is set on when looping and off otherwise. Assigning
    /// isOn fires its listener when the value changes, so ToggleVideoPlay also receives the new
    /// state.
    /// </summary>
    private void UpdateButtonsOnEnd(UnityEngine.Video.VideoPlayer source)
    {
        _playPauseToggle._Toggle.isOn = source.isLooping;
    }

    /// <summary>
    /// Paths containing ".png" are skipped because thumbnails sit beside the videos. Every other
    /// path becomes a library item.
    /// </summary>
    private void CreateVideoItems()
    {
        foreach (string filePath in Video360CaptureController.s_Instance._videoFilesPaths)
        {
            if (!filePath.Contains(".png"))
            {
                CreateVideoItem(filePath);
            }
        }
    }

    /// <summary>
    /// Rebuilds the full path from persistentDataPath, the controller's captures directory and the
    /// file name. The thumbnail path comes from replacing ".mp4" with ".png", so clip.mp4 maps to
    /// clip.png in the same folder. The controller also calls this method as _CreateVideoItem for
    /// new captures.
    /// </summary>
    private void CreateVideoItem(string filePath)
    {
        string fileName = IO.Path.GetFileName(filePath);

        string videoURL = Application.persistentDataPath + "/" + Video360CaptureController.s_Instance._CapturesDirectory + "/" + fileName;
        string thumbnailURL = videoURL.Replace(".mp4", ".png");


        GameObject videoItem = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab,
            _videoPlayerPanel._VideoPreviewRect.parent, "", fileName,
            new UnityEngine.Events.UnityAction(() =>
        {
            // Plays the clicked video and sets the play toggle on without notify, so
            // ToggleVideoPlay isn't called again. It then shows the file name in the header.
            Video360CaptureController.s_Instance.SetVideoAndPlay(videoURL);
            _playPauseToggle.SetIsOnWithoutNotify(true);
            _currentVideoTitle.text = fileName;

        }), _videoPlayerPanel._VideoPreviewRect, delegate (ItemButtonInfo buttonInfo)
        {
            // Uses the thumbnail sprite when the controller returns one, otherwise a generic icon.
            if(Video360CaptureController.s_Instance.SetVideoThumbnail(thumbnailURL) != null)
            {
                buttonInfo._Foreground.sprite = Video360CaptureController.s_Instance.SetVideoThumbnail(thumbnailURL);
            }
            else
            {
                buttonInfo._Foreground.sprite = AppUIManager.Instance.GetWhiteIcon("I0049");
            }

            _VideoPlayerColoredElements.Add(buttonInfo);

        });

        // Make video item interactable to delete files
        var videoItembuttonInfo = videoItem.GetComponent<ItemButtonInfo>();
        var deletebuttonInfo = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, videoItembuttonInfo._ButtonsLayout, "I0116","",
            ItemStatus.Active, new UnityEngine.Events.UnityAction(() => { }), videoItembuttonInfo._ButtonPosition,
            delegate (MenuButtonInfo buttonInfo)
            {
                _VideoPlayerColoredElements.Add(buttonInfo);
            }).GetComponent<MenuButtonInfo>();

        deletebuttonInfo._Button.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            // Deletion only happens after the user confirms in the yes/no dialogue.
            DialogueUIManager.Instance.OpenYesNoDialogue("Are you sure sure you want to Delete this video? ", new Action(() =>
            {
                DeleteVideo(videoURL, thumbnailURL, videoItembuttonInfo, deletebuttonInfo);
            }));
        }));
    }

    /// <summary>
    /// Removes both controls from _VideoPlayerColoredElements, asks the controller to delete the
    /// video and thumbnail files, then destroys the item's GameObject.
    /// </summary>
    private void DeleteVideo(string videoURL, string thumbnailUrl, ItemButtonInfo thumpnailButton, MenuButtonInfo deleteButton)
    {
        _VideoPlayerColoredElements.Remove(thumpnailButton);
        _VideoPlayerColoredElements.Remove(deleteButton);

        Video360CaptureController.s_Instance.DeleteVideo(videoURL, thumbnailUrl);

        UnityEngine.Object.Destroy(thumpnailButton.gameObject);
    }

    /// <summary>
    /// With status true, the screen background and controls are reparented to the panel root. The
    /// screen then grows to Screen.width by Screen.height at position zero, and the controls
    /// stretch with zero X offsets and are anchored at minus their own height. Library, header and
    /// dragging are disabled, and the minimize arrow becomes usable. With status false, every value
    /// returns to the start values captured in InitializeFeature.
    /// </summary>
    private void FullScreenMode(bool status)
    {
        Vector2 targetSize = status? new Vector2(Screen.width, Screen.height):_playerStartSizeDelta;
        Vector2 targetPosition = status? Vector2.zero: _playerStartAnchoredPosition;

        Vector2 targetControlPanelAnchoredPosition = status?new Vector2(0, -_videoPlayerPanel._PlayerControlsPanelRect.sizeDelta.y):_controlPanelStartAnchoredPosition;

        Video360CaptureController.s_Instance._VideoPlayer.aspectRatio = status?UnityEngine.Video.VideoAspectRatio.FitInside: UnityEngine.Video.VideoAspectRatio.FitHorizontally;

        Tester.Log("ASPECT RATIO " + Video360CaptureController.s_Instance._VideoPlayer.aspectRatio);

        // Reparenting happens before the lerps start, so the animated sizes and positions apply in
        // the new parent's space. SetAsLastSibling moves the minimize arrow to the end of its
        // parent's children so it renders after its siblings.
        _videoPlayerPanel._VideoPlayerScreenBackground.SetParent(status ? this._videoPlayerPanel.transform : _videoPlayerPanel._VideoPlayerWindow);
        _videoPlayerPanel._PlayerControlsPanelRect.SetParent(status ? this._videoPlayerPanel.transform : _videoPlayerPanel._VideoPlayerWindow);
        _videoPlayerPanel._MinimizeInteraction.transform.SetAsLastSibling();

        Vector2 playerControlMinOffsetTargetValue = status? new Vector2(0f, _controlPanelStartoffsetMin.y) : _controlPanelStartoffsetMin;

        Vector2 playerControlMaxOffsetTargetValue = status ? new Vector2(0f, _controlPanelStartoffsetMax.y) : _controlPanelStartoffsetMax;

        float fullScreenAlpha = status ? 0f : 1f;
        float minimizeModeAlpha = status ? 1f : 0f;

        WindowDragger dragger = _videoPlayerPanel.GetComponent<WindowDragger>();

        RectTransform arrowRect = _videoPlayerPanel._MinimizeInteraction.GetComponent<RectTransform>();



        CanvasGroup videoLibraryHolder = _videoPlayerPanel._Video360LibraryBackground.GetComponent<CanvasGroup>();
        CanvasGroup headerInteraction = _videoPlayerPanel._PanelHeader.GetComponent<CanvasGroup>();

        // While fullscreen, the library and header stay hidden and ignore input, and the window
        // can't be dragged.
        videoLibraryHolder.interactable = !status;
        videoLibraryHolder.blocksRaycasts = !status;

        headerInteraction.interactable = !status;
        headerInteraction.blocksRaycasts = !status;


        dragger.enabled = !status;

        _videoPlayerPanel._MinimizeInteraction.interactable = _videoPlayerPanel._MinimizeInteraction.blocksRaycasts = status;

        // Lerp Background Alpha
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(videoLibraryHolder.alpha,
            fullScreenAlpha, 0.25f, (floatValue) =>
            {
            videoLibraryHolder.alpha = floatValue;
        }, null));

        // Lerp header Alpha
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(headerInteraction.alpha,
            fullScreenAlpha, 0.25f, (floatValue) =>
            {
                headerInteraction.alpha = floatValue;
            }, null));

        // Lerp Arrow Alpha
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(_videoPlayerPanel._MinimizeInteraction.alpha,
            minimizeModeAlpha, 0.25f, (floatValue) =>
            {
                _videoPlayerPanel._MinimizeInteraction.alpha = floatValue;
            }, null));

        // Do Lerp of video player window to match Canvas Size
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_videoPlayerPanel._VideoPlayerScreenBackground.sizeDelta, targetSize, 0.25f, (Vector2Value) =>
        {
            _videoPlayerPanel._VideoPlayerScreenBackground.sizeDelta = Vector2Value;
        }));

        // Do Lerp of video player window anchored Position
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_videoPlayerPanel._VideoPlayerScreenBackground.anchoredPosition, targetPosition, 0.25f, (Vector2Value) =>
        {
            _videoPlayerPanel._VideoPlayerScreenBackground.anchoredPosition = Vector2Value;
        }));

        // Do Lerp of Arrow position
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(arrowRect.anchoredPosition, _arrowStartPosition, 0.5f, (Vector2Value) =>
        {
            arrowRect.anchoredPosition = Vector2Value;
        }));


        // Do Lerp of panel controls offset Min
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_videoPlayerPanel._PlayerControlsPanelRect.offsetMin, 
            playerControlMinOffsetTargetValue, 0.25f, (Vector2Value) =>
        {
            _videoPlayerPanel._PlayerControlsPanelRect.offsetMin = Vector2Value;
        }));

        // Do Lerp of panel controls offset Max
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_videoPlayerPanel._PlayerControlsPanelRect.offsetMax,
            playerControlMaxOffsetTargetValue, 0.25f, (Vector2Value) =>
            {
                _videoPlayerPanel._PlayerControlsPanelRect.offsetMax = Vector2Value;
            }));

        // Do Lerp of panel anchored Position
        CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(_videoPlayerPanel._PlayerControlsPanelRect.anchoredPosition, targetControlPanelAnchoredPosition, 0.25f, (Vector2Value) =>
        {
            _videoPlayerPanel._PlayerControlsPanelRect.anchoredPosition = Vector2Value;
        }));

        // Syncs the minimize toggle without firing HandlePanelStatus. It goes off with scale 1 on
        // entering fullscreen, and on with scale -1 on leaving, matching the listener's mapping.
        _videoPlayerPanel._MinimizeToggle.GetComponent<Toggle>().SetIsOnWithoutNotify(!status);
        _videoPlayerPanel._MinimizeToggle.transform.localScale = new Vector3(!status ? -1f : 1f, 1f, 1f);
    }

    /// <summary>
    /// Expects the VideoPlayerPanel as parameters[0]. The order matters: panel and player
    /// references are set before InitializeUI, controller callbacks are set before CreateVideoItems
    /// adds items, and layout start values are read last. It completes after one yielded frame.
    /// </summary>
    public IEnumerator InitializeFeature(Action<Video360UIManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {

        _videoPlayerPanel = (VideoPlayerPanel)parameters[0];
        _videoPlayer = Video360CaptureController.s_Instance._VideoPlayer;
        _CloseVideoLibrary = Video360CaptureController.s_Instance._CloseVideoLibraryUI;

        InitializeUI();

        // The dragger is added on a desktop or a tablet.
        if(AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            // FullScreenMode disables this WindowDragger while fullscreen.
            _videoPlayerPanel.gameObject.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), this._videoPlayerPanel._VideoPlayerWindow, false, true);
        }
        


        // Lets the controller push progress updates and add items for newly captured files.
        Video360CaptureController.s_Instance._UpdateProgress = UpdateProgressBar;
        Video360CaptureController.s_Instance._CreateVideoItem = CreateVideoItem;

        CreateVideoItems();


        if( !AppManager.Instance._IsVR)
        {
            // Default values used when leaving fullscreen mode
            _playerStartAnchoredPosition = _videoPlayerPanel._VideoPlayerScreenBackground.anchoredPosition;
            _playerStartSizeDelta = _videoPlayerPanel._VideoPlayerScreenBackground.sizeDelta;

            _controlPanelStartAnchoredPosition = _videoPlayerPanel._PlayerControlsPanelRect.anchoredPosition;
            _controlPanelStartoffsetMin = _videoPlayerPanel._PlayerControlsPanelRect.offsetMin;
            _controlPanelStartoffsetMax = _videoPlayerPanel._PlayerControlsPanelRect.offsetMax; 

            _arrowStartPosition = _videoPlayerPanel._MinimizeInteraction.GetComponent<RectTransform>().anchoredPosition;

        }

        yield return null;
    }

    /// <summary>
    /// Removes the end-of-video handler and the item-creation callback, then clears the singleton
    /// so Instance creates a new manager next time.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        Video360CaptureController.s_Instance._VideoPlayer.loopPointReached -= UpdateButtonsOnEnd;
        Video360CaptureController.s_Instance._CreateVideoItem = null;

        _instance = null;
        yield return null;
    }
}
