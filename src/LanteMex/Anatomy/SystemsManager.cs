/*
 * Keeps one shared controller for anatomy systems: which systems are spawned, how many muscle
 * layers show, the model's gender and an optional skin outline. InitializeFeature must run first.
 * It stores the data and regional managers, loads four muscle text assets into _filter (one list
 * of part ids per level), loads the outline material and hooks manager events. Muscle changes hide
 * or reinitialize the parts listed in _filter, and only while system "S03" is spawned. Gender
 * changes switch non-shared subsystems and outline roots, then notify listeners. DestroyFeature
 * undoes the hooks, releases loaded handles and drops the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine;
using System.Linq;

namespace LanteMex.Anatomy
{
    
 
    public class SystemsManager: IFeatureWithDependencies<SystemsManager.SystemsManagerDependencies>
    {
        /// <summary>
        /// Created lazily by Instance; DestroyFeature sets it back to null, so the next access
        /// yields a fresh, uninitialized manager.
        /// </summary>
        private  static SystemsManager _instance;
        public static SystemsManager Instance {
            get
            {
                if (_instance == null)
                {
                    _instance = new SystemsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Keyed by subsystem id of system "S15"; each value is an empty holder object under the
        /// male or female outline root, filled by SpawnSkinOutline.
        /// </summary>
        private Dictionary<string, GameObject> subsystemSkinOutLines = new Dictionary<string, GameObject>();
        private List<SubSystemState> tempSpawnedSubSystems = new List<SubSystemState>();
        private List<AsyncOperationHandle<TextAsset>> _muscleHandleList = new List<AsyncOperationHandle<TextAsset>>();
        /// <summary>
        /// Index i holds the part ids shown at muscle level i; each id is the text before the first
        /// underscore of a line in the matching muscle file.
        /// </summary>
        private List<List<string>> _filter;
        private List<GameObject> _spawnedOutlineParts = new List<GameObject>();
        private Dictionary<string, GameObject> _spawnedParts = new Dictionary<string, GameObject>();
        private Gender _SystemGender;
        public Gender SystemGender { get => _SystemGender; }


        /// <summary>
        /// When true, EnableSystem only flips the data manager's active flag and neither spawns nor
        /// despawns parts.
        /// </summary>
        public  bool _SystemLock = false;
        /// <summary>
        /// Kept within 0..3 by AddMuscleLevel and RemoveMuscleLevel; SetMuscleLevel and
        /// InitializeFeature assign it without clamping.
        /// </summary>
        private int _MuscleLevel;
        /// <summary>
        /// Part that was selected when a system was last despawned, kept so
        /// ChangePartToolsUIOnSelection can select it again.
        /// </summary>
        private string selection;
        
        public Action<Gender> ChangeGenderNotifyUI;

        public Action<string> FeatureMapsOnDisableSystem;

        public Action<string> FeatureMapsOnEnableSystem ;

        public Action<Gender> RemoveGenderFeatureMapsOnSelectionChange;
        
        [Obsolete]
        public Dictionary<string, SystemInfoObsolete> AddressableSystemData = new Dictionary<string, SystemInfoObsolete>();

        
        /// <summary>
        /// Created only when _hasSkinOutline is set, and every gender method touches them only
        /// under that same flag.
        /// </summary>
        private GameObject _maleSkinOutLine;
        private GameObject _femaleSkinOutLine;

        private RegionalManager _regionalManager;
        private AnatomyDataManager _anatomyManager;
        private bool _hasSkinOutline;
        private bool _skinOutlineIsOn;
        public bool _SkinOutlineIsOn { get => _skinOutlineIsOn; }
        public Action<int> OnMuscleLevelChanged;

        private SystemsManager()
        {
            
        }
        
        public struct SystemsManagerDependencies
        {
            public RegionalManager _RegionalManager;
            public AnatomyDataManager _AnatomyDataManager;
            public int _StartingMuscleLevel;
            public bool _HasSkinOuline ;
        }
        
        [Obsolete]
        public Dictionary<string, GameObject> SpawnedParts { get => _spawnedParts; }
        public int MuscleLevel { get => _MuscleLevel; }

        public void ResetMuscleLevel()
        {
            SetMuscleLevel(0);
        }
        /// <summary>
        /// Only hides levels above the new value and does not reinitialize lower ones; a value of 3
        /// or more hides nothing.
        /// </summary>
        public void SetMuscleLevel(int muscleLevel)
        {
            _MuscleLevel = muscleLevel;
            ForceFilterMuscleParts();
            OnMuscleLevelChanged?.Invoke(_MuscleLevel);
        }

        /// <summary>
        /// At the cap the level stays 3 and nothing is faded, but listeners are still told;
        /// otherwise the parts of the newly reached level are reinitialized, e.g. 1 to 2 shows
        /// _filter[2].
        /// </summary>
        public void AddMuscleLevel()
        {
            _MuscleLevel ++;
            if (_MuscleLevel > 3)
            {
                _MuscleLevel = 3;
            }
            else
            {
                FadeMucleLevelIn();
            }
            OnMuscleLevelChanged?.Invoke(_MuscleLevel);
        }

        /// <summary>
        /// The parts hidden are those of the level just left, e.g. 2 to 1 hides _filter[2]; at 0
        /// nothing is hidden and listeners still fire.
        /// </summary>
        public void RemoveMuscleLevel()
        {
            _MuscleLevel --;
            if (_MuscleLevel < 0)
            {
                _MuscleLevel = 0;
            }
            else
            {
                FadeMucleLevelOut(_MuscleLevel + 1);
            }
            OnMuscleLevelChanged?.Invoke(_MuscleLevel);
        }

        /// <summary>
        /// Walks down from the top level, e.g. level 1 hides _filter[3] then _filter[2].
        /// </summary>
        private void ForceFilterMuscleParts()
        {
            for (int i = 3; i > _MuscleLevel ; i--)
            {
                ForceFadeMucleLevelOut(i);
            }
        }
        /// <summary>
        /// Needs _filter loaded and an index within its range; ids whose parts are not spawned are
        /// skipped.
        /// </summary>
        private void FadeMucleLevelOut(int muscleLevel)
        {
            if (_anatomyManager._SpawnedSystems.ContainsKey("S03"))
            {
                foreach (string partId in _filter[muscleLevel])
                {
                    if (_anatomyManager._SpawnedParts.ContainsKey(partId))
                    {
                        _anatomyManager._SpawnedParts[partId].HidePart();
                    }
                }
            }
        }

        private void ForceFadeMucleLevelOut(int muscleLevel)
        {
            if (_anatomyManager._SpawnedSystems.ContainsKey("S03"))
            {
                foreach (string partId in _filter[muscleLevel])
                {
                    if (_anatomyManager._SpawnedParts.ContainsKey(partId))
                    {
                        _anatomyManager._SpawnedParts[partId].HidePart();
                    }
                }
            }
        }
        
        private void FadeMucleLevelIn()
        {
            if (_anatomyManager._SpawnedSystems.ContainsKey("S03"))
            {
                foreach (string partId in _filter[_MuscleLevel])
                {
                    if (_anatomyManager._SpawnedParts.ContainsKey(partId))
                    {
                        _anatomyManager._SpawnedParts[partId].Reinitialize();
                    }
                }
            }
        }

        /// <summary>
        /// Raised only at the end of ChangeModelGender, not by EditChangeGender.
        /// </summary>
        public Action<Gender> _OnChangeGenderComplete;

        private AsyncOperationHandle<Material> _skinmaterial;
        /// <summary>
        /// Colours are set on the one shared material, so every outline part using it changes at
        /// once.
        /// </summary>
        private void ApplyThemeToOutlineMaterial(UITheme uITheme)
        {
            if (_skinmaterial.Result == null)
                return;
            _skinmaterial.Result.SetColor("_OutlineColor", uITheme._SkinOutLineColor);
            _skinmaterial.Result.SetColor("_EdgeLightColor", uITheme._SkinOutLineColorEdge);
        }

        /// <summary>
        /// Each muscle callback appends to _filter, so a level's index is the order its load
        /// finishes; yielding the loads in sequence maps Muscle1..Muscle4 to 0..3. The material is
        /// loaded before SpawnSkinOutline because outline parts take _skinmaterial.Result.
        /// </summary>
        public IEnumerator InitializeFeature(SystemsManagerDependencies systemsManagerDependencies, Action onComplete = null, Action onSuccess = null,
            Action onError = null)
        {

            _anatomyManager = systemsManagerDependencies._AnatomyDataManager;

            _regionalManager = systemsManagerDependencies._RegionalManager;
            _hasSkinOutline = systemsManagerDependencies._HasSkinOuline;
            _filter = new List<List<string>>();
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Musclegroups/Muscle1.txt",
                AddMuscleLevelData);

            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Musclegroups/Muscle2.txt",
                AddMuscleLevelData);
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Musclegroups/Muscle3.txt",
                AddMuscleLevelData);
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Musclegroups/Muscle4.txt",
                AddMuscleLevelData);

            
            yield return LoadAddressablesRemote.LoadAsset<Material>("Assets/3DOrganonAssets/SkinOutline.mat",
                (AsyncOperationHandle<Material> handle) => { _skinmaterial = handle; });

                // Undone in DestroyFeature through AppManager.Instance._ThemeManager.
                ThemeManager.Instance.AddThemeAction(ApplyThemeToOutlineMaterial);   

            
            
            if (_hasSkinOutline)
            {
                // SpawnSkinOutline enlists its loading coroutine rather than waiting on it, so
                // outline parts may still be arriving after this method ends.
                SpawnSkinOutline(null);  
            }


            // Set directly: no filtering and no OnMuscleLevelChanged here.
            _MuscleLevel = systemsManagerDependencies._StartingMuscleLevel;
            _anatomyManager.OnModelModeSelected += UnhideSystemsOutline;
            _anatomyManager.OnModelModeCached += HideSystemsOutline;
            // Assigned rather than added, so it replaces any earlier handler; DestroyFeature sets
            // it to null.
            _regionalManager.OnChangeGender = EditChangeGender;
            
            // Newly spawned regions get their subsystems matched to the gender passed by the
            // regional manager.
            _regionalManager.OnSpawnRegionalFromTextAsset += CorrectSubSystemActiveState;
            
            yield return null;
        }

        /// <summary>
        /// The handle is kept for release in DestroyFeature. Lines are split on any line break;
        /// with StringSplitOptions.None, blank lines add empty strings. A line "A_B" becomes "A".
        /// </summary>
        private void AddMuscleLevelData(AsyncOperationHandle<TextAsset> muscleLevelData)
        {
            _muscleHandleList.Add(muscleLevelData);
            var split = muscleLevelData.Result.text.Split(new[] { "\r\n", "\r", "\n" },
                StringSplitOptions.None);
            var model = new List<string>();
            foreach (var part in split)
            {
                var result = part.Split("_", StringSplitOptions.None)[0];
                model.Add(result);
            }
            _filter.Add(model);
        }

        /// <summary>
        /// Sets _MuscleLevel to the highest _filter index containing any "N03" id from ids, or 0 if
        /// none match; nothing is returned. For each id it scans from the top and stops at its
        /// first match. Example: one id found at levels 1 and 3 gives 3; another found only at
        /// level 2 then breaks at 2 without lowering it.
        /// </summary>
        public void GetHighestIndexofMusclesLevel(List<string> ids)
        {
            int index = 0;
            foreach (var id in ids)
            {
                if (id.StartsWith("N03"))
                {

                    for (int i = _filter.Count - 1; i >= 0; i--)
                    {
                        if (_filter[i].Contains(id))
                        {
                            if (i <= index)
                            {
                                break;
                            }

                            index = i;
                            break;


                        }   
                    }
                }
            }

            _MuscleLevel = index;
            FadeMucleLevel(ids);
            OnMuscleLevelChanged?.Invoke(_MuscleLevel);

        }

        /// <summary>
        /// Only reinitializes spawned "N03" parts that appear in partids; parts outside the list
        /// are left as they are.
        /// </summary>
        private void FadeMucleLevel(List<string> partids)
        {
            if (_anatomyManager._SpawnedSystems.ContainsKey("S03"))
            {
                foreach (string key in _anatomyManager._SpawnedParts.Keys)
                {
                    if (key.StartsWith("N03") && partids.Contains(key))
                    {
                        _anatomyManager._SpawnedParts[key].Reinitialize();
                    }
                }
            }
        }

        /// <summary>
        /// Picks spawned non-shared subsystems of the other gender whose counterpart is not spawned
        /// with parts, and has the regional manager spawn those counterparts. Active states and
        /// feature maps are corrected in that callback, or at once if none were picked. The
        /// outline, regional mode and UI steps after it run when the call returns, which may be
        /// before that callback fires.
        /// </summary>
        public void ChangeModelGender(Gender gender, Action oncomplete = null)
        {
            _SystemGender = gender;

            tempSpawnedSubSystems.Clear();

            tempSpawnedSubSystems = _anatomyManager._SpawnedSubSystems.Values.ToList();
            var tempSubSystems = new List<SubSystemState>();

            foreach (var spawned in tempSpawnedSubSystems)
            {
                if (_anatomyManager._SubSystemInfos[spawned._Id]._Gender == Gender.SHARED)
                    continue;
                // A counterpart that is spawned but holds no part ids still counts as missing, so
                // it is respawned.
                if (_anatomyManager._SpawnedSubSystems.ContainsKey(_anatomyManager._SubSystemInfos[spawned._Id]._OppositeGenderId) &&  _anatomyManager._SpawnedSubSystems[_anatomyManager._SubSystemInfos[spawned._Id]._OppositeGenderId]._PartIds.Count != 0)
                    continue;
                if (_anatomyManager._SubSystemInfos[spawned._Id]._Gender == gender)
                    continue;
                
                Tester.Log("Spawn whole sub system " + spawned._Id);
                tempSubSystems.Add(spawned);
            }


            if (tempSubSystems.Count > 0)
            {
                _regionalManager.SpawnWholeOppositeGender(tempSubSystems, gender, ()=> { 
                oncomplete?.Invoke();
                    CorrectSubSystemActiveState(gender);
                    RemoveGenderFeatureMapsOnSelectionChange?.Invoke(gender);
                });
            }
            else
            {
                oncomplete?.Invoke();
                CorrectSubSystemActiveState(gender);
                RemoveGenderFeatureMapsOnSelectionChange?.Invoke(gender);
            }
       
            // Exactly one root is active for MALE or FEMALE; the search is refreshed to match the
            // visible outline.
            if (_hasSkinOutline)
            {
                _maleSkinOutLine.SetActive(gender == Gender.MALE);
                _femaleSkinOutLine.SetActive(gender == Gender.FEMALE);   
                AnatomyModuleManager.Instance.SearchManager.RefreshSearch(); 
            }



            _regionalManager.SetRegionalGenderMode?.Invoke(gender);
            ChangeGenderNotifyUI?.Invoke(gender);
            _OnChangeGenderComplete?.Invoke(gender);
        }


        /// <summary>
        /// Handler for the regional manager's OnChangeGender: same as ChangeModelGender but spawns
        /// no counterparts, leaves feature maps alone and does not raise _OnChangeGenderComplete.
        /// </summary>
        public void EditChangeGender(Gender gender)
        {
            _SystemGender = gender;
            
            CorrectSubSystemActiveState(gender);
            
            if (_hasSkinOutline)
            {
                _maleSkinOutLine.SetActive(gender == Gender.MALE);
                _femaleSkinOutLine.SetActive(gender == Gender.FEMALE);   
                AnatomyModuleManager.Instance.SearchManager.RefreshSearch(); 
            }



            _regionalManager.SetRegionalGenderMode?.Invoke(gender);
            
            ChangeGenderNotifyUI?.Invoke(gender);
        }

        /// <summary>
        /// Unsubscribes the same delegates InitializeFeature added, then releases the material,
        /// muscle text handles and outline instances. Setting _instance to null means Instance
        /// afterwards builds a new object.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _anatomyManager.OnModelModeSelected -= UnhideSystemsOutline;
            _anatomyManager.OnModelModeCached -= HideSystemsOutline;
            _regionalManager.OnChangeGender = null;
            
            _regionalManager.OnSpawnRegionalFromTextAsset -= CorrectSubSystemActiveState;
            AppManager.Instance._ThemeManager.RemoveThemeAction(ApplyThemeToOutlineMaterial);
            Addressables.Release(_skinmaterial);
            foreach (var VARIABLE in _muscleHandleList)
            {
                Addressables.Release(VARIABLE);    
            }
            _muscleHandleList.Clear();
            foreach (var VARIABLE in _spawnedOutlineParts)
            {
                Addressables.ReleaseInstance(VARIABLE);    
            }
            _spawnedOutlineParts.Clear();
            _anatomyManager= null;
            _regionalManager = null;
            _instance = null;
            _filter.Clear();
            yield return null;
        }


        /// <summary>
        /// Each part's state is reset first (_Fade off, reinitialized) before the regional merge.
        /// In the merge callback, gender is applied to the system's subsystems. For "S03", levels
        /// above the current one are hidden again after that reset. For "S01", the part selected
        /// before despawn is reselected.
        /// </summary>
        private void SpawnSystem(string id, Action onComplete)
        {
            foreach (var partId in _anatomyManager._SystemInfos[id]._PartListIds)
            {
                _anatomyManager.GetPartState(partId)._Fade = false;
                _anatomyManager.GetPartState(partId).Reinitialize();
            }

            _regionalManager.SpawnRegional(RegionalManager.RegionalMode.MergeOnSystems,
                _anatomyManager._SystemInfos[id]._PartListIds, () =>
                {
                    SetNewSystemGender(id);
                    if (id == "S03")
                    {
                        ForceFilterMuscleParts();
                    }
                    FeatureMapsOnEnableSystem?.Invoke(id);
                    if (id == "S01")
                    {
                        ChangePartToolsUIOnSelection();
                    }
                    onComplete?.Invoke();
                    
                });


        }

        /// <summary>
        /// Builds two inactive roots at the model offset under the model holder. Each "S15"
        /// subsystem gets one inactive holder child: under the male root if its gender is MALE,
        /// otherwise under the female root, SHARED included. An enlisted coroutine then
        /// instantiates each "S15" part under its subsystem's holder and reports loading percent to
        /// the model UI.
        /// </summary>
        private void SpawnSkinOutline(Action onComplete)
        {
            _maleSkinOutLine = new GameObject();
            _maleSkinOutLine.name = "MaleOutLine";
            _maleSkinOutLine.transform.parent = AnatomyModuleManager.Instance._ModelHolder.transform;
            _maleSkinOutLine.transform.localPosition = AnatomyModuleManager._ModelOffset;
            _maleSkinOutLine.SetActive(false);

            _femaleSkinOutLine = new GameObject();
            _femaleSkinOutLine.name = "FemaleOutLine";
            _femaleSkinOutLine.transform.parent = AnatomyModuleManager.Instance._ModelHolder.transform;
            _femaleSkinOutLine.transform.localPosition = AnatomyModuleManager._ModelOffset;
            _femaleSkinOutLine.SetActive(false);
            foreach (var subSystemId in _anatomyManager._SystemInfos["S15"]._SubsystemListIds)
            {
                GameObject subSystemChild = new GameObject();
                subSystemChild.SetActive(false);
                if (_anatomyManager._SubSystemInfos[subSystemId]._Gender == Gender.MALE)
                {
                    subSystemChild.transform.parent = _maleSkinOutLine.transform;
                }
                else
                {
                    subSystemChild.transform.parent = _femaleSkinOutLine.transform;
                }
                subSystemChild.transform.localPosition = _anatomyManager._SubSystemInfos[subSystemId]._LocalPosition;
                subSystemChild.transform.localEulerAngles = _anatomyManager._SubSystemInfos[subSystemId]._LocalRotation;

                subsystemSkinOutLines.Add(subSystemId, subSystemChild);
            }



            IEnumerator enumerator =
                LoadAddressablesRemote.InstatiateListOfGameObjectsFromDictinary<string, PartInfo>(
                    _anatomyManager._SystemInfos["S15"]._PartListIds,
                    _anatomyManager._PartInfos,
                    (dict, id) => dict[id]._Address,
                    (go, info, index) =>
                    {
                        // Recorded so DestroyFeature can release each instance.
                        _spawnedOutlineParts.Add(go);
                        go.transform.parent = subsystemSkinOutLines[info._SubSystemId].transform;
                        go.transform.localPosition = info._LocalPosition;
                        go.transform.localEulerAngles = info._LocalRotation;
                        // sharedMaterial rather than material, so theme colour changes on the one
                        // asset reach every outline part.
                        go.GetComponent<MeshRenderer>().sharedMaterial = _skinmaterial.Result;
                    },
                    () => { onComplete?.Invoke(); },
                    (percent) => { AnatomyModuleManager.Instance.ModelUIManager.LoadingPercent(percent); }
                            
                );
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(enumerator));
                            
            

            
        }

        /// <summary>
        /// Feature maps hear of the disable even when the system is not spawned. The selection is
        /// read before the parts go, so ChangePartToolsUIOnSelection can restore it; onComplete
        /// runs right away.
        /// </summary>
        private void DespawnSystem(string id, Action onComplete)
        {
            FeatureMapsOnDisableSystem?.Invoke(id);
            if (_anatomyManager._SpawnedSystems.ContainsKey(id))
            {
                selection = PartToolsManager.s_SelectionController._SelectedPartId;
                _anatomyManager.DespawnParts(_anatomyManager._SystemInfos[id]._PartListIds, false);
            }

            onComplete?.Invoke();
        }

        public void DespawnAllSystems()
        {
            // Only in the Model mode.
            if (AnatomyModuleManager.Instance.ModelMode != ModelModes.Model)
                return;
            // Goes over every known system id, spawned or not; DespawnSystem skips the unspawned
            // ones but still raises FeatureMapsOnDisableSystem.
            foreach (string systemId in _anatomyManager._SystemInfos.Keys)
            {
                DespawnSystem(systemId, null);
            }
        }

        /// <summary>
        /// On the spawn path, SetSystemActive(true) runs as soon as SpawnSystem returns, which may
        /// be before its spawn callback and onComplete.
        /// </summary>
        public void EnableSystem(bool status, string system, Action onComplete, Action<GameObject> returnModel=null)
        {
            if (_SystemLock)
            {
                _anatomyManager.SetSystemActive(system, status);
                onComplete?.Invoke();
                return;
            }

            if (status)
            {
                SpawnSystem(system, onComplete);
                _anatomyManager.SetSystemActive(system, true);    
            }
            else
            {
                DespawnSystem(system, onComplete);
            }
        }

        /// <summary>
        /// Subsystems matching _SystemGender are activated and other non-shared ones deactivated;
        /// shared subsystems are left untouched.
        /// </summary>
        private void SetNewSystemGender(string systemId)
        {
            foreach (var subsystemId in AnatomyDataManager.Instance._SystemInfos[systemId]._SubsystemListIds)
            {
                if (_anatomyManager._SubSystemInfos[subsystemId]._Gender == Gender.SHARED)
                    continue;
                if(_anatomyManager._SubSystemInfos[subsystemId]._Gender == _SystemGender)
                {
                    _anatomyManager._SpawnedSubSystems[subsystemId]?.SetSubSystemActive(true);
                    continue;
                }
                else
                {
                    _anatomyManager._SpawnedSubSystems[subsystemId]?.SetSubSystemActive(false);
                    continue;
                }
            }
        }

        /// <summary>
        /// Active exactly when the subsystem's gender equals the requested one; callers filter out
        /// SHARED first.
        /// </summary>
        private void ChangeSubSystemGender(SubSystemState subsystem, Gender gender)
        {
            if (_anatomyManager._SubSystemInfos[subsystem._Id]._Gender == gender)
            {
                subsystem.SetSubSystemActive(true);    
            }
            else
            {
                subsystem.SetSubSystemActive(false);
            }
        }

        /// <summary>
        /// Walks every spawned subsystem, not just one system's, so it serves both gender changes
        /// and region spawns.
        /// </summary>
        public void CorrectSubSystemActiveState(Gender gender)
        {
            foreach (SubSystemState subSystemState in _anatomyManager._SpawnedSubSystems.Values)
            {
                if (_anatomyManager._SubSystemInfos[subSystemState._Id]._Gender == Gender.SHARED)
                    continue;
                ChangeSubSystemGender(subSystemState, gender);
            }
        }

        /// <summary>
        /// Reselects the saved part only if multi-selection is off, a part was saved, nothing is
        /// selected now and that part is spawned again; it calls OnSelect on the part's
        /// ISelectable.
        /// </summary>
        public void ChangePartToolsUIOnSelection()
        {
            if (SelectionController.s_MultiSelectionEnabled  == false
                && string.IsNullOrEmpty(selection) == false
                && string.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId)
                && _anatomyManager._SpawnedParts.ContainsKey(selection))
            {
                _anatomyManager._SpawnedParts[selection]._PartGameObject.GetComponent<ISelectable>().OnSelect();
            }
        }


        /// <summary>
        /// Toggles only the holder children; a holder is visible only if its gender root is active
        /// too. The flag is kept for UnhideSystemsOutline.
        /// </summary>
        public void SetSubSystemsOutlineActive(bool status)
        {
            foreach (GameObject value in subsystemSkinOutLines.Values)
            {
                value.SetActive(status);
            }

            _skinOutlineIsOn = status;

        }


        /// <summary>
        /// On model mode selection, restores the holders only if the outline was last switched on.
        /// </summary>
        private void UnhideSystemsOutline()
        {
            if (_skinOutlineIsOn)
            {
                foreach (GameObject value in subsystemSkinOutLines.Values)
                {
                    value.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Hides the holders on mode caching without touching _skinOutlineIsOn, so the user's
        /// choice survives the switch.
        /// </summary>
        private void HideSystemsOutline()
        {
            foreach (GameObject value in subsystemSkinOutLines.Values)
            {
                value.SetActive(false);
            }
        }

    }
    
    

    

    
}
