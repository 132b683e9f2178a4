/*
 * Builds and runs a topographic panel set in which each panel holds on/off toggles that spawn or
 * despawn groups of anatomy parts. InitializeFeature must run first: it reads the panel
 * references, creates the reset, lines and close controls, fills the panel dictionary, and then
 * creates one toggle per distinct three-character subsystem prefix in each panel. Switching a
 * toggle on spawns the matching subsystems through RegionalManager while a loading screen is
 * shown, and switching it off despawns them through AnatomyDataManager. Each local action is then
 * broadcast through NetworkManager when CheckNet passes, and the listener methods repeat the same
 * work without broadcasting. CheckActiveSubsystems keeps toggle states in step with spawn and
 * despawn events, and DestroyFeature unhooks those events and drops the singleton.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PelteNix.Anatomy
{
    public class Topographic : IFeature
    {
        /// <summary>
        /// Scene references for the topographic UI, taken from the canvas holder in
        /// InitializeFeature; any method that touches it needs that call to have run first.
        /// </summary>
        private TopographicPanel topographicReferencies;

        private static Topographic _instance;
        /// <summary>
        /// Created lazily on first access. DestroyFeature sets the backing field to null, so the
        /// next access builds a fresh instance with empty lists and an empty dictionary.
        /// </summary>
        public static Topographic Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Topographic();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Per-panel data keyed by the panel GameObject name. SetUpToggles and AddToggle look
        /// panels up by this key with the indexer, so a panel id that has no entry throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, TopographicPanelData> _topographicPanelDict = new Dictionary<string, TopographicPanelData>();
        public Dictionary<string, TopographicPanelData> _TopographicPanelDict => _topographicPanelDict;

        public Dictionary<string, Toggle> _InactiveToggles = new Dictionary<string, Toggle>();
        /// <summary>
        /// Part ids captured by CacheSpawnedParts and read by ResetTopographic to decide what the
        /// reset brings back.
        /// </summary>
        public List<string> _CachedSpawnedPartsIds = new List<string>();

        /// <summary>
        /// Every label, button and toggle created here is appended through its creation callback,
        /// so all of them can be reached through this one list.
        /// </summary>
        public List<UIInfoBase> _TopographicColoredElements = new List<UIInfoBase>();

        private int _headerFontSize = 18;
        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private Topographic()
        {
        }
        /// <summary>
        /// The order of build steps matters: the controls and the panel dictionary are set up
        /// before the subsystem loop, because SetUpToggles indexes _topographicPanelDict by panel
        /// id.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            topographicReferencies = ModelUIManager.s_Instance._CanvasUIReferencesHolder._TopographicPanel;
            // Phones get an icon button placed at the reset anchor. Other platforms get a menu
            // button inside the settings panel with no explicit rect. Both buttons run the same
            // reset and broadcast.
            if (AppManager.Instance._IsPhone)
            {
                AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, topographicReferencies._ResetButtonPosition.parent, "I0055", "", ItemStatus.Active,
                    new UnityEngine.Events.UnityAction(() =>
                    {
                        // The reset always runs locally. The network message is sent only when
                        // CheckNet returns true, and it is tagged with the next IncStateCounter
                        // value as Order.
                        ResetTopographic();
                        if (!NetworkManager.Instance.CheckNet())
                            return;
                        Dictionary<string, object> data = new Dictionary<string, object>()
                                        {
                                        {"Order", NetworkManager.IncStateCounter()},
                                        };
                        NetworkManager.OnModeAction?.Invoke((int)NetworkManager.ActionMode.TopographicReset, data);
                    }), topographicReferencies._ResetButtonPosition,
                    (buttonInfo) =>
                    {
                        _TopographicColoredElements.Add(buttonInfo);
                    });
            }
            else
            {
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, topographicReferencies._TopographicSettingsPanel.transform, "I0055", "", ItemStatus.Active,
                new UnityEngine.Events.UnityAction(() =>
                {
                    // Same handler as the phone reset button: local reset, then a broadcast only
                    // if the network check passes.
                    ResetTopographic();
                    if (!NetworkManager.Instance.CheckNet())
                        return;
                    Dictionary<string, object> data = new Dictionary<string, object>()
                                    {
                        {"Order", NetworkManager.IncStateCounter()},
                                    };
                    NetworkManager.OnModeAction?.Invoke((int)NetworkManager.ActionMode.TopographicReset, data);
                }), null,
                (buttonInfo) =>
                {
                    _TopographicColoredElements.Add(buttonInfo);
                });
            }


            // The lines toggle is created only outside VR. TopographicLinesListener does the same
            // on/off work without sending a network message.
            if (!AppManager.Instance._IsVR)
            {
                GameObject linesTogle = AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, topographicReferencies._TopographicSettingsPanel.transform, "I0033", "", ItemStatus.Active,
                        new UnityEngine.Events.UnityAction<bool>((value) =>
                        {

                            // Turning lines off also calls SetLineRenderersInActive on the Lines
                            // object, while turning them on only sets the flag.
                            if (value)
                            {
                                topographicReferencies._LinesIsOn = true;
                            }
                            else
                            {
                                topographicReferencies._LinesIsOn = false;
                                topographicReferencies.Lines.GetComponent<SetTargetObjects>().SetLineRenderersInActive();
                            }

                            if (!NetworkManager.Instance.CheckNet())
                                return;

                            Dictionary<string, object> data = new Dictionary<string, object>()
                                      {
                                       {"Status", value },
                                      {"Order", NetworkManager.IncStateCounter()},
                                      };
                            NetworkManager.OnModeAction?.Invoke((int)NetworkManager.ActionMode.TopographicLinesToggle, data);


                        }), null,
                        (toggleInfo) =>
                        {
                            _TopographicColoredElements.Add(toggleInfo);
                        });

                // The created toggle GameObject is stored on the panel references so it can be
                // reached from there.
                topographicReferencies._LinesToggle = linesTogle;
            }


            // Creates one TopographicPanelData per panel. TopographicPanelsHeaderIds is indexed in
            // step with _TopographicPanels, so it needs at least as many entries as there are
            // panels.
            for (int i = 0; i < topographicReferencies._TopographicPanels.Count; i++)
            {
                var PanelData = new TopographicPanelData();

                // Each panel must carry a TopographicSubPanel, which supplies the toggle holder,
                // line renderer, header background, title rect and toggle rect.
                var subpanel = topographicReferencies._TopographicPanels[i].GetComponent<TopographicSubPanel>();
                PanelData._panel = topographicReferencies._TopographicPanels[i];
                PanelData._TransformToggleHolder = subpanel._ToggleHolder;
                PanelData._LineRenderer = subpanel._LineRenderer;
                PanelData._topographicHeader = subpanel._HeaderBackground;
                PanelData._topographicTitle = AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, subpanel._TitleRect.parent,
                    topographicReferencies.TopographicPanelsHeaderIds[i], AppManager.Instance._UIData._HeaderTextSettings,
                     subpanel._TitleRect, topographicReferencies.TopographicPanelsHeaderIds[i],
                (textinfo) =>
                {
                    // Title labels are centred and set to _headerFontSize, which starts at 18.
                    textinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                    textinfo._LabelText.fontSize = _headerFontSize;
                    _TopographicColoredElements.Add(textinfo);
                });
                PanelData._topographicToggleRect = subpanel._ToggleRect;



                // Dictionary.Add throws on a repeated key. Panel names must therefore be unique,
                // and InitializeFeature can't run twice on one instance unless DestroyFeature has
                // cleared the dictionary in between.
                _topographicPanelDict.Add(topographicReferencies._TopographicPanels[i].name, PanelData);
                // Both the toggle holder and the panel need an Image component. Both are painted
                // with the current theme's default panel colour.
                _topographicPanelDict[topographicReferencies._TopographicPanels[i].name]._TransformToggleHolder.gameObject.GetComponent<Image>().color = ThemeManager.Instance._CurrentTheme._PanelDefaultColor;
                PanelData._panel.GetComponent<Image>().color = ThemeManager.Instance._CurrentTheme._PanelDefaultColor;
            }

            // Builds toggles from every subsystem of every system. Only SHARED and MALE subsystems
            // are used here, so a subsystem marked FEMALE adds no toggle.
            foreach (var systeminfo in AnatomyDataManager.Instance._SystemInfos)
            {
                FunctionData sysaystemFuncData = AppManager.Instance._UIData.StatusOfToggle(systeminfo.Key);
                // A Purchase status on the function data returned for the system is replaced with
                // Inactive.
                if (sysaystemFuncData._FunctionStatus == ItemStatus.Purchase)
                {
                    sysaystemFuncData._FunctionStatus = ItemStatus.Inactive;
                }
                // All toggles from one system get the same status: Active when SystemIsAvailable
                // reports the system, otherwise Inactive.
                ItemStatus systemstatus = AnatomyModuleManager.Instance.SystemIsAvailable(systeminfo.Key) ? ItemStatus.Active : ItemStatus.Inactive;
                foreach (var subsystemid in systeminfo.Value._SubsystemListIds)
                {
                    string panelId = null;
                    if (AnatomyDataManager.Instance._SubSystemInfos[subsystemid]._Gender == Gender.SHARED)
                    {
                        // The fifth character of the subsystem id picks the panel. For example, id
                        // "XYZ0P" goes to panel "P", so "P" must be a panel name in the
                        // dictionary.
                        panelId = subsystemid.Substring(4, 1);
                        SetUpToggles(panelId, subsystemid, systemstatus);
                    }
                    else if (AnatomyDataManager.Instance._SubSystemInfos[subsystemid]._Gender == Gender.MALE)
                    {
                        panelId = subsystemid.Substring(4, 1);
                        SetUpToggles(panelId, subsystemid, systemstatus);
                    }
                }

            }


            // In VR the panel gets its own header label and a close button. Closing switches off
            // the Topographic left-panel toggle, closes this panel and reopens the main menu with
            // false.
            if (AppManager.Instance._IsVR)
            {
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, topographicReferencies._Header.parent,
                    "Topographic", AppManager.Instance._UIData._HeaderTextSettings,
                     topographicReferencies._Header, "MM0004");
                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, topographicReferencies._CloseButtonPosition.parent, "I0005", "", ItemStatus.Active,
                   new UnityEngine.Events.UnityAction(() =>
                   {
                       AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Topographic.ToString()].isOn = false;
                       topographicReferencies.ClosePanel();
                       CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel(false);

                   }), topographicReferencies._CloseButtonPosition,
                   (button) =>
                   {
                       _TopographicColoredElements.Add(button);
                   });
            }

            // On phones, a second icon button at the close anchor switches the Systems left-panel
            // toggle on.
            if (AppManager.Instance._IsPhone)
            {
                AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab, topographicReferencies._CloseButtonPosition.parent, "I0120", "", ItemStatus.Active,
                    new UnityEngine.Events.UnityAction(() =>
                    {
                        AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Systems.ToString()].isOn = true;

                    }), topographicReferencies._CloseButtonPosition,
                   (button) =>
                   {
                       _TopographicColoredElements.Add(button);
                   });
            }

            // Both spawn and despawn events resync the toggle states through
            // CheckActiveSubsystems. DestroyFeature removes these handlers.
            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += CheckActiveSubsystems;
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn += CheckActiveSubsystems;
            // The coroutine finishes after waiting for the end of the frame.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Adds at most one toggle per panel for each first-three-character prefix of a subsystem
        /// id. The toggle is named "I" plus that prefix, so several subsystems that share a prefix
        /// in one panel share one toggle. With id "XYZ0P" and panel "P", the toggle id is "IXYZ",
        /// and the toggle works on subsystems "XYZ0P", "XYZMP" and "XYZFP".
        /// </summary>
        public void SetUpToggles(string panelid, string id, ItemStatus status)
        {
            if (!_topographicPanelDict[panelid]._ToggleListIds.Contains("I" + id.Substring(0, 3)))
            {
                _topographicPanelDict[panelid]._ToggleListIds.Add("I" + id.Substring(0, 3));
                AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab, _topographicPanelDict[panelid]._TransformToggleHolder, "I" + id.Substring(0, 3), "", status,
                   new UnityEngine.Events.UnityAction<bool>((value) =>
                   {
                       // The cache entry is recorded before any spawning, using the toggle's isOn
                       // value at this moment.
                       AddToggle("I" + id.Substring(0, 3), panelid, value);
                       if (value)
                       {
                           // The loading screen is shown first and hidden by ActivateSubsystem's
                           // spawn callback. If neither the neutral id nor the current gender's id
                           // exists, it is hidden right away further down.
                           ModelUIManager.s_Instance.SetLoadingScreenActive(true);
                           bool anySpawned = false;
                           // The neutral variant, which has "0" as its fourth character, is
                           // spawned when it is defined. The current gender's variant is also
                           // spawned when it is defined, so both can be active at the same time.
                           string topographicId = id.Substring(0, 3) + "0" + panelid;
                           if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicId))
                           {
                               ActivateSubsystem(topographicId);
                               anySpawned = true;
                           }
                           if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.MALE)
                           {
                               string topographicMaleId = id.Substring(0, 3) + "M" + panelid;
                               if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicMaleId))
                               {
                                   ActivateSubsystem(topographicMaleId);
                                   anySpawned = true;
                               }
                           }
                           else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.FEMALE)
                           {
                               string topographicFemaleId = id.Substring(0, 3) + "F" + panelid;
                               if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicFemaleId))
                               {
                                   ActivateSubsystem(topographicFemaleId);
                                   anySpawned = true;
                               }
                           }
                           if (!anySpawned)
                           {
                               ModelUIManager.s_Instance.SetLoadingScreenActive(false);
                           }
                       }
                       else
                       {

                           // Switching off first removes feature maps for the parts of the
                           // subsystem this toggle was built from. When a part has no map itself,
                           // the map of its opposite-gender counterpart is removed instead, if one
                           // exists.
                           foreach (var partid in AnatomyDataManager.Instance._SubSystemInfos[id]._PartListIds)
                           {
                               if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(partid))
                               {
                                   AnatomyModuleManager.Instance.FeatureMappingManager.DeleteFeatureMap(partid);
                               }
                               else if (!String.IsNullOrEmpty(AnatomyDataManager.Instance._PartInfos[partid]._OppositeGenderId))
                               {
                                   if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(AnatomyDataManager.Instance._PartInfos[partid]._OppositeGenderId))
                                   {
                                       AnatomyModuleManager.Instance.FeatureMappingManager.DeleteFeatureMap(AnatomyDataManager.Instance._PartInfos[partid]._OppositeGenderId);
                                   }
                               }
                           }
                           // All three variants are despawned if they are spawned, whatever the
                           // current gender. The check is against _SpawnedSubSystems, not against
                           // the subsystem definitions.
                           string topograhicId = id.Substring(0, 3) + "0" + panelid;
                           if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(topograhicId))
                           {
                               SetSubSystemInactive(topograhicId);
                           }
                           string topographicMaleId = id.Substring(0, 3) + "M" + panelid;

                           if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(topographicMaleId))
                           {
                               SetSubSystemInactive(topographicMaleId);
                           }
                           string topographicFemaleId = id.Substring(0, 3) + "F" + panelid;

                           if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(topographicFemaleId))
                           {
                               SetSubSystemInactive(topographicFemaleId);
                           }

                       }
                       // The broadcast carries the original subsystem id, the panel id, the new
                       // state and the order counter.
                       if (!NetworkManager.Instance.CheckNet())
                           return;

                       Dictionary<string, object> data = new Dictionary<string, object>()
                                       {
                                           {"id", id},
                                           {"panelid", panelid},
                                           {"Status", value},
                                           {"Order", NetworkManager.IncStateCounter()},
                                       };
                       NetworkManager.OnModeAction?.Invoke((int)NetworkManager.ActionMode.TopographicToggle, data);
                   }), _topographicPanelDict[panelid]._topographicToggleRect == null ? null : _topographicPanelDict[panelid]._topographicToggleRect,
                      (topographictoggleinfo) =>
                      {
                          // Toggle GameObjects are kept per panel. AddToggle and
                          // CheckActiveSubsystems find toggles by name through this list.
                          _topographicPanelDict[panelid].Toggles.Add(topographictoggleinfo._Toggle.gameObject);
                          _TopographicColoredElements.Add(topographictoggleinfo);
                      });
            }
        }

        /// <summary>
        /// Spawns the subsystem's parts into the current scene in MergeOnSystems mode. When
        /// spawning finishes, the subsystem is marked active and the loading screen is hidden.
        /// Unknown ids do nothing, which leaves in place any loading screen the caller has shown.
        /// </summary>
        public void ActivateSubsystem(string subsystemid)
        {

            if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(subsystemid))
            {
                AnatomyModuleManager.Instance.RegionalManager.SpawnRegional(RegionalManager.RegionalMode.MergeOnSystems, AnatomyDataManager.Instance._SubSystemInfos[subsystemid]._PartListIds, () =>
                {
                    AnatomyDataManager.Instance._SpawnedSubSystems[subsystemid].SetSubSystemActive(true);
                    ModelUIManager.s_Instance.SetLoadingScreenActive(false);
                }, updatemuscledata: () =>
                {
                    // The muscle-level update receives the same part list that was spawned.
                    AnatomyModuleManager.Instance.SystemsManager.GetHighestIndexofMusclesLevel(AnatomyDataManager.Instance._SubSystemInfos[subsystemid]._PartListIds);
                });
            }
        }
        /// <summary>
        /// Despawns every part listed for the subsystem, passing false as the second argument.
        /// Unknown ids are ignored.
        /// </summary>
        public void SetSubSystemInactive(string subsystemid)
        {
            if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(subsystemid))
            {
                AnatomyDataManager.Instance.DespawnParts(AnatomyDataManager.Instance._SubSystemInfos[subsystemid]._PartListIds, false);
            }
        }
        /// <summary>
        /// Sets each toggle's state without raising its change event, so no spawn, despawn or
        /// broadcast is triggered. The id is rebuilt from the toggle name after its leading "I"
        /// plus the name of the toggle's parent, which must match the panel key. For example,
        /// toggle "IXYZ" under parent "P" checks "XYZ0P" first.
        /// </summary>
        public void CheckActiveSubsystems()
        {
            foreach (var paneldata in AnatomyModuleManager.Instance.ModelUIManager.Topographic._TopographicPanelDict.Values)
            {
                foreach (GameObject toggle in paneldata.Toggles)
                {
                    string toggleid = toggle.name.Substring(1, 3) + "0" + toggle.transform.parent.name;
                    // When the neutral variant is defined, only its spawned state decides the
                    // toggle, and the gender variants are not checked.
                    if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(toggleid))
                    {
                        if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(toggleid))
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(true);
                        }
                        else
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
                        }
                    }
                    else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.MALE)
                    {
                        // With no neutral variant, the toggle follows the current gender's
                        // variant. For any other gender value the toggle is left as it was.
                        string togglemid = toggle.name.Substring(1, 3) + "M" + toggle.transform.parent.name;
                        if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(togglemid))
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(true);
                        }
                        else
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
                        }
                    }
                    else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.FEMALE)
                    {
                        string togglefid = toggle.name.Substring(1, 3) + "F" + toggle.transform.parent.name;
                        if (AnatomyDataManager.Instance._SpawnedSubSystems.ContainsKey(togglefid))
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(true);
                        }
                        else
                        {
                            toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restores the cached part set, if CacheSpawnedParts captured any, by spawning it in
        /// NewOnSysystems mode. With an empty cache it despawns every spawned part, passing true.
        /// </summary>
        private void ResetTopographic()
        {
            // The cache is copied so SpawnRegional receives its own list rather than the field
            // that CacheSpawnedParts clears and refills.
            List<string> spawnedincachedlist = new List<string>();
            foreach (var item in _CachedSpawnedPartsIds)
            {
                spawnedincachedlist.Add(item);
            }

            if (spawnedincachedlist.Count != 0)
            {
                AnatomyModuleManager.Instance.RegionalManager.SpawnRegional(RegionalManager.RegionalMode.NewOnSysystems, spawnedincachedlist, () =>
                {
                    ModelUIManager.s_Instance.SetLoadingScreenActive(false);
                });
            }
            else if (_CachedSpawnedPartsIds.Count == 0)
            {
                List<string> spawnedparts = new List<string>();
                // A separate key list is taken so DespawnParts does not iterate the live
                // dictionary it may change.
                spawnedparts = AnatomyDataManager.Instance._SpawnedParts.Keys.ToList();
                AnatomyDataManager.Instance.DespawnParts(spawnedparts, true);
            }
        }
        /// <summary>
        /// Appends a TopographicCacheToggle to the panel references for each toggle in the panel
        /// whose name equals id. Each call adds a new entry, so repeated toggling leaves several.
        /// The recorded status is read from the Toggle component itself.
        /// </summary>
        private void AddToggle(string id, string panelid, bool status)
        {
            TopographicCacheToggle cachedtoggle = new TopographicCacheToggle();
            cachedtoggle._PanelId = panelid;
            cachedtoggle._ToggleId = id;
            foreach (GameObject subpanelg in _topographicPanelDict[panelid].Toggles)
            {
                if (subpanelg.name == id)
                {
                    cachedtoggle._Toggle = subpanelg.GetComponent<Toggle>();
                    cachedtoggle._Status = subpanelg.GetComponent<Toggle>().isOn;
                    topographicReferencies.TopographicCacheToggles.Add(cachedtoggle);
                }
            }
        }
        public void CacheSpawnedParts()
        {
            // Clearing first means the cache holds only the latest snapshot, never a mix of
            // snapshots.
            _CachedSpawnedPartsIds.Clear();
            if (!AppManager.Instance._IsVR)
            {
                foreach (string partid in AnatomyDataManager.Instance._SpawnedParts.Keys)
                {
                    _CachedSpawnedPartsIds.Add(partid);
                }
            }
            else
            {
                foreach (var partSid in AnatomyDataManager.Instance._CachedParts)
                {
                    _CachedSpawnedPartsIds.Add(partSid);
                }
            }
        }
        /// <summary>
        /// Unhooks the event handlers added in InitializeFeature and clears the panel dictionary
        /// before the singleton field is set to null.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= CheckActiveSubsystems;
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn -= CheckActiveSubsystems;
            _topographicPanelDict.Clear();
            _instance = null;
            yield return null;
        }

        #region VR ControllerMenu

        /// <summary>
        /// Runs the reset without the network broadcast that the reset buttons send.
        /// </summary>
        public void TopograpicResetListener()
        {
            ResetTopographic();
        }
        /// <summary>
        /// Same line on/off handling as the lines toggle, without a broadcast.
        /// </summary>
        public void TopographicLinesListener(bool value)
        {
            if (value)
            {
                topographicReferencies._LinesIsOn = true;
            }
            else
            {
                topographicReferencies._LinesIsOn = false;
                topographicReferencies.Lines.GetComponent<SetTargetObjects>().SetLineRenderersInActive();
            }
        }

        /// <summary>
        /// Repeats the toggle handler's switching on and off without broadcasting. Switching off
        /// here skips feature-map removal. It despawns the neutral variant and only the current
        /// gender's variant, each only when it is defined in _SubSystemInfos.
        /// </summary>
        public void TopographicListener(string id, string panelid, bool value)
        {
            AddToggle("I" + id.Substring(0, 3), panelid, value);
            if (value)
            {
                ModelUIManager.s_Instance.SetLoadingScreenActive(true);
                bool anySpawned = false;
                string topographicId = id.Substring(0, 3) + "0" + panelid;
                if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicId))
                {
                    ActivateSubsystem(topographicId);
                    anySpawned = true;
                }
                if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.MALE)
                {
                    string topographicMaleId = id.Substring(0, 3) + "M" + panelid;
                    if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicMaleId))
                    {
                        ActivateSubsystem(topographicMaleId);
                        anySpawned = true;
                    }
                }
                else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.FEMALE)
                {
                    string topographicFemaleId = id.Substring(0, 3) + "F" + panelid;
                    if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicFemaleId))
                    {
                        ActivateSubsystem(topographicFemaleId);
                        anySpawned = true;
                    }
                }
                if (!anySpawned)
                {
                    ModelUIManager.s_Instance.SetLoadingScreenActive(false);
                }
            }
            else
            {
                string topographicId = id.Substring(0, 3) + "0" + panelid;
                if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicId))
                {
                    SetSubSystemInactive(topographicId);
                }
                if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.MALE)
                {
                    string topographicMaleId = id.Substring(0, 3) + "M" + panelid;
                    if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicMaleId))
                    {
                        SetSubSystemInactive(topographicMaleId);
                    }
                }
                else if (AnatomyModuleManager.Instance.SystemsManager.SystemGender == Gender.FEMALE)
                {
                    string topographicFemaleId = id.Substring(0, 3) + "F" + panelid;
                    if (AnatomyDataManager.Instance._SubSystemInfos.ContainsKey(topographicFemaleId))
                    {
                        SetSubSystemInactive(topographicFemaleId);
                    }
                }
            }

        }

        #endregion
        /// <summary>
        /// Acts only when switching into Topographic mode. It closes the part tools panel and
        /// clears the hierarchy buttons. Then it either ends multi-selection and returns, or
        /// deselects the single selected part if that part is still spawned.
        /// </summary>
        public void ChangeCheckMode(CheckModes checkMode)
        {

            if (checkMode == CheckModes.Topographic)
            {
                AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();
                AnatomyDataManager.Instance.DeleteAnatomyHierarchyButtons?.Invoke();
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    PartToolsManager.s_SelectionController.ToggleMultiSelection(false);
                    // Returning here skips the single-part deselect once multi-selection has been
                    // turned off.
                    return;
                }
                if (!String.IsNullOrEmpty(PartToolsManager.s_SelectionController._SelectedPartId))
                {
                    string partid = PartToolsManager.s_SelectionController._SelectedPartId;
                    if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(partid))
                        AnatomyDataManager.Instance._SpawnedParts[partid]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);
                }
            }
        }
    }
}
