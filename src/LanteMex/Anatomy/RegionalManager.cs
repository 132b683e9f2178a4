using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Newtonsoft.Json;
using System.Linq;
using System;
using LanteMex.Anatomy;
using LanteMex.Utilities.Files;
using SimpleFileBrowser;
using System.Collections;
using UnityEngine.UI;

namespace LanteMex.Anatomy
{
/// <summary>
/// Enables regional spawn of parts
/// </summary>
public class RegionalManager : IFeature
{
   public enum RegionalMode
   {
      /// <summary>
      /// Spawns new parts while despawning existing parts
      /// </summary>
      NewOnSysystems,
      /// <summary>
      /// Spawns new parts without despawning existing parts
      /// </summary>
      MergeOnSystems
   }

   private static RegionalManager _instance;
   /// <summary>
   /// Created on first access. The private constructor means this property is the only way to get
   /// an instance.
   /// </summary>
   public static RegionalManager Instance { get
      {
         if (_instance == null)
            _instance = new RegionalManager();
         return _instance;
      } }
   public Action RefreshRegionalUI;
   private RegionalMode _regionalMode = RegionalMode.NewOnSysystems;
   private Gender _regionalGender = Gender.MALE;
   private Dictionary<string, RegionalPart> _RegionalParts = new Dictionary<string, RegionalPart>();
   private Dictionary<string, RegionalSubSystemPart> _RegionalSubSystemParts = new Dictionary<string, RegionalSubSystemPart>();
   private Dictionary<string, GameObject> _spawnedRegionalPartsGameObjects = new Dictionary<string, GameObject>();
   private Dictionary<string, GameObject> _spawnedRegionalSubsystemGameObjects = new Dictionary<string, GameObject>();
   private AsyncOperationHandle<TextAsset>[] _regionalXmlFiles;
   private List<string> _cachedRegionalParts = new List<string>();
   public string _CurrentTextAssetName = "";
   /// <summary>
   /// Get the list of favorite regional XML ids
   /// </summary>
   public List<string> _ReadFavorites { get { return _favoriteRegionals._List; } }
   private SimpleXmlList<string> _favoriteRegionals;

   [Obsolete]
   public Dictionary<string, string> GenderPartPairing = new Dictionary<string, string>();
   public FadeController fadeController;
   public Action<Gender> SetRegionalGenderMode;
   public Action OpenRegionalMobile;
   private RegionalManager() { }
   private Dictionary<string, TextAsset> _regionalXmlFilesDictionary;
   /// <summary>
   /// Returns the current regional parts
   /// </summary>
   [Obsolete]
   public Dictionary<string, RegionalPart> RegionalParts { get { return _RegionalParts; } }
   /// <summary>
   /// Gets the dictionary of the pre-loaded regional textassets
   /// </summary>
   public Dictionary<string, TextAsset> __RegionalXmlFilesDictionary { get { return _regionalXmlFilesDictionary; } }
   /// <summary>
   /// Select regional load mode
   /// </summary>
   /// <param name="status">TRUE for mode regional merge on systems, FALSE for mode regional new</param>
   public void SetRegionalSpawnMode(bool status)
   {
      if (status)
      {
         _regionalMode = RegionalMode.MergeOnSystems;
         return;
      }
      _regionalMode = RegionalMode.NewOnSysystems;
   }
   /// <summary>
   /// Spawn a regional XML by id. Ex: PrimarySystem
   /// </summary>
   /// <param name="regionalId">The id of the textasset XML to read</param>
   /// <param name="onComplete">Event when the part is spawned</param>
   public void SpawnNewRegionalById(string regionalId, Action onComplete)
   {
      if (regionalId != null)
      {
         // Requires InitializeFeature to have run; until then the dictionary is null.
         if (_regionalXmlFilesDictionary.ContainsKey(regionalId))
         {
            // Loading by id always switches to New mode and leaves it set. Existing parts that are
            // not in the preset are despawned.
            _regionalMode = RegionalMode.NewOnSysystems;
            SpawnRegionalFromTextAsset(_regionalXmlFilesDictionary[regionalId], onComplete);
         }
         else
         {
            Tester.Error("Invalid id", "red");
            // onComplete is still invoked for an unknown or null id, so callers waiting on it
            // continue.
            onComplete?.Invoke();
         }

      }
      else
      {
         Tester.Error("Invalid id", "red");
         onComplete?.Invoke();
      }
   }
   /// <summary>
   /// Request the details of regional spawn
   /// </summary>
   /// <param name="textAsset">The XML textasset</param>
   /// <param name="onComplete">Event when the part is spawned</param>
   /// <param name="returnModel">Return model not used</param>
   public void EnableRegional(TextAsset textAsset, Action onComplete, Action<GameObject> returnModel = null)
   {
      SpawnRegionalFromTextAsset(textAsset, onComplete);
   }
   /// <summary>
   /// Spawns a regional based on a text asset
   /// </summary>
   /// <param name="textAsset">The XML textasset</param>
   /// <param name="onComplete">Event when the part is spawned</param>
   public void SpawnRegionalFromTextAsset(TextAsset textAsset, Action onComplete)
   {
      // A failure to reach the selection controller or its ISelectable is only logged, and the
      // load carries on.
      try
      {
         if (!SelectionController.s_MultiSelectionEnabled)
         {
            if (this._regionalMode == RegionalMode.MergeOnSystems)
            {
               PartToolsManager.s_SelectionController.KeepSingleSelectionId?.Invoke();
            }
            else
            {
               // In New mode the current selection is deselected first, since parts not in the
               // preset get despawned.
               PartToolsManager.s_SelectionController._SelectedGameObject.GetComponent<ISelectable>().OnDeselect(true);

            }
         }
      }
      catch
      {
         Tester.Error("Selectable not found", "red");
      }

      _CurrentTextAssetName = textAsset.name;
      Gender previousGender = _regionalGender;
      Gender currentGender = _regionalGender;

      List<string> _ChildrenItemNames = new List<string>();
      List<bool> _ChildrenItemFades = new List<bool>();

      LanteMex.DevelopmentTools.Precon regionalLoader = new LanteMex.DevelopmentTools.Precon();
      regionalLoader.LoadXMLFromTextAsset(textAsset);
      foreach (string _Part in regionalLoader.Parts)
      {
         // Each Precon entry is read as "id,fade". The first field is the part id, and the fade
         // flag is true when the second field contains "True". For example, "partA,True" fades
         // partA out. An entry with no comma throws here.
         _ChildrenItemNames.Add(_Part.Split(",")[0]);
         _ChildrenItemFades.Add(_Part.Split(",")[1].Contains(("True")));
      }


      // An empty Precon list falls back to the LoadIDAddressables format. That path never moves
      // the model or the camera.
      if (_ChildrenItemNames.Count != 0)
      {

         // The stored model pose and camera position are applied only in New mode, and never in VR
         // or mobile AR. This outer if has no braces and covers only the inner if.
         if (!(AppManager.Instance._IsVR || (AppManager.Instance._IsMobile && ArManager.s_IsArEnabled)))
            if (_regionalMode == RegionalMode.NewOnSysystems)
            {
               AnatomyDataManager.Instance._ModelHolder.position = regionalLoader.ModelPosition;
               AnatomyDataManager.Instance._ModelHolder.rotation = Quaternion.identity;
               AnatomyDataManager.Instance._ModelHolder.rotation = regionalLoader.ModelRotation;
               CameraController.s_Instance.SetCameraPosition(regionalLoader.CameraPosition);
            }
      }
      else
      {
         LoadIDAddressables addressables = new LoadIDAddressables();
         addressables.LoadXMLFromTextAsset(textAsset);
         _ChildrenItemNames = addressables.AllChildrenItemNames;
         _ChildrenItemFades = addressables.AllChildrenFadeBool;
      }

      List<string> ids = new List<string>();
      for (int i = 0; i < _ChildrenItemNames.Count; i++)
      {
         // Ids without a PartInfo are neither spawned nor counted for gender. They stay in the
         // name and fade lists, and UpdateFadeAndActiveSubsystems skips them because they are not
         // spawned.
         if (!AnatomyDataManager.Instance._PartInfos.ContainsKey(_ChildrenItemNames[i]))
         {
            continue;
         }

         ids.Add(_ChildrenItemNames[i]);
         // In New mode, a part that is already spawned is reinitialized here. SpawnRegional then
         // drops it from the request instead of instantiating it again.
         if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(_ChildrenItemNames[i]) && _regionalMode == RegionalMode.NewOnSysystems) //Checks if it's already spawned
         {
            AnatomyDataManager.Instance._SpawnedParts[_ChildrenItemNames[i]].Reinitialize();
         }

         // Gender comes from the last listed part that is known and not SHARED. If every part is
         // SHARED, currentGender stays at _regionalGender.
         if (AnatomyDataManager.Instance._PartInfos[_ChildrenItemNames[i]]._Gender != Gender.SHARED)
         {
            currentGender = AnatomyDataManager.Instance._PartInfos[_ChildrenItemNames[i]]._Gender;
         }
      }

      if (PartToolsManager.s_SelectionController != null && SelectionController.s_MultiSelectionEnabled)
      {
         if (this._regionalMode == RegionalMode.MergeOnSystems)
         {
            PartToolsManager.s_SelectionController.KeepMultiSelectionIds?.Invoke(currentGender, true);
         }
      }

      ResetRegionalforVR?.Invoke();

      // Fading waits until spawning finishes, because only parts in _SpawnedParts are faded. Both
      // branches fade the same way; only a gender change raises OnChangeGender. _regionalGender is
      // not updated here; it changes only through SetRegionalGenderMode.
      SpawnRegional(_regionalMode, ids, () =>
      {
         if (currentGender != previousGender)
         {
            Tester.PrintString(string.Format("Change {0} to {1}", previousGender, currentGender));
            OnChangeGender?.Invoke(currentGender);

            UpdateFadeAndActiveSubsystems(_ChildrenItemNames, _ChildrenItemFades, currentGender);
            Tester.PrintString("different gender FADE");

         }
         else
         {
            Tester.PrintString("same gender FADE");
            UpdateFadeAndActiveSubsystems(_ChildrenItemNames, _ChildrenItemFades, currentGender);
         }
         onComplete?.Invoke();
         OnPartBundleSpawn?.Invoke();
      });

   }
   public Action<Gender> OnChangeGender;
   public Action<bool> OnSameGender;
   public Action<Gender> OnSpawnRegionalFromTextAsset;
   public Action OnPartBundleSpawn;
   public Action<bool> OnFinishedSpawning;
   /// <summary>
   /// The two lists are aligned by index and must be the same length. A true flag fades the part
   /// out and false fades it in. Names that are not spawned are skipped.
   /// </summary>
   private void UpdateFadeAndActiveSubsystems(List<string> _ChildrenItemNames, List<bool> _ChildrenItemFades,Gender currentGender)
   {
      for (int i = 0; i < _ChildrenItemNames.Count; i++)
      {
         if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(_ChildrenItemNames[i]))
         {
            if (_ChildrenItemFades[i])
            {
               fadeController.FadeOutPart(_ChildrenItemNames[i]);
            }
            else
            {
               fadeController.FadeInPart(_ChildrenItemNames[i]);
            }
         }
      }
      OnSpawnRegionalFromTextAsset?.Invoke(currentGender);
   }

   /// <summary>
   /// Spawn the cached parts
   /// </summary>
   /// <param name="onComplete"></param>
   public void SpawnCachedParts(Action onComplete)
   {
      SpawnRegional(RegionalMode.NewOnSysystems, AnatomyDataManager.Instance._CachedParts, onComplete);
   }
   /// <summary>
   /// Sapwns a regional based on given ids.
   /// </summary>
   /// <param name="regionalMode">The mode of the spawn. Enables to keep or remove existing parts</param>
   /// <param name="partIds">List of ids</param>
   /// <param name="onComplete">Event when the part is spawned</param>
   /// <param name="onPartInstantiated">Returns the spawned GameObject, the PartInfo and the count of the paart</param>
   public void SpawnRegional(RegionalMode regionalMode, List<string> partIds, Action onComplete, Action<GameObject, PartInfo, int> onPartInstantiated = null, Func<string, bool> conditionToFadeIn = null, Action updatemuscledata=null)
   {
      Tester.PrintString("SpawnRegional");
      List<string> despawnIds = new List<string>();
      bool regionalmerge = false;

      // partIds is edited in place: ids that are already spawned are removed from the caller's
      // list. A list passed in, such as _CachedParts from SpawnCachedParts, therefore holds only
      // the ids still to be instantiated afterwards. Despawn ids are collected and removed after
      // the loop, because changing _SpawnedParts while enumerating its keys would throw.
      foreach (string spawnedId in AnatomyDataManager.Instance._SpawnedParts.Keys)
      {
         if (partIds.Contains(spawnedId))
         {
            partIds.Remove(spawnedId); //Spawned and requested, do nothing
         }
         else if (regionalMode == RegionalMode.NewOnSysystems)
         {
            despawnIds.Add(spawnedId); //Spawned but not requested, remove
         }
      }


      if (regionalMode == RegionalMode.NewOnSysystems)
      {
         regionalmerge = false;
      }
      else
      {
         regionalmerge = true;
      }

         //Remove ids not requested
         AnatomyDataManager.Instance.DespawnParts(despawnIds, true);
      
      // Every id must be a key of _PartInfos, since the address is read with the indexer and a
      // missing key throws. On completion these run in order: OnPartBundleSpawn, OnSameGender,
      // OnFinishedSpawning, updatemuscledata, then onComplete. Nothing loads until RunFeature
      // starts this enumerator, and the despawn above has already happened by then.
      IEnumerator _SpawnCoroutine = LoadAddressablesRemote.InstatiateListOfGameObjectsFromDictinary(partIds, AnatomyDataManager.Instance._PartInfos, (dict, id) => dict[id]._Address, (go, info, index) =>
      {
         AnatomyDataManager.Instance.SpawnPart(info._Id, go, conditionToFadeIn);

         onPartInstantiated?.Invoke(go, info, index);
      }, () =>
      {
         OnPartBundleSpawn?.Invoke();

         //muscledata spawn
         OnSameGender?.Invoke(regionalmerge);

         OnFinishedSpawning?.Invoke(true);
         updatemuscledata?.Invoke();
         onComplete?.Invoke();
      },
         (percent) =>
         {
            LoadingUIManager.Instance.LoadingPercent(percent);
         }
      );
      // After loading, and only outside VR, the rotation pivot of the Anatomy or Quiz module moves
      // to the mean position of all spawned parts.
      CoroutineInvoker.Instance.RunFeature(new Feature(_SpawnCoroutine, () =>
      {
         if (!AppManager.Instance._IsVR)
         {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
               AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetPositionToRotateAround(FindCenter());
            }
            else if(AppManager.Instance._AppModule == AppModule.Quiz)
            {
               QuizModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetPositionToRotateAround(FindCenter());
            }
               
         }
      }));
   }

   private IEnumerator SpawnGameObjects(bool regionalmerge, List<string> partIds, Action onComplete, Action<GameObject, PartInfo, int> onPartInstantiated = null, Func<string, bool> conditionToFadeIn = null)
   {

      yield return LoadAddressablesRemote.InstatiateListOfGameObjectsFromDictinary(partIds, AnatomyDataManager.Instance._PartInfos, (dict, id) => dict[id]._Address, (go, info, index) =>
          {
             AnatomyDataManager.Instance.SpawnPart(info._Id, go, conditionToFadeIn);

             onPartInstantiated?.Invoke(go, info, index);
          }, () =>
          {
             OnPartBundleSpawn?.Invoke();
          OnSameGender?.Invoke(regionalmerge);
          OnFinishedSpawning?.Invoke(true);
          onComplete?.Invoke();
          },
             (percent) =>
             {
                LoadingUIManager.Instance.LoadingPercent(percent);
             }
          );
   }

   /// <summary>
   /// This is the mean of the parts' pivot positions, not of their bounds. Parts at (0,0,0) and
   /// (2,4,0) give (1,2,0). With no parts the divisor becomes 1 and the result is Vector3.zero.
   /// </summary>
   private Vector3 FindCenter()
   {
      int countsize = 0;
      Vector3 center = Vector3.zero;
      foreach (PartState part in AnatomyDataManager.Instance._SpawnedParts.Values)
      {
         center += part._PartGameObject.transform.position;
         countsize++;
      }
      if (countsize == 0)
      {
         countsize = 1;
      }

      return center / countsize;


   }


   /// <summary>
   /// For each subsystem, all its parts are despawned. If it has an opposite-gender subsystem, that
   /// subsystem's full part list is spawned; subsystems with no counterpart are only removed. Merge
   /// mode keeps every other spawned part, and since merge never despawns, removal has to happen
   /// here first. Every _Id and every opposite id must exist in _SubSystemInfos.
   /// </summary>
   public void SpawnWholeOppositeGender(List<SubSystemState> subsystemids, Gender gender, Action oncomplete)
   {
      Tester.PrintString("update states needed");
      List<string> despawnParts = new List<string>();
      List<string> spawnParts = new List<string>();

      foreach (SubSystemState _regionalstate in subsystemids)
      {
         foreach (string _string in _regionalstate._PartIds)
         {
            despawnParts.Add(_string);
         }

         if (!String.IsNullOrEmpty(AnatomyDataManager.Instance._SubSystemInfos[_regionalstate._Id]._OppositeGenderId))
         {
            string _oppositeid = AnatomyDataManager.Instance._SubSystemInfos[_regionalstate._Id]._OppositeGenderId;
            foreach (string _spawnpart in AnatomyDataManager.Instance._SubSystemInfos[_oppositeid]._PartListIds)
            {
               spawnParts.Add(_spawnpart);
            }
         }
      }

      AnatomyDataManager.Instance.DespawnParts(despawnParts, true);

      SpawnRegional(RegionalMode.MergeOnSystems, spawnParts, () =>
      {
         if (PartToolsManager.s_SelectionController != null)
         {
            if (SelectionController.s_MultiSelectionEnabled)
            {
               PartToolsManager.s_SelectionController._MultiSelectionGender?.Invoke();
            }
            else
            {
               PartToolsManager.s_SelectionController._SingleSelectionGender?.Invoke(gender);
            }
         }

         oncomplete?.Invoke();
      }, (go, partInfo, id) =>
      {

      });
   }
   /// <summary>
   /// This function could be deprecated in the near future.
   /// </summary>
   /// <param name="subsystem"></param>
   /// <param name="gender"></param>
   public void SpawnPartialOppositeGender(SubSystemState subsystem, Gender gender)
   {
      List<string> despawnParts = new List<string>();

      // Runs only when the subsystem's gender differs from the requested one. Parts are swapped
      // one by one through each part's _OppositeGenderId. Parts without one are removed and not
      // replaced.
      if (AnatomyDataManager.Instance._SubSystemInfos[subsystem._Id]._Gender != gender)
      {
         List<string> spawnParts = new List<string>();
         Tester.PrintString("update states needed");
         foreach (string _string in subsystem._PartIds)
         {
            despawnParts.Add(_string);

            if (!String.IsNullOrEmpty(AnatomyDataManager.Instance._PartInfos[_string]._OppositeGenderId))
            {
               spawnParts.Add(AnatomyDataManager.Instance._PartInfos[_string]._OppositeGenderId);
            }
         }

         AnatomyDataManager.Instance.DespawnParts(despawnParts, true);

         SpawnRegional(RegionalMode.MergeOnSystems, spawnParts, () =>
         {

         }, (go, info, id) =>
         {
            // Runs once for each instantiated part, and only while a gender selection id is set.
            if (!String.IsNullOrEmpty(PartToolsManager.s_SelectionController.genderselectionid))
            {
               PartToolsManager.s_SelectionController._SingleSelectionGender?.Invoke(gender);
            }
         });
      }
   }
   /// <summary>
   /// Select a gender to spawn
   /// </summary>
   /// <param name="gender">The gender to be spawned</param>
   private void ChangeRegionalGenderMode(Gender gender)
   {
      _regionalGender = gender;
   }
   /// <summary>
   /// Checks if regional mode is on merge
   /// </summary>
   /// <returns>TRUE if regional load mode is selected as merge. Returns FALSE otherwise</returns>
   public bool IsMergeOn()
   {
      return _regionalMode == RegionalMode.MergeOnSystems;
   }
   public Action ResetRegionalforVR;
   /// <summary>
   /// Until this is called, ResetRegionalforVR is null and the reset step in
   /// SpawnRegionalFromTextAsset does nothing.
   /// </summary>
   public void SetResetForVrAnatomy()
   {
      ResetRegionalforVR = ResetNewRegionalForVR;
   }
   /// <summary>
   /// Resets regional in regional on mode on vr to initial conditions
   /// </summary>
   void ResetNewRegionalForVR()
   {
      // Applies only in VR and New mode. Moved parts go back to their start transform, and
      // selected parts are deselected, before the next preset loads.
      if (AppManager.Instance._IsVR && _regionalMode == RegionalMode.NewOnSysystems)
      {
         AnatomyModuleManager.Instance.ResetModelHolder();
         AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();
         foreach (PartState partState in AnatomyDataManager.Instance._SpawnedParts.Values)
         {
            if (!partState._PartStateData._isAtStartingPosition)
            {
               BonePartDemo bonePart = partState._PartGameObject.GetComponent<BonePartDemo>();
               bonePart.ResetPartTransfrom();
            }
            if (SelectionController.s_MultiSelectionEnabled)
            {
               if (PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(partState._PartStateData._Id))
               {
                  BonePartDemo bonePart = partState._PartGameObject.GetComponent<BonePartDemo>();
                  bonePart.OnDeselect(true);
               }
            }
            else if (PartToolsManager.s_SelectionController._SelectedPartId == partState._PartStateData._Id)
            {
               BonePartDemo bonePart = partState._PartGameObject.GetComponent<BonePartDemo>();
               bonePart.OnDeselect(true);
            }
         }
      }
   }
   /// <summary>
   /// Sets the regional favorite status
   /// </summary>
   /// <param name="id">The id of the regional</param>
   /// <param name="status">TRUE if favorite. FALSE otherwise</param>
   public void SetRegionalFavoriteStatus(string id, bool status)
   {
      // Requires InitializeFeature to have run; _favoriteRegionals is null before that.
      if (status)
         _favoriteRegionals.AddElement(id);
      else
         _favoriteRegionals.RemoveElement(id);
   }
   /// <summary>
   /// Checks if a regional ID is currently a favorite
   /// </summary>
   /// <param name="id">The id of the regional</param>
   /// <returns>TRUE if favorite. FALSE otherwise</returns>
   public bool IsRegionalFavorite(string id)
   {
      return _favoriteRegionals._List.Contains(id);
   }
   /// <summary>
   /// Perform necessary initialization operations for the feature
   /// </summary>
   /// <param name="onComplete">Event to invoke when the feature has been initialized</param>
   /// <param name="onSuccess">Event to invoke if the initialization was successful</param>
   /// <param name="onError">Event to invoke if the initialization failed</param>
   /// <returns>An Unity's IEnumerator type that can be used when running the coroutine</returns>
   public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
   {
      //Load all Regional XMLs files
      yield return LoadAddressablesRemote.LoadAssetsByLabels<TextAsset>(new List<string> { "xmlregional" }, (textAssets) =>
      {
         // Only the first result list of the "xmlregional" label is kept.
         _regionalXmlFiles = textAssets[0].ToArray();
      });
      //Load Favorites Regional Xml Files
      _favoriteRegionals = new SimpleXmlList<string>("FavoriteRegionals");
      // The gender setter is reachable only through this delegate, and DestroyFeature clears it.
      SetRegionalGenderMode = ChangeRegionalGenderMode;
      _regionalXmlFilesDictionary = new Dictionary<string, TextAsset>();
      // Keyed by asset name, which is the id SpawnNewRegionalById expects. When names repeat, the
      // first asset wins and later ones are ignored.
      foreach (AsyncOperationHandle<TextAsset> regional in _regionalXmlFiles)
      {
         if (!_regionalXmlFilesDictionary.ContainsKey(regional.Result.name))
         {
            _regionalXmlFilesDictionary.Add(regional.Result.name, regional.Result);
         }
      }
   }

   /// <summary>
   /// Perform necessary destroy operations for the feature
   /// </summary>
   /// <param name="onComplete">Event to invoke when the feature has been destroyed</param>
   /// <param name="onSuccess">Event to invoke if the destroying was successful</param>
   /// <param name="onError">Event to invoke if the destroying failed</param>
   /// <returns>An Unity's IEnumerator type that can be used when running the coroutine</returns>
   public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
   {
      _regionalXmlFilesDictionary.Clear();
      // Part objects are released through Addressables as instances, while subsystem objects are
      // destroyed directly. The text asset handles are released after the dictionary holding their
      // results has been cleared.
      foreach (KeyValuePair<string, GameObject> spawnedPart in _spawnedRegionalPartsGameObjects)
         Addressables.ReleaseInstance(spawnedPart.Value);
      foreach (GameObject spawnedPart in _spawnedRegionalSubsystemGameObjects.Values)
         GameObject.Destroy(spawnedPart);
      _spawnedRegionalPartsGameObjects.Clear();
      _spawnedRegionalSubsystemGameObjects.Clear();

      foreach (AsyncOperationHandle<TextAsset> regional in _regionalXmlFiles)
      {
         Addressables.Release(regional);
      }
      _regionalXmlFiles = null;
      SetRegionalGenderMode = null;
      OnSpawnRegionalFromTextAsset = null;
      OnChangeGender = null;
      _cachedRegionalParts.Clear();
      yield return null;
   }

   /// <summary>
   /// Resets regional
   /// </summary>
   public void ResetRegional()
   {
      // Returns to New mode, so the next preset replaces the existing parts.
      _regionalMode = RegionalMode.NewOnSysystems;
      ModelUIManager.s_Instance.RegionalUIManager._ResetRegionalUI?.Invoke();
   }

   /// <summary>
   /// Hide regional parts
   /// </summary>
   /// <returns>TRUE if succesful</returns>
   [Obsolete]
   public bool HideRegional()
   {
      foreach (GameObject spawnedPart in _spawnedRegionalPartsGameObjects.Values)
      {
         spawnedPart.SetActive(false);
      }
      return true;
   }
}
}
