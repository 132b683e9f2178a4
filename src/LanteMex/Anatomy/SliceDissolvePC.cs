/*
 * Lets a desktop user cut a slice through the anatomy model by dragging a line with the left mouse
 * button. SetInput hooks press and release to StartPaintDisolve and StopPaintDisolve. While a
 * stroke is live, Update calls WhilePaintingDisolve each frame to stretch a LineRenderer from the
 * press point to the pointer. On release, a long enough stroke is turned into a position and
 * orientation for this object by ApplyDissolve. Each stage also sends its values over the network
 * when CheckNet passes, and the Listener methods replay those values on a receiving client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace LanteMex.Anatomy
{
public class SliceDissolvePC : DissolveController
{
    /// <summary>
    /// True from an accepted press until release; while true, Update refreshes the stroke every
    /// frame.
    /// </summary>
    private bool _isPainting;
    
    /// <summary>
    /// The two stroke ends in world space; _direction is a look-at target point built by
    /// ApplyDissolve, not a unit vector.
    /// </summary>
    private Vector3 _mouseWorldStartPos;
    private Vector3 _direction;
    private Vector3 _thisFrameWorldMousePos;
    
    private LineRenderer _lineRenderer;
    
    private Ray _ray;
    private float _startingLineRendererWidth;
    /// <summary>
    /// Current camera z divided by starting camera z, refreshed only while painting; it is 1 at the
    /// starting zoom and scales both line width and the minimum stroke length.
    /// </summary>
    private float _cameraDistanceFromModel;
    
    /// <summary>
    /// Set by an accepted press and cleared once the stroke is applied, so a release with no
    /// accepted press never moves the plane.
    /// </summary>
    private bool _hasPaintedThisFrame;
    
    // UI forward talk
    public Action<bool, bool, List<FunctionDissolvedData>> UpdateDissolveUIOnLoadScene;

    public void Update()
    {
        if (_isPainting)
        {
            WhilePaintingDisolve();
        }
        base.Update();
    }
    
    public override IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        SetInput();
        AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn += GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.FeatureMappingManager.OnFeatureMapSpawned += GetMaterialsAndSetDissolvable;
        Spawner.s_Instance.OnArtifactSpawned += AddToolMaterialToList;
        Spawner.s_Instance.OnArtifactRemoved += RemoveToolMaterialFromList;
        ResetTransform();

        // The mesh renderer on this object is turned off on desktop, and the stroke is drawn by
        // the LineRenderer added below.
        GetComponent<Renderer>().enabled = false;
        _lineRenderer = gameObject.AddComponent<LineRenderer>();
        _lineRenderer.startWidth = 0.01f;
        _lineRenderer.endWidth = 0.01f;
        // One point until a stroke starts; StartPaintDisolve raises it to two and release drops it
        // to zero.
        _lineRenderer.positionCount = 1;
        
        _lineRenderer.material = AppManager.Instance._UIData._PCSliceMaterial;
        _lineRenderer.material.SetColor("_Color", Color.green);
        _lineRenderer.material.SetColor("_SpecularColor", Color.green);

        // The base width is kept so zoom scaling always multiplies from 0.01, not from the last
        // scaled width.
        _startingLineRendererWidth = _lineRenderer.startWidth;

        if (TryGetComponent<SliceDissolveVisuals>(out var visuals))
        {
            visuals.SetVrGraphicActive(false);
        }

        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnDissolveLoaded += LoadDissolveFromSave;
        yield return null;
    }

    public override IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        AnatomyModuleManager.Instance.RegionalManager.OnPartBundleSpawn -= GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.FeatureMappingManager.OnFeatureMapSpawned -= GetMaterialsAndSetDissolvable;
        AnatomyModuleManager.Instance.WorkSpaceSceneManager.OnDissolveLoaded -= LoadDissolveFromSave;
        GenericToolsManager.CurrentTool = ToolsIds.none;
        yield return base.DestroyFeature();
        // If the spawner lookup throws, an error is logged instead of the teardown coroutine
        // stopping before its final yield.
        try
        {
            Spawner.s_Instance.OnArtifactSpawned -= AddToolMaterialToList;
            Spawner.s_Instance.OnArtifactRemoved -= RemoveToolMaterialFromList;
        }
        catch
        {
            Tester.Error($"Missing spawner");
        }

        yield return null;
    }

    public override void ResetTransform()
    {
        ResetDissolve
        (
            position: new Vector3(0, 10, 0),
            rotation: new Vector3(0, 90, -180),
            scale: new Vector3(0.01f, 0.03f, 1)
        );
    }

    private void SetInput()
    {
        InputManager.SetLeftMousePressDownAction((_) => { StartPaintDisolve(); });
        InputManager.SetLeftMousePressUpAction((_) => { StopPaintDisolve(); });
    }
    
    public void StartPaintDisolve()
    {
        // The press is ignored unless the dissolve tool is selected, ToolBlocker is true and the
        // pointer is not over a UI-layer element.
        if (GenericToolsManager.CurrentTool != ToolsIds.Dissolve || !GenericToolsManager.ToolBlocker ||
            HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(),
                LayerMask.NameToLayer("UI"))) return;

        _hasPaintedThisFrame = true;
        ResetTransform();
        _lineRenderer.positionCount = 2;

        _ray = Camera.main.ScreenPointToRay(InputManager.s_PointerPos);
        // The point is taken at a ray distance equal to the main camera's z coordinate, the same
        // distance used for the end point.
        _mouseWorldStartPos = _ray.GetPoint(Camera.main.transform.position.z);
        _lineRenderer.SetPosition(0, _mouseWorldStartPos);

        _isPainting = true;
        
        // netsync disolve. vr does not need. listener does not need
        UpdatePhoton(3800, new Dictionary<string, object>
        {
            { "DissPos", _mouseWorldStartPos },
            { "Order", NetworkManager.IncStateCounter() }
        });
    }

    public void StopPaintDisolve()
    {
        // Release cancels without applying when any of these holds: the tool changed, the blocker
        // is off, the stroke is too short, or no accepted press came first. For example, a ratio
        // of 2 means the stroke must be longer than 0.2 world units.
        if (GenericToolsManager.CurrentTool != ToolsIds.Dissolve || !GenericToolsManager.ToolBlocker ||
            (_thisFrameWorldMousePos - _mouseWorldStartPos).magnitude <= 0.1f * _cameraDistanceFromModel ||
            !_hasPaintedThisFrame)
        {
            _isPainting = false;
            _lineRenderer.positionCount = 0;
            return;
        }

        _hasPaintedThisFrame = false;
        ApplyDissolve();
        _isPainting = false;
        _lineRenderer.positionCount = 0;
        // Marks the dissolve active and used, then sends the target and midpoint so listeners can
        // apply the same pose through StopDissolveListener.
        _IsActive = true;
        
        // netsync disolve. vr does not need. listener does not need
        SetDissolveAsUsed();
        UpdatePhoton(3900, new Dictionary<string, object>
        {
            { "DissDir", _direction },
            { "Pos", transform.position },
            { "Order", NetworkManager.IncStateCounter() }
        });
    }

    public void WhilePaintingDisolve()
    {
        _cameraDistanceFromModel = CameraController.s_Instance._CameraRef.transform.position.z /
                                   CameraController.s_Instance._CameraStartPos.z;
        _ray = CameraController.s_Instance._CameraRef.ScreenPointToRay(InputManager.s_PointerPos);
        _thisFrameWorldMousePos = _ray.GetPoint(Camera.main.transform.position.z);
        
        // For example, the base 0.01 at a ratio of 2 gives a line width of 0.02.
        float valueWidth = _startingLineRendererWidth * _cameraDistanceFromModel;
        _lineRenderer.startWidth = valueWidth;
        _lineRenderer.endWidth = valueWidth;
        
        _lineRenderer.SetPosition(1, _thisFrameWorldMousePos);
        
        // netsync disolve. vr does not need. listener does not need
        UpdatePhoton(4000, new Dictionary<string, object>
        {
            { "DissPos", _thisFrameWorldMousePos },
            { "DissWidth", valueWidth },
            { "Order", NetworkManager.IncStateCounter() }
        });
    }

    private void ApplyDissolve()
    {
        // Midpoint plus the cross product of the stroke vector and the start-to-camera vector
        // gives a point perpendicular to both; LookAt uses only its direction from the midpoint.
        _direction =
            (_thisFrameWorldMousePos + _mouseWorldStartPos) / 2f +
            Vector3.Cross(_thisFrameWorldMousePos - _mouseWorldStartPos,
                Camera.main.transform.position - _mouseWorldStartPos);

        // The object is centred on the stroke midpoint, faced at the computed point, then turned a
        // fixed -90° about local X.
        transform.position = (_thisFrameWorldMousePos + _mouseWorldStartPos) / 2f;
        transform.LookAt(_direction);
        transform.Rotate(-90f, 0f, 0f);
    }

    #region ForOnlyNetwork
    /// <summary>
    /// _StartPos is applied as local position and _EndPos as local Euler angles, then the saved
    /// flags and filters go to the UI callback.
    /// </summary>
    private void LoadDissolveFromSave(DissolveSceneState dissolve)
    {
        transform.localPosition = dissolve._StartPos;
        transform.localEulerAngles = Vector3.zero;
        transform.localEulerAngles = dissolve._EndPos;
        _IsActive = dissolve._IsActive;
        _IsVisible = dissolve._IsVisible;
        if (_IsActive)
        {
            SetDissolveAsUsed();
        }
        UpdateDissolveUIOnLoadScene?.Invoke(
            dissolve._IsActive,
            dissolve._IsVisible,
            dissolve._Filters
        );
    }

    /// <summary>
    /// Forwards the numeric code and payload to OnModeAction only when CheckNet passes; offline
    /// this does nothing.
    /// </summary>
    private void UpdatePhoton(int i, Dictionary<string, object> netValues, PhotonPlayer player = null)
    {
        if (!NetworkManager.Instance.CheckNet()) return;
        NetworkManager.OnModeAction?.Invoke(i, netValues);
    }
    #endregion

    /// <summary>
    /// Receiving-side counterpart of StartPaintDisolve: resets the pose and anchors the line at the
    /// sender's start point.
    /// </summary>
    public void StartDissolveListener(Vector3 DissPos)
    {
        ResetTransform();
        _lineRenderer.positionCount = 2;
        _lineRenderer.SetPosition(0, DissPos);
    }

    /// <summary>
    /// Repeats ApplyDissolve's look-at and -90° turn using the received values, then hides the
    /// line.
    /// </summary>
    public void StopDissolveListener(Vector3 DissDir, Vector3 Pos)
    {
        _direction = DissDir;
        transform.position = Pos;
        transform.LookAt(DissDir);
        transform.Rotate(-90, 0, 0);

        _lineRenderer.positionCount = 0;
        _IsActive = true;
    }

    /// <summary>
    /// Uses the sender's already scaled width, so no local zoom ratio is applied.
    /// </summary>
    public void WhileDissolveListener(Vector3 DissPos, float DissWidth)
    {
        _lineRenderer.startWidth = DissWidth;
        _lineRenderer.endWidth = DissWidth;
        _lineRenderer.SetPosition(1, DissPos);
    }

    /// <summary>
    /// After a cancelled release these still hold that stroke's ends.
    /// </summary>
    public (Vector3, Vector3) GetDissolvePoints()
    {
        return (_mouseWorldStartPos, _thisFrameWorldMousePos);
    }

    /// <summary>
    /// Gathers materials for the ultrasound view without the event subscriptions made in
    /// InitializeFeature.
    /// </summary>
    public void InitialiseSliceOnUltraSound()
    {
        GetMaterialsAndSetDissovableUltrasound();
    }

    /// <summary>
    /// Runs only the base teardown; no events are unsubscribed here.
    /// </summary>
    public IEnumerator DestroySliceOnUltraSound()
    {
        yield return base.DestroyFeature();
        yield return null;
    }
    
}
}
