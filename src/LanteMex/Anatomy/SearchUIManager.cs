/*
 * Builds the anatomy search panel and turns search results into clickable part buttons.
 * InitializeFeature creates the input field, its controls, the title and three settings toggles.
 * It then passes ClearSearchButtonList and CreateSearchButtonList to the search manager, so
 * results can reach the list from the input callback or from the manager itself. Clicking a result
 * shows the part or group through DisplayPartsOnSearch and, when online, sends action 1300 with
 * the id. SearchListener takes the same id and flag and runs the same display steps without
 * sending anything. InitializeFeature must run first, because the list methods read searchPanel
 * and, outside VR, _focusFadePanel.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRKeyboard.Utils;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// A feature with a coroutine lifecycle: InitializeFeature builds the UI once, and
    /// DestroyFeature tears down the buttons and the singleton.
    /// </summary>
    public class SearchUIManager : IFeature
    {
        /// <summary>
        /// Pixel height given to each result row when the scroll view is sized. With MAX_ITEMS at
        /// 10, the view is at most 37 × 10 = 370 high.
        /// </summary>
        private const int ITEM_BUTTON_HEIGHT = 37;
        private const int MAX_ITEMS = 10;
        private static SearchUIManager _instance;
        /// <summary>
        /// Created on first access. The constructor is private, so this property is the only way to
        /// get an instance. DestroyFeature sets _instance to null, so the next access builds a
        /// fresh object that needs InitializeFeature again.
        /// </summary>
        public static SearchUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SearchUIManager();
                }
                return _instance;
            }
        }

        private List<GameObject> _searchButtons = new List<GameObject>();
        /// <summary>
        /// Receives the info object of every element built in InitializeFeature and of every result
        /// button. This class only appends to it and never removes entries.
        /// </summary>
        public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
        /// <summary>
        /// Written by the Camera Focus toggle and read by DisplayPartsOnSearch. It starts false, so
        /// the camera does not move until the toggle is turned on.
        /// </summary>
        private bool _focusCamera = false;
        private SearchPanel searchPanel;

        /// <summary>
        /// Raised only by the VR close button. The null-conditional invoke means having no
        /// subscriber is harmless.
        /// </summary>
        public Action CloseSearch;
        private SearchUIManager() { }
        public List<GameObject> _SearchButtons => _searchButtons;

        private FocusFadePanel _focusFadePanel;
        private GameObject _searchbar;
        /// <summary>
        /// When the "Search" function is unavailable, the panel is hidden and the coroutine ends
        /// without wiring anything, and none of the three callbacks is ever invoked. Otherwise it
        /// adjusts the layout outside VR and creates all widgets. It waits one frame, registers
        /// with the search manager, repositions the panel outside VR, and empties the list.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _searchButtons = new List<GameObject>();
            searchPanel = AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._SearchPanel;
            // On this early exit the search manager never receives the list callbacks and
            // _focusFadePanel stays null.
            if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search"))
            {
                searchPanel.gameObject.SetActive(false);
                yield break;
            }
            if (!AppManager.Instance._IsVR)
            {
                RectTransform searchPanelRect = searchPanel.GetComponent<RectTransform>();
                // Outside VR the panel grows by the scrollbar width, and the settings panel shifts
                // right by the same amount. The scrollbar's vertical extent is set from the
                // content layout padding: with top 10 and bottom 5, offsetMin.y becomes 5 and
                // offsetMax.y becomes -10, so the bar spans the same band as the buttons.
                searchPanelRect.sizeDelta = new Vector2(searchPanelRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, searchPanelRect.sizeDelta.y);
                RectTransform searchbarRect = searchPanel._VerticalScrollBarRectTransform;
                searchbarRect.sizeDelta = new Vector2(AppManager.Instance._UIData._ScrollbarWidth, searchbarRect.sizeDelta.y);
                searchbarRect.offsetMin = new Vector2(searchbarRect.offsetMin.x, searchPanel._ButtonsContent.GetComponent<LayoutGroup>().padding.bottom);
                searchbarRect.offsetMax = new Vector2(searchbarRect.offsetMax.x, -searchPanel._ButtonsContent.GetComponent<LayoutGroup>().padding.top);

                RectTransform buttonRect = searchPanel._SearchSettingsPanel.GetComponent<RectTransform>();
                buttonRect.anchoredPosition = new Vector2(buttonRect.anchoredPosition.x + AppManager.Instance._UIData._ScrollbarWidth, buttonRect.anchoredPosition.y);
            }
            GameObject inputfield = AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab,
                searchPanel._SearchUserInputPosition.parent,
                Languages.LanguagesController.Instance.ReturnTranslationofId("MM0055"),
                (textValue) =>
                {
                    // Availability is checked again on every text change, not only at
                    // initialization.
                    if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("Search"))
                    {
                        return;
                    }
                    // Old results are removed before the length test, so any input under three
                    // characters leaves the list empty.
                    ClearSearchButtonList();
                    // Trailing invalid characters are cut before the length test. "abc" followed
                    // by one of them still counts as 3 and searches, while "ab" followed by one
                    // counts as 2 and clears the search string.
                    textValue = textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
                    if (textValue.Length > 2)
                    {
                        // The dictionary of matches goes straight to CreateSearchButtonList, which
                        // starts from the already-emptied list.
                        AnatomyModuleManager.Instance.SearchManager.Search(textValue, out Dictionary<string, SearchItem> matchingDict);
                        CreateSearchButtonList(matchingDict);
                    }
                    else
                    {
                        AnatomyModuleManager.Instance.SearchManager.ClearSearchString();
                    }
                }, searchPanel._SearchUserInputPosition, (valueinfo) =>
                {
                    // Registers the placeholder label in the translation list under MM0055, the
                    // same id used for the initial placeholder text.
                    TranslatedText textinfo = new TranslatedText();
                    textinfo._TextId = "MM0055";
                    textinfo._LabelText = valueinfo._PlaceHolderText;
                    Languages.LanguagesController.Instance._TextsToTranslate.Add(textinfo);
                    // Text and placeholder are inset 50 from the left and 75 from the right. The
                    // icon, toggle and clear button created below are children of this same input
                    // field.
                    valueinfo._InputField.textComponent.rectTransform.offsetMin = new Vector2(50, valueinfo._InputField.textComponent.rectTransform.offsetMin.y);
                    valueinfo._InputField.placeholder.rectTransform.offsetMin = new Vector2(50, valueinfo._InputField.placeholder.rectTransform.offsetMin.y);

                    valueinfo._InputField.textComponent.rectTransform.offsetMax = new Vector2(-75, valueinfo._InputField.textComponent.rectTransform.offsetMax.y);
                    valueinfo._InputField.placeholder.rectTransform.offsetMax = new Vector2(-75, valueinfo._InputField.placeholder.rectTransform.offsetMax.y);

                    _ColoredElements.Add(valueinfo);
                });

            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, inputfield.transform, "I0044", "",
                ItemStatus.Active,
                (status) =>
                {
                    // The flag is the inverse of this toggle: on (its initial state, set below)
                    // means _OnlyParts is false. The Parts Only setting writes the same flag
                    // without inversion, so whichever control changed last decides it.
                    AnatomyModuleManager.Instance.SearchManager._OnlyParts = !status;
                    AnatomyModuleManager.Instance.SearchManager.RefreshSearch();
                }, inputfield.GetComponent<InputFieldInfo>()._ToggleGroupsRect, (toggleInfo) =>
                {
                    toggleInfo._Toggle.isOn = true;
                    AppUIManager.Instance.SetCircularBackground(toggleInfo);
                    _ColoredElements.Add(toggleInfo);
                });
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, 
                inputfield.transform, "I0116", "", ItemStatus.Active,
                () =>
                {
                    // Delegates to ClearInputField, which also resets the VR keyboard when in VR.
                    ClearInputField(inputfield);
                }, inputfield.GetComponent<InputFieldInfo>()._ClearAllButtonRect, (buttonInfo =>
                {
                    AppUIManager.Instance.SetCircularBackground(buttonInfo);
                    _ColoredElements.Add(buttonInfo);
                }));
            AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, inputfield.transform, "I0062", searchPanel._SearchImagePosition, (itemimageinfo =>
            {
                // The created image becomes the panel's search icon reference.
                searchPanel._SearchIcon = itemimageinfo._ItemImage;
                _ColoredElements.Add(itemimageinfo);
            }));
            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab,
                searchPanel._PanelTitlePosition.parent,
                "MM0009", AppManager.Instance._UIData._HeaderTextSettings,
                searchPanel._PanelTitlePosition, "MM0009", (textinfo) =>
                {
                    _ColoredElements.Add(textinfo);
                }
                );
            if (AppManager.Instance._IsVR)
            {
                // VR only: the settings-toggle slot holds a close button that raises CloseSearch.
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, searchPanel._SearchSettingsToggle.parent, "I0005", "", ItemStatus.Active,
                () =>
                {
                    CloseSearch?.Invoke();
                }, searchPanel._SearchSettingsToggle);
            }

            AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab,
                searchPanel._SearchSettingsTitlePosition.parent,
                "Search Settings ",
                AppManager.Instance._UIData._HeaderTextSettings,
                searchPanel._SearchSettingsTitlePosition, "Search Settings ", (textinfo) =>
                {
                    _ColoredElements.Add(textinfo);

                });

            // Each settings row is a clone of the option layout template, activated explicitly. A
            // dot image is placed in it, then a label toggle whose background alpha is set to 0
            // and whose checkmark is hidden. The dot becomes the toggle's target graphic, so theme
            // button colours apply to the dot, and the value callback tints it with the selection
            // colour when on and white when off.
            var partOnlyToggleObject = GameObject.Instantiate(searchPanel._OptionLayoutItem, searchPanel._SearchSettingsPanel.transform, false);
            partOnlyToggleObject.SetActive(true);
            GameObject partOnlyDot = AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, partOnlyToggleObject.transform, "", searchPanel._DotPosition,
                (imageinfo) =>
                {
                    imageinfo._ItemImage.sprite = AppManager.Instance._UIData._CircleFullSprite;
                    imageinfo._ItemImage.raycastTarget = false;
                    _ColoredElements.Add(imageinfo);
                }, Color.white);
            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, partOnlyToggleObject.transform, "Parts Only",
                (status) =>
                {
                    // Sets the parts-only flag directly and reruns the current search with it.
                    AnatomyModuleManager.Instance.SearchManager._OnlyParts = status;
                    AnatomyModuleManager.Instance.SearchManager.RefreshSearch();

                    partOnlyDot.GetComponent<Image>().color = status ?
                    AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor : Color.white;

                },
                15,
                searchPanel._ToggleButtonPosition,
                (toggle) =>
                {

                    ItemToggleInfo toggleInfo = toggle;
                    // Keeps the background's RGB and sets only alpha to 0, making it invisible
                    // while the toggle remains clickable.
                    toggleInfo._Background.color = new Color(toggleInfo._Background.color.r, toggleInfo._Background.color.g, toggleInfo._Background.color.b, 0);
                    toggleInfo._Checkmark.enabled = false;

                    toggle._Toggle.targetGraphic = partOnlyDot.GetComponent<Image>();
                    toggle._Toggle.colors = ThemeManager.Instance._CurrentTheme._ButtonColors;
                    _ColoredElements.Add(toggle);
                });

            var deepSearchToggleObject = GameObject.Instantiate(searchPanel._OptionLayoutItem, searchPanel._SearchSettingsPanel.transform, false);
            deepSearchToggleObject.SetActive(true);
            GameObject deepSearchDot = AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, deepSearchToggleObject.transform, "", searchPanel._DotPosition,
                (imageinfo) =>
                {
                    imageinfo._ItemImage.raycastTarget = false;
                    imageinfo._ItemImage.sprite = AppManager.Instance._UIData._CircleFullSprite;
                    _ColoredElements.Add(imageinfo);
                }, Color.white);

            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, deepSearchToggleObject.transform, "Deep Search",
                 (status) =>
                 {
                     // Sets deep search and reruns the current search.
                     AnatomyModuleManager.Instance.SearchManager._DeepSearch = status;
                     AnatomyModuleManager.Instance.SearchManager.RefreshSearch();

                     deepSearchDot.GetComponent<Image>().color = status ?
                     AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor : Color.white;

                 },
                 15,
                 searchPanel._ToggleButtonPosition,
                 (toggle) =>
                 {
                     ItemToggleInfo toggleInfo = toggle;
                     toggleInfo._Background.color = new Color(toggleInfo._Background.color.r, toggleInfo._Background.color.g, toggleInfo._Background.color.b, 0);
                     toggleInfo._Checkmark.enabled = false;

                     toggle._Toggle.targetGraphic = deepSearchDot.GetComponent<Image>();
                     toggle._Toggle.colors = ThemeManager.Instance._CurrentTheme._ButtonColors;

                     _ColoredElements.Add(toggle);
                 });


            var cameraFocusToggleObject = GameObject.Instantiate(searchPanel._OptionLayoutItem, searchPanel._SearchSettingsPanel.transform, false);
            cameraFocusToggleObject.SetActive(true);
            GameObject cameraFocusDot = AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, cameraFocusToggleObject.transform, "", searchPanel._DotPosition,
                (imageinfo) =>
                {
                    imageinfo._ItemImage.raycastTarget = false;
                    imageinfo._ItemImage.sprite = AppManager.Instance._UIData._CircleFullSprite;
                    _ColoredElements.Add(imageinfo);
                }, Color.white);


            AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, cameraFocusToggleObject.transform, "Camera Focus",
                 (status) =>
                 {
                     // Only stores the choice. It does not rerun the search and affects the next
                     // display call.
                     _focusCamera = status;
                     cameraFocusDot.GetComponent<Image>().color = status ?
                     AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor : Color.white;
                 },
                 15,
                 searchPanel._ToggleButtonPosition,
                 (toggle) =>
                 {

                     ItemToggleInfo toggleInfo = toggle;
                     toggleInfo._Background.color = new Color(toggleInfo._Background.color.r, toggleInfo._Background.color.g, toggleInfo._Background.color.b, 0);
                     toggleInfo._Checkmark.enabled = false;

                     toggle._Toggle.targetGraphic = cameraFocusDot.GetComponent<Image>();
                     toggle._Toggle.colors = ThemeManager.Instance._CurrentTheme._ButtonColors;

                     _ColoredElements.Add(toggle);
                 });
            if (!AppManager.Instance._IsVR)
            {
                // The fade panel exists only outside VR, matching CreateSearchButtonList, which
                // calls FadeInThenOut only outside VR.
                _focusFadePanel = searchPanel._ScrollViewOfButtonsRectTransform.gameObject.AddComponent<FocusFadePanel>();
            }
            // Registration with the search manager and the reparenting below run on the next
            // frame, after all widgets above are created.
            yield return null;
            // After this the search manager can empty and fill the result list itself.
            AnatomyModuleManager.Instance.SearchManager._ClearSearchButtonList = ClearSearchButtonList;
            AnatomyModuleManager.Instance.SearchManager._CreateSearchButtonList = CreateSearchButtonList;
            if (!AppManager.Instance._IsVR)
            {
                // Outside VR the panel moves under the systems panel and is anchored to its
                // top-right corner. On desktop and tablet it is then offset by (-688.3, 40) and
                // sized 420×615. On phone it stays at (0, 0) with its existing size.
                searchPanel.gameObject.transform.SetParent(CanvasUIReferencesHolder.s_Instance._SystemsPanel.transform, false);
                searchPanel.GetComponent<RectTransform>().anchorMin = new Vector2(1, 1);
                searchPanel.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
                searchPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);


                if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
                {
                    searchPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-688.3f, 40f);
                    searchPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(420, 615);
                }


            }

            // Starts with no buttons. Outside VR and phone, this also sets the scroll view height
            // to 20.
            ClearSearchButtonList();
        }

        /// <summary>
        /// Both branches clear the field. In VR the keyboard's contents are cleared as well.
        /// </summary>
        private static void ClearInputField(GameObject inputfield)
        {
            if (AppManager.Instance._IsVR)
            {
                KeyboardManager.instance.Clear();
                inputfield.GetComponent<InputFieldInfo>()._InputField.Clear();
            }
            else
            {
                inputfield.GetComponent<InputFieldInfo>()._InputField.Clear();
            }
        }
        /// <summary>
        /// Does not remove existing buttons, so callers clear first. Results are ordered with
        /// SearchItem's default comparison, and List.Sort throws InvalidOperationException if that
        /// type has none. Each button's display id gets a leading "N" when missing, so "12" becomes
        /// "N12" and "N12" stays as is. Outside VR the scroll view height is then fitted to the
        /// result count.
        /// </summary>
        private void CreateSearchButtonList(Dictionary<string, SearchItem> ids)
        {
            List<SearchItem> sortedKeys = ids.Values.ToList();
            sortedKeys.Sort();

            foreach (var item in sortedKeys)
            {
                string partIdForSearch;
                if (item.Id.StartsWith("N"))
                {
                    partIdForSearch = item.Id;
                }
                else
                {
                    partIdForSearch = "N" + item.Id;
                }

                // On click the loading screen turns on first. A part is displayed by its prefixed
                // id. A group that is not yet spawned is expanded through its dataname into a list
                // of ids to display, and an already spawned group only turns the loading screen
                // off. Either way, when online, the unprefixed item.Id is sent with IsPart and the
                // next state counter under action 1300.
                GameObject entryButton = AppUIManager.Instance.CreatePartToolButton(searchPanel._ButtonsContent, () =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                    if (item.IsPart())
                    {
                        DisplayPartsOnSearch(new List<string> { partIdForSearch });
                        // The local display has already started, so going offline only skips the
                        // network message.
                        if (!NetworkManager.Instance.CheckNet(false))
                            return;
                        Dictionary<string, object> data = new Dictionary<string, object>()
                            {
                                { "SearchPartID", item.Id},
                                { "IsPart", true},
                                { "Order", NetworkManager.IncStateCounter()}
                            };
                        NetworkManager.OnModeAction?.Invoke(1300, data, null);
                    }
                    else
                    {
                        if (!AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(item.Id))
                        {
                            // The Dictionary indexer throws KeyNotFoundException if item.Id is not
                            // in DataIdChildrenDict.
                            string dataname = AnatomyModuleManager.Instance.AnatomyDataManager.DataIdChildrenDict[item.Id].dataname;
                            List<string> keyList = new List<string>();
                            List<string> valueList = new List<string>();
                            // valueList receives the ids passed to DisplayPartsOnSearch.
                            AnatomyModuleManager.Instance.AnatomyDataManager.ShowTheSelectedObjectList(dataname, keyList, valueList);
                            DisplayPartsOnSearch(valueList);
                        }
                        else
                        {
                            // A spawned group is not shown again, but the network message below is
                            // still sent.
                            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                        }

                        if (!NetworkManager.Instance.CheckNet(false))
                            return;

                        Dictionary<string, object> data = new Dictionary<string, object>()
                            {
                                { "SearchPartID", item.Id},
                                { "IsPart", false},
                                { "Order", NetworkManager.IncStateCounter()}
                            };
                        NetworkManager.OnModeAction?.Invoke(1300, data, null);
                    }

                }, "IS" + item.Id.Substring(0, 2), partIdForSearch, null,
                item.IsPart() ? "" : "I0044",
                null,
                item.IsPart(),
                callbackonparttoggle: (partbuttoninfo) =>
                {
                    _ColoredElements.Add(partbuttoninfo);
                });
                _searchButtons.Add(entryButton);
            }
            if (!AppManager.Instance._IsVR)
            {
                Vector2 buttonsrect = new Vector2(searchPanel._ScrollViewOfButtonsRectTransform.sizeDelta.x, searchPanel._ScrollViewOfButtonsRectTransform.sizeDelta.y);
                // Four results give a height of 4 × 37 = 148. Ten or more are capped at 370, and
                // the rest scroll.
                if (ids.Count >= MAX_ITEMS)
                {
                    buttonsrect.y = ITEM_BUTTON_HEIGHT * MAX_ITEMS;
                    
                }
                else
                {
                    buttonsrect.y = ids.Count * ITEM_BUTTON_HEIGHT;
                }
                searchPanel._ScrollViewOfButtonsRectTransform.sizeDelta = buttonsrect;
                // Plays the fade on the list each time new results are built.
                _focusFadePanel.FadeInThenOut();
            }
        }

        /// <summary>
        /// With camera focus on and not in VR, a 0.5 s lerp of the camera back to its start
        /// position is queued first. When the search manager finishes displaying, the loading
        /// screen turns off, and with focus on, FocusOnItem starts. The per-part callback runs once
        /// for each part the manager reports.
        /// </summary>
        private void DisplayPartsOnSearch(List<string> ids)
        {
            if (_focusCamera && !AppManager.Instance._IsVR)
            {
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(LerpFunctions.LerpVector3(CameraController.s_Instance.GetCameraPosition(), CameraController.s_Instance._CameraStartPos, 0.5f, (pos =>
                {
                    CameraController.s_Instance.SetCameraPosition(pos);
                }))));


            }
            AnatomyModuleManager.Instance.SearchManager.DisplayParts(ids,
            () =>
            {
                AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                if (_focusCamera && !AppManager.Instance._IsVR)
                {
                    CoroutineInvoker.Instance.StartCoroutine(FocusOnItem(ids));
                }
            },
            ((go, partInfo, index) =>
            {
                // Decided by the number of requested ids, not by how many parts arrive. One id
                // gets the animated entry and immediate selection; several are snapped straight to
                // their local positions.
                if (ids.Count == 1)
                {
                    CoroutineInvoker.Instance.StartCoroutine(SearchPartSmoothDamp(go, partInfo._LocalPosition, partInfo._LocalRotation));
                    go.GetComponent<ISelectable>().OnSelect();
                }
                else
                {
                    go.transform.localPosition = partInfo._LocalPosition;
                }
            }));
        }
        IEnumerator SearchPartSmoothDamp(GameObject part, Vector3 destinationPos, Vector3 destinationRotEuler)
        {
            // The part starts half a unit in front of the main camera in world space, waits 2 s,
            // then lerps its local position to the destination over 0.5 s. The rotation argument
            // is not applied here. The null test ends the coroutine if the part was destroyed
            // during the wait.
            part.transform.position = Camera.main.transform.position + .5f * Camera.main.transform.forward;
            yield return new WaitForSeconds(2f);
            if (part == null)
            {
                yield break;
            }

            yield return CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalPosition(part.transform, destinationPos, 0.5f));
        }

        /// <summary>
        /// Waits 2 s, then lerps the camera over 0.5 s from wherever it is at that moment to
        /// destination.
        /// </summary>
        IEnumerator ReturnCamera(Vector3 destination)
        {
            yield return new WaitForSeconds(2f);
            yield return CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(CameraController.s_Instance.GetCameraPosition(), destination, 0.5f, (pos =>
            {
                CameraController.s_Instance.SetCameraPosition(pos);
            })));
        }
        /// <summary>
        /// Waits 3 s after display completes, then turns focus on for the spawned part of the first
        /// id, which must be present in _SpawnedParts by then or the indexer throws. The list must
        /// also be non-empty. With exactly one id, that part is also selected through
        /// BonePartSelectableOnlyDemo.
        /// </summary>
        IEnumerator FocusOnItem(List<string> ids)
        {
            yield return new WaitForSeconds(3);
            AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[ids[0]]._PartGameObject.GetComponent<IFocusable>().ToggleFocus(true);
            if (ids.Count == 1)
            {
                AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[ids[0]]._PartGameObject.GetComponent<BonePartSelectableOnlyDemo>().OnSelect();
            }
        }
        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, but the list is emptied at once,
        /// so no stale references remain here. Outside VR and phone, the scroll view shrinks to a
        /// height of 20; phones keep their height.
        /// </summary>
        public void ClearSearchButtonList()
        {
            foreach (GameObject item in _searchButtons)
            {
                UnityEngine.Object.Destroy(item);
            }
            _searchButtons.Clear();
            if (!AppManager.Instance._IsVR && !AppManager.Instance._IsPhone)
            {
                searchPanel._ScrollViewOfButtonsRectTransform.sizeDelta = new Vector2(searchPanel._ScrollViewOfButtonsRectTransform.sizeDelta.x, 20f);
            }
        }

        /// <summary>
        /// Clears the buttons and drops the panel and singleton references. _ColoredElements and
        /// CloseSearch stay on the old object, and the next Instance access gets a new one.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            ClearSearchButtonList();
            searchPanel = null;
            _instance = null;
            yield return null;
        }
        // Network also needs to call it's own elements
        public void SearchListener(string SearchPartID, bool isPart)
        {
            // Follows the click path without sending a network message. Part ids always get "N"
            // prepended here, so "12" becomes "N12". A group already in _SpawnedParts only turns
            // the loading screen off, and a missing one must be a key of DataIdChildrenDict.
            Tester.Log(SearchPartID, "white");
            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
            if (isPart)
            {
                DisplayPartsOnSearch(new List<string> { "N" + SearchPartID });
            }
            else
            {
                if (!AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(SearchPartID))
                {
                    string dataname = AnatomyModuleManager.Instance.AnatomyDataManager.DataIdChildrenDict[SearchPartID].dataname;
                    List<string> keyList = new List<string>();
                    List<string> valueList = new List<string>();
                    AnatomyModuleManager.Instance.AnatomyDataManager.ShowTheSelectedObjectList(dataname, keyList, valueList);
                    DisplayPartsOnSearch(valueList);
                }
                else
                {
                    AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                }
            }
        }
    }
}
