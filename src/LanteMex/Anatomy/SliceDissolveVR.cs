/*
 * Provides a grabbable cut plane for VR. A controller grab parents the plane to the controller so
 * the slice follows the hand, and release returns it to the parent captured in Start. The static
 * _ActiveDissolvePlane holds the last plane started or grabbed, and the network sync and listener
 * code move that plane rather than necessarily this instance. While syncing is on, the pose is
 * sent every 0.2 seconds, and receivers ease toward each received pose in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Anatomy;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LanteMex.Anatomy
{
public class SliceDissolveVR : DissolveController, IGrabbable
{
    private Transform _grabbingController;
    public bool _IsGrabed { get; private set; } = false;

    public Transform _parentTransform;
    /// <summary>
    /// Shared across instances: it is set in Start and OnGrab and cleared in DestroyFeature, so
    /// readers see null after teardown.
    /// </summary>
    public static SliceDissolveVR _ActiveDissolvePlane;
    public SliceDissolveVisuals _SliceRenderer;
    
    private MeshRenderer _renderer;
    private Collider _collider;

    public Action<bool, bool, List<FunctionDissolvedData>> UpdateDissolveUIOnLoadScene;

    private void Start()
    {
        // The starting parent is stored so OnGrabRelease can reattach the plane.
        _parentTransform = transform.parent;
        _renderer = GetComponent<MeshRenderer>();
        _collider = GetComponent<Collider>();
        _ActiveDissolvePlane = this;
    }
    
    public override IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        
        AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.FeatureMappingManager.OnFeatureMapSpawned += GetMaterialsAndSetDissolvable;
        LanteMex.Tools.Spawner.s_Instance.OnArtifactSpawned += AddToolMaterialToList;

        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnDissolveLoadedVR += LoadDissolveFromSave;
        yield return null;
    }

    public override IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.FeatureMappingManager.OnFeatureMapSpawned -= GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnDissolveLoadedVR -= LoadDissolveFromSave;

        yield return base.DestroyFeature();
        try
        {
            LanteMex.Tools.Spawner.s_Instance.OnArtifactSpawned -= AddToolMaterialToList;
        }
        catch
        {
            Tester.Error($"Missing spawner");
        }
        _ActiveDissolvePlane = null;
        yield return null;
    }

    public override void ResetTransform()
    {
        ResetDissolve
        (
            position: new Vector3(0, 1f, 0), 
            rotation: new Vector3(0, 0, -180), 
            scale: new Vector3(1, 0.03f, 1)
        );
    }
    
    public void OnGrab(Transform controller)
    {
        _IsActive = true;
        _IsGrabed = true;
        _grabbingController = controller;
        // Assigning the parent keeps the current world pose, so the plane stays put at grab time
        // and then moves with the controller.
        transform.parent = _grabbingController;
        _ActiveDissolvePlane = this;
        SetDissolveAsUsed();
    }

    public void OnGrabRelease()
    {
        _IsGrabed = false;
        _grabbingController = null;
        transform.parent = _parentTransform;
    }

    public void WhileGrabbed()
    {
    }

    public void EnableGraphic(bool status)
    {
        // Components are fetched lazily if they are not set yet; if either is missing, nothing is
        // toggled.
        if (_SliceRenderer == null) _SliceRenderer = GetComponent<SliceDissolveVisuals>();
        if (_collider == null) _collider = GetComponent<Collider>();

        if (_SliceRenderer == null || _collider == null) return;
        
        _SliceRenderer.SetVrGraphicActive(status);
        // Visuals and collider switch together, so a hidden plane also stops taking collider
        // contacts.
        _collider.enabled = status;
    }

    /// <summary>
    /// Saved VR state is applied as world position and rotation, unlike the desktop load, which
    /// sets local values.
    /// </summary>
    private void LoadDissolveFromSave(DissolveSceneStateVR dissolve)
    {
        transform.position = dissolve._PlanePosition;
        transform.rotation = Quaternion.Euler(dissolve._PlaneRotation);
        _IsActive = dissolve._IsActive;
        _IsVisible = dissolve._IsVisible;
        if (_IsActive)
        {
            SetDissolveAsUsed();
        }
        UpdateDissolveUIOnLoadScene?.Invoke(dissolve._IsActive, dissolve._IsVisible, dissolve._Filters);
    }

    /// <summary>
    /// Sends this instance's active flag with the shared active plane's world pose and a fresh
    /// order number.
    /// </summary>
    private void DissolvePlaneNetMoveSync()
    {
        if (!NetworkManager.Instance.CheckNet()) return;

        Dictionary<string, object> val = new Dictionary<string, object>
        {
            { "PlaneActive", _IsActive },
            { "DisPlanePos", _ActiveDissolvePlane.transform.position },
            { "DisPlaneRot", _ActiveDissolvePlane.transform.rotation },
            { "Order", NetworkManager.IncStateCounter() }
        };
        NetworkManager.OnModeAction?.Invoke(7900, val);
    }

    public void DissolvePlaneNetActive(bool active)
    {
        if (active)
        {
            // First call after 0.2 s, then every 0.2 s; the string must match the method name.
            InvokeRepeating("DissolvePlaneNetMoveSync", 0.2f, 0.2f);
            return;
        }
        // On deactivation the repeat stops and one last pose is sent, so receivers end at the
        // final position.
        CancelInvoke("DissolvePlaneNetMoveSync");
        DissolvePlaneNetMoveSync();
    }

    /// <summary>
    /// Restarting the coroutine means each new message interrupts any running ease, and the next
    /// ease starts from the plane's current pose.
    /// </summary>
    public void DissolvePlaneListener(Vector3 targetPos, Quaternion targetRot, float overtime)
    {
        TargetPos = targetPos;
        TargetRot = targetRot;
        OverTime = overtime;
        StopCoroutine("DissolvePlaneListenerEnum");
        StartCoroutine("DissolvePlaneListenerEnum");
    }

    private Vector3 TargetPos;
    private Quaternion TargetRot;
    private float OverTime;

    /// <summary>
    /// Interpolates linearly over OverTime seconds; with OverTime 0.2, the plane is halfway after
    /// 0.1 s. If OverTime is zero or less, the loop is skipped and the pose snaps to the target.
    /// </summary>
    private IEnumerator DissolvePlaneListenerEnum()
    {
        float startTime = Time.time;
        Quaternion RotSource = _ActiveDissolvePlane.transform.rotation;
        Vector3 PosSource = _ActiveDissolvePlane.transform.position;
        while (Time.time < startTime + OverTime)
        {
            _ActiveDissolvePlane.transform.position =
                Vector3.Lerp(PosSource, TargetPos, (Time.time - startTime) / OverTime);
            _ActiveDissolvePlane.transform.rotation =
                Quaternion.Lerp(RotSource, TargetRot, (Time.time - startTime) / OverTime);
            yield return null;
        }

        // The last loop frame's fraction is below 1, so the exact target is set here.
        _ActiveDissolvePlane.transform.position = TargetPos;
        _ActiveDissolvePlane.transform.rotation = TargetRot;
    }
}
}
