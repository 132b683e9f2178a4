/*
 * Moves spawned anatomy parts and feature-map objects outward from a shared centre and back again.
 * InitializeFeature stores the dependencies, creates a helper object and subscribes to part-spawn
 * and save-load events. Enabling the explosion first lerps every recorded part back to its start,
 * then finds the centroid, records each part's start position and direction, and lerps each to
 * start + value × MaxDistance × direction. All motion runs as coroutine features on invoker thread
 * 0, and each move stops that thread before queuing new ones. Changes made from the UI are also
 * broadcast over the network.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;

using Newtonsoft.Json.Linq;

using UnityEngine;


namespace LanteMex.Tools
{

    /// <summary>
    /// Plain container passed to InitializeFeature. Explode reads every manager through it on each
    /// access rather than caching them.
    /// </summary>
    [Serializable]
    public class ExplodeDependencies
    {
        public ExplodeSettings _ExplodeSettings;
        public RegionalManager _RegionalManager;
        public WorkSpaceSceneManager _WorkSpaceSceneManager;
        public AnatomyDataManager _AnatomyDataManager;

        public FeatureMappingManager _FeatureMappingManager;

        public ExplodeDependencies(ExplodeSettings settings, RegionalManager regionalManager,
            WorkSpaceSceneManager workSpaceSceneManager, AnatomyDataManager anatomyDataManager, FeatureMappingManager featureMappingManager)

        {
            _ExplodeSettings = settings;
            _RegionalManager = regionalManager;
            _WorkSpaceSceneManager = workSpaceSceneManager;
            _AnatomyDataManager = anatomyDataManager;
            _FeatureMappingManager = featureMappingManager;

        }
    }
    public class Explode : ModelTool, IActivateable, IFeatureWithDependencies<ExplodeDependencies>
    {

        private bool _isActivated;
        private ExplodeDependencies _dependencies;
        public override ToolType ToolID => ToolType.Explode;
        public bool IsActivated =>_isActivated;

        public ExplodeSettings _ExplodeSettings => _dependencies._ExplodeSettings;
        private RegionalManager _RegionalManager => _dependencies._RegionalManager;
        private WorkSpaceSceneManager _WorkSpaceSceneManager => _dependencies._WorkSpaceSceneManager;
        private AnatomyDataManager _AnatomyDataManager => _dependencies._AnatomyDataManager;
        /// <summary>
        /// Keyed by part identifier. Every feature-map key must also be a spawned-part key, or
        /// TransformsToExplode throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, PartState> _SpawnedParts => _AnatomyDataManager._SpawnedParts;
        private FeatureMappingManager _FeatureMappingManager => _dependencies._FeatureMappingManager;
        private Dictionary<string, FeatureMap> _FeatureMaps => _FeatureMappingManager.featureMapObjects;

        /// <summary>
        /// The explosion amount, which is multiplied by MaxDistance. At 0, parts sit at their
        /// recorded start positions.
        /// </summary>
        public float _currentExplodeValue;
        private bool _isExplosionToolEnabled;
        /// <summary>
        /// Helper object used as the explosion centre. PopulateParts reparents it per part so its
        /// local position can be compared with each part's.
        /// </summary>
        private GameObject _centerGameObject;

        /// <summary>
        /// Stores, for each moved transform, its start local position and unit direction.
        /// PopulateParts fills it and ResetExplosion clears it.
        /// </summary>
        private Dictionary<Transform, ExplodeController.Positions> transformExplodePositions = new Dictionary<Transform, ExplodeController.Positions> { };

        public System.Action<float> UpdateExplodeUIOnLoadScene;
        public Action _ResetExplodeValue;




        public bool ExplodeEnabled { get { return _isExplosionToolEnabled; } }


        public override ToolInstanceData ToolInstanceData => throw new NotSupportedException();

        /// <summary>
        /// Creates the centre helper and subscribes both handlers. DestroyFeature removes the
        /// handlers and destroys the helper.
        /// </summary>
        public IEnumerator InitializeFeature(ExplodeDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _dependencies = dependencies;
            CreateCenterGameObject();
            _RegionalManager.OnPartBundleSpawn += UpdateExplosionParts;
            _WorkSpaceSceneManager.OnExplosionUpdated += UpdateExplosionFromSave;

            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            DestroyCenterGameObject();

            _currentExplodeValue = 0;
            _RegionalManager.OnPartBundleSpawn -= UpdateExplosionParts;
            _WorkSpaceSceneManager.OnExplosionUpdated -= UpdateExplosionFromSave;

            yield return null;
        }

        public override void Initialize()
        {
            
        }

        public override void Reset()
        {
            Tester.Log("Explosion reset!");
            ResetExplosion();
        }

        public void Activate()
        {
            _isActivated = true;
            Tester.Log($"Activated {ToolID}");
        }

        public void Deactivate()
        {
            _isActivated = false;
        }

        public void ExplodeModel()
        {

        }

        /// <summary>
        /// Entering Anatomy mode re-applies the explosion only if a value is set. Any other mode
        /// drops the records, without moving parts, and tells listeners to reset their value.
        /// </summary>
        public void OnModeChange(ModelModes mode)
        {
            switch (mode)
            {
                case ModelModes.Anatomy:
                    {   
                        if (_currentExplodeValue > 0)
                        {
                            UpdateExplosionStatus(_isExplosionToolEnabled);
                        }
                        break;
                    }
                default:
                    {
                        ResetExplosion();
                        _ResetExplodeValue?.Invoke();
                        break;
                    }
            }
        }

        private void UpdateExplosionParts()
        {
            UpdateExplosionStatus(_isExplosionToolEnabled);
        }

        /// <summary>
        /// Loading a save forgets the previous records and takes the saved value. It enables the
        /// explosion only when the value is positive, then updates the UI.
        /// </summary>
        private void UpdateExplosionFromSave(float explosionValue)
        {
            ResetExplosion();
            _currentExplodeValue = explosionValue;
            UpdateExplosionStatus(explosionValue > 0);

            UpdateExplodeUIOnLoadScene?.Invoke(explosionValue);

        }
        /// <summary>
        /// Re-targets the already recorded parts without recomputing directions, then broadcasts
        /// the new value.
        /// </summary>
        public void UpdateExplosionLevelFromUI(float _Value)
        {
            _currentExplodeValue = _Value;
            LerpPartsToPosition();
            UpdatePhoton();
        }
        /// <summary>
        /// Returns recorded parts to their starts first, with PerformExplosion as the completion
        /// callback. When status is false, PerformExplosion exits early and the parts stay at rest.
        /// </summary>
        public void UpdateExplosionStatus(bool status)
        {
            _isExplosionToolEnabled = status;
            ReturnPartsToInitialPosition(PerformExplosion);
        }


        /// <summary>
        /// Stops pending lerps and drops the records without moving any part.
        /// </summary>
        public void ResetExplosion()
        {
            CoroutineInvoker.Instance.StopCoroutineFeatureThread(0);
            transformExplodePositions.Clear();
            _currentExplodeValue = 0;
        }

        /// <summary>
        /// Queues a lerp back to the start for every recorded transform that still exists.
        /// onComplete is attached to each queued feature, so three live parts attach it three
        /// times.
        /// </summary>
        private void ReturnPartsToInitialPosition(Action onComplete)
        {
            CoroutineInvoker.Instance.StopCoroutineFeatureThread(0);

            int destroyedCount = 0;

            foreach (var transformPosition in transformExplodePositions)
            {
                if (transformPosition.Key != null)
                {
                    CoroutineInvoker.Instance.AddCoroutineFeatureToThread(0, new Scheduling.Coroutines.
                        Feature(LerpFunctions.LerpLocalPosition(transformPosition.Key,
                        transformPosition.Value.startLocalPosition,
                        _ExplodeSettings.Speed, null)), () =>
                        {
                            onComplete?.Invoke();
                        });
                }
                else
                    destroyedCount++;
            }

            // Example: three records with one destroyed gives 1, not 3, so completion is left to
            // the queued lerps. Zero records gives 0 == 0, so completion runs at once.
            if (destroyedCount == transformExplodePositions.Count) 
                onComplete?.Invoke();
        }
        private void PerformExplosion()
        {
            if (!_isExplosionToolEnabled)
                return;

            //used to add an object as center of explosion
            _centerGameObject.transform.position = FindCentroid();
            // The helper is detached here; PopulateParts then reparents it for each part.
            _centerGameObject.transform.parent = null;
            
            PopulateParts();
            LerpPartsToPosition();

        }

        /// <summary>
        /// Target = start + value × MaxDistance × direction. For example, value 0.5, MaxDistance
        /// 0.2, direction (1,0,0) and start (0,0,0) give (0.1,0,0).
        /// </summary>
        private void LerpPartsToPosition()
        {
            CoroutineInvoker.Instance.StopCoroutineFeatureThread(0);

            foreach (var transform in transformExplodePositions)
            {
                if (transform.Key != null)
                {
                    CoroutineInvoker.Instance.AddCoroutineFeatureToThread(0, new Feature(
                        LerpFunctions.LerpLocalPosition(transform.Key, transform.Value.startLocalPosition +
                        _currentExplodeValue * _ExplodeSettings.MaxDistance * transform.Value.direction, _ExplodeSettings.Speed, null)), null);
                }
            }
        }
        
        private void PopulateParts()
        {
            // Starting fresh makes every direction reflect the current centroid.
            transformExplodePositions.Clear();

            Dictionary<Transform, Transform> dic_transforms_to_explode;

            dic_transforms_to_explode = TransformsToExplode();

            foreach (var element in dic_transforms_to_explode)
            {
                Transform transformChild = element.Key;
                Transform transformParent = element.Value;
                // Setting parent keeps the helper's world position, so its localPosition is
                // expressed in the subsystem's space, the same space as the part's localPosition
                // when the part sits directly under it.
                _centerGameObject.transform.parent = transformParent;

                Vector3 dirFromCentralPoint, dirFromTransform;
                dirFromCentralPoint = (transformChild.localPosition - _centerGameObject.transform.localPosition).normalized;
                dirFromTransform = (transformChild.localPosition).normalized;

                // Blends the direction away from the centre with the direction away from the
                // subsystem origin, then normalizes. For example, (1,0,0) and (0,1,0) give about
                // (0.707,0.707,0). A part exactly at either reference point contributes a zero
                // vector from that term.
                transformExplodePositions.Add(transformChild, new ExplodeController.Positions()
                {
                    startLocalPosition = transformChild.localPosition,
                    direction = (dirFromCentralPoint + dirFromTransform).normalized
                });
            }
        }

        /// <summary>
        /// Maps each transform to move onto its subsystem transform: first every spawned part, then
        /// every feature-map object under its matching part's subsystem. A repeated key makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<Transform, Transform> TransformsToExplode()
        {
            Dictionary<Transform, Transform> dic_transforms_to_explode =
                new Dictionary<Transform, Transform>();

            foreach (var part in _SpawnedParts.Values)
            {
                dic_transforms_to_explode.Add(part._PartGameObject.transform,
                    part.GetSubSystemGameObject().transform);
            }

            foreach (var featuremap in _FeatureMaps)
            {
                dic_transforms_to_explode.Add(featuremap.Value.featuremapGameobject.transform,
                    _SpawnedParts[featuremap.Key].GetSubSystemGameObject().transform);
            }

            return dic_transforms_to_explode;
        }

        private void CreateCenterGameObject()
        {
            _centerGameObject = new GameObject();
            _centerGameObject.name = "ExplodeHelper";
        }

        private void DestroyCenterGameObject()
        {
            Transform.Destroy(_centerGameObject);
        }

        /// <summary>
        /// Averages the world positions of spawned parts only; feature-map objects are left out.
        /// With no parts it returns the zero vector, because count is forced to 1 before dividing.
        /// </summary>
        private Vector3 FindCentroid()
        {
            int count = 0;
            Vector3 summedVector = Vector3.zero;

            foreach (var part in _AnatomyDataManager._SpawnedParts.Values)
            {
                summedVector += part._PartGameObject.transform.position;
                count += 1;
            }

            if (count == 0)
            {
                count = 1;
            }


            return summedVector / count;
        }

        /// <summary>
        /// Sends the explode value and an incremented order counter, but only when CheckNet(false)
        /// passes.
        /// </summary>
        private void UpdatePhoton()
        {
            if (!NetworkManager.Instance.CheckNet(false)) return;

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "ExplodeValue", _currentExplodeValue },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke((int)AnatomyAction.Explode, data, null);
        }

        /// <summary>
        /// Explode keeps no instance data of its own, so loading saved tool data throws here, as
        /// does reading ToolInstanceData.
        /// </summary>
        public override void LoadTool(JObject toolSavedData)
        {
            throw new NotSupportedException();
        }
    }
}
