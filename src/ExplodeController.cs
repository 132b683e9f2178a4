/*
 * Spreads the spawned anatomy parts and feature-map objects outward from their common centroid, by
 * an amount set from the UI or from a loaded save. Enabling the tool first animates every recorded
 * part back to its start position. It then recomputes the centroid and each part's direction, and
 * animates each part to its start plus the value times maxDistance along that direction. All
 * animations run on one shared coroutine thread, which is stopped before each new batch starts.
 * Changes made from the UI are broadcast over the network.
 */
using System.Collections;
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using System;
using LanteMex.Scheduling.Coroutines;

public class ExplodeController : IFeature<ExplodeController>
{

    #region singleton

    private static ExplodeController _instance;
    /// <summary>
    /// Created lazily through the private constructor; DestroyFeature clears it, so the next access
    /// builds a new controller.
    /// </summary>
    public static ExplodeController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new ExplodeController();
            return _instance;
        }
    }


    #endregion
    public float speed = 1;
    public float maxDistance = 0.2f;  // Adjustable parameter for the explosion magnitude

    private bool _isExplosionToolEnabled = false;
    public bool ExplodeEnabled { get { return _isExplosionToolEnabled; } }
    private Vector3 _center;
    public float _ExplodeValue = 0;
    public float _ExplodeMinValue = 0;
    public float _ExplodeMaxValue = 1;
    public float _ValueStep;

    private GameObject _centerGO;

    public System.Action<float> UpdateExplodeUIOnLoadScene;



    public struct Positions
    {
        public Vector3 startLocalPosition;
        public Vector3 direction;
    }
    /// <summary>
    /// Maps each moved transform to its local start position and unit direction; AddParts rebuilds
    /// it and ResetExplosion clears it.
    /// </summary>
    Dictionary<Transform, Positions> transformExplodePositions = new Dictionary<Transform, Positions>();

    private ExplodeController() { }

    public IEnumerator InitializeFeature(Action<ExplodeController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {

        // Size of one UI step across the 0 to 1 range; for example, 10 steps give 0.1.
        _ValueStep = (_ExplodeMaxValue - _ExplodeMinValue) / AppManager.Instance._UIData._ExplodeToolStep;

        // Helper object used to express the centroid in each subsystem's local space.
        _centerGO = new GameObject();
        _centerGO.name = "ExplodeHelper";


        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnExplosionUpdated += UpdateExplosionFromSave;



        yield return null;
    }
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        Tester.Log("destroy", _centerGO, "white");
        GameObject.Destroy(_centerGO);

        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnExplosionUpdated -= UpdateExplosionFromSave;
        _instance = null;



        yield return null;
    }

    /// <summary>
    /// Scene mode reapplies the explosion only when the value is above zero; any other mode clears
    /// the recorded positions and the value without moving parts.
    /// </summary>
    public void OnModeChange(ModelModes mode)
    {
        if (mode == ModelModes.Scene)
        {
            if(_ExplodeValue > 0)
            {
                UpdateExplosionStatus(_isExplosionToolEnabled);
            }
        }
        else
        {
            ResetExplosion();
        }
    }

    /// <summary>
    /// Reapplies the current enabled state, which rebuilds the directions from the parts spawned
    /// now.
    /// </summary>
    private void UpdateExplosionPartsWhenNewPartsSpawned()
    {
        UpdateExplosionStatus(_isExplosionToolEnabled);
    }



    /// <summary>
    /// Resetting first drops the positions recorded for the previous scene, so the enable path
    /// rebuilds them from the parts spawned now.
    /// </summary>
    private void UpdateExplosionFromSave(float explosionValue)
    {
        ResetExplosion();
        _ExplodeValue = explosionValue;
        UpdateExplosionStatus(explosionValue > 0);



        UpdateExplodeUIOnLoadScene?.Invoke(explosionValue);

    }

    /// <summary>
    /// Moves only the parts already recorded in the map; the centroid and directions are not
    /// recomputed.
    /// </summary>
    public void UpdateExplosionLevelFromUI(float _Value)
    {
        _ExplodeValue = _Value;
        ShowExplosion();
        UpdatePhoton();
    }

    public void UpdateExplosionStatus(bool status)
    {
        if (status == true)
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(ToolsIds.Explode);
        }
        else
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(ToolsIds.Explode);
        }

        _isExplosionToolEnabled = status;
        ToggleExplosion();
    }
    public void ResetExplosion()
    {
        CoroutineInvoker.Instance.StopCoroutineFeatureThread(CoroutineFeatureThreads.EXPLODE);
        transformExplodePositions.Clear();
        _ExplodeValue = 0;
    }
    /// <summary>
    /// Each live transform gets a lerp back to its start, with onComplete attached as that lerp's
    /// callback. When the map is empty or every key has been destroyed, i equals the count and
    /// onComplete runs at once; for example, an empty map gives 0 == 0.
    /// </summary>
    void ReturnPartsToInitialPosition(System.Action onComplete)
    {
        CoroutineInvoker.Instance.StopCoroutineFeatureThread(CoroutineFeatureThreads.EXPLODE);
        int i = 0;

        foreach (var entry in transformExplodePositions)
        {
            if (entry.Key != null)
            {
                Vector3 start = entry.Key.transform.localPosition;
                Vector3 end = entry.Value.startLocalPosition;


                CoroutineInvoker.Instance.AddCoroutineFeatureToThread(CoroutineFeatureThreads.EXPLODE, new Feature(
                    LerpFunctions.LerpLocalPosition(entry.Key, entry.Value.startLocalPosition, speed)), () =>
                    {
                        onComplete?.Invoke();
                    });

            }
            else
            {
                i++;
            }
        }

        if (i == transformExplodePositions.Count)
            onComplete?.Invoke();


    }
    /// <summary>
    /// The target is the start plus _ExplodeValue times maxDistance along the direction; for
    /// example, value 0.5, maxDistance 0.2 and direction (1,0,0) move a part 0.1 along x from its
    /// start.
    /// </summary>
    void ShowExplosion()
    {

        CoroutineInvoker.Instance.StopCoroutineFeatureThread(CoroutineFeatureThreads.EXPLODE);

        foreach (var entry in transformExplodePositions)
        {
            if (entry.Key != null)
            {

                CoroutineInvoker.Instance.AddCoroutineFeatureToThread(CoroutineFeatureThreads.EXPLODE, new Feature(
                    LerpFunctions.LerpLocalPosition(entry.Key, entry.Value.startLocalPosition + _ExplodeValue * maxDistance * entry.Value.direction, speed)));

            }

        }
    }

    void ToggleExplosion()
    {

        if (_isExplosionToolEnabled)
        {
            ReturnPartsToInitialPosition(() =>
            {
                PerformExplosion();
            });
        }
        else
        {
            ReturnPartsToInitialPosition(() =>
            {

            });
        }
    }

    void PerformExplosion()
    {

        // The helper is placed at the world centroid. AddParts reparents it into each subsystem,
        // and because Unity keeps its world position, its localPosition becomes the centroid in
        // that subsystem's space; it is detached again afterwards.
        _center = FindCentroid();
        _centerGO.transform.position = _center;

        AddParts();

        _centerGO.transform.parent = null;

        ShowExplosion();

    }
    void AddParts()
    {
        transformExplodePositions.Clear();

        foreach (PartState spawm in AnatomyDataManager.Instance._SpawnedParts.Values)
        {
            _centerGO.transform.parent = spawm.GetSubSystemGameObject().transform;




            {

                // The direction blends the unit vector away from the centroid with the unit vector
                // away from the subsystem origin, both in local space. A part sitting exactly at
                // either point adds a zero vector for that term.
                Vector3 p2c = spawm._PartGameObject.transform.localPosition - _centerGO.transform.localPosition;
                Vector3 directiont1 = p2c.normalized;

                Vector3 p2o = spawm._PartGameObject.transform.localPosition;
                Vector3 directiont2 = p2o.normalized;


                // Dictionary.Add throws if the same transform is already in the map.
                transformExplodePositions.Add(spawm._PartGameObject.transform, new Positions { startLocalPosition = spawm._PartGameObject.transform.localPosition, direction = (directiont1 + directiont2).normalized });
            }
        }

        // Add parts for the featureMaps
        foreach (var item in FeatureMappingManager.Instance.featureMapObjects)
        {
            // Each feature-map key must be a spawned part id, because the indexer throws on a
            // missing key.
            _centerGO.transform.parent = AnatomyDataManager.Instance._SpawnedParts[item.Key].GetSubSystemGameObject().transform;

            {
                Vector3 p2c = item.Value.featuremapGameobject.transform.localPosition - _centerGO.transform.localPosition;
                Vector3 directiont1 = p2c.normalized;
                Vector3 p2o = item.Value.featuremapGameobject.transform.localPosition;
                Vector3 directiont2 = p2o.normalized;

                transformExplodePositions.Add(item.Value.featuremapGameobject.transform, new Positions { startLocalPosition = item.Value.featuremapGameobject.transform.localPosition, direction = (directiont1 + directiont2).normalized });
            }
        }
    }
    Vector3 FindCentroid()
    {
        int numberOfObjects = 0;
        Vector3 sum = Vector3.zero;

        foreach (PartState spawm in AnatomyDataManager.Instance._SpawnedParts.Values)
        {
            sum += spawm._PartGameObject.transform.position;
            numberOfObjects++;
        }

        // With no spawned parts the divisor becomes 1, so the centroid is Vector3.zero and there
        // is no division by zero.
        if (numberOfObjects == 0)
            numberOfObjects = 1;

        return sum / (float)numberOfObjects;
    }


    /// <summary>
    /// Sends the current value with the next state counter, and only when the network check passes.
    /// </summary>
    private void UpdatePhoton()
    {

        if (!NetworkManager.Instance.CheckNet())
            return;

        var data = new Dictionary<string, object>
        {
            { "ExplodeValue", _ExplodeValue},
            { "Order", NetworkManager.IncStateCounter() }
        };
        NetworkManager.OnModeAction?.Invoke((int)AnatomyAction.Explode, data, null);
        return;

    }
}
