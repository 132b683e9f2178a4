/*
 * Runs an in-app browser panel built from two canvas web views: the main page view and a small
 * HTML toolbar written here, which talk to C# through posted string messages. Start waits for both
 * views, wires URL-change and message events, loads the toolbar and the start page, then builds
 * the menu buttons and toggles whose references the handlers use later. Each URL change syncs the
 * favorite toggle, schedules a one-shot back/forward refresh and may broadcast the new URL.
 * Favorites live in WebViewManager; this class mirrors them as link buttons while the panel is
 * open and resizes its RectTransform to minimize or maximize.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.UI;
using Timer = System.Timers.Timer;

using Vuplex.WebView;
using System.Linq;

public class WebViewController : PanelBase
{
    /// <summary>
    /// Cached in InitializeUI; MinimizeBrowser and MaximizeBrowser resize through it, so they need
    /// InitializeUI to have run.
    /// </summary>
    private RectTransform _rectTransform;

    [SerializeField] private GameObject _topButtonsPanel;

    [SerializeField] private CanvasWebViewPrefab controlsWebViewPrefab;
    [SerializeField] private CanvasWebViewPrefab mainWebViewPrefab;

    [SerializeField] private GameObject _mainWebViewGameObject;
    [SerializeField] private GameObject _controlsWebViewGameObject;


    /// <summary>
    /// forwardButton and backButton are not serialized; the callbacks in InitializeUI assign them,
    /// and the refresh timer sets their interactable state.
    /// </summary>
    [Header("Control Buttons")]
    private Button forwardButton;
    [SerializeField] private RectTransform _forwardButtonPosition;
    private Button backButton;
    [SerializeField] private RectTransform _backButtonPosition;
    /// <summary>
    /// Marks the current page as a favorite; each URL change sets its state without notification,
    /// so syncing it adds or removes no link.
    /// </summary>
    private MenuToggleInfo favoriteToggleInfo;
    [SerializeField] private RectTransform _favoriteButtonPosition;
    private MenuToggleInfo _favoritePanelToggle;
    [SerializeField] private RectTransform _favoritePanelTogglePosition;
    [SerializeField] private RectTransform _minimizeTogglePosition;
    [SerializeField] private RectTransform _maximizeTogglePosition;
    [SerializeField] private RectTransform _closeButtonPosition;
    [SerializeField] RawImage _WebMainView;
    [SerializeField] RawImage _WebTopControls;

    [Space(10f)]
    [SerializeField] private GameObject _favoritePanel;
    [SerializeField] private GameObject _linkButtonPrefab;
    [SerializeField] private GameObject _linkButtonsHolder;
    [SerializeField] GameObject blockPanel, webViewManagerHolder;
    public GameObject _WebViewPrefab;

    private CanvasWebViewPrefab keyboardWebViewPrefab;

    /// <summary>
    /// Closures built in InitializeUI that turn the minimize or favorites-panel toggle off visually
    /// without firing its handler, so each toggle's handler can undo the other.
    /// </summary>
    private Action AdjustMinimizeVisuals;
    private Action AdjustFavouritesVisuals;

    /// <summary>
    /// Native 2D mode is turned off before initialization is awaited, and the events are wired only
    /// after both views report ready, because their WebView is not usable before that.
    /// </summary>
    private async void Start()
    {
        Tester.Log("WEB NAME " + this.gameObject.name, "white");

        mainWebViewPrefab.Native2DModeEnabled = false;
        controlsWebViewPrefab.Native2DModeEnabled = false;

        // One-shot timer: it fires once, 500 ms after Start is called from MainWebView_UrlChanged,
        // on a thread-pool thread.
        buttonRefreshTimer.AutoReset = false;
        buttonRefreshTimer.Interval = 500;
        buttonRefreshTimer.Elapsed += ButtonRefreshTimer_Elapsed;

        await Task.WhenAll(

            mainWebViewPrefab.WaitUntilInitialized(),
            controlsWebViewPrefab.WaitUntilInitialized()
        );

        mainWebViewPrefab.WebView.UrlChanged += MainWebView_UrlChanged;
        controlsWebViewPrefab.WebView.MessageEmitted += Controls_MessageEmitted;


        // The toolbar page posts CONTROLS_INITIALIZED once its listener is attached, GO_BACK and
        // GO_FORWARD from its buttons, and QUERRY_ followed by the search text on form submit; it
        // answers SET_BUTTONS by enabling or disabling its back and forward buttons.
        controlsWebViewPrefab.WebView.LoadHtml(

@"
           <!DOCTYPE html>
            <html>
                <head>
                    <!-- This transparent meta tag instructs 3D WebView to allow the page to be transparent. -->
                    <meta name='transparent' content='true'>
                    <meta charset='UTF-8'>
                    <style>
                        body {
                            font-family: Helvetica, Arial, Sans-Serif;
                            margin: 0;
                            height: 100vh;
                            color: white;
                        }
                        .controls {
                            display: flex;
                            justify-content: space-between;
                            align-items: center;
                            height: 100%;
                        }
                        .controls > div {
                            background-color: #283237;
                            border-radius: 8px;
                            height: 100%;
                        }
                        .url-display {
                            flex: 0 0 100%;
                            width: 100%;
                            display: flex;
                            align-items: center;
                            overflow: hidden;
                            cursor: default;
                        }
                        #url {
                            width: 100%;
                            white-space: nowrap;
                            overflow: hidden;
                            text-overflow: ellipsis;
                            padding: 0 15px;
                            font-size: 18px;
                        }
                        .buttons {
                            flex: 0 0 0%;
                            width: 0%;
                            display: flex;
                            justify-content: space-around;
                            align-items: center;
                        }
                        .buttons > button {
                            font-size: 40px;
                            background: none;
                            border: none;
                            outline: none;
                            color: white;
                            margin: 0;
                            padding: 0;
                        }
                        .buttons > button:disabled {
                            color: rgba(255, 255, 255, 0.3);
                        }
                        .buttons > button:last-child {
                            transform: scaleX(-1);
                        }
						
						form {
							width: 100%;
							height: 100%;
							border-radius: 5px;
							display:flex;
							flex-direction:row;
							align-items:center;
						}
						  
						input {
							all: unset;
							font: 24px system-ui;
							color: #fff;
							height: 100%;
							width: 100%;
							padding: 6px 10px;
						}
						
						svg {
						  color: #fff;
						  fill: currentColor;
						  width: 44px;
						  height: 44px;
						}
						button {
                            all: unset;
                            cursor: pointer;
                            width: 44px;
                            height: 44px;
                          }
                        /* For Gecko only, set the background color
                        to black so that the shader's cutout rect
                        can translate the black pixels to transparent.*/
                        @supports (-moz-appearance:none) {
                            body {
                                background-color: black;
                            }
                        }
                    </style>
                </head>
                <body>
                    <div class='controls'>
                        <div class='url-display'>
                            <div id='url'>
    <form role='search' id='form'>
      <input type='search' id='query' name='q' placeholder='Search...' aria-label='Search through site content'>
      <button>
        <svg viewBox='0 0 1024 1024'><path class='path1' d='M848.471 928l-263.059-263.059c-48.941 36.706-110.118 55.059-177.412 55.059-171.294 0-312-140.706-312-312s140.706-312 312-312c171.294 0 312 140.706 312 312 0 67.294-24.471 128.471-55.059 177.412l263.059 263.059-79.529 79.529zM189.623 408.078c0 121.364 97.091 218.455 218.455 218.455s218.455-97.091 218.455-218.455c0-121.364-103.159-218.455-218.455-218.455-121.364 0-218.455 97.091-218.455 218.455z'></path></svg>
      </button>
    </form>
							</div>
                        </div>
                        <div class='buttons'>
                            <button id='back-button' disabled='true' onclick='vuplex.postMessage(""GO_BACK"")'></button>
                            <button id='forward-button' disabled='true' onclick='vuplex.postMessage(""GO_FORWARD"")'></button>
                        </div>
                    </div>
                    <script>
                        // Handle messages sent from C#
                        function handleMessage(message) {
                            var data = JSON.parse(message.data);
                            if (data.type === 'SET_URL') {
                                //document.getElementById('url').innerText = data.url;
                            } else if (data.type === 'SET_BUTTONS') {
                                document.getElementById('back-button').disabled = !data.canGoBack;
                                document.getElementById('forward-button').disabled = !data.canGoForward;
                            }
							
                        }

                        function attachMessageListener() {
                            window.vuplex.addEventListener('message', handleMessage);
                            window.vuplex.postMessage('CONTROLS_INITIALIZED');
                        }
						
						function submitted(e){
							e.preventDefault();
							window.vuplex.postMessage('QUERRY_'+document.getElementById('query').value);
						}

                        if (window.vuplex) {
                            attachMessageListener();
                        } else {
                            window.addEventListener('vuplexready', attachMessageListener);
                        }
						
						document.getElementById('form').addEventListener('submit', submitted);
                    </script>
                </body>
            </html>
        ");
        Tester.Log("INIT WEB", "white");
    // Loads the help page when isHelp was set before Start, else the default page; URLListener
    // skips only a URL equal to currentURL, whose initial value lacks the trailing slash of
    // INITIAL_URL, so this first call loads.
    URLListener(isHelp ? HELP_URL : INITIAL_URL);

        InitializeUI();

        // isHelp is read only in Start within this class and is cleared after use.
        if (isHelp)
        {
            isHelp = false;
        }
    }



    private const string HELP_URL = "https://help.example/knowledge-base/";
    private const string INITIAL_URL = "https://www.google.com/";

    public string CurrentURL => currentURL;

    public bool isHelp;
    public string StartURL = "";




    /// <summary>
    /// True while the holder switched by OpenWebView and OpenWebViewAndLoadHelp is active.
    /// </summary>
    public bool WebViewIsActive => webViewManagerHolder.activeSelf;

    /// <summary>
    /// Keyboard for mobile/ gameobject should be set from parent
    /// </summary>
    /// <param name="canvasWebViewPrefab"></param>
    public void SetKeyboard(CanvasWebViewPrefab canvasWebViewPrefab)
    {
        // Mobile gets native 2D mode; every other platform renders the keyboard into the canvas.
        keyboardWebViewPrefab = canvasWebViewPrefab;

        if (AppManager.Instance._IsMobile)
        {
            keyboardWebViewPrefab.Native2DModeEnabled = true;
        }
        else
        {
            keyboardWebViewPrefab.Native2DModeEnabled = false;
        }
    }

    private Timer buttonRefreshTimer = new Timer();

    /// <summary>
    /// Runs on a timer thread, so the work is handed to the main thread, where the web view and
    /// Unity buttons are touched. Both history flags are awaited and written into the SET_BUTTONS
    /// JSON as lowercase true or false, because bool.ToString gives True and False, which
    /// JSON.parse rejects; the same flags set the Unity buttons.
    /// </summary>
    private void ButtonRefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs eventArgs)
    {
        Vuplex.WebView.Internal.ThreadDispatcher.RunOnMainThread(async () =>
        {
            var canGoBack = await mainWebViewPrefab.WebView.CanGoBack();
            var canGoForward = await mainWebViewPrefab.WebView.CanGoForward();
            var canGoBackString = canGoBack.ToString().ToLowerInvariant();
            var canGoForwardString = canGoForward.ToString().ToLowerInvariant();
            var message = "{ \"type\": \"SET_BUTTONS\", \"canGoBack\": " + canGoBackString + ", \"canGoForward\": " + canGoForwardString + " }";
            forwardButton.interactable = canGoForward;
            backButton.interactable = canGoBack;
            controlsWebViewPrefab.WebView.PostMessage(message);
        });
    }

    /// <summary>
    /// CONTROLS_INITIALIZED means the toolbar can now receive messages, so the current URL is
    /// pushed at that point.
    /// </summary>
    private void Controls_MessageEmitted(object sender, EventArgs<string> eventArgs)
    {
        if (eventArgs.Value == "CONTROLS_INITIALIZED")
        {
            _setDisplayedUrl(mainWebViewPrefab.WebView.Url);
            return;
        }
        switch (eventArgs.Value)
        {
            case "GO_BACK":
                mainWebViewPrefab.WebView.GoBack();
                return;
            case "GO_FORWARD":
                mainWebViewPrefab.WebView.GoForward();
                return;
            default:
                // Text after the seven-character QUERRY_ prefix is first tried as a URL, for
                // example QUERRY_cats gives cats; if LoadUrl throws, the same text is sent as a
                // Google search query instead. Any other message is ignored.
                if (eventArgs.Value.Contains("QUERRY"))
                {
                    try
                    {
                        mainWebViewPrefab.WebView.LoadUrl(eventArgs.Value.Substring(7));
                    }
                    catch
                    {
                        mainWebViewPrefab.WebView.LoadUrl("https://www.google.com/search?q=" + eventArgs.Value.Substring(7));
                    }
                    return;
                }
                break;
        }
    }



    /// <summary>
    /// Last URL reported by UrlChanged or requested through URLListener; URLListener compares
    /// against it and OpenWebViewAndLoadHelp(false) reloads it.
    /// </summary>
    string currentURL = "https://www.google.com";

    /// <summary>
    /// SetIsOnWithoutNotify keeps the favorite toggle's handler from running, so syncing the icon
    /// never adds or removes a favorite. The broadcast carries the new URL and an order number from
    /// NetworkManager.IncStateCounter, and is sent only when CheckNet(false) returns true.
    /// </summary>
    private void MainWebView_UrlChanged(object sender, UrlChangedEventArgs eventArgs)
    {
        _setDisplayedUrl(eventArgs.Url);

        currentURL = eventArgs.Url;

        favoriteToggleInfo.SetIsOnWithoutNotify(WebViewManager.Instance.LinkIsFavorite(currentURL));

        buttonRefreshTimer.Start();

        if (NetworkManager.Instance.CheckNet(false))
        {
            Dictionary<string, object> data = new Dictionary<string, object>()
            {
                {"NewURL",currentURL},
                {"Order",NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(ModelAction.URL_CHANGED, data, null);
        }

    }

    private void _setDisplayedUrl(string url)
    {
        if (controlsWebViewPrefab.WebView != null)
        {
            var message = "{ \"type\": \"SET_URL\", \"url\": \"" + url + "\" }";
            controlsWebViewPrefab.WebView.PostMessage(message);
        }
    }


    /// <summary>
    /// Buttons shown in the favorites panel, in the same order as WebViewManager's links when
    /// OpenFavoritesPanel builds them; SetFavoriteLinkStatus relies on that order to remove a
    /// button by index.
    /// </summary>
    List<GameObject> _linkButtons = new List<GameObject>();
    void CreateButtonLink(string url)
    {
        // Setting transform.parent keeps the world pose, so local position, rotation and scale are
        // reset afterwards for the grid holder's layout to place the button.
        GameObject linkButton = Instantiate(_linkButtonPrefab);
        linkButton.SetActive(true);
        linkButton.transform.parent = _linkButtonsHolder.transform;

        RectTransform linkButtonRT = linkButton.GetComponent<RectTransform>();

        linkButtonRT.localPosition = Vector3.zero;
        linkButtonRT.localEulerAngles = Vector3.zero;
        linkButtonRT.localScale = Vector3.one;

        // Each button captures its own url. A click loads it, closes the panel and turns both
        // toggles off without notify so neither handler runs; SetFavoritePanelStatus(false) then
        // records the panel as closed, its inner close finding the list already empty.
        linkButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            mainWebViewPrefab.WebView.LoadUrl(url);
            CloseFavoritesPanel();
            _favoritePanelToggle.SetIsOnWithoutNotify(false);
            favoriteToggleInfo.SetIsOnWithoutNotify(false);
            SetFavoritePanelStatus(false);
        });
        linkButton.GetComponentInChildren<Text>().text = url;
        _linkButtons.Add(linkButton);
    }

    /// <summary>
    /// Buttons are rebuilt from WebViewManager's list on each opening, since CloseFavoritesPanel
    /// destroys them.
    /// </summary>
    void OpenFavoritesPanel()
    {

        _favoritePanel.SetActive(true);
        WebViewManager.Instance.IterateLinks((link, index) =>
        {
            CreateButtonLink(link);
        });
    }

    void CloseFavoritesPanel()
    {
        _favoritePanel.SetActive(false);
        foreach (var button in _linkButtons)
        {
            Destroy(button);
        }
        _linkButtons.Clear();
    }

    bool _favoritePanelIsOpen;

    /// <summary>
    /// SetAllDirty makes Unity rebuild both raw images, so the web view textures redraw as the
    /// panel over them opens or closes. _favoritePanelIsOpen is set last and decides whether
    /// SetFavoriteLinkStatus updates visible buttons.
    /// </summary>
    void SetFavoritePanelStatus(bool status)
    {
        if (_WebMainView != null)
        {
            _WebMainView.SetAllDirty();
            _WebTopControls.SetAllDirty();
            Tester.Log("CLOSWEB " + status, _WebViewPrefab, "red");
        }

        if (status)
        {
            OpenFavoritesPanel();
        }
        else
        {
            CloseFavoritesPanel();
        }


        _favoritePanelIsOpen = status;
    }



    /// <summary>
    /// Adding stores the current URL in WebViewManager and, if the panel is open, appends a button
    /// for it. Removing first destroys the visible button whose link index matches the current URL,
    /// while the link is still in the manager's list, and only then removes it from the manager.
    /// </summary>
    void SetFavoriteLinkStatus(bool status)
    {
        if (status)
        {
            WebViewManager.Instance.AddFavoriteLink(mainWebViewPrefab.WebView.Url);
            if (_favoritePanelIsOpen)
            {
                CreateButtonLink(mainWebViewPrefab.WebView.Url);
            }
        }
        else
        {

            if (_favoritePanelIsOpen)
            {
                WebViewManager.Instance.IterateLinks((link, index) =>
                {
                    if (link == mainWebViewPrefab.WebView.Url)
                    {
                        Destroy(_linkButtons[index]);
                        _linkButtons.RemoveAt(index);
                    }
                });
            }

            WebViewManager.Instance.RemoveFavoriteLink(mainWebViewPrefab.WebView.Url);
        }
    }

    /// <summary>
    /// Button and toggle references reach the fields only through the callbacks passed here, so
    /// handlers that use them depend on this having run. Each control is placed at its position
    /// rect under that rect's parent.
    /// </summary>
    public void InitializeUI()
    {
        _rectTransform = GetComponent<RectTransform>();


        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _forwardButtonPosition.parent, iconId: "I0004", label: "", functionStatus: ItemStatus.Active, buttonCall: () =>
        {
            mainWebViewPrefab.WebView.GoForward();
        }, positionInCanvas: _forwardButtonPosition, callbackOnButton: (buttoninfo) => { forwardButton = buttoninfo._Button; });

        // Uses the same iconId as the forward button, turned 180 degrees to point the other way.
        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _backButtonPosition.parent, iconId: "I0004", label: "", functionStatus: ItemStatus.Active, buttonCall: () =>
        {
            mainWebViewPrefab.WebView.GoBack();
        }, positionInCanvas: _backButtonPosition, callbackOnButton: (buttoninfo) => { backButton = buttoninfo._Button; buttoninfo._Button.transform.Rotate(new Vector3(0, 0, 180f)); });

        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _favoriteButtonPosition.parent, iconId: "I0020", label: "", functionStatus: ItemStatus.Active, toggleCall: (bool status) =>
        {
            Tester.PrintString("favorites web browser", "white");
            SetFavoriteLinkStatus(status);
        }, positionInCanvas: _favoriteButtonPosition, callbackOnToggle: (toggleinfo) => { favoriteToggleInfo = toggleinfo; }, secondarySpriteId: "I0021");

        // If the browser is minimized, toggling the favorites panel first restores the size, turns
        // the minimize toggle off visually and re-enables both raw images, so the panel appears
        // over a full-size window.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _favoritePanelTogglePosition.parent, iconId: "I0019", label: "", functionStatus: ItemStatus.Active, toggleCall: (bool status) =>
        {
            if (_minimized)
            {
                MinimizeBrowser(false);
                AdjustMinimizeVisuals?.Invoke();
                _WebMainView.enabled = true;
                _WebTopControls.enabled = true;
            }
            SetFavoritePanelStatus(status);
        }, positionInCanvas: _favoritePanelTogglePosition, callbackOnToggle: (toggleinfo) =>
        {
            _favoritePanelToggle = toggleinfo;
            AdjustFavouritesVisuals = () =>
            {
                toggleinfo.SetIsOnWithoutNotify(false);
            };
        }, secondarySpriteId: "I0019");

        // Minimizing also closes the favorites panel and turns its toggle off visually; both raw
        // images are hidden while minimized and shown again on restore, with SetAllDirty forcing a
        // redraw.
        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _minimizeTogglePosition.parent, iconId: "I0043", label: "", functionStatus: ItemStatus.Active, toggleCall: (bool status) =>
        {
            MinimizeBrowser(status);
            if (status)
            {
                SetFavoritePanelStatus(false);
                AdjustFavouritesVisuals?.Invoke();
            }
            _WebMainView.enabled = !status;
            Tester.Log("MAIN WEB VIEW IS " + _WebMainView.enabled);
            _WebMainView.SetAllDirty();
            _WebTopControls.enabled = !status;
            _WebTopControls.SetAllDirty();
        }, positionInCanvas: _minimizeTogglePosition,
        callbackOnToggle: (toggleinfo) =>
        {
            // Minimize and maximize share the top panel's ToggleGroup, so turning one on turns the
            // other off.
            toggleinfo._Toggle.group = _topButtonsPanel.GetComponent<ToggleGroup>();
            AdjustMinimizeVisuals = () =>
            {
                toggleinfo.SetIsOnWithoutNotify(false);
            };
        }
        , secondarySpriteId: "I0043");

        // Maximize is offered only outside VR.
        if (!AppManager.Instance._IsVR)
        {
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _maximizeTogglePosition.parent, iconId: "I0072", label: "", functionStatus: ItemStatus.Active, toggleCall: (bool status) => { MaximizeBrowser(status); }, positionInCanvas: _maximizeTogglePosition,
                callbackOnToggle: (toggleinfo) => { toggleinfo._Toggle.group = _topButtonsPanel.GetComponent<ToggleGroup>(); }, secondarySpriteId: "I0072");
        }

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _closeButtonPosition.parent, iconId: "I0120", label: "", functionStatus: ItemStatus.Active, buttonCall: () => { CloseBrowser(); }, positionInCanvas: _closeButtonPosition);

        // On phones each favorites link cell spans the panel width minus 40 at a height of 50; on
        // desktop and tablet the top bar gets a WindowDragger bound to the main canvas and this
        // panel.
        if (AppManager.Instance._IsPhone)
        {
            _linkButtonsHolder.GetComponent<GridLayoutGroup>().cellSize = new Vector2(_rectTransform.sizeDelta.x - 40, 50f);
        }
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _topButtonsPanel.AddComponent<WindowDragger>().Initialize(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>(), GetComponent<RectTransform>(), true);
        }
    }



    public void OpenWebView(bool status)
    {
        webViewManagerHolder.SetActive(status);
    }

    /// <summary>
    /// false hides the holder and loads currentURL into the hidden view.
    /// </summary>
    public void OpenWebViewAndLoadHelp(bool status)
    {
        webViewManagerHolder.SetActive(status);
        var url = status ? HELP_URL : currentURL;
        mainWebViewPrefab.WebView.LoadUrl(url);
    }

    /// <summary>
    /// Inverted: status true hides the block panel, false shows it.
    /// </summary>
    public void BlockWebView(bool status)
    {
        blockPanel.SetActive(!status);
    }

    bool _minimized;

    /// <summary>
    /// Collapses to a 60-unit strip or restores 630 units of height; width is 900 except on phones,
    /// where it is canvas width minus 100, for example 1080 gives 980. Only the size changes, not
    /// anchors or position.
    /// </summary>
    void MinimizeBrowser(bool state)
    {
        _minimized = state;
        if (state)//MINIMIZE
        {
            if (AppManager.Instance._IsPhone)
            {
                _rectTransform.sizeDelta = new Vector2(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>().sizeDelta.x - 100, 60f);
            }
            else
            {
                _rectTransform.sizeDelta = new Vector2(900f, 60f);
            }
        }
        else//MAXIMIZE
        {
            if (AppManager.Instance._IsPhone)
            {
                _rectTransform.sizeDelta = new Vector2(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>().sizeDelta.x - 100, 630f);
            }
            else
            {
                _rectTransform.sizeDelta = new Vector2(900f, 630f);
            }
        }
    }

    /// <summary>
    /// Maximizing stretches the anchors over the parent with zero sizeDelta so the panel fills it;
    /// restoring centers the anchors and applies the full, unminimized size. In both cases
    /// localPosition is reset to zero.
    /// </summary>
    void MaximizeBrowser(bool state)
    {
        if (state)//MAXIMIZE
        {
            _rectTransform.anchorMin = Vector2.zero;
            _rectTransform.anchorMax = Vector2.one;
            _rectTransform.sizeDelta = Vector2.zero;
        }
        else //MINIMIZE
        {
            _rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            if (AppManager.Instance._IsPhone)
            {
                _rectTransform.sizeDelta = new Vector2(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>().sizeDelta.x - 100, 630f);
            }
            else
            {
                _rectTransform.sizeDelta = new Vector2(900f, 630f);
            }
        }
        _rectTransform.localPosition = Vector2.zero;
    }

    /// <summary>
    /// Closing is handed to the tools menu's web toggle; setting isOn fires that toggle's listeners
    /// when the value changes.
    /// </summary>
    void CloseBrowser()
    {
        ModelUIManager.s_Instance.ToolsUIManager._WebToggle.isOn = false;
    }
    /// <summary>
    /// Waits for the main view, then loads NewURL unless no main view is assigned or NewURL already
    /// equals currentURL; currentURL is set right after the load request, before UrlChanged reports
    /// it.
    /// </summary>
    [ContextMenu("Load URL")]
    public async void URLListener(string NewURL)
    {
        if (mainWebViewPrefab && NewURL != currentURL)
        {
            await mainWebViewPrefab.WaitUntilInitialized();
            Tester.Log(NewURL);
            mainWebViewPrefab.WebView.LoadUrl(NewURL);
            currentURL = NewURL;
        }
    }

}
