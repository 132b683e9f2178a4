/*
 * Builds and runs the anatomy module's systems panel. InitializeFeature creates the panel's
 * controls: a toggle for each Active or Inactive entry of _SystemFunctions, a purchase button for
 * each Purchase entry (swapped for a toggle after a yes/no dialogue), plus muscle-level buttons
 * and lock, gender and outline toggles. Each control calls into AnatomyModuleManager's
 * SystemsManager and, when NetworkManager.CheckNet passes, sends a state action stamped with an
 * incremented order counter; the public *Listener methods apply the same local change without
 * sending anything. Toggles are kept by function ID in _systemToggles, which the lock,
 * regional-sync and muscle-level methods read, so InitializeFeature must run before them.
 * DestroyFeature unsubscribes the events, destroys the system toggles and drops the singleton.
 */
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Singleton whose state lives from InitializeFeature until DestroyFeature clears the instance.
    /// </summary>
    public class SystemsUIManager : IFeature
    {
        /// <summary>
        /// Private so the only way to get an instance is through Instance.
        /// </summary>
        private SystemsUIManager() { }

        private static SystemsUIManager _instance = null;
        /// <summary>
        /// Created on first get; after DestroyFeature sets _instance to null, the next get builds a
        /// fresh manager with empty fields.
        /// </summary>
        public static SystemsUIManager Instance
        {
            get
            {
                if(_instance == null) { _instance = new SystemsUIManager(); }

                return _instance;
            }
        }

        /// <summary>
        /// Taken from CanvasUIReferencesHolder at the start of InitializeFeature; every method that
        /// touches the panel depends on that having run.
        /// </summary>
        private SystemsPanel _systemsPanel;

        /// <summary>
        /// Mirrors the lock toggle; when true, LockSytemButtons makes available system toggles
        /// non-interactable, except systems that are currently spawned.
        /// </summary>
        private bool _systemButtonLock;
        /// <summary>
        /// Function ID to toggle. "S03" is the ID the code ties to the muscle holder and the
        /// muscle-level buttons. Dictionary.Add throws on a duplicate key, so each function ID may
        /// be added only once.
        /// </summary>
        private Dictionary<string, Toggle> _systemToggles;

        public Dictionary<string, Toggle> _SystemToggles { get { return _systemToggles; } }

        /// <summary>
        /// Purchase buttons by function ID; an entry is destroyed and removed once its purchase is
        /// confirmed.
        /// </summary>
        private Dictionary<string, GameObject> _purchasableObjects = new Dictionary<string, GameObject>();

        private Toggle _genderToggle;
        private Toggle _minimizeToggle;

        /// <summary>
        /// Handles kept so HandlePanelStatus can stop a running slide before starting the next one.
        /// </summary>
        private Coroutine _panelCoroutine;
        private Coroutine _arrowCoroutine;

        /// <summary>
        /// Kept so LockSytemButtons can match their interactable state to the S03 toggle; null
        /// until created and again after DestroyFeature.
        /// </summary>
        private MenuButtonInfo _removeMusclesButtonInfo;
        private MenuButtonInfo _addMusclesButtonInfo;
        /// <summary>
        /// Collects the info objects of the themed elements this class creates; this class only
        /// appends to it.
        /// </summary>
        public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

        /// <summary>
        /// Font size forced on labels when running in VR.
        /// </summary>
        private const int VR_FONT_SIZE = 11;
        /// <summary>
        /// Invoked last by the VR close button, after the panels have been switched.
        /// </summary>
        public Action ClosePanel;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null,
            Action onError = null)
        {
            // Must come first: InitializeMainUITheme and all the code below read _systemsPanel.
            _systemsPanel = AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._SystemsPanel;
            _systemToggles = new Dictionary<string, Toggle>();
            InitializeMainUITheme();
            foreach (var data in AppManager.Instance._UIData._SystemFunctions)
            {
                switch (data._FunctionStatus)
                {
                    case ItemStatus.Active:
                    case ItemStatus.Inactive:
                        // The toggle's initial status comes from SystemIsAvailable, not from
                        // data._FunctionStatus. Outside VR, S03 goes into the muscle holder at
                        // _MuscleTogglePosition; every other ID, and S03 in VR, goes into the
                        // button holder.
                        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                           data._FunctionID == "S03" && !AppManager.Instance._IsVR ?
                            _systemsPanel._MuscleSystemToggleHolder.transform : _systemsPanel._SystemButtonHolder.transform,
                           data._IconID, data._Label, AnatomyModuleManager.Instance.SystemIsAvailable(data._FunctionID) ? ItemStatus.Active : ItemStatus.Inactive, (status) =>
                           {
                               // The loading screen is shown before EnableSystem and hidden only
                               // in its completion callback, which also passes the same status to
                               // ManageArtifacts.
                               AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                               // Switching a system off first sends false with this ID to the
                               // isolate-status handler.
                               if (!status)
                               {
                                   AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager._IsolateToggleStatus?.Invoke(false, data._FunctionID);
                               }
                               AnatomyModuleManager.Instance.SystemsManager.EnableSystem(status, data._FunctionID, () => { AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false); LanteMex.Tools.Spawner.s_Instance.ManageArtifacts(status); }, null);
                               // Logs the ID without its first character, e.g. "03" for "S03".
                               Tester.Log(data._FunctionID.Substring(1, data._FunctionID.Length - 1), "white");
                               if (NetworkManager.Instance.CheckNet())
                               {
                                   Dictionary<string, object> stateAction = new Dictionary<string, object>
                                    {
                                        { "System", data._FunctionID},
                                        { "Value", status },
                                        { "Order", NetworkManager.IncStateCounter() }
                                    };
                                   // The action code is 300 plus the numeric part of the ID: "S03"
                                   // gives "03", then 3, then 303. Convert.ToInt32 throws if the
                                   // rest of the ID is not numeric.
                                   NetworkManager.OnModeAction?.Invoke(300 + Convert.ToInt32(data._FunctionID.Substring(1, data._FunctionID.Length - 1)), stateAction);
                               }
                           }, data._FunctionID == "S03" && !AppManager.Instance._IsVR ? _systemsPanel._MuscleTogglePosition : (AppManager.Instance._IsVR ? null : _systemsPanel._SystemsToggleRect), toggleinfo =>
                           {
                               // Registers the toggle under its ID once it exists; in VR the label
                               // also gets the fixed font size.
                               _systemToggles.Add(data._FunctionID, toggleinfo._Toggle);
                               _ColoredElements.Add(toggleinfo); if (AppManager.Instance._IsVR)
                               {
                                   //hardcoded font size
                                   Tester.Log("Hardcoded font size", "white");
                                   toggleinfo._Label.fontSize = VR_FONT_SIZE;
                               }
                           }, null,
                            data._SecondaryIconID, 1, null
                        );
                        break;
                    case ItemStatus.Purchase:
                        // Counted before the purchase button is added, so the toggle created after
                        // purchase can be moved into that slot; with 4 active children the new
                        // toggle gets sibling index 4.
                        int gameObjectIndex = _systemsPanel._SystemButtonHolder.transform.ChildCountActive();
                        // Copy of the ID, captured by the toggle callback created later.
                        string temp = data._FunctionID;
                        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab,
                            data._FunctionID == "S03" ?
                            _systemsPanel._MuscleSystemToggleHolder.transform : _systemsPanel._SystemButtonHolder.transform,
                            data._IconID, data._Label, data._FunctionStatus, () => 
                            {
                                // A click only opens a yes/no dialogue with empty text; the swap
                                // to a toggle happens only in the yes action.
                                DialogueUIManager.Instance.OpenYesNoDialogue(
                                    "",
                                    () =>
                                    {
                                        // Builds the same kind of system toggle as above, starting
                                        // from status 0, and registers it in _systemToggles when
                                        // created.
                                        AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
                                           data._FunctionID == "S03" && !AppManager.Instance._IsVR ?
                                            _systemsPanel._MuscleSystemToggleHolder.transform : _systemsPanel._SystemButtonHolder.transform,
                                           data._IconID, data._Label, 0, (status) =>
                                           {
                                               AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
                                               AnatomyModuleManager.Instance.SystemsManager.EnableSystem(status, temp, () => { AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false); LanteMex.Tools.Spawner.s_Instance.ManageArtifacts(status); }, null);
                                               if (NetworkManager.Instance.CheckNet())
                                               {
                                                   Dictionary<string, object> stateAction = new Dictionary<string, object>
                                                    {
                                                        { "System", temp},
                                                        { "Value", status },
                                                        { "Order", NetworkManager.IncStateCounter() }
                                                    };
                                                   // Same action code rule as above: 300 plus the
                                                   // numeric part of the ID.
                                                   NetworkManager.OnModeAction?.Invoke(300 + Convert.ToInt32(temp.Substring(1, temp.Length - 1)), stateAction);
                                               }
                                           }, data._FunctionID == "S03" && !AppManager.Instance._IsVR ? _systemsPanel._MuscleTogglePosition : null, toggleinfo =>
                                           {
                                               _systemToggles.Add(data._FunctionID, toggleinfo._Toggle);
                                           }, null,
                                           data._SecondaryIconID, 1
                                        ).transform.SetSiblingIndex(gameObjectIndex);
                                        // Once the toggle exists, the purchase button is destroyed
                                        // and its entry removed so the dictionary holds only live
                                        // buttons.
                                        GameObject.Destroy(_purchasableObjects[data._FunctionID]);
                                        _purchasableObjects.Remove(data._FunctionID);
                                    }
                                    );
                            }, data._FunctionID == "S03" && !AppManager.Instance._IsVR ? _systemsPanel._MuscleTogglePosition : null
                            , button =>
                            {
                                // Registers the button as soon as it is created, so the dialogue's
                                // yes action can find it by ID.
                                _purchasableObjects.Add(data._FunctionID, button.gameObject);
                            });
                        break;
                    default:
                        break;
                }
               
            }

            // The remaining setup runs at the end of the current frame.
            yield return new WaitForEndOfFrame();
            if (AppManager.Instance._IsMobile && !AppManager.Instance._IsTablet)
            {
                // On phones (mobile but not tablet) the muscle-level buttons are stacked in
                // reverse, and the remove button uses the "I0031" icon instead of its configured
                // one.
                _systemsPanel._MuscleLevelButtonsHolder.GetComponent<VerticalLayoutGroup>().reverseArrangement = true;
            }

            // List.Find returns null when no entry matches, and the next call reads its fields, so
            // _AdditionalSystemFunctions must contain RemoveMuscle, AddMuscle, Lock and Gender.
            FunctionData removeMusclesData = AppManager.Instance._UIData._AdditionalSystemFunctions.Find((x) => {return x._FunctionID == "RemoveMuscle"; });
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab,
                _systemsPanel._AdjustMusclesRect.parent, AppManager.Instance._IsMobile && !AppManager.Instance._IsTablet ? "I0031": removeMusclesData._IconID, 
                removeMusclesData._Label, removeMusclesData._FunctionStatus, RemoveMuscleLevel, _systemsPanel._AdjustMusclesRect, 
                (iconinfo) => {
                    _ColoredElements.Add(iconinfo);
                    _removeMusclesButtonInfo = iconinfo;
                });

            FunctionData addMusclesData = AppManager.Instance._UIData._AdditionalSystemFunctions.Find((x) => { return x._FunctionID == "AddMuscle"; });
            AppUIManager.Instance.CreateIconButton(AppManager.Instance._UIData._MenuButtonPrefab,
                _systemsPanel._MuscleLevelButtonsHolder.transform, addMusclesData._IconID, addMusclesData._Label,
                addMusclesData._FunctionStatus, AddMuscleLevel, _systemsPanel._AdjustMusclesRect,
                (iconinfo) => {
                    _ColoredElements.Add(iconinfo);
                    _addMusclesButtonInfo = iconinfo;
                });

            FunctionData systemLockData = AppManager.Instance._UIData._AdditionalSystemFunctions.Find((x) => { return x._FunctionID == "Lock"; });
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
               _systemsPanel._SystemButtonHolder.transform, systemLockData._IconID, systemLockData._Label, systemLockData._FunctionStatus,
                (status) => {
                    // Keeps the local flag and SystemsManager._SystemLock equal, then reapplies
                    // interactable states to every system toggle.
                    _systemButtonLock = status;
                    AnatomyModuleManager.Instance.SystemsManager._SystemLock = status;
                    LockSytemButtons();
                }, null, toggleinfo =>
                   {
                       // The lock toggle starts off.
                       toggleinfo._Toggle.isOn = false;
                       _ColoredElements.Add(toggleinfo);
                       if (AppManager.Instance._IsVR)
                       {
                           //hardcoded font size
                           Tester.Log("Hardcoded font size", "white");
                           toggleinfo._Label.fontSize = VR_FONT_SIZE;
                       }
                   }
            , null, systemLockData._SecondaryIconID, 1);
            
            FunctionData genderData = AppManager.Instance._UIData._AdditionalSystemFunctions.Find((x) => { return x._FunctionID == "Gender";});
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
               _systemsPanel._SystemButtonHolder.transform, genderData._SecondaryIconID, genderData._Label, genderData._FunctionStatus,
                (status) =>
                {
                    // The current selection is kept before the gender changes; the multi-selection
                    // path is given the new gender. On maps to (Gender)0 and off to (Gender)1.
                    if (SelectionController.s_MultiSelectionEnabled)
                    {
                        PartToolsManager.s_SelectionController.KeepMultiSelectionIds?.Invoke((Gender)(status ? 0 : 1), false);
                    }
                    else
                    {
                        PartToolsManager.s_SelectionController.KeepSingleSelectionId?.Invoke();
                    }
                    AnatomyModuleManager.Instance.SystemsManager.ChangeModelGender((Gender)(status ? 0 : 1), null);

                    // The model has already changed; the state action is sent only when CheckNet
                    // passes.
                    if (!NetworkManager.Instance.CheckNet()) { return; }
                    Dictionary<string, object> stateAction = new Dictionary<string, object>
                    {
                        { "GenderState", status  },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(700, stateAction);
                }, null, toggleinfo => 
                {
                    // Starts on, matching the on-to-(Gender)0 mapping used by the callback and by
                    // NotifyGenderToggles.
                    toggleinfo._Toggle.isOn = true;
                    toggleinfo._Checkmark.color = ThemeManager.Instance._CurrentTheme._ButtonColors.normalColor;

                    _genderToggle = toggleinfo._Toggle;
                    _ColoredElements.Add(toggleinfo);
                    // Colors the checkmark with the theme's normal color now and again on every
                    // theme change.
                    toggleinfo._OnChangeTheme += () => { toggleinfo._Checkmark.color = ThemeManager.Instance._CurrentTheme._ButtonColors.normalColor; };


                    if (AppManager.Instance._IsVR)
                    {
                        //hardcoded font size
                        Tester.Log("Hardcoded font size", "white");
                        toggleinfo._Label.fontSize = VR_FONT_SIZE;
                    }

                    // Adds the hover colors on top of the theme color set above.
                    SetupGenderToggleVisuals(toggleinfo);
                }
            , null, genderData._IconID);


            // Outline toggle: turns sub-system outlines on or off and sends its own state action
            // when CheckNet passes.
            AppUIManager.Instance.CreateMenuToggle(AppManager.Instance._UIData._MenuTogglePrefab,
               _systemsPanel._SystemButtonHolder.transform, "I0122", "MM0391", 0,
                (status) => { 
                    AnatomyModuleManager.Instance.SystemsManager.SetSubSystemsOutlineActive(status);
                    if (!NetworkManager.Instance.CheckNet()) { return; }
                    Dictionary<string, object> stateAction = new Dictionary<string, object>
                    {
                        { "Status", status  },
                        { "Order", NetworkManager.IncStateCounter() }
                    };
                    NetworkManager.OnModeAction?.Invoke(7100, stateAction);
                }, null, toggleinfo =>
                {
                    _ColoredElements.Add(toggleinfo);
                    if (AppManager.Instance._IsVR)
                    {
                        //hardcoded font size
                        Tester.Log("Hardcoded font size", "white");
                        toggleinfo._Label.fontSize = VR_FONT_SIZE;
                    }
                }
            );

            if (AppManager.Instance._IsVR)
            {
                // In VR the muscle holder is shown only when an S03 toggle exists, and it then
                // sits inside that toggle.
                if (_systemToggles.ContainsKey("S03"))
                {
                    _systemsPanel._MuscleSystemToggleHolder.SetActive(true);
                    // SetParent with worldPositionStays false keeps the holder's local layout
                    // values; the next line pins it to (0,0) within the S03 toggle.
                    _systemsPanel._MuscleSystemToggleHolder.transform.SetParent(_systemToggles["S03"].transform, false);
                    _systemsPanel._MuscleSystemToggleHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                }
                else { _systemsPanel._MuscleSystemToggleHolder.SetActive(false); }

                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _systemsPanel._Header.parent,
                    "Systems", AppManager.Instance._UIData._HeaderTextSettings, _systemsPanel._Header, "MM0117");

                AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, CanvasUIReferencesHolder.s_Instance._SystemsPanel._CloseSystemsPosition.parent,
                    "I0005", "", ItemStatus.Active, 
                    () =>
                    {
                        // Turns off the Systems entry of the left panel, then switches from this
                        // panel to the main menu before raising ClosePanel.
                        AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Systems.ToString()].isOn = false;
                        CanvasUIReferencesHolder.s_Instance._SystemsPanel.ClosePanel(false);
                        CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel(false);
                        ClosePanel?.Invoke();
                    }, CanvasUIReferencesHolder.s_Instance._SystemsPanel._CloseSystemsPosition,
                    (buttoninfo) => { _ColoredElements.Add(buttoninfo); }); }

            // Spawning or despawning a part bundle re-syncs the toggles with the systems actually
            // spawned.
            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += SetIsOnWithoutNotifySystemTogglesFromRegional;
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn += SetIsOnWithoutNotifySystemTogglesFromRegional;
            // Plain assignment, so it replaces any handler set earlier.
            AnatomyModuleManager.Instance.SystemsManager.ChangeGenderNotifyUI = NotifyGenderToggles;
            AnatomyModuleManager.Instance.SystemsManager.OnMuscleLevelChanged += ColorMuscleLevelDots;
            // Colors the dots for the current muscle level, since the event fires only on later
            // changes.
            ColorMuscleLevelDots(AnatomyModuleManager.Instance.SystemsManager.MuscleLevel);
        }

        /// <summary>
        /// Hovering sets the checkmark to the toggle's highlighted color and leaving restores the
        /// theme's normal color. The EventTrigger component is added by the first call and fetched
        /// by the second.
        /// </summary>
        private void SetupGenderToggleVisuals(MenuToggleInfo toggleInfo)
        {
            //Add pointer enter event trigger to set the hover color
            //Add pointer exit event trigger to set the normal color
            toggleInfo.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () =>
            {
                toggleInfo._Checkmark.color = toggleInfo._Toggle.colors.highlightedColor;
            });

            toggleInfo.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () =>
            {
                toggleInfo._Checkmark.color = ThemeManager.Instance._CurrentTheme._ButtonColors.normalColor;
            });
        }

        /// <summary>
        /// Does nothing when no minimize toggle was created. Setting isOn to true fires its
        /// listeners and opens the panel only if it was off, because a Unity Toggle raises the
        /// event only when the value changes.
        /// </summary>
        public void TriggerPanelStatusToggle()
        {
            if (_minimizeToggle)
            {
                _minimizeToggle.isOn = true;
            }
        }

        /// <summary>
        /// Changes the level first. If S03 is off, setting isOn fires its toggle callback, which
        /// enables the system and sends its own action, before the "+" action is sent.
        /// </summary>
        private void AddMuscleLevel()
        {
            AnatomyModuleManager.Instance.SystemsManager.AddMuscleLevel();
            if (_systemToggles.ContainsKey("S03") && !_systemToggles["S03"].isOn)
            {
                _systemToggles["S03"].isOn = true;
            }
            if (NetworkManager.Instance.CheckNet())
            {
                Dictionary<string, object> stateAction = new Dictionary<string, object>
                {
                    { "MuscleLevel", "+" },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke(1200, stateAction);
            }
        }
        /// <summary>
        /// Same steps as AddMuscleLevel with a "-" action.
        /// </summary>
        private void RemoveMuscleLevel()
        {
            AnatomyModuleManager.Instance.SystemsManager.RemoveMuscleLevel();
            if (_systemToggles.ContainsKey("S03") && !_systemToggles["S03"].isOn)
            {
                _systemToggles["S03"].isOn = true;
            }
            if (NetworkManager.Instance.CheckNet())
            {
                Dictionary<string, object> stateAction = new Dictionary<string, object>
                {
                    { "MuscleLevel", "-" },
                    { "Order", NetworkManager.IncStateCounter() }
                };
                NetworkManager.OnModeAction?.Invoke(1200, stateAction);
            }
        }

        /// <summary>
        /// Returns early when the panel has no arrow, which leaves _minimizeToggle null so
        /// TriggerPanelStatusToggle does nothing.
        /// </summary>
        private void InitializeMainUITheme()
        {
            if (_systemsPanel._SystemPanelArrow == null) { return; }


            GameObject arrowToggle = AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab,
               _systemsPanel._SystemPanelArrowPosition.parent, "I0004", string.Empty, ItemStatus.Active,
               (boolValue) => {
                   HandlePanelStatus(boolValue);
               },
               _systemsPanel._SystemPanelArrowPosition, (toggleinfo) =>
               {
                   toggleinfo._Toggle.isOn = false;
                   // The x scale flips the arrow: 1 when on, -1 when off. The -1 set below matches
                   // the initial off state.
                   toggleinfo._Toggle.onValueChanged.AddListener((boolValue) => { toggleinfo._Toggle.gameObject.transform.localScale = new Vector3((boolValue ? 1 : -1), 1, 1); });
                   _minimizeToggle = toggleinfo._Toggle;
                   _ColoredElements.Add(toggleinfo);
               });
            // A centred pivot makes the scale flip mirror the arrow in place.
            arrowToggle.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            arrowToggle.transform.localScale = new Vector3(-1, 1, 1);

            

        }

        /// <summary>
        /// Running slides are stopped before new ones start, so two lerps never write the same
        /// position at once.
        /// </summary>
        private void HandlePanelStatus(bool status)
        {
            if (_panelCoroutine != null) { CoroutineInvoker.Instance.StopCoroutine(_panelCoroutine); }
            if (_arrowCoroutine != null) { CoroutineInvoker.Instance.StopCoroutine(_arrowCoroutine); }

            _panelCoroutine = CoroutineInvoker.Instance.StartCoroutine(TogglePanelStatus(status));
            // The arrow root moves only on phones.
            if (AppManager.Instance._IsPhone) { _arrowCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowStatus(status)); }
        }

        /// <summary>
        /// On true, anchoredPosition.x goes from the panel width to 0 over 0.4 s; on false, from 0
        /// to the width (e.g. 0 to 300 for a 300-wide panel). Off phones, the arrow background's
        /// pixelsPerUnitMultiplier then goes from 2.5 to 5 when opening, or from 5 to 2.5 when
        /// closing, over 1.2 s after the slide ends.
        /// </summary>
        private IEnumerator TogglePanelStatus(bool status)
        {
            RectTransform systemsPanelRect = _systemsPanel.GetComponent<RectTransform>();
            Image arrowBackground = _systemsPanel._SystemPanelArrowPosition.parent.GetComponent<Image>();

            yield return LerpFunctions.LerpFloat(
                (status ? systemsPanelRect.sizeDelta.x: 0),
                (status ? 0 : systemsPanelRect.sizeDelta.x),
                0.4f, (floatValue) => { systemsPanelRect.anchoredPosition = new Vector3(floatValue, systemsPanelRect.anchoredPosition.y); });

            if (!AppManager.Instance._IsPhone)
            {
                yield return LerpFunctions.LerpFloat(
                    (status ? 2.5f : 5f), (status ? 5f : 2.5f),
                   1.2f, (floatValue) => { arrowBackground.pixelsPerUnitMultiplier = floatValue; }
               );
            }
        }

        private IEnumerator ToggleArrowStatus(bool status)
        {
            RectTransform arrowRootRect = _systemsPanel._SystemPanelArrowRoot;
            RectTransform systemsPanelRect = _systemsPanel.GetComponent<RectTransform>();
            // With an arrow 40 wide and a panel 300 wide, the closed target is -320 and the open
            // one -20. The lerp starts from the current x, so an interrupted slide carries on from
            // where it stopped.
            float arrowrootendvalue = !status ? -(arrowRootRect.sizeDelta.x / 2 + systemsPanelRect.sizeDelta.x) : -arrowRootRect.sizeDelta.x / 2;
            yield return LerpFunctions.LerpFloat(
                arrowRootRect.anchoredPosition.x ,
                arrowrootendvalue,
                0.4f, (floatValue) => { arrowRootRect.anchoredPosition = new Vector3(floatValue,arrowRootRect.anchoredPosition.y); });
                   
        }

        /// <summary>
        /// Resets every dot to white, then colors indexes 0 through level, e.g. level 2 colors
        /// three dots. The level must stay below the dot count or the indexer throws.
        /// </summary>
        private void ColorMuscleLevelDots(int level)
        {
            foreach (Image dot in _systemsPanel._Dots) { dot.color = Color.white; }
            for (int i = 0; i <= level; i++) { _systemsPanel._Dots[i].color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor; }
        }

        /// <summary>
        /// Uses the no-notify setter, so no system is enabled or disabled and no action is sent.
        /// </summary>
        public void UnSelectSystemButtons()
        {
            foreach(Toggle toggle in _systemToggles.Values)
            {
                toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
            }
        }

        /// <summary>
        /// Clears every toggle, then turns on those whose ID is among the spawned systems; spawned
        /// IDs with no toggle are skipped. The lock is then reapplied, because spawned systems are
        /// exempt from it.
        /// </summary>
        public void SetIsOnWithoutNotifySystemTogglesFromRegional()
        {
            foreach (Toggle toggle in _systemToggles.Values)
            {
                toggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(false);
            }
            foreach (string key in AnatomyDataManager.Instance._SpawnedSystems.Keys)
            {
                if (_systemToggles.ContainsKey(key))
                {
                    _systemToggles[key].GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(true);
                }
            }
            LockSytemButtons();
        }

        /// <summary>
        /// First every available system's toggle gets interactable equal to not-locked. Then every
        /// spawned, available system with a toggle is made interactable again. Last, the
        /// muscle-level buttons copy the S03 toggle's interactable state.
        /// </summary>
        private void LockSytemButtons()
        {
            foreach(KeyValuePair<string, Toggle> system in _systemToggles)
            {
                if (AnatomyModuleManager.Instance.SystemIsAvailable(system.Key))
                {
                    system.Value.interactable = !_systemButtonLock;
                }
            }
            foreach(string key in AnatomyDataManager.Instance._SpawnedSystems.Keys)
            {
                if (AnatomyModuleManager.Instance.SystemIsAvailable(key))
                {
                    if (_systemToggles.ContainsKey(key))
                    {
                        _systemToggles[key].interactable = true;
                    }
                }
               
            }
            if (_systemToggles.ContainsKey("S03"))
            {

                if (_removeMusclesButtonInfo != null) { _removeMusclesButtonInfo._Button.interactable = _systemToggles["S03"].interactable; }

                if (_addMusclesButtonInfo != null) { _addMusclesButtonInfo._Button.interactable = _systemToggles["S03"].interactable; }
            }
        }

        /// <summary>
        /// MALE turns the toggle on and any other gender turns it off, without notifying. This
        /// needs the gender toggle to have been created.
        /// </summary>
        private void NotifyGenderToggles(Gender gender)
        {
            bool genderstate = true;
            if(gender== Gender.MALE) { genderstate = true; } else { genderstate = false; }
            _genderToggle.GetComponent<MenuToggleInfo>().SetIsOnWithoutNotify(genderstate);
        }

        /// <summary>
        /// Undoes the event subscriptions, destroys the system toggle objects, clears the
        /// references and resets _instance, so the next Instance access builds a new manager.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null,
            Action onError = null)
        {

            AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= SetIsOnWithoutNotifySystemTogglesFromRegional;
            AnatomyModuleManager.Instance.AnatomyDataManager.OnPartBundleDespawn -= SetIsOnWithoutNotifySystemTogglesFromRegional;
            AnatomyModuleManager.Instance.SystemsManager.OnMuscleLevelChanged -= ColorMuscleLevelDots;


            foreach (var toggle in _systemToggles.Values)
            {
                GameObject.Destroy(toggle.gameObject);
            }

            _removeMusclesButtonInfo = null;
            _addMusclesButtonInfo = null;

            _systemToggles.Clear();
            _instance = null;

            yield return null;
        }

        /// <summary>
        /// Same local effect as a system toggle's callback, without touching the toggle or sending
        /// a state action.
        /// </summary>
        public void SystemsListener(string system, bool status)
        {
            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
            AnatomyModuleManager.Instance.SystemsManager.EnableSystem(status, system, () => 
            { 
                AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false);
                LanteMex.Tools.Spawner.s_Instance.ManageArtifacts(status); 
            }, null);
        }

        /// <summary>
        /// "+" adds a level; any other value removes one. No action is sent.
        /// </summary>
        public void MuscleLevelListener(string op)
        {
            if (op == "+") { AnatomyModuleManager.Instance.SystemsManager.AddMuscleLevel(); } else { AnatomyModuleManager.Instance.SystemsManager.RemoveMuscleLevel(); }
        }


        public void GenderListener(bool genderstate)
        {
            // Unlike the gender toggle's callback, the multi-selection path also needs at least
            // one selected part; otherwise the single selection is kept.
            if (SelectionController.s_MultiSelectionEnabled && PartToolsManager.s_SelectionController._SelectedPartsIds.Count > 0)
            {
                PartToolsManager.s_SelectionController.KeepMultiSelectionIds?.Invoke((Gender)(genderstate ? 0 : 1), false);
            }
            else
            {
                PartToolsManager.s_SelectionController.KeepSingleSelectionId?.Invoke();
            }
            AnatomyModuleManager.Instance.SystemsManager.ChangeModelGender((Gender)(genderstate ? 0 : 1));
        }
    }
}
