/*
 * Manages the loaded volume render: placing it, showing or hiding it, animating it back to
 * defaults and capturing a thumbnail of it from a camera under the volume. UpdateValues keeps the
 * given volume, then either applies the saved preset from the DICOMInformation or runs the reset
 * action, shows the volume and stores a 256x256 thumbnail in its global metadata. The reset action
 * is a multicast delegate built in InitializeFeature from a shared handler plus one platform
 * handler. InitializeFeature must run before UpdateValues or ResetDICOM, because DICOMInfoHolder
 * and the reset handlers are only assigned there.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using System;
using System.Collections;
using UnityEngine;
using UnityVolumeRendering;

/// <summary> Stores values for rotation and movent for manipulating the imported DICOM </summary>
public class DICOMManipulation : MonoBehaviour, IFeature
{
    /// <summary>
    /// Set in Awake and cleared in DestroyFeature; DICOMModuleManager reads it right after
    /// instantiating the module.
    /// </summary>
    public static DICOMManipulation instance;

    private VolumeRenderedObject _volume;
    /// <summary>
    /// Reset targets; InitializeFeature sets them to the zero vector and identity rotation.
    /// </summary>
    private Vector3 _defaultPosition;
    private Quaternion _defaultRotation;
    private Quaternion _defaultCameraRotation;
    public Camera _ScreenshotCamera;

    /// <summary>
    /// Captured again on every UpdateValues call that gets a non-null volume.
    /// </summary>
    private Vector3 _volumeScaleStart;

    private bool _upScaling = false;
    private bool _downScaling = false;

    /// <summary>
    /// Gates the reset lerps so they never touch an unset volume; no shown code sets it back to
    /// false.
    /// </summary>
    private bool _initialized = false;

    DICOMInfoHolder DICOMInfoHolder;

    /// <summary>
    /// SetupBackend subscribes before the platform handler, so the lerps are started before the VR
    /// log or desktop camera reset; each extra InitializeFeature call would subscribe every handler
    /// again.
    /// </summary>
    private Action OnResetDICOM;
    private void Awake()
    {
        // Singleton
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
        }
    }
    private void ChangeDICOMScale(float scaleModifier)
    {
    }


    #region DICOM API
    /// <summary> Updates _Volume object for manipulating </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
    {
        // A null volume keeps the volume from the previous call, which the preset branch and
        // ShowDICOM then use.
        if (volume != null)
        {
            _volume = volume;
            _volumeScaleStart = _volume.gameObject.transform.localScale;
            _initialized = true;
        }
        if (info != null)
        {
            _volume.gameObject.transform.localPosition = info._VolumePreset._Position;
            _volume.gameObject.transform.localRotation = info._VolumePreset._Rotation;

            DICOMInfoHolder.gameObject.transform.localPosition = info._VolumePreset._ParentPosition;
            // The scale comes from the info holder's starting scale times its dataset ratio, not
            // from the preset.
            DICOMInfoHolder._VolumeObject.transform.localScale = DICOMInfoHolder.GetStartingScale() * DICOMInfoHolder._ScaledDatasetRatio;

            // Both modifiers get the same preset value.
            DICOMInfoHolder._CurrentScaleModifier = DICOMInfoHolder._CurrentDistanceModifier = info._VolumePreset._ScaleModifier;

            if (AppManager.Instance._IsVR == false)
            {
                CameraController.s_Instance.SetCameraPosition(info._VolumePreset._CameraPositionPC);
            }
        }
        else
        {
            // Without a preset, the volume and its container are animated back to their defaults.
            ResetDICOM();
        }



        ShowDICOM();

        // This check comes after ShowDICOM, so a null volume still re-shows the previously stored
        // one before the method stops without a thumbnail.
        if (volume == null)
        {
            yield break;
        }

        // Passing true also finds a camera left inactive by an earlier capture, so it is reused
        // instead of instantiated again.
        if(volume.gameObject.GetComponentInChildren<Camera>(true) == null)
        {
            _ScreenshotCamera = Instantiate(AppManager.Instance._UIData._DICOMScreenshotCamera, volume.transform).GetComponent<Camera>();
            Tester.Error("NULL CAMERA", "red");
        }
        else
        {
            _ScreenshotCamera = volume.gameObject.GetComponentInChildren<Camera>(true);
        }
        // The camera is active only for the capture and switched off right after it.
        _ScreenshotCamera.gameObject.SetActive(true);

        volume._GlobalMetadata.Thumbnail = HelperFunctions.GetScreenShot(_ScreenshotCamera, 256, 256, TextureFormat.RGB24);
        _ScreenshotCamera.gameObject.SetActive(false);

        yield return null;
    }
    public Texture2D GetTextureFromScreenshot()
    {
        // Returns null until UpdateValues has found or created a camera.
        if(_ScreenshotCamera != null)
        {
           return HelperFunctions.GetScreenShot(_ScreenshotCamera, 256, 256, TextureFormat.RGB24);
        }
        return null;
    }

    /// <summary> Enables rendering and collider for _Volume object </summary>
    public void ShowDICOM()
    {
        // Nothing is shown until the volume has a dataset.
        if (_volume != null && _volume._GlobalDataset != null)
        {
            _volume.gameObject.GetComponent<MeshRenderer>().enabled = true;
            _volume.gameObject.GetComponent<Collider>().enabled = true;
        }
    }
    public void ForceShowDICOM()
    {
        // Skips the checks in ShowDICOM and goes to the info holder's volume object directly.
        DICOMInfoHolder.instance._VolumeObject.GetComponent<MeshRenderer>().enabled = true;
        DICOMInfoHolder.instance._VolumeObject.GetComponent<Collider>().enabled = true;

    }

    /// <summary> Disables rendering and collider for _Volume object </summary>
    public void HideDICOM()
    {
        if (_volume != null)
        {
            _volume.gameObject.GetComponent<MeshRenderer>().enabled = false;
            _volume.gameObject.GetComponent<Collider>().enabled = false;
        }
    }

    /// <summary> Sets whether the object is being upscaled </summary>
    public void UpscaleDICOM(bool scaling)
    {
        _upScaling = scaling;
    }

    /// <summary> Sets whether the object is being downscaled </summary>
    public void DownscaleDICOM(bool scaling)
    {
        _downScaling = scaling;
    }
    #endregion DICOM API
    /// <summary> Resets DICOM _Volume object set by UpdateValues </summary>
    public void ResetDICOM()
    {
        OnResetDICOM?.Invoke();
    }

    private void SetupBackend()
    {
        OnResetDICOM += () =>
        {
            // Guards against a reset before any volume was given to UpdateValues.
            if (_initialized && _volume.gameObject != null)
            {
                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalPosition(_volume.gameObject.transform, _defaultPosition, Consts.LERPING_SPEED));
                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalRotation(_volume.gameObject.transform, _defaultRotation, Consts.LERPING_SPEED));

                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpLocalPosition(DICOMInfoHolder.gameObject.transform, DICOMInfoHolder._ContainerDefaultPosition, Consts.LERPING_SPEED));
                // The container scale is lerped from its current value to one and written back
                // through the callback on each step.
                CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpVector3(DICOMInfoHolder.gameObject.transform.localScale, Vector3.one, Consts.LERPING_SPEED, scale => DICOMInfoHolder.gameObject.transform.localScale = scale));
            }
        };
    }
    private void SetupBackend_VR()
    {
        OnResetDICOM += () =>
        {
            Tester.PrintString("DICOM RESSETI", "white");
        };
    }
    private void SetupBackend_Desktop()
    {
        OnResetDICOM += () =>
        {
            CameraController.s_Instance?.ResetCamera();
        };
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;

        _defaultPosition = Vector3.zero;
        _defaultRotation = Quaternion.identity;

        SetupBackend();

        if(AppManager.Instance._IsVR)
        {
            SetupBackend_VR();
        }
        else
        {
            SetupBackend_Desktop();
        }
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        instance = null;
        yield return null;
    }
}
