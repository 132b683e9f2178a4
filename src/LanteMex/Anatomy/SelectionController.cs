/*
 * Tracks which anatomy parts are selected: one current id, plus a list of ids while multi-select
 * mode is on, with the mode flag held in a static property. Ids resolve to GameObjects through
 * spawned parts, sub-parts of spawned parts and microscopic parts, in that order. SelectPart and
 * DeselectPart update the ids and raise OnSelectionChange, while the bulk and network deselects
 * act through each object's ISelectable.OnDeselect. ToggleMultiSelection switches the tools panel
 * and moves the current selection into the list. Gender switching works through delegates bound in
 * InitializeFeature: the Keep delegates record and deselect mismatched parts, and the gender
 * delegates select the recorded opposites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;

using System.Reflection;






namespace LanteMex.Anatomy
{
    [Obfuscation(Exclude = true)]


    public class SelectionController : IFeature
    {
        /// <summary>
        /// Copy of the single selection taken by KeepGenderId; the gender methods read it instead
        /// of the live id.
        /// </summary>
        public string genderselectionid;
        /// <summary>
        /// Invoked only when multi-select is turned on, after the panels are updated and the flag
        /// is set.
        /// </summary>
        public Action SetMulitiselectOnWithoutNotify;

        /// <summary>
        /// Opposite-gender ids gathered by KeepGenderIds and then consumed and cleared by
        /// ChangeMultiSelectionGenderParts, so the Keep step has to run first.
        /// </summary>
        private List<string> oppositegenderids = new List<string>();



        
        /// <summary>
        /// If You have changed MultiseLection state without using ToggleMultiSelection method make null before use, to be gender multiselection correct
        /// </summary>
       
        public static void DisableMultiSelect() => s_MultiSelectionEnabled = false;


        #region Multi Selection partid Stuff
        /// <summary>
        /// Ids picked in multi-select mode, in selection order; when one is removed, the last
        /// remaining entry becomes the single id.
        /// </summary>
        private List<string> _selectedpartIds = new List<string>();
        /// <summary>
        /// Static, so every instance and caller sees one mode. It is written by
        /// ToggleMultiSelection, DisableMultiSelect and the feature's setup and teardown.
        /// </summary>
        public static bool s_MultiSelectionEnabled { get; private set; }



        #endregion

        #region Selection Stuff

        private string _selectedPartId = "";
        /// <summary>
        /// Reads null or empty as "", so comparisons against "" still work after DeselectPart
        /// stores null.
        /// </summary>
        public string _SelectedPartId { get => !string.IsNullOrEmpty(_selectedPartId) ? _selectedPartId : ""; private set => _selectedPartId = value; }
        /// <summary>
        /// Resolves the current id by trying spawned parts, then sub-parts, then microscopic parts;
        /// it returns null if the id is empty or found nowhere.
        /// </summary>
        public GameObject _SelectedGameObject
        {
            get
            {
                if (string.IsNullOrEmpty(_SelectedPartId))
                    return null;
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(_SelectedPartId))
                    return AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[_SelectedPartId]._PartGameObject;
                if (AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(_SelectedPartId))
                {
                    GameObject r = null;
                    // A sub-part can only be reached while its parent part is spawned; otherwise r
                    // stays null.
                    string parentPartId = AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos[_SelectedPartId]._ParentPartId;
                    if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(parentPartId))
                    {
                        foreach (GameObject item in AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[parentPartId]._SubPartsGameObjects)
                        {
                            // Matches on the first nine characters of each child object's name.
                            // The loop does not stop at a match, so the last matching child wins.
                            if (item.name.Substring(0, 9) == _SelectedPartId)
                                r = item;
                        }
                    }
                    return r;

                }
                if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey(_SelectedPartId))
                    return MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.GetValueOrDefault(_SelectedPartId);
                return null;
            }
        }

        /// <summary>
        /// Exposes the internal list itself, so changes made through it change the selection.
        /// </summary>
        public List<string> _SelectedPartsIds { get { return _selectedpartIds; } }

        /// <summary>
        /// Builds a new list on each read and skips ids that are not spawned parts, such as
        /// sub-parts or microscopic parts. As a result, it can be shorter than _SelectedPartsIds.
        /// </summary>
        public List<GameObject> _SelectedGameObjects
        {
            get
            {
                List<GameObject> r = new List<GameObject>();
                foreach (var id in _selectedpartIds)
                {
                    if (AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.Keys.Contains(id))
                    {
                        r.Add(AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[id]._PartGameObject);

                    }
                }
                return r;
            }
        }
        /// <summary>
        /// True when the list has entries or a single id is set, whatever the current mode.
        /// </summary>
        public bool AreAnyPartsSelected()
        {
            return (_selectedpartIds.Count > 0 || !string.IsNullOrEmpty(_selectedPartId));

        }



        /// <summary>
        /// Raised at the end of every SelectPart and DeselectPart call, including calls that
        /// changed nothing.
        /// </summary>
        public Action OnSelectionChange;

        /// <summary>
        /// Used Commonly for left-click and right-lick
        /// </summary>
        /// 

      
        public void SelectPart(string id)
        {
            /// When In MultiSelect, Ignore prev part id cause we have opened a list.
            if (s_MultiSelectionEnabled)
            {
                // Appends without checking for an existing entry.
                _selectedpartIds.Add(id);
            }
            else
            {
                /// When Close MultiSelect on Deselect Selected Parts,Before we add new part
                if (_SelectedGameObject!=null)
                {
                    // In single mode, the previous object is deselected before its id is
                    // overwritten.
                    _SelectedGameObject.GetComponent<ISelectable>().OnDeselect(true);
                }
              
            }
            // Set in both modes, so during multi-select the single id tracks the most recent pick.
            _SelectedPartId = id;
            OnSelectionChange?.Invoke();
        }


        public void DeselectPart(string id)
        {
        
            // Example: with the list [A, B, C], removing C leaves B as the single id. Removing the
            // only entry stores null, which _SelectedPartId reads as "". An id absent from the
            // list changes nothing.
            if (s_MultiSelectionEnabled)
            {
               
                if (_selectedpartIds.Contains(id))
                {
                    _selectedpartIds.Remove(id);
                    if (_selectedpartIds.Count > 0)
                    {
                        var index = _selectedpartIds.Count - 1;
                        _SelectedPartId = _selectedpartIds[index];
                    }
                    else
                    {
                        _SelectedPartId = null;
                    }
                }

            }
            else
            {
                // In single mode, only the current id can be cleared, and only while it still
                // resolves to an object.
                if (_SelectedPartId != id) return;
              
                if (!string.IsNullOrEmpty(id) && _SelectedGameObject != null)
                {
                    _SelectedPartId = null;

                }
            }
            OnSelectionChange?.Invoke();


        }
        /// <summary>
        /// Used Commonly For D and Quit button
        /// </summary>
        public void DeselectSelectedPart()
        {
            // Acts only when the current id resolves to an object. The deselect is broadcast as
            // DeSelectPartForAll before the local OnDeselect; when CheckNet is false, the method
            // returns before either step.
            if (_SelectedPartId != "" && _SelectedGameObject != null)
            {
                if (!NetworkManager.Instance.CheckNet()) return;
                Dictionary<string, object> jsonDict = new Dictionary<string, object>()
                      {
                          {"DeSelectPartID",_SelectedPartId },
                          {"Order",NetworkManager.IncStateCounter()},
                      };
              
                NetworkManager.OnModeAction?.Invoke((int)PartToolsEnum.DeSelectPartForAll, jsonDict);
                
                _SelectedGameObject.GetComponent<ISelectable>().OnDeselect(true);
            }
        }




        /// <summary>
        /// Used from The MultiSelect Button. This is added for ButtonInfoCtrl
        /// </summary>
        /// <param name="value"></param>
        public void ToggleMultiSelection(bool value)
        {
            // Returns when the requested state equals the current one, so repeated calls such as
            // the Ctrl shortcut have no effect.
            if (s_MultiSelectionEnabled && value || !s_MultiSelectionEnabled && !value)
                return;

            var _toolsPanel = ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel;
            // In VR, the definition view is hidden while multi-select is on; on desktop, the
            // header is shown instead.
            if (AppManager.Instance._IsVR)
            {
                 _toolsPanel._DefinitionScrollView.SetActive(!value);
            }
            else
            {
                if(_toolsPanel._PartToolsHeader != null)
                    _toolsPanel._PartToolsHeader.SetActive(value);
            }
           
            if (value)
            {
               
                if (_SelectedPartId != null)
                {
                    TesterLogger.Log(_SelectedPartId, "white");
                }
                // A selected sub-part is deselected first, since the spawned-part lookups behind
                // the multi-select list do not resolve sub-parts.
                if (!string.IsNullOrEmpty(_SelectedPartId) && AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(_SelectedPartId))
                {
                    DeselectSelectedPart();
                }
                // Whatever single selection remains is carried into the list, with its list
                // button, unless it is already there.
                if (!string.IsNullOrEmpty(_SelectedPartId))
                {
                    // Deselecting SubParts When opening MultiSelect which require DeselectSelectedPart
                    if (!_selectedpartIds.Contains(_SelectedPartId))
                    {
                        _selectedpartIds.Add(_SelectedPartId);
                        AnatomyDataUIManager.Instance.CreateMultiSelectButton(_SelectedPartId);
                    }
                 
                }

                if (_SelectedPartId != null)
                {
                    TesterLogger.Log(_SelectedPartId, "white");
                }
                _toolsPanel.MultiselectScrollView.SetActive(value);

                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnOpen(FunctionsIds.Multiselect.ToString());
            }
            else
            {
                // Turning off with entries clears hierarchy data, resets the single id, deselects
                // the listed objects and removes selected feature maps. With an empty list, only
                // the panels change.
                if (_selectedpartIds.Count > 0)
                {
                    AnatomyModuleManager.Instance.AnatomyDataManager.DeleteHierarchyDataParts?.Invoke();
                    _SelectedPartId = "";
                    DeselectAllParts();
                    AnatomyModuleManager.Instance.FeatureMappingManager._DeleteSelectedFeatureMaps?.Invoke();
                }
                _toolsPanel.MultiselectScrollView.SetActive(value);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnClose();
               
            }
            // The flag changes only after the branch, so deselects triggered above still run under
            // the previous mode.
            s_MultiSelectionEnabled = value;

            ModelUIManager.s_Instance.PartToolsUIManager._SetMultiSelectionPartToolsPanel?.Invoke(value);
            if (value)
            {
                SetMulitiselectOnWithoutNotify?.Invoke();
            }
        }


        /// <summary>
        /// Loops over a snapshot, so changes to the selection during OnDeselect do not disturb the
        /// iteration. Only spawned objects are reached, because _SelectedGameObjects skips other
        /// ids.
        /// </summary>
        public void DeselectAllParts()
        {
            foreach (var o in new List<GameObject>(_SelectedGameObjects))
            {
                if (o != null)
                {
                    o.GetComponent<ISelectable>().OnDeselect(true);
                }
            }
        }

        #endregion
        /// <summary>
        /// Binds the gender delegates to private methods; they are null outside the feature's
        /// lifetime, so callers need null checks.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            s_MultiSelectionEnabled = false;
            _SingleSelectionGender = ChangeGenderOfSelectedPart;
            _MultiSelectionGender = ChangeMultiSelectionGenderParts;
            KeepSingleSelectionId = KeepGenderId;
            KeepMultiSelectionIds = KeepGenderIds;


            yield return null;

        }

        /// <summary>
        /// Resets the mode and unbinds the delegates that InitializeFeature set.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            s_MultiSelectionEnabled = false;
            _SingleSelectionGender = null;
            _MultiSelectionGender = null;
            KeepSingleSelectionId = null;
            KeepMultiSelectionIds = null;


            yield return null;



        }



        /// <summary>
        /// Takes the target gender for the single selection; it is bound to
        /// ChangeGenderOfSelectedPart.
        /// </summary>
        public Action<Gender> _SingleSelectionGender;
        /// <summary>
        /// Selects the opposite-gender ids collected by KeepMultiSelectionIds.
        /// </summary>
        public Action _MultiSelectionGender;

        private void ChangeMultiSelectionGenderParts()
        {
            TesterLogger.Log(oppositegenderids.Count.ToString(), "white");
            // Only spawned ids are selected; the rest are dropped when the list is cleared.
            if (oppositegenderids.Count > 0)
            {
                foreach (var get in oppositegenderids)
                {

                    if (!string.IsNullOrEmpty(get) && AnatomyDataManager.Instance._SpawnedParts.ContainsKey(get))
                    {
                        AnatomyDataManager.Instance._SpawnedParts[get]._PartGameObject.GetComponent<ISelectable>().OnSelect();

                    }
                }
                oppositegenderids.Clear();

            }
        }
        private void ChangeGenderOfSelectedPart(Gender gender)
        {
            // Acts only outside multi-select, on a kept id whose gender is neither SHARED nor the
            // target. Example: if the kept part is female, the target is male and its opposite id
            // is spawned, the opposite is selected. With no opposite id, the kept part is
            // deselected instead. With an opposite id that is not spawned, nothing happens.
            if (!s_MultiSelectionEnabled && !string.IsNullOrEmpty(genderselectionid) && AnatomyDataManager.Instance._PartInfos[genderselectionid]._Gender != Gender.SHARED && AnatomyDataManager.Instance._PartInfos[genderselectionid]._Gender != gender)
            {
                var opposite = AnatomyDataManager.Instance._PartInfos[genderselectionid]._OppositeGenderId;
                if (!string.IsNullOrEmpty(opposite))
                {

                    if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(opposite))
                    {
                        AnatomyDataManager.Instance._SpawnedParts[opposite]._PartGameObject.GetComponent<ISelectable>().OnSelect();


                    }
                }
                else
                {
                    if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(genderselectionid))
                    {

                        AnatomyDataManager.Instance._SpawnedParts[genderselectionid]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);

                    }

                }



            }



        }


        /// <summary>
        /// Copies the raw field, which may be null after DeselectPart; the readers guard with
        /// IsNullOrEmpty.
        /// </summary>
        private void KeepGenderId() => genderselectionid = _selectedPartId;
        public Action KeepSingleSelectionId;
        /// <summary>
        /// Bound to KeepGenderIds; it takes the target gender and whether a regional part is
        /// involved.
        /// </summary>
        public Action<Gender, bool> KeepMultiSelectionIds;

        
        /// <summary>
        /// This will Remove opposite ids that contain in multiselect id.  if gender of parts changes between male&female. Besideds if one part gender is regional,isRegional toggle will true and the part opposite Id inside changes between male&female
        /// </summary>
        /// <param name="gender"></param>
        /// <param name="isregional"></param>
        private void KeepGenderIds(Gender gender, bool isregional)
        {
            TesterLogger.Log("Keep multiselection gender ids", "white");
            // Acts only in multi-select with entries. Every listed id must be a key of _PartInfos,
            // since it is read through the indexer.
            if (_selectedpartIds.Count > 0 && s_MultiSelectionEnabled)
            {
                // Walking from the last index keeps the indices still to visit valid if OnDeselect
                // removes entries from the list.
                for (int i = _selectedpartIds.Count - 1; i >= 0; i--)
                {
                    // A part of the other, non-SHARED gender has its opposite id recorded, when it
                    // has one, and is deselected. Shared parts and parts already of the target
                    // gender stay selected.
                    if (AnatomyDataManager.Instance._PartInfos[_selectedpartIds[i]]._Gender != gender && AnatomyDataManager.Instance._PartInfos[_selectedpartIds[i]]._Gender != Gender.SHARED)
                    {
                        if (!string.IsNullOrEmpty(AnatomyDataManager.Instance._PartInfos[_selectedpartIds[i]]._OppositeGenderId))
                        {
                            var oppositeGenderId = AnatomyDataManager.Instance._PartInfos[_selectedpartIds[i]]._OppositeGenderId;
                            oppositegenderids.Add(oppositeGenderId);



                        }
                        TesterLogger.PrintList(oppositegenderids, null, null, "white", ",");


                        if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(_selectedpartIds[i]))
                        {

                            AnatomyDataManager.Instance._SpawnedParts[_selectedpartIds[i]]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);
                        }

                    }
                }
                // For regional changes, the kept single id is handled too. If its gender differs
                // from the target, its opposite is added once and the part is deselected.
                if (!string.IsNullOrEmpty(genderselectionid) && isregional)
                {

                    if (AnatomyDataManager.Instance._PartInfos[genderselectionid]._Gender != gender)
                    {
                        var opposite = AnatomyDataManager.Instance._PartInfos[genderselectionid]._OppositeGenderId;
                        if (!oppositegenderids.Contains(opposite) && !string.IsNullOrEmpty(opposite))
                        {
                            oppositegenderids.Add(opposite);


                        }
                        if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(genderselectionid))
                        {
                            AnatomyDataManager.Instance._SpawnedParts[genderselectionid]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);


                        }
                    }

                }



            }




        }
    }
}
