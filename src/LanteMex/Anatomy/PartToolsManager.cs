/*
 * Acts as the single entry point for per-part tools in the anatomy view: hiding, fading,
 * isolating, selecting, cadaver images, clinical content, definitions and text-to-speech.
 * InitializeFeature builds the helper controllers into static fields, wires their callbacks into
 * AnatomyDataManager and the isolate events, and registers keyboard shortcuts. DestroyFeature
 * undoes this and drops the singleton, so the next s_Instance access starts fresh. Fade,
 * FadeOther, Isolate and ManageSelectedPartsVisibility apply their change locally first. Then,
 * when NetworkManager.CheckNet succeeds, they broadcast a Status/Order message tagged with a
 * PartToolsEnum code. Hides made through the selection paths are recorded in _hiddenParts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LeastSquares.Overtone;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static LanteMex.Input.InputManager;
using UnityEngine.SceneManagement;

using UnityEngine.InputSystem;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Singleton with a private constructor; its state lives in this instance plus static
    /// controller fields that InitializeFeature fills and DestroyFeature nulls.
    /// </summary>
    public class PartToolsManager : IFeature
    {

        /// <summary>
        /// These static references are null until InitializeFeature runs and again after
        /// DestroyFeature, so tool methods must only be called while the feature is live.
        /// </summary>
        public static AnatomyFadeController s_FadeController;
        public static IsolateController s_IsolateController;
        public static SelectionController s_SelectionController;
        public static CadaverImages s_CadaverImages;
        public static Definition s_Definition;
        public static Clinical s_Clinical;
        /// <summary>
        /// Raised by HidePart when the part it hides is the current single selection.
        /// </summary>
        public System.Action NotifyUIResetButton;


        /// <summary>
        /// Mirrors the last value passed to Cadaver.
        /// </summary>
        public bool _CadaverOpen = false;
        private TTSPlayer _TTSSpeaker;
        /// <summary>
        /// InitializeFeature binds this to ReadTTS only on non-web builds; elsewhere it stays
        /// unassigned, so callers need a null check.
        /// </summary>
        public System.Action<string, MenuButtonInfo> ReadText;

        private static PartToolsManager _instance;
        /// <summary>
        /// Handles returned by the input registration; DestroyFeature passes them back to
        /// InputManager.RemoveAction.
        /// </summary>
        private ActionHolder _ctrlToggleMultiselect;
        private ActionHolder __delToggleHide;
        /// <summary>
        /// Raised after a Delete press when at least one part is in _hiddenParts.
        /// </summary>
        public System.Action OnHideSelectedPartByPressingDelete;
        public static PartToolsManager s_Instance
        {
            get
            {
                // Created lazily on first access; because DestroyFeature resets _instance, a later
                // access builds a new instance with an empty _hiddenParts.
                if (_instance == null)
                {
                    _instance = new PartToolsManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// GameObjects hidden through ManagePartVisibility or HideSelectedListener;
        /// DoHiddenPartsExist reports whether it has entries.
        /// </summary>
        public List<GameObject> _hiddenParts = new List<GameObject>();

        private PartToolsManager()
        {

        }



        /// <summary>
        /// Deactivates a part's object by id. Unlike the selection paths, it leaves _hiddenParts
        /// and the part's state data unchanged.
        /// </summary>
        public void HidePart(string partID)
        {
            AnatomyDataManager.Instance.GetPartState(partID)._PartGameObject.SetActive(false);
            if (s_SelectionController != null && s_SelectionController._SelectedPartId == partID)
            {
                NotifyUIResetButton?.Invoke();
            }
        }



        /// <summary>
        /// A status of true hides and false shows; nothing happens when no part is selected. In
        /// multi-select, objects come from _SelectedGameObjects, which resolves only spawned parts,
        /// while state data is updated for every listed id. Otherwise the single selection is used.
        /// </summary>
        public void ManageSelectedPartsVisibility(bool status)
        {
            if (!s_SelectionController.AreAnyPartsSelected())
                return;
            if (SelectionController.s_MultiSelectionEnabled)
            {
                foreach (GameObject part in s_SelectionController._SelectedGameObjects)
                {
                    ManagePartVisibility(part, status);
                }
                foreach (var partId in s_SelectionController._SelectedPartsIds)
                {
                    AnatomyDataManager.Instance.GetPartState(partId)._PartStateData.HidePart(status);
                }

            }

            else
            {
                ManagePartVisibility(s_SelectionController._SelectedGameObject, status);
                AnatomyDataManager.Instance.GetPartState(s_SelectionController._SelectedPartId)._PartStateData.HidePart(status);

            }


            // The local change is already applied at this point; only the broadcast is skipped
            // when the network check fails.
            if (!NetworkManager.Instance.CheckNet()) return;
            // The payload pairs the new state with an Order value taken from the shared state
            // counter.
            Dictionary<string, object> jsonDict = new Dictionary<string, object>()
                      {
                          {"Status",status },
                          {"Order",NetworkManager.IncStateCounter()},

                      };
            NetworkManager.OnModeAction?.Invoke((int)PartToolsEnum.HideUnHideComparePart, jsonDict);

        }


        /// <summary>
        /// Keeps _hiddenParts in step with the object's active state: hiding adds and then
        /// deactivates, showing reactivates and then removes.
        /// </summary>
        void ManagePartVisibility(GameObject part,bool status)
        {
            if (status)
            {
                _hiddenParts.Add(part);
                part.SetActive(false);
            }

            else
            {
                part.SetActive(true);
                _hiddenParts.Remove(part);

            }
        }

        public bool DoHiddenPartsExist()
        {
            return _hiddenParts.Count > 0;
        }


        public void AddNoteToSelectedPart()
        {
            // Anchors a new screen note to the single selected object's transform, so a single
            // selection must resolve to an object.
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.CreateNewNoteAndAttachToTransform(s_SelectionController._SelectedGameObject.transform);
        }

        /// <summary>
        /// Applies the fade locally, then broadcasts it as FadeAllOtherParts; FadeOther and Isolate
        /// follow the same pattern with their own codes.
        /// </summary>
        public void Fade(bool value)
        {
            s_FadeController.Fade(value);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> jsonDict = new Dictionary<string, object>()
                      {
                          {"Status",value },
                          {"Order",NetworkManager.IncStateCounter()},

                      };
            NetworkManager.OnModeAction?.Invoke((int)PartToolsEnum.FadeAllOtherParts, jsonDict);

        }
        public void FadeOther(bool value)
        {
            s_FadeController.FadeOther(value);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> jsonDict = new Dictionary<string, object>()
                      {
                          {"Status",value },
                          {"Order",NetworkManager.IncStateCounter()},

                      };
            NetworkManager.OnModeAction?.Invoke((int)PartToolsEnum.FadeRestParts, jsonDict);


        }

     

        public void Isolate(bool value)
        {

            s_IsolateController.Isolate(value);
            if (!NetworkManager.Instance.CheckNet()) return;
            Dictionary<string, object> jsonDict = new Dictionary<string, object>()
                      {
                          {"Status",value },
                          {"Order",NetworkManager.IncStateCounter()},

                      };
            NetworkManager.OnModeAction?.Invoke((int)PartToolsEnum.IsolateParts, jsonDict);


        }
        
        /// <summary>
        /// Both forward to the selection controller without any network broadcast.
        /// </summary>
        public void ToggleMultiSelection(bool value) => s_SelectionController.ToggleMultiSelection(value);

        public void DeselectAllParts() => s_SelectionController.DeselectAllParts();



        public void Cadaver(bool value)
        {
            _CadaverOpen = value;
            s_CadaverImages.CadaverToggle(value);
        }

        public void Clinical(bool value)
        {
            s_Clinical.LoadClinical(value);
        }

        public void Definition(bool value)
        {
            s_Definition.DisplayDefinition(value);
        }

    


        #region Feature

        /// <summary>
        /// Controllers are created before any delegate is wired, because the AnatomyDataManager
        /// hooks and isolate events bind to their methods. Only the selection, cadaver and fade
        /// controllers are awaited for their own setup, in that order.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            s_Clinical = new Clinical();
            s_Definition = new Definition();
            s_CadaverImages = new CadaverImages();
            s_SelectionController = new SelectionController();
            s_IsolateController = new IsolateController();
            s_FadeController = new AnatomyFadeController();
            AnatomyDataManager.Instance.DeleteCadaverImages = s_CadaverImages.DeleteCadaverImages;
            AnatomyDataManager.Instance.DeleteClinicalButtons = s_Clinical.DeleteClinicalButtons;
            AnatomyDataManager.Instance.SetDefinitionText = s_Definition.DisplayDefinitionText;
            AnatomyDataManager.Instance.DisplayCadaverImages = s_CadaverImages.LoadCadaverImages;
            // Isolating hides or shows parts; these handlers keep each part's screen note in step.
            s_IsolateController.OnItemHide += SetNoteInActive;
            s_IsolateController.OnItemUnHide += SetNoteActive;
            yield return s_SelectionController.InitializeFeature();
            yield return s_CadaverImages.InitializeFeature();
            yield return s_FadeController.InitializeFeature();
            // Keyboard shortcuts are registered only outside VR, and DestroyFeature removes them
            // under the same check.
            if (!AppManager.Instance._IsVR)
            {

                // Ctrl can only turn multi-select on; ToggleMultiSelection ignores the call when
                // it is already on.
                _ctrlToggleMultiselect = SetCtrlPressDownAction((context) =>
                {
                    ToggleMultiSelection(true);
                });

                // Delete hides the current selection, then raises the event if anything is hidden,
                // including parts hidden earlier.
                __delToggleHide = SetDeletePressDownAction((context) =>
                {
                    ManageSelectedPartsVisibility(true);
                    if (DoHiddenPartsExist())
                    {
                        OnHideSelectedPartByPressingDelete?.Invoke();

                    }
                });
            }
           
            // The speech player is instantiated from the product prefab only on non-web builds,
            // and only then is ReadText bound.
            if (!AppManager.Instance._IsWeb)
            {
                _TTSSpeaker = GameObject.Instantiate(AppManager.Instance._CurrentProductComponents._TTSPrefab).GetComponent<TTSPlayer>();
                ReadText = ReadTTS;
            }
     
            yield return null;
        }





        /// <summary>
        /// Tears down the controllers and unsubscribes the isolate handlers. It then nulls the
        /// singleton and all six static controllers, so a new initialization starts clean.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return s_SelectionController.DestroyFeature();
            yield return s_CadaverImages.DestroyFeature();
            yield return s_Clinical.DestroyFeature();
            if (!AppManager.Instance._IsWeb && _TTSSpeaker != null)
            {
                GameObject.Destroy(_TTSSpeaker.gameObject);
                _TTSSpeaker = null;
            }

            yield return s_FadeController.DestroyFeature();
            if (!AppManager.Instance._IsVR)
            {
                InputManager.RemoveAction(_ctrlToggleMultiselect);
                InputManager.RemoveAction(__delToggleHide);
            }
            s_IsolateController.OnItemHide -= SetNoteInActive;
            s_IsolateController.OnItemUnHide -= SetNoteActive;

            _instance = null;
            s_FadeController = null;
            s_IsolateController = null;
            s_SelectionController = null;
            s_CadaverImages = null;
            s_Definition = null;
            s_Clinical = null;
            yield return null;
        }


        #region TTS
        /// <summary>
        /// Keeps the button disabled for the speech call plus the clip's length. For example, a 2.5
        /// s clip gives 2500 ms of delay before the button is re-enabled; null text is spoken as an
        /// empty string.
        /// </summary>
        public async void ReadTTS(string textToRead, MenuButtonInfo buttonInfo)
        {
            buttonInfo._Button.interactable = false;
            await _TTSSpeaker.Speak(textToRead ?? string.Empty);
            AudioClip currentClip = _TTSSpeaker.source.clip;
            //Unity clock doesnt work on background thread so instead we translate the length into millisenconds.
            int milliDelay = (int)(1000f * currentClip.length);
            await System.Threading.Tasks.Task.Delay(milliDelay);
            buttonInfo._Button.interactable = true;
        }

        #endregion




        /// <summary>
        /// Handlers for IsolateController.OnItemUnHide and OnItemHide; they toggle the note keyed
        /// by the part's data id.
        /// </summary>
        private void SetNoteActive(PartState partState)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.SetModelNoteActive(partState._PartStateData._Id, true);
        }
        private void SetNoteInActive(PartState partState)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ScreenNoteManager.SetModelNoteActive(partState._PartStateData._Id, false);
        }

        /// <summary>
        /// Single-selection counterpart of ManageSelectedPartsVisibility; it skips feature-map
        /// parts and sends nothing over the network. The selected id must be a key of
        /// _SpawnedParts, since it is read through the indexer.
        /// </summary>
        public void HideSelectedListener(bool status)
        {
            if (status)
            {
                if (!AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[s_SelectionController._SelectedPartId]._PartStateData._IsFeatureMap)
                {
                    _hiddenParts.Add(s_SelectionController._SelectedGameObject);
                    s_SelectionController._SelectedGameObject.SetActive(false);
                }
            }

            else
            {
                if (!AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[s_SelectionController._SelectedPartId]._PartStateData._IsFeatureMap)
                {
                    s_SelectionController._SelectedGameObject.SetActive(true);

                    _hiddenParts.Remove(s_SelectionController._SelectedGameObject);
                }

            }
        }
        #endregion
        #region Reseting
        /// <summary>
        /// Clears the single selection first, which also broadcasts DeSelectPartForAll, then
        /// deselects every spawned object in the multi-select list.
        /// </summary>
        public void ResetPartTools()
        {
            s_SelectionController.DeselectSelectedPart();
            s_SelectionController.DeselectAllParts();
        }
        #endregion




    }

}
