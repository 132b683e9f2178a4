/*
 * Keeps one scene-wide list of movement groups, each holding system UI panels in slots, and lets
 * panels join, leave and be regrouped. The first entry of _SystemGroups acts as the default group:
 * SetCachedGroupInfos moves systems out of it into newly built groups, and the UI component sends
 * systems back to it. A layout can be captured as GroupInfo records (group transform plus member
 * system names) and replayed later through AnatomyDataManager from the context menu items.
 * Proximity checks compare positions on the horizontal x/z plane only, against a 0.5 threshold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanteMex.Scheduling.Coroutines;

namespace LanteMex.Anatomy
{
    public class SystemIndependentMovementManager : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is treated as the default group here and by the UI component; other entries are
        /// added at runtime and removed when they empty out.
        /// </summary>
        public List<SystemIndependentMovementGroupComponent> _SystemGroups = new List<SystemIndependentMovementGroupComponent>();

        public float _radius;
        public int _SystemsCount;
        /// <summary>
        /// Set by the first instance to wake; later instances remove their own component, so other
        /// scripts reach the manager through this field.
        /// </summary>
        public static SystemIndependentMovementManager s_Instance;
        public GameObject _SimUiOnSystemPrefab;
        public GameObject _SimUiOnGroupPrefab;


        /// <summary>
        /// Horizontal x/z distance within which a system or group counts as near a group. It is
        /// also the starting bound of the closest-group searches, so nothing farther away is ever
        /// returned.
        /// </summary>
        private float _minimumDistanceFromGroup = 0.5f;

        [ContextMenu("save")]
        void GroupInfoCacheSave()
        {
            AnatomyDataManager.Instance._CachedGroupInfos = GetCachedGroupInfos();
        }

        [ContextMenu("load")]
        void GroupInfoCacheLoad()
        {
            SetCachedGroupInfos(AnatomyDataManager.Instance._CachedGroupInfos);
        }

        private void Awake()
        {
            if (s_Instance == null)
            {
                s_Instance = this;
            }
            else
            {
                // Destroy(this) removes only this component and leaves the GameObject in place.
                Destroy(this);
            }
        }

        /// <summary>
        /// Builds one GroupInfo per group in list order, recording world position, rotation, local
        /// scale and the transform names of member systems; SetCachedGroupInfos later matches
        /// systems by these names.
        /// </summary>
        public List<GroupInfo> GetCachedGroupInfos()
        {
            List<GroupInfo> GroupInfos = new List<GroupInfo>();

            foreach (SystemIndependentMovementGroupComponent groupComponent in _SystemGroups)
            {
                List<string> _SystemsInGroupIds = new List<string>();
                foreach(SystemIndependentMovementUIComponent systemIdependentUiComponent in groupComponent._SystemsInGroup)
                {
                    _SystemsInGroupIds.Add(systemIdependentUiComponent.transform.name);
                }

                GroupInfos.Add(new GroupInfo(groupComponent.transform.position, groupComponent.transform.rotation, groupComponent.transform.localScale, _SystemsInGroupIds));
            }

            return GroupInfos;
        }

        /// <summary>
        /// Entry 0 only restores the transform of the existing default group. Each later entry
        /// creates a new group and pulls each named system out of group 0 into it, so saved layouts
        /// must list the default group first, and the systems must still sit in group 0 when this
        /// runs. With three entries, groups 1 and 2 are built in turn, then each gets its saved
        /// transform.
        /// </summary>
        public void SetCachedGroupInfos(List<GroupInfo> groupInfos)
        {
            for (int i = 0; i < groupInfos.Count; i++)
            {
                if (i == 0)
                {
                    _SystemGroups[i].transform.position = groupInfos[i]._Position;
                    _SystemGroups[i].transform.rotation = groupInfos[i]._Rotation;
                    _SystemGroups[i].transform.localScale = groupInfos[i]._Scale;
                }
                else
                {
                    // The name uses the count before the Add below, so with one existing group
                    // this becomes "SystemGroup 1".
                    GameObject newSystemGroupGameObject = new GameObject("SystemGroup " + s_Instance._SystemGroups.Count.ToString());
                    SystemIndependentMovementGroupComponent newSystemGroup = newSystemGroupGameObject.AddComponent<SystemIndependentMovementGroupComponent>();
                    // The transform writes after the loop address _SystemGroups[i], which is this
                    // new group when the list held i groups before this Add.
                    _SystemGroups.Add(newSystemGroup);

                    foreach(string systemId in groupInfos[i]._SystemIds)
                    {

                        // Walks backwards because RemoveSystemFromGroup takes the matched entry
                        // out of group 0's _SystemsInGroup, and a forward walk would skip the next
                        // element.
                        for(int j = _SystemGroups[0]._SystemsInGroup.Count - 1; j >= 0; j--)
                        {
                            if (systemId == _SystemGroups[0]._SystemsInGroup[j].name)
                            {
                                SystemIndependentMovementUIComponent system = _SystemGroups[0]._SystemsInGroup[j];
                                system._assignedGroup = newSystemGroup;
                                system._systemTransform.parent = newSystemGroupGameObject.transform;
                                system._assignedGroup.Initialize();
                                // Frees the slot in group 0 before claiming one in the new group;
                                // the returned slot transform, or null when none is free, becomes
                                // the panel's target.
                                RemoveSystemFromGroup(system.gameObject, _SystemGroups[0]);
                                system._AssignedUIPositionInGroup = AddSystemToGroup(system.gameObject, newSystemGroup);
                                system.Resset();

                            }
                            
                        }
                    }

                   

                    _SystemGroups[i].transform.position = groupInfos[i]._Position;
                    _SystemGroups[i].transform.rotation = groupInfos[i]._Rotation;
                    _SystemGroups[i].transform.localScale = groupInfos[i]._Scale;
                }

               
            }
            // Clears selection on every group, then selects only the default group.
            RessetSelectedGroups();
            _SystemGroups[0].SetSelected(true);
        }

        public void RessetSelectedGroups()
        {
            foreach (SystemIndependentMovementGroupComponent systemIndependentMovementGroup in _SystemGroups)
            {
                systemIndependentMovementGroup.SetSelected(false);
            }
        }


        /// <summary>
        /// Resets dissolve on every group, or only on selected groups when
        /// _DissolveRessetSelectedOnly is set; both branches pass the same three vectors.
        /// </summary>
        public void RessetDissolveTransform()
        {
            if(!AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveRessetSelectedOnly)
            {
                foreach (var systemIndependentMovementGroup in _SystemGroups)
                {
                    systemIndependentMovementGroup._GroupDissolve.GetComponent<DissolveController>().ResetDissolve(new Vector3(0, 1, 0), new Vector3(0, 0, -180), new Vector3(1, 0.03f, 1));
                }
            }
            else
            {
                foreach (var systemIndependentMovementGroup in _SystemGroups)
                {
                    if (systemIndependentMovementGroup._IsSelected)
                    {
                        systemIndependentMovementGroup._GroupDissolve.GetComponent<DissolveController>().ResetDissolve(new Vector3(0, 1, 0), new Vector3(0, 0, -180), new Vector3(1, 0.03f, 1));
                    }
                }
            }
        }

        /// <summary>
        /// Scans slots in list order and claims the first free one, returning its UiPosition
        /// transform, or null when none is free. A slot whose panel name contains this panel's name
        /// returns null only if it comes before the first free slot. Containment also matches
        /// longer names, so "Bone" matches a slot holding "Bone2".
        /// </summary>
        public Transform AddSystemToGroup(GameObject systemUI, SystemIndependentMovementGroupComponent systemGroup)
        {
            foreach (SystemUiPosition systemUiPosition in systemGroup._SystemUiPositions)
            {
                if (systemUiPosition.SystemUI != null &&
                    systemUiPosition.SystemUI.name.Contains(systemUI.name))
                {
                    return null;
                }

                if (!systemUiPosition.IsOccupied)
                {

                    // GetComponentInChildren also checks the object itself. The component is added
                    // only once, even if the panel fills a slot again.
                    if(!systemGroup._SystemsInGroup.Contains(systemUI.GetComponentInChildren<SystemIndependentMovementUIComponent>()))
                    {
                        systemGroup._SystemsInGroup.Add(systemUI.GetComponentInChildren<SystemIndependentMovementUIComponent>());
                    }


                    systemUiPosition.SystemUI = systemUI;
                    systemUiPosition.IsOccupied = true;
                    systemGroup.SetDissolveMaterials();
                    return systemUiPosition.UiPosition;
                }
            }
            return null;
        }

        /// <summary>
        /// Frees the first occupied slot whose panel name contains the given name; nothing happens
        /// when no slot matches. A group that is not the model holder and has no occupied slots
        /// left is taken out of the list and destroyed. Otherwise the remaining slots are
        /// rearranged unless shouldRearrange is false.
        /// </summary>
        public void RemoveSystemFromGroup(GameObject system, SystemIndependentMovementGroupComponent systemGroup, bool shouldRearrange = true)
        {
            foreach (SystemUiPosition systemUiPosition in systemGroup._SystemUiPositions)
            {
                if (systemUiPosition.IsOccupied &&
                    systemUiPosition.SystemUI.name.Contains(system.name))
                {
                    systemGroup._SystemsInGroup.Remove(system.GetComponent<SystemIndependentMovementUIComponent>());
                    systemUiPosition.SystemUI = null;
                    systemUiPosition.IsOccupied = false;
                    systemGroup.SetDissolveMaterials();
                    

                    if(!systemGroup._IsModelHolder && systemGroup.CheckIfSystemUiPositionListIsEmpty())
                    {
                        _SystemGroups.Remove(systemGroup);
                        // Unity defers Destroy to the end of the frame, so references such as a
                        // panel's _assignedGroup still point at this group for the rest of the
                        // frame.
                        Destroy(systemGroup.gameObject);
                    }
                    else
                    {
                        if (shouldRearrange)
                        {
                            systemGroup.Rearrange();
                        }
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// Coroutine that eases a system's local transform toward the model offset, identity
        /// rotation and unit scale. Position and scale use SmoothDamp with 0.5 s smoothing;
        /// rotation Slerps from the starting rotation by elapsed time over 0.5 s and holds at
        /// identity once that time passes. Only position ends the loop, at 0.01, after which all
        /// three are snapped exactly. A system already at the offset skips easing and is just
        /// snapped.
        /// </summary>
        public IEnumerator ReturnSystemToDefaultPosition(Transform system)
        {
            Quaternion startRot = system.localRotation;
            float time = 0;
            Vector3 velPos = Vector3.zero;
            Vector3 velScale = Vector3.zero;

            while (Vector3.Distance(AnatomyModuleManager._ModelOffset, system.localPosition) > 0.01f)
            {
                system.localPosition = Vector3.SmoothDamp(system.localPosition, AnatomyModuleManager._ModelOffset, ref velPos, 0.5f);
                system.localRotation = Quaternion.Slerp(startRot, Quaternion.identity, time / 0.5f);
                system.localScale = Vector3.SmoothDamp(system.localScale, Vector3.one, ref velScale, 0.5f);
                time += Time.deltaTime;
                // Resumes after the frame has rendered, so each step lands once per frame.
                yield return new WaitForEndOfFrame();
            }

            system.localRotation = Quaternion.identity;
            system.localPosition = AnatomyModuleManager._ModelOffset;
            system.localScale = Vector3.one;
        }
        /// <summary>
        /// True as soon as any group lies within the threshold on x/z, ignoring height.
        /// </summary>
        public bool IsSystemInProximityToGroup(Transform system)
        {
            foreach (SystemIndependentMovementGroupComponent systemIndependentMovementGroup in _SystemGroups)
            {
                if (Vector2.Distance(new Vector2(systemIndependentMovementGroup.transform.position.x, systemIndependentMovementGroup.transform.position.z),
                    new Vector2(system.position.x, system.position.z)) <= _minimumDistanceFromGroup)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the nearest other group that is strictly closer than 0.5. closestGroup is
        /// written only on success, so on false it keeps whatever the caller passed. Example: other
        /// groups at 0.3 and 0.2 give the one at 0.2; a group at exactly 0.5 is not counted.
        /// </summary>
        public bool IsGroupInProximityToOtherGroup(SystemIndependentMovementGroupComponent groupToCheck, ref SystemIndependentMovementGroupComponent closestGroup)
        {
            float minimalDistance = _minimumDistanceFromGroup;

            bool result = false;

            foreach (SystemIndependentMovementGroupComponent systemIndependentMovementGroup in _SystemGroups)
            {
                if (groupToCheck != systemIndependentMovementGroup)
                {
                    if (minimalDistance > (Vector2.Distance(new Vector2(systemIndependentMovementGroup.transform.position.x, systemIndependentMovementGroup.transform.position.z),
                    new Vector2(groupToCheck.transform.position.x, groupToCheck.transform.position.z))))
                        {
                        minimalDistance = (Vector2.Distance(new Vector2(systemIndependentMovementGroup.transform.position.x, systemIndependentMovementGroup.transform.position.z),
                    new Vector2(groupToCheck.transform.position.x, groupToCheck.transform.position.z)));
                        closestGroup = systemIndependentMovementGroup;
                        result = true;

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same strict-less-than search over all groups, returning null when none is closer than
        /// 0.5. Because IsSystemInProximityToGroup uses &lt;=, a system exactly 0.5 away passes
        /// that check but gets null here.
        /// </summary>
        public SystemIndependentMovementGroupComponent GetClosestGroupToSystem(Transform system)
        {
            float minimalDistance = _minimumDistanceFromGroup;
            SystemIndependentMovementGroupComponent closestGroup = null;

            foreach (SystemIndependentMovementGroupComponent systemIndependentMovementGroup in _SystemGroups)
            {
                if(minimalDistance > (Vector2.Distance(new Vector2(systemIndependentMovementGroup.transform.position.x, systemIndependentMovementGroup.transform.position.z),
                new Vector2(system.position.x, system.position.z))))
                {
                    minimalDistance = (Vector2.Distance(new Vector2(systemIndependentMovementGroup.transform.position.x, systemIndependentMovementGroup.transform.position.z),
                new Vector2(system.position.x, system.position.z)));
                    closestGroup = systemIndependentMovementGroup;
                }
            }

            return closestGroup;
        }
    }
}
