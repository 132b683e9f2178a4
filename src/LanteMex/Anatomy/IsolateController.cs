/*
 * Hides every spawned part except the current selection, in single- or multi-selection mode, and
 * shows it again. OnItemHide and OnItemUnHide fire once for each part hidden or restored. Outside
 * VR, isolating caches the model holder and camera position and un-isolating applies that cache,
 * so Isolate(true) should come before Isolate(false). After hiding, the selected part gets focus
 * either through its IFocusable component or, for feature-map parts, through
 * FeatureMappingManager.
 */
using LanteMex.Anatomy;
using System;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class IsolateController
    {
        public System.Action<PartState> OnItemHide;
        public System.Action<PartState> OnItemUnHide;

        public void Isolate(bool value) 
        {
            if (value) 
            {
                if (!AppManager.Instance._IsVR)
                {
                    AnatomyModuleManager.Instance.CacheModelHolderAndCameraPos();
                }     

                GameObject selectedPart = null;
                foreach (PartState partState in AnatomyDataManager.Instance._SpawnedParts.Values)
                {
                    // In multi-selection mode with no selected ids, no part is hidden. Otherwise
                    // every part not in the selected list is hidden, and selectedPart ends as the
                    // last selected part met in the spawned-parts enumeration.
                    if (SelectionController.s_MultiSelectionEnabled)
                    {
                        bool iscurrentpartselected = false;
                        if(PartToolsManager.s_SelectionController._SelectedPartsIds.Count != 0)
                        {
                            foreach(string partid in PartToolsManager.s_SelectionController._SelectedPartsIds)
                            {
                                if(partid == partState._PartStateData._Id)
                                {
                                    iscurrentpartselected = true;
                                    selectedPart = partState._PartGameObject;                                   
                                }
                            }
                            if(!iscurrentpartselected)
                            {
                                partState.HidePart();
                                OnItemHide?.Invoke(partState);
                            }
                        }
                    }
                    else
                    {
                        // If the selected id matches no spawned part, every part is hidden and
                        // nothing gets focus.
                        if (partState._PartStateData._Id == PartToolsManager.s_SelectionController._SelectedPartId)
                        {
                            selectedPart = partState._PartGameObject;
                        }
                        else
                        {
                             // Sits inside the loop, so it runs once for every part other than the
                             // selected one.
                             AnatomyModuleManager.Instance.FeatureMappingManager.HideFeatureMapsOnIsolate(PartToolsManager.s_SelectionController._SelectedPartId);
                            partState.HidePart();
                            OnItemHide?.Invoke(partState);
                            
                        }
                        
                    }
                                    
                }
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    if(PartToolsManager.s_SelectionController._SelectedPartsIds.Count != 0)
                    {
                       AnatomyModuleManager.Instance.FeatureMappingManager.HideFeatureMapsOnIsolate(PartToolsManager.s_SelectionController._SelectedPartsIds);
                    }
                    
                }

                if (selectedPart != null)
                {
                    // The part id is the first nine characters of the GameObject name, for example
                    // "P00012345_L" gives "P00012345". A shorter name throws, and the id must be a
                    // key of _SpawnedParts.
                    string selectedpartid = selectedPart.name.Substring(0, 9);
                    if (!AnatomyDataManager.Instance._SpawnedParts[selectedpartid]._PartStateData._IsFeatureMap)
                    {
                        selectedPart.GetComponent<IFocusable>().ToggleFocus(true);
                    }else
                    {
                        AnatomyModuleManager.Instance.FeatureMappingManager.ToggleFocusFeature(true, selectedpartid);
                    }                   
                }

            }
            else
            {
                if (!AppManager.Instance._IsVR)
                {
                    AnatomyModuleManager.Instance.ApplyModelHolderAndCameraPos();
                }

                if (SelectionController.s_MultiSelectionEnabled)
                {

                    // A part with a feature-map entry is shown through FeatureMappingManager and
                    // always notified, whatever its active state. Any other part is reinitialised
                    // and notified only if its GameObject is inactive.
                    foreach (PartState partState in AnatomyDataManager.Instance._SpawnedParts.Values)
                    {
                        if(AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.Count != 0)
                        {
                            if(AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(partState._PartStateData._Id))
                            {
                                AnatomyModuleManager.Instance.FeatureMappingManager.ShowObjectWithFeatureMap(partState._PartStateData._Id);
                                OnItemUnHide?.Invoke(partState);
                            }else if(!partState._PartGameObject.activeSelf)
                            {
                                partState.Reinitialize();
                                OnItemUnHide?.Invoke(partState);
                            }
                        }else if(!partState._PartGameObject.activeSelf)
                        {
                            partState.Reinitialize();
                            OnItemUnHide?.Invoke(partState);
                        }
                    }
                }
                else 
                {
                    // Uses the same restore rule as the multi-selection branch.
                    foreach (PartState partState in AnatomyDataManager.Instance._SpawnedParts.Values)
                    {
                        if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.Count != 0)
                        {
                            if (AnatomyModuleManager.Instance.FeatureMappingManager.featureMapObjects.ContainsKey(partState._PartStateData._Id))
                            {
                                AnatomyModuleManager.Instance.FeatureMappingManager.ShowObjectWithFeatureMap(partState._PartStateData._Id);
                                OnItemUnHide?.Invoke(partState);
                            }
                            else if (!partState._PartGameObject.activeSelf)
                            {
                                partState.Reinitialize();
                                OnItemUnHide?.Invoke(partState);
                            }
                        }
                        else if (!partState._PartGameObject.activeSelf)
                        {
                            partState.Reinitialize();
                            OnItemUnHide?.Invoke(partState);
                        }
                    }
                }   
            }  
        }  
    }
}
