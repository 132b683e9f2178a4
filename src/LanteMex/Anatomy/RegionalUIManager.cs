/*
 * Builds and runs the panel where the user picks an anatomy region. InitializeFeature loads an
 * addressable XML that maps region names to thumbnail addresses. It groups the region XML assets
 * into categories and creates one toggle per category, plus favorites and merge toggles. Turning a
 * toggle on fills the panel with item buttons, each with an async-loaded thumbnail and a favorite
 * badge; clicking one asks the regional manager to load that region and, when online, sends a mode
 * action. The button list and sprite handles are released together by DestroyRegionalButtons, and
 * DestroyFeature ends the singleton.
 */
using Languages;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System.Linq;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// RegionalUIManager handles the user interface for regional buttons.
    /// </summary>
    public class RegionalUIManager : IFeature
    {
        /// <summary>
        /// Lazily created singleton. DestroyFeature sets it back to null, so the next access builds
        /// a new manager with empty maps and lists.
        /// </summary>
        private static RegionalUIManager _instance;
        public static RegionalUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RegionalUIManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Scene panel that holds the buttons, toggles and layout references; it is assigned at the
        /// start of InitializeFeature, which must run before any other method that touches it.
        /// </summary>
        private RegionalPanel _regionalPanel;
        /// <summary>
        /// Header text shown only in VR; it stays null elsewhere, which makes SetLabelVR do
        /// nothing.
        /// </summary>
        private Text _vrTextLabel;

        //All Regional XML
        private Dictionary<string, List<TextAsset>> _regionalCategories = new Dictionary<string, List<TextAsset>>();
        //Only first Level so No path Overlaps
        private Dictionary<string, AddressableItem> _regionalThumbnailsAddressables = new Dictionary<string, AddressableItem>();
        /// <summary>
        /// Every item button created since the last DestroyRegionalButtons call; a non-empty list
        /// makes the single-argument CreateRegionalButtons return without creating anything.
        /// </summary>
        private List<GameObject> _currentRegionalButtons = new List<GameObject>();
        /// <summary>
        /// Running slide coroutines, kept so a new open or close request can stop the previous
        /// animation first.
        /// </summary>
        private Coroutine _panelCoroutine;
        private Coroutine _arrowCoroutine;
        public Action _OnThumbnailsCreated;
        public Action _OnThumbnailsDestroyed;
        public List<GameObject> _CurrentRegionalButtons => _currentRegionalButtons;
        /// <summary>
        /// Collects the info component of every toggle, button and label created here, including
        /// favorite badges and item buttons.
        /// </summary>
        public List<UIInfoBase> _RegionalColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Minimize toggle, created only outside VR; SelectedRegionalMobile turns it off to hide
        /// the panel.
        /// </summary>
        private Toggle _minizeRegionalToggle;
        /// <summary>
        /// Thumbnail sprite handles keyed by region asset name, released and cleared in
        /// DestroyRegionalButtons.
        /// </summary>
        private Dictionary<string, AsyncOperationHandle<Sprite>> _currentHandleSprites = new Dictionary<string, AsyncOperationHandle<Sprite>>();
        /// <summary>
        /// VR button holders; index 0 is always the panel's own holder, and any extra holders are
        /// instantiated when earlier ones fill up.
        /// </summary>
        private List<Transform> _VrRegionalPanels = new List<Transform>();
        public Action _ResetRegionalUI;
        private MenuToggleInfo _mergeToggle;
        private Toggle _initializesystemtoggle;
        /// <summary>
        /// Handle of the thumbnail map XML, released in DestroyFeature.
        /// </summary>
        private AsyncOperationHandle<TextAsset> _regionalXmlHandle;
        /// <summary>
        /// Constructor for RegionalUIManager.
        /// </summary>
        private RegionalUIManager()
        {
        }

        /// <summary>
        /// Initializes the RegionalUIManager. Sets panel properties and handles initial state.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            _regionalPanel = AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._RegionalPanel;
            // Seeds the VR holder list with the built-in holder so GetRegionalPanel always has a
            // first candidate.
            _VrRegionalPanels.Add(_regionalPanel._RegionalButtonHolder.transform);
            InitializeMainUI();

            if (AppManager.Instance._IsPhone)
            {
                // Only phones subscribe, so opening a region there collapses the panel;
                // DestroyFeature removes the same subscription.
                AnatomyModuleManager.Instance.RegionalManager.OpenRegionalMobile += SelectedRegionalMobile;
            }

            // Each holder path has the form "key;address". The key is the region asset name that
            // EnableRegionalButtons later looks up, and the address is where its thumbnail is
            // loaded from.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Icons/RegionalThumbnails.xml", (AsyncOperationHandle<TextAsset> handle) =>
            {
                _regionalXmlHandle = handle;
                LoadDataFromXml xmlLoader = new LoadDataFromXml();
                xmlLoader.LoadXMLFromString(handle.Result.text);
                foreach (string holderPath in xmlLoader.HolderPaths)
                {
                    string[] parts = holderPath.Split(';');
                    // A duplicate key makes Add throw, and so does a line without a ';' because
                    // parts[1] is out of range; either way the line is logged and skipped while
                    // the rest still load.
                    try
                    {
                        _regionalThumbnailsAddressables.Add(parts[0], new AddressableItem(parts[0], parts[1]));
                    }
                    catch
                    {
                        Tester.PrintString("AddressablesAnimationsPath.xml" + holderPath + " failed", "white");
                    }
                }
            });

            foreach (TextAsset regionalXml in AnatomyModuleManager.Instance.RegionalManager.__RegionalXmlFilesDictionary.Values)
            {
                // Category IDs are "S" plus the first two characters of the asset name, so an
                // asset named "01Arm" lands in "S01"; names shorter than two characters make
                // Substring throw.
                string categoryID = "S" + regionalXml.name.Substring(0, 2);
                if (!_regionalCategories.ContainsKey(categoryID))
                {
                    _regionalCategories.Add(categoryID, new List<TextAsset>());
                }
                _regionalCategories[categoryID].Add(regionalXml);
            }

            // The panel stays active while toggles and the first buttons are built, and is hidden
            // again after the end of the frame.
            _regionalPanel.SetPanelActive(true, false);

            foreach (string system in AnatomyModuleManager.Instance.AnatomyDataManager._SystemInfos.Keys)
            {
                // Systems with no region assets get no toggle.
                if (!_regionalCategories.ContainsKey(system))
                {
                    continue;
                }

                // Copied into a local so each toggle's lambdas keep their own system ID.
                string systemID = system;
                // Expects a FunctionData entry for every system that has regions; in VR the label
                // is computed but the toggle gets an empty label.
                string systemLabel = AppManager.Instance._UIData._SystemFunctions.Find((FunctionData x) => x._FunctionID == systemID)._Label;

                AppUIManager.Instance.CreateMenuToggle(
                AppManager.Instance._UIData._MenuTogglePrefab,
                _regionalPanel._RegionalSystemToggleHolder.transform,
                "I" + systemID,
                AppManager.Instance._IsVR ? "" : systemLabel,
                AnatomyModuleManager.Instance.SystemIsAvailable(systemID) ? ItemStatus.Active : ItemStatus.Inactive,
                (bool status) =>
                {
                    // Every press scrolls the list back to the top before the button set changes.
                    _regionalPanel._RegionalButtonScrollview.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
                    if (AppManager.Instance._IsVR)
                    {
                        SetLabelVR("MM0005", systemID);
                    }
                    if (status)
                    {
                        // Inside a toggle group, the toggle turning off runs
                        // DestroyRegionalButtons, so the list is empty when the newly selected
                        // toggle creates its buttons.
                        CreateRegionalButtons(systemID);
                        return;
                    }
                    DestroyRegionalButtons();
                },
                _regionalPanel._RegionalCategoryRect,
                (MenuToggleInfo toggleinfo) =>
                {
                    toggleinfo._Toggle.group = CanvasUIReferencesHolder.s_Instance._RegionalPanel._RegionalSystemToggleHolder.GetComponent<ToggleGroup>();
                    // Only S01 starts on, matching the S01 buttons created at the end of
                    // initialization; its toggle is kept so ResetRegionalUI can select it again.
                    toggleinfo._Toggle.isOn = systemID == "S01";
                    if (systemID == "S01")
                    {
                        _initializesystemtoggle = toggleinfo._Toggle;
                    }
                    _RegionalColoredElements.Add(toggleinfo);
                });
            }

            // Favorites toggle, moved to the first position in the row by SetAsFirstSibling.
            AppUIManager.Instance.CreateMenuToggle(
            AppManager.Instance._UIData._MenuTogglePrefab,
            _regionalPanel._RegionalSystemToggleHolder.transform,
            FavoritesID,
            "",
            ItemStatus.Active,
            (bool status) =>
            {
                Tester.PrintString("SHOW FAVOURITES " + status, "white");
                if (status)
                {
                    if (AppManager.Instance._IsVR)
                    {
                        SetLabelVR("MM0005", FavoritesLabelID);
                    }
                    // Existing buttons are destroyed first because the two-argument
                    // CreateRegionalButtons overload appends without checking.
                    DestroyRegionalButtons();
                    foreach (string favorite in AnatomyModuleManager.Instance.RegionalManager._ReadFavorites)
                    {
                        // The category is rebuilt from the favorite's name in the same way as at
                        // load, so favorite "02Leg" searches category "S02".
                        CreateRegionalButtons("S" + favorite.Substring(0, 2), favorite);
                    }
                }
                else
                {
                    DestroyRegionalButtons();
                }
            },
            _regionalPanel._RegionalCategoryRect,
            (MenuToggleInfo toggleinfo) =>
            {
                toggleinfo._Toggle.group = _regionalPanel._RegionalSystemToggleHolder.GetComponent<ToggleGroup>();
                _RegionalColoredElements.Add(toggleinfo);
            }).transform.SetAsFirstSibling();

            AppUIManager.Instance.CreateMenuToggle(
            AppManager.Instance._UIData._MenuTogglePrefab,
            _regionalPanel._RegionalSystemToggleHolder.transform,
            "I0070",
            AppManager.Instance._IsVR ? "" : "MM0413",
            ItemStatus.Active,
            (bool status) =>
            {
                // Spawn mode is always set locally; only when the network check passes is the new
                // state also sent as mode action 800 with an increasing order counter.
                AnatomyModuleManager.Instance.RegionalManager.SetRegionalSpawnMode(status);
                if (!NetworkManager.Instance.CheckNet(false))
                {
                    return;
                }
                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    { "RegionalMerge", status },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke(800, data, null);
            },
            _regionalPanel._RegionalCategoryRect,
            (MenuToggleInfo toggleInfo) =>
            {
                _RegionalColoredElements.Add(toggleInfo);
                _mergeToggle = toggleInfo;
            });

            // Requires a "S01" category, otherwise the dictionary lookup throws.
            CreateRegionalButtons("S01");
            _ResetRegionalUI = ResetRegionalUI;
            yield return new WaitForEndOfFrame();
            _regionalPanel.SetPanelActive(false, false);
        }

        /// <summary>
        /// Puts the merge toggle back to off without running its handler, then selects the S01
        /// toggle; setting isOn only raises its handler if it was off.
        /// </summary>
        private void ResetRegionalUI()
        {
            _mergeToggle.SetIsOnWithoutNotify(false);
            _initializesystemtoggle.isOn = true;
        }

        /// <summary>
        /// Sizes the panel for the scrollbar outside phones and adds the close control: a minimize
        /// arrow toggle outside VR, or a header label and close button in VR.
        /// </summary>
        private void InitializeMainUI()
        {
            if (!AppManager.Instance._IsPhone)
            {
                RectTransform rectTransform = _regionalPanel.GetComponent<RectTransform>();
                // Widens both the panel and its scroll view by the scrollbar width, so the
                // scrollbar takes extra space instead of covering buttons.
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, rectTransform.sizeDelta.y);

                RectTransform contentRect = _regionalPanel._RegionalButtonScrollview.GetComponent<RectTransform>();
                contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, contentRect.sizeDelta.y);
            }
            if (!AppManager.Instance._IsVR && !AppManager.Instance._IsPhone)
            {
                // On desktop the holder is padded on the right and the close toggle background
                // moves left by the same width.
                _regionalPanel._RegionalButtonHolder.GetComponent<LayoutGroup>().padding.right += (int)AppManager.Instance._UIData._ScrollbarWidth;
                RectTransform regionalRootRect = _regionalPanel._CloseRegionalToggleBackground;
                regionalRootRect.anchoredPosition -= new Vector2(AppManager.Instance._UIData._ScrollbarWidth, 0);
            }

            if (!AppManager.Instance._IsPhone)
            {
                RectTransform scrollbarRect = _regionalPanel._RegionalScrollbar.GetComponent<RectTransform>();
                scrollbarRect.sizeDelta = new Vector2(AppManager.Instance._UIData._ScrollbarWidth, scrollbarRect.sizeDelta.y);
                // The scrollbar's bottom and top edges are inset by the holder's layout padding so
                // it lines up with the button area.
                scrollbarRect.offsetMin = new Vector2(scrollbarRect.offsetMin.x, _regionalPanel._RegionalButtonHolder.GetComponent<LayoutGroup>().padding.bottom);
                scrollbarRect.offsetMax = new Vector2(scrollbarRect.offsetMax.x, -_regionalPanel._RegionalButtonHolder.GetComponent<LayoutGroup>().padding.top);
            }

            if (!AppManager.Instance._IsVR)
            {
                System.Action<MenuToggleInfo> onCreated = (MenuToggleInfo toggleInfo) =>
                {
                    // The minimize toggle starts on, meaning the panel is shown.
                    toggleInfo._Toggle.isOn = true;
                    _minizeRegionalToggle = toggleInfo._Toggle;

                    toggleInfo._Toggle.onValueChanged.AddListener(delegate (bool boolValue)
                    {
                        // A negative x scale mirrors the arrow icon when the panel is collapsed.
                        toggleInfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? 1 : -1, 1, 1);
                    });

                    _RegionalColoredElements.Add(toggleInfo);
                };

                RectTransform footerPosition = AppUIManager.Instance.CreateIconToggle(
                AppManager.Instance._UIData._MenuTogglePrefab,
                _regionalPanel._CloseRegionalTogglePosition.parent,
                "I0004",
                "",
                ItemStatus.Active,
                (bool status) => { HandlePanelStatus(status); },
                _regionalPanel._CloseRegionalTogglePosition,
                onCreated).GetComponent<RectTransform>();
                // A centered pivot makes the mirroring flip the arrow in place.
                footerPosition.SetPivot(new Vector2(0.5f, 0.5f));
            }
            else
            {
                AppUIManager.Instance.CreateTextLabel(
                AppManager.Instance._UIData._LabelPrefab,
                _regionalPanel._Header.parent,
                "Regional",
                AppManager.Instance._UIData._HeaderTextSettings,
                    _regionalPanel._Header,
                    "MM0005",
                    (ItemTextInfo text) =>
                    {
                        _vrTextLabel = text._LabelText;
                    }
                );

                AppUIManager.Instance.CreateMenuButton(
                AppManager.Instance._UIData._MenuButtonPrefab,
                _regionalPanel._CloseRegionalTogglePosition.parent,
                "I0005",
                "",
                ItemStatus.Active,
                () =>
                {
                    // Closing in VR also turns off the Regional entry in the left panel toggles
                    // and returns to the main menu.
                    AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Regional.ToString()].isOn = false;
                    CanvasUIReferencesHolder.s_Instance._RegionalPanel.ClosePanel();
                    CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel();
                },
                _regionalPanel._CloseRegionalTogglePosition,
                (MenuButtonInfo itemInfo) =>
                {
                    _RegionalColoredElements.Add(itemInfo);
                }
                );

            }
        }

        /// <summary>
        /// Collapses the panel by turning the minimize toggle off, which runs
        /// HandlePanelStatus(false); in VR the toggle is never created, so nothing happens.
        /// </summary>
        private void SelectedRegionalMobile()
        {
            if (_minizeRegionalToggle != null)
            {
                _minizeRegionalToggle.isOn = false;
            }
        }

        /// <summary>
        /// Writes the VR header as the translated panel title, followed by " - " and the system
        /// label when one is found; e.g. ("MM0005", "S01") gives the translation of MM0005, then "
        /// - ", then the translation of S01's label.
        /// </summary>
        private void SetLabelVR(string regionalLabelID, string systemID)
        {
            if (_vrTextLabel == null) { return; }

            string systemLabel = "";
            foreach (FunctionData functionData in AppManager.Instance._UIData._SystemFunctions)
            {
                if (functionData._FunctionID == systemID)
                {
                    systemLabel = functionData._Label;
                    break;
                }
            }

            // No label is found for the favorites ID, so that case shows the title plus the
            // translated favorites text; any other unknown ID shows the title alone.
            if (string.IsNullOrEmpty(systemLabel))
            {
                _vrTextLabel.text = ((systemID == FavoritesLabelID) ? Languages.LanguagesController.Instance.ReturnTranslationofId(regionalLabelID) + " - " + Languages.LanguagesController.Instance.ReturnTranslationofId(systemID) : Languages.LanguagesController.Instance.ReturnTranslationofId(regionalLabelID));
                return;
            }

            _vrTextLabel.text = Languages.LanguagesController.Instance.ReturnTranslationofId(regionalLabelID) + " - " + Languages.LanguagesController.Instance.ReturnTranslationofId(systemLabel);
        }

        #region MainPanelToggle

        /// <summary>
        /// Stops any running animations before starting new ones, so quick repeated clicks don't
        /// make two lerps fight over the same position.
        /// </summary>
        private void HandlePanelStatus(bool status)
        {
            if (_panelCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_panelCoroutine);
            }

            if (_arrowCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_arrowCoroutine);
            }

            _panelCoroutine = CoroutineInvoker.Instance.StartCoroutine(TogglePanelStatus(status));
            //Manage the Arrow Back  if hide
            if (AppManager.Instance._IsPhone)
            {
                _arrowCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowStatus(status));
            }
        }

        /// <summary>
        /// Slides the panel horizontally over 0.4 s: with width 300, opening moves
        /// anchoredPosition.x from 300 to 0 and closing from 0 to 300. Outside phones it then
        /// animates the arrow background's pixelsPerUnitMultiplier between 2.5 (closed) and 5
        /// (open) over 1.2 s.
        /// </summary>
        private IEnumerator TogglePanelStatus(bool status)
        {
            RectTransform regionalPanelRect = _regionalPanel.GetComponent<RectTransform>();
            Image arrowBackground = _regionalPanel._CloseRegionalTogglePosition.parent.GetComponent<Image>();
            yield return LerpFunctions.LerpFloat(!status ? 0f : regionalPanelRect.rect.width, !status ? regionalPanelRect.rect.width : 0f, 0.4f, delegate (float floatValue)
            {
                regionalPanelRect.anchoredPosition = new Vector3(floatValue, regionalPanelRect.anchoredPosition.y);
            });

            if (!AppManager.Instance._IsPhone)
            {
                yield return LerpFunctions.LerpFloat(status ? 2.5f : 5, status ? 5 : 2.5f, 1.2f, delegate (float floatValue)
                {
                    arrowBackground.pixelsPerUnitMultiplier = floatValue;
                });
            }
        }

        /// <summary>
        /// Moves the arrow from its current x to -w/2 when open or -(w/2 + panel width) when
        /// closed; with arrow width 60 and panel 300 the targets are -30 and -330. Starting from
        /// the current x lets an interrupted slide continue smoothly.
        /// </summary>
        private IEnumerator ToggleArrowStatus(bool status)
        {
            RectTransform arrowRootRect = _regionalPanel._CloseRegionalToggleBackground;
            RectTransform panelRect = _regionalPanel.GetComponent<RectTransform>();
            float anchor = status ? -arrowRootRect.sizeDelta.x / 2 : -(arrowRootRect.sizeDelta.x / 2 + panelRect.rect.width);
            yield return LerpFunctions.LerpFloat(arrowRootRect.anchoredPosition.x, anchor, 0.4f, delegate (float floatValue)
            {
                arrowRootRect.anchoredPosition = new Vector3(floatValue, arrowRootRect.anchoredPosition.y);
            });


        }
        #endregion
        /// <summary>
        /// Undoes initialization: it removes the phone subscription, releases the thumbnail map and
        /// all button sprites, clears both maps and drops the singleton.
        /// </summary>
        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            if (AppManager.Instance._IsPhone)
            {
                AnatomyModuleManager.Instance.RegionalManager.OpenRegionalMobile -= SelectedRegionalMobile;
            }
            Addressables.Release(_regionalXmlHandle);
            DestroyRegionalButtons();
            _ResetRegionalUI = null;
            _regionalThumbnailsAddressables.Clear();
            _regionalCategories.Clear();
            _instance = null;
            yield return null;
        }

        #region Buttons Management
        /// <summary>
        /// Creates regional buttons based on the specified category ID.
        /// </summary>
        public void CreateRegionalButtons(string categoryID)
        {
            // Returns while buttons from an earlier selection still exist.
            if (_currentRegionalButtons.Count > 0)
            {
                return;
            }

            _regionalPanel._RegionalButtonScrollview.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_regionalPanel._RegionalButtonHolder.GetComponent<RectTransform>());
            // The item position rect takes the grid's cell size and is passed to every item button
            // created for this category.
            _regionalPanel._RegionalItemPosition.sizeDelta = _regionalPanel._RegionalButtonHolder.GetComponent<GridLayoutGroup>().cellSize;
            // An ID with no category throws KeyNotFoundException.
            foreach (TextAsset xml in _regionalCategories[categoryID])
            {
                EnableRegionalButtons(categoryID, xml);
            }
            _OnThumbnailsCreated?.Invoke();
        }
        /// <summary>
        /// Creates a regional button for a specific ID within a category.
        /// </summary>
        public void CreateRegionalButtons(string categoryID, string id)
        {
            _regionalPanel._RegionalItemPosition.sizeDelta = _regionalPanel._RegionalButtonHolder.GetComponent<GridLayoutGroup>().cellSize;
            foreach (TextAsset xml in _regionalCategories[categoryID])
            {
                if (xml.name == id)
                {
                    EnableRegionalButtons(categoryID, xml);
                }
            }
            _OnThumbnailsCreated?.Invoke();
        }

        private const int MaxChildrenPerPanel = 15;
        private const string FavoritesID = "I0020";
        private const string FavoritesLabelID = "MM0011";

        /// <summary>
        /// Outside VR, all buttons share one holder. In VR it returns the first holder with fewer
        /// than 15 children. When the last holder is full, a new one is instantiated and the scan
        /// restarts: with [A full], pass one adds B and pass two returns B. After 31 passes without
        /// a result it logs an error and falls back to the main holder.
        /// </summary>
        private Transform GetRegionalPanel()
        {
            if (!AppManager.Instance._IsVR)
            {
                return _regionalPanel._RegionalButtonHolder.transform;
            }

            int safeCounter = 0;

            do
            {
                safeCounter++;

                // Recorremos todos los paneles existentes
                for (int i = 0; i < _VrRegionalPanels.Count; i++)
                {
                    Transform currentPanel = _VrRegionalPanels[i];

                    // Si este panel tiene menos de 15 hijos
                    if (currentPanel.childCount < MaxChildrenPerPanel)
                    {
                        return currentPanel;
                    }

                    // Caso crítico: Es el último panel de la lista y está lleno.
                    // Necesitamos crear uno nuevo para que el próximo bucle lo pueda usar.
                    if (_VrRegionalPanels.Count <= i + 1)
                    {
                        _VrRegionalPanels.Add(
                            Object.Instantiate(_regionalPanel._RegionalButtonHolderPrefab, _regionalPanel._RegionalButtonHolder.transform.parent).transform);
                        break;
                    }
                }
            }
            while (safeCounter <= 30);

            Debug.LogError("Failed To Create Regional Panels, Braking While Loop.");
            return _regionalPanel._RegionalButtonHolder.transform;
        }
        /// <summary>
        /// Destroys every extra VR holder but keeps index 0, then rebuilds the list with only the
        /// built-in holder.
        /// </summary>
        private void ClearRegionalPanels()
        {
            for (int i = 1; i < _VrRegionalPanels.Count; i++)
            {
                Object.Destroy(_VrRegionalPanels[i].gameObject);
            }
            _VrRegionalPanels.Clear();
            _VrRegionalPanels.Add(_regionalPanel._RegionalButtonHolder.transform);
        }

        /// <summary>
        /// Enables regional buttons, setting their initial state.
        /// </summary>
        /// <param name="categoryID">The category ID for the regional buttons.</param>
        /// <param name="xml">The XML asset associated with the regional button.</param>
        public void EnableRegionalButtons(string categoryID, TextAsset xml)
        {
            // Creates one item button with ID "R" plus the asset name, loads its thumbnail,
            // registers it for destruction and adds a favorite badge toggle.
            TextAsset textAsset = xml;

            GameObject regionalButton = AppUIManager.Instance.CreateItemButton(
                AppManager.Instance._UIData._ItemButtonPrefab,
                GetRegionalPanel(),
                "",
                "R" + xml.name, () =>
                {
                    // Without merge, the current system selection and isolate mode are cleared
                    // before the region replaces the model; with merge they stay.
                    if (!AnatomyModuleManager.Instance.RegionalManager.IsMergeOn())
                    {
                        AnatomyModuleManager.Instance.ModelUIManager.SystemsUIManager.UnSelectSystemButtons();
                        AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager._IsolateToggleStatus?.Invoke(false, "");
                    }
                    // The loading screen stays up until EnableRegional's completion callback hides
                    // it and refreshes the spawner's artifacts.
                    AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.RegionalManager.EnableRegional(textAsset, () =>
                    {
                        AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                        Spawner.s_Instance.ManageArtifacts(true);
                    }, null);
                    // Raised on every click; on phones this collapses the panel through
                    // SelectedRegionalMobile.
                    AnatomyModuleManager.Instance.RegionalManager.OpenRegionalMobile?.Invoke();
                    if (!NetworkManager.Instance.CheckNet(false))
                    {
                        return;
                    }
                    Dictionary<string, object> data = new Dictionary<string, object>()
                    {
                        { "XmlName", xml.name },
                        { "CategoryID", categoryID },
                        { "Merged", AnatomyModuleManager.Instance.RegionalManager.IsMergeOn() },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    // Non-merged loads send code 100 and reset the counter. Merged loads send 100
                    // plus a counter that wraps at 100: from 98 the next codes are 199, then 100.
                    if (!AnatomyModuleManager.Instance.RegionalManager.IsMergeOn())
                    {
                        NetworkManager.OnModeAction?.Invoke(100, data, null);
                        NetworkManager.RegionalMergeCounter = 0;
                        return;
                    }
                    NetworkManager.RegionalMergeCounter++;
                    if (NetworkManager.RegionalMergeCounter == 100)
                    {
                        NetworkManager.RegionalMergeCounter = 0;
                    }
                    NetworkManager.OnModeAction?.Invoke(100 + NetworkManager.RegionalMergeCounter, data, null);
                }, _regionalPanel._RegionalItemPosition, (ItemButtonInfo itembuttoninfo) =>
                {
                    _RegionalColoredElements.Add(itembuttoninfo);
                });

            // The asset name must be a key in the thumbnail map. If the button is gone when the
            // sprite arrives, the handle is released at once; otherwise it is stored by name so
            // DestroyRegionalButtons can release it.
            CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAssetsByList<Sprite>(_regionalThumbnailsAddressables[xml.name]._Address,
                (AsyncOperationHandle<Sprite> handle) =>
                {
                    if (regionalButton == null)
                    {
                        Addressables.Release(handle);
                        return;
                    }
                    regionalButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = handle.Result;
                    _currentHandleSprites.Add(xml.name, handle);
                }));

            // Listed here so DestroyRegionalButtons removes it and so the single-argument create
            // call sees buttons are present.
            _currentRegionalButtons.Add(regionalButton);

            // The favorite badge writes every change to the regional manager. On creation, regions
            // already marked favorite are switched on without firing that handler, and VR badges
            // get a multiplier of 3.
            AppUIManager.Instance.CreateMenuToggle(
            AppManager.Instance._UIData._MenuTogglePrefab,
            regionalButton.GetComponent<ItemButtonInfo>()._BadgesLayout,
            FavoritesID,
            "",
            ItemStatus.Active,
            (bool boolValue) =>
            {
                Tester.PrintString("REGIONAL " + xml.name + " IS FAVOURITE " + boolValue, "white");
                AnatomyModuleManager.Instance.RegionalManager.SetRegionalFavoriteStatus(xml.name, boolValue);
            },
            regionalButton.GetComponent<ItemButtonInfo>()._BadgePosition,
            (MenuToggleInfo favoriteToggleinfo) =>
            {
                if (AnatomyModuleManager.Instance.RegionalManager.IsRegionalFavorite(xml.name))
                {
                    AppUIManager.Instance.SetItemToggleIsOnWithouNotify(favoriteToggleinfo._Toggle, "I0021");
                }
                if (AppManager.Instance._IsVR)
                {
                    favoriteToggleinfo._Checkmark.pixelsPerUnitMultiplier = 3;
                    favoriteToggleinfo._Background.pixelsPerUnitMultiplier = 3;
                }
                _RegionalColoredElements.Add(favoriteToggleinfo);
            },
            null,
            "I0021");
        }

        /// <summary>
        /// Destroys all instantiated regional buttons.
        /// </summary>
        public void DestroyRegionalButtons()
        {
            // DestroyImmediate lowers holder child counts right away, so GetRegionalPanel counts
            // correctly when the favorites handler destroys and recreates buttons in one call.
            foreach (GameObject item in _currentRegionalButtons)
            {
                Object.DestroyImmediate(item);
            }
            _currentRegionalButtons.Clear();
            foreach (AsyncOperationHandle<Sprite> handle in _currentHandleSprites.Values)
            {
                Addressables.Release(handle);
            }
            _currentHandleSprites.Clear();
            // Extra VR holders are removed only after their buttons are gone, leaving the built-in
            // holder for the next batch.
            if (AppManager.Instance._IsVR)
            {
                ClearRegionalPanels();
            }
            _OnThumbnailsDestroyed?.Invoke();
        }

        /// <summary>
        /// Listener for regional events, enabling regionales.
        /// </summary>
        /// <param name="xmlname">The name of the XML file.</param>
        /// <param name="categoryID">The category ID.</param>
        public void RegionalsListener(string xmlname, string categoryID)
        {
            // Loads the region that matches a name and category without sending anything over the
            // network; unlike a button click it leaves isolate mode and the mobile panel alone. It
            // stops after the first match, does nothing for an unknown name and throws for an
            // unknown category.
            foreach (TextAsset xml in _regionalCategories[categoryID])
            {
                if (xml.name == xmlname)
                {
                    if (!AnatomyModuleManager.Instance.RegionalManager.IsMergeOn())
                    {
                        AnatomyModuleManager.Instance.ModelUIManager.SystemsUIManager.UnSelectSystemButtons();
                    }
                    AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                    AnatomyModuleManager.Instance.RegionalManager.EnableRegional(xml, () =>
                    {
                        AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                        Spawner.s_Instance.ManageArtifacts(true);
                    }, null);

                    return;
                }
            }
        }

        /// <summary>
        /// Listener for merging events, setting regional spawn mode.
        /// </summary>
        /// <param name="status">The merge status.</param>
        public void MergeListener(bool status)
        {
            // Sets spawn mode only; the merge toggle on screen is not updated and nothing is sent.
            AnatomyModuleManager.Instance.RegionalManager.SetRegionalSpawnMode(status);
        }
        #endregion

    }
}
