using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Handles the UI generation and logic for all Anatomy data hierarchy and features/functionalities for the Anatomy Hierarchy within the app
    /// </summary>
    public class AnatomyDataUIManager : Scheduling.Coroutines.IFeature
    {
        static AnatomyDataUIManager _instance = null;
        public GameObject parent;
        /// <summary>
        /// Lazily creates the single instance on first access. After DestroyFeature clears
        /// _instance, the next access builds a fresh manager with empty lists.
        /// </summary>
        public static AnatomyDataUIManager Instance { get { if (_instance == null) { _instance = new AnatomyDataUIManager(); } return _instance; } }

        #region Menu variables

        public List<UIInfoBase> _SelectedObjectDataButtonsList = new(); //list of all buttons for showing the selected object, hierarchy structure
        public List<GameObject> _SelectedObjectDataHolderList = new(); //list of all columns for showing the selected object, hierarchy structure

        #endregion

        private AnatomyDataUIManager() { }

        /// <summary>
        /// Feature initialization
        /// </summary>
        /// <param name="onComplete"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // The hierarchy callbacks are hooked up only outside VR. In VR, AnatomyDataManager's
            // delegates are left as they are.
            if (!AppManager.Instance._IsVR)
            {
                AnatomyDataManager.Instance.DeleteAnatomyHierarchyButtons = ClearAnatomyButtonsHierarchyList;
                AnatomyDataManager.Instance._CreateAnatomyHierarchyButtons = SetAnatomyButtons;
                AnatomyDataManager.Instance.DeleteHierarchyDataParts = ClearSelectedObjectChildButtons;
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Create Anatomy hierarchy data buttons
        /// </summary>
        /// <param name="dataNamesList"></param>
        public void SetAnatomyButtons(List<string> dataNamesList)
        {

            IEnumerator coroutine = CreateAnatomyHierarchyButtons(dataNamesList);
            Scheduling.Coroutines.CoroutineInvoker.Instance.StartCoroutine(coroutine);
        }
        /// <summary>
        /// Create and Generate the Anatomy hierarchy data buttons
        /// </summary>
        /// <param name="dataIdsList"></param>
        /// <returns></returns>
        public IEnumerator CreateAnatomyHierarchyButtons(List<string> dataIdsList)
        {
            // The first child of the holder is cloned as the template for each column. Passing
            // false to SetParent keeps the template's local layout values under the new parent.
            parent = UnityEngine.Object.Instantiate(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._SelectedObjectDataHolder0.transform.GetChild(0).gameObject);
            parent.gameObject.SetActive(true);


            parent.transform.SetParent(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._SelectedObjectDataHolder0.transform, false);
            _SelectedObjectDataHolderList.Add(parent);

            for (int i = 0; i < dataIdsList.Count; i++)
            {
                // A new column starts once the current one is wider than a third of the canvas.
                // For example, with a canvas width of 1200, a column wider than 400 triggers a new
                // one. The check runs before the button is added, so a column can go past that
                // limit by one button.
                if (parent.transform.GetComponent<RectTransform>().sizeDelta.x > AnatomyModuleManager.Instance.ModelUIManager._CanvasWidth / 3)
                {
                    parent = UnityEngine.Object.Instantiate(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._SelectedObjectDataHolder0.transform.GetChild(0).gameObject);
                    parent.transform.SetParent(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._SelectedObjectDataHolder0.transform, false);
                    parent.gameObject.SetActive(true);

                    _SelectedObjectDataHolderList.Add(parent);
                }

                string dataId = dataIdsList[i];
                // The id must be at least 9 characters long. Characters 1 to 8 form the key, and a
                // key that is not in DataIdChildrenDict throws.
                string dataName = AnatomyDataManager.Instance.DataIdChildrenDict[dataId.Substring(1, 8)].dataname;
                // dataName is a per-iteration local, so each button's click handler uses the name
                // of its own entry.
                AppUIManager.Instance.CreateAnatomyButton(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._AnatomyButton, parent.transform, dataIdsList[i], () =>
                {

                    ClearSelectedObjectChildButtons();

                    AnatomyModuleManager.Instance.FeatureMappingManager.DeleteAllFeatureMaps();

                    AnatomyDataManager.Instance.DisplaySelectedGroupNames(dataName, out var featureMapItemNames, out var featureMapItemIDs);


                }, (AnatomyButtonInfo anatomybuttoninfo) =>
                {

                    _SelectedObjectDataButtonsList.Add(anatomybuttoninfo);
                    // In a shared room the breadcrumb buttons are read-only.
                    anatomybuttoninfo._Button.interactable = !NetworkManager.Instance.CheckIfRoom();
                },num:i);
                // This forces the layout to update so the next iteration's sizeDelta check sees
                // the button just added. Without it, the column width would stay stale until the
                // end of the frame.
                Canvas.ForceUpdateCanvases();
            }

            // The last entry is styled as the current selection and cannot be clicked. If the list
            // is empty, index is -1 and the cast below throws.
            int index = _SelectedObjectDataButtonsList.Count - 1;

            ((AnatomyButtonInfo)_SelectedObjectDataButtonsList[index])._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;

            ((AnatomyButtonInfo)_SelectedObjectDataButtonsList[index])._Button.interactable = false;

            yield return null;
        }

        

        /// <summary>
        /// Dictionary of all multiselected anatomy elements
        /// </summary>
        public Dictionary<string, UIInfoBase> _MultiselectButtonsList
        {
            get { return _MultiselectButtons; }
        }

        private Dictionary<string, UIInfoBase> _MultiselectButtons = new(); //multiselectbuttons stored /// [partId, ItemToggle or PartLabel]

        /// <summary>
        /// Create the multi-select button
        /// </summary>
        /// <param name="partId"></param>
        public void CreateMultiSelectButton(string partId)
        {
            if (_MultiselectButtons.ContainsKey(partId))
                return;

            // Sub-parts never get a multi-select button.
            if (AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey(partId))
                return;
            
            System.Collections.Generic.Dictionary<string, ChildrenDataIdsList> dataIdsList = AnatomyDataManager.Instance.DataIdChildrenDict;
            string partKey = partId;
            // Unlike the hierarchy buttons, this key drops only the first character and keeps the
            // rest.
            string dataName = dataIdsList.GetValueOrDefault(partKey.Substring(1, partKey.Length - 1)).dataname;
            // The toggle callback works on this GameObject, captured once when the button is
            // created.
            GameObject partInstance = AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault(partId)._PartGameObject;

            //ItemToggle or PartLabel
            GameObject button = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, PartToolsUIManager.s_Instance.PartToolsPanel.MultiselectContent.transform, partId,
                (bool value) => //No checkbox to act on currently, using toggle to call focus function, shortens anchor to line rendering
                {
                    if (value)
                    {
                        if (partInstance.GetComponent<IFocusable>() != null)
                        {
                            // Feature-map parts are focused through FeatureMappingManager, not
                            // through their own IFocusable.
                            if (!AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFeatureMap)
                            {
                                partInstance.GetComponent<IFocusable>().ToggleFocus(true);
                            }
                            else
                            {
                                AnatomyModuleManager.Instance.FeatureMappingManager.ToggleFocusFeature(true, partId);
                            }

                        }
                        //Due to issues with the buttons pop up on the non focus, remove upon selection
                        if (!AppManager.Instance._IsVR)
                        {
                            ModelUIManager.s_Instance._Referencies._ButtonHoverCircle.enabled = false;
                        }

                        // This expects the line renderer registered below and the button added to
                        // _MultiselectButtons in the created callback. Both are looked up by
                        // partId when the toggle fires.
                        PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId].GetComponent<SetTargetOnMultiSelection>().partToFocus = partId; //Pass the part to the focus button for toggle on and off
                        PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId].GetComponent<SetTargetOnMultiSelection>().buttonToFocus = _MultiselectButtons[partId].gameObject; //Pass on button for position
                        if (!AppManager.Instance._IsVR)
                        {
                            // Desktop draws lines to the object, phone uses the mobile target
                            // display, and VR does neither.
                            if (!AppManager.Instance._IsPhone)
                            {
                                PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId].GetComponent<SetTargetOnMultiSelection>().SetLinesOnObject();
                            }
                            else
                            {
                                PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId].GetComponent<SetTargetOnMultiSelection>().DisplayTargetMobile();
                            }
                        }
                    }
                    else
                    {
                        // Turning the toggle off only hides the guide line and does not unfocus
                        // the part.
                        PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId].SetActive(false);
                    }

                    // Message 6300 is sent on every toggle change, both on and off, with a fresh
                    // state order.
                    if (!NetworkManager.Instance.CheckNet(false)) return;
                    Dictionary<string, object> dataToSend = new Dictionary<string, object>
                    {
                        { "PartId", partId },
                        { "Order", NetworkManager.IncStateCounter() }, // Always include the IncStateCounter
                    };
                    NetworkManager.OnModeAction?.Invoke(6300, dataToSend, null);

                },
                AppManager.Instance._IsPhone ? 60 : 17, //Width of both the aggregate frame (if featuring aggregate buttons) and on the toggle itself
                PartToolsUIManager.s_Instance.PartToolsPanel._MultiselectionButton.GetComponent<RectTransform>(),
                (ItemToggleInfo toggleInfo) => { toggleInfo.gameObject.SetActive(false); toggleInfo._LabelText.alignment = TextAnchor.MiddleCenter; _MultiselectButtons.Add(partId, toggleInfo); });

            //Line Renderers to accommodate the visual line renderer
            GameObject lineRendererPositionLeft = UnityEngine.Object.Instantiate(PartToolsUIManager.s_Instance.PartToolsPanel._LineRendererPosLeft);
            // The left and right anchor objects are children of the button, so the guide line
            // endpoints follow the button's position.
            lineRendererPositionLeft.transform.SetParent(button.transform, false);
            lineRendererPositionLeft.SetActive(true);

            GameObject lineRendererPositionRight = UnityEngine.Object.Instantiate(PartToolsUIManager.s_Instance.PartToolsPanel._LineRendererPosRight);
            lineRendererPositionRight.transform.SetParent(button.transform, false);
            lineRendererPositionRight.SetActive(true);

            GameObject lineRenderer = UnityEngine.Object.Instantiate(PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectionLineRenderer);
            // The line renderer is parented to the right anchor and stays hidden until the toggle
            // is turned on.
            lineRenderer.transform.SetParent(lineRendererPositionRight.transform, false);
            lineRenderer.SetActive(false);

            PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers.Add(partId, lineRenderer);

            //Send to the renderer its respective left and right position for target
            lineRenderer.GetComponent<SetTargetOnMultiSelection>()._LineRendererLeft = lineRendererPositionLeft;
            lineRenderer.GetComponent<SetTargetOnMultiSelection>()._LineRendererRight = lineRendererPositionRight;

            button.SetActive(true);

            if (!NetworkManager.Instance.CheckNet(false)) return;
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "PartId", partId },
                { "Order", NetworkManager.IncStateCounter() }, // Always include the IncStateCounter
            };
            // Message 6200 tells other users in the session that this part was added to the
            // multi-select list.
            NetworkManager.OnModeAction?.Invoke(6200, data, null);

        }


        /// <summary>
        /// Destroy multi-select button
        /// </summary>
        /// <param name="partId"></param>
        public void DestroyMultiselectButton(string partId)
        {
            if (!_MultiselectButtons.Keys.Contains(partId))
                return;

            GameObject multiButtonToDestroy = _MultiselectButtons.GetValueOrDefault(partId).gameObject;
            // The entry is removed from the dictionary first, and Destroy takes effect later in
            // the frame. This keeps lookups from finding an object that is being destroyed.
            _MultiselectButtons.Remove(partId);
            UnityEngine.Object.Destroy(multiButtonToDestroy);

            //Destroy the multiselection line renderer on the info panel
            GameObject lineRendererMultiSelection = PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers[partId];
            PartToolsUIManager.s_Instance.PartToolsPanel._MultiSelectLineRenderers.Remove(partId);
            UnityEngine.Object.Destroy(lineRendererMultiSelection);
        }

        /// <summary>
        /// Clear the Anatomy Data Hierarchy buttons
        /// </summary>
        public void ClearAnatomyButtonsHierarchyList()
        {
            // Buttons are destroyed before the columns that contain them. Clearing both lists
            // means the next build starts from index 0.
            foreach (UIInfoBase item in _SelectedObjectDataButtonsList)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }

            _SelectedObjectDataButtonsList.Clear();

            foreach (GameObject item in _SelectedObjectDataHolderList) //destroying columns
            {
                UnityEngine.Object.Destroy(item);
            }
            _SelectedObjectDataHolderList.Clear();
        }

        /// <summary>
        /// Clear the anatomy selected object, child buttons
        /// </summary>
        public void ClearSelectedObjectChildButtons()
        {
            // Destroy is deferred, so the list is not changed while it is iterated. Clear then
            // empties it.
            foreach (UIInfoBase item in PartToolsUIManager.s_Instance.PartToolsPanel._SubFeatureMapTogglesList) // need to delete these once cleared everything
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }

            PartToolsUIManager.s_Instance.PartToolsPanel._SubFeatureMapTogglesList.Clear();

            PartToolsUIManager.s_Instance.PartToolsPanel._SelectedPrimaryLanguageName.text = "";
        }

        /// <summary>
        /// Delete/Destroy this feature
        /// </summary>
        /// <param name="onComplete"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // The delegates are cleared so AnatomyDataManager no longer calls into this instance.
            AnatomyDataManager.Instance.DeleteAnatomyHierarchyButtons = null;

            AnatomyDataManager.Instance._CreateAnatomyHierarchyButtons = null;

            AnatomyDataManager.Instance.DeleteHierarchyDataParts = null;

            _instance = null; //Lastly, we must destroy the instance AFTER its functionality has been called, otherwise its instance will be destroyed right after its called and skip the logic!

            yield return null;
        }


        /// <summary>
        /// Multi-select button press listener 
        /// </summary>
        /// <param name="PartId"></param>
        public void MultiSelectButtonListener(string PartId)
        {

            // Parts without an IFocusable are skipped by the null-conditional call.
            AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault(PartId)._PartGameObject.GetComponent<IFocusable>()?.ToggleFocus(true);
            ModelUIManager.s_Instance._Referencies._ButtonHoverCircle.enabled = false;

        }
    }
}
