/*
 * Makes an anatomy part that can be selected, hovered and focused but not grabbed. Selection turns
 * on a renderer highlight, shows the label, tells the selection controller and the pivot listener,
 * opens the matching part tools panel and broadcasts the choice. Focus makes the part the rotation
 * pivot and moves the camera so the part, or the whole multi-selection, fills the view. Initialize
 * must run before selection, because it sets up the renderer and property block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class BonePartSelectableOnlyDemo : MonoBehaviour, ISelectable, IHoverable, IFocusable
    {
        public bool _IsSubPart;

        public GameObject Label { get; set; }

        public bool _IsSelected { get; private set; }
        public bool _IsHovered { get; private set; }
        public bool _IsFocused { get; private set; }
        public string _Id => _id;

        private PartState _partState;
        private string _id;
        private MaterialPropertyBlock _materialPropertyBlock;
        private Renderer _renderer;

        public Action<Transform> OnSelectNotifyPivot { get; set; }
        public Action<Transform> OnDeSelectNotifyPivot { get; set; }



        #region Selectable
        /// <summary>
        /// Unlike the grabbable part, no starting pose is recorded here, since this part is never
        /// moved.
        /// </summary>
        public void Initialize(string id, PartState partState)
        {
            _partState = partState;
            _id = id;

            _materialPropertyBlock = new MaterialPropertyBlock();
            _renderer = GetComponent<Renderer>();
        }

        public void NotifyPivot(bool selected)
        {
            if (selected)
                OnSelectNotifyPivot?.Invoke(transform);
            else
                OnDeSelectNotifyPivot?.Invoke(transform);
        }

        /// <summary>
        /// Selection is ignored in topographic check mode and in diagram model mode. Sub parts are
        /// also ignored while multi-selection is on.
        /// </summary>
        public void OnSelect()
        {
            //Ignore if topographic mode is on
            if (AnatomyModuleManager.Instance.CheckMode == CheckModes.Topographic)
                return;
            //Ignore if diagram
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Diagram)
                return;
            //Ignore if its subpart
            if (SelectionController.s_MultiSelectionEnabled && _IsSubPart)
                return;

            if (Label)
                Label.SetActive(true);

            _IsSelected = true;

            if(SelectionController.s_MultiSelectionEnabled)
                AnatomyDataUIManager.Instance.CreateMultiSelectButton(_id);

            PartToolsManager.s_SelectionController.SelectPart(_id);

            _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 1);
            _renderer.SetPropertyBlock(_materialPropertyBlock);

            AnatomyModuleManager.Instance._OnSelectionData?.Invoke();
            AnatomyModuleManager.Instance._OnSelectionChangePartTool?.Invoke();

            // The pivot listener is told directly on select, in addition to the public
            // NotifyPivot.
            OnSelectNotifyPivot?.Invoke(transform);
            UpdatePartToolsUI();



            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }

            var data = new Dictionary<string, object>()
            {
                { "SelectItem", _Id },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(900, data);
        }

        /// <summary>
        /// Uses the id held by the selection controller, not this part's id. A known part opens
        /// with its system id when a feature map exists for it; sub parts and spawned microscopic
        /// parts open with the second flag set.
        /// </summary>
        private void UpdatePartToolsUI()
        {
            if (AnatomyDataManager.Instance._PartInfos.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
            {
                var id = AnatomyDataManager.Instance._PartInfos[PartToolsManager.s_SelectionController._SelectedPartId]._SystemId;
                if (AnatomyModuleManager.Instance.FeatureMappingManager._FeatureMapDictionaries.ContainsKey(id))
                    AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.OpenPartToolsPanel(true, false, id);
                else
                    AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.OpenPartToolsPanel(false, false, "");
            }
            else if (AnatomyDataManager.Instance._SubPartInfos.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
            {
                AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.OpenPartToolsPanel(false, true, "");
            }
            else if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey(PartToolsManager.s_SelectionController._SelectedPartId))
            {
                AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.OpenPartToolsPanel(false, true, "");
            }

            if (SelectionController.s_MultiSelectionEnabled)
                AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.UpdateFeatureMapUI();
        }

        /// <summary>
        /// Turning focus on makes this part the rotation centre and moves the camera. Turning it
        /// off gives the centre back to the interaction controller's own transform but leaves the
        /// camera where it is. Either change is broadcast under action code 7000 when the network
        /// check passes.
        /// </summary>
        public void ToggleFocus(bool value)
        {
            //diagram mode dos not work with Focus.If need this remove if section
            if (AnatomyModuleManager.Instance.ModelMode == ModelModes.Diagram)
                return;

            if (value)
            {
                _IsFocused = true;
                ModelTransformInteractionControllerPC.s_HasFocusedPart = true;
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetTransformToRotateAround(transform);
                CameraController.s_Instance.SetCameraPosition(CalculateCameraFocusPosition());
            }
            else
            {
                ModelTransformInteractionControllerPC.s_HasFocusedPart = false;
                AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.SetTransformToRotateAround(AnatomyModuleManager.Instance.ModelTransformInteractionControllerNonVrBase.transform);
                _IsFocused = false;
            }

            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }

            var data = new Dictionary<string, object>()
            {
                { "PartID", _Id },
                { "Status", value },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(7000, data);
        }

        /// <summary>
        /// The distance grows with the largest extent and shrinks as tHeight grows with the field
        /// of view. The camera is placed that far back along its own forward direction from the
        /// bounds centre, so its view direction is kept.
        /// </summary>
        private Vector3 CalculateCameraFocusPosition()
        {
            if (!SelectionController.s_MultiSelectionEnabled)
            {
                var collider = GetComponent<Collider>();
                float minDistance = 2;
                // A single part uses its full collider size. With tHeight 1 and a largest size of
                // 0.4, distance = 2 × 0.4 / 1 + 0.5 × 0.4 = 1.0.
                Vector3 maxBounds = collider.bounds.max - collider.bounds.min;
                float maxBoundsFloat = Mathf.Max(maxBounds.x, maxBounds.y, maxBounds.z);
                float tHeight = 2 * Mathf.Tan(0.00872664625f * CameraController.s_Instance._CameraRef.fieldOfView);
                float distance = minDistance * maxBoundsFloat / tHeight;
                distance += 0.5f * maxBoundsFloat;
                return collider.bounds.center - distance * (CameraController.s_Instance._CameraRef.transform.forward);
            }
            else
            {
                float minDistance = 2;
                Vector3 maxBounds = new Vector3();
                Collider collider = null;
                int counter = 0;
                // The bounds start as a zero-size box at the model holder and are replaced by the
                // first selected part's bounds, so only the parts are framed.
                var bounds = new Bounds(AnatomyModuleManager.Instance._ModelHolder.transform.position, Vector3.zero);


                foreach (var obj in PartToolsManager.s_SelectionController._SelectedGameObjects)
                {
                    collider = obj.GetComponent<Collider>();
                    if (counter == 0)
                        bounds = collider.bounds;
                    else
                        bounds.Encapsulate(collider.bounds);
                    counter++;
                }
                // Multi-selection uses half the box size (max minus centre) with 0.99 padding.
                // With no selected objects the box stays empty at the model holder, so the
                // distance is 0 and the camera goes to the holder's position.
                maxBounds = bounds.max - bounds.center;

                float maxBoundsFloat = Mathf.Max( maxBounds.x, maxBounds.y, maxBounds.z);
                var fov = CameraController.s_Instance._CameraRef.fieldOfView;
                float tHeight = 2 * Mathf.Tan(0.00872664625f * fov);
                float distance = minDistance * maxBoundsFloat / tHeight;

                distance += 0.99f * maxBoundsFloat;
                return bounds.center - distance * (CameraController.s_Instance._CameraRef.transform.forward);
            }
        }




        /// <summary>
        /// With multi-selection off, only a forced call deselects. Here the selection controller is
        /// told before the flag is cleared.
        /// </summary>
        public void OnDeselect(bool forceDeselect = false)
        {
            if (!SelectionController.s_MultiSelectionEnabled && !forceDeselect)
            {
                Tester.Log("Deselect returned without Deselecting because Multiselection is off, If you want to force Deselection set forceDeselect to true. ie OnDeselect(true)");
                return;
            }
            
            if (SelectionController.s_MultiSelectionEnabled)
                AnatomyDataUIManager.Instance.DestroyMultiselectButton(_id);

            if (Label)
                Label.SetActive(false);

            _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 0);
            _renderer.SetPropertyBlock(_materialPropertyBlock);

            PartToolsManager.s_SelectionController.DeselectPart(_id);

            _IsSelected = false;
        }

        public void WhileSelected()
        {
        }
        #endregion Selectable

        #region Hover
        public void WhileHovered()
        {
        }
        /// <summary>
        /// The label is shown on hover only for an unselected part, so OnHoverEnd leaves a selected
        /// part's label visible.
        /// </summary>
        public void OnHover(bool isRPC = false)
        {
            _IsHovered = true;

            if (!_IsSelected)
                if (Label)
                    Label.SetActive(true);

        }

        public void OnHoverEnd()
        {
            _IsHovered = false;

            if (!_IsSelected)
                if (Label)
                    Label.SetActive(false);

        }

        #endregion Hover
    }


}
