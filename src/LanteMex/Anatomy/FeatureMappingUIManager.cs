/*
 * Builds and drives the feature-map controls of the part tools panel, and holds category lists
 * read from XML plus a serializable tree of animation categories. FeatureMappingUIManager is a
 * lazily created singleton. InitializeFeature creates one toggle per FeatureMapModes name. A
 * toggle change calls SetFeatureMapMode to fill _FeatureMapMode and _FeatureMapDict, then
 * ToggleIsolateOrDisplayAll, which asks the FeatureMappingManager to build or remove feature maps
 * for the current single or multiple selection. InitializeFeature also hands several of its
 * methods to the FeatureMappingManager and SystemsManager as callbacks, which DestroyFeature
 * clears before dropping the singleton. Subfeature toggles live in the panel's
 * _SubFeatureMapTogglesList and are named after their subfeature, so later deletion and
 * highlighting can find them by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Languages;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Anatomy;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Top-level XML element AnimationCategoriesIds holding three string lists;
    /// LoadAnimationIdsFromXmls fills an existing instance from XML text.
    /// </summary>
    [Serializable]
    [XmlRoot("AnimationCategoriesIds")]
    public class AnimationCategoriesIds
    {
        [SerializeField] public List<string> AnimationHeadersIds = new List<string>();
        [SerializeField] public List<string> AnimationSubCategoryIds = new List<string>();
        [SerializeField] public List<string> DataCategories = new List<string>();
        public void LoadAnimationIdsFromXmls(string text)
        {
            // Deserializes a whole new instance from the text, then moves its three list
            // references onto this object, so earlier contents are replaced, not merged. Malformed
            // XML makes Deserialize throw InvalidOperationException before any field is touched.
            XmlSerializer serializer = new XmlSerializer(typeof(AnimationCategoriesIds));

            using (StringReader reader = new StringReader(text))
            {
                var Cat = (AnimationCategoriesIds)serializer.Deserialize(reader);

                AnimationHeadersIds = Cat.AnimationHeadersIds;
                AnimationSubCategoryIds = Cat.AnimationSubCategoryIds;
                DataCategories = Cat.DataCategories;
            }
        }
    }
    /// <summary>
    /// Category names read from an ItemsDataCategories XML document, at three levels: categories,
    /// subcategories and child subcategories.
    /// </summary>
    [Serializable]
    [XmlRoot("ItemsDataCategories")]
    public class ActionDataCategories
    {
        [SerializeField] public List<string> DataCategories = new List<string>();
        [SerializeField] public List<string> DataSubCategories = new List<string>();
        [SerializeField] public List<string> DataChildSubCategories = new List<string>();

        public void LoadXMLFromString(string systemtext)
        {
            // Same replace-not-merge pattern as AnimationCategoriesIds: the deserialized copy's
            // lists become this object's lists, and a parse failure throws before any field
            // changes.
            XmlSerializer serializer = new XmlSerializer(typeof(ActionDataCategories));

            using (StringReader reader = new StringReader(systemtext))
            {
                var Cat = (ActionDataCategories)serializer.Deserialize(reader);

                DataCategories = Cat.DataCategories;
                DataSubCategories = Cat.DataSubCategories;
                DataChildSubCategories = Cat.DataChildSubCategories;
            }
        }
    }
    /// <summary>
    /// Item entries read from an ItemsData XML document: string ids plus integer category,
    /// subcategory and child subcategory lists.
    /// </summary>
    [Serializable]
    [XmlRoot("ItemsData")]
    public class ActionDataIndexing
    {
        [SerializeField] public List<string> DataNameID = new List<string>();
        [SerializeField] public List<int> DataCategory = new List<int>();
        [SerializeField] public List<int> DataSubCategorie = new List<int>();
        [SerializeField] public List<int> DataChildSubCategorie = new List<int>();

        public void LoadXMLFromString(string systemtext)
        {
            // Deserializes into a temporary instance and takes over its four lists; fields change
            // only after a successful parse.
            XmlSerializer serializer = new XmlSerializer(typeof(ActionDataIndexing));

            using (StringReader reader = new StringReader(systemtext))
            {
                var iDat = (ActionDataIndexing)serializer.Deserialize(reader);

                DataNameID = iDat.DataNameID;
                DataCategory = iDat.DataCategory;
                DataSubCategorie = iDat.DataSubCategorie;
                DataChildSubCategorie = iDat.DataChildSubCategorie;
            }
        }
    }
    /// <summary>
    /// Root of a nested category tree: CategoryAnim entries, each holding CategoriesSet entries,
    /// each holding CategoriesSub entries that list animation id strings.
    /// </summary>
    [Serializable]
    public class AnimationDataStructure
    {
        public List<CategoryAnim> _cat = new List<CategoryAnim>();
    }
    /// <summary>
    /// One top-level group of the tree: the Main string and its list of CategoriesSet.
    /// </summary>
    [Serializable]
    public class CategoryAnim
    {
        public string Main;
        public List<CategoriesSet> _Cat = new List<CategoriesSet>();
    }
    /// <summary>
    /// A category with its name, its stored index and its subcategories; the index is stored data
    /// and is not checked against list positions here.
    /// </summary>
    [Serializable]
    public class CategoriesSet
    {
        public string MainCategories;
        public int MainCategoriesIndex;

        public List<CategoriesSub> SubCategories = new List<CategoriesSub>();
    }
    /// <summary>
    /// Leaf of the tree: a subcategory name, its stored index and the animation ids under it.
    /// </summary>
    [Serializable]
    public class CategoriesSub
    {
        public string SubCategory;
        public int SubCategoryIndex;
        public List<string> AnimationIDs = new List<string>();
    }

    /// <summary>
    /// Reached only through Instance; its panel reference, current mode and current feature-map
    /// dictionary are meaningful between InitializeFeature and DestroyFeature.
    /// </summary>
    public class FeatureMappingUIManager : IFeature
    {
        /// <summary>
        /// Cleared by DestroyFeature, so the next Instance access builds a new object that has to
        /// be initialized again.
        /// </summary>
        private static FeatureMappingUIManager _instance;
        /// <summary>
        /// Filled in InitializeFeature; the UI methods below dereference it, so they require
        /// InitializeFeature to have run on this instance.
        /// </summary>
        private PartToolsPanel _partToolsUI;

        /// <summary>
        /// Callback slots pointed at private methods in InitializeFeature so outside code can
        /// trigger panel updates; DestroyFeature resets them to null.
        /// </summary>
        public System.Action<string> _UpdateFeatureMapsPanel;
        public Action<List<string>> _DisplaySubfeaturesofSelectedFeatureMapId;
        public Action<string> _DisplaySelectedSubfeature;

        /// <summary>
        /// Mode chosen by the last SetFeatureMapMode call and passed to EnableFeatureMap(s); it
        /// holds the enum's default value until then, or after a name fails to parse.
        /// </summary>
        private FeatureMapModes _FeatureMapMode;

        public static FeatureMappingUIManager Instance
        {
            get
            {
                // Created on first access.
                if (_instance == null)
                {
                    _instance = new FeatureMappingUIManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Feature maps handed to EnableFeatureMap(s): in single selection the manager's dictionary
        /// for the selected part's system and mode, in multi-selection a new dictionary keyed by
        /// each map's _Id.
        /// </summary>
        private Dictionary<string, FeatureMapAsset> _FeatureMapDict = new Dictionary<string, FeatureMapAsset>();
        /// <summary>
        /// Private constructor leaves Instance as the only way to obtain an object.
        /// </summary>
        private FeatureMappingUIManager() { }

        //Adding Actions to be done on initialize of the feature manager
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Picks up the panel from the canvas references; the toggles and callbacks set up
            // below all hang off it.
            _partToolsUI = ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel;
            if (!AppManager.Instance._IsPhone)
            {
                // On non-phone layouts the multiselection button takes the grid cell size of the
                // subfeature holder; its RectTransform is later passed to each subfeature toggle.
                _partToolsUI._MultiselectionButton.GetComponent<RectTransform>().sizeDelta = _partToolsUI._SubLandmarkFeatureHolder.GetComponent<GridLayoutGroup>().cellSize;
            }
            //Get all the Feature Mode Names
            string[] FeatureModeNames = Enum.GetNames(typeof(FeatureMapModes));
            // One toggle per enum name, labelled with the id from
            // ReturnTranslationIdOfFeatureMode; on phone they go into PartToolsFuntionsToggles,
            // otherwise into the bonemaps panel.
            for (int i = 0; i < FeatureModeNames.Length; i++)
            {
                // Copied into a loop-local variable so each lambda captures its own mode name
                // rather than the shared loop index.
                string featuremode = FeatureModeNames[i];
                string labeltranslatedid = ReturnTranslationIdOfFeatureMode(featuremode);
                //Create the toggle button of each feature mode
                AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, AppManager.Instance._IsPhone ? _partToolsUI.PartToolsFuntionsToggles.transform : _partToolsUI._BonemapsPanel.transform, labeltranslatedid, (value) =>
                {
                    // Does nothing when the FeatureMaps function is unavailable, so neither local
                    // state nor the network changes.
                    if (!AnatomyModuleManager.Instance.GenericFunctionIsAvailable("FeatureMaps"))
                    { return; }
                    // The mode must be set first, because ToggleIsolateOrDisplayAll reads
                    // _FeatureMapMode and _FeatureMapDict.
                    SetFeatureMapMode(featuremode.Trim());
                    ToggleIsolateOrDisplayAll(value);

                    // The local change is already applied at this point; only the broadcast is
                    // skipped when CheckNet(false) fails.
                    if (!NetworkManager.Instance.CheckNet(false)) return;

                    // Payload carries the toggle state, the untrimmed mode name and a fresh order
                    // value from IncStateCounter.
                    var dataChunk = new Dictionary<string, object>
                         {
                            { "Status", value },
                            { "featuremode", featuremode},
                            { "Order", NetworkManager.IncStateCounter() }};

                    NetworkManager.OnModeAction?.Invoke(FMRavenModes.ISOLATEORDISPLAYALLFEATUREMAPS, dataChunk, null);

                }, 18f, null, (ItemToggleInfo toggleinfo) =>
                {
                    // Setup callback: interactivity follows the availability check at creation
                    // time, all mode toggles share the bonemaps panel's ToggleGroup, and each is
                    // registered with PartToolsUIManager under the "Bonemaps" label.
                    toggleinfo._Toggle.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable("FeatureMaps");
                    toggleinfo._Toggle.group = _partToolsUI._BonemapsPanel.GetComponent<ToggleGroup>();
                    PartToolInfo toolobject = new PartToolInfo();
                    toolobject._Toggle = toggleinfo._Toggle;
                    toolobject._ScrollView = _partToolsUI._BonemapScrollview;
                    toolobject._Label = "Bonemaps";
                    ModelUIManager.s_Instance.PartToolsUIManager._PartToolsUIList.Add(toolobject);
                    // Keyed by the trimmed enum name, the same form featureMode.ToString() yields
                    // in DisplaySelectedSubfeature; Dictionary.Add throws if the key is already
                    // present.
                    _partToolsUI._FeatureMapsToggleDict.Add(featuremode.Trim(), toggleinfo);
                });
            }

            //Assining actions
            AnatomyModuleManager.Instance.FeatureMappingManager.DeleteFeatureButtons = DeleteSubFeatureMapsToggles;
            // These assignments let FeatureMappingManager and SystemsManager call back into this
            // UI; DestroyFeature nulls the same set.
            AnatomyModuleManager.Instance.FeatureMappingManager.SetUpFeatureButtonList = InstantiateSubFeatureMapsToggle;
            _UpdateFeatureMapsPanel = DisableTogglesOnChangeSelection;
            AnatomyModuleManager.Instance.SystemsManager.FeatureMapsOnEnableSystem = AnatomyModuleManager.Instance.FeatureMappingManager.ShowFeatureMapsOnEnableSystem;
            AnatomyModuleManager.Instance.SystemsManager.FeatureMapsOnDisableSystem = AnatomyModuleManager.Instance.FeatureMappingManager.DisableFeatureMapsOnDisableSystem;
            _DisplaySubfeaturesofSelectedFeatureMapId = DisplaySubfeaturesofSelectedFeatureMapId;
            _DisplaySelectedSubfeature = DisplaySelectedSubfeature;

            // Yields once, then completes.
            yield return null;
        }

        public void ToggleIsolateOrDisplayAll(bool featuretogglestate)
        {
            // With the toggle on, a single selected part gets its map built with the current mode;
            // a non-empty multi-selection gets maps for all selected ids behind the loading
            // screen. Multi-selection with nothing selected does nothing.
            if (featuretogglestate)
            {
                //If isolating
                if (!SelectionController.s_MultiSelectionEnabled)
                {
                    if (!AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        AnatomyModuleManager.Instance.FeatureMappingManager.EnableFeatureMap(PartToolsManager.s_SelectionController._SelectedPartId, _FeatureMapMode, _FeatureMapDict, () =>
                        {
                            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                        });
                    }
                    else if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        // An existing map is deleted first so EnableFeatureMap builds it anew with
                        // the mode just chosen; the loading screen is turned off in the completion
                        // callback.
                        AnatomyModuleManager.Instance.FeatureMappingManager.DeleteFeatureMap(PartToolsManager.s_SelectionController._SelectedPartId);
                        AnatomyModuleManager.Instance.FeatureMappingManager.EnableFeatureMap(PartToolsManager.s_SelectionController._SelectedPartId, _FeatureMapMode, _FeatureMapDict, () =>
                        {
                            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                        });
                    }
                    SetScrollViewOpen(true);
                }
                else if (SelectionController.s_MultiSelectionEnabled && PartToolsManager.s_SelectionController._SelectedPartsIds.Count != 0)
                {
                    // The loading screen is shown here and closed by CloseLoadingScreen when
                    // EnableFeatureMaps completes.
                    LoadingUIManager.Instance.EnableLoadingScreen(true);
                    AnatomyModuleManager.Instance.FeatureMappingManager.EnableFeatureMaps(PartToolsManager.s_SelectionController._SelectedPartsIds, _FeatureMapMode, _FeatureMapDict, LoadingUIManager.Instance.CloseLoadingScreen);
                    SetScrollViewOpen(true);
                }
            }
            else if (!featuretogglestate)
            {
                //If Displaying ALL Back
                if (!SelectionController.s_MultiSelectionEnabled && !string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    // Off state: a single selected part with a non-empty id is shown without its
                    // feature map and UpdateHide refreshes the hide state; in multi-selection
                    // every non-empty selected id is shown without one.
                    AnatomyModuleManager.Instance.FeatureMappingManager.ShowObjectWithoutFeaturemap(PartToolsManager.s_SelectionController._SelectedPartId);
                    ModelUIManager.s_Instance.PartToolsUIManager.UpdateHide?.Invoke();
                }
                else if (SelectionController.s_MultiSelectionEnabled && PartToolsManager.s_SelectionController._SelectedPartsIds.Count != 0)
                {
                    foreach (var partid in PartToolsManager.s_SelectionController._SelectedPartsIds)
                    {
                        if (!string.IsNullOrEmpty(partid))
                        {
                            AnatomyModuleManager.Instance.FeatureMappingManager.ShowObjectWithoutFeaturemap(partid);
                        }
                    }
                }
                // The scroll view closes on every off state, even when nothing was selected.
                SetScrollViewOpen(false);
            }

        }

        //When Isolating create the toggle button for the featuremap found for the selected part
        public void InstantiateSubFeatureMapsToggle(string subfeaturename)
        {
            // Names beginning with "LN" get no toggle and leave the scroll view alone;
            // Substring(0, 2) needs at least two characters.
            if (subfeaturename.Substring(0, 2) != "LN")
            {
                // Only names that are keys in subFeatureObjects get a toggle; others fall through
                // to the scroll view check below.
                if (AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.ContainsKey(subfeaturename))
                {
                    // Label id: when the first nine characters come back unchanged from
                    // ReturnTranslationofId, the first eight are used instead; otherwise the
                    // nine-character prefix is kept. Names shorter than nine characters make
                    // Substring throw.
                    string translatedid = subfeaturename.Substring(0, 9) == LanguagesController.Instance.ReturnTranslationofId(subfeaturename.Substring(0, 9)) ? subfeaturename.Substring(0, 8) : subfeaturename.Substring(0, 9);
                    GameObject subpart = AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects[subfeaturename].subfeaturegameObject;

                    // Toggle height is 60 on phone and 25 elsewhere; the favourite button slot is
                    // 40 on phone and 25 elsewhere.
                    float toggleheight = AppManager.Instance._IsPhone ? 60f : 25f;
                    float favbuttonheight = AppManager.Instance._IsPhone ? 40f : 25f;
                    AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _partToolsUI._SubLandmarkFeatureHolder.transform, translatedid, (value) =>
                    {
                        // Only switching on acts; a toggle switched off by its group does nothing
                        // here.
                        if (value)
                        {
                            if (!SelectionController.s_MultiSelectionEnabled)
                            {
                                // Single selection highlights through FeatureMappingManager;
                                // multi-selection instead focuses the subfeature object and hides
                                // the subfeature image.
                                AnatomyModuleManager.Instance.FeatureMappingManager.HighLightSelectedSubfeature(subfeaturename);
                            }
                            else
                            {
                                subpart.GetComponent<IFocusable>().ToggleFocus(true);
                                AnatomyModuleManager.Instance.ModelUIManager._Referencies._DisplaySubfeatureImage.SetActive(false);
                            }

                            if (!NetworkManager.Instance.CheckNet(false)) return;

                            // Sends the first nine characters of the name as MapID with a new
                            // order value; the local highlight has already happened.
                            var dataChunk = new Dictionary<string, object>
                                {
                                    { "MapID", subfeaturename.Substring(0, 9) },
                                    { "Order", NetworkManager.IncStateCounter() }};

                            NetworkManager.OnModeAction?.Invoke(FMRavenModes.HIGHLIGHTSUBFEATUREMAP, dataChunk, null);
                        }
                    }, toggleheight,
                     AppManager.Instance._IsPhone ? null : _partToolsUI._MultiselectionButton.GetComponent<RectTransform>(),
                    (ItemToggleInfo toggleinfo) =>
                    {
                        // Setup callback: the toggle starts hidden and joins the subfeature
                        // holder's ToggleGroup, so turning one on turns the others off.
                        toggleinfo.gameObject.SetActive(false);
                        toggleinfo._Toggle.group = _partToolsUI._SubLandmarkFeatureHolder.GetComponent<ToggleGroup>();


                        // Label anchored at the left middle with height 25 and its pivot on the
                        // left edge.
                        toggleinfo._LabelText.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
                        toggleinfo._LabelText.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
                        toggleinfo._LabelText.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 25f);
                        toggleinfo._LabelText.GetComponent<RectTransform>().SetPivot(new Vector2(0, 0.5f));
                        try
                        {
                            // On phone the favourite slot becomes a square half the bonemaps
                            // button's height, moved down by half its width; elsewhere it sits at
                            // (5, -2.5).
                            if (AppManager.Instance._IsPhone)
                            {
                                toggleinfo._FavouriteFileButtonPosition.sizeDelta = new Vector2(_partToolsUI._BonemapsButton.rect.height / 2f, _partToolsUI._BonemapsButton.rect.height / 2f);
                                toggleinfo._FavouriteFileButtonPosition.anchoredPosition = new Vector2(5, -toggleinfo._FavouriteFileButtonPosition.rect.width / 2f);
                            }
                            else
                            {
                                toggleinfo._FavouriteFileButtonPosition.anchoredPosition = new Vector2(5, -2.5f);
                            }
                            toggleinfo._FavouriteFileButtonPosition.gameObject.SetActive(true);
                            // Adds an Image tinted with the subpart's shared material colour, so
                            // the swatch matches the model.
                            toggleinfo._FavouriteFileButtonPosition.gameObject.AddComponent<Image>().color = subpart.GetComponent<MeshRenderer>().sharedMaterial.color;
                        }
                        catch
                        {
                            // Any exception in the block above is logged with both objects, and
                            // setup carries on to name and list the toggle.
                            Tester.Log(subpart, subpart, "white");
                            Tester.Log(toggleinfo, toggleinfo, "white");
                        }

                        // This name is the lookup key used by DeleteSubFeatureToggle and
                        // HighLightSelectedSubfeatureToggle.
                        toggleinfo.gameObject.name = subfeaturename;
                        // Guards against listing the same toggle twice.
                        if (!_partToolsUI._SubFeatureMapTogglesList.Contains(toggleinfo))
                        {
                            _partToolsUI._SubFeatureMapTogglesList.Add(toggleinfo);
                        }
                    }, null, false, true, favbuttonheight).SetActive(true);
                }

                // Runs whether or not a toggle was made: in single selection any listed toggle
                // opens the scroll view.
                if (!SelectionController.s_MultiSelectionEnabled && _partToolsUI._SubFeatureMapTogglesList.Count != 0)
                {
                    SetScrollViewOpen(true);
                }
            }
        }
        //To delete a subfeature map toggle
        public void DeleteSubFeatureToggle(string subfeatureid)
        {
            // Walks backwards so removing an element does not shift the ones still to be checked;
            // every match is destroyed, not just the first.
            for (int i = _partToolsUI._SubFeatureMapTogglesList.Count - 1; i >= 0; i--)
            {
                // "LN" names never match, mirroring the filter in InstantiateSubFeatureMapsToggle.
                if (_partToolsUI._SubFeatureMapTogglesList[i].name == subfeatureid && _partToolsUI._SubFeatureMapTogglesList[i].name.Substring(0, 2) != "LN")
                {
                    UnityEngine.Object.Destroy(_partToolsUI._SubFeatureMapTogglesList[i].gameObject);
                    _partToolsUI._SubFeatureMapTogglesList.Remove(_partToolsUI._SubFeatureMapTogglesList[i]);
                }
            }
            // The scroll view closes once no subfeature toggle is left.
            if (_partToolsUI._SubFeatureMapTogglesList.Count == 0)
            {
                SetScrollViewOpen(false);
            }

        }
        //If we are releasing isolation or switching to a part that has a different featuremode we want to delete the buttons
        private void DeleteSubFeatureMapsToggles()
        {
            // Object.Destroy takes effect later in the frame, while the list is cleared now, so
            // the list holds no toggles pending destruction.
            foreach (var toggle in _partToolsUI._SubFeatureMapTogglesList)
            {
                UnityEngine.Object.Destroy(toggle.gameObject);
            }
            _partToolsUI._SubFeatureMapTogglesList.Clear();
        }

        private void DisplaySelectedSubfeature(string setsubfeatureid)
        {
            // Acts only when subfeature objects exist and in single selection: rebuilds the
            // toggles for the selected part's feature map and marks the requested one.
            if (AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.Count != 0)
            {
                if (!SelectionController.s_MultiSelectionEnabled)
                {
                    DeleteSubFeatureMapsToggles();

                    if (!string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId) && AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        // Enum name of the part's active mode, matching the trimmed names used as
                        // keys in _FeatureMapsToggleDict.
                        string activefeaturemode = AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects[PartToolsManager.s_SelectionController._SelectedPartId].featureMode.ToString();

                        // SetIsOnWithoutNotify turns the mode toggle on without running its
                        // listener, so no map is rebuilt and nothing is broadcast.
                        _partToolsUI._FeatureMapsToggleDict[activefeaturemode].SetIsOnWithoutNotify(true);

                        foreach (var subfeature in AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects[PartToolsManager.s_SelectionController._SelectedPartId].subfeatureids)
                        {
                            if (AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.ContainsKey(subfeature))
                            {
                                // Only subfeature ids that are keys of subFeatureObjects are
                                // passed on, and InstantiateSubFeatureMapsToggle filters them
                                // again.
                                InstantiateSubFeatureMapsToggle(subfeature);
                            }
                        }

                        // Highlighting runs after the toggles exist because it finds them by game
                        // object name.
                        HighLightSelectedSubfeatureToggle(setsubfeatureid);
                        SetScrollViewOpen(true);
                    }
                }
            }
        }

        private IEnumerator DisplayScrollViewElement(ScrollRect scrollrect, RectTransform subfeature)
        {
            RectTransform content = scrollrect.content;
            if (subfeature != null)
            {
                // Maps the element's anchored y to a scrollbar value: with y = -100 and content
                // height 400, value = 1 + (-100 / 400) = 0.75; an element at y = 0 gives 1.
                var rescale = 1f + subfeature.GetComponent<RectTransform>().anchoredPosition.y / scrollrect.content.sizeDelta.y;
                scrollrect.verticalScrollbar.value = rescale;
            }
            // The scrollbar is set before the single yield.
            yield return null;
        }
        private void DisplaySubfeaturesofSelectedFeatureMapId(List<string> featuremapids)
        {
            // Clears existing toggles, then for each known feature map id creates toggles from the
            // subfeature names stored in subFeatureObjects; unknown ids are skipped.
            DeleteSubFeatureMapsToggles();

            foreach (string featuremapid in featuremapids)
            {
                if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(featuremapid))
                {
                    foreach (var subfeatureid in AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects[featuremapid].subfeatureids)
                    {
                        if (AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.ContainsKey(subfeatureid))
                        {
                            string subfeaturename = AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects[subfeatureid].subfeaturename;
                            InstantiateSubFeatureMapsToggle(subfeaturename);
                        }
                    }
                }
            }
        }

        //Freezing interaction on a featuremap
        public void DisableTogglesOnChangeSelection(string systemid = "")
        {
            Tester.Log("DisableTogglesOnChangeSelection", "white");
            // Single selection with a part selected: shows only the mode toggles present for
            // systemid, and makes a shown toggle interactable only when that mode's map includes
            // the selected part and FeatureMaps is available.
            if (!SelectionController.s_MultiSelectionEnabled && !string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
            {
                foreach (var featuremap in _partToolsUI._FeatureMapsToggleDict)
                {
                    // _FeatureMapDictionaries[systemid] is indexed directly, so systemid has to be
                    // a key there.
                    if (AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid].ContainsKey(featuremap.Key))
                    {
                        featuremap.Value.gameObject.SetActive(true);
                    }
                    else
                    {
                        featuremap.Value.gameObject.SetActive(false);
                    }
                }

                // Every mode key of the system has to exist in _FeatureMapsToggleDict, which holds
                // one entry per FeatureMapModes name.
                foreach (var featuremap in AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid])
                {
                    string featuremode = featuremap.Key;
                    if (featuremap.Value.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        _partToolsUI._FeatureMapsToggleDict[featuremode]._Toggle.interactable = AnatomyModuleManager.Instance.GenericFunctionIsAvailable("FeatureMaps");
                    }
                    else
                    {
                        _partToolsUI._FeatureMapsToggleDict[featuremode]._Toggle.interactable = false;
                    }
                }

                // When the selected part is known but has no feature map object, all mode toggles
                // turn off silently, subfeature toggles are removed and the scroll view closes.
                if (AnatomyDataManager.Instance._PartInfos.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    if (!AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
                    {
                        foreach (var button in _partToolsUI._FeatureMapsToggleDict.Values)
                        {
                            button.SetIsOnWithoutNotify(false);
                        }

                        DeleteSubFeatureMapsToggles();
                        SetScrollViewOpen(false);
                    }
                }
            }
            else if (SelectionController.s_MultiSelectionEnabled)
            {
                // Multi-selection: deletes the selected feature map through the callback, then
                // collects each distinct system id of the selected parts that has feature map
                // dictionaries; every selected id has to be a key of _PartInfos.
                AnatomyModuleManager.Instance.FeatureMappingManager._DeleteSelectedFeatureMap?.Invoke();
                List<string> systemids = new List<string>();
                foreach (var itemid in PartToolsManager.s_SelectionController._SelectedPartsIds)
                {
                    string partsystemid = AnatomyDataManager.Instance._PartInfos[itemid]._SystemId;
                    if (!systemids.Contains(partsystemid) && AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries.ContainsKey(partsystemid))
                    {
                        systemids.Add(partsystemid);
                    }
                }
                if (systemids.Count != 0)
                {

                    // Intersects mode names across the collected systems, starting from the first:
                    // with systems holding {Parts, Surfaces} and {Parts}, only Parts remains. The
                    // backwards walk keeps indices valid while removing.
                    List<string> availablefeaturemaps = new List<string>(AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemids[0]].Keys);
                    foreach (var selectedsystemid in systemids)
                    {
                        for (int i = availablefeaturemaps.Count - 1; i >= 0; i--)
                        {
                            if (!AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[selectedsystemid].Keys.Contains(availablefeaturemaps[i]))
                            {
                                availablefeaturemaps.Remove(availablefeaturemaps[i]);
                            }
                        }
                    }
                }

            }
            // Forces an immediate layout rebuild so toggles shown or hidden above are laid out at
            // once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_partToolsUI.GetComponent<RectTransform>());

        }

        //To highlight the toggle of the subfeaturemap we have pressed
        public void HighLightSelectedSubfeatureToggle(string subfeatureid)
        {
            // Finds toggles by game object name, turns matches on without notify so no highlight
            // or broadcast repeats, and scrolls the feature map scroll rect to each.
            foreach (var toggle in _partToolsUI._SubFeatureMapTogglesList)
            {
                if (toggle.gameObject.name == subfeatureid)
                {
                    toggle.GetComponent<ItemToggleInfo>().SetIsOnWithoutNotify(true);
                    CoroutineInvoker.Instance.StartCoroutine(DisplayScrollViewElement(_partToolsUI._FeatureMapScrollRect, toggle.GetComponent<RectTransform>()));
                }
            }
        }

        private void SetScrollViewOpen(bool open)
        {
            // The scroll view's active state always changes together with PartToolsUIManager:
            // opening reports the "Bonemaps" tool, closing calls its close update.
            if (open)
            {
                _partToolsUI._BonemapScrollview.SetActive(true);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnOpen("Bonemaps");
            }
            else
            {
                _partToolsUI._BonemapScrollview.SetActive(false);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnClose();
            }
        }

        public void SetFeatureMapMode(string featuremodename)
        {
            // The TryParse result is ignored; an unknown name leaves mode at the enum default.
            Enum.TryParse(featuremodename, out FeatureMapModes mode);
            _FeatureMapMode = mode;

            if (!SelectionController.s_MultiSelectionEnabled)
            {
                // System id is "S" plus characters 1 and 2 of the part id, so "X12abc" gives
                // "S12"; the selected id needs at least three characters and the system has to be
                // a key.
                string systemid = "S" + PartToolsManager.s_SelectionController._SelectedPartId.Substring(1, 2);
                // When the system lacks this mode, _FeatureMapDict keeps its previous contents.
                if (AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid].ContainsKey(featuremodename))
                {
                    var dict = AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid][featuremodename];
                    // Keeps a reference to the manager's own dictionary.
                    _FeatureMapDict = dict;
                }

            }
            else
            {
                // Multi-selection: clears the selected feature maps via the callback and gathers
                // each selected part's map for this mode into a new dictionary keyed by _Id.
                AnatomyModuleManager.Instance.FeatureMappingManager._DeleteSelectedFeatureMaps?.Invoke();
                var tempdict = new Dictionary<string, FeatureMapAsset>();
                {
                    foreach (string partid in PartToolsManager.s_SelectionController._SelectedPartsIds)
                    {
                        string systemid = "S" + partid.Substring(1, 2);
                        // Both system and mode have to be keys here, and Add throws if two parts
                        // share an _Id.
                        if (AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid][featuremodename].ContainsKey(partid))
                        {
                            var featuremap = AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries[systemid][featuremodename][partid];
                            tempdict.Add(featuremap._Id, featuremap);
                        }
                    }
                    _FeatureMapDict = tempdict;
                }
            }
        }
        #region IFeature methods
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Unhooks every callback InitializeFeature set, resets the feature map dictionary and
            // drops the singleton.
            AnatomyModuleManager.Instance.FeatureMappingManager.DeleteFeatureButtons = null;
            AnatomyModuleManager.Instance.FeatureMappingManager.SetUpFeatureButtonList = null;
            AnatomyModuleManager.Instance.SystemsManager.FeatureMapsOnEnableSystem = null;
            AnatomyModuleManager.Instance.SystemsManager.FeatureMapsOnDisableSystem = null;
            _UpdateFeatureMapsPanel = null;
            _DisplaySubfeaturesofSelectedFeatureMapId = null;
            _DisplaySelectedSubfeature = null;

            _FeatureMapDict = new Dictionary<string, FeatureMapAsset>();
            _instance = null;
            yield return null;
        }
        #endregion

        /// <summary>
        /// Used by the stand alone UI
        /// </summary>
        /// <param name="value"></param>
        /// <param name="featuremode"></param>
        public void FeaturesListener(bool value, string featuremode)
        {
            // Same steps as the mode toggle listener, without the availability check and the
            // network broadcast.
            SetFeatureMapMode(featuremode.Trim());
            ToggleIsolateOrDisplayAll(value);
        }
        /// <summary>
        /// Temp MEthod used by the new UI to discover featuremode toggle
        /// </summary>
        /// <param name="featuremode"></param>
        public void SetFeatureToggle(string featuremode)
        {
        }

        public string ReturnTranslationIdOfFeatureMode(string featuremode)
        {
            // Fixed table from mode name to translation id; names are matched exactly, so
            // untrimmed or unknown names return an empty id.
            string id = "";
            if (featuremode == "Landmarks")
            {
                id = "MM212";
            }
            else if (featuremode == "Parts")
            {
                id = "MM211";
            }
            else if (featuremode == "Surfaces")
            {
                id = "MM210";
            }
            else if (featuremode == "Segments")
            {
                id = "MM0384";
            }
            else if (featuremode == "Muscle_Attachments")
            {
                id = "MM0383";
            }
            else if (featuremode == "Impression")
            {
                id = "MM0392";
            }
            else if (featuremode == "Lobes_Sulci")
            {
                id = "MM0388";
            }
            else if (featuremode == "Lobes")
            {
                id = "MM0385";
            }
            else if (featuremode == "Areas")
            {
                id = "MM0386";
            }
            else if (featuremode == "Gyri")
            {
                id = "MM0387";
            }
            return id;
        }

        public void HighlightListener(string subfeaturename)
        {
            // Looks up the game object by the first nine characters before branching, so that
            // prefix has to be a key of subFeatureObjects.
            GameObject subpart = AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects[subfeaturename.Substring(0, 9)].subfeaturegameObject;
            if (!SelectionController.s_MultiSelectionEnabled)
            {
                // Single selection highlights by the full name when it is a key, otherwise by its
                // nine-character prefix; multi-selection focuses the object and hides the
                // subfeature image, as the subfeature toggle does.
                if (AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.ContainsKey(subfeaturename))
                {

                    AnatomyModuleManager.Instance.FeatureMappingManager.HighLightSelectedSubfeature(subfeaturename);
                }
                else
                {
                    AnatomyModuleManager.Instance.FeatureMappingManager.HighLightSelectedSubfeature(subfeaturename.Substring(0, 9));
                }

            }
            else
            {
                subpart.GetComponent<IFocusable>().ToggleFocus(true);
                AnatomyModuleManager.Instance.ModelUIManager._Referencies._DisplaySubfeatureImage.SetActive(false);
            }
        }



    }
}
