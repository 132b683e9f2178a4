/*
 * Manages the one volume-rendered DICOM object in the scene: it creates that object from a prefab,
 * connects grab and transform controls for PC or VR, and keeps a DICOMInformation record of its
 * preset and scene settings. Call InitializeFeature first. It creates the volume, points the
 * follow-targets at it, fills in default info, and sets the grab and release callbacks.
 * UpdateValues then takes a loaded VolumeRenderedObject, adds controllers that read those
 * callbacks, and works out scale modifiers from the dataset. VR scale changes go through
 * SetScaleModifier to UpdateScale listeners, and DestroyFeature unsubscribes everything and clears
 * the static instance.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Input;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityVolumeRendering;

public class DICOMInfoHolder : MonoBehaviour, IFeature<DICOMInfoHolder>
{
    #region Fields
    /// <summary>
    /// Singleton slot that Awake fills with the first holder; DestroyFeature sets it back to null
    /// so a later holder can register.
    /// </summary>
    public static DICOMInfoHolder instance;

    public bool _IsVR;
    public GameObject _VolumeObject;
    public GameObject _PrefabDICOM;
    public VolumeRenderedObject _Volume;
    public string _DatasetName;
    public DICOMInformation _GlobalInfo;

    public bool _DICOMInitialized;



    public FollowTarget _SliceHolder;


    public FollowTarget _CutoffBoxHolder;

    public FollowTarget _PinHolder;
    public FollowTarget _DistanceHolder;




    /// <summary>
    /// The dataset's scaleX/Y/Z, each divided by 1000, set in UpdateValues and given to the VR
    /// controller through GetStartingScale.
    /// </summary>
    private Vector3 _startingScale;


    /// <summary>
    /// Preset scale x divided by dataset scaleX/1000; for example, a preset scale.x of 1 with
    /// scaleX 500 gives 1 / 0.5 = 2.
    /// </summary>
    public float _ScaledDatasetRatio;
    public Vector3 _ContainerDefaultPosition;

    public System.Action UpdateScale;

    public float _StartScaleModifier = 1;
    /// <summary>
    /// Replaced by each SetScaleModifier call, while _CurrentDistanceModifier is multiplied by it.
    /// </summary>
    public float _CurrentScaleModifier = 1;
    public float _CurrentDistanceModifier = 1;


    public System.Action OnVolumeGrab;
    public System.Action OnVolumeRelease;


    #endregion

    #region MonoBehaviour Methods

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(_VolumeObject);
            Destroy(this);
            return;
        }


        // Run through CoroutineInvoker instead of this component, so the input setup does not
        // depend on this holder.
        CoroutineInvoker.Instance.StartCoroutine(InputManager.s_Instance.InitializeFeature());

    }

    public bool IsDICOM_Visible()
    {
        // True only when a volume is assigned and its MeshRenderer is enabled.
        return _Volume != null && _Volume.gameObject.GetComponent<MeshRenderer>().enabled;
    }


    #endregion

    #region Methods


    public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
    {
        if (volume != null)
        {
            _Volume = volume;
            _DICOMInitialized = true;

            // && binds tighter than ||, so grabbing is on when (VR and the network check passes)
            // or the client has privileges; the collider has no privilege case.
            _VolumeObject.GetComponent<XRGrabInteractable>().enabled = AppManager.Instance._IsVR && NetworkManager.Instance.CheckNet(false) || NetworkManager.ClientWithPrivileges;
            _VolumeObject.GetComponent<Collider>().enabled = AppManager.Instance._IsVR && NetworkManager.Instance.CheckNet(false);

            if (!AppManager.Instance._IsVR)
            {
                if (GetComponent<ModelTransformInteractionControllerPC>() == null)
                {
                    // The block predicate always returns false, so the controller never counts
                    // interaction as blocked.
                    Func<bool> modelTransformInteractionFunc = () =>
                    {
                        return false;
                    };

                    gameObject.AddComponent<ModelTransformInteractionControllerPC>();
                    CoroutineInvoker.Instance.StartCoroutine(GetComponent<ModelTransformInteractionControllerPC>().InitializeFeature((interactionController) =>
                    {
                        interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
                        interactionController.OnObjectHold = OnVolumeGrab;
                        interactionController.OnObjectRelease = OnVolumeRelease;
                    }));

                    GetComponent<ModelTransformInteractionControllerPC>().isDICOMModule = true;
                    GetComponent<ModelTransformInteractionControllerPC>()._TargetObject = _VolumeObject.transform;
                }
            }
            else
            {
                // The VR controller sits on the volume object and moves this holder's transform,
                // while the PC controller sits on this holder and moves the volume object.
                if (_VolumeObject.GetComponent<ModelTransformInteractionControllerVR>() == null)
                {
                    Func<bool> modelTransformInteractionFunc = () =>
                    {
                        return false;
                    };

                    _VolumeObject.AddComponent<ModelTransformInteractionControllerVR>();
                    CoroutineInvoker.Instance.StartCoroutine(_VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().InitializeFeature((interactionController) =>
                    {
                        interactionController._IsInteractionBlocked = modelTransformInteractionFunc;
                        interactionController.OnRotation = OnVolumeGrab;
                        interactionController.OnStopRotation = OnVolumeRelease;
                    }));

                    _VolumeObject.GetComponent<ModelTransformInteractionControllerVR>()._TargetObject = transform;
                    _VolumeObject.GetComponent<ModelTransformInteractionControllerVR>()._StartScale = GetStartingScale;
                    _VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().OnScaleUpdate = SetScaleModifier;
                    _VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().OnTargetParentPan += (Vector3 position) => { UpdateTargetParentPosition(position); };
                }
            }

            // The largest per-axis size becomes the base modifier; scales of 300, 200 and 250 give
            // 0.3, 0.2 and 0.25, so 0.3.
            _StartScaleModifier = Mathf.Max(_Volume._GlobalDataset.scaleX / 1000f, _Volume._GlobalDataset.scaleY / 1000f, _Volume._GlobalDataset.scaleZ / 1000f);
            SetStartingScale(new Vector3(_Volume._GlobalDataset.scaleX / 1000f, _Volume._GlobalDataset.scaleY / 1000f, _Volume._GlobalDataset.scaleZ / 1000f));


            Tester.Error("_StartScaleModifier " + _StartScaleModifier, "red");

            _CurrentScaleModifier = _StartScaleModifier;
            _CurrentDistanceModifier = _StartScaleModifier;
        }

        // Do not override if new changes
        if (info == null) InitializeDICOMInformation();
        else
        {

            _GlobalInfo._VolumeScene._VolumeDataset = _Volume._GlobalDataset;

            _ScaledDatasetRatio = info._VolumePreset._Scale.x / (_GlobalInfo._VolumeScene._VolumeDataset.scaleX / 1000f);

            Tester.Log("DATASET NAME " + _GlobalInfo._VolumeScene._VolumeDataset.DatasetName, "green");
        }

        yield return null;
    }

    /// <summary>
    /// Called on each VR pan so the saved preset follows where the parent was moved.
    /// </summary>
    private void UpdateTargetParentPosition(Vector3 parentPosition)
    {
        _GlobalInfo._VolumePreset._ParentPosition = parentPosition;
    }








    /// <summary>
    /// Works only after UpdateValues has set _DICOMInitialized and only when the network check
    /// passes.
    /// </summary>
    void EnableInteraction()
    {
        if (_DICOMInitialized)
        {
            if (!NetworkManager.Instance.CheckNet(false)) return;
            _VolumeObject.GetComponent<XRGrabInteractable>().enabled = true;
            _VolumeObject.GetComponent<Collider>().enabled = true;
        }
    }

    /// <summary>
    /// Has no initialization check, so _VolumeObject must already have its grab and collider
    /// components.
    /// </summary>
    void DisableInteraction()
    {

        Tester.Log("ENABLE DICOM INT", "white");
        _VolumeObject.GetComponent<XRGrabInteractable>().enabled = false;
        _VolumeObject.GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// worldPositionStays is true, so the slice holder keeps its world pose and then moves with the
    /// volume while it is grabbed.
    /// </summary>
    void AttachSliceHolder()
    {
        _SliceHolder.transform.SetParent(_VolumeObject.transform, true);
    }

    /// <summary>
    /// Puts the slice holder back under this holder on release, again keeping its world pose.
    /// </summary>
    void DettachSliceHolder()
    {
        _SliceHolder.transform.SetParent(transform, true);
    }



    /// <summary>
    /// For example, with a start of 0.3 and newModifier 2, the scale becomes 2 and the distance
    /// 0.6; a second call with 2 leaves the scale at 2 and makes the distance 1.2.
    /// </summary>
    public void SetScaleModifier(float newModifier)
    {
        _CurrentScaleModifier = newModifier;
        _CurrentDistanceModifier *= newModifier;
        Tester.Log("CURRENT MOD " + _CurrentDistanceModifier);

        UpdateScale?.Invoke();
    }
    public float GetScaleModifier() {  return _CurrentScaleModifier; }


    public void SetStartingScale(Vector3 startingScale) { _startingScale = startingScale; }
    public Vector3 GetStartingScale() { return _startingScale; }



    [ContextMenu("Upload Current DICOM")]
    public void UploadDICOMFile()
    {
    }

    public IEnumerator InitializeFeature(System.Action<DICOMInfoHolder> actionOnSelf = null, System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null, object[] parameters = null)
    {
        // Start loading everything that we need to load
        HelperFunctions.InitializeDICOMFolders();

        // Saved before anything can move the container, so it keeps the default position.
        _ContainerDefaultPosition = transform.localPosition;


        // The volume is created only if none is assigned; an assigned _VolumeObject skips the
        // follow-target setup and the default info.
        if (_VolumeObject == null)
        {
            _VolumeObject = Instantiate(_PrefabDICOM, transform);
            _VolumeObject.transform.localPosition = Vector3.zero;
            _SliceHolder._Target = _VolumeObject.transform;
            _CutoffBoxHolder._Target = _VolumeObject.transform;
            _PinHolder._Target = _VolumeObject.transform;
            _DistanceHolder._Target = _VolumeObject.transform;


            // Runs after the follow-targets point at the new volume and before _Volume and the
            // default info are read from it.
            actionOnSelf?.Invoke(this);

            if (_VolumeObject != null)
            {
                _Volume = _VolumeObject.GetComponent<VolumeRenderedObject>();
                InitializeDICOMInformation();




                onSuccess?.Invoke();
            }
            else
            {
                onError?.Invoke();
                yield break;
            }
        }

        // In VR, interaction is turned off while loading runs and turned back on when it ends.
        if (AppManager.Instance._IsVR)
        {
            // Disable interactions on loading
            LoadingUIManager.Instance._OnLoadingStarted += DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished += EnableInteraction;
        }



        // Grab and release reparent the slice holder; these delegates must exist before
        // UpdateValues creates the controllers.
        OnVolumeGrab = () =>
        {
            AttachSliceHolder();

        };
        OnVolumeRelease = () =>
        {
            DettachSliceHolder();
        };


        yield return null;

    }

    /// <summary>
    /// Builds a new record from the current transforms, the main camera and _Volume, so
    /// _VolumeObject, _Volume and Camera.main must all be set first.
    /// </summary>
    private void InitializeDICOMInformation()
    {


        // Save UNASSIGNED DICOM
        _GlobalInfo = new DICOMInformation();
        _GlobalInfo._VolumePreset._Position = _VolumeObject.transform.localPosition;


        _GlobalInfo._VolumePreset._ParentPosition = transform.localPosition;
        _GlobalInfo._VolumePreset._Rotation = transform.localRotation;

        _GlobalInfo._VolumePreset._Scale = _VolumeObject.transform.localScale;

        _GlobalInfo._VolumePreset._TransferFunction = TransferFunctionDatabase.CreateTransferFunction();

        _GlobalInfo._VolumePreset._Density = DICOMConstants._DENSITYDEFAULT / 1f;
        // Normalizing HU min and max against their own range sets the visible range to the ends of
        // the scale.
        _GlobalInfo._VolumePreset._VisibleRangeMin = HUScaleTransform.NormalizedValue(DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX);
        _GlobalInfo._VolumePreset._VisibleRangeMax = HUScaleTransform.NormalizedValue(DICOMConstants._HUSCALEMAX, DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX);
        _GlobalInfo._VolumePreset._RenderMode = VolumeRenderMode.DirectVolumeRendering;

        _GlobalInfo._VolumePreset._CameraPositionPC = Camera.main.transform.localPosition;
        _GlobalInfo._VolumePreset._CameraRotationPC = Camera.main.transform.localRotation;

        _GlobalInfo._VolumeScene._VolumePreset = _GlobalInfo._VolumePreset;
        _GlobalInfo._VolumeScene._VolumeDataset = _Volume._GlobalDataset;

        // The slice angle is 2 in VR and 0 on PC.
        _GlobalInfo._VolumeScene._SliceAngle = AppManager.Instance._IsVR ? 2 : 0;

        _GlobalInfo._VolumeScene._SlicingPanelPosition = new Vector3(0, 0, 0.5f);
        _GlobalInfo._VolumeScene._SlicingPanelRotation = Quaternion.identity;

        _GlobalInfo._VolumeScene._CutOutBoxPosition = DICOMConstants._CUTOFF_LOCAL_POSITION;
        _GlobalInfo._VolumeScene._CutOutBoxRotation = Quaternion.identity;
        _GlobalInfo._VolumeScene._CutOutBoxScale = DICOMConstants._CUTOFF_LOCALSCALE;
        _GlobalInfo._VolumeScene._CutOutMode = CutoutType.Exclusive;

        _GlobalInfo._VolumeScene._SceneTools = "";

    }
    /// <summary>
    /// Unsubscribes first, waits for the volume's own teardown, then drops references and destroys
    /// the object and this component.
    /// </summary>
    public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
    {
        // Cleanup
        if (AppManager.Instance._IsVR)
        {
            LoadingUIManager.Instance._OnLoadingStarted -= DisableInteraction;
            LoadingUIManager.Instance._OnLoadingFinished -= EnableInteraction;
        }
        else if (GetComponent<ModelTransformInteractionControllerPC>() != null)
        {
            GetComponent<ModelTransformInteractionControllerPC>().OnObjectHold = null;
            GetComponent<ModelTransformInteractionControllerPC>().OnObjectRelease = null;
        }
        else
        {
            TesterLogger.LogError("Missing ModelTransformInteractionControllerPC component");
        }

        yield return _Volume.DestroyFeature();

        Tester.Log("DICOM DELETED");
        _Volume = null;
        _GlobalInfo = null;
        Destroy(_VolumeObject);
        instance = null;
        Destroy(this);
    }


    #endregion
}


/// <summary>
/// Keeps the preset and the scene in step: setting the preset also stores it in the scene, and
/// setting the scene takes its preset; setting the scene to null throws when value is read.
/// </summary>
[System.Serializable]
public class DICOMInformation
{
    public DICOMVolumePreset _VolumePreset
    {
        get { return _volumePreset; }
        set { _volumePreset = value; _VolumeScene._VolumePreset = value; }
    }
    public DICOMVolumeScene _VolumeScene
    {
        get { return _volumeScene; }
        set { _volumeScene = value; _volumePreset = value._VolumePreset; }
    }
    DICOMVolumePreset _volumePreset = new DICOMVolumePreset();
    DICOMVolumeScene _volumeScene = new DICOMVolumeScene();
}
