/*
 * Boots and tears down the DICOM module as a singleton that wires its sub-managers together.
 * InitializeFeature disables desktop selection controllers, runs platform set-up, instantiates the
 * main module and the platform UI under itself, caches each sub-manager's singleton, then enlists
 * DICOMInfoHolder start-up; a callback from that start-up fills _GetScaleModifier and enlists
 * every other sub-manager in sequence before starting the UI manager. DestroyFeature enlists each
 * teardown, and after the info holder's finishes, re-enables the desktop controllers and destroys
 * this GameObject. Scale changes flow through delegates: DICOMInfoHolder.UpdateScale starts as
 * ScaleUpdated and, in VR, is replaced by the tools manager's handler.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using LanteMex;
using LanteMex.Tools;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using System;

public class DICOMModuleManager : ModuleManager, IFeature
{

    public static DICOMModuleManager Instance { get; private set; }

    public DICOMInfoHolder DICOMInfoHolder { get; private set; }
    public DICOMManipulation DICOMManipulation { get; private set; }
    public DICOMColorManager DICOMColorManager { get; private set; }
    public DICOMLibraryManager DICOMLibraryManager { get; private set; }
    public DICOMShaderManager DICOMShaderManager { get; private set; }
    public DICOMCullingToolsManager DICOMCullingToolsManager { get; private set; }
    public DICOMScenesManager DICOMScenesManager { get; private set; }
    public CloudManager CloudManager { get; private set; }
    public ShareHashManager ShareHashManager { get; private set; }
    public DICOMUIManager DICOMUIManager { get; private set; }

    public GameObject _PlatformController;
    public GameObject _MainDICOMModule;
    public DICOMToolsManager DICOMToolsManager;
    public Action HandleToolLoading;
    public Func<float> _GetScaleModifier;
    public Action ScaleUpdated;
    public GameObject _UIModuleDesktop;
    public GameObject _UIModuleVR;

    /// <summary>
    /// Incremented once per InitializeModules call in VR for the extra tools feature.
    /// </summary>
    public int _DICOMModules = 7;
    private int _modulesLoaded = 0;
    /// <summary>
    /// Started in Awake, so it times from this component's creation.
    /// </summary>
    public Stopwatch sw = new Stopwatch();

    [SerializeField]
    private ToolSettings _toolSettings;


    private void Awake()
    {
        sw.Start();
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Only the duplicate component is destroyed; its GameObject stays.
            Destroy(this);
        }
    }
    private void InitializeModules(Action onComplete)
    {
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMManipulation.InitializeFeature(), () => UpdateProgress("")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMColorManager.InitializeFeature(), () => UpdateProgress("")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMLibraryManager.InitializeFeature(), () => UpdateProgress("")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMShaderManager.InitializeFeature(), () => UpdateProgress("")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMCullingToolsManager.InitializeFeature(), () => UpdateProgress("")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMScenesManager.InitializeFeature(), () => UpdateProgress("PlaceHOLDER")));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(CloudManager.InitializeFeature(), () => UpdateProgress("PlaceHOLDER")));
        // The library and scenes managers are passed in so the share manager works with the same
        // instances.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ShareHashManager.InitializeFeature(null, null, null, null, DICOMLibraryManager, DICOMScenesManager), () => UpdateProgress("PlaceHOLDER")));
        if (AppManager.Instance._IsVR)
        {
            _DICOMModules++;
            // GetScaleModifier is passed as a delegate, so the tools manager reads the current
            // modifier each time instead of a value fixed at start-up.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMToolsManager.InitializeFeature(new DICOMToolsManagerDependencies(_toolSettings, _toolsProfile, _toolsProfile.GetModule(AppModule.Dicom), GetScaleModifier)), onFeatureComplete: () =>
            {
                // Replaces the ScaleUpdated handler set during DICOMInfoHolder start-up, so in VR
                // scale updates go to the tools manager.
                DICOMInfoHolder.UpdateScale = DICOMToolsManager.UpdateScale;
                HandleToolLoading = DICOMToolsManager.PrepareToolLoading;
            }));
        }
        
        // Runs as soon as the features are enlisted; this method does not wait for any of them to
        // finish.
        onComplete?.Invoke();
    }

    private void InitializeUIModule()
    {
        CoroutineInvoker.Instance.StartCoroutine(DICOMUIManager.InitializeFeature());
    }

    /// <summary> Calls individual mamangers to reset default values</summary>
    public void ResetModule()
    {
        // The tools reset is limited to VR because the tools manager is only initialized there.
        DICOMManipulation.ResetDICOM();
        DICOMCullingToolsManager.ResetSettings();
        if (AppManager.Instance._IsVR)
        {
            DICOMToolsManager.ResetTools();
        }
        // VR standalone reads the first default scheme from the user's color schemes folder; other
        // platforms read it from StreamingAssets/DICOMTransferFunctions.
        DICOMColorManager.ApplyColorScheme(AppManager.Instance._IsVRStandAlone ?
            Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, DICOMConstants._DEFAULT_COLOR_SCHEMES[0]) :
            Path.Combine(Application.streamingAssetsPath, "DICOMTransferFunctions", DICOMConstants._DEFAULT_COLOR_SCHEMES[0]));
        DICOMShaderManager.ResetSettings();
    }

    public float GetScaleModifier()
    {
        // _GetScaleModifier is only set in the DICOMInfoHolder start-up callback; calling this
        // earlier invokes a null delegate and throws NullReferenceException.
        return _GetScaleModifier.Invoke();
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Both controllers are disabled for the module's lifetime and re-enabled on desktop in
        // DestroyFeature.
        LoadingUIManager.Instance.OpenLoadingScreen(true);

        if (_PlatformController.GetComponent<LabelControllerPC>() != null)
        {
            _PlatformController.GetComponent<LabelControllerPC>().enabled = false;
        }
        if (_PlatformController.GetComponent<BoxSelectionController>() != null)
        {
            _PlatformController.GetComponent<BoxSelectionController>().enabled = false;
        }

        if (AppManager.Instance._IsVR)
        {
            yield return _PlatformController.GetComponent<FeaturesInitializer>().InitializeFeature();
        }

        if (_MainDICOMModule != null)
        {
            // The module is placed at a platform-specific local position, rotated 90 degrees about
            // X and parented to this object.
            Instantiate(_MainDICOMModule, AppManager.Instance._IsVR ? DICOMConstants._VR_DEFAULT_LOCAL_POSITION : DICOMConstants._DESKTOP_DEFAULT_LOCAL_POSITION, Quaternion.Euler(90, 0, 0), transform);
            Instantiate(AppManager.Instance._IsVR ? _UIModuleVR : _UIModuleDesktop, transform);
        }

        DICOMToolsManager = new DICOMToolsManager();

        // These singletons are read after Instantiate, which runs Awake on the new active
        // components, where DICOMManipulation sets its instance.
        DICOMInfoHolder = global::DICOMInfoHolder.instance;
        DICOMManipulation = global::DICOMManipulation.instance;
        DICOMColorManager = global::DICOMColorManager.Instance;
        DICOMLibraryManager = global::DICOMLibraryManager.Instance;
        DICOMShaderManager = global::DICOMShaderManager.Instance;
        DICOMCullingToolsManager = global::DICOMCullingToolsManager.Instance;
        DICOMScenesManager = global::DICOMScenesManager.Instance;
        CloudManager = LanteMex.Utilities.Web.CloudManager.Instance;
        ShareHashManager = LanteMex.Utilities.Web.ShareHashManager.Instance;
        DICOMUIManager = global::DICOMUIManager.instance;


        if (!AppManager.Instance._IsVR)
        {
            // On desktop the zoom controller is initialized before the camera reset.
            yield return _PlatformController.GetComponent<PcZoomController>().InitializeFeature();

            CameraController.s_Instance.ResetCamera();
        }

        // The lambda parameter shadows the property name; the third argument is the callback that
        // continues start-up with the scale getter and the sub-manager sequence.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMInfoHolder.InitializeFeature(DICOMInfoHolder => DICOMInfoHolder.UpdateScale = ScaleUpdated, null, () =>
        {
            _GetScaleModifier = DICOMInfoHolder.GetScaleModifier;
            InitializeModules(() => InitializeUIModule());
        }, () => { }, null)));

        // The coroutine ends right after enlisting; the rest of start-up continues through the
        // callback.
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Teardowns run in enlisted order, with the info holder last so the final cleanup runs
        // after every other sub-manager.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMCullingToolsManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMShaderManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMColorManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMLibraryManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMManipulation.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMScenesManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(CloudManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ShareHashManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DICOMInfoHolder.DestroyFeature(), onFeatureComplete: () =>
        {
            if (!AppManager.Instance._IsVR)
            {
                if (_PlatformController.GetComponent<LabelControllerPC>() != null)
                {
                    _PlatformController.GetComponent<LabelControllerPC>().enabled = true;
                }
                if (_PlatformController.GetComponent<BoxSelectionController>() != null)
                {
                    _PlatformController.GetComponent<BoxSelectionController>().enabled = true;
                }

            }

            // Unity defers Destroy to the end of the frame, so clearing Instance afterwards still
            // runs.
            Destroy(gameObject);
            Instance = null;
        }));

        yield return null;
    }
    private void UpdateProgress(string description = "")
    {
    }
}
