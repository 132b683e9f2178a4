/*
 * Loads, spawns and plays "actions": sets of model parts moved by a shared bone rig and driven by
 * one Animator per system. InitializeFeature starts several Addressables loaders at once: part
 * addresses, bone and pose data, action XMLs, clip addresses, the rig and the base controller.
 * Once they all finish, it binds each part to its rig bones. EnableAction then stores the action
 * as cached, rewinds the animators and reads the part list from the action XML. It keeps parts
 * that are already spawned, releases the others, spawns the missing ones and loads one clip per
 * system into an override controller. Playback steps are queued on CoroutineInvoker. The keys of
 * _animationClips decide which animators play, stop and seek. The cached action and transform
 * values let SelectActionMode restore the scene after action mode is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LanteMex.DevelopmentTools;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LanteMex.Utilities.Files;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Singleton feature with a private constructor, so the only instance comes through Instance.
    /// DestroyFeature clears that instance, so InitializeFeature must run again before the next
    /// use.
    /// </summary>
    public class ActionsManager : IFeature
    {
        #region FIELDS

        /// <summary>
        /// Addressables label for the per-action XML files; InitializeActionXMLS stores them in
        /// _actionXMLsDict keyed by asset name.
        /// </summary>
        private const string ANIMATION_LABEL = "xmlanimations";
        /// <summary>
        /// Label used only to collect clip addresses, not the clips themselves; each clip is loaded
        /// when an action that needs it is spawned.
        /// </summary>
        private const string ANIMATION_CLIP_LABEL = "animationclip";
        /// <summary>
        /// Name passed to SimpleXmlList when the favorites list is created at the end of
        /// InitializeFeature.
        /// </summary>
        private const string FAVORITE_ACTIONS_LIST_NAME = "FavoriteActions";
        /// <summary>
        /// When this key is in _animationClips, PlayPauseAnimation switches every system to the
        /// heart speed set.
        /// </summary>
        private const string HEART_SYSTEM_ID = "S08_HEART";

        // Animator parameter names
        private const string ANIMATOR_PARAM_LOOP = "AnimationLoop";
        /// <summary>
        /// This parameter and ANIMATOR_PARAM_LOOP are both set true on an animator in
        /// TryPlayClipFromHandle once its clip is in place.
        /// </summary>
        private const string ANIMATOR_PARAM_PLAYING = "IsPlaying";
        /// <summary>
        /// State that Play, StopAnimation and SetToTime restart on every system animator.
        /// </summary>
        private const string ANIMATION_STATE_NAME = "ModelAnim";
        /// <summary>
        /// Clip slot in the base controller that the override controller fills with the loaded
        /// action clip.
        /// </summary>
        private const string ANIMATION_CLIP_NAME = "sphereanim";

        // Animation constants
        private const float NON_LOOPING_END_THRESHOLD = 0.95f;
        /// <summary>
        /// With the heart present the heart animator runs at 4.8 and every other system at 0.8, so
        /// the heart moves six times as fast.
        /// </summary>
        private const float HEART_ANIMATION_SPEED = 4.8f;
        private const float NON_HEART_SPEED_DURING_HEART = 0.8f;
        /// <summary>
        /// Speed for every system when no heart clip is in the action; also the starting value set
        /// in InitializeFeature.
        /// </summary>
        private const float DEFAULT_ANIMATION_SPEED = 1f;

        // Delimiters
        private const char ID_BONE_DELIMITER = ';';
        /// <summary>
        /// Splits addressable and hierarchy paths; the last segment is taken as the file or object
        /// name.
        /// </summary>
        private const char PATH_DELIMITER = '/';
        private const char ANIMATION_NAME_DELIMITER = '@';
        /// <summary>
        /// Skinned children are matched to action parts by the part of their name before the first
        /// underscore.
        /// </summary>
        private const char PART_NAME_DELIMITER = '_';

        private static ActionsManager _instance;

        /// <summary>
        /// Has the Reference All the bon asign to all the action Parts 
        /// Has To Match with the List <see cref="_idsAndBoneNames"/>
        /// </summary>
        private Dictionary<string, ActionPart> _ActionParts = new Dictionary<string, ActionPart>();

        //The rig that hold the bons
        private GameObject _animationRig;

        //has all the XML files of the existing actions
        private Dictionary<string, TextAsset> _actionXMLsDict = new Dictionary<string, TextAsset>();
        /// <summary>
        /// Kept so DestroyFeature can release each action XML; filled with the first handle list
        /// returned for ANIMATION_LABEL.
        /// </summary>
        private List<AsyncOperationHandle<TextAsset>> _actionXMLs = new List<AsyncOperationHandle<TextAsset>>();

        //has All the Animators for all parts of the rig.
        private Dictionary<string, Animator> _actionAnimators = new Dictionary<string, Animator>();

        //Animator controller Handle
        private AsyncOperationHandle<RuntimeAnimatorController> _animatorControllerHandle;

        /// <summary>
        /// DestroyFeature releases this handle only when IsValid, so a default handle that was
        /// never loaded is skipped.
        /// </summary>
        private AsyncOperationHandle<TextAsset> _animationClipsXmlHandle;

        //Has All the animation clip Addresses
        private List<string> _animationClipsAddresses = new List<string>();

        //Has the References of the currently Selected Addresses that were selected by the Action XML files 
        private Dictionary<string, string> _animationClips = new Dictionary<string, string>();

        //Has the Currently spawned action Gameobjects assigned by the part id 
        private Dictionary<string, GameObject> _spawnedActionPartsGameObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Has the Currently spawned Action Addressable Gameobject asigned by the System id 
        /// </summary>
        private Dictionary<string, GameObject> _spawnedActionSystemGameObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Has the Currently spawned action Addressanle Gameobject asigned by the Subystem id  
        /// </summary>
        private Dictionary<string, GameObject> _spawnedActionSubsystemGameObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Action restored by SelectActionMode. EnableAction and CacheActionFromScene set it, and
        /// DeleteAndResetCache clears it.
        /// </summary>
        private TextAsset _cachedAction;

        /// <summary>
        /// Model holder pose saved by CacheActions or a scene and reapplied by SelectActionMode; it
        /// starts at the origin with no rotation and unit scale.
        /// </summary>
        private ModelHolderNonVRTransformValues _modelHolderPcTransformValues =
            new ModelHolderNonVRTransformValues(Vector3.zero, Quaternion.identity, Vector3.one);

        /// <summary>
        /// Stays Vector3.zero until something is cached; SelectActionMode reads zero as "use the
        /// camera start position".
        /// </summary>
        private Vector3 _pcCameraPosition;

        /// <summary>
        /// Key into _actionAnimators of the animator whose time GetActionTime reads; each
        /// successful TryPlayClipFromHandle overwrites it, so the last clip to load wins.
        /// </summary>
        private string _longestClipIndex;
        /// <summary>
        /// GetActionTime reads the animator only while this is true; otherwise it returns
        /// _actionLastTime unchanged.
        /// </summary>
        private bool _isPlaying = false;
        /// <summary>
        /// Set true in InitializeFeature. When it is false, GetActionTime stops the action once the
        /// normalized time passes 0.95.
        /// </summary>
        private bool _isLooping;
        /// <summary>
        /// Last normalized time that was read or seeked to, in the range 0 to 1; reset to 0 on stop
        /// and delete.
        /// </summary>
        private float _actionLastTime;
        /// <summary>
        /// Reassigned for each system inside PlayPauseAnimation, so it only holds the last system's
        /// speed.
        /// </summary>
        private float _animationSpeed;
        
        /// <summary>
        /// Created only at the end of InitializeFeature; the favorites methods and
        /// _ActionsFavoriteIds depend on it.
        /// </summary>
        private SimpleXmlList<string> _favoriteActions;

        /// <summary>
        /// Raised by PlaySpawnedAnimation right after playback is started.
        /// </summary>
        public Action OnActionSpawned;
        /// <summary>
        /// Raised by GetActionTime when a non-looping action reaches its end threshold.
        /// </summary>
        public Action OnActionStopped;
        /// <summary>
        /// Raised by SelectActionMode. When an action is cached, it waits until EnableAction
        /// completes.
        /// </summary>
        public Action OnActionModeSelected;
        /// <summary>
        /// Raised at the end of CacheActions, after the holder pose and camera position are stored.
        /// </summary>
        public Action OnActionModeCached;
        public Action ActionOpenedMobile;

        #endregion

        private ActionsManager()
        {
        }

        #region PROPERTIES

        /// <summary>
        /// Created on first access. After DestroyFeature sets _instance to null, the next access
        /// makes a new, uninitialized manager.
        /// </summary>
        public static ActionsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ActionsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Exposes the favorites store's _List directly; it needs InitializeFeature to have created
        /// _favoriteActions.
        /// </summary>
        public List<string> _ActionsFavoriteIds => _favoriteActions._List;

        public ModelHolderNonVRTransformValues _ModelHolderPcTransformValues => _modelHolderPcTransformValues;

        public Vector3 _PcCameraPosition => _pcCameraPosition;

        public Dictionary<string, GameObject> _SpawnedActionPartsGameObjects => _spawnedActionPartsGameObjects;

        /// <summary>
        /// Keyed by TextAsset name; SpawnActionFromScene and CacheActionFromScene compare these
        /// names with a scene's action id.
        /// </summary>
        public Dictionary<string, TextAsset> ActionXmlFiles => _actionXMLsDict;

        /// <summary>
        /// ID of the cached action asset (empty if nothing is cached)
        /// </summary>
        public string _CachedActionId => _cachedAction ? _cachedAction.name : "";

        /// <summary>
        /// One entry per part from AddressablesAnimations.xml, formatted
        /// "id;anchorIndex;bone;bone;...", parsed in InitializeFeature.
        /// </summary>
        private List<string> _idsAndBoneNames;

        /// <summary>
        /// Handles for the two configuration XMLs, kept only so DestroyFeature can release them.
        /// </summary>
        private List<AsyncOperationHandle<TextAsset>> _standardTextHandles =
            new List<AsyncOperationHandle<TextAsset>>();

        /// <summary>
        /// Each loaded clip handle is added here, even when applying the clip fails, and
        /// DeleteAndClearAnimationHandles releases them all.
        /// </summary>
        private List<AsyncOperationHandle<AnimationClip>> _animationClipHandleList =
            new List<AsyncOperationHandle<AnimationClip>>();

        #endregion

        #region EXTRA_CLASS

        /// <summary>
        /// XML container with root element ItemsData. Load copies only the Data* lists from the
        /// file; the array fields keep whatever values they had before.
        /// </summary>
        [Serializable, XmlRoot("ItemsData")]
        public class ExportsAnimationsCameraPosition
        {
            [SerializeField]
            public List<string> DataID = new List<string>();
            [SerializeField]
            public List<string> DataNameID = new List<string>();
            [SerializeField]
            public List<string> DataOrder = new List<string>();
            [SerializeField]
            public List<string> DataDescription = new List<string>();
            [SerializeField]
            public List<int> DataCategory = new List<int>();
            [SerializeField]
            public List<string> DataLocked = new List<string>();
            [SerializeField]
            public List<string> DataElements = new List<string>();
            [SerializeField]
            public List<string> DataFocusCenter = new List<string>();
            [SerializeField]
            public List<string> DataisCacheAnimation = new List<string>();
            [SerializeField]
            public List<string> DataCacheAnimationItem = new List<string>();
            [SerializeField]
            public List<int> DataSubCategorie = new List<int>();
            [SerializeField]
            public List<int> DataChildSubCategorie = new List<int>();
            [SerializeField]
            public string[] Animation_ID;
            [SerializeField]
            public string[] Animation_Description;
            [SerializeField]
            public int[] DisplayOrder;
  
            [SerializeField]
            public bool[] DisableAnimation;
            [SerializeField]
            public int[] OrderGetValue;
            [SerializeField]
            public string[] FocusItem;

            [SerializeField]
            List<string> Animation_IDLocal = new List<string>();
            /// <summary>
            /// These members are private, and XmlSerializer only handles public members, so the
            /// file never fills them.
            /// </summary>
            List<string> Animation_DescriptionLocal = new List<string>();
            List<int> DisplayOrderLocal = new List<int>();
            List<int> OrderGetValueLocal = new List<int>();
            List<bool> DisableAnimationLocal = new List<bool>();
            List<string> FocusItemLocal = new List<string>();

            /// <summary>
            /// Deserializes a temporary instance from the file at path and copies its Data* lists
            /// into this one. FileMode.Open requires the file to exist, and a different root
            /// element makes Deserialize throw.
            /// </summary>
            public void Load(string path)
            {
                var serializer = new XmlSerializer(typeof(ExportsAnimationsCameraPosition));
                var stream = new FileStream(path, System.IO.FileMode.Open);
                var container = serializer.Deserialize(stream) as ExportsAnimationsCameraPosition;
                stream.Close();

                DataisCacheAnimation = container.DataisCacheAnimation;
                DataCacheAnimationItem = container.DataCacheAnimationItem;
                DataNameID =  container.DataNameID;
                DataOrder = container.DataOrder;
                DataID = container.DataID;
                DataDescription = container.DataDescription;
                DataCategory = container.DataCategory;
                DataLocked = container.DataLocked;
                DataElements = container.DataElements;
                DataFocusCenter = container.DataFocusCenter;
                DataSubCategorie = container.DataSubCategorie;
                DataChildSubCategorie = container.DataChildSubCategorie;
            }
        }

        [Serializable, XmlRoot("ItemsDataCategories")]
        public class DataHolderCategories
        {
            [SerializeField]
            public List<string> DataSubCategories = new List<string>();
            [SerializeField]
            public List<string> DataChildSubCategories = new List<string>();
            /// <summary>
            /// Same pattern as ExportsAnimationsCameraPosition.Load: deserialize a temporary
            /// instance from the file and take its two lists.
            /// </summary>
            public void Load(string path)
            {
                var serializer = new XmlSerializer(typeof(DataHolderCategories));
                var stream = new FileStream(path, System.IO.FileMode.Open);
                var container = serializer.Deserialize(stream) as DataHolderCategories;
                stream.Close();

                DataSubCategories = container.DataSubCategories;
                DataChildSubCategories = container.DataChildSubCategories;
                DataChildSubCategories = container.DataChildSubCategories;
            }
        }

        #endregion

        #region LOADING

        /// <summary>
        /// Waits for every loader before binding bones. The binding needs _idsAndBoneNames from
        /// InitializeActionParts, the rig from InitializeAnimationRig and the filled _ActionParts,
        /// so it cannot start earlier.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Playback starts out looping at speed 1, before any action is loaded.
            _isLooping = true;
            _animationSpeed = DEFAULT_ANIMATION_SPEED;

            // Load all required assets in parallel using a list abstraction
            var loadCoroutines = new List<IEnumerator>
            {
                InitializeActionParts(),
                InitializeActionXMLS(),
                InitializeAnimationRig(),
                InitializeActionClips(),
                InitializeAnimatorController()
            };
            yield return CoroutineInvoker.Instance.WaitConcurrentCoroutines(loadCoroutines, null);

            int step = 0;
            // Example: "P1;1;Hip;Spine" collects bones [Hip, Spine] and uses Spine as the root,
            // because the index counts from the third token.
            foreach (string id in _idsAndBoneNames)
            {
                string[] tokens = id.Split(ID_BONE_DELIMITER);
                List<Transform> bones = new List<Transform>();

                for (int j = 2; j < tokens.Length; ++j)
                {
                    // Transform.Find looks up the name or path under the rig and returns null when
                    // nothing matches, so an unknown bone adds a null entry.
                    bones.Add(_animationRig.transform.Find(tokens[j]));
                }

                // Index into the bones list, not into tokens, so 0 means tokens[2].
                int anchorBoneIndex = int.Parse(tokens[1]);
                if (_ActionParts.ContainsKey(tokens[0]))
                {
                    // Parts already read from AddressablesAnimationsPath.xml only get their bones
                    // here. Ids missing from the dictionary get a new entry built from tokens[1],
                    // an empty string and the bones.
                    _ActionParts[tokens[0]]._rootBone = bones[anchorBoneIndex];
                    _ActionParts[tokens[0]]._bones = bones.ToArray();
                }
                else
                {
                    _ActionParts.Add(tokens[0],
                        new ActionPart(tokens[1], "", bones[anchorBoneIndex], bones.ToArray()));
                }

                // step is tested before it is incremented, so the loop yields a frame after
                // entries 0, 50, 100 and so on. This spreads the binding over several frames.
                if (step++ % 50 == 0)
                {
                    yield return null;
                }
            }

            // Created last; favorites are available only after everything else has loaded.
            _favoriteActions = new SimpleXmlList<string>(FAVORITE_ACTIONS_LIST_NAME);
        }

        /// <summary>
        /// Releases what loading acquired: spawned actions, the base controller, clip handles,
        /// configuration and action XML handles, and the rig instance. It then clears the
        /// singleton.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // DeleteActions acts only while the model is in Action mode, so in other modes the
            // spawned objects are left as they are.
            DeleteActions();

            Addressables.Release<RuntimeAnimatorController>(_animatorControllerHandle);
            if (_animationClipsXmlHandle.IsValid())
                Addressables.Release(_animationClipsXmlHandle);
            DeleteAndClearAnimationHandles();

            foreach (AsyncOperationHandle<TextAsset> handle in _standardTextHandles)
            {
                Addressables.Release(handle);
            }

            _standardTextHandles.Clear();

            foreach (AsyncOperationHandle<TextAsset> handle in _actionXMLs)
            {
                Addressables.Release(handle);
            }

            _actionXMLs.Clear();
            _actionXMLsDict.Clear();

            // The rig was instantiated through Addressables, so it is released with
            // ReleaseInstance rather than Destroy.
            Addressables.ReleaseInstance(_animationRig);

            _instance = null;
            yield return null;
        }

        /// <summary>
        /// Each HolderPaths entry is "id;address" and becomes a new ActionPart. A duplicate id
        /// makes Add throw, and an entry without ';' makes values[1] throw. Both are caught and
        /// logged, and that entry is skipped.
        /// </summary>
        private void LoadActionPartsFromHandle(AsyncOperationHandle<TextAsset> handle)
        {
            // Kept for release in DestroyFeature.
            _standardTextHandles.Add(handle);
            LoadDataFromXml loadDataFromXml = new LoadDataFromXml();

            loadDataFromXml.LoadXMLFromString(handle.Result.text);
            foreach (var item in loadDataFromXml.HolderPaths)
            {
                string[] values = item.Split(ID_BONE_DELIMITER);
                try
                {
                    _ActionParts.Add(values[0], new ActionPart(values[0], values[1]));
                }
                catch
                {
                    TesterLogger.LogError("AddressablesAnimationsPath.xml" + item + " failed", "red");
                }
            }
        }

        /// <summary>
        /// Indexes _ActionParts directly, so it must run after LoadActionPartsFromHandle has filled
        /// it. InitializeActionParts yields on the two loads in that order.
        /// </summary>
        private void LoadAnimDataFromHandle(AsyncOperationHandle<TextAsset> handle)
        {
            LoadAnimDataFromXml loadAnimationsFromXml = new LoadAnimDataFromXml();
            _standardTextHandles.Add(handle);
            loadAnimationsFromXml.LoadXMLFromString(handle.Result.text);
            // Stored for the bone binding loop in InitializeFeature.
            _idsAndBoneNames = loadAnimationsFromXml.HolderPaths;
            List<AnimInfo> animInfos = loadAnimationsFromXml.AnimHolderPositions;
            // Entries without an id are skipped. The others set the local position and Euler
            // angles that SpawnActionPartsByList applies to MeshRenderer parts.
            foreach (AnimInfo animInfo in animInfos.ToArray())
            {
                if (animInfo.id != null)
                {
                    _ActionParts[animInfo.id]._Position = animInfo._AnimPosition;
                    _ActionParts[animInfo.id]._EulerAngles = animInfo._AnimRotation;
                }
            }
        }

        private IEnumerator InitializeActionParts()
        {
            // The loads run one after another because LoadAnimDataFromHandle needs the parts
            // created by this first load.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AddressablesAnimationsPath.xml",
                LoadActionPartsFromHandle,
                percent =>
                {
                    // The percent is ignored; the callback only shows a fixed loading label.
                    AnatomyModuleManager.Instance.ModelUIManager.SetBundleLoading($"Action part data");
                });


            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/AddressablesAnimations.xml",
                LoadAnimDataFromHandle,
                percent =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager.SetBundleLoading($"Action animation-bone data");
                });
        }

        private IEnumerator InitializeActionXMLS()
        {
            // One label is requested, so only handles[0] is used.
            yield return LoadAddressablesRemote.LoadAssetsByLabels<TextAsset>(new List<string> { ANIMATION_LABEL }, (handles) =>
            {
                _actionXMLs = handles[0];
            }, null);
            foreach (AsyncOperationHandle<TextAsset> handle in _actionXMLs)
            {
                // Add throws if two action XMLs share the same asset name.
                _actionXMLsDict.Add(handle.Result.name, handle.Result);
            }
        }

        private IEnumerator InitializeAnimationRig()
        {
            yield return LoadAddressablesRemote.InstatiateGameObject("Assets/Animations2021/3D_Organon_Animations_urp.prefab",
                (rig) =>
                {
                    _animationRig = rig;
                    // Parented under the model holder at the model offset, so the rig bones share
                    // the model's space and move with it.
                    rig.transform.parent = AnatomyModuleManager.Instance._ModelHolder.transform;
                    rig.transform.localPosition = AnatomyModuleManager._ModelOffset;
                    // Each direct child of the rig is one system's Animator, keyed by its name.
                    // These names must equal the system keys that FindAnimationClips takes from
                    // clip file names, because later lookups index by those keys.
                    foreach (Transform animator in rig.transform)
                    {
                        _actionAnimators.Add(animator.name, animator.GetComponent<Animator>());
                    }
                }, 
                null,
                (percent) =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager.SetBundleLoading($"Action animation rig");
                });
        }

        private IEnumerator InitializeActionClips()
        {
            yield return LoadAddressablesRemote.LoadAssetAddressesByLabels(new List<string>{ANIMATION_CLIP_LABEL},
                (addressList) =>
                {
                    // Only addresses are stored here; FindAnimationClips filters them when an
                    // action is spawned.
                    _animationClipsAddresses = addressList[0];
                }, null);
        }

        private IEnumerator InitializeAnimatorController()
        {
            yield return LoadAddressablesRemote.LoadAsset<RuntimeAnimatorController>("Assets/Animations2021/AnimationsController2021.controller",
                (handle) =>
                {
                    // Base controller that DeleteActions puts back on every animator, which drops
                    // any override from a previous action.
                    _animatorControllerHandle = handle;
                }, 
                (percent) =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager.SetBundleLoading($"Action animation controller");
                });
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Parses a textAsset, determining the parts of the action from XML if possible
        /// </summary>
        /// <param name="textAsset"></param>
        /// <param name="onActionReady">called when the action is ready for use (animations might still be loading)</param>
        private void LoadAnimationFromTextAsset(TextAsset textAsset, Action onComplete, Action onActionReady = null)
        {
            // Get list of action parts
            List<string> parts = new List<string>();
            {
                // Precon format is tried first: an explicit part list plus model and camera poses.
                // Parts are kept only when they are known and have a non-empty address.
                Precon preconLoader = new Precon();
                preconLoader.LoadXMLFromTextAsset(textAsset);

                if (preconLoader.Parts.Count != 0)
                {
                    foreach (string part in preconLoader.Parts)
                    {
                        if (_ActionParts.ContainsKey(part) && _ActionParts[part]._Address != "")
                        {
                            parts.Add(part);
                        }
                    }

                    // The pose from the file is applied only when not in VR and not in mobile AR.
                    // Rotation is set to identity before the stored rotation is assigned.
                    if (!AppManager.Instance._IsVR && !(AppManager.Instance._IsMobile && ArManager.s_IsArEnabled))
                    {
                        AnatomyModuleManager.Instance._ModelHolder.transform.position =
                            preconLoader.ModelPosition;
                        AnatomyModuleManager.Instance._ModelHolder.transform.rotation = Quaternion.identity;
                        AnatomyModuleManager.Instance._ModelHolder.transform.rotation =
                            preconLoader.ModelRotation;
                        CameraController.s_Instance.SetCameraPosition(preconLoader.CameraPosition);
                        TesterLogger.Log(
                            $"{preconLoader.ModelPosition} {preconLoader.ModelRotation} {preconLoader.CameraPosition}", "white");
                    }
                }
                else
                {
                    // Fallback for XMLs without a Precon part list: part ids are taken from the
                    // names of the listed child items.
                    LoadXmlAnimations loadAnimXml = new LoadXmlAnimations();
                    loadAnimXml.LoadXMLFromTextAsset(textAsset);
                    foreach (string childItem in loadAnimXml.AllChildsItemsNames)
                    {
                        string[] namedChildItems = childItem.Split(PATH_DELIMITER);

                        // The part id is the first nine characters of the last path segment, e.g.
                        // "Root/Group/ABCDEFGHI_mesh" gives "ABCDEFGHI".
                        string nameOfAction = namedChildItems[namedChildItems.Length - 1]
                            .Substring(0, 9);

                        if (_ActionParts.ContainsKey(nameOfAction) &&
                            _ActionParts[nameOfAction]._Address != "")
                        {
                            parts.Add(nameOfAction);
                        }
                    }
                }
            }

            // Clips are found by the action's asset name, which is matched as a substring of each
            // clip address.
            Dictionary<string, string> clips = FindAnimationClips(textAsset.name);
            // Cleared here; TryPlayClipFromHandle sets it back to true as each clip is applied.
            _isPlaying = false;
            // Delete action parts that are currently spawned but are not in the new list
            {
                // Compares spawned and wanted parts. With {A,B} spawned and {B,C} wanted, A is
                // released and only C is spawned. Removals are collected in toRemove because the
                // dictionary cannot change while its keys are being enumerated.
                List<string> toRemove = new List<string>();

                // update currently spawned parts
                foreach (string id in _spawnedActionPartsGameObjects.Keys)
                {
                    if (parts.Contains(id))
                    {
                        // if part we want to spawn is already spawned, remove it from the list of parts we want to spawn
                        parts.Remove(id);
                    }
                    else
                    {
                        // if spawned part is not in list of parts to spawn, despawn it
                        Addressables.ReleaseInstance(_spawnedActionPartsGameObjects[id]);
                        toRemove.Add(id);
                    }
                }

                foreach (string id in toRemove)
                {
                    _spawnedActionPartsGameObjects.Remove(id);
                }
            }

            // parts now holds only ids that are not yet spawned.
            SpawnActionByList(parts, clips, onComplete, onActionReady);
        }

        /// <summary>
        /// Loads each id's address through the shared loader. For each instance it builds the
        /// system and subsystem hierarchy, binds skinning or places a rigid mesh, and records the
        /// object. The whole load is queued on CoroutineInvoker; when it ends, non-VR controllers
        /// rotate around the center of the spawned parts.
        /// </summary>
        private void SpawnActionPartsByList(List<string> ids, Action onComplete,
            Action<GameObject> callbackOnGameObjectResult = null)
        {
            IEnumerator enumerator = LoadAddressablesRemote.InstatiateListOfGameObjectsFromDictinary(ids, _ActionParts,
                (dict, id) => dict[id]._Address,
                (modelprefab, assetData, index) =>
                {
                    Gender classification;
                    AnatomyModuleManager.CreateModelHierarchy(modelprefab, _spawnedActionSubsystemGameObjects,
                        _spawnedActionSystemGameObjects, assetData._Address, out classification,
                        (subsystemTransform) =>
                        {
                            // Subsystem position is looked up by the first five characters of the
                            // subsystem transform's name.
                            subsystemTransform.localPosition =
                                AnatomyDataManager.Instance._SubSystemInfos[subsystemTransform.name.Substring(0, 5)]
                                    ._LocalPosition;
                            subsystemTransform.localRotation = Quaternion.identity;
                        }, null);

                    // query top-level, use for skinning data
                    if (modelprefab.GetComponent<SkinnedMeshRenderer>())
                    {
                        // Skinned parts are bound to rig bones so the rig's animators drive them.
                        // Each skinned child takes the bones of the part named by its prefix;
                        // unknown prefixes are logged and left unbound.
                        modelprefab.GetComponent<SkinnedMeshRenderer>().rootBone = assetData._rootBone;
                        modelprefab.GetComponent<SkinnedMeshRenderer>().bones = assetData._bones;
                        foreach (Transform child in modelprefab.transform)
                        {
                            string childName = child.name.Split(PART_NAME_DELIMITER)[0]; //part name before first "_"
                            if (child.GetComponent<SkinnedMeshRenderer>())
                            {
                                if (_ActionParts.ContainsKey(childName))
                                {
                                    child.GetComponent<SkinnedMeshRenderer>().rootBone =
                                        _ActionParts[childName]._rootBone;
                                    child.GetComponent<SkinnedMeshRenderer>().bones = _ActionParts[childName]._bones;
                                }
                                else
                                {
                                    TesterLogger.Log(childName + " not found", "white");
                                }
                            }
                        }
                    }
                    else if (modelprefab.GetComponent<MeshRenderer>())
                    {
                        // Rigid meshes are not skinned, so they are shown and given the stored
                        // pose from AddressablesAnimations.xml.
                        modelprefab.GetComponent<MeshRenderer>().enabled = true;
                        modelprefab.transform.localPosition = (assetData._Position);
                        modelprefab.transform.localEulerAngles = (assetData._EulerAngles);
                    }

                    // The first instance recorded for an id is kept; later ones are not tracked in
                    // the dictionary.
                    if (!_spawnedActionPartsGameObjects.ContainsKey(assetData._Id))
                        _spawnedActionPartsGameObjects.Add(assetData._Id, modelprefab);

                    callbackOnGameObjectResult?.Invoke(modelprefab);
                },
                onComplete,
                (percent) =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager.LoadingPercent((percent));
                });
            // The callback runs when the queued load enumerator finishes, so FindCenter sees the
            // newly spawned parts.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(enumerator, () =>
            {
                if (!AppManager.Instance._IsVR)
                {
                    AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                        .SetPositionToRotateAround(FindCenter());
                }
            }));
        }

        /// <summary>
        /// Averages the world positions of each spawned part's parent. Parents at (0,0,0) and
        /// (2,4,0) give (1,2,0). With nothing spawned, the divisor becomes 1 and the result is the
        /// zero vector.
        /// </summary>
        private Vector3 FindCenter()
        {
            int total = 0;
            Vector3 modelCenter = Vector3.zero;
            foreach (var model in _spawnedActionPartsGameObjects.Values)
            {
                modelCenter += model.transform.parent.position;
                total += 1;
            }

            if (total == 0)
            {
                total = 1;
            }

            return modelCenter / (float)total;
        }

        /// <summary>
        /// Wraps the animator's current controller in an override whose clip slot gets the loaded
        /// clip set to loop. It then parks the animator at speed 0 with both bools true, and
        /// PlayPauseAnimation starts it later. Any failure, such as an unknown system key, is
        /// logged, and the handle stays listed for release.
        /// </summary>
        private void TryPlayClipFromHandle(AsyncOperationHandle<AnimationClip> handle, string system)
        {
            try
            {
                _animationClipHandleList.Add(handle);
                AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController();
                animatorOverrideController.runtimeAnimatorController = _actionAnimators[system].runtimeAnimatorController;
                animatorOverrideController[ANIMATION_CLIP_NAME] = handle.Result;
                animatorOverrideController[ANIMATION_CLIP_NAME].wrapMode = WrapMode.Loop;
                _actionAnimators[system].runtimeAnimatorController = animatorOverrideController;
                _actionAnimators[system].speed = 0f;
                _actionAnimators[system].SetBool(ANIMATOR_PARAM_LOOP, true);
                _actionAnimators[system].SetBool(ANIMATOR_PARAM_PLAYING, true);
                // The last system to load successfully becomes the time source for GetActionTime.
                _longestClipIndex = system;
                _isPlaying = true;
            }
            catch (Exception e)
            {
                TesterLogger.LogError($"Animation failed: {e.Message}", "red");
            }
        }

        /// <summary>
        /// Queues, in order, the part loads, one clip load per system, and PlaySpawnedAnimation.
        /// The caller's callbacks run only when that final step completes; the parts load itself
        /// gets a null completion.
        /// </summary>
        private void SpawnActionByList(List<string> ids, Dictionary<string, string> clipAddresses, Action onComplete,
            Action onActionReady = null)
        {
            SpawnActionPartsByList(ids, null);
            // Replaces the set of systems that play, stop and seek iterate over.
            _animationClips = clipAddresses;
            foreach (string system in clipAddresses.Keys)
            {
                IEnumerator enumerator = LoadAddressablesRemote.LoadAsset<AnimationClip>(clipAddresses[system],
                    handle =>
                    {
                        // foreach gives each iteration its own system variable, so each callback
                        // applies its clip to the right animator.
                        TryPlayClipFromHandle(handle, system);
                    }, null);
                
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(enumerator));
            }

            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(PlaySpawnedAnimation(), () =>
            {
                onComplete?.Invoke();
                onActionReady?.Invoke();
            }));
        }

        /// <summary>
        /// Starts every system in _animationClips at its speed and raises OnActionSpawned. It runs
        /// as the last queued step, after the clip loads.
        /// </summary>
        private IEnumerator PlaySpawnedAnimation()
        {
            PlayPauseAnimation(true);
            OnActionSpawned?.Invoke();
            yield return null;
        }

        private Dictionary<string, string> FindAnimationClips(string id)
        {
            Dictionary<string, string> clips = new Dictionary<string, string>();
            foreach (string animationClipAddress in _animationClipsAddresses)
            {
                if (animationClipAddress.Contains(id))
                {
                    string[] animationIdList = animationClipAddress.Split(PATH_DELIMITER);
                    string[] nameOnly = animationIdList[animationIdList.Length - 1].Split(ANIMATION_NAME_DELIMITER);
                    clips.Add(nameOnly[0], animationClipAddress);
                    TesterLogger.Log(nameOnly[0] + "  " + animationClipAddress, "white");
                }
            }

            return clips;
        }

        /// <summary>
        /// Stores the holder pose from the VR or non-VR controller and, only outside VR, the camera
        /// position, so SelectActionMode can restore them.
        /// </summary>
        private void CacheActions()
        {
            if (AppManager.Instance._IsVR)
            {
                _modelHolderPcTransformValues =
                    ModelTransformInteractionControllerVR.s_Instance.GetModelHolderTransformValues();
            }
            else
            {
                _modelHolderPcTransformValues = AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                    .GetModelHolderTransformValues();
                _pcCameraPosition = CameraController.s_Instance.GetCurrentCameraPosition();
            }

            OnActionModeCached?.Invoke();
        }

        /// <summary>
        /// Releases every loaded clip handle and empties the list, so the next action starts with
        /// none tracked.
        /// </summary>
        private void DeleteAndClearAnimationHandles()
        {
            foreach (AsyncOperationHandle<AnimationClip> handle in _animationClipHandleList)
            {
                Addressables.Release(handle);
            }

            _animationClipHandleList.Clear();
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Sets the controller transform and sets the appropriate camera and modelholder values
        /// </summary>
        /// <param name="onComplete">called once the action mode is fully selected</param>
        public void SelectActionMode(Action onComplete)
        {
            // Closes part tool panels and notifies the isolate toggle before the mode changes.
            AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();
            AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager._SetIsolateToggleNotify?.Invoke();

            // With a cached action, the mode event and callback wait for EnableAction; otherwise
            // they fire at once. In both cases the transform restore below runs straight away,
            // without waiting for the action to load.
            if (_cachedAction)
            {
                EnableAction(_cachedAction, () =>
                {
                    OnActionModeSelected?.Invoke();
                    onComplete?.Invoke();
                });
            }
            else
            {
                OnActionModeSelected?.Invoke();
                onComplete?.Invoke();
            }

            // Mobile, desktop and WebGL all use the non-VR controller; every other platform takes
            // the VR branch.
            if (AppManager.Instance._IsMobile || AppManager.Instance._IsDesktop ||
                AppManager.Instance._IsWebGL) //NON-VR
            {
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                    .SetTransformToRotateAround(AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.transform);
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                    .SetModelHolderTransformValues(_modelHolderPcTransformValues);
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase
                    .SetPositionToRotateAround(FindCenter());
                // A zero camera position means nothing was cached, so the camera's start position
                // is used instead.
                CameraController.s_Instance.SetCameraPosition(_pcCameraPosition == Vector3.zero
                    ? CameraController.s_Instance._CameraStartPos
                    : _pcCameraPosition);
            }

            else //VR
            {
                // In VR only the holder pose is restored; no camera position is cached there.
                ModelTransformInteractionControllerVR.s_Instance.SetModelHolderTransformValues
                    (_modelHolderPcTransformValues);
            }
        }

        /// <summary>
        /// Only called when we want to cache actions and delete the existing actions. Used in the beginning of swtiching scenarios and We call where leaving action scene.
        /// </summary>
        public void DeleteAndCacheActions()

        {
            // Also releases the clip handles but keeps _cachedAction, so SelectActionMode can
            // bring the same action back.
            DeleteActions();
            DeleteAndClearAnimationHandles();

            CacheActions();
        }

        /// <summary>
        /// Also resets the actions UI and clears the cached action afterwards, so SelectActionMode
        /// will show no action.
        /// </summary>
        public void DeleteAndResetCache()

        {
            DeleteActions();

            CacheActions();

            ModelUIManager.s_Instance.ActionsUIManager._ResetActionsUI?.Invoke();

            _cachedAction = null;
        }

        /// <summary>
        /// Enables the given action
        /// </summary>
        /// <param name="textAsset"></param>
        /// <param name="onActionReady">called when the action is ready for use (animations might still be loading)</param>
        public void EnableAction(TextAsset textAsset, Action onComplete, Action onActionReady = null)
        {
            // Order matters. The action is stored first, the animators are rewound to time 0, and
            // the base controllers are restored while spawned objects are kept (false).
            // LoadAnimationFromTextAsset can then reuse parts the new action shares with the old
            // one.
            _cachedAction = textAsset;
            StopAnimation(true);
            DeleteActions(false);
            LoadAnimationFromTextAsset(textAsset, onComplete, onActionReady);
        }

        /// <summary>
        /// Returns normalized time of animation (0-1).
        /// </summary>
        /// <returns>Returns 0 if the time cannot be read.</returns>
        public float GetActionTime()
        {
            // normalizedTime carries completed loops in its integer part, so % 1 keeps only the
            // fraction: 2.3 gives 0.3. Any exception, such as _longestClipIndex being null or
            // unknown, returns 0.
            try
            {
                if (_isPlaying)
                {
                    _actionLastTime = _actionAnimators[_longestClipIndex].GetCurrentAnimatorStateInfo(0)
                        .normalizedTime % 1;

                    // Only a non-looping action ends itself: once past 0.95 it rewinds, pauses and
                    // raises OnActionStopped.
                    if (_isLooping == false
                        && _actionLastTime > NON_LOOPING_END_THRESHOLD)
                    {
                        StopAnimation(true);
                        OnActionStopped?.Invoke();
                    }
                }

                return _actionLastTime;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Speed is assigned per system: with the heart key present, the heart system gets 4.8 and
        /// the rest 0.8; otherwise all get 1. Pausing sets speed to 0 instead of stopping, so the
        /// current frame is held.
        /// </summary>
        public void PlayPauseAnimation(bool state)
        {
            _isPlaying = state;
            bool isHeartInAction = _animationClips.ContainsKey(HEART_SYSTEM_ID);
            foreach (string system in _animationClips.Keys)
            {
                if (isHeartInAction)
                {
                    if (system == HEART_SYSTEM_ID)
                    {
                        _animationSpeed = HEART_ANIMATION_SPEED;
                    }
                    else
                    {
                        _animationSpeed = NON_HEART_SPEED_DURING_HEART;
                    }
                }
                else
                {
                    _animationSpeed = DEFAULT_ANIMATION_SPEED;
                }

                // Every system is told to play the same state in one pass, so systems that were
                // modified at different points stay in step.
                _actionAnimators[system]
                    .Play(ANIMATION_STATE_NAME); //play it at the same time they were modified incase they are at different parts
                _actionAnimators[system].speed = state ? _animationSpeed : 0f;
            }
        }

        /// <summary>
        /// false does nothing. true rewinds each system in _animationClips to time 0, holds it at
        /// speed 0 and resets the tracked time.
        /// </summary>
        public void StopAnimation(bool state)
        {
            if (state)
            {
                foreach (string system in _animationClips.Keys)
                {
                    _actionAnimators[system].Play(ANIMATION_STATE_NAME, 0, 0f);
                    _actionAnimators[system].speed = 0f;
                }

                _isPlaying = false;
                _actionLastTime = 0;
            }
        }

        /// <summary>
        /// Times above 1 are ignored. Seeking always pauses: every system jumps to the normalized
        /// time with speed 0, and _actionLastTime is set so GetActionTime returns it while paused.
        /// </summary>
        public void SetToTime(float time)
        {
            if (time > 1f)
            {
                return;
            }

            foreach (string system in _animationClips.Keys)
            {
                _actionAnimators[system].Play(ANIMATION_STATE_NAME, 0, time);
                _actionAnimators[system].speed = 0f;
            }

            _isPlaying = false;
            _actionLastTime = time;
        }

        /// <summary>
        /// Only changes whether GetActionTime ends the action at the threshold; the clips
        /// themselves keep WrapMode.Loop.
        /// </summary>
        public void LoopAnimation(bool state)
        {
            _isLooping = state;
        }

        /// <summary>
        /// Acts only in Action mode. Every animator gets the base controller back, which removes
        /// the action clips. With true, parts are released through Addressables, and the system and
        /// subsystem holders filled by CreateModelHierarchy are destroyed.
        /// </summary>
        public void DeleteActions(bool deleteExistingGameObjects = true)
        {
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Action)
            {
                _isPlaying = false;
                _actionLastTime = 0;
                foreach (Animator action in _actionAnimators.Values)
                {
                    action.runtimeAnimatorController = _animatorControllerHandle.Result;
                }

                if (deleteExistingGameObjects)
                {
                    foreach (GameObject obj in _spawnedActionPartsGameObjects.Values)
                    {
                        Addressables.ReleaseInstance(obj);
                    }

                    foreach (GameObject obj in _spawnedActionSubsystemGameObjects.Values)
                    {
                        UnityEngine.Object.Destroy(obj);
                    }

                    foreach (GameObject obj in _spawnedActionSystemGameObjects.Values)
                    {
                        UnityEngine.Object.Destroy(obj);
                    }

                    _spawnedActionPartsGameObjects.Clear();
                    _spawnedActionSystemGameObjects.Clear();
                    _spawnedActionSubsystemGameObjects.Clear();
                }
            }
        }

        /// <summary>
        /// The first XML whose name equals the scene's action id is enabled. With no match,
        /// onComplete runs at once so the scene sequence continues.
        /// </summary>
        public void SpawnActionFromScene(SceneXML scene, Action onComplete)
        {
            foreach (TextAsset action in _actionXMLsDict.Values)
            {
                if (action.name == scene._ActionId)
                {
                    EnableAction(action, onComplete);
                    return;
                }
            }

            // go to the next step
            onComplete?.Invoke();
        }

        /// <summary>
        /// Without a match the previous cached action stays. The holder pose is always taken from
        /// the scene; the camera position is taken only outside VR.
        /// </summary>
        public void CacheActionFromScene(SceneXML scene)
        {
            foreach (TextAsset action in _actionXMLsDict.Values)
            {
                if (action.name == scene._ActionId)
                {
                    _cachedAction = action;
                    break;
                }
            }

            _modelHolderPcTransformValues = scene._ActionHolderValues;
            if (!AppManager.Instance._IsVR)
            {
                _pcCameraPosition = scene._ActionCameraPosition;
            }
        }

        /// <summary>
        /// true adds the id to the favorites list, false removes it.
        /// </summary>
        public void SetActionsFavoriteStatus(string id, bool status)
        {
            if (status)
            {
                _favoriteActions.AddElement(id);
            }
            else
            {
                _favoriteActions.RemoveElement(id);
            }
        }

        /// <summary>
        /// Checks membership in the favorites list created by InitializeFeature.
        /// </summary>
        public bool IsActionFavorite(string id)
        {
            return _favoriteActions._List.Contains(id);
        }

        #endregion
    }
}
