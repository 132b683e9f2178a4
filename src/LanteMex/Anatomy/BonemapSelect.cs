using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class BonemapSelectDependencies
    {
        public FeatureMappingManager _FeatureMappingManager;
        public AnatomyDataManager _AnatomyDataManager;
        public AnatomyModuleManager _AnatomyModuleManager;
        public bool HasSelectionController;
        public Action<string,Transform> OnHoverEnter;
        public Action OnHoverExit;
        public Action<string, Transform> CreateLabel;
        public Action<string> DestroyLabel;
    }
    public class BonemapSelect : MonoBehaviour, ISelectable, IFocusable, IHoverable, IGrabbable
    {
        public static List<string> _SelectedFeatureIds = new();
        public static string _SelectedSubfeatureId = "";
        private Renderer _renderer;
        private MaterialPropertyBlock _materialPropertyBlock;
        private Action<string, Transform> onHoverEnter;
        private Action onHoverExit;
        private Action<string, Transform> createLabel;
        private Action<string> destroyLabel;
        
        [Header("GrabFeatureMap")]
        private IEnumerator _lerpPositionHolder, _lerpRotationHolder;
        private Transform _grabbingController;
        private Vector3 _startingLocalPosition;
        private Quaternion _startingLocalRotation;
        private bool _isAtStartingPosition;
        private Transform _parentTransform;
        public string _PartID { get; set; }
        public string _SubfeatureId { get; set; }
        public bool _IsSelected { get; set; }
        public GameObject Label { get; set; }
        public bool _IsFocused { get; set; }
        public string _Id { get; set; }
        public FeatureMappingManager _featureMappingManager;
        public AnatomyDataManager _anatomyDataManager;
        public AnatomyModuleManager _anatomyModuleManager;

        public bool _IsHovered { get; set; }

        public Action<Transform> OnSelectNotifyPivot { get; set; }
        public Action<Transform> OnDeSelectNotifyPivot { get; set; }

        public bool _IsGrabed { get; private set; }

        public void Initialize(BonemapSelectDependencies bonemapSelectDependencies )
        {
            _renderer = GetComponent<Renderer>();
            _materialPropertyBlock = new MaterialPropertyBlock();
            _featureMappingManager = bonemapSelectDependencies._FeatureMappingManager;
            _anatomyDataManager = bonemapSelectDependencies._AnatomyDataManager;
            _anatomyModuleManager = bonemapSelectDependencies._AnatomyModuleManager;
            _SelectedSubfeatureId = "";
            if (!bonemapSelectDependencies.HasSelectionController) {
                SelectionController.DisableMultiSelect();
            }
#if UNITY_INCLUDE_VR
            if (AppManager.Instance._IsVR)
            {
                _parentTransform = _featureMappingManager.featureMapObjects[_PartID]._featuremapParent;
                _startingLocalPosition = _anatomyDataManager._SpawnedParts[_PartID]._PartInfo._LocalPosition;
                _startingLocalRotation = Quaternion.Euler(_anatomyDataManager._SpawnedParts[_PartID]._PartInfo._LocalRotation);

                InitializeActions(bonemapSelectDependencies.OnHoverEnter, bonemapSelectDependencies.OnHoverExit, bonemapSelectDependencies.CreateLabel, bonemapSelectDependencies.DestroyLabel);
            }
#endif
        }

        private void InitializeActions(Action<string, Transform> onHoverEnter, Action onHoverExit, Action<string, Transform> createLabel, Action<string> destroyLabel)
        {
            this.onHoverEnter = onHoverEnter;
            this.onHoverExit = onHoverExit;
            this.createLabel = createLabel;
            this.destroyLabel = destroyLabel;
        }

        public void NotifyPivot(bool selected)
        {
            if (selected)
            {
                OnSelectNotifyPivot?.Invoke(transform);
            }
            else
            {
                OnDeSelectNotifyPivot?.Invoke(transform);
            }
        }

        public void OnSelect()
        {
            if (_anatomyModuleManager != null && _anatomyModuleManager.CheckMode == CheckModes.Topographic)
            {
                return;
            }
            if (!SelectionController.s_MultiSelectionEnabled)
            {
                try
                {
                    string featureMapIdWithOutPostFix = _featureMappingManager.subFeatureObjects[_SubfeatureId].featuremapid;
                    var temp = NetworkManager.SentFromNet;
                    _anatomyDataManager._SpawnedParts[featureMapIdWithOutPostFix]._PartGameObject.GetComponent<ISelectable>().OnSelect();
                    NetworkManager.SentFromNet = temp;
                    _IsSelected = true;
                    _SelectedSubfeatureId = _SubfeatureId;
                    EnableHighlight();
                    if (!_Id.StartsWith("LN") && _IsSelected)
                    {
                        createLabel?.Invoke(_Id, transform);
                    }
                    if (_anatomyModuleManager != null)
                    {
                        _anatomyModuleManager.ModelUIManager.FeatureMappingUIManager._DisplaySelectedSubfeature?.Invoke(_SubfeatureId);
                    }
                }
                catch
                {
                    Tester.PrintString("Id of featuremap parent does not exist in SpawnedParts", "white");
                }

            }
            else if (SelectionController.s_MultiSelectionEnabled)
            {
                return;
            }
            if (!NetworkManager.Instance.CheckNet(false)) return;
            Dictionary<string, object> messageDict = new()
            {
                { "MapID", _SubfeatureId},
                { "Order", NetworkManager.IncStateCounter()}
            };

            NetworkManager.OnModeAction?.Invoke(5000, messageDict, null);
        }

        public void WhileSelected()
        {
            
        }

        public void OnDeselect(bool forceDeselect = false)
        {
            if(SelectionController.s_MultiSelectionEnabled)
            {
                if (!NetworkManager.Instance.CheckNet(false)) return;
                Dictionary<string, object> messageDict = new Dictionary<string, object>()
                {
                    { "MapID", _SubfeatureId},
                    { "Order", NetworkManager.IncStateCounter()}
                };
                NetworkManager.OnModeAction?.Invoke(5001, messageDict, null);
                return;
            }

            if (forceDeselect)
            {
                if (!string.IsNullOrEmpty(_Id) && _IsSelected)
                {
                    destroyLabel?.Invoke(_Id);

                }
                DisableHighlight();
            }

        }

        public void DisableHighlight()
        {
            _IsSelected = false;
           _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 0);
            _renderer.SetPropertyBlock(_materialPropertyBlock);
        }

        public void EnableHighlight()
        {
            _renderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetFloat("_EnableHighlight", 1);
            _renderer.SetPropertyBlock(_materialPropertyBlock);
        }

        public void ToggleFocus(bool value)
        {
           
        }
    
        public void OnGrab(Transform controller) {
#if UNITY_INCLUDE_VR
            if (AppManager.Instance._IsVR) 
            {
                if (_lerpPositionHolder != null)
                {
                    CoroutineInvoker.Instance.StopCoroutine(_lerpPositionHolder);
                }
                if (_lerpRotationHolder != null)
                {
                    CoroutineInvoker.Instance.StopCoroutine(_lerpRotationHolder);
                }

                _IsGrabed = true;
                _grabbingController = controller;
                transform.parent.parent.parent = _grabbingController;

                if (_parentTransform != null)
                {
                    _isAtStartingPosition = false;
                }
            }
#endif
        }

        public void OnGrabRelease() {
#if UNITY_INCLUDE_VR
            if (AppManager.Instance._IsVR)
            {
                _IsGrabed = false;
                _grabbingController = null;

                if (_parentTransform != null)
                {
                    transform.parent.parent.parent = _parentTransform;
                    if (Vector3.Distance(_startingLocalPosition, transform.parent.parent.localPosition) < 0.05f *
                        transform.parent.parent.localScale.magnitude)
                    {
                        ResetPartTransfrom();
                    }
                }
            }
#endif
        }

        public void ResetPartTransfrom()
        {
#if UNITY_INCLUDE_VR
            if (AppManager.Instance._IsVR) 
            {
                CoroutineInvoker.Instance.StartCoroutine(_lerpPositionHolder = LerpPosition(_startingLocalPosition, .5f));
                CoroutineInvoker.Instance.StartCoroutine(_lerpRotationHolder = LerpRotation(_startingLocalRotation, .5f));
                _isAtStartingPosition = true;
            }
#endif
        }

        IEnumerator LerpPosition(Vector3 targetPosition, float duration)
        {
            float time = 0;
            Vector3 startPosition = transform.parent.parent.localPosition;
            while (time < duration)
            {
                float t = time / duration;
                try
                {
                    transform.parent.parent.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
                }
                catch
                {
                    yield break;
                }
                time += Time.deltaTime;
                yield return null;
            }
            transform.parent.parent.localPosition = targetPosition;
        }

        IEnumerator LerpRotation(Quaternion endValue, float duration)
        {
            float time = 0;
            Quaternion startValue = transform.parent.parent.localRotation;
            while (time < duration)
            {
                float t = time / duration;
                try
                {
                    transform.parent.parent.localRotation = Quaternion.Lerp(startValue, endValue, t);
                }
                catch
                {
                    yield break;
                }
                time += Time.deltaTime;
                yield return null;
            }
            transform.parent.parent.localRotation = endValue;
        }

        private Vector3 CalculateCameraFocusPosition(GameObject go)
        {
#if UNITY_INCLUDE_VR
            Collider col = go.GetComponent<Collider>();
            // Get extra space to place camera in between when focused.
            const float spaceMultiplier = 3.0f;
            // Calculate the necessary distance from the object to make it fit in the screen.
            Vector3 colSize = col.bounds.max - col.bounds.min;
            float biggestSide = Mathf.Max(colSize.x, colSize.y, colSize.z);
            // Calculate the size of the frustum at a certain distance.
            float tanOfHalfFOV = 2 * Mathf.Tan(0.5f * Mathf.Deg2Rad * PcZoomController.s_Instance.GetComponent<Camera>().fieldOfView);
            // Calculate the needed distance for the frustum to have the object fit in.
            // Apply space multiplier on inverse so for a 1.0 value the object would take up the entire screen.
            float distance = spaceMultiplier * biggestSide / tanOfHalfFOV;
            distance += 0.5f * biggestSide;

            // Calculate the target position by getting the model's center and incoming vector, then multiplying the vector with the distance and add it to the center.
            var targetPosition = col.bounds.center - distance * PcZoomController.s_Instance.GetComponent<Camera>().transform.forward;

            return targetPosition;
#else
    return default(Vector3);
#endif
        }

        public void OnHover(bool isRPC = false) {
            // If we're running on a desktop or WebGL, then we should call the script which does rotation behaviour.
            if (AppManager.Instance._IsDesktop || AppManager.Instance._IsWebGL) {
                if (!ModelTransformInteractionControllerPC.s_Instance._IsRotating && !ModelTransformInteractionControllerPC.s_HasFocusedPart) {
                    ModelTransformInteractionControllerPC.s_Instance.SetTransformToRotateAround(transform);
                    _IsHovered = true;
                }
            } else if (AppManager.Instance._IsVR) {
                _IsHovered = true;
                if (!_Id.StartsWith("LN") && !_IsSelected) {
                    onHoverEnter?.Invoke(_Id, transform);
                }
            }
        }

        public void OnHoverEnd()
        {
            _IsHovered = false;
#if UNITY_INCLUDE_VR
            onHoverExit?.Invoke();
#endif
        }

        public void WhileHovered()
        {
        }

        public void WhileGrabbed()
        {
        }
    }

    public class ClinicalInfo
    {
        public string _diseaseInfo;
        public string _diseaseName;
        public string _diseaseId;
    }
}
