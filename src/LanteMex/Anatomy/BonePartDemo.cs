/*
 * Makes an anatomy bone part that can be grabbed, selected and hovered, and keeps its pose, label,
 * highlight and network peers in step. Initialize records the starting pose and the callbacks the
 * owner uses to make labels and decide grabs. While grabbed, the part is parented to the
 * controller and its world pose is broadcast every 0.05 s. On release it either animates back to
 * the starting pose or keeps its new place and gets a label. PartMoveListener applies poses from
 * peers, and selection drives the highlight, the label panel and the part tools panel.
 */
using LanteMex.Anatomy;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class BonePartDemo : MonoBehaviour, IGrabbable, ISelectable, IHoverable
    {
        /// <summary>
        /// Setting the label also caches its LabelPanel, which selection and hover use to show or
        /// hide the panel.
        /// </summary>
        public GameObject Label
        {
            get => _label;
            set
            {
                _label = value;
                _labelPanel = value.GetComponent<LabelPanel>();
            }
        }

        public bool _IsGrabed { get; private set; }
        public bool _IsSelected { get; private set; }
        public bool _IsHovered { get; private set; }
        public string _Id => _id;

        /// <summary>
        /// Captured in Awake and restored on release, so the part returns to its hierarchy after
        /// riding on a controller.
        /// </summary>
        private Transform _grabbingController;
        private Vector3 _startingLocalPosition;
        private Transform _parentTransform;
        private GameObject _label;
        private LabelPanel _labelPanel;
        private Quaternion _startingLocalRotation;
        private PartState _partState;
        private string _id;
        /// <summary>
        /// Set when a release leaves the part away from its start. While it is set, deselecting
        /// keeps the label and hovering does not fire the hover-enter callback.
        /// </summary>
        private bool _HasGrabLabel;
        public bool _IsSubPart;
        private MaterialPropertyBlock _materialPropertyBlock;
        private Renderer _renderer;
        public Action<Transform> OnSelectNotifyPivot { get; set; }
        public Action<Transform> OnDeSelectNotifyPivot { get; set; }

        private Action<string, Transform> onHoverEnter;
        private Action onHoverExit;
        private Func<string, bool> CanGrab;
        private Action<string> OnGrabbed;
        private Action<string> OnReleased;
        private Action<string, Transform> createLabel;
        private Action<string> destroyLabel;
        private void Awake()
        {
            _parentTransform = transform.parent;
        }

        #region State
        /// <summary>
        /// With a part state, the starting pose comes from the saved part info; without one, the
        /// current local pose becomes the starting pose. The property block and renderer are set up
        /// here, so selection highlighting needs this to run first.
        /// </summary>
        public void Initialize(string id, PartState partState)
        {
            if (partState != null)
            {
                _partState = partState;
                _startingLocalPosition = _partState._PartInfo._LocalPosition;
                _startingLocalRotation = Quaternion.Euler(_partState._PartInfo._LocalRotation);
            }
            else
            {
                Tester.Log("null");
                _startingLocalPosition = transform.localPosition;
                _startingLocalRotation = transform.localRotation;
            }

            _id = id;

            _materialPropertyBlock = new MaterialPropertyBlock();
            _renderer = GetComponent<Renderer>();
        }

        public void Initialize(
            string id,
            PartState partState,
            Action<string, Transform> onHoverEnter,
            Action onHoverExit,
            Action<string, Transform> createLabel,
            Action<string> destroyLabel,
            Func<string, bool> CanGrabPart,
            Action<string> OnPartGrab,
            Action<string> OnPartRelease
            )
        {
            Initialize(id, partState);
            this.onHoverEnter = onHoverEnter;
            this.onHoverExit = onHoverExit;
            this.createLabel = createLabel;
            this.destroyLabel = destroyLabel;
            CanGrab = CanGrabPart;
            OnGrabbed = OnPartGrab;
            OnReleased = OnPartRelease;

            // A part whose saved state says it was moved away from its start gets its label at
            // once, unless it is a sub part.
            if (partState != null)
                if (!_partState._PartStateData._isAtStartingPosition && !_IsSubPart && createLabel != null)
                    createLabel(_id, transform);
        }

        public void NotifyPivot(bool selected)
        {
            if (selected)
                OnSelectNotifyPivot?.Invoke(transform);
            else
                OnDeSelectNotifyPivot?.Invoke(transform);
        }

        /// <summary>
        /// Holds the running position animation so OnGrab can stop it. The animation runs on the
        /// shared CoroutineInvoker, not on this component.
        /// </summary>
        private IEnumerator _lerpPositionHolder;
        /// <summary>
        /// Interpolates by elapsed time over duration: with duration 0.5, after 0.25 s the part is
        /// halfway. The last frame's fraction is below 1, so the final line sets the exact target.
        /// If the part's transform can no longer be read, the exception ends the animation after
        /// logging.
        /// </summary>
        private IEnumerator LerpPosition(Vector3 targetPosition, float duration)
        {
            float time = 0;
            Vector3 startPosition = transform.localPosition;
            while (time < duration)
            {
                try
                {
                    transform.localPosition = Vector3.Lerp(startPosition, targetPosition, time / duration);
                }
                catch
                {
                    Tester.Log("Transform is null");
                    yield break;
                }
                time += Time.deltaTime;
                yield return null;
            }

            transform.localPosition = targetPosition;
        }
        private IEnumerator _lerpRotationHolder;
        private IEnumerator LerpRotation(Quaternion endValue, float duration)
        {
            float time = 0;
            Quaternion startValue = transform.localRotation;

            while (time < duration)
            {
                try
                {
                    transform.localRotation = Quaternion.Lerp(startValue, endValue, time / duration);
                }
                catch
                {
                    Tester.Log("Transform is null");
                    yield break;
                }
                time += Time.deltaTime;
                yield return null;
            }

            transform.localRotation = endValue;
        }

        #endregion State

        #region Grabbable
        /// <summary>
        /// Order matters: sub parts, a failed network check and a CanGrab veto all return before
        /// any state changes. Running reset animations are stopped so they do not fight the
        /// controller. Parenting to the controller makes the part follow the hand.
        /// </summary>
        public void OnGrab(Transform controller)
        {
            if (_IsSubPart)
            {
                return;
            }
            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }
            if (!CanGrab(_Id))
            { 
                return; 
            }
            string userID = PhotonNetwork.inRoom ? PhotonNetwork.player.UserId : "User";
            
            OnGrabbed?.Invoke(_Id);
            OnNetworkGrab(userID, true);

            if (_lerpPositionHolder != null)
            {
                LanteMex.Scheduling.Coroutines.CoroutineInvoker.Instance.StopCoroutine(_lerpPositionHolder);
            }
            if (_lerpRotationHolder != null)
            {
                LanteMex.Scheduling.Coroutines.CoroutineInvoker.Instance.StopCoroutine(_lerpRotationHolder);
            }
        
            _IsGrabed = true;

            _grabbingController = controller;
            transform.parent = _grabbingController;

            if (_partState != null)
                _partState._PartStateData._isAtStartingPosition = false;

            // Starts the pose broadcast 20 times per second. OnGrabRelease cancels it.
            InvokeRepeating("PartNetMoveSync", 0.05f, 0.05f);
        }

        public void OnGrabRelease()
        {
            
            // Unity's overloaded equality treats a destroyed component as null, so a release that
            // arrives after destruction does nothing.
            if (this == null)
            {
                return;
            }
            Tester.Log("Released", gameObject);
            if (_IsSubPart)
            {
                return;
            }
            string userID = PhotonNetwork.inRoom ? PhotonNetwork.player.UserId : "User";
            OnNetworkGrab(userID, false);
            OnReleased?.Invoke(_Id);

            _IsGrabed = false;

            _grabbingController = null;

            transform.parent = _parentTransform;

            // The distance is measured in local space after reparenting. With local scale (1,1,1)
            // the threshold is 0.05 × 1.732 ≈ 0.087, so a part left 0.05 from its start snaps
            // back, while one left 0.2 away stays, saves its pose and gets a label.
            if (Vector3.Distance(_startingLocalPosition, transform.localPosition) < 0.05f * transform.localScale.magnitude)
            {
                ResetPartTransfrom();

                if (!_IsSubPart)
                {
                    if (!_IsSelected)
                        destroyLabel?.Invoke(_id);
                }
            }
            else
            {
                if (!_IsSubPart)
                {
                    _HasGrabLabel = true;
                    createLabel?.Invoke(_id, transform);
                }

                if (_partState != null)
                    _partState.SetPartTransform(transform);
            }
            // The repeating broadcast stops first. One last sync is then sent, with isGrabbed now
            // false, but only when the network check passes.
            CancelInvoke("PartNetMoveSync");
            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }

            PartNetMoveSync();

        }

        /// <summary>
        /// Both animations take 0.5 s and are kept in the holders so a later grab can stop them.
        /// The label is kept while the part is selected.
        /// </summary>
        public void ResetPartTransfrom()
        {
            LanteMex.Scheduling.Coroutines.CoroutineInvoker.Instance.StartCoroutine(_lerpPositionHolder = LerpPosition(_startingLocalPosition, 0.5f));
            LanteMex.Scheduling.Coroutines.CoroutineInvoker.Instance.StartCoroutine(_lerpRotationHolder = LerpRotation(_startingLocalRotation, 0.5f));
            _partState?.ResetPartTransform();

            _HasGrabLabel = false;

            if (_partState != null)
                _partState._PartStateData._isAtStartingPosition = true;

            if (!_IsSelected && !_IsSubPart)
            {
                destroyLabel?.Invoke(_id);
            }
        }

        #endregion Grabbable

        #region Selectable
        /// <summary>
        /// Highlighting writes _EnableHighlight through a property block on this renderer only. It
        /// reads the block first so other per-renderer values are kept.
        /// </summary>
        public void OnSelect()
        {
            //Ignore if topographic mode is on
            if (AnatomyModuleManager.Instance.CheckMode == CheckModes.Topographic)
                return;

            //Ignore if its subpart
            if (SelectionController.s_MultiSelectionEnabled && _IsSubPart)
                return;

            if (Label)
                _labelPanel.SetPanelActive(true);

            _IsSelected = true;

            if (!_IsSubPart)
                createLabel?.Invoke(_id, transform);

            if (SelectionController.s_MultiSelectionEnabled)
                AnatomyDataUIManager.Instance.CreateMultiSelectButton(_id);

            PartToolsManager.s_SelectionController.SelectPart(_id);

            _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 1);
            _renderer.SetPropertyBlock(_materialPropertyBlock);

            AnatomyModuleManager.Instance._OnSelectionData?.Invoke();
            AnatomyModuleManager.Instance._OnSelectionChangePartTool?.Invoke();




            // The panel is chosen from the id the selection controller holds after SelectPart. A
            // known part opens with its system id when a feature map exists for it. Sub parts and
            // spawned microscopic parts open with the second flag set.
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

            if(SelectionController.s_MultiSelectionEnabled)
                AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.UpdateFeatureMapUI();

            if (!NetworkManager.Instance.CheckNet(false))
            {
                return;
            }

            // Peers receive the selected id and a new state counter value under action code 900.
            var data = new Dictionary<string, object>()
            {
                { "SelectItem", PartToolsManager.s_SelectionController._SelectedPartId },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(900, data);
        }

        /// <summary>
        /// With multi-selection off, only a forced call deselects; otherwise the call logs and
        /// returns.
        /// </summary>
        public void OnDeselect(bool forceDeselect = false)
        {
            if(!SelectionController.s_MultiSelectionEnabled && !forceDeselect)
            {
                Tester.Log("Deselect returned without Deselecting because Multiselection is off, If you want to force Deselection set forceDeselect to true. i.e. OnDeselect(true)");
                return;
            }    

            if (SelectionController.s_MultiSelectionEnabled)
                AnatomyDataUIManager.Instance.DestroyMultiselectButton(_id);

            if (Label)
                _labelPanel.SetPanelActive(false);

            _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 0);
            _renderer.SetPropertyBlock(_materialPropertyBlock);

            _IsSelected = false;

            // A part that was released away from its start keeps its label after deselection.
            if (!_IsSubPart && !_HasGrabLabel)
            {
                Tester.PrintString("IsGrabbed false (selection)");
                destroyLabel?.Invoke(_id);
            }

            PartToolsManager.s_SelectionController.DeselectPart(_id);
        }

        public void WhileSelected()
        {
        }
        #endregion Selectable

        #region Hover

        public void WhileGrabbed()
        {
        }

        public void WhileHovered()
        {
        }

        /// <summary>
        /// The label panel is shown only when the part is not selected, so hover end cannot hide a
        /// selected part's panel. The hover-enter callback fires only when the part is unselected,
        /// has no grab label, and is either without a part state or at its starting position.
        /// </summary>
        public void OnHover(bool isRPC = false)
        {
            _IsHovered = true;

            if (!_IsSelected)
                if (Label)
                    _labelPanel.SetPanelActive(true);

            if (_partState != null)
            {
                if (_partState._PartStateData._isAtStartingPosition)
                {
                    if (!_IsSelected && !_HasGrabLabel)
                        onHoverEnter?.Invoke(_id, transform);
                }
                    
            }
            else
            {
                if (!_IsSelected && !_HasGrabLabel)
                    onHoverEnter?.Invoke(_id, transform);
            }

        }

        public void OnHoverEnd()
        {
            _IsHovered = false;

            if (!_IsSelected)
                if (Label)
                    _labelPanel.SetPanelActive(false);

            onHoverExit?.Invoke();

        }

        #endregion Hover

        #region Networking
        /// <summary>
        /// Sends nothing unless the network check passes and the client is in a Photon room.
        /// </summary>
        private void OnNetworkGrab(string userID, bool isGrabbed)
        {
            if (!NetworkManager.Instance.CheckNet(false) || !PhotonNetwork.inRoom)
            {
                return;
            }

            var data = new Dictionary<string, object>()
            {
                { "PartID", _Id },
                { "UserID", userID},
                { "isGrabbed", isGrabbed}
            };

            NetworkManager.OnModeAction?.Invoke(10300, data);
        }

        /// <summary>
        /// Sends world position and rotation, the grab flag and an increasing order counter under
        /// action code 7400.
        /// </summary>
        private void PartNetMoveSync()
        {
            var data = new Dictionary<string, object>()
            {
                { "PartID", _Id },
                { "PartPos", transform.position },
                { "PartRot", transform.rotation },
                { "isGrabbed", _IsGrabed },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(7400, data);
        }

        /// <summary>
        /// Moves the world pose from where it is to the received target over OverTime. With
        /// OverTime 0 the loop is skipped and the part jumps straight there. Once the part is no
        /// longer grabbed, the same snap-or-save rule as a local release is applied.
        /// </summary>
        private IEnumerator PartMoveListenerEnum()
        {
            float startTime = Time.time;
            Quaternion RotSource = transform.rotation;
            Vector3 PosSource = transform.position;

            while (Time.time < startTime + OverTime)
            {
                transform.position = Vector3.Lerp(PosSource, TargetPos, (Time.time - startTime) / OverTime);
                transform.rotation = Quaternion.Lerp(RotSource, TargetRot, (Time.time - startTime) / OverTime);
                yield return null;
            }

            transform.position = TargetPos;
            transform.rotation = TargetRot;

            if (!_IsGrabed)
            {
                if (Vector3.Distance(_startingLocalPosition, transform.localPosition) < 0.05f * transform.localScale.magnitude)
                {
                    ResetPartTransfrom();
                }
                else
                {
                    if (_partState != null)
                        _partState.SetPartTransform(transform);
                }
            }
        }

        private Vector3 TargetPos;
        private Quaternion TargetRot;
        private float OverTime;

        /// <summary>
        /// StopCoroutine with a name stops the earlier run started with that name, so each new
        /// remote pose restarts the interpolation from the current pose.
        /// </summary>
        public void PartMoveListener(Vector3 targetPos, Quaternion targetRot, float overtime, bool isGrabbed)
        {
            TargetPos = targetPos;
            TargetRot = targetRot;
            OverTime = overtime;

            _IsGrabed = isGrabbed;

            StopCoroutine("PartMoveListenerEnum");
            StartCoroutine("PartMoveListenerEnum");

            if (_partState != null)
                if (_partState._PartStateData._isAtStartingPosition)
                    _partState._PartStateData._isAtStartingPosition = false;
        }
        #endregion Networking

        /// <summary>
        /// Clears either hand controller's remembered selectable when it points at this part. It
        /// also deselects the part if it is still the selected id or one of the multi-selected ids.
        /// </summary>
        private void OnDestroy()
        {
            if (!_IsSubPart)
            {
                destroyLabel?.Invoke(_id);
            }



            if (Org_VRInteractorController.s_LeftHandInstance?._prevSelectable != null && (Org_VRInteractorController.s_LeftHandInstance._prevSelectable as BonePartDemo) == this)
                Org_VRInteractorController.s_LeftHandInstance._prevSelectable = null;
            if (Org_VRInteractorController.s_RightHandInstance?._prevSelectable != null && (Org_VRInteractorController.s_RightHandInstance._prevSelectable as BonePartDemo) == this)
                Org_VRInteractorController.s_RightHandInstance._prevSelectable = null;

            if (PartToolsManager.s_SelectionController == null)
                return;

            if (PartToolsManager.s_SelectionController._SelectedPartId == _id || PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(_id))
                PartToolsManager.s_SelectionController.DeselectPart(_id);
        }

    }


}
