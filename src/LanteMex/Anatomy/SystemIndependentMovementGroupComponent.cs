/*
 * Holds a group of anatomy systems that the user can move apart from the rest, and lays out slots
 * for their UI icons on a circle around the group. Initialize subscribes the group to a regional
 * manager's part-bundle spawn event and creates the point holder. Outside Ultrasound it also
 * instantiates the group's dissolve tool, builds the circle points and maps them to slots in
 * alternating order. Awake calls Initialize only for the model holder, so other groups need it
 * called explicitly. The manager and the group UI fill, search and compact the slot list;
 * OnDestroy releases and removes the dissolve tool and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using LanteMex.Tools;
using LanteMex.Ultrasound;

namespace LanteMex.Anatomy
{
    public class SystemIndependentMovementGroupComponent : MonoBehaviour
    {
        /// <summary>
        /// Initialize creates this as a child at local zero. The circle points are its children,
        /// and the group UI restores its pose when the model transform moves.
        /// </summary>
        public Transform _systemUiHolder;
        /// <summary>
        /// Marks the main group: it initializes itself in Awake and gets no instantiated group UI.
        /// </summary>
        public bool _IsModelHolder;

        public GameObject _SystemUiOnGroupInstance;
        public GameObject _GroupDissolve;

        /// <summary>
        /// Slots are kept in layout order, not child order. Slot 0 is the first point, and later
        /// slots alternate between the two sides of it.
        /// </summary>
        public List<SystemUiPosition> _SystemUiPositions = new List<SystemUiPosition>();
        public List<SystemIndependentMovementUIComponent> _SystemsInGroup = new List<SystemIndependentMovementUIComponent>();

        /// <summary>
        /// SetSelected keeps this in step with the outline image.
        /// </summary>
        public bool _IsSelected = false;

        private void Awake()
        {
            if (_IsModelHolder)
            {
                Initialize();
            }
        }

        public void Initialize()
        {
            // Outside Ultrasound the anatomy regional manager raises the spawn event; in
            // Ultrasound the ultrasound one does. Both handlers return at once in Ultrasound.
            if(AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += CheckForActivePartsInSystemAndEnableSystemUI;
                AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += SetDissolveMaterials;
            } else
            {
                UltrasoundManager.Instance._regionalManager.OnPartBundleSpawn += CheckForActivePartsInSystemAndEnableSystemUI;
                UltrasoundManager.Instance._regionalManager.OnPartBundleSpawn += SetDissolveMaterials;
            }

            _systemUiHolder = new GameObject("SystemPointsHolder").transform;
            _systemUiHolder.transform.parent = gameObject.transform;
            _systemUiHolder.localPosition = Vector3.zero;
            _systemUiHolder.localRotation = Quaternion.identity;

            if(AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                _GroupDissolve = Instantiate(AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                ._disolvePrefab
                    , transform);

                // The dissolve graphic and its active flag start in step with whether Dissolve is
                // the current tool. The object is added to the tools manager's _DisolveTools list,
                // and OnDestroy removes it from there.
                _GroupDissolve.AddComponent<SliceDissolveVR>().EnableGraphic(GenericToolsManager.CurrentTool ==
                                                                             ToolsIds.Dissolve);
                _GroupDissolve.GetComponent<SliceDissolveVR>()._IsActive = GenericToolsManager.CurrentTool == ToolsIds.Dissolve
                ;
                
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                ._DisolveTools.Add(_GroupDissolve);
                
            }

            if (_SystemUiOnGroupInstance && AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                _SystemUiOnGroupInstance.SetActive(false);
            }
            
            // Only create UI for secondary group
            if(!_IsModelHolder && AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                _SystemUiOnGroupInstance = Instantiate(SystemIndependentMovementManager.s_Instance._SimUiOnGroupPrefab, transform);
                // The group UI uses this back-reference to move, select and empty this group.
                _SystemUiOnGroupInstance.GetComponentInChildren<SystemIndependentMovementGroupUI>()._ResponsibleGroup = this;
            }

            // Create Points around system ui holder so that further systems can be assigned to the positions
            if(AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                // Creates one point per possible system, using the manager's count and radius. The
                // points must exist before PopulateSystemUiPositionList maps slots to them by
                // child index.
                CreatePointsAroundCenter(SystemIndependentMovementManager.s_Instance._SystemsCount, _systemUiHolder.position
                , SystemIndependentMovementManager.s_Instance._radius);

                // Create At what position a respective group element should be placed
                PopulateSystemUiPositionList();
            }
        }

        // If the user had loaded a session, set every System UI that has an active bundle into the list to enabled
        private void CheckForActivePartsInSystemAndEnableSystemUI()
        {
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                return;
            }
            
            foreach (var systemIndependentMovementUIComponent in _SystemsInGroup)
            {
                 // Matches by GameObject name against the spawned-system keys, then shows the
                 // icon's parent object.
                 if (AnatomyDataManager.Instance._SpawnedSystems.ContainsKey(systemIndependentMovementUIComponent.name))
                 {
                     systemIndependentMovementUIComponent.transform.parent.gameObject.SetActive(true);
                 }    
            }
        }

        /// <summary>
        /// Places num points evenly on a horizontal circle: point i sits at angle i·2π/num, offset
        /// (cos, 0, sin)·radius from the center. With num 4 and radius 0.5, the points land at +0.5
        /// x, +0.5 z, −0.5 x and −0.5 z. Each point is placed in world space before parenting, so
        /// it keeps that place. The holder is then turned −90° about y, carrying the points, and
        /// lowered 0.9 along its up axis. A num of 0 creates no points.
        /// </summary>
        private void CreatePointsAroundCenter(int num, Vector3 center, float radius)
        {

            for (int i = 0; i < num; i++)
            {
                //Find the angle of the point in radians
                float angle = i * Mathf.PI * 2 / num;

                // calculate the x and y positions
                float x = Mathf.Sin(angle);
                float y = Mathf.Cos(angle);

                //get the position
                Vector3 pos = new Vector3(y, 0, x);

                //add the radius
                Vector3 spawnPos = center + pos * radius;

 
                GameObject spawnedPoint = new GameObject
                (string.Format("PointOnCircle {0}", i + 1));
                spawnedPoint.transform.SetPositionAndRotation(spawnPos, Quaternion.identity);

              
                spawnedPoint.transform.parent = _systemUiHolder;
            }
          
            _systemUiHolder.localRotation = Quaternion.Euler(0, -90, 0);
            _systemUiHolder.position -= _systemUiHolder.up * 0.9f;
            
            
        }

        public void SetSelected( bool value)
        {
            _IsSelected = value;
            // Passing true lets GetComponentInChildren find the group UI even while it is
            // inactive.
            _SystemUiOnGroupInstance.GetComponentInChildren<SystemIndependentMovementGroupUI>(true)._OutlineImg.SetActive(value);
        }

        public void SetDissolveMaterials()
        {
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                return;
            }
            
            // Collects the renderer material of every part and subpart of each system that is both
            // flagged as sliceable and currently spawned, then passes the list to the dissolve
            // controller. A system name missing from _IsSystemSlicableByDissolve throws.
            var materials = new List<Material>();

            foreach (var systemParent in 
                         _SystemsInGroup)
            {
                if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                        ._IsSystemSlicableByDissolve[systemParent.name]
                    && AnatomyDataManager.Instance._SpawnedSystems.ContainsKey(systemParent.name))
                {
                    var spawnedSystem = AnatomyDataManager.Instance._SpawnedSystems[systemParent.name];

                    foreach ( var system 
                             in spawnedSystem._PartIds)
                    {
                        materials.Add
                            (AnatomyDataManager.Instance._SpawnedParts[system]._PartGameObject.GetComponent<Renderer>().material);
                        
                        foreach (var subpart in
                                 AnatomyDataManager.Instance._SpawnedParts[system]._SubPartsGameObjects)
                        {
                            materials.Add(subpart.GetComponent<Renderer>().material);
                        }
                        
                    }
                    
                }
            }

            if (_GroupDissolve)
            {
                _GroupDissolve.GetComponent<DissolveController>().SetMaterials(materials);
                _GroupDissolve.GetComponent<DissolveController>().OverideIdleCheck();
            }

        }

        /// <summary>
        /// Maps slot index to circle point so that slots fan out from point 0 to alternating sides.
        /// Odd slots step forward through the children, and even slots step back from the last
        /// child. With five points, the slots take children 0, 1, 4, 2, 3. This assumes the
        /// holder's children are exactly the points made by CreatePointsAroundCenter.
        /// </summary>
        private void PopulateSystemUiPositionList()
        {
            var incrementId = 0;
            for (int i = 0; i < SystemIndependentMovementManager.s_Instance._SystemsCount; i++)
            {
                if (i == 0)
                {
                    _SystemUiPositions.Add(new SystemUiPosition { UiPosition = _systemUiHolder.GetChild(i) });
                    continue;
                }
                else if(i % 2 != 0)
                {
                    _SystemUiPositions.Add(new SystemUiPosition { UiPosition = _systemUiHolder.GetChild(i - incrementId) });
                } 
                else
                {
                    _SystemUiPositions.Add(new SystemUiPosition { UiPosition = _systemUiHolder.GetChild(_systemUiHolder.childCount - i / 2) });
                    incrementId += 1;
                }
                
            }

            return;
        }

        /// <summary>
        /// Matching is by name substring, so any occupied slot whose icon name contains systemUI's
        /// name counts as a hit.
        /// </summary>
        public bool ContainsSystem(GameObject systemUI)
        {
            foreach (var systemUiPosition in _SystemUiPositions)
            {
                if(systemUiPosition.IsOccupied && systemUiPosition.SystemUI.name.Contains(systemUI.name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes a single ascending pass that moves each occupied slot into the next slot toward
        /// the centre on the same side. Slot 1 moves to 0, and any later slot i moves to i−2,
        /// because odd and even slots lie on opposite sides. For example, [empty, A, empty, B]
        /// becomes [A, B, empty, empty]: A moves from 1 to 0, then B from 3 to 1. A wider gap
        /// closes by only one step per call.
        /// </summary>
        public void Rearrange()
        {
            for(int i = 1; i < _SystemUiPositions.Count; i++) //iterate through positions starting from index 1
            {
                if (i ==1)
                {
                    RearrangeFunc(i, 1);
                }
                else
                {
                    RearrangeFunc(i, 2);
                }
            }
        }

        /// <summary>
        /// Moves the icon from slot i to slot i − x only when the target slot is free. It also
        /// updates the icon's assigned position, so the icon follows its new point.
        /// </summary>
        private void RearrangeFunc(int i, int x)
        {
            // Check if currently occupied position is on the right or if next / previous position is occupied
            if (!_SystemUiPositions[i - x].IsOccupied && _SystemUiPositions[i].IsOccupied)
            {
                _SystemUiPositions[i - x].SystemUI = _SystemUiPositions[i].SystemUI;
                _SystemUiPositions[i - x].IsOccupied = true;

                _SystemUiPositions[i - x].SystemUI.GetComponent
                    <SystemIndependentMovementUIComponent>()._AssignedUIPositionInGroup = _SystemUiPositions[i - x].UiPosition;
                _SystemUiPositions[i].IsOccupied = false;
                _SystemUiPositions[i].SystemUI = null;
            }
        }

        /// <summary>
        /// Returns true when no slot is occupied, which includes an empty list.
        /// </summary>
        public bool CheckIfSystemUiPositionListIsEmpty()
        {
            foreach (var systemUi in _SystemUiPositions)
            {
                if(systemUi.IsOccupied)
                {
                    return false;
                }
            }
            return true;
        }

        private void OnDestroy()
        {
            if(AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                _GroupDissolve.GetComponent<SliceDissolveVR>().OnGrabRelease();
                // The static active plane goes back to the main plane, so its net sync does not
                // read the destroyed one.
                if (SliceDissolveVR._ActiveDissolvePlane == _GroupDissolve.GetComponent<SliceDissolveVR>())
                    SliceDissolveVR._ActiveDissolvePlane = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager as SliceDissolveVR;
                // Removing the object from _DisolveTools before Destroy keeps the tools manager's
                // list free of a destroyed object.
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager
                
                ._DisolveTools.Remove(_GroupDissolve);

                Destroy(_GroupDissolve);
            }
            
            // fix Unsubbing error on Destruction
            
            if (AnatomyModuleManager.Instance == null) return;
      
            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= SetDissolveMaterials;
            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= CheckForActivePartsInSystemAndEnableSystemUI;

        }

    }
}
