/*
 * Places, removes, undoes and restores small marker objects ("artifacts") on anatomy parts,
 * drawing them from one PoolController per tool under this object. A pointer or VR ray hit goes
 * through validity and spacing checks, then Spawn takes an object from the active pool, places,
 * scales, colours and parents it on the hit part, and records it as a ToolArtifact so a scene can
 * be saved and rebuilt later. Single placements go into the pool's Spawned list, while continuous
 * strokes go into SpawnGroups, using NeedsNewGroup to mark where one stroke ends and the next
 * begins. Each local spawn or removal is also sent through NetworkManager, and SpawnListener and
 * RemoveArtifactListener replay the remote ones. InitializeFeature must run before the other
 * members, because it fills AllPools, sets ActivePool and subscribes to part-despawn and
 * spawn-finished events; DestroyFeature removes those subscriptions.
 */
using Igloo;
using Igloo.Common;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using LanteMex.Tools.Poolables;
using LanteMex.Anatomy;

namespace LanteMex.Tools
{
    public class Spawner : MonoBehaviour, IFeature
    {
        /// <summary>
        /// Single instance, set in Awake and cleared in DestroyFeature.
        /// </summary>
        public static Spawner s_Instance;
        /// <summary>
        /// Pool that spawns, removes, undo, redo and clearing act on. It starts as AllPools[0] and
        /// is replaced by ChangePool.
        /// </summary>
        PoolController ActivePool;

        /// <summary>
        /// Filled in InitializeFeature from the child PoolControllers in hierarchy order. Spawn
        /// indexes it with the current tool's enum value, so that order has to match the tool ids.
        /// </summary>
        public List<PoolController> AllPools;

        public Dictionary<string, List<Poolable>> Pools = new Dictionary<string, List<Poolable>>();
        [SerializeField] Color activeColor;

        /// <summary>
        /// True when the next continuous spawn must open a new SpawnGroup and ToolArtifactGroup. It
        /// is set at start, whenever continuous spawning stops, and from the network flag in
        /// SpawnListener, and it is cleared by the first spawn of the group.
        /// </summary>
        bool NeedsNewGroup;

        /// <summary>
        /// Receives the distinct pool types used by a loaded scene and whether that scene has line
        /// data.
        /// </summary>
        public System.Action<List<int>,bool> UpdateUIAfterArtifacts;

        public System.Action UpdateUIAfterResettingAll;

        public Action<GameObject> OnArtifactSpawned;

        public System.Action<GameObject> OnArtifactRemoved;

        [SerializeField] int StartSpawns;

        void Awake()
        {
            // A second Spawner removes only this component, not its GameObject, and the first
            // instance stays the singleton.
            if (s_Instance != null)
                Destroy(this);
            else
                s_Instance = this;
        }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The one-second wait runs before anything else, so every other member needs this
            // coroutine to have finished first, since ActivePool and AllPools are unset until
            // then.
            yield return new WaitForSeconds(1);
            AllPools = GetComponentsInChildren<PoolController>().ToList();
            // Expects at least one child PoolController; with none, indexing AllPools[0] throws.
            ActivePool = AllPools[0];
            foreach (PoolController controller in AllPools)
            {
                // Warms each pool with 20 objects so early spawns do not have to create them.
                PregeneratePrefabs(20, controller);
            }
            NeedsNewGroup = true;
            // These subscriptions must be removed in DestroyFeature, or the events keep a
            // reference to this component.
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartDespawned += PartDespawnHandle;
            AnatomyModuleManager.Instance.RegionalManager.OnFinishedSpawning += ManageArtifacts;
            yield return null;
        }

        List<Poolable> _tempPoolables = new List<Poolable>();
        /// <summary>
        /// Releases every artifact of the active pool that sits on the despawned part. Matches are
        /// collected first and removed afterwards, because removing from Spawned inside its own
        /// foreach would throw an InvalidOperationException. Only ActivePool is searched, so
        /// artifacts of other pools on that part are left as they are.
        /// </summary>
        void PartDespawnHandle(string partID)
        {
            _tempPoolables.Clear();
            foreach (Poolable poolable in ActivePool.Spawned)
            {
                if (partID == poolable.Partid)
                {
                    Tester.Log(poolable.Partid, "white");
                    _tempPoolables.Add(poolable);
                    poolable.ReleaseObject();
                }
            }
            foreach (var poolable in _tempPoolables)
            {
                ActivePool.Spawned.Remove(poolable);
            }
            _tempPoolables.Clear();
        }

        /// <summary>
        /// Creating each clone and releasing it straight back leaves the pool holding StartClones
        /// idle objects. Zero does nothing.
        /// </summary>
        void PregeneratePrefabs(int StartClones, PoolController pc)
        {
            if (StartClones != 0)
            {
                for (int i = 0; i < StartClones; i++)
                {
                    GameObject clone = pc.CreatePoolable();
                    pc.ObjPool.Release(clone);
                }
            }
        }

        public void ChangePool(int poolIndex, int StartClones = 0)
        {
            // Only the active pool changes here; StartClones is not used in this body.
            ActivePool = AllPools[poolIndex];
            var continuous = GenericToolsManager.CurrentContinuous;
        }

        /// <summary>
        /// Starts or stops repeated calls to SpawnTool while the input is held. Both early returns
        /// also skip the cancel branch, so a stop request is ignored while the tool is blocked or
        /// the network check fails.
        /// </summary>
        public void CheckContinuousSpawing(bool status)
        {
            if (!GenericToolsManager.ToolBlocker)
            {
                return;
            }
            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }
            if (status && GenericToolsManager.CurrentTool == ToolsIds.Spur)
            {
                // Calls SpawnTool by name every 0.1 s, first after 0.1 s. Renaming SpawnTool
                // breaks this silently.
                InvokeRepeating("SpawnTool", 0.1f, 0.1f);
            }
            else
            {
                // CancelInvoke with no argument stops every pending Invoke on this component.
                // Setting NeedsNewGroup makes the next stroke start a separate group, so undo
                // removes one stroke at a time.
                CancelInvoke();
                NeedsNewGroup = true;
            }
        }

        /// <summary>
        /// Linear scan of the active pool's Spawned list. Squared distance gives the same nearest
        /// object as true distance without a square root. The result is null when the list is
        /// empty.
        /// </summary>
        GameObject GetClosestSpawn(Vector3 hitpos)
        {
            GameObject closest = null;
            float distance = Mathf.Infinity;
            Vector3 position = hitpos;
            foreach (Poolable go in ActivePool.Spawned)
            {
                Vector3 diff = go.transform.position - position;
                float curDistance = diff.sqrMagnitude;
                if (curDistance < distance)
                {
                    closest = go.gameObject;
                    distance = curDistance;
                }
            }
            return closest;
        }

        /// <summary>
        /// Spacing rule for new spawns. A density of 0 or an empty pool always allows the spawn;
        /// otherwise the nearest existing spawn must be farther than the density value. Example:
        /// with density 0.5, a spawn 0.3 away blocks the hit and one 0.6 away allows it. Only
        /// Spawned is checked, not SpawnedGroups.
        /// </summary>
        bool SpawnedDistanceCheck(RaycastHit hit)
        {
            if (GenericToolsManager.CurrentToolObjectDensity == 0 || ActivePool.Spawned.Count == 0)
                return true;
            else if (Vector3.Distance(GetClosestSpawn(hit.point).transform.position, hit.point) > GenericToolsManager.CurrentToolObjectDensity)
                return true;
            return false;
        }

        public void NoTool()
        {
        }

        public void NoContinue(bool no)
        {
        }

        /// <summary>
        /// Desktop hit test against the Default layer. Hits that pass the spacing check must land
        /// on a collider with BonePartSelectableOnlyDemo whose parent lacks it. For the Spur tool,
        /// the collider's grandparent must also be named "S01".
        /// </summary>
        bool GetValidHit(out RaycastHit hit)
        {
            if (Singleton<PlayerPointer>.instance.CastRay(LayerMask.GetMask("Default"), out hit))
            {
                Tester.Log("SPAWN TOOL", "white");
                if (!SpawnedDistanceCheck(hit))
                {
                    return false;
                }
                // Needs a parent, and for Spur a grandparent, on the hit transform; otherwise the
                // property access throws.
                if (hit.collider.gameObject.GetComponent<BonePartSelectableOnlyDemo>() && !hit.collider.transform.parent.GetComponent<BonePartSelectableOnlyDemo>())
                {
                    Tester.Log(hit.collider.gameObject.name, "white");
                    if (GenericToolsManager.CurrentTool == ToolsIds.Spur && hit.collider.transform.parent.parent.name != "S01")
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// VR version of GetValidHit. It jitters the controller ray origin within the brush-size
        /// sphere, raycasts on all layers, and requires BonePartDemo instead. The "S01" rule runs
        /// before the spacing check here.
        /// </summary>
        bool GetValidHitVR(out RaycastHit hit)
        {
            Vector3 raylinestart;
            Vector3 rayline;
            GenericToolsManager.CurrentVRController.GetControllerInteractor().GetLineOriginAndDirection(out raylinestart, out rayline);
            Ray ray = new Ray(GetRandomVector3(raylinestart), rayline);
            if (Physics.Raycast(ray, out hit ))
            {
                if (hit.collider.gameObject.GetComponent<BonePartDemo>() && !hit.collider.transform.parent.GetComponent<BonePartDemo>())
                {
                    if (GenericToolsManager.CurrentTool == ToolsIds.Spur && hit.collider.transform.parent.parent.name != "S01")
                    {
                        return false;
                    }
                    if (!SpawnedDistanceCheck(hit))
                    {
                        return false;
                    }
                    Tester.Log(hit.collider.gameObject.name, "white");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point for both a single click and the InvokeRepeating loop. On desktop it ignores
        /// input over UI, then spawns at most one artifact on a valid hit from the mode's own ray.
        /// </summary>
        public void SpawnTool()
        {
            if (!GenericToolsManager.ToolBlocker)
            {
                return;
            }
            if(!AppManager.Instance._IsVR && HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(),LayerMask.NameToLayer("UI")))
            {
                return;
            }
            if (AppManager.Instance._IsVR && GetValidHitVR(out RaycastHit hit))
                {
                Spawn(hit.point, hit.collider.transform);
            }
            if (!AppManager.Instance._IsVR && GetValidHit(out RaycastHit hit1))
                {
                Spawn(hit1.point, hit1.collider.transform);
            }
           
        }

        /// <summary>
        /// Places one artifact at pos on Part and returns it, or null when the current tool's pool
        /// is hidden. The visibility check uses the pool indexed by CurrentTool, while the object
        /// comes from ActivePool. Part names must be at least nine characters long, because their
        /// first nine characters are used as the part id and Substring throws otherwise.
        /// </summary>
        GameObject Spawn(Vector3 pos, Transform Part)
        {
            if (AllPools[(int)GenericToolsManager.CurrentTool]._Hidden)
            {
                return null;
            }
            GameObject splatter = ActivePool.ObjPool.Get();
            Tester.Log("SPAWN " + AllPools[(int)GenericToolsManager.CurrentTool]._Hidden.ToString(), "white");
            splatter.transform.position = pos;
            // Random spin about local Z so repeated marks do not all look the same.
            splatter.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0, 360),Space.Self);
            // Scale is the tool size times a random factor in [1 - range, 1]. Example: size 2 and
            // range 0.25 give a uniform scale between 1.5 and 2.
            splatter.transform.localScale = Vector3.one * GenericToolsManager.CurrentToolObjectSize * UnityEngine.Random.Range(1f- GenericToolsManager.CurrentScaleRange, 1);
            splatter.GetComponent<Renderer>().material.SetColor("_Color",
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool]);
            splatter.transform.SetParent(Part);
            splatter.gameObject.SetActive(true);
            // Parent stays Part when its nine-character id is a known part in _PartInfos;
            // otherwise the artifact moves up to Part's parent.
            if (AnatomyModuleManager.Instance.AnatomyDataManager._PartInfos.ContainsKey(Part.name.Substring(0, 9)))
                splatter.transform.SetParent(Part);
            else
                splatter.transform.SetParent(Part.parent);
            var NewGroup = false;
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(GenericToolsManager.CurrentTool);
            if (!GenericToolsManager.CurrentContinuous)
            {
                // Single mode: the artifact id is the pool name plus the new Spawned count, e.g.
                // pool "P" with 3 entries after the add gives "P3". The ToolArtifact stores the
                // pool index, part id, transform, colour and id for saving and redo.
                ActivePool.Spawned.Add(splatter.GetComponent<Poolable>());
                splatter.GetComponent<Poolable>().Artid = ActivePool.name + ActivePool.Spawned.Count.ToString();
                splatter.GetComponent<Poolable>().Partid = Part.name.Substring(0, 9);
                ToolArtifact NewArtifact = new ToolArtifact(AllPools.FindIndex(item => item == ActivePool), Part.name.Substring(0, 9),
                    splatter.transform, AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool],
                    splatter.GetComponent<Poolable>().Artid);
                ActivePool.AllArtifacts.Add(NewArtifact);
            }
            else
            {
                // Continuous mode: the first spawn after NeedsNewGroup opens a matching SpawnGroup
                // and ToolArtifactGroup, so index-wise the two lists stay in step. Later spawns
                // join the last group.
                if (NeedsNewGroup)
                {
                    NewGroup = true;
                    ActivePool.SpawnedGroups.Add(new SpawnGroup());
                    NeedsNewGroup = false;
                    ActivePool.AllArtifactGroups.Add(new ToolArtifactGroup());
                }
                ActivePool.SpawnedGroups.Last().Group.Add(splatter.GetComponent<Poolable>());
                // Id is the pool name plus the group count plus the size of the last group, e.g.
                // "P" with 2 groups and 5 items gives "P25".
                splatter.GetComponent<Poolable>().Artid = ActivePool.name + ActivePool.SpawnedGroups.Count.ToString() + ActivePool.SpawnedGroups.Last().Group.Count.ToString();
                ToolArtifact NewArtifact = new ToolArtifact(AllPools.FindIndex(item => item == ActivePool), Part.name.Substring(0, 9),
                    splatter.transform, AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool],
                    splatter.GetComponent<Poolable>().Artid);
                ActivePool.AllArtifactGroups.Last().Group.Add(NewArtifact);
            }
            OnArtifactSpawned?.Invoke(splatter);
            // Sends the spawn position, the full part name, the new-group flag and the next
            // state-counter value so that SpawnListener can repeat the spawn, using the same code
            // passed to OnModeAction.
            if (NetworkManager.Instance.CheckNet(false))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "SpawnPos", pos },
                    { "PartName", Part.name},
                    { "NewGroup", NewGroup },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke(2500, parameters, null);
            }
            return splatter;
        }

        /// <summary>
        /// Desktop-only removal: ignores input over UI, then removes the artifact under the
        /// jittered pointer ray. VR input does nothing here.
        /// </summary>
        public void DeleteTool()
        {
            if (!GenericToolsManager.ToolBlocker)
            {
                return;
            }
            if (!AppManager.Instance._IsVR && HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
            {
                return;
            }
            if (!AppManager.Instance._IsVR && GetValidHitToRemove(out RaycastHit hit))
                {
                    RemoveArtifact(hit.collider.gameObject);
                }
        }

        /// <summary>
        /// Casts from the main camera through the stored pointer position, with the origin moved
        /// inside the brush-size sphere, and accepts only a collider that carries a Poolable.
        /// </summary>
        private bool GetValidHitToRemove(out RaycastHit hit)
        {
            Vector3 position = InputManager.s_PointerPos;
            Ray ray = Camera.main.ScreenPointToRay(position);
            ray.origin = GetRandomVector3(ray.origin);
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.gameObject.GetComponent<Poolable>())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes one artifact that belongs to the active pool. Inactive objects, such as undone
        /// ones, and ids that do not contain the active pool's name are ignored.
        /// </summary>
        void RemoveArtifact(GameObject artifactHit)
        {
            if (!artifactHit.activeInHierarchy || !artifactHit.activeSelf)
            {
                return;
            }
            var poolableObj = artifactHit.GetComponent<Poolable>();
            if (!poolableObj.Artid.Contains(ActivePool.name))
            {
                return;
            }
            poolableObj.ReleaseObject();
            if (GenericToolsManager.CurrentContinuous)
            {
                // The inner Find returns a Poolable, and Unity's implicit bool conversion makes it
                // true when a match exists, so this picks the group holding the artifact. An empty
                // group is removed afterwards so undo and redo never see it.
                var spawnGroup = ActivePool.SpawnedGroups.Find(spawnedGroup => spawnedGroup.Group.Find(poolable => poolable.Artid == poolableObj.Artid));
                spawnGroup.Group.Remove(poolableObj);
                if (spawnGroup.Group.Count == 0)
                {
                    ActivePool.SpawnedGroups.Remove(spawnGroup);
                }
            }
            ActivePool.Spawned.Remove(poolableObj);
            ActivePool.RemoveToolArtifact(poolableObj);
            artifactHit.SetActive(false);
            OnArtifactRemoved?.Invoke(artifactHit);
            // Sends the removed id and the next state counter so that RemoveArtifactListener can
            // repeat the removal.
            if (NetworkManager.Instance.CheckNet(false))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "artifactID", poolableObj.Artid},
                    { "Order", NetworkManager.IncStateCounter() }

                };
                NetworkManager.OnModeAction?.Invoke(2700, parameters, null);
            }
        }

        /// <summary>
        /// Collects the single-mode records of every pool into a new list for saving. The record
        /// objects themselves are shared, not cloned.
        /// </summary>
        public List<ToolArtifact> GetToolArtifacts()
        {
            List<ToolArtifact> tempToolArtifacts = new List<ToolArtifact>();
            foreach (PoolController controller in AllPools)
            {
                if (controller.AllArtifacts.Count > 0)
                {
                    foreach (ToolArtifact toolArtifact in controller.AllArtifacts)
                    {
                        tempToolArtifacts.Add(toolArtifact);
                    }
                }
            }
            return tempToolArtifacts;
        }

        /// <summary>
        /// Same as GetToolArtifacts for the continuous-mode groups of every pool.
        /// </summary>
        public List<ToolArtifactGroup> GetToolArtifactsGroups()
        {
            List<ToolArtifactGroup> tempToolArtifactsGroups = new List<ToolArtifactGroup>();
            foreach (PoolController controller in AllPools)
            {
                if (controller.AllArtifactGroups.Count > 0)
                {
                    foreach (ToolArtifactGroup toolArtifacGroupt in controller.AllArtifactGroups)
                    {
                        tempToolArtifactsGroups.Add(toolArtifacGroupt);
                    }
                }
            }
            return tempToolArtifactsGroups;
        }

        /// <summary>
        /// Adds a saved scene's records to the pools named by their _PoolType, spawns them on the
        /// parts currently present, then tells the UI which pool types are in use. Each group is
        /// filed by its first artifact's pool type, so saved groups must not be empty.
        /// </summary>
        public void LoadArtifactsFromScene(SceneXML scene)
        {
            foreach (ToolArtifact artifact in scene._ToolArtifacts)
            {
                AllPools[artifact._PoolType].AllArtifacts.Add(artifact);
            }
            foreach (ToolArtifactGroup Group in scene._ToolArtifactGroups)
            {
                AllPools[Group.Group[0]._PoolType].AllArtifactGroups.Add(Group);
            }
            SpawnToolArtifacts();
            // Distinct pool types across singles and groups, kept in first-seen order. Example:
            // singles of types 2, 2 and 0 with a group of type 1 give [2, 0, 1].
            List<int> UsedTools = new List<int>();
            foreach (ToolArtifact _artifactList in scene._ToolArtifacts)
            {
                if (!UsedTools.Contains(_artifactList._PoolType))
                {
                    UsedTools.Add(_artifactList._PoolType);
                }
            }
            foreach (ToolArtifactGroup group in scene._ToolArtifactGroups)
            {
                foreach (ToolArtifact artifact in group.Group)
                {
                    if (!UsedTools.Contains(artifact._PoolType))
                    {
                        UsedTools.Add(artifact._PoolType);
                    }
                }
            }
            var enabled = scene._LineData.Count > 0;
            UpdateUIAfterArtifacts?.Invoke(UsedTools, enabled);
        }

        /// <summary>
        /// Rebuilds scene objects from every pool's records. Records whose id is already spawned
        /// are skipped, and records on parts missing from _SpawnedParts are left unspawned, so
        /// calling this again after more parts appear spawns only the new ones. Position, rotation
        /// and scale are set locally from the record, relative to the part.
        /// </summary>
        public void SpawnToolArtifacts()
        {
            foreach (PoolController controller in AllPools)
            {
                if (controller.AllArtifacts.Count > 0)
                {
                    foreach (ToolArtifact toolArtifact in controller.AllArtifacts)
                    {
                        Tester.Log(toolArtifact._PartId, "white");
                        // An id that is already present means the object exists; the inner loop
                        // only logs it.
                        if (controller.Spawned.Count > 0 && controller.Spawned.Exists(b => b.Artid == toolArtifact._ArtId))
                        {
                            foreach (Poolable spawned in controller.Spawned)
                            {
                                if (spawned.Artid == toolArtifact._ArtId)
                                {
                                    Tester.Log(spawned.Artid, "white");
                                }
                            }
                            continue;
                        }
                        Tester.Log("SPAWN TOOL ARTIFACTS: " + toolArtifact._PartId, "white");
                        if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(toolArtifact._PartId))
                        {
                            Tester.Log("SPAWN TOOL ARTIFACTS", "white");
                            GameObject splatter = AllPools[toolArtifact._PoolType].ObjPool.Get();
                            splatter.transform.SetParent(AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[toolArtifact._PartId]._GameObject.transform);
                            splatter.transform.localPosition = toolArtifact._LocalPosition;
                            splatter.transform.localEulerAngles = toolArtifact._LocalRotation;
                            splatter.transform.localScale = toolArtifact._LocalScale;
                            splatter.GetComponent<Renderer>().material.SetColor("_Color", toolArtifact._Color);
                            splatter.GetComponent<Poolable>().Artid = toolArtifact._ArtId;
                            controller.Spawned.Add(splatter.GetComponent<Poolable>());
                            OnArtifactSpawned?.Invoke(splatter);
                        }
                    }
                }
                if (controller.AllArtifactGroups.Count > 0)
                {
                    Tester.Log("START GROUPS: " + controller.SpawnedGroups.Count, "white");
                    foreach (ToolArtifactGroup Group in controller.AllArtifactGroups)
                    {
                        Tester.Log(Group.Group.Count, "white");
                        controller.SpawnedGroups.Add(new SpawnGroup());
                        foreach (ToolArtifact toolArtifact in Group.Group)
                        {
                            if (controller.SpawnedGroups.Count > 0)
                            {
                                var isSpawned = false;
                                foreach (SpawnGroup spawngroup in controller.SpawnedGroups)
                                {
                                    if (spawngroup.Group.Exists(b => b.Artid == toolArtifact._ArtId))
                                    {
                                        isSpawned = true;
                                        break;
                                    }
                                }
                                if (isSpawned)
                                {
                                    continue;
                                }
                            }
                            if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(toolArtifact._PartId))
                            {
                                Tester.Log(toolArtifact._PartId, "white");
                                GameObject splatter = AllPools[toolArtifact._PoolType].ObjPool.Get();
                                splatter.transform.SetParent(AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[toolArtifact._PartId]._GameObject.transform);
                                splatter.transform.localPosition = toolArtifact._LocalPosition;
                                splatter.transform.localEulerAngles = toolArtifact._LocalRotation;
                                splatter.transform.localScale = toolArtifact._LocalScale;
                                splatter.GetComponent<Renderer>().material.SetColor("_Color", toolArtifact._Color);
                                splatter.GetComponent<Poolable>().Artid = toolArtifact._ArtId;
                                controller.SpawnedGroups.Last().Group.Add(splatter.GetComponent<Poolable>());
                                OnArtifactSpawned?.Invoke(splatter);
                            }
                        }
                        Tester.Log(controller.SpawnedGroups.Last().Group.Count, "white");
                        if (controller.SpawnedGroups.Last().Group.Count == 0)
                        {
                            controller.SpawnedGroups.Remove(controller.SpawnedGroups.Last());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a random offset inside a sphere whose radius is the current brush size. With brush
        /// size 0, the origin is returned unchanged.
        /// </summary>
        Vector3 GetRandomVector3(Vector3 origin)
        {
            Vector3 v = UnityEngine.Random.insideUnitSphere * GenericToolsManager.CurrentToolBrushSize;

            origin += v;

            return origin;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            s_Instance = null;
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartDespawned -= PartDespawnHandle;
            AnatomyModuleManager.Instance.RegionalManager.OnFinishedSpawning -= ManageArtifacts;
            yield    return null;
        }

        /// <summary>
        /// Delegates clean-up of inactive entries on the active pool, to Spawned in single mode and
        /// to SpawnedGroups in continuous mode, and only when that list is non-empty.
        /// </summary>
        void ClearInactive(bool Continuous)
        {
            if (!Continuous && ActivePool.Spawned.Count != 0)
            {
                ActivePool.ClearInactiveSpawns();
            }
            else if (Continuous && ActivePool.SpawnedGroups.Count != 0)
            {
                ActivePool.ClearInactiveGroups();
            }
        }

        /// <summary>
        /// Spawned and SpawnedGroups work as rotating stacks: undo hides the last entry and moves
        /// it to the front, so undone entries gather at the start and the list's end is always the
        /// newest active one. Example: [A, B, C] becomes [C, A, B] with C hidden, then [B, C, A]
        /// with B hidden. An inactive last entry means nothing is left to undo.
        /// </summary>
        public void UndoSpawn()
        {
            if (!GenericToolsManager.CurrentContinuous)
            {
                if (ActivePool.Spawned.Count == 0 || !ActivePool.Spawned.Last().gameObject.activeSelf)
                {
                    return;
                }
                ActivePool.Spawned.Last().gameObject.SetActive(false);
                var tempArtifact = ActivePool.Spawned.Last();
                ActivePool.Spawned.Insert(0, tempArtifact);
                ActivePool.Spawned.RemoveAt(ActivePool.Spawned.Count - 1);
                ActivePool.RemoveToolArtifact(tempArtifact);
            }
            else
            {
                // Continuous undo hides the whole last stroke and removes its records, checking
                // only the group's first member for activity.
                if (ActivePool.SpawnedGroups.Count == 0 || ActivePool.SpawnedGroups.Last().Group.Count == 0 || !ActivePool.SpawnedGroups.Last().Group.First().gameObject.activeSelf)
                {
                    return;
                }
                foreach (Poolable Spawn in ActivePool.SpawnedGroups.Last().Group)
                {
                    Spawn.gameObject.SetActive(false);
                    Tester.Log(Spawn.Artid, "white");
                }
                ActivePool.SpawnedGroups.Last().Group.ForEach(ActivePool.RemoveToolArtifact);
                var tempGroup = ActivePool.SpawnedGroups.Last();
                ActivePool.SpawnedGroups.Insert(0, tempGroup);
                ActivePool.SpawnedGroups.RemoveAt(ActivePool.SpawnedGroups.Count - 1);
            }
        }

        /// <summary>
        /// Reverse of UndoSpawn: if the first entry is hidden, it is shown again, moved to the end
        /// and recorded again. Example: after the undos above, [B, C, A] becomes [C, A, B] with B
        /// restored, then [A, B, C]. An active first entry means nothing is left to redo. The part
        /// id comes from the first nine characters of the parent's name.
        /// </summary>
        public void RedoSpawn()
        {
            if (!GenericToolsManager.CurrentContinuous)
            {
                if (ActivePool.Spawned.Count == 0 || ActivePool.Spawned.First().gameObject.activeSelf)
                {
                    return;
                }
                ActivePool.Spawned.First().gameObject.SetActive(true);
                var tempArtifact = ActivePool.Spawned.First();
                ActivePool.Spawned.Insert(ActivePool.Spawned.Count, tempArtifact);
                ActivePool.Spawned.RemoveAt(0);
                var newArtifactData = new ToolArtifact(AllPools.FindIndex(item => item == ActivePool), tempArtifact.transform.parent.name.Substring(0, 9),
                    tempArtifact.transform, tempArtifact.GetComponent<Renderer>().material.GetColor("_Color"), tempArtifact.GetComponent<Poolable>().Artid);
                ActivePool.AllArtifacts.Add(newArtifactData);
            }
            else
            {
                // Continuous redo shows the first stored group, moves it to the end and adds a
                // fresh ToolArtifactGroup with a record for each member. The extra constructor
                // argument is the group count after the move.
                if (ActivePool.SpawnedGroups.Count == 0 || ActivePool.SpawnedGroups.First().Group.Count == 0 || ActivePool.SpawnedGroups.First().Group.First().gameObject.activeSelf)
                {
                    return;
                }
                foreach (Poolable Spawn in ActivePool.SpawnedGroups.First().Group)
                {
                    Spawn.gameObject.SetActive(true);
                }
                var tempGroup = ActivePool.SpawnedGroups.First();
                ActivePool.SpawnedGroups.Insert(ActivePool.SpawnedGroups.Count, tempGroup);
                ActivePool.SpawnedGroups.RemoveAt(0);
                ActivePool.AllArtifactGroups.Add(new ToolArtifactGroup());
                foreach (Poolable Spawn in tempGroup.Group)
                {
                    ToolArtifact newArtifactData = new ToolArtifact(AllPools.FindIndex(item => item == ActivePool), Spawn.transform.parent.name.Substring(0, 9),
                    Spawn.transform, Spawn.GetComponent<Renderer>().material.GetColor("_Color"), Spawn.GetComponent<Poolable>().Artid, ActivePool.SpawnedGroups.Count.ToString());
                    ActivePool.AllArtifactGroups.Last().Group.Add(newArtifactData);
                }
            }
        }

        /// <summary>
        /// Clears the active pool's records and objects, then tells GenericToolsManager that the
        /// current tool is no longer in use.
        /// </summary>
        public void ClearSpawn()
        {
            ActivePool.ClearToolArtifacts();
            ActivePool.Clear();
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(GenericToolsManager.CurrentTool);
        }

        /// <summary>
        /// Shows or hides one pool's artifacts and stores the hidden flag that Spawn checks before
        /// placing new ones.
        /// </summary>
        public void SetSpawnsActive(int poolIndex, bool status)
        {
            AllPools[poolIndex].SetArtifactsActive(status);
            AllPools[poolIndex]._Hidden = !status;
        }

        public bool PoolHasArtifacts(int poolIndex)
        {
            return AllPools[poolIndex].HasArtifacts();
        }

        /// <summary>
        /// Lets each pool clear whatever it treats as visible.
        /// </summary>
        public void ClearVisible()
        {
            foreach (PoolController controller in AllPools)
            {
                controller.ClearVisible();
            }
        }

        /// <summary>
        /// Clears the objects and records of every pool, clears the paint tool's paint and then
        /// notifies the UI.
        /// </summary>
        public void ClearAll()
        {
            foreach (PoolController controller in AllPools)
            {
                controller.Clear();
                controller.ClearToolArtifacts();
            }
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._PaintTool.GetComponent<PaintTool>().ClearPaint();
            UpdateUIAfterResettingAll.Invoke();
        }

        /// <summary>
        /// Clears pool objects only; the records stay, so SpawnToolArtifacts can rebuild them.
        /// </summary>
        public void ClearAllPoolables()
        {
            Tester.Log("CLEAR POOLS", "white");

            foreach (PoolController controller in AllPools)
            {
                controller.Clear();
            }
        }

        /// <summary>
        /// With delay, the coroutine is stopped and restarted by name, so repeated calls within a
        /// frame leave one pending pass at end of frame. Without delay, every pool is cleaned
        /// straight away.
        /// </summary>
        public void ClearAllMissingPoolables(bool delay)
        {
            if (delay)
            {
                StopCoroutine("ClearAllMissingPoolablesenum");
                StartCoroutine("ClearAllMissingPoolablesenum");
            }
            else
            {
                foreach (PoolController controller in AllPools)
                {
                    controller.ClearMissingPoolables();
                }
            }
        }
        /// <summary>
        /// Waiting for end of frame lets destruction done during this frame finish before the pools
        /// are searched.
        /// </summary>
        IEnumerator ClearAllMissingPoolablesenum()
        {
            yield return new WaitForEndOfFrame();
            Tester.Log("SEARCH MISSING", "white");
            foreach (PoolController controller in AllPools)
            {
                controller.ClearMissingPoolables();
            }
        }
        /// <summary>
        /// Forwards the system name to every pool unchanged.
        /// </summary>
        public void ClearAllPoolablesInSystem(string system)
        {
            foreach (PoolController controller in AllPools)
            {
                controller.ClearPoolablesInSystem(system);
            }
        }

        /// <summary>
        /// Handler for the spawn-finished event. True cleans missing entries immediately and
        /// respawns records onto the new parts; false only schedules the clean-up for end of frame.
        /// </summary>
        public void ManageArtifacts(bool status)
        {
            if (status)
            {
                ClearAllMissingPoolables(false);
                SpawnToolArtifacts();
            }
            else
            {
                ClearAllMissingPoolables(true);
            }
        }

        /// <summary>
        /// True when the active pool has at least one single-mode entry, including undone ones.
        /// </summary>
        public bool HasPoolableListValues()
        {
            var isSpawned = false;
            if (ActivePool.Spawned.Count > 0)
            {
                isSpawned = true;
            }
            else
            {
                isSpawned = false;
            }
            return isSpawned;
        }

        /// <summary>
        /// Returns the live Spawned list, not a copy, so changes by the caller affect the pool;
        /// null when it is empty.
        /// </summary>
        public List<Poolable> ReturnPoolableList()
        {
            if (ActivePool.Spawned.Count > 0)
            {
                return ActivePool.Spawned;
            }
            return null;
        }

        /// <summary>
        /// Repeats a remote spawn on the local copy of the part, found by the first nine characters
        /// of the name. The sender's new-group flag is copied into NeedsNewGroup first, so the
        /// group boundaries match the sender's. Unknown parts are ignored.
        /// </summary>
        public void SpawnListener(Vector3 pos, string PartName, bool newgroup)
        {
            Tester.Log(PartName.Substring(0, 9), "white");
            if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(PartName.Substring(0,9)))
            {
                var part = AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[PartName.Substring(0, 9)]._PartGameObject.transform;
                NeedsNewGroup = newgroup;
                Spawn(pos, part);
            }
        }

        /// <summary>
        /// Repeats a remote removal by artifact id. In continuous mode the poolable is taken from
        /// its group instead, and an emptied group is dropped, as in RemoveArtifact. A missing id
        /// leaves a null poolable here.
        /// </summary>
        public void RemoveArtifactListener(string artifactID)
        {
            Poolable artifactPoolable = ActivePool.Spawned.Find(artifact => artifact.Artid == artifactID);
            if (!GenericToolsManager.CurrentContinuous)
            {
                artifactPoolable.ReleaseObject();
            }
            else
            {
                Tester.Log("SPURS ACTIVE", "white");
                var spawnGroup = ActivePool.SpawnedGroups.Find(spawnedGroup => spawnedGroup.Group.Find(poolable => poolable.Artid == artifactID));
                artifactPoolable = spawnGroup.Group.Find(artifact => artifact.Artid == artifactID);
                spawnGroup.Group.Remove(artifactPoolable);
                Tester.Log("GROUPS OF SPAIRS " + spawnGroup.Group.Count, "white");
                if (spawnGroup.Group.Count == 0)
                {
                    ActivePool.SpawnedGroups.Remove(spawnGroup);
                }
            }
            ActivePool.Spawned.Remove(artifactPoolable);
            ActivePool.RemoveToolArtifact(artifactPoolable);
            artifactPoolable.gameObject.SetActive(false);
            OnArtifactRemoved?.Invoke(artifactPoolable.gameObject);
        }
    }
}
