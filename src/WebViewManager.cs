/*
 * Keeps one shared manager that spawns in-app web browser panels, tracks them in a list, and
 * stores the user's favorite links as an XML file. InitializeFeature must run first: it creates
 * both lists, loads the saved favorites and takes the parent transform for desktop and tablet
 * panels from its parameters. SetWebViewStatus is the switch for the Web tool: turning it on
 * instantiates a platform-specific prefab and marks the tool in use, while turning it off destroys
 * every tracked panel and releases the tool. Every change to the favorites rewrites the whole file
 * at once. A constant HTML page supplies a search bar whose script exchanges string messages with
 * the host.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class WebViewManager : MonoBehaviour, IFeature<WebViewManager>
{
    /// <summary>
    /// Set by the first Awake to run and read through Instance.
    /// </summary>
    static WebViewManager instance;

    /// <summary>
    /// One prefab for each branch in CreateWebViewBrowser; the VR prefab is the fallback when no
    /// desktop, tablet or phone flag is set.
    /// </summary>
    [SerializeField] GameObject webViewControllerPrefab;
    [SerializeField] GameObject webViewControllerPrefabVR;
    [SerializeField] GameObject webViewControllerPrefabMobile;
    [SerializeField] GameObject webViewControllerPrefabTablet;

    /// <summary>
    /// Static, so every instance shares it; it is assigned in InitializeFeature and used as the
    /// parent only for desktop and tablet panels.
    /// </summary>
    public static Transform _ParentCanvasOfWebViews;

    /// <summary>
    /// In-memory copy of the saved favorites; it may hold duplicates, because adding a link does
    /// not check for them.
    /// </summary>
    List<string> _favoriteLinks;

    /// <summary>
    /// Panels created here and not yet destroyed; CreateWebViewBrowser adds entries and the two
    /// destroy methods drop them.
    /// </summary>
    public List<WebViewController> webViewControllers;

    public static WebViewManager Instance
    {
        get
        {
            return instance;
        }
    }
    void Awake()
    {
        // Only the first instance claims the static slot; a later instance keeps running, but
        // Instance still returns the first.
        if (instance == null)
        {
            instance = this;
        }
    }
    public IEnumerator InitializeFeature(System.Action<WebViewManager> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null, object[] parameters = null)
    {
        // Created empty before loading, so a missing file leaves an empty list, which
        // LoadFavoriteLinks then writes out as a new file.
        _favoriteLinks = new List<string>();
        LoadFavoriteLinks();

        webViewControllers = new List<WebViewController>();
        // The caller must pass a Transform as the first parameter; a null array or a value of
        // another type throws here, after the favorites have already been loaded.
        _ParentCanvasOfWebViews = (Transform)parameters[0];
        // Waits one frame before the coroutine finishes.
        yield return null;
    }

    /// <summary>
    /// Finishes on its first step without destroying panels or calling any callback.
    /// </summary>
    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        yield break;
    }

    public void IterateLinks(System.Action<string, int> actionOnLink)
    {
        // Passes each link together with its position, so a caller can build one row per entry; a
        // null action makes the loop do nothing.
        for (int i = 0; i < _favoriteLinks.Count; i++)
        {
            if (actionOnLink != null)
            {
                actionOnLink(_favoriteLinks[i], i);
            }
        }
    }

    public void CreateWebViewBrowser()
    {
        GameObject webViewCont;
        // The flags are checked in the order desktop, tablet, phone, so a device flagged as more
        // than one gets the prefab of the first match.
        if(AppManager.Instance._IsDesktop)
        {
            webViewCont = Instantiate(webViewControllerPrefab, _ParentCanvasOfWebViews);
            webViewCont.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        else if (AppManager.Instance._IsTablet)
        {
            webViewCont = Instantiate(webViewControllerPrefabTablet, _ParentCanvasOfWebViews);
            webViewCont.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        else if (AppManager.Instance._IsPhone)
        {
            // Phone panels go under the model canvas rather than the shared parent and are sized
            // from that canvas: on a canvas 1080 wide, the panel becomes 980 by 630.
            webViewCont = Instantiate(webViewControllerPrefabMobile, ModelUIManager.s_Instance._Canvas.transform);
            webViewCont.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            webViewCont.GetComponent<RectTransform>().sizeDelta = new Vector2(ModelUIManager.s_Instance._Canvas.GetComponent<RectTransform>().sizeDelta.x - 100, 630);
        }
        else
        {
            // The VR panel keeps the prefab's own position and size.
            webViewCont = Instantiate(webViewControllerPrefabVR, ModelUIManager.s_Instance._Canvas.transform);
        }

        // Each prefab must carry a WebViewController on its root; this list is what later lets all
        // panels be destroyed together.
        webViewControllers.Add(webViewCont.GetComponent<WebViewController>());
    }
    public void DestroyWebViewBrowsers()
    {
        // Unity's Destroy takes effect at the end of the frame, and the list is cleared only after
        // the loop, because removing entries during a foreach would throw.
        foreach (WebViewController webViewController in webViewControllers)
        {
            Destroy(webViewController.gameObject);
        }
        webViewControllers.Clear();
    }
    public void DeleteWebViewBrowser(WebViewController webViewController)
    {
        // Removes the panel from tracking first, so the list never holds a panel that is already
        // scheduled for destruction.
        webViewControllers.Remove(webViewController);
        Destroy(webViewController.gameObject);
    }
    public void AddFavoriteLink(string link)
    {
        // Adding the same link twice stores it twice, and each call rewrites the whole file.
        _favoriteLinks.Add(link);
        SaveFavoriteLinks();
    }
    public void RemoveFavoriteLink(string link)
    {
        // List.Remove drops only the first match, so a link added twice is still a favorite after
        // one removal.
        _favoriteLinks.Remove(link);
        SaveFavoriteLinks();
    }
    public bool LinkIsFavorite(string link)
    {
        // Exact, case-sensitive string match against the stored links.
        return _favoriteLinks.Contains(link);
    }
    public void LoadFavoriteLinks()
    {
        try
        {
            // Reads the links file under the user path; with DTDs prohibited and no resolver, a
            // document containing a DTD raises an XmlException, which is not caught here.
            var serializer = new XmlSerializer(typeof(FavoriteLinks));
            FavoriteLinks tempLinks = null;
            using (var stream = File.OpenRead(AppManager.Instance._UserPath + "/links"))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                tempLinks = serializer.Deserialize(reader) as FavoriteLinks;
            }
            // A root of another type gives null from the cast, and then the empty list created at
            // initialization stays in place.
            if (tempLinks != null)
            {
                _favoriteLinks = tempLinks.Links;
            }
        }
        catch (FileNotFoundException)
        {
            // Writes the current, empty list so the file exists on the next run; only a missing
            // file is handled, and a missing directory or malformed XML still propagates.
            SaveFavoriteLinks();
        }
    }
    public void SaveFavoriteLinks()
    {
        var serializer = new XmlSerializer(typeof(FavoriteLinks));
        FavoriteLinks favoriteLinks = new FavoriteLinks();
        // Wraps the live list rather than a copy, so the file records the list exactly as it
        // stands at the moment of the call.
        favoriteLinks.Links = _favoriteLinks;
        // FileMode.Create truncates any existing file, so each save replaces the previous content
        // entirely.
        using (var stream = File.Open(AppManager.Instance._UserPath + "/links", FileMode.Create))
        {
            serializer.Serialize(stream, favoriteLinks);
        }
    }
    public void SetWebViewStatus(bool status)
    {
        if (status)
        {
            // Each call with true adds another panel; earlier panels are not replaced.
            CreateWebViewBrowser();
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(ToolsIds.Web);
        }
        else
        {
            // Closing removes every tracked panel, not only the most recent one.
            DestroyWebViewBrowsers();
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(ToolsIds.Web);
        }
    }
    /// <summary>
    /// Page for a search bar. Its script starts listening once the host's message bridge exists,
    /// either at once or on the vuplexready event, and then posts CONTROLS_INITIALIZED. A JSON
    /// message of type SET_BUTTONS enables or disables the back and forward buttons. On form
    /// submit, the script cancels the page navigation and posts QUERRY_ followed by the typed
    /// query. Single quotes are used for the HTML attributes, so the verbatim C# string needs no
    /// escaping.
    /// </summary>
    public const string CONTROLS_HTML = @"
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
                            <button id='back-button' disabled='true' onclick='vuplex.postMessage(''GO_BACK'')'></button>
                            <button id='forward-button' disabled='true' onclick='vuplex.postMessage(''GO_FORWARD'')'></button>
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
        ";
}
