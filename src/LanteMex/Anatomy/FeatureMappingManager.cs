/*
 * A singleton manager that loads an XML text asset through Addressables and parses it into a
 * lookup of system id, then feature map mode name, then part id, to a FeatureMapAsset. It then
 * spawns feature map prefabs over anatomy parts. Each spawned map is parented and aligned to its
 * part and the part is hidden. The map goes into _FeatureMapObjects, and every child becomes a
 * SubFeatureMap with a MeshCollider and an initialized BonemapSelect. Events from the regional and
 * systems managers delete, hide or swap maps. Deletion releases the Addressables instance and
 * drops its entries. InitializeFeature must finish before any other method, because it sets the
 * manager references that almost every method dereferences. DestroyFeature undoes the
 * subscriptions and clears the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LanteMex.Anatomy
{
    public class FeatureMappingManager : IFeatureWithDependencies<FeatureMappingManager.FeatureMappingDepedencies>
    {
        #region Singleton

        /// <summary>
        /// Built lazily by Instance on first access. DestroyFeature sets it back to null, so the
        /// next access builds an empty manager that needs InitializeFeature again.
        /// </summary>
        private static FeatureMappingManager _instance;

        public static FeatureMappingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so that instances come only from Instance.
        /// </summary>
        private FeatureMappingManager()
        {
        }
        #endregion
        /// <summary>
        /// Everything InitializeFeature needs. The hover and label callbacks and the
        /// selection-controller flag are copied into the single BonemapSelectDependencies handed to
        /// every BonemapSelect this manager creates.
        /// </summary>
        public class FeatureMappingDepedencies
        {
            public AnatomyDataManager _AnatomyDataManager;
            public SystemsManager _SystemsManager;
            public RegionalManager _RegionalManager;
            public AnatomyModuleManager _AnatomyModuleManager;
            public bool _HasSelectionController;
            public Action<string, Transform> OnHoverEnter;
            public Action OnHoverExit;
            public Action<string, Transform> CreateLabel;
            public Action<string> DestroyLabel;
        }

        /// <summary>
        /// Invoked by SetFeatureButtonList once for each sub-feature id of a freshly spawned map.
        /// </summary>
        public Action<string> SetUpFeatureButtonList;

        /// <summary>
        /// Raised with no id, once per DeleteFeatureMap call and once per DeleteAllFeatureMaps
        /// call.
        /// </summary>
        public Action DeleteFeatureButtons;
        /// <summary>
        /// -----------------------------------------**Local Variables**-----------------------------------------
        /// </summary>
        #region Local Dependencies and Variables

        #region Dictionaries, Lists, and ID's for Storage 

        public Dictionary<string, Dictionary<string, Dictionary<string, FeatureMapAsset>>> _FeatureMapDictionaries = new Dictionary<string, Dictionary<string, Dictionary<string, FeatureMapAsset>>>();
        //Dictionary of FeatureMaps instantiated in scene
        private Dictionary<string, FeatureMap> _FeatureMapObjects = new();
        //Dictionary of subfeature maps instantiated in scene
        private Dictionary<string, SubFeatureMap> _SubFeatureObjects = new();

        /// <summary>
        /// Returns the live dictionary itself, so callers that add or remove entries change the
        /// manager's own state.
        /// </summary>
        public Dictionary<string, FeatureMap> featureMapObjects
        {
            get { return _FeatureMapObjects; }
        }

        public Dictionary<string, SubFeatureMap> subFeatureObjects { get { return _SubFeatureObjects; } }
        #endregion
        #region Event Actions
        /// <summary>
        /// Set by InitializeFeature to DeleteSelectedFeatureMaps and cleared to null by
        /// DestroyFeature, so outside callers must check for null before invoking.
        /// </summary>
        public Action _DeleteSelectedFeatureMaps;
        /// <summary>
        /// Set by InitializeFeature to DeselectSelectedFeaturemap and cleared to null by
        /// DestroyFeature.
        /// </summary>
        public Action _DeleteSelectedFeatureMap;
        /// <summary>
        /// Raised only by SetPartIsFeatureMap, each time it hides a spawned part.
        /// </summary>
        public Action SetHideToggleActive;
        /// <summary>
        /// Raised after a single map spawn and after a whole batch from EnableFeatureMaps.
        /// </summary>
        public Action OnFeatureMapSpawned;
        #endregion
        #region Other Instances
        //Asset Handles
        private AsyncOperationHandle<TextAsset> _featuremapHandleXml;
        /// <summary>
        /// The manager references are set in InitializeFeature and nulled in DestroyFeature.
        /// Outside of those two methods only the module manager and, in init and destroy, the
        /// systems manager are null-checked.
        /// </summary>
        private AnatomyDataManager _anatomyDataManager;
        private SystemsManager _systemsManager;
        private RegionalManager _regionalManager;
        private AnatomyModuleManager _anatomyModuleManager;
        /// <summary>
        /// One shared instance, built in InitializeFeature and passed to every
        /// BonemapSelect.Initialize call in SetUpFeatList.
        /// </summary>
        private BonemapSelectDependencies _bonemapSelectDependencies;
        #endregion
        #endregion
        //Instantiate all Featuremaps as lists of strings and link them to their systems
        public IEnumerator InitializeFeature(FeatureMappingDepedencies depedencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The callback parses every featurepaths entry by splitting on ';' and using part 0 as
            // the key and parts 0 and 1 for the asset. For example, "X;Y" gives key "X" with asset
            // ("X", "Y"). An entry without ';' throws at word[1]. A repeated id, category name or
            // system id throws from Dictionary.Add, which also happens if this runs twice without
            // DestroyFeature clearing the dictionary.
            yield return (LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AddressablesFeaturesMapsTest.xml", (handle) =>
            {
                // Kept so that DestroyFeature can release the loaded XML asset.
                _featuremapHandleXml = handle;

                LoadFeatures featurexml = new();
                featurexml.LoadFeaturesText(_featuremapHandleXml.Result);
                foreach (FeatureMaps maps in featurexml.featuremap)
                {
                    Dictionary<string, Dictionary<string, FeatureMapAsset>> _featuremapstingsPath = new();
                    foreach (FeatureCategories categories in maps.featurecategories)
                    {

                        Dictionary<string, FeatureMapAsset> _featuremapstingsID = new();
                        foreach (string str in categories.featurepaths)
                        {
                            string[] word = str.Split(';');
                            _featuremapstingsID.Add(word[0], new(word[0], word[1]));
                        }
                        _featuremapstingsPath.Add(categories.featuremapcategory, _featuremapstingsID);
                    }
                    _FeatureMapDictionaries.Add(maps.systemid, _featuremapstingsPath);
                }

            }));



            //Set Dependencies
            _anatomyDataManager = depedencies._AnatomyDataManager;
            // These references are assigned only after the load above has been yielded on, so the
            // manager is not ready until this whole coroutine has completed.
            _systemsManager = depedencies._SystemsManager;
            _regionalManager = depedencies._RegionalManager;
            _anatomyModuleManager = depedencies._AnatomyModuleManager;
            // Built once here. All BonemapSelect components created later share this object, so
            // its callbacks are fixed at initialization time.
            _bonemapSelectDependencies = new()
            {
                _FeatureMappingManager = this,
                _AnatomyDataManager = _anatomyDataManager,
                _AnatomyModuleManager = depedencies._AnatomyModuleManager,
                HasSelectionController = depedencies._HasSelectionController,
                OnHoverEnter = depedencies.OnHoverEnter,
                OnHoverExit = depedencies.OnHoverExit,
                CreateLabel = depedencies.CreateLabel,
                DestroyLabel = depedencies.DestroyLabel
            };

            //Subscribe to regional and system managers
            _regionalManager.OnSameGender += FeatureMapExistsinRegional;
            
            // The systems manager may be null and is then simply not subscribed. The regional
            // manager above is dereferenced unconditionally and must be set.
            if (_systemsManager != null)
            {
                _systemsManager.RemoveGenderFeatureMapsOnSelectionChange += RemoveGenderFeatureMapsOnSelectionChange;
            }

            // Exposes the two private selection helpers as delegates for outside code.
            _DeleteSelectedFeatureMaps = DeleteSelectedFeatureMaps;
            _DeleteSelectedFeatureMap = DeselectSelectedFeaturemap;
        }

        /// <summary>
        /// Undoes InitializeFeature: unsubscribes both events, releases the XML handle and empties
        /// all three dictionaries. The spawned GameObjects are dropped from the dictionaries
        /// without ReleaseInstance; DeleteAllFeatureMaps is the method that releases them.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _regionalManager.OnSameGender -= FeatureMapExistsinRegional;
            if (_systemsManager != null)
            {
                _systemsManager.RemoveGenderFeatureMapsOnSelectionChange -= RemoveGenderFeatureMapsOnSelectionChange;
            }
            Addressables.Release(_featuremapHandleXml);
            _FeatureMapDictionaries.Clear();
            featureMapObjects.Clear();
            _SubFeatureObjects.Clear();
            _anatomyModuleManager = null;
            _anatomyDataManager = null;
            _regionalManager = null;
            _systemsManager = null;
            _bonemapSelectDependencies = null;
            _DeleteSelectedFeatureMaps = null;
            _DeleteSelectedFeatureMap = null;
            // After this, Instance returns a brand-new manager with empty dictionaries.
            _instance = null;
            yield return null;
        }

        //****************************Featuremap Manager Methods******************************//

        #region Featuremap Spawning, Intitialization and Destruction

        private void IntitializeFeatureMapGameObject(string featureMapId, FeatureMapModes featuremapmode, GameObject gameObject, Action oncomplete = null)
        //This Method Intialize the FeatureMaps that are soawned from the featuremap manager takes a gameobject.
        //The gameobject is asigned the parent of the spawned part and its
        //postion, Scale and Rotation are copied from the part. A list of child names
        //is then used to create a new featuremap, which contains all the relecvent information listed below. The featuremap is then added in the FeatureMaps Dictionary.
        {
            // Zeroes the first child's local offset and rotation so the content sits on the root.
            // The prefab must have at least one child or GetChild(0) throws.
            gameObject.transform.GetChild(0).localPosition = Vector3.zero;
            gameObject.transform.GetChild(0).localEulerAngles = Vector3.zero;
            // Puts the map under the same parent as the spawned part, then copies the part's
            // transform values onto it.
            gameObject.transform.parent = _anatomyDataManager.GetParentTransformOfSpawnedPart(featureMapId);
            _anatomyDataManager.CopyTransformValuesFromPart(gameObject.transform, featureMapId);

            // Sub-feature ids are the full child name in Muscle_Attachments mode and the first 9
            // characters otherwise. For example, a child named "ABCDEFGHI_x" gives "ABCDEFGHI".
            // These match the keys SetUpFeatList writes into _SubFeatureObjects. Outside that mode
            // every child name needs at least 9 characters or the slice throws.
            List<string> list = new List<string>();
            foreach (Transform child in gameObject.transform.GetChild(0).transform)
            //Get A List of the Sub Feature map Indexes from the list of children 
            {
                if (featuremapmode == FeatureMapModes.Muscle_Attachments)
                {
                    list.Add(child.name);
                }
                else
                {
                    list.Add(child.name[..9]);
                }
            }
            // The map id and dictionary key come from the first 9 characters of the spawned
            // object's name, not from featureMapId. That prefix must therefore equal the part id
            // for the part lookups in other methods to hit the same part.
            FeatureMap featuremap = new()
            {
                id = gameObject.name[..9],
                featuremapGameobject = gameObject,
                _featuremapParent = gameObject.transform.parent,
                subfeatureids = list,
                featureMode = featuremapmode
            };
            // On a duplicate id the earlier map is deleted and replaced by this one, and the part
            // keeps its feature map flag.
            if (_FeatureMapObjects.ContainsKey(gameObject.name[..9]))
            {
                DeleteFeatureMap(gameObject.name[..9]);
                // Needed because DeleteFeatureMap clears the part's _IsFeatureMap flag.
                SetPartIsFeatureMap(gameObject.name[..9]);
            }
            // Any earlier entry under this key was removed just above, so Add does not throw on a
            // respawn.
            _FeatureMapObjects.Add(gameObject.name[..9], featuremap);
            // Must follow the Add, because SetUpFeatList reads the map back from
            // _FeatureMapObjects.
            SetUpFeatList(gameObject.name[..9], featuremapmode);
            oncomplete?.Invoke();
        }

        /// <summary>
        /// Does nothing, and raises no event, when the id is not among the spawned parts.
        /// </summary>
        private void SetPartIsFeatureMap(string featuremapid)
        //Set the IsFeatureMap flag of the spawned part, hide the part and raise SetHideToggleActive
        {
            if (_anatomyDataManager._SpawnedParts.ContainsKey(featuremapid))
            {
                _anatomyDataManager._SpawnedParts[featuremapid]._PartStateData._IsFeatureMap = true;
                _anatomyDataManager._SpawnedParts[featuremapid]._PartGameObject.SetActive(false);
                SetHideToggleActive?.Invoke();
            }
        }

        /// <summary>
        /// Enlists the instantiation as a sequence feature instead of running it directly. When the
        /// object arrives, the callbacks run in this order: registration, which starts the
        /// button-list coroutine without waiting for it; OnFeatureMapSpawned; onComplete; and
        /// returnModel. onComplete can therefore run before the buttons exist.
        /// </summary>
        public void SpawnBonemaps(string featuremapId, FeatureMapModes featuremapmode, Dictionary<string, FeatureMapAsset> featuredict, Action onComplete, Action<GameObject> returnModel = null)
        {
            //Instantiates addressable in scene
            IEnumerator enumerable = LoadAddressablesRemote.InstatiateGameObject(featuredict.GetValueOrDefault(featuremapId)._Address, (modelsystem) =>
            {


                IntitializeFeatureMapGameObject(featuremapId, featuremapmode, modelsystem, () =>
                {

                    if (_anatomyModuleManager != null)
                    {
                        CoroutineInvoker.Instance.StartCoroutine(SetFeatureButtonList(featuremapId));
                    }
                });

                OnFeatureMapSpawned?.Invoke();
                onComplete?.Invoke();
                returnModel?.Invoke(modelsystem);
            });
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(enumerable));
        }

        /// <summary>
        /// Hides the part and flags it as a feature map first, but only when at least one part is
        /// spawned, then queues the spawn.
        /// </summary>
        public void EnableFeatureMap(string featuremapid, FeatureMapModes featuremapmode, Dictionary<string, FeatureMapAsset> featuredict, Action onComplete, Action<GameObject> returnModel = null)
        {
            if (_anatomyDataManager._SpawnedParts.Count > 0)
            {
                SetPartIsFeatureMap(featuremapid);
            }
            SpawnBonemaps(featuremapid, featuremapmode, featuredict, onComplete, returnModel);
        }

        /// <summary>
        /// Counts down through the ids. For each id it deletes any existing map and queues a new
        /// one only if featuredict has an entry. The queued list is therefore in reverse input
        /// order. When no parts are spawned at all, nothing is queued and the loading screen is
        /// closed. onComplete is passed to each map's button-list coroutine, so it runs once per
        /// spawned map and never when the module manager is null.
        /// </summary>
        public void EnableFeatureMaps(List<string> multiselectionsids, FeatureMapModes featuremapmode, Dictionary<string, FeatureMapAsset> featuredict, Action onComplete)
        {
            List<string> newfeaturemaps = new();

            if (_anatomyDataManager._SpawnedParts.Count > 0)
            {
                Tester.Log("Rework existing feature map deletion", "white");
                for (int i = multiselectionsids.Count - 1; i >= 0; i--)
                {
                    if (_FeatureMapObjects.ContainsKey(multiselectionsids[i]))
                    {
                        DeleteFeatureMap(multiselectionsids[i]);
                    }
                    if (featuredict.ContainsKey(multiselectionsids[i]))
                    {
                        SetPartIsFeatureMap(multiselectionsids[i]);
                        newfeaturemaps.Add(multiselectionsids[i]);
                    }
                }
            }
            if (newfeaturemaps.Count > 0)
            {
                // The address selector reads dict[id]._Address. The per-object callback registers
                // each map under info._Id. The last two callbacks raise OnFeatureMapSpawned and
                // forward a percentage to the loading UI.
                IEnumerator enumerable = LoadAddressablesRemote.InstatiateListOfGameObjectsFromDictinary(newfeaturemaps, featuredict, (dict, id) => dict[id]._Address, (go, info, index) =>
                {
                    IntitializeFeatureMapGameObject(info._Id, featuremapmode, go);

                    if (_anatomyModuleManager != null)
                    {
                        CoroutineInvoker.Instance.StartCoroutine(SetFeatureButtonList(info._Id, onComplete));
                    }

                }, () => OnFeatureMapSpawned?.Invoke(), (percent) => LoadingUIManager.Instance.LoadingPercent(percent));
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(enumerable));
            }
            else
            {
                // Closed here because, with nothing queued, no spawn callback would close it.
                LoadingUIManager.Instance.CloseLoadingScreen();
            }
        }

        /// <summary>
        /// Deletes the map and shows the original part again. An id with no map is ignored.
        /// </summary>
        public void ShowObjectWithoutFeaturemap(string featuremapid)
        {
            if (_FeatureMapObjects.ContainsKey(featuremapid))
            {
                DeleteFeatureMap(featuremapid);
                if (_anatomyDataManager._SpawnedParts.Count > 0)
                {
                    if (_anatomyDataManager._SpawnedParts.ContainsKey(featuremapid))
                    {
                        _anatomyDataManager._SpawnedParts[featuremapid]._PartGameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a map for the id, or the indexer throws. When any part is spawned, this id must
        /// also be one of them.
        /// </summary>
        public void ShowObjectWithFeatureMap(string featuremapid)
        {
            featureMapObjects[featuremapid].featuremapGameobject.SetActive(true);
            if (_anatomyDataManager._SpawnedParts.Count > 0)
            {
                _anatomyDataManager._SpawnedParts[featuremapid]._PartGameObject.SetActive(false);
            }
        }

        //****************************Subfeature Methods******************************//

        #region Subfeature Methods

        //Set Up element list for featurelistbutton

        private void SetUpFeatList(string featuremap, FeatureMapModes featuremapmode)
        {


            // Outside Muscle_Attachments mode, children that share a 9-character prefix all get
            // components, but only the first is registered. In Muscle_Attachments mode each full
            // name is its own key.
            foreach (Transform child in _FeatureMapObjects[featuremap].featuremapGameobject.transform.GetChild(0).transform)
            //This Method Get a list of all the Sub features in the instantiated feature map gameobject, it then creates a subfeature map which holds all the 
            //relevant data to be passed into the subfeature map object and the feature map object. the subfeature map is then added to the subfeature 
            //dictionary which is used to access the subfeatures via a script i.e to change their materials or highlight.
            {
                //Instatiate the subfeature
                SubFeatureMap subfeaturemap = new()
                {
                    featuremapid = featuremap,
                    subfeaturegameObject = child.gameObject,
                    subfeaturename = child.gameObject.name,
                    subfeatureid = child.gameObject.name[..9]
                };
                // Gives each sub-feature a collider, which GetFeatureMapBounds reads to frame the
                // camera.
                subfeaturemap.subfeaturegameObject.AddComponent<MeshCollider>();
                subfeaturemap.subfeaturegameObject.AddComponent<BonemapSelect>()._PartID = featuremap;
                subfeaturemap.subfeaturegameObject.GetComponent<BonemapSelect>().Initialize(_bonemapSelectDependencies);
                if (featuremapmode == FeatureMapModes.Muscle_Attachments)
                {
                    subfeaturemap.subfeaturegameObject.GetComponent<BonemapSelect>()._SubfeatureId = child.gameObject.name;
                    // In Muscle_Attachments mode the selection id is the first 8 characters of the
                    // child name.
                    subfeaturemap.subfeaturegameObject.GetComponent<BonemapSelect>()._Id = child.gameObject.name[..8];
                    if (!_SubFeatureObjects.ContainsKey(child.gameObject.name))
                    {
                        _SubFeatureObjects.Add(child.gameObject.name, subfeaturemap);
                    }
                }
                else
                {
                    subfeaturemap.subfeaturegameObject.GetComponent<BonemapSelect>()._SubfeatureId = child.gameObject.name[..9];
                    string SFid = "";
                    // When the language controller returns the 9-character id unchanged, the
                    // selection id drops to 8 characters; otherwise it keeps all 9. For example,
                    // "ABCDEFGHI" with no different translation becomes "ABCDEFGH".
                    if (child.gameObject.name[..9] == Languages.LanguagesController.Instance.ReturnTranslationofId(child.gameObject.name[..9]))
                    {
                        SFid = child.gameObject.name[..8];
                    }
                    else
                    {
                        SFid = child.gameObject.name[..9];
                    }
                    subfeaturemap.subfeaturegameObject.GetComponent<BonemapSelect>()._Id = SFid;
                    // First child wins; a later child with the same prefix leaves the existing
                    // entry in place.
                    if (!_SubFeatureObjects.ContainsKey(child.gameObject.name[..9]))
                    {
                        _SubFeatureObjects.Add(child.gameObject.name[..9], subfeaturemap);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Yields a frame whenever the counter is a multiple of 100 before it is incremented, so
        /// waits follow buttons 1, 101, 201 and so on. For 250 ids that gives three frame waits,
        /// plus one more frame before onComplete. The id must still be a key in _FeatureMapObjects
        /// when the coroutine starts.
        /// </summary>
        IEnumerator SetFeatureButtonList(string id = "", Action onComplete = null)
        {
            Tester.Log("needs pooling", "white");
            //Stagger the button creation, waiting a frame every 100 buttons
            int steps = 0;
            foreach (string subfeatureids in _FeatureMapObjects[id].subfeatureids)
            {
                SetUpFeatureButtonList?.Invoke(subfeatureids);
                if (steps % 100 == 0)
                    yield return new WaitForEndOfFrame();
                steps++;
            }

            yield return null;
            onComplete?.Invoke();

        }

        /// <summary>
        /// The loop body runs only when at least one part is spawned. Every key must also be in
        /// _PartInfos or the lookup throws.
        /// </summary>
        public void ShowFeatureMapsOnEnableSystem(string systemId)
        //when The system is enabled from the systems, check the feature map dictionary if the 
        //system Id matches the passed in one if yes then enable the feature map gameobject.
        {
            //Get if any Featuremaps exist in the sceene
            if (_FeatureMapObjects.Count > 0)
            {
                foreach (string key in _FeatureMapObjects.Keys)
                {
                    if (_anatomyDataManager._SpawnedParts.Count > 0)
                    {
                        if (_anatomyDataManager._SpawnedParts.ContainsKey(key))
                        {
                            // Each part that has a map is hidden, whatever its system; only the
                            // maps of the given system are shown.
                            _anatomyDataManager._SpawnedParts[key]._PartGameObject.SetActive(false);
                        }
                        if (_FeatureMapObjects.ContainsKey(key))
                        {
                            if (_anatomyDataManager._PartInfos[key]._SystemId == systemId)
                            {
                                _FeatureMapObjects[key].featuremapGameobject.SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only deactivates the given system's maps; their parts stay hidden. Nothing happens when
        /// no parts are spawned.
        /// </summary>
        public void DisableFeatureMapsOnDisableSystem(string systemId)
        //when The system is disabled from the systems, check the feature map dictinoary if the 
        //system Id matches the passed in one if yes then disable the feature map gameobject.
        {
            //get if any featuremaps exist in the sceene

            if (_FeatureMapObjects.Count > 0)
            {
                foreach (string key in _FeatureMapObjects.Keys)
                {
                    if (_anatomyDataManager._SpawnedParts.Count > 0)
                    {

                        if (_FeatureMapObjects.ContainsKey(key))
                        {
                            if (_anatomyDataManager._PartInfos[key]._SystemId == systemId)
                            {
                                _FeatureMapObjects[key].featuremapGameobject.SetActive(false);

                            }
                        }
                    }
                }
            }
        }
        //Methods associated with selecion and deleting feature maps.

        private void RemoveGenderFeatureMapsOnSelectionChange(Gender gender)
        {
            // Runs the swap as a coroutine on the shared invoker.
            CoroutineInvoker.Instance.StartCoroutine(ChangeFeatureMapGender(gender));
        }

        /// <summary>
        /// Counts down so that DeleteFeatureMap removing entry i still leaves indices 0 to i-1 to
        /// visit. The whole loop runs in one frame, and the only yield is at the end. Each pass
        /// first calls DeleteSelectedFeatureMaps, so highlights are cleared and the selection list
        /// is empty after the first pass.
        /// </summary>
        IEnumerator ChangeFeatureMapGender(Gender gender)
        {
            for (int i = _FeatureMapObjects.Count - 1; i >= 0; i--)
            {
                DeleteSelectedFeatureMaps();
                KeyValuePair<string, FeatureMap> element = _FeatureMapObjects.ElementAt(i);
                string id = element.Key;
                // Only maps whose part has a different gender and is not SHARED are removed;
                // matching and SHARED maps stay.
                if (_anatomyDataManager._PartInfos[id]._Gender != gender && _anatomyDataManager._PartInfos[id]._Gender != Gender.SHARED)
                {
                    DeleteFeatureMap(id);
                    string systemId = _anatomyDataManager._PartInfos[id]._SystemId;
                    if (!string.IsNullOrEmpty(_anatomyDataManager._PartInfos[id]._OppositeGenderId))
                    {
                        // The original part is shown again only when an opposite-gender id exists.
                        // Without one, the map is deleted and the part stays hidden.
                        if (_anatomyDataManager._SpawnedParts.ContainsKey(id)) _anatomyDataManager._SpawnedParts[id]._PartGameObject.SetActive(true);
                        // The category key is the feature mode's enum name, so the XML category
                        // names must equal those names for a replacement to be found.
                        if (_anatomyDataManager._SpawnedParts.ContainsKey(_anatomyDataManager._PartInfos[id]._OppositeGenderId) && _FeatureMapDictionaries[systemId].ContainsKey(element.Value.featureMode.ToString()))
                        {
                            if (_FeatureMapDictionaries[systemId][element.Value.featureMode.ToString()].ContainsKey(_anatomyDataManager._PartInfos[id]._OppositeGenderId))
                            {
                                // Spawns the same mode's map on the opposite-gender part, then
                                // turns the loading screen off in its completion callback.
                                EnableFeatureMap(_anatomyDataManager._PartInfos[id]._OppositeGenderId, element.Value.featureMode, _FeatureMapDictionaries[systemId][element.Value.featureMode.ToString()], () => LoadingUIManager.Instance.EnableLoadingScreen(false));
                            }
                        }
                    }

                }
            }
            yield return null;
        }
        //On a regional merge hide the parts under the feature maps, otherwise delete the feature maps

        public void FeatureMapExistsinRegional(bool regionalmerge)
        {
            // Counts down because the delete branch removes the current entry while the loop walks
            // by index.
            if (featureMapObjects.Keys.Count != 0)
            {
                for (int i = _FeatureMapObjects.Keys.Count - 1; i >= 0; i--)
                {
                    KeyValuePair<string, FeatureMap> element = _FeatureMapObjects.ElementAt(i);
                    string key = element.Key;

                    if (regionalmerge)
                    {

                        // On a merge only the parts are hidden; the maps keep their current active
                        // state.
                        if (_anatomyDataManager._SpawnedParts.ContainsKey(key))
                        {
                            _anatomyDataManager._SpawnedParts[key]._PartGameObject.SetActive(false);

                        }

                    }
                    else
                    {
                        DeleteFeatureMap(key);
                    }

                }
            }
        }

        /// <summary>
        /// Only deactivates maps. The selected map is not reactivated, so if it was already hidden
        /// it stays hidden.
        /// </summary>
        public void HideFeatureMapsOnIsolate(string selectedid)
        //When isolate is selected from the Edit Menu, the selected feature map id is
        //cross referened with the featuremapObject dictionary and the 
        //remaining featuremap objects are set to inactive
        {
            foreach (var subfeaturemap in featureMapObjects)
            {
                if (subfeaturemap.Key != selectedid)
                {
                    subfeaturemap.Value.featuremapGameobject.SetActive(false);
                }

            }
        }

        //When isolate is selected from the Edit Menu, the selected feature map ids are
        //cross referened with the featuremapObject dictionary and the 
        //remaining featuremap objects are set to inactive
        public void HideFeatureMapsOnIsolate(List<string> selectedids)
        {
            // Same as the single-id version; each map is checked against the list by a linear
            // Contains.
            foreach (var subfeaturemap in featureMapObjects)
            {
                if (!selectedids.Contains(subfeaturemap.Key))
                {
                    subfeaturemap.Value.featuremapGameobject.SetActive(false);
                }

            }
        }

        /// <summary>
        /// Resets each part's flag and shows it, releases every map instance and empties both
        /// dictionaries. DeleteFeatureButtons is raised once, and true is always returned.
        /// </summary>
        public bool DeleteAllFeatureMaps()
        {
            foreach (var entry in _FeatureMapObjects.Values)
            {
                if (_anatomyDataManager._SpawnedParts.ContainsKey(entry.id))
                {
                    _anatomyDataManager._SpawnedParts[entry.id]._PartStateData._IsFeatureMap = false;
                    _anatomyDataManager._SpawnedParts[entry.id]._PartGameObject.SetActive(true);
                }
                Addressables.ReleaseInstance(entry.featuremapGameobject);
            }
            _FeatureMapObjects.Clear();
            _SubFeatureObjects.Clear();

            DeleteFeatureButtons?.Invoke();
            return true;
        }

        /// <summary>
        /// The id must have a map, or the indexer throws. The part's flag is cleared but the part
        /// is not reactivated; callers such as ShowObjectWithoutFeaturemap do that themselves.
        /// </summary>
        public void DeleteFeatureMap(string featuremapid)
        {
            if (_anatomyDataManager._SpawnedParts.ContainsKey(featuremapid))
            {
                _anatomyDataManager._SpawnedParts[featuremapid]._PartStateData._IsFeatureMap = false;
            }

            foreach (string subfeatureid in featureMapObjects[featuremapid].subfeatureids)
            {
                // Tries the 9-character prefix key first, then the full id, which matches
                // Muscle_Attachments entries. Every stored id needs at least 9 characters or
                // Substring throws. Remove on a missing key returns false without throwing.
                if (_SubFeatureObjects.ContainsKey(subfeatureid.Substring(0, 9)))
                {
                    _SubFeatureObjects.Remove(subfeatureid.Substring(0, 9));
                }
                else
                {
                    _SubFeatureObjects.Remove(subfeatureid);
                }
            }
            DeleteFeatureButtons?.Invoke();
            // The instance is released before the entry is removed, while the GameObject reference
            // can still be read from it.
            Addressables.ReleaseInstance(featureMapObjects[featuremapid].featuremapGameobject);
            _FeatureMapObjects.Remove(featuremapid);
        }

        /// <summary>
        /// Leaves the maps in place. It only disables the highlight on each sub-feature of the
        /// selected maps, then empties the static selection list.
        /// </summary>
        private void DeleteSelectedFeatureMaps()
        {
            for (int i = BonemapSelect._SelectedFeatureIds.Count - 1; i >= 0; i--)
            {
                if (featureMapObjects.ContainsKey(BonemapSelect._SelectedFeatureIds[i]))
                {
                    //for subfeature remove all highlights
                    foreach (string element in featureMapObjects[BonemapSelect._SelectedFeatureIds[i]].subfeatureids)
                    {
                        if (subFeatureObjects.ContainsKey(element))
                        {
                            // Skips sub-features whose GameObject compares equal to null, as a
                            // destroyed Unity object does.
                            if (subFeatureObjects[element].subfeaturegameObject != null)
                            {
                                subFeatureObjects[element].subfeaturegameObject.GetComponent<BonemapSelect>().DisableHighlight();
                            }
                        }
                    }



                }
            }
            // Clears the list even when none of the ids matched a map.
            BonemapSelect._SelectedFeatureIds.Clear();
        }


        /// <summary>
        /// The sub-feature whose key matches is selected and every other one is deselected. The
        /// matching entry's GameObject is used without a null check, unlike the others.
        /// </summary>
        public void HighLightSelectedSubfeature(string settoggleselectionid)
        {
            for (int i = _SubFeatureObjects.Keys.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, SubFeatureMap> element = _SubFeatureObjects.ElementAt(i);
                string key = element.Key;
                SubFeatureMap value = element.Value;

                if (key == settoggleselectionid)
                {
                    value.subfeaturegameObject.GetComponent<BonemapSelect>().OnSelect();
                }
                else if (key != settoggleselectionid)
                {
                    if (value.subfeaturegameObject != null)
                    {
                        value.subfeaturegameObject.GetComponent<BonemapSelect>().OnDeselect(true);
                    }
                }
            }
        }

        public void DeselectSelectedFeaturemap()
        //Deselcts the currently selected subfeature map if it exists
        //by calling the OnDeselect Method of its BonemapSelect.
        {
            // Does nothing when no sub-feature is selected, when its key is not registered, or
            // when its GameObject is gone.
            if (!string.IsNullOrEmpty(BonemapSelect._SelectedSubfeatureId))
            {
                if (subFeatureObjects.ContainsKey(BonemapSelect._SelectedSubfeatureId))
                {
                    if (subFeatureObjects[BonemapSelect._SelectedSubfeatureId].subfeaturegameObject != null)
                    {
                        subFeatureObjects[BonemapSelect._SelectedSubfeatureId].subfeaturegameObject.GetComponent<BonemapSelect>().OnDeselect(true);
                    }
                }
            }
        }

        #endregion

        Vector3 CalculateCameraFocusPositionFeatureMap(string featuremapid)
        {
            //Create a bounding box around the whole reconstruction by adding colliders of all children
            Bounds bounds = new(featureMapObjects[featuremapid].featuremapGameobject.transform.position, Vector3.zero);
            // Replaces the zero-size bounds created on the line above.
            bounds = GetFeatureMapBounds(featuremapid);

            //Offsetting bounding box to make the reconstruction not appear to big
            float boundOffset = 2f;

            float maxSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            // Height of the view per unit of distance, 2·tan(fov/2). For a 60° field of view this
            // is 2·tan 30° ≈ 1.155.
            float fov = 2f * Mathf.Tan(0.5f * Mathf.Deg2Rad * CameraController.s_Instance._CameraRef.fieldOfView);
            // Distance at which twice the largest extent fills that height. For maxSize 1 at 60°:
            // 2·1/1.155 ≈ 1.732, then plus 0.5 gives about 2.232.
            float distance = boundOffset * maxSize / fov;
            distance += 0.5f * maxSize;

            // Moves back from the bounds centre along the camera's current forward, so the viewing
            // direction is kept and only the position changes.
            Vector3 focusPosition = bounds.center - distance * CameraController.s_Instance._CameraRef.transform.forward;
            return focusPosition;
        }
        /// <summary>
        /// Starts from a zero-size box at the root's position, so the root is always inside the
        /// result. It then grows the box by each sub-feature collider's bounds, which Unity gives
        /// in world space. Every sub-feature id must be a key in subFeatureObjects or the indexer
        /// throws.
        /// </summary>
        Bounds GetFeatureMapBounds(string featuremapid)
        {
            //Create a bounding box around the whole reconstruction by adding colliders of all children
            Bounds bounds = new(featureMapObjects[featuremapid].featuremapGameobject.transform.position, Vector3.zero);
            foreach (string subfeatureids in featureMapObjects[featuremapid].subfeatureids)
            {
                // Uses Unity's implicit bool on the component, so sub-features without a collider
                // are skipped.
                if (subFeatureObjects[subfeatureids].subfeaturegameObject.GetComponent<Collider>())
                {
                    bounds.Encapsulate(subFeatureObjects[subfeatureids].subfeaturegameObject.GetComponent<Collider>().bounds);
                }
            }
            return bounds;
        }

        #region Focus Feature Map
        /// <summary>
        /// Passing false does nothing. The catch takes any exception, including ones thrown by the
        /// camera calls, and logs it with the same missing-id message.
        /// </summary>
        public void ToggleFocusFeature(bool value, string selectedid)
        {
            try
            {
                GameObject gameObject = featureMapObjects[selectedid].featuremapGameobject;
                if (value)
                {
                    ModelTransformInteractionControllerPC.s_Instance.SetTransformToRotateAround(gameObject.transform);
                    CameraController.s_Instance.SetCameraPosition(CalculateCameraFocusPositionFeatureMap(selectedid));
                }
            }
            catch
            {
                Tester.PrintString("featuremapsObjects does not contain " + selectedid, "white");
            }
        }
        #endregion
        #region Scene Management
        /// <summary>
        /// Takes a snapshot of every live map. The system id is read through
        /// AnatomyDataManager.Instance, not the injected reference, and each key must be in
        /// _PartInfos.
        /// </summary>
        public List<FeatureMapInfo> GetFeatureMapInfo()
        {
            List<FeatureMapInfo> featureMapInfos = new();
            foreach (var vF in _FeatureMapObjects)
            {
                featureMapInfos.Add(new FeatureMapInfo()
                {
                    _Id = vF.Key,
                    _SystemId = AnatomyDataManager.Instance._PartInfos[vF.Key]._SystemId,
                    _FeatureMapMode = vF.Value.featureMode
                });
            }
            return featureMapInfos;
        }

        /// <summary>
        /// Each entry's system id and mode name must both exist in the loaded dictionaries or the
        /// lookup throws. Each map is enlisted separately with an empty completion callback.
        /// </summary>
        public void SpawnFeatureMapsFromScene(List<FeatureMapInfo> featureMapInfos)
        {

            foreach (FeatureMapInfo info in featureMapInfos)
            {
                EnableFeatureMap(info._Id, info._FeatureMapMode, _FeatureMapDictionaries[info._SystemId][info._FeatureMapMode.ToString()], () => { });
            }

        }

        /// <summary>
        /// Returns false when any registered sub-feature's BonemapSelect _Id equals the id, or when
        /// the id starts with "MI". It returns true for a null or empty id and when nothing
        /// matches. The loop keeps scanning after a match.
        /// </summary>
        public bool GetSubFeatureInfo(string id)
        {
            bool flag = true;
            if (!string.IsNullOrEmpty(id))
            {
                foreach (var subFeatureObject in _SubFeatureObjects)
                {
                    if (subFeatureObject.Value.subfeaturegameObject.GetComponent<BonemapSelect>()._Id == id)
                    {
                        flag = false;
                    }
                }
                if (id.StartsWith("MI"))
                {
                    flag = false;
                }
            }
            return flag;
        }
        #endregion
    }
}
