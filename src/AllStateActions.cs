/*
 * Receives network state messages as string-keyed dictionaries and replays each one on the local
 * client by calling into the Anatomy, Ultrasound and DICOM module managers and their UI managers.
 * Start wraps each private handler in a SetNetAction delegate, keeps it in a field and appends it
 * to the static ONetList, so the order of those calls fixes each handler's position in the list.
 * Every handler reads its own keys from the payload and unboxes them to the types it expects. Many
 * handlers branch on AppManager.Instance's active module and on whether the client runs on
 * desktop, mobile or VR. Slow work such as scene and DICOM loading runs in coroutines on
 * CoroutineInvoker, and some handlers change Photon player properties or static NetworkManager
 * flags that other handlers read later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using LanteMex;
using LanteMex.Anatomy;
using UnityEngine.UI;
using LanteMex.Ultrasound;
using LanteMex.Tools;
using LanteMex.Scheduling.Coroutines;
using System.Xml.Serialization;


public class AllStateactions : MonoBehaviour
{
    /// <summary>
    /// Signature every network handler shares: one dictionary of named values taken from a single
    /// message. Handlers read keys by exact, case-sensitive name and unbox them with casts, so a
    /// missing key throws KeyNotFoundException and a value boxed as a different type throws
    /// InvalidCastException.
    /// </summary>
    public delegate void SetNetAction(Dictionary<string, object> nv);

    public static List<System.Action> ActionsList;

    /// <summary>
    /// Filled by Start with one delegate per handler. A handler's index is set by the order of the
    /// Add calls, so inserting a new one anywhere but the end moves the index of every handler
    /// after it. The list is static and shared by all instances, and each Start replaces it with a
    /// fresh list.
    /// </summary>
    public static List<SetNetAction> ONetList;
    /// <summary>
    /// Each handler is held in its own field as well as in ONetList; Start assigns the field and
    /// then appends that same delegate, so the field and the list entry refer to one delegate
    /// object.
    /// </summary>
    private SetNetAction OnSetMode;
    private SetNetAction OnSetRegional;
    private SetNetAction OnSetAction;
    private SetNetAction OnSetSystem;
    private SetNetAction OnSetMicro;
    private SetNetAction OnSetBodyPosition;
    private SetNetAction OnSetBodyRotation;
    private SetNetAction OnSetGender;
    private SetNetAction OnSetMerge;
    private SetNetAction OnSetSelect;
    private SetNetAction OnSetZoom;
    private SetNetAction OnReset;
    private SetNetAction OnSetMuscleLevel;
    private SetNetAction OnSearchSelect;
    private SetNetAction OnSetMultiSelect;
    private SetNetAction OnSetTopographicSubSystem;
    private SetNetAction OnSetTopographicReset;
    private SetNetAction OnSetTopographicLines;
    private SetNetAction OnSetGrowth;
    private SetNetAction OnSetSpur;
    private SetNetAction OnSetPain;
    private SetNetAction OnSetPaintActive;
    private SetNetAction OnSetDissolve;
    private SetNetAction OnSetExplode;
    private SetNetAction OnSetWebViewer;
    private SetNetAction OnSetToolSpawn;
    private SetNetAction OnSetToolsHide;
    private SetNetAction OnSetToolsRemoval;
    private SetNetAction OnSetToolsClear;
    private SetNetAction OnSetToolsClearAll;
    private SetNetAction OnSetToolObjectSize;
    private SetNetAction OnSetToolDensity;
    private SetNetAction OnSetToolBrushSize;
    private SetNetAction OnSetToolHue;
    private SetNetAction OnSetToolSat;
    private SetNetAction OnSetToolBright;
    private SetNetAction OnSetPaintCreateLine;
    private SetNetAction OnSetPaintAddPoint;
    private SetNetAction OnSetStartDissolve;
    private SetNetAction OnSetStopDissolve;
    private SetNetAction OnSetWhileDissolve;
    private SetNetAction OnSetSystemDissolve;
    private SetNetAction OnSetChangeURL;
    private SetNetAction OnSetHideSelected;
    private SetNetAction OnSetIsolate;
    private SetNetAction OnSetFade;
    private SetNetAction OnSetFadeOther;
    private SetNetAction OnSetFeatures;
    private SetNetAction OnSetParts;
    private SetNetAction OnSetSurfaces;
    private SetNetAction OnSetMapSelect;
    private SetNetAction OnSetMapDeSelect;
    private SetNetAction OnSetMapHighlight;
    private SetNetAction OnSetSceneData;
    private SetNetAction OnSetChangedPartStateData;
    private SetNetAction OnSetDiagramExpand;
    private SetNetAction OnSetDiagramSelect;
    private SetNetAction OnSetExplodeSlider;
    private SetNetAction OnSetResetDissolve;
    private SetNetAction OnSetViewport;
    private SetNetAction OnSetClientFunctions;
    private SetNetAction OnSetPaintClear;
    private SetNetAction OnSetMultiselectPart;
    private SetNetAction OnSetMultiSelectSelection;
    private SetNetAction OnSetDeselect;
    private SetNetAction OnSetStopAnimation;
    private SetNetAction OnSetPauseAnimation;
    private SetNetAction OnSetLoopAnimation;
    private SetNetAction OnSetClientMic;
    private SetNetAction OnSetChangeClientNameColor;
    private SetNetAction OnSetFocusItem;
    private SetNetAction OnSetOutline;
    private SetNetAction OnSetMicroDissect;
    private SetNetAction OnSetBodyScale;
    private SetNetAction OnSetDrag;
    private SetNetAction OnSetResetPartTool;
    private SetNetAction OnSetSyncAvatarPart;
    private SetNetAction OnSetSpawnAvatarsFromNet;
    private SetNetAction OnSetResetMicroscopic;
    private SetNetAction OnSetDragDissolveVR;
    private SetNetAction OnSetToggleClinicalList;
    private SetNetAction OnSetToggleClinical;
    private SetNetAction OnSetToggleCadaverList;
    private SetNetAction OnSetToggleCadaver;
    private SetNetAction OnSetMoveProbe;
    private SetNetAction OnSetProbe;
    private SetNetAction OnSetProbeSettings;

    //DICOM TOOLS
    private SetNetAction OnSetDicomSlice;
    private SetNetAction OnSetDicomCutOff;
    private SetNetAction OnSetDicomShaders;

    //DWCPE
    private SetNetAction OnSetLoadDicomFile;
    private SetNetAction OnSetLoadDicomPreset;
    private SetNetAction OnSetApplyDicomColorScheme;
    private SetNetAction OnSetLoadDicomScene;

    private SetNetAction OnSetDicomModelLoaded;
    private SetNetAction OnSetDicomDrag;
    private SetNetAction OnSetActivateDicomTool;
    private SetNetAction OnSetPlaceDicomTool;
    private SetNetAction OnSetRemoveDicomTool;
    private SetNetAction OnSetAdjustDicomTool;

    private SetNetAction OnSetLoadingScreen;
    private SetNetAction OnForceSendAvatar;
    private SetNetAction OnForceGrabEnd;
    private SetNetAction OnNetworkGrab;
    private SetNetAction OnProfAvatarToggled;

    /// <summary>
    /// Builds ONetList in one fixed sequence of assign-then-append pairs; to register a new
    /// handler, declare a field, assign the method and append it at the end of this sequence.
    /// </summary>
    private void Start()
    {
        Tester.Log("ALL STATE ACTIONS", "white");
        // A new list is created on every Start, so earlier registrations are dropped rather than
        // added a second time.
        ONetList = new List<SetNetAction>();

        //DATA
        OnSetMode = SetMode;
        ONetList.Add(OnSetMode);

        OnSetRegional = SetRegional;
        ONetList.Add(OnSetRegional);

        OnSetAction = SetAnimation;
        ONetList.Add(OnSetAction);

        OnSetSystem = SetSystem;
        ONetList.Add(OnSetSystem);

        OnSetMicro = SetMicro;
        ONetList.Add(OnSetMicro);

        OnSetBodyPosition = SetBodyPosition;
        ONetList.Add(OnSetBodyPosition);

        OnSetBodyRotation = SetBodyRotation;
        ONetList.Add(OnSetBodyRotation);

        OnSetGender = SetGender;
        ONetList.Add(OnSetGender);

        OnSetMerge = SetMerge;
        ONetList.Add(OnSetMerge);

        OnSetSelect = SetSelect;
        ONetList.Add(OnSetSelect);

        OnSetZoom = SetZoom;
        ONetList.Add(OnSetZoom);

        OnReset = SetReset;
        ONetList.Add(OnReset);

        OnSetMuscleLevel = SetMuscleLevel;
        ONetList.Add(OnSetMuscleLevel);

        OnSearchSelect = SetSearchSelect;
        ONetList.Add(OnSearchSelect);

        OnSetMultiSelect = SetMultiSelect;
        ONetList.Add(OnSetMultiSelect);

        OnSetTopographicSubSystem = SetTopographicSubSystem;
        ONetList.Add(OnSetTopographicSubSystem);

        OnSetTopographicReset = SetTopographicReset;
        ONetList.Add(OnSetTopographicReset);

        OnSetTopographicLines = SetTopographicLines;
        ONetList.Add (OnSetTopographicLines);

        OnSetGrowth = SetGrowth;
        ONetList.Add(OnSetGrowth);

        OnSetSpur = SetSpur;
        ONetList.Add(OnSetSpur);

        OnSetPain = SetPain;
        ONetList.Add(OnSetPain);

        OnSetPaintActive = SetPaintActive;
        ONetList.Add(OnSetPaintActive);

        OnSetDissolve = SetDissolve;
        ONetList.Add(OnSetDissolve);

        OnSetExplode = SetExplode;
        ONetList.Add(OnSetExplode);

        OnSetWebViewer = SetWebViewer;
        ONetList.Add(OnSetWebViewer);

        OnSetToolSpawn = SetToolSpawn;
        ONetList.Add(OnSetToolSpawn);

        OnSetToolsHide = SetToolsHide;
        ONetList.Add(OnSetToolsHide);

        OnSetToolsRemoval = SetArtifactRemoval;
        ONetList.Add(OnSetToolsRemoval);

        OnSetToolsClear = SetToolsClear;
        ONetList.Add(OnSetToolsClear);

        OnSetToolsClearAll = SetToolsClearAll;
        ONetList.Add(OnSetToolsClearAll);

        OnSetToolObjectSize = SetToolObjectSize;
        ONetList.Add(OnSetToolObjectSize);

        OnSetToolDensity = SetToolDensity;
        ONetList.Add(OnSetToolDensity);

        OnSetToolBrushSize = SetToolBrushSize;
        ONetList.Add(OnSetToolBrushSize);

        OnSetToolHue = SetToolHue;
        ONetList.Add(OnSetToolHue);

        OnSetToolSat = SetToolSat;
        ONetList.Add(OnSetToolSat);

        OnSetToolBright = SetToolBright;
        ONetList.Add(OnSetToolBright);

        OnSetPaintCreateLine = SetPaintCreateLine;
        ONetList.Add(OnSetPaintCreateLine);

        OnSetPaintAddPoint = SetPaintAddPoint;
        ONetList.Add(OnSetPaintAddPoint);

        OnSetStartDissolve = SetStartDissolve;
        ONetList.Add(OnSetStartDissolve);

        OnSetStopDissolve = SetStopDissolve;
        ONetList.Add(OnSetStopDissolve);

        OnSetWhileDissolve = SetWhileDissolve;
        ONetList.Add(OnSetWhileDissolve);

        OnSetSystemDissolve = SetSystemDissolve;
        ONetList.Add(OnSetSystemDissolve);

        OnSetChangeURL = SetChangeURL;
        ONetList.Add(OnSetChangeURL);

        OnSetHideSelected = SetHideSelected;
        ONetList.Add(OnSetHideSelected);

        OnSetIsolate = SetIsolate;
        ONetList.Add(OnSetIsolate);

        OnSetFade = SetFade;
        ONetList.Add(OnSetFade);

        OnSetFadeOther = SetFadeOther;
        ONetList.Add(OnSetFadeOther);

        OnSetFeatures = SetFeatures;
        ONetList.Add(OnSetFeatures);

        OnSetParts = SetParts;
        ONetList.Add(OnSetParts);

        OnSetSurfaces = SetSurfaces;
        ONetList.Add(OnSetSurfaces);

        OnSetMapSelect = SetMapSelect;
        ONetList.Add(OnSetMapSelect);

        OnSetMapDeSelect = SetMapDeSelect;
        ONetList.Add(OnSetMapDeSelect);

        OnSetMapHighlight = SetMapHighlight;
        ONetList.Add(OnSetMapHighlight);

        OnSetSceneData = SetSceneData;
        ONetList.Add(OnSetSceneData);

        OnSetChangedPartStateData = SetChangedPartStateData;
        ONetList.Add(OnSetChangedPartStateData);

        OnSetDiagramExpand = SetDiagramExpand;
        ONetList.Add(OnSetDiagramExpand);

        OnSetDiagramSelect = SetDiagramSelect;
        ONetList.Add(OnSetDiagramSelect);

        OnSetExplodeSlider = SetExplodeSlider;
        ONetList.Add(OnSetExplodeSlider);

        OnSetResetDissolve = SetResetDissolve;
        ONetList.Add(OnSetResetDissolve);

        OnSetViewport = SetViewport;
        ONetList.Add(OnSetViewport);

        OnSetClientFunctions = SetClientFunctions;
        ONetList.Add(OnSetClientFunctions);

        OnSetPaintClear = SetPaintClear;
        ONetList.Add(OnSetPaintClear);

        OnSetMultiselectPart = SetMultiselectPart;
        ONetList.Add(OnSetMultiselectPart);

        OnSetMultiSelectSelection = SetMultiSelectSelection;
        ONetList.Add(OnSetMultiSelectSelection);

        OnSetDeselect = SetDeSelect;
        ONetList.Add(OnSetDeselect);

        OnSetStopAnimation = SetStopAnimation;
        ONetList.Add(OnSetStopAnimation);

        OnSetPauseAnimation = SetPauseAnimation;
        ONetList.Add(OnSetPauseAnimation);

        OnSetLoopAnimation = SetLoopAnimation;
        ONetList.Add(OnSetLoopAnimation);

        OnSetClientMic = SetClientMic;
        ONetList.Add(OnSetClientMic);

        OnSetChangeClientNameColor = SetChangeClientNameColor;
        ONetList.Add(OnSetChangeClientNameColor);
        
        OnSetFocusItem = SetFocusItem;
        ONetList.Add(OnSetFocusItem);
        
        OnSetOutline = SetOutline;
        ONetList.Add(OnSetOutline);
        
        OnSetMicroDissect = SetMicroDissect;
        ONetList.Add(OnSetMicroDissect);

        OnSetBodyScale = SetBodyScale;
        ONetList.Add(OnSetBodyScale);

        OnSetDrag = SetDrag;
        ONetList.Add(OnSetDrag);

        OnSetResetPartTool = SetResetPartTool;
        ONetList.Add(OnSetResetPartTool);

        OnSetSyncAvatarPart = SetSyncAvatarPart;
        ONetList.Add(OnSetSyncAvatarPart);

        OnSetSpawnAvatarsFromNet = SetSpawnAvatarFromNet;
        ONetList.Add(OnSetSpawnAvatarsFromNet);

        OnSetResetMicroscopic = SetResetMicroscopic;
        ONetList.Add(OnSetResetMicroscopic);

        OnSetDragDissolveVR = SetDragDissolveVR;
        ONetList.Add(OnSetDragDissolveVR);

        OnSetToggleClinicalList = SetToggleClinicalList;
        ONetList.Add(OnSetToggleClinicalList);

        OnSetToggleClinical = SetToggleClinical;
        ONetList.Add(OnSetToggleClinical);

        OnSetToggleCadaverList = SetToggleCadaverList;
        ONetList.Add(OnSetToggleCadaverList);

        OnSetToggleCadaver = SetToggleCadaver;
        ONetList.Add(OnSetToggleCadaver);

        OnSetMoveProbe = SetMoveProbe;
        ONetList.Add(OnSetMoveProbe);

        OnSetProbe = SetProbe;
        ONetList.Add(OnSetProbe);

        OnSetProbeSettings = SetProbeSettings;
        ONetList.Add(OnSetProbeSettings);

        OnSetDicomSlice = SetDicomSlice;
        ONetList.Add(OnSetDicomSlice);

        OnSetDicomCutOff = SetDicomCutOff;
        ONetList.Add(OnSetDicomCutOff);

        OnSetDicomShaders = SetDicomShaders;
        ONetList.Add(OnSetDicomShaders);

        OnSetLoadDicomFile = SetLoadDicomFile;
        ONetList.Add(OnSetLoadDicomFile);

        OnSetLoadDicomPreset = SetLoadDicomPreset;
        ONetList.Add(OnSetLoadDicomPreset);

        OnSetApplyDicomColorScheme = SetApplyDicomColorScheme;
        ONetList.Add(OnSetApplyDicomColorScheme);

        OnSetLoadDicomScene = SetLoadDicomScene;
        ONetList.Add(OnSetLoadDicomScene);

        OnSetDicomModelLoaded = SetDicomModelLoaded;
        ONetList.Add(OnSetDicomModelLoaded);

        OnSetDicomDrag = SetDicomDrag;
        ONetList.Add(OnSetDicomDrag);

        OnSetActivateDicomTool = SetActivateDicomTool;
        ONetList.Add(OnSetActivateDicomTool);

        OnSetPlaceDicomTool = SetPlaceDicomTool;
        ONetList.Add(OnSetPlaceDicomTool);

        OnSetRemoveDicomTool = SetRemoveDicomTool;
        ONetList.Add(OnSetRemoveDicomTool);

        OnSetAdjustDicomTool = SetAdjustDicomTool;
        ONetList.Add(OnSetAdjustDicomTool);

        OnSetLoadingScreen = SetLoadingScreen;
        ONetList.Add(OnSetLoadingScreen);

        OnForceSendAvatar = SetForceSendAvatar;
        ONetList.Add(OnForceSendAvatar);

        OnForceGrabEnd = SetForceGrabEnd;
        ONetList.Add(OnForceGrabEnd);

        OnNetworkGrab = SetNetworkGrab;
        ONetList.Add(OnNetworkGrab);

        OnProfAvatarToggled = SetToggleProfAvatar;
        ONetList.Add(OnProfAvatarToggled);

        // The logged count is a quick way to confirm how many handlers were registered after one
        // is added or removed.
        Tester.Log("ACTION LIST SUM: " + ONetList.Count.ToString(), "white");
    }


    /* ++++++++++++++++++++++++++++++++++++++++++ */
    /* +++++++++++NETWORKPACKAGE ACTIONS++++++++++ */
    /* ++++++++++++++++++++++++++++++++++++++++++ */

    #region Network Package Actions
    private void SetNetworkGrab(Dictionary<string, object> nv)
    {
        // Forwards one grab change to the anatomy module; isGrabbed, PartID and UserID must all be
        // present in the payload.
        AnatomyModuleManager.Instance.OnNetworkGrab((bool)nv["isGrabbed"],(string)nv["PartID"],(string)nv["UserID"]);
    }
    
    /// <summary>
    /// Ignores the payload and ends any grab held by the left and then the right VR interactor
    /// instance.
    /// </summary>
    private void SetForceGrabEnd(Dictionary<string, object> nv)
    {
        Org_VRInteractorController.s_LeftHandInstance.ForceGrabEnd();
        Org_VRInteractorController.s_RightHandInstance.ForceGrabEnd();
    }
    private void ShowNetData(Dictionary<string, object> nv)
    {
    }

    /// <summary>
    /// Routes a mode switch to the UI manager of the active module: Anatomy goes to ModelUIManager,
    /// Dicom to DICOMUIManager. For any other module only the log lines run and the payload's Mode
    /// and Value have no effect.
    /// </summary>
    private void SetMode(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MODE", "white");
        ShowNetData(nv);

        Tester.Log("SWITCH TO: " + (string)nv["Mode"], "white");
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            ModelUIManager.s_Instance.FunctionsListener((string)nv["Mode"], (bool)nv["Value"]);
        }
        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            DICOMUIManager.instance.FunctionsListener((string)nv["Mode"], (bool)nv["Value"]);
        }
    }

    /// <summary>
    /// Hands the XmlName and CategoryID strings to the regional UI listener with no module check,
    /// so ModelUIManager.s_Instance has to exist when this message arrives.
    /// </summary>
    private void SetRegional(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET REGIONAL", "white");
        ShowNetData(nv);

        ModelUIManager.s_Instance.RegionalUIManager.RegionalsListener((string)nv["XmlName"], (string)nv["CategoryID"]);
    }

    /// <summary>
    /// The ActionID string goes to the actions UI listener; this handler is stored in the field
    /// OnSetAction.
    /// </summary>
    private void SetAnimation(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET ANIMATION", "white");
        ShowNetData(nv);

        ModelUIManager.s_Instance.ActionsUIManager.ActionsListener((string)nv["ActionID"]);
    }

    /// <summary>
    /// Forwards a system toggle: the System string and the bool Value go unchanged to the systems
    /// UI listener.
    /// </summary>
    private void SetSystem(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET SYSTEM", "white");
        ShowNetData(nv);

        ModelUIManager.s_Instance.SystemsUIManager.SystemsListener((string)nv["System"], (bool)nv["Value"]);
    }

    /// <summary>
    /// The MicroName string goes to the microscopic UI listener.
    /// </summary>
    private void SetMicro(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MICRO", "white");
        ShowNetData(nv);

        ModelUIManager.s_Instance.MicroscopicUIManager.MicroListener((string)nv["MicroName"]);
    }

    /// <summary>
    /// Moves the active module's model holder to the received Position, passing 0.3f as the
    /// duration argument used by every smooth move in this class. Desktop and mobile are tested
    /// before VR and each branch returns, so a client flagged as both never reaches the VR branch.
    /// A module with no branch on the matching platform, such as Ultrasound on desktop, returns
    /// silently; the error is logged only when none of the three platform flags is set.
    /// </summary>
    private void SetBodyPosition(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET BODYPOSITION", "white");

        if(AppManager.Instance._IsDesktop|| AppManager.Instance._IsMobile)
        {
            if(AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                // Non-VR Anatomy moves through the shared non-VR base controller, while non-VR
                // Dicom uses the PC controller on DICOMModuleManager's info holder.
                AnatomyModuleManager.Instance._ModelHolder.GetComponent<ModelTransformInteractionControllerNonVrBase>().SmoothMoveObject((Vector3)nv["Position"], 0.3f);
            }
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                DICOMModuleManager.Instance.DICOMInfoHolder.GetComponent<ModelTransformInteractionControllerPC>().SmoothMoveObject((Vector3)nv["Position"], 0.3f);
                Tester.Log((Vector3)nv["Position"], "white");
            }
            return;
        }
        if(AppManager.Instance._IsVR)
        {
            if(AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                AnatomyModuleManager.Instance._ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().SmoothMoveObject((Vector3)nv["Position"], 0.3f);
            }
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                UltrasoundManager.Instance._modelHolder.GetComponent<ModelTransformInteractionControllerVR>().SmoothMoveObject((Vector3)nv["Position"], 0.3f);
            }
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                // In VR the Dicom target is DICOMInfoHolder's volume object, not the info holder
                // that the desktop branch moves.
                DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().GetComponent<ModelTransformInteractionControllerVR>().SmoothMoveObject((Vector3)nv["Position"], 0.3f);
            }
            return;
        }
        Tester.Error("Missing Product implementation", "red");
    }

    /// <summary>
    /// Uses the same platform and module routing as SetBodyPosition. Non-VR controllers take
    /// rotPosition alongside Rotation, while VR controllers take the rotation alone, so a non-VR
    /// receiver needs rotPosition in the payload.
    /// </summary>
    private void SetBodyRotation(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET BODYROTATION", "white");

        if(AppManager.Instance._IsDesktop||AppManager.Instance._IsMobile)
        {
            if(AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                AnatomyModuleManager.Instance._ModelHolder.GetComponent<ModelTransformInteractionControllerNonVrBase>().SmoothRotObject((Quaternion)nv["Rotation"], (Vector3)nv["rotPosition"], 0.3f);
            }
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                DICOMModuleManager.Instance.DICOMInfoHolder.GetComponent<ModelTransformInteractionControllerPC>().SmoothRotObject((Quaternion)nv["Rotation"], (Vector3)nv["rotPosition"], 0.3f);
            }
            return;
        }
        if(AppManager.Instance._IsVR)
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                AnatomyModuleManager.Instance._ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().SmoothRotObject((Quaternion)nv["Rotation"], 0.3f);
            }
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                UltrasoundManager.Instance._modelHolder.GetComponent<ModelTransformInteractionControllerVR>().SmoothRotObject((Quaternion)nv["Rotation"], 0.3f);
            }
            // The Dicom VR branch first tests that the volume object carries a VR controller,
            // using Unity's implicit bool on the component, and skips the rotation when there is
            // none.
            if (AppManager.Instance._AppModule == AppModule.Dicom && DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>())
            {
                DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().SmoothRotObject((Quaternion)nv["Rotation"], 0.3f);
            }
            return;
        }
        Tester.Error("Missing Product implementation", "red");
    }

    /// <summary>
    /// Anatomy passes GenderState to the systems UI unchanged. Ultrasound reads true as male and
    /// false as female, and calls ChangeShader after the model's gender has been changed.
    /// </summary>
    private void SetGender(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET GENDER", "white");
        if(AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            ModelUIManager.s_Instance.SystemsUIManager.GenderListener((bool)nv["GenderState"]);
        }
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundManager.Instance._systemsManager.ChangeModelGender(((bool)nv["GenderState"]) ? Gender.MALE : Gender.FEMALE); 
            UltrasoundManager.Instance.ChangeShader();
        }
    }

    /// <summary>
    /// The RegionalMerge bool goes to the regional UI merge listener.
    /// </summary>
    private void SetMerge(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MERGE", "white");

        ModelUIManager.s_Instance.RegionalUIManager.MergeListener((bool)nv["RegionalMerge"]);
    }

    /// <summary>
    /// Selects a part by SelectItem without toggling it: OnSelect runs only when the part is not
    /// already selected, so a repeated message leaves it selected. Anatomy spawned parts are looked
    /// up before microscopic parts, so an ID found in both resolves to the anatomy part. Non-VR
    /// clients use BonePartSelectableOnlyDemo in any module; VR clients use BonePartDemo for
    /// Anatomy and the ultrasound selection for Ultrasound.
    /// </summary>
    private void SetSelect(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET SELECT", "white");
        ShowNetData(nv);

        if (!AppManager.Instance._IsVR)
        {
            if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["SelectItem"]))
            {
                var p = AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["SelectItem"])._PartGameObject.GetComponent<BonePartSelectableOnlyDemo>();
                
                if (!p._IsSelected)
                {
                    p.OnSelect();
                }
            }
            else if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey((string)nv["SelectItem"]))
            {
                var p = MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.GetValueOrDefault((string)nv["SelectItem"]).GetComponent<BonePartSelectableOnlyDemo>();

                if (!p._IsSelected)
                {
                    p.OnSelect();
                }
            }
        }
        else
        {
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["SelectItem"]))
                {
                    var p = AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["SelectItem"])._PartGameObject.GetComponent<BonePartDemo>();

                    if (!p._IsSelected)
                    {
                        p.OnSelect();
                    }
                }
                else if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey((string)nv["SelectItem"]))
                {
                    var p = MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.GetValueOrDefault((string)nv["SelectItem"]).GetComponent<BonePartDemo>();

                    if (!p._IsSelected)
                    {
                        p.OnSelect();
                    }
                }
            }
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                Tester.Log("US PART ID: " + (string)nv["SelectItem"], "white");

                // The current ultrasound selection is copied to PrevSelectedPart before the
                // lookup, so with an ID not found in the spawned parts SelectedPart stays as it
                // was and PrevSelectedPart ends up equal to it.
                if (UltrasoundManager.Instance._ultrasoundSelection.SelectedPart != null)
                {
                    UltrasoundManager.Instance._ultrasoundSelection.PrevSelectedPart = UltrasoundManager.Instance._ultrasoundSelection.SelectedPart;
                }
                if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["SelectItem"]))
                {
                    UltrasoundManager.Instance._ultrasoundSelection.SelectedPart = AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["SelectItem"])._PartGameObject;

                    // The organ label shows the translation of the part ID rather than the raw ID,
                    // and HighlightPart runs only after SelectedPart has been replaced.
                    var ItemDescription = Languages.LanguagesController.Instance.ReturnTranslationofId((string)nv["SelectItem"]);

                    UltrasoundManager.Instance._ultrasounduimanager.OrganSelectionText.text = ItemDescription;
                    UltrasoundManager.Instance._ultrasoundSelection.HighlightPart();
                }
            }
        }

            


    }

    /// <summary>
    /// ZoomVelocity is handled only by the desktop or mobile zoom controller; a client that is
    /// neither, such as a VR client, reaches the error log.
    /// </summary>
    private void SetZoom(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET ZOOM", "white");

        if(AppManager.Instance._IsDesktop)
        {
            PcZoomController.s_Instance.ZoomListener((Vector3)nv["ZoomVelocity"]);
            return;
        }
            
        if(AppManager.Instance._IsMobile)
        {
            MobileZoomController.s_Instance.ZoomListener((Vector3)nv["ZoomVelocity"]);
            return;
        }
        
        Tester.Error("Missing Product zoom implementation", "red");
    }

    /// <summary>
    /// Resets the active module. In Anatomy the loading screen is shown first and hidden only by
    /// the callback passed to EnableSystem, so it stays up until system S01 is enabled again after
    /// the cached parts, actions, microscopic parts, feature maps, tools and model holder have been
    /// cleared. Ultrasound resets its probe settings, and Dicom resets its UI before the module.
    /// </summary>
    private void SetReset(Dictionary<string, object> nv)
    {
        Tester.Log("ON RESET", "white");
        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(true);
            AnatomyModuleManager.Instance.AnatomyDataManager.DeleteAndClearCachedSpawnedParts();
            AnatomyModuleManager.Instance.ActionsManager.DeleteAndResetCache();
            AnatomyModuleManager.Instance.MicroscopicManager.DeleteAndResetCache();
            AnatomyModuleManager.Instance.FeatureMappingManager.DeleteAllFeatureMaps();
            AnatomyModuleManager.Instance._ToolsManager.ResetTools();
            // The tools UI reset is an optional callback and is skipped when nothing is subscribed
            // to it.
            AnatomyModuleManager.Instance._ResetToolsUI?.Invoke();
            AnatomyModuleManager.Instance.ResetModelHolder();
            AnatomyModuleManager.Instance.SystemsManager.EnableSystem(true, "S01", delegate { AnatomyModuleManager.Instance.ModelUIManager.SetLoadingScreenActive(false); });
            AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();
        }
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundManager.Instance._ultrasounduimanager.ResetProbeSettings();
        }
        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            DICOMUIManager.instance.ResetModuleUI();
            DICOMModuleManager.Instance.ResetModule();
        }
    }

    /// <summary>
    /// The MuscleLevel string goes to the systems UI listener.
    /// </summary>
    private void SetMuscleLevel(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MUSCLE LEVEL", "white");
        ModelUIManager.s_Instance.SystemsUIManager.MuscleLevelListener((string)nv["MuscleLevel"]);
    }

    /// <summary>
    /// SearchPartID and the IsPart flag go unchanged to the search UI listener.
    /// </summary>
    private void SetSearchSelect(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET SEARCH SELECT", "white");
        ModelUIManager.s_Instance.SearchUIManager.SearchListener((string)nv["SearchPartID"], (bool)nv["IsPart"]);
    }

    /// <summary>
    /// The same Status both switches multi-selection on the selection controller and shows or hides
    /// the part scroll view, which keeps the two in step.
    /// </summary>
    private void SetMultiSelect(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MULTI SELECT", "white");
        PartToolsManager.s_SelectionController.ToggleMultiSelection((bool)nv["Status"]);

        CanvasUIReferencesHolder.s_Instance._PartToolsPanel.PartScrollViewHolder.SetActive((bool)nv["Status"]);
    }

    /// <summary>
    /// The topographic listener receives the lowercase keys id and panelid together with Status.
    /// </summary>
    private void SetTopographicSubSystem(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOPOGRAPHIC SUBSYSTEM", "white");

        ModelUIManager.s_Instance.Topographic.TopographicListener((string)nv["id"], (string)nv["panelid"], (bool)nv["Status"]);
    }

    /// <summary>
    /// Takes no payload values and only calls the topographic reset listener.
    /// </summary>
    private void SetTopographicReset(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOPOGRAPHIC RESET", "white");
        ModelUIManager.s_Instance.Topographic.TopograpicResetListener();
    }

    /// <summary>
    /// Status turns the topographic lines on or off.
    /// </summary>
    private void SetTopographicLines(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOPOGRAPHIC LINES", "white");
        ModelUIManager.s_Instance.Topographic.TopographicLinesListener((bool)nv["Status"]);
    }

    /// <summary>
    /// ToolsId must be boxed as an int, since it is unboxed to int before the cast to ToolsIds.
    /// </summary>
    private void SetGrowth(Dictionary<string, object> nv)
    {
        Tester.Log("SET GROWTH", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.OpenArtifactTool((ToolsIds)((int)nv["ToolsId"]));
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetSpur(Dictionary<string, object> nv)
    {
        Tester.Log("SET SPUR", "white");
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetPain(Dictionary<string, object> nv)
    {
        Tester.Log("SET PAIN", "white");
    }

    /// <summary>
    /// Status switches the generic paint tool on or off.
    /// </summary>
    private void SetPaintActive(Dictionary<string, object> nv)
    {
        Tester.Log("SET PAINT ACTIVE", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.SetPaintActive((bool)nv["Status"]);
    }

    /// <summary>
    /// The open call receives Status only when the dissolve manager is visible and receives false
    /// otherwise, so the value passed is in effect Status &amp;&amp; _IsVisible. Example: Status
    /// true with _IsVisible false passes false; Status false passes false whatever the visibility.
    /// </summary>
    private void SetDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET DISSOLVE", "white");

        if ((bool)nv["Status"])
        {
            if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsVisible)
            {
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetDissolveToolOpen((bool)nv["Status"]);
            }
            else
            {
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetDissolveToolOpen(!((bool)nv["Status"]));
            }
        }
        else
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetDissolveToolOpen((bool)nv["Status"]);
        }
    }

    /// <summary>
    /// Reads lowercase status, unlike most handlers here that read Status; the web viewer handler
    /// below does the same.
    /// </summary>
    private void SetExplode(Dictionary<string, object> nv)
    {
        Tester.Log("SET EXPLODE", "white");
        ModelUIManager.s_Instance.ToolsUIManager.OpenExplodeToolListener((bool)nv["status"]);
    }

    private void SetWebViewer(Dictionary<string, object> nv)
    {
        Tester.Log("SET WEB VIEWER", "white");
        ModelUIManager.s_Instance.ToolsUIManager.OpenWebToolListener((bool)nv["status"]);
    }

    /// <summary>
    /// Spawns a tool artifact at SpawnPos for PartName; NewGroup is passed on to the spawner with
    /// them.
    /// </summary>
    private void SetToolSpawn(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL SPAWN", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.spawner.SpawnListener((Vector3)nv["SpawnPos"], (string)nv["PartName"], (bool)nv["NewGroup"]);
    }

    /// <summary>
    /// toolsid is unboxed straight to ToolsIds. The Dissolve id goes to the UI hide listener, and
    /// every other tool id goes to the generic tools manager with the same status.
    /// </summary>
    private void SetToolsHide(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOLS HIDE", "white");

        if ((ToolsIds)nv["toolsid"] == ToolsIds.Dissolve)
        {
            ModelUIManager.s_Instance.ToolsUIManager.HideDissolveListener((bool)nv["status"]);
        }
        else
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetActiveArtifactToolInActive((ToolsIds)nv["toolsid"], (bool)nv["status"]);
        }
    }
    /// <summary>
    /// Removes the artifact named by artifactID through the spawner; this handler writes no log
    /// line.
    /// </summary>
    private void SetArtifactRemoval(Dictionary<string, object> nv)
    {
        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.spawner.RemoveArtifactListener((string)nv["artifactID"]);
    }
    /// <summary>
    /// Clears whichever artifact tool is active in the generic tools manager; the payload is not
    /// read.
    /// </summary>
    private void SetToolsClear(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOLS CLEAR", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.ClearActiveArtifactTool();
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetToolsClearAll(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOLS CLEAR ALL", "white");
    }

    /// <summary>
    /// This and the density handler below write static fields on GenericToolsManager, so the value
    /// is shared by whatever reads it next rather than set on one tool instance.
    /// </summary>
    private void SetToolObjectSize(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL OBJECT SIZE", "white");
        GenericToolsManager.CurrentToolObjectSize = (float)nv["value"];
    }

    private void SetToolDensity(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL DENSITY", "white");
        GenericToolsManager.CurrentToolObjectDensity = (float)nv["value"];
    }

    /// <summary>
    /// Ultrasound keeps its own static line width in UltrasoundUITools and returns early; every
    /// other module writes the shared brush size.
    /// </summary>
    private void SetToolBrushSize(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL BRUSH SIZE", "white");
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundUITools.CurrentLineWidth = (float)nv["value"];
            return;
        }
        GenericToolsManager.CurrentToolBrushSize = (float)nv["value"];
    }

    /// <summary>
    /// The value Vector3 carries colour channels as x, y and z. In Ultrasound they become a Color
    /// with alpha 1; in other modules the Vector3 goes to the colour selector unchanged.
    /// </summary>
    private void SetToolHue(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL HUE", "white");
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            Vector3 color = (Vector3)nv["value"];
            UltrasoundUITools.CurrentLineColor = new Color(color.x, color.y, color.z);
            return;
        }
        ModelUIManager.s_Instance.ToolsUIManager.ColorSelectListener((Vector3)nv["value"]);
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetToolSat(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL SAT", "white");
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetToolBright(Dictionary<string, object> nv)
    {
        Tester.Log("SET TOOL BRIGHT", "white");
    }

    /// <summary>
    /// Colour (Cvalue) and width (Bvalue) are applied before AddLineListener, so they are already
    /// set when the new line starts. Ultrasound uses its own paint tool and static settings and
    /// returns early.
    /// </summary>
    private void SetPaintCreateLine(Dictionary<string, object> nv)
    {
        Tester.Log("SET PAINT CREATE LINE", "white");
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            Vector3 color = (Vector3)nv["Cvalue"];
            UltrasoundUITools.CurrentLineColor = new Color(color.x, color.y, color.z);
            UltrasoundUITools.CurrentLineWidth = (float)nv["Bvalue"];
            UltrasoundManager.Instance._ultrasoundUITools.paintTool.AddLineListener();
            return;
        }

        ModelUIManager.s_Instance.ToolsUIManager.ColorSelectListener((Vector3)nv["Cvalue"]);
        GenericToolsManager.CurrentToolBrushSize = (float)nv["Bvalue"];

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.AddLineListener();
    }

    /// <summary>
    /// Adds PaintPoint to the paint tool of the active module, Ultrasound's own tool or the generic
    /// one.
    /// </summary>
    private void SetPaintAddPoint(Dictionary<string, object> nv)
    {
        Tester.Log("SET PAINT ADD POINT", "white");
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundManager.Instance._ultrasoundUITools.paintTool.AddPointListener((Vector3)nv["PaintPoint"]);
            return;
        }

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.AddPointListener((Vector3)nv["PaintPoint"]);
    }
    /// <summary>
    /// The three slice dissolve handlers all use the first entry of _DisolveTools and its
    /// SliceDissolvePC component: start takes DissPos, while-dissolve takes DissPos and DissWidth,
    /// and stop takes DissDir and Pos.
    /// </summary>
    private void SetStartDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET START DISSOLVE", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DisolveTools[0].GetComponent<SliceDissolvePC>().StartDissolveListener((Vector3)nv["DissPos"]);
    }

    private void SetStopDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET STOP DISSOLVE", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DisolveTools[0].GetComponent<SliceDissolvePC>().StopDissolveListener((Vector3)nv["DissDir"], (Vector3)nv["Pos"]);
    }

    private void SetWhileDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET WHILE DISSOLVE", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DisolveTools[0].GetComponent<SliceDissolvePC>().WhileDissolveListener((Vector3)nv["DissPos"], (float)nv["DissWidth"]);
    }

    /// <summary>
    /// The System string and Status go to the tools UI's system dissolve listener.
    /// </summary>
    private void SetSystemDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET SYSTEM DISSOLVE", "white");

        ModelUIManager.s_Instance.ToolsUIManager.SystemDissolveListener((string)nv["System"], (bool)nv["Status"]);
    }

    /// <summary>
    /// Only the first web view controller receives NewURL; Enumerable.First throws
    /// InvalidOperationException if the collection is empty.
    /// </summary>
    private void SetChangeURL(Dictionary<string, object> nv)
    {
        Tester.Log("SET CHANGE URL", "white");

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._WebViewManager.webViewControllers.First().URLListener((string)nv["NewURL"]);
    }

    /// <summary>
    /// This and the next three handlers forward Status unchanged to PartToolsManager.s_Instance:
    /// hide selected, isolate, fade and fade other.
    /// </summary>
    private void SetHideSelected(Dictionary<string, object> nv)
    {
        Tester.Log("SET HIDE SELECTED", "white");

        PartToolsManager.s_Instance.HideSelectedListener((bool)nv["Status"]);
    }

    private void SetIsolate(Dictionary<string, object> nv)
    {
        Tester.Log("SET ISOLATE", "white");

        PartToolsManager.s_Instance.Isolate((bool)nv["Status"]);
    }

    private void SetFade(Dictionary<string, object> nv)
    {
        Tester.Log("SET FADE", "white");

        PartToolsManager.s_Instance.Fade((bool)nv["Status"]);
    }

    private void SetFadeOther(Dictionary<string, object> nv)
    {
        Tester.Log("SET FADE OTHER", "white");

        PartToolsManager.s_Instance.FadeOther((bool)nv["Status"]);
    }

    /// <summary>
    /// Status and the lowercase featuremode string go to the feature mapping UI.
    /// </summary>
    private void SetFeatures(Dictionary<string, object> nv)
    {
        Tester.Log("SET FEATURES", "white");

        ModelUIManager.s_Instance.FeatureMappingUIManager.FeaturesListener((bool)nv["Status"], (string)nv["featuremode"]);
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetParts(Dictionary<string, object> nv)
    {
        Tester.Log("SET PARTS", "white");
    }

    /// <summary>
    /// Only logs; no payload key is read.
    /// </summary>
    private void SetSurfaces(Dictionary<string, object> nv)
    {
        Tester.Log("SET SURFACES", "white");
    }

    /// <summary>
    /// Logs every key and value of subFeatureObjects from a ToList snapshot, then selects the map
    /// named by MapID through its BonemapSelect component.
    /// </summary>
    private void SetMapSelect(Dictionary<string, object> nv)
    {
        Tester.Log("SET MAP SELECT", "white");
        foreach (KeyValuePair<string, SubFeatureMap> pair in AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.ToList())
        {
            Tester.Log(pair.Key + " " + pair.Value?.ToString(), "white");
        }
        Tester.Log((string)nv["MapID"], "white");

        AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects[(string)nv["MapID"]].subfeaturegameObject.GetComponent<BonemapSelect>().OnSelect();
    }

    private void SetMapDeSelect(Dictionary<string, object> nv)
    {
        Tester.Log("SET MAP DESELECT", "white");

        // Deselects the map named by MapID, passing false to OnDeselect.
        AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects[(string)nv["MapID"]].subfeaturegameObject.GetComponent<BonemapSelect>().OnDeselect(false);
    }

    /// <summary>
    /// MapID goes to the feature mapping UI's highlight listener.
    /// </summary>
    private void SetMapHighlight(Dictionary<string, object> nv)
    {
        Tester.Log("SET MAP HIGHLIGHT", "white");

        ModelUIManager.s_Instance.FeatureMappingUIManager.HighlightListener((string)nv["MapID"]);

    }

    /// <summary>
    /// Rebuilds a SceneXML from the payload and hands it to WorkSpaceSceneManager's scene load
    /// coroutine. Enum fields arrive as ints and arrays are turned into lists. Part states are not
    /// sent one by one: ConsParts lists runs of consecutive IDs, expanded here into default
    /// entries, and ChangedPartsCount is passed to the loader, while SetChangedPartStateData
    /// delivers changed parts to the same manager separately.
    /// </summary>
    private void SetSceneData(Dictionary<string, object> nv)
    {
        Tester.Log("SET SCENE DATA", "white");

        XmlSerializer serializer = new XmlSerializer(typeof(SceneXML));
        SceneXML newSceneXML = new SceneXML();

        // _IsVR is always set false here whatever the local platform; the VR checks below only
        // decide which dissolve key is read.
        newSceneXML._IsVR = false;
        newSceneXML._ModelMode = (ModelModes)((int)nv["ModelMode"]);
        newSceneXML._ScreenNoteData = ((ScreenNoteData[])nv["ScreenNoteData"]).ToList();
        newSceneXML._FeatureMapInfos = ((FeatureMapInfo[])nv["FeatureMapInfos"]).ToList();
        newSceneXML._LineData = ((LineData[])nv["LineData"]).ToList();
        newSceneXML._ToolArtifacts = ((ToolArtifact[])nv["ToolArtifacts"]).ToList();
        newSceneXML._ToolArtifactGroups = ((ToolArtifactGroup[])nv["ToolArtifactsGroups"]).ToList();
        newSceneXML._ModelHolderValues = (ModelHolderNonVRTransformValues)nv["ModelHolderValues"];
        newSceneXML._MicroHolderValues = (ModelHolderNonVRTransformValues)nv["MicroHolderValues"];
        newSceneXML._ActionHolderValues = (ModelHolderNonVRTransformValues)nv["ActionHolderValues"];
        newSceneXML._ModelCameraPosition = (Vector3)nv["ModelCameraPosition"];
        newSceneXML._MicroCameraPosition = (Vector3)nv["MicroCameraPosition"];
        newSceneXML._ActionCameraPosition = (Vector3)nv["ActionCameraPosition"];
        newSceneXML._ActionId = (string)nv["ActionId"];
        newSceneXML._MicroId = (string)nv["MicroId"];
        newSceneXML._Gender = (Gender)((int)nv["Gender"]);

        // A non-VR client reads DissolveSceneState and a VR client reads DissolveSceneStateVR, so
        // the payload must carry the key that the receiving platform expects.
        if (!AppManager.Instance._IsVR)
        {
            newSceneXML._Dissolve = (DissolveSceneState)nv["DissolveSceneState"];
        }
        if (AppManager.Instance._IsVR)
        {
            newSceneXML._DissolveVR = new DissolveSceneStateVR();
            newSceneXML._DissolveVR = (DissolveSceneStateVR)nv["DissolveSceneStateVR"];
        }

        newSceneXML._ToolsUISceneElements = ((ToolsUISceneElement[])nv["ToolsUISceneElements"]).ToList();

        // Each PartDataCons names a run: the first four characters of StartC are a prefix and the
        // next five a zero-padded number. Substring(4, 5) needs StartC to be at least nine
        // characters long, and int.Parse needs those five characters to be digits.
        PartDataCons[] consparts = (PartDataCons[])nv["ConsParts"];
        Tester.Log(consparts.Length, "white");
        newSceneXML._PartStateData = new();
        foreach(PartDataCons cons in consparts)
        {
            int startCount = int.Parse(cons.StartC.Substring(4, 5));
            // Makes offset + 1 IDs, stopping at 99999. Example: StartC XXXX00098 with offset 3
            // gives XXXX00098, XXXX00099, XXXX00100 and XXXX00101; a start of 99998 with offset 5
            // stops after XXXX99999.
            for(int i =0; i < cons.offset + 1 && startCount + i <= 99999; i++)
            {
                PartStateData pcon = new();
                int count = startCount + i;
                string ccount = count.ToString();
                // PadLeft restores the five-digit width, so 100 becomes 00100 before the prefix is
                // put in front.
                ccount = ccount.PadLeft(5, '0');

                pcon._Id = cons.StartC.Substring(0, 4) + ccount;

                // Every generated entry gets the same defaults: not faded or hidden, local
                // position (10000, 0, 0), zero rotation, an empty tool artifact list, and marked
                // as at its starting position.
                pcon._IsFaded = false;
                pcon._IsHidden = false;
                pcon._LocalPositon = new Vector3(10000, 0, 0);
                pcon._LocalRotation = Vector3.zero;
                pcon._toolArtifacts = new();
                pcon._isAtStartingPosition = true;
                
                newSceneXML._PartStateData.Add(pcon);
            }
        }
        Tester.Log(newSceneXML._PartStateData.Count, "white");
        // The load runs as a Feature through CoroutineInvoker, so this handler returns before the
        // scene has finished loading.
        CoroutineInvoker.Instance.RunFeature(new Feature(WorkSpaceSceneManager.Instance.SceneLoadListener(newSceneXML, (int)nv["ChangedPartsCount"])), null);
    }

    /// <summary>
    /// The ChangedParts array and the StartChanged flag go to
    /// WorkSpaceSceneManager.ReceiveChangedParts.
    /// </summary>
    private void SetChangedPartStateData(Dictionary<string, object> nv)
    {
        Tester.Log("SET CHANGED PART STATE DATA", "white");
        PartStateData[] changedParts = (PartStateData[])nv["ChangedParts"];
        WorkSpaceSceneManager.Instance.ReceiveChangedParts(changedParts, (bool)nv["StartChanged"]);
    }

    /// <summary>
    /// Finds the diagram item whose name label text equals item. The break leaves only the inner
    /// loop, so the search carries on through later layers: the first match in each layer is taken,
    /// and a match in a later layer replaces an earlier one. With no match, the TreeDiagramItem
    /// created on the first line is what gets expanded.
    /// </summary>
    private void SetDiagramExpand(Dictionary<string, object> nv)
    {
        Tester.Log("SET DIAGRAM EXPAND", "white");

        TreeDiagramAndTreeList.TreeDiagramItem netItem = new TreeDiagramAndTreeList.TreeDiagramItem();
        foreach (TreeDiagramAndTreeList.TreeDiagramLayer layer in TreeDiagramAndTreeList.DiagramManager.s_Instance.treeDiagram.layerList)
        {
            foreach (TreeDiagramAndTreeList.TreeDiagramItem item in layer.itemList)
            {
                // Items without a name label are skipped by Unity's null test before their text is
                // compared.
                if (item.nameText && item.nameText.text == (string)nv["item"])
                {
                    netItem = item;
                    break;
                }
            }
        }
        TreeDiagramAndTreeList.DiagramManager.s_Instance.treeDiagram.OnExpendItem(netItem);
    }

    /// <summary>
    /// Uses the same lookup as SetDiagramExpand, with the same rule that a later layer's match
    /// wins, but the found item is selected instead of expanded.
    /// </summary>
    private void SetDiagramSelect(Dictionary<string, object> nv)
    {
        Tester.Log("SET DIAGRAM SELECT", "white");

        TreeDiagramAndTreeList.TreeDiagramItem netItem = new TreeDiagramAndTreeList.TreeDiagramItem();
        foreach (TreeDiagramAndTreeList.TreeDiagramLayer layer in TreeDiagramAndTreeList.DiagramManager.s_Instance.treeDiagram.layerList)
        {
            foreach (TreeDiagramAndTreeList.TreeDiagramItem item in layer.itemList)
            {
                if (item.nameText && item.nameText.text == (string)nv["item"])
                {
                    netItem = item;
                    break;
                }
            }
        }

        netItem.OnSelect();
    }

    /// <summary>
    /// ExplodeValue goes to the Explode tool as if it came from its UI slider.
    /// </summary>
    private void SetExplodeSlider(Dictionary<string, object> nv)
    {
        Tester.Log("SET EXPLODE SLIDER", "white");
        AnatomyModuleManager.Instance._ToolsManager.GetTool<Explode>().UpdateExplosionLevelFromUI((float)nv["ExplodeValue"]);
    }

    /// <summary>
    /// Takes no payload values and resets the generic dissolve tool.
    /// </summary>
    private void SetResetDissolve(Dictionary<string, object> nv)
    {
        Tester.Log("SET RESET DISSOLVE", "white");
        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.ResetDissolveTool();
    }

    /// <summary>
    /// ViewFace values below 6 are unboxed to ViewObjectFace and used to look up one of the target
    /// object's faces, which the object is then turned to; 6 and above reset the object's position
    /// and zoom instead. Example: 2 looks up that face entry, 7 resets.
    /// </summary>
    private void SetViewport(Dictionary<string, object> nv)
    {
        Tester.Log("SET VIEWPORT", "white");

        if ((int)nv["ViewFace"] < 6)
        {
            ViewportManager.ChangeObjectView(ViewportUIListeners.instance._TargetObject, ViewportUIListeners.instance._targetObjectFaces[(ViewObjectFace)nv["ViewFace"]]);
        }
        else
        {
            ViewportManager.ResetObjectPositionAndZoom(ViewportUIListeners.instance._TargetObject);
        }
    }

    /// <summary>
    /// Toggles the client functions, flips ClientWithPrivileges in the local Photon player's custom
    /// properties, and sends the changed table with SetCustomProperties. The static
    /// NetworkManager.ClientWithPrivileges is flipped only in Anatomy and Dicom;
    /// SetActivateDicomTool and the DICOM scene load read it.
    /// </summary>
    private void SetClientFunctions(Dictionary<string, object> nv)
    {
        Tester.Log("SET CLIENT FUNCTIONS", "white");
        NetworkManager.Instance.ToggleClientFunctions();
        ExitGames.Client.Photon.Hashtable cph = new ExitGames.Client.Photon.Hashtable();
        cph = PhotonNetwork.player.CustomProperties;
        // When the key is absent it is added as false rather than flipped, so the first message
        // stores false; after that each message stores the inverse of the value the player
        // properties hold.
        if (!cph.ContainsKey("ClientWithPrivileges"))
            cph.Add("ClientWithPrivileges", false);
        else
            cph["ClientWithPrivileges"] = !(bool)PhotonNetwork.player.CustomProperties["ClientWithPrivileges"];
        PhotonNetwork.player.SetCustomProperties(cph);
        if (AppManager.Instance._AppModule == AppModule.Anatomy || AppManager.Instance._AppModule == AppModule.Dicom)
            NetworkManager.ClientWithPrivileges = !NetworkManager.ClientWithPrivileges;
    }

    /// <summary>
    /// Toggles the local avatar through NetworkManager; the payload is not read.
    /// </summary>
    private void SetToggleProfAvatar(Dictionary<string, object> nv)
    {
        NetworkManager.Instance.ToggleAvatar();
    }

    /// <summary>
    /// Clears the paint of the active module, Ultrasound's own paint tool or the generic one.
    /// </summary>
    private void SetPaintClear(Dictionary<string, object> nv)
    {
        Tester.Log("SET PAINT CLEAR", "white");
        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            UltrasoundManager.Instance._ultrasoundUITools.paintTool.ClearPaint();
            return;
        }

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.paintTool.ClearPaint();
    }

    /// <summary>
    /// Creates a multi-select button for PartId in the anatomy data UI.
    /// </summary>
    private void SetMultiselectPart(Dictionary<string, object> nv)
    {
        Tester.Log("SET MULTI SELECT PART", "white");

        ModelUIManager.s_Instance.AnatomyDataUIManager.CreateMultiSelectButton((string)nv["PartId"]);
    }

    /// <summary>
    /// Matches multi-select rows by the translated label of PartId, not by the ID itself, and flips
    /// the toggle of the first row whose label matches; rows without ItemToggleInfo are passed
    /// over.
    /// </summary>
    private void SetMultiSelectSelection(Dictionary<string, object> nv)
    {
        Tester.Log("SET MULTI SELECT SELECTION", "white");
        Tester.Log((string)nv["PartId"], "white");

        foreach (Transform tran in PartToolsUIManager.s_Instance.PartToolsPanel.MultiselectContent.transform)
        {
            if (tran.GetComponent<ItemToggleInfo>() && tran.GetComponent<ItemToggleInfo>()._LabelText.text == (Languages.LanguagesController.Instance.ReturnTranslationofId((string)nv["PartId"])))
            {
                Tester.Log(tran.GetComponent<ItemToggleInfo>()._LabelText.text, "white");
                tran.GetComponent<ItemToggleInfo>()._Toggle.isOn = !(tran.GetComponent<ItemToggleInfo>()._Toggle.isOn);
                break; // breaks the forloop, since the corresponding Object (MMSelectButton) was found
            }
        }
    }

    /// <summary>
    /// Non-VR clients deselect anatomy parts through the ISelectable interface and microscopic
    /// parts through BonePartSelectableOnlyDemo, both passing true. VR clients handle only anatomy
    /// parts, check with Unity's bool test that the part's GameObject still exists, and pass false;
    /// a microscopic ID has no effect in VR.
    /// </summary>
    private void SetDeSelect(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DESELECT", "white");

        if (!AppManager.Instance._IsVR)
        {
            if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["DeSelectPartID"]))
            {
                AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["DeSelectPartID"])._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);
            }
            else if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey((string)nv["DeSelectPartID"]))
            {
                MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.GetValueOrDefault((string)nv["DeSelectPartID"]).GetComponent<BonePartSelectableOnlyDemo>().OnDeselect(true);
            }
        }
        else
        {
            if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["DeSelectPartID"]))
            {
                if (AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["DeSelectPartID"])._PartGameObject)
                {
                    AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["DeSelectPartID"])._PartGameObject.GetComponent<BonePartDemo>().OnDeselect(false);
                }
            }
        }
    }

    /// <summary>
    /// Stop passes true to StopAnimation; the pause and loop handlers below pass Status instead.
    /// </summary>
    private void SetStopAnimation(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET STOP ANIMATION", "white");

        AnatomyModuleManager.Instance.ActionsManager.StopAnimation(true);
    }

    private void SetPauseAnimation(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET PAUSE ANIMATION", "white");

        AnatomyModuleManager.Instance.ActionsManager.PlayPauseAnimation((bool)nv["Status"]);
    }

    private void SetLoopAnimation(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET LOOP ANIMATION", "white");

        AnatomyModuleManager.Instance.ActionsManager.LoopAnimation((bool)nv["Status"]);
    }

    /// <summary>
    /// Status sets the local microphone through the voice chat manager.
    /// </summary>
    private void SetClientMic(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET CLIENT MIC", "white");

        NetworkManager.Instance._VoiceChatManager.ToggleMic((bool)nv["Status"]);

    }

    /// <summary>
    /// Each module has its own network UI manager; UserID and Status go to the one for the active
    /// module, and other modules only log.
    /// </summary>
    private void SetChangeClientNameColor(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET CHANGE CLIENT NAME COLOR", "white");

        string UserID = (string)nv["UserID"];
        TesterLogger.Log((string)nv["UserID"], "white");

        if (AppManager.Instance._AppModule == AppModule.Anatomy)
        {
            ModelUIManager.s_Instance.NetworkUIManager.ChangeUserNameColor(UserID, (bool)nv["Status"]);
        }

        if (AppManager.Instance._AppModule == AppModule.Ultrasound)
        {
            LanteMex.Ultrasound.UltrasoundManager.Instance.NetworkUIManager.ChangeUserNameColor(UserID, (bool)nv["Status"]);
        }

        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            DICOMUIManager.instance.NetworkUIManager.ChangeUserNameColor(UserID, (bool)nv["Status"]);
        }
    }

    /// <summary>
    /// Toggles focus on the anatomy part named by PartID through its BonePartSelectableOnlyDemo
    /// component; microscopic parts are not looked up.
    /// </summary>
    private void SetFocusItem(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET FOCUS ITEM", "white");
        AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["PartID"])._PartGameObject.GetComponent<BonePartSelectableOnlyDemo>().ToggleFocus((bool)nv["Status"]);
        
    }

    /// <summary>
    /// Status turns the outlines of all subsystems on or off through the systems manager.
    /// </summary>
    private void SetOutline(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET OUTLINE", "white");
        AnatomyModuleManager.Instance.SystemsManager.SetSubSystemsOutlineActive((bool)nv["Status"]);
    }

    /// <summary>
    /// Status is inverted before EnableDissect: Status true disables dissection and false enables
    /// it.
    /// </summary>
    private void SetMicroDissect(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MICRO DISSECT", "white");
        AnatomyModuleManager.Instance.MicroscopicManager.EnableDissect(!((bool)nv["Status"]));
    }

    /// <summary>
    /// Acts only on VR clients; non-VR clients ignore the message. For Dicom with a VR controller
    /// on the volume, the Scale is applied together with the distance scale, scale modifier and
    /// distance modifier from DScale, SModifier and DModifier; any other case scales the Anatomy
    /// model holder.
    /// </summary>
    private void SetBodyScale(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET BODY SCALE", "white");

        if (AppManager.Instance._IsVR)
        {
            if (AppManager.Instance._AppModule == AppModule.Dicom && DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>())
            {
                DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().SmoothScaleObject((Vector3)nv["Scale"], 0.3f);
                DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>().SetDistanceScale((float)nv["DScale"]);
                DICOMInfoHolder.instance.SetScaleModifier((float)nv["SModifier"]);
                DICOMInfoHolder.instance._CurrentDistanceModifier = (float)nv["DModifier"];

                // Pin positions are copied by index up to the smaller of the pin holder's child
                // count and the PPos length. Example: 5 pins and 3 positions move pins 0 to 2 and
                // leave pins 3 and 4 where they are.
                if (((Vector3[])nv["PPos"]).Length != 0)
                {
                    for (int i = 0; i<DICOMModuleManager.Instance.DICOMInfoHolder._PinHolder.transform.childCount && i < ((Vector3[])nv["PPos"]).Length;i++)
                    {
                        DICOMModuleManager.Instance.DICOMInfoHolder._PinHolder.transform.GetChild(i).localPosition = ((Vector3[])nv["PPos"])[i];
                    }
                }
                TesterLogger.Log("GOT DMOD FOR SCALE: " + ((float)nv["DModifier"]).ToString(), "white");
            }
            else
            {
                AnatomyModuleManager.Instance._ModelHolder.GetComponent<ModelTransformInteractionControllerVR>().SmoothScaleObject((Vector3)nv["Scale"], 0.3f);
            }
        }
    }

    /// <summary>
    /// Anatomy parts are tried before microscopic parts and the first hit returns; a PartID found
    /// in neither does nothing.
    /// </summary>
    private void SetDrag(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DRAG", "white");
        if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey((string)nv["PartID"]))
        {
            AnatomyDataManager.Instance._SpawnedParts.GetValueOrDefault((string)nv["PartID"])._PartGameObject.GetComponent<BonePartDemo>().PartMoveListener((Vector3)nv["PartPos"], (Quaternion)nv["PartRot"], 0.3f,(bool)nv["isGrabbed"]);
            return;
        }
        if (MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.ContainsKey((string)nv["PartID"]))
        {
            MicroscopicManager.Instance._SpawnedMicroscopicPartsObjects.GetValueOrDefault((string)nv["PartID"]).GetComponent<BonePartDemo>().PartMoveListener((Vector3)nv["PartPos"], (Quaternion)nv["PartRot"], 0.3f, (bool)nv["isGrabbed"]);
            return;
        }
    }

    /// <summary>
    /// Resets the model holder and closes the part tools panel, then walks every spawned anatomy
    /// part: parts that are not at their starting position get their transform reset, and selected
    /// parts are deselected.
    /// </summary>
    private void SetResetPartTool(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET RESET PART TOOL", "white");
        AnatomyModuleManager.Instance.ResetModelHolder();

        AnatomyModuleManager.Instance.ModelUIManager.PartToolsUIManager.ClosePanelOnChangeMode();

        foreach (PartState partState in AnatomyDataManager.Instance._SpawnedParts.Values)
        {
            if (!partState._PartStateData._isAtStartingPosition)
            {
                partState._PartGameObject.GetComponent<BonePartDemo>().ResetPartTransfrom();
            }

            // Multi-selection decides which selection record counts: the set of selected IDs when
            // it is on, the single selected ID when it is off.
            if (SelectionController.s_MultiSelectionEnabled)
            {
                if (PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(partState._PartStateData._Id))
                {
                    partState._PartGameObject.GetComponent<BonePartDemo>().OnDeselect(true);
                }
            }
            else
            {
                if (PartToolsManager.s_SelectionController._SelectedPartId == partState._PartStateData._Id)
                {
                    partState._PartGameObject.GetComponent<BonePartDemo>().OnDeselect(true);
                }
            }
        }
    }

    /// <summary>
    /// Only avatars already listed in AllNetAvatars are moved; positions and rotations arrive as
    /// parallel arrays and are passed on as lists with the user ID.
    /// </summary>
    private void SetSyncAvatarPart(Dictionary<string, object> nv)
    {
        Vector3[] netPos = ((Vector3[])nv["ObjPositions"]);

        Quaternion[] netRot = ((Quaternion[])nv["ObjRotations"]);

        if (AvatarController.AllNetAvatars.ContainsKey((string)nv["UserID"]))
        {
            AvatarController.AllNetAvatars[(string)nv["UserID"]].SyncObjectMoveListener(netPos.ToList(), netRot.ToList(), 0.3f, (string)nv["UserID"]);
        }
    }

    /// <summary>
    /// Spawns the avatar AvatarID for UserID, visible or hidden as AvatarVisible says.
    /// </summary>
    private void SetSpawnAvatarFromNet(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET SPAWN AVATAR FROM NET", "white");
        Tester.Log("USER ID FROM NET: " + (string)nv["UserID"], "white");
        Tester.Log("AVATAR ID FROM NET: " + (string)nv["AvatarID"], "white");

        NetworkManager.Instance._AvatarController.SpawnAvatarFromNet((string)nv["UserID"], (string)nv["AvatarID"], (bool)nv["AvatarVisible"]);
    }

    /// <summary>
    /// Takes no payload values and resets the microscopic view.
    /// </summary>
    private void SetResetMicroscopic(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET RESET MICROSCOPIC", "white");

        AnatomyModuleManager.Instance.MicroscopicManager.ResetMicroscopic();
    }


    /// <summary>
    /// While the plane is active it moves smoothly through SliceDissolveVR, which requires
    /// _DissolveManager to be that type; otherwise its transform is set directly. PlaneActive is
    /// stored only after the move, so the move uses the previous active state. Example: an inactive
    /// plane receiving PlaneActive true is snapped into place, then is active for the next message.
    /// </summary>
    private void SetDragDissolveVR(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DRAG DISSOLVE VR", "white");

        if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsActive)
        {
            ((SliceDissolveVR)AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager).DissolvePlaneListener((Vector3)nv["DisPlanePos"], (Quaternion)nv["DisPlaneRot"], 0.3f);
        }
        else
        {
            Tester.Log("DISSOLVE NO ACTIVE NET", "white");

            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.transform.position = (Vector3)nv["DisPlanePos"];
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager.transform.rotation = (Quaternion)nv["DisPlaneRot"];
        }

        AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._DissolveManager._IsActive = (bool)nv["PlaneActive"];
    }

    /// <summary>
    /// Status shows or hides the clinical list through PartToolsManager.
    /// </summary>
    private void SetToggleClinicalList(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOGGLE CLINICAL LIST", "white");

        PartToolsManager.s_Instance.Clinical((bool)nv["Status"]);
    }

    /// <summary>
    /// Indices outside the clinical button list are ignored; a valid index flips that toggle, so
    /// two identical messages leave it as it was.
    /// </summary>
    private void SetToggleClinical(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOGGLE CLINICAL", "white");

        int clinicalIndex = (int)nv["ClinicalIndex"];
        if (clinicalIndex < 0 || clinicalIndex >= PartToolsManager.s_Clinical._ClinicalButtonList.Count())
            return;

        var itemToggle = PartToolsManager.s_Clinical._ClinicalButtonList[clinicalIndex] as ItemToggleInfo;

        itemToggle._Toggle.isOn = !itemToggle._Toggle.isOn;
    }

    /// <summary>
    /// Status turns the cadaver image list on or off.
    /// </summary>
    private void SetToggleCadaverList(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOGGLE CADAVER LIST", "white");

        PartToolsManager.s_CadaverImages.CadaverToggle((bool)nv["Status"]);
    }

    /// <summary>
    /// Status true shows the image named by CadaverImageID. Status false closes it: non-VR clients
    /// turn off the cadaver toggle and hide the full-screen panel, while VR clients destroy the
    /// child at CadaverIndex under the full-screen panel's parent.
    /// </summary>
    private void SetToggleCadaver(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET TOGGLE CADAVER", "white");

        if ((bool)nv["Status"])
        {
            PartToolsManager.s_CadaverImages.CadaverListener((string)nv["CadaverImageID"]);
        }
        else
        {
            if (!AppManager.Instance._IsVR)
            {
                PartToolsUIManager.s_Instance.PartToolsPanel.Cadaver.isOn = false;
                PartToolsUIManager.s_Instance._CadaverFullScreenPanel.SetPanelActive(false, false);
            }
            else
            {
                GameObject.Destroy(PartToolsUIManager.s_Instance._CadaverFullScreenPanel.transform.parent.GetChild((int)nv["CadaverIndex"]).gameObject);
            }

        }
    }

    /// <summary>
    /// Moves the ultrasound probe to ProbePos and ProbeRot.
    /// </summary>
    private void SetMoveProbe(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET MOVE PROBE", "white");

        UltrasoundManager.Probe.ProbeMoveListener((Vector3)nv["ProbePos"], (Quaternion)nv["ProbeRot"], 0.3f);
    }

    /// <summary>
    /// ProbeMode picks the probe toggle to switch on: 0 curved, 1 linear, 2 cardiac; any other
    /// value only logs. The mode's enum name is logged first.
    /// </summary>
    private void SetProbe(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET PROBE: " + ((USProbesIDs)(int)nv["ProbeMode"]).ToString(), "white");

        if ((int)nv["ProbeMode"] == 2)
        {
            UltrasoundManager.Instance._ultrasounduimanager.Cardiactgglinfo._Toggle.isOn = true;
        }
        if ((int)nv["ProbeMode"] == 0)
        {
            UltrasoundManager.Instance._ultrasounduimanager.Curvedtgglinfo._Toggle.isOn = true;
        }
        if ((int)nv["ProbeMode"] == 1)
        {
            UltrasoundManager.Instance._ultrasounduimanager.Lineartgglinfo._Toggle.isOn = true;
        }
    }

    /// <summary>
    /// ProbeSetting 0 changes depth, 1 noise opacity and 2 attenuation. Each branch applies the
    /// value and then sets the matching slider, so the UI shows the received value.
    /// </summary>
    private void SetProbeSettings(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET PROBE SETTINGS", "white");

        if ((int)nv["ProbeSetting"] == 0)
        {
            UltrasoundManager.Instance.ChangeDepth((float)nv["Value"]);
            UltrasoundManager.Instance._ultrasounduimanager.DepthSlider.value = (float)nv["Value"];
        }
        if ((int)nv["ProbeSetting"] == 1)
        {
            UltrasoundManager.Instance.ChangeNoiseOpactiy((float)nv["Value"]);
            UltrasoundManager.Instance._ultrasounduimanager.NoiseOpactiySlider.value = (float)nv["Value"];
        }
        if ((int)nv["ProbeSetting"] == 2)
        {
            UltrasoundManager.Instance.ChangeAttenuation((float)nv["Value"]);
            UltrasoundManager.Instance._ultrasounduimanager.AttenuationSlider.value = (float)nv["Value"];
        }
    }

    #region Dicom Tools Net actions
    /// <summary>
    /// Non-VR and VR clients read different keys: non-VR clients use SlicingPlaneAxis and
    /// PositionValue, VR clients use isClose, isReset, isOpen and the plane pose. Both checks run,
    /// so the platform decides which part acts.
    /// </summary>
    private void SetDicomSlice(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DICOM SLICE","white");

        if (!AppManager.Instance._IsVR)
        {
            // SlicingPlaneAxis 0 selects the sagittal plane, 1 transverse and 2 frontal, each then
            // moved to PositionValue; 3 fires the reset event if anything is subscribed. Without
            // the key nothing happens.
            if (nv.ContainsKey("SlicingPlaneAxis"))
            {
                if (((int)nv["SlicingPlaneAxis"]) == 0)
                {
                    DICOMModuleManager.Instance.DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal);
                    DICOMUIManager.instance.DICOM_ToolsUIListeners.SetSliceMoveAxis(DICOMCullingToolsManager.SlicingPlaneAngle.Sagittal, (float)nv["PositionValue"]);
                }
                if (((int)nv["SlicingPlaneAxis"]) == 1)
                {
                    DICOMModuleManager.Instance.DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Transverse);
                    DICOMUIManager.instance.DICOM_ToolsUIListeners.SetSliceMoveAxis(DICOMCullingToolsManager.SlicingPlaneAngle.Transverse, (float)nv["PositionValue"]);
                }
                if (((int)nv["SlicingPlaneAxis"]) == 2)
                {
                    DICOMModuleManager.Instance.DICOMCullingToolsManager.SetCurrentSlicingPlane(DICOMCullingToolsManager.SlicingPlaneAngle.Frontal);
                    DICOMUIManager.instance.DICOM_ToolsUIListeners.SetSliceMoveAxis(DICOMCullingToolsManager.SlicingPlaneAngle.Frontal, (float)nv["PositionValue"]);
                }
                if (((int)nv["SlicingPlaneAxis"]) == 3)
                {
                    DICOMModuleManager.Instance.DICOMCullingToolsManager.OnResetSlice?.Invoke();
                }
            }
        }
        if (AppManager.Instance._IsVR)
        {
            // isClose true closes the slicing toggle and returns before any other key is read.
            if (nv.ContainsKey("isClose"))
            {
                if ((bool)nv["isClose"])
                {
                    Tester.Log("CLOSE NET SLICE", "white");
                    DICOMUIManager.instance.DICOM_ToolsUIListeners.SliceToggleToClose.Invoke(DICOMFunctionsIds.Slicing.ToString()).isOn = false;
                    return;
                }
            }
            // isReset must be present for anything more to happen. False: an isOpen of true
            // switches the slicing toggle on, and the plane is shown and moved only while the
            // slice holder's first child is active. True: DModifier is stored before ResetSlice_VR
            // runs.
            if (nv.ContainsKey("isReset"))
            {
                if (!(bool)nv["isReset"])
                {
                    if (nv.ContainsKey("isOpen"))
                    {
                        if ((bool)nv["isOpen"])
                        {
                            Tester.Log("SET SLICE UI", "white");
                            DICOMUIManager.instance.DICOM_ToolsUIListeners._toolToggles[DICOMFunctionsIds.Slicing.ToString()].isOn = true;
                        }
                    }
                    if (DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).gameObject.activeSelf)
                    {
                        DICOMCullingToolsManager.Instance.HandleToolVisibility(true, DICOMConstants._SLICE_TOOL_LAYER);
                        DICOMInfoHolder.instance._SliceHolder.transform.GetChild(0).GetComponent<UnityVolumeRendering.SlicingPlane>().SlicePlaneListener((Vector3)nv["SlicePlanePos"], (Quaternion)nv["SlicePlaneRot"], 0.3f);
                    }
                }
                else
                {
                    DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier = (float)nv["DModifier"];
                    DICOMModuleManager.Instance.DICOMCullingToolsManager.ResetSlice_VR();
                }

            }
            
        }
    }

    /// <summary>
    /// CutOffFunction selects one action: 0 sets the cutout mode from CutOutType, 1 sets the box
    /// scale slider, 2 moves the box, 3 resets, 4 opens or closes the tool.
    /// </summary>
    private void SetDicomCutOff(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DICOM CUTOFF", "white");

        if (((int)nv["CutOffFunction"]) == 0)
        {
            DICOMCullingToolsManager.Instance.ChangeCutoffMode((UnityVolumeRendering.CutoutType)((int)nv["CutOutType"]));
        }
        if (((int)nv["CutOffFunction"]) == 1)
        {
            DICOMUIManager.instance._DICOMCutoffPanel._CutoffToolScale.value = (float)nv["BoxScale"];
        }
        if (((int)nv["CutOffFunction"]) == 2)
        {
            // Non-VR position changes set the X, Y or Z move slider to CutOffPosVal for CutOffAxis
            // 0, 1 or 2.
            if (!AppManager.Instance._IsVR)
            {
                if (nv.ContainsKey("CutOffAxis"))
                {
                    if ((int)nv["CutOffAxis"] == 0)
                    {
                        DICOMUIManager.instance._DICOMCutoffPanel._CutoffMoveAxisX.value = (float)nv["CutOffPosVal"];
                    }
                    if ((int)nv["CutOffAxis"] == 1)
                    {
                        DICOMUIManager.instance._DICOMCutoffPanel._CutoffMoveAxisY.value = (float)nv["CutOffPosVal"];
                    }
                    if ((int)nv["CutOffAxis"] == 2)
                    {
                        DICOMUIManager.instance._DICOMCutoffPanel._CutoffMoveAxisZ.value = (float)nv["CutOffPosVal"];
                    }
                }
            }
            // VR moves the box itself: the cutoff layer is shown, and the box is moved only when
            // the holder has a first child and that child is active.
            if (AppManager.Instance._IsVR)
            {
                if (nv.ContainsKey("BoxPlanePos"))
                {
                    DICOMCullingToolsManager.Instance.HandleToolVisibility(true, DICOMConstants._CUTOFF_TOOL_LAYER);
                    if (DICOMInfoHolder.instance._CutoffBoxHolder.transform.childCount > 0)
                    {
                        if (DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).gameObject.activeSelf)
                        {
                            DICOMCullingToolsManager.Instance.HandleToolVisibility(true, DICOMConstants._CUTOFF_TOOL_LAYER);
                            DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).GetComponent<UnityVolumeRendering.CutoutBox>().CutOffPlaneListener((Vector3)nv["BoxPlanePos"], (Quaternion)nv["BoxPlaneRot"], 0.3f);
                        }
                    }
                }
            }
        }
        if (((int)nv["CutOffFunction"]) == 3)
        {
            // DModifier is stored before the reset event fires.
            DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier = (float)nv["DModifier"];
            DICOMCullingToolsManager.Instance.OnResetCutoff?.Invoke();
        }
        if (((int)nv["CutOffFunction"]) == 4)
        {
            // isOpen true switches the cutoff toggle on and moves the box to the received pose;
            // for isClose only the presence of the key is checked, not its value.
            if (nv.ContainsKey("isOpen"))
            {
                if ((bool)nv["isOpen"])
                {
                    DICOMUIManager.instance.DICOM_ToolsUIListeners._toolToggles[DICOMFunctionsIds.Cutoff.ToString()].isOn = true;
                    DICOMInfoHolder.instance._CutoffBoxHolder.transform.GetChild(0).GetComponent<UnityVolumeRendering.CutoutBox>().CutOffPlaneListener((Vector3)nv["BoxPlanePos"], (Quaternion)nv["BoxPlaneRot"], 0.3f);
                }
            }
            if (nv.ContainsKey("isClose"))
            {
                DICOMUIManager.instance.DICOM_ToolsUIListeners.CutoffToggleToClose.Invoke(DICOMFunctionsIds.Cutoff.ToString()).isOn = false;
            }
        }
    }

    /// <summary>
    /// ShadersFunction 0 sets the render mode, 1 resets the shader settings, 2 sets density from
    /// QualityValue, and 3 sets one end of the tissue filter: Layer Max writes valueMax and Min
    /// writes value.
    /// </summary>
    private void SetDicomShaders(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DICOM SHADERS", "white");
        if (((int)nv["ShadersFunction"]) == 0)
        {
            DICOMShaderManager.Instance.SetRenderingMode((UnityVolumeRendering.VolumeRenderMode)(int)nv["VolumeRenderMode"]);
        }
        if (((int)nv["ShadersFunction"]) == 1)
        {
            DICOMShadersUIManager.Instance.ResetSettings();
        }
        if (((int)nv["ShadersFunction"]) == 2)
        {
            DICOMShadersUIManager.Instance.SetDensity((float)nv["QualityValue"]);
        }
        if (((int)nv["ShadersFunction"]) == 3)
        {
            if ((string)nv["Layer"] == "Max")
            {
                DICOMShadersUIManager.Instance._DICOMShadersPanel._TissueFilterSlider.valueMax = (float)nv["Value"];
            }
            if ((string)nv["Layer"] == "Min")
            {
                DICOMShadersUIManager.Instance._DICOMShadersPanel._TissueFilterSlider.value = (float)nv["Value"];
            }
        }
    }
    #endregion

    #region DWCPE Actions

    /// <summary>
    /// Hands the download to DicomNetCoordinator as a coroutine on CoroutineInvoker, keyed by
    /// UniqueHash, so this handler returns at once.
    /// </summary>
    private void SetLoadDicomFile(Dictionary<string, object> nv)
    {
        CoroutineInvoker.Instance.StartCoroutine(DicomNetCoordinator.ClientLoadDicomFile((string)nv["UniqueHash"]));
    }

    /// <summary>
    /// Waits until neither a DICOM scene nor a DICOM file is loading, then opens the loading screen
    /// and downloads the file by UniqueHash. On success the loading screen is reopened with a
    /// translated message and the file is loaded; on error the screen is closed and an OK dialogue
    /// is shown.
    /// </summary>
    IEnumerator SetLoadDicomFileEnum(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET LOAD DICOM FILE", "white");

        // The WaitUntil is skipped when nothing is loading, so the download can start in the same
        // frame.
        if (DICOMScenesManager.isLoadingDScene || DICOMLibraryManager.isLoadingDFile)
        {
            Tester.Log(DICOMScenesManager.isLoadingDScene,"white");
            Tester.Log(DICOMLibraryManager.isLoadingDFile, "white");
            TesterLogger.Log("WAIT FOR COMPLETE", "white");
            yield return new WaitUntil(() => !DICOMScenesManager.isLoadingDScene && !DICOMLibraryManager.isLoadingDFile);
            TesterLogger.Log("NOW GO", "white");
        }

        LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false, "", "");

        if ((string)nv["UniqueHash"] == "")
            yield break;
        DICOMLibraryManager.Instance.DownloadNetDICOM(hash: (string)nv["UniqueHash"],
            OnCompleteFile: dicomfile =>
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                // The hash is written to the network properties only from the load's completion
                // callback, after the file has been loaded.
                DICOMLibraryManager.Instance.LoadDICOMNetFile(dicomfile, () => { NetworkManager.UpdateDicomLoadedProperties((string)nv["UniqueHash"]); });
            },
            OnComplete: null,
            OnThumbnailDownloaded: null,
            OnError: error =>
            {
                Tester.Log(error, "white");
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenOkDialogue("MM0370");
            }
            );
    }

    /// <summary>
    /// The preset and its transfer function arrive under separate keys and are joined here. A
    /// restore also brings the volume scene with its ToolData string; the slicing and cutoff
    /// enabled flags are only set true here, never cleared, and each tool layer's visibility comes
    /// from SliceVisible and BoxVisible.
    /// </summary>
    private void SetLoadDicomPreset(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET LOAD DICOM PRESET", "white");
        DICOMVolumePreset preset = new DICOMVolumePreset();
        preset = (DICOMVolumePreset)nv["DicomPreset"];
        preset.serializedTransferFunction = (UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData)nv["DicomTF1"];
        DICOMInformation lDI = new DICOMInformation();
        if ((bool)nv["IsRestorePreset"])
        {
            lDI._VolumeScene = (DICOMVolumeScene)nv["VolumeScene"];
            lDI._VolumeScene._SceneTools = (string)nv["ToolData"];
            Tester.Log("CUTOOFF" + lDI._VolumeScene._CutoffEnabled.ToString(),"white");
            Tester.Log("SLICE" + lDI._VolumeScene._SlicingEnabled.ToString(), "white");

            if (lDI._VolumeScene._CutoffEnabled)
                DICOMCullingToolsManager.Instance._EnabledCutoffTool = true;
            if (lDI._VolumeScene._SlicingEnabled)
                DICOMCullingToolsManager.Instance._EnabledSlicingTool = true;

            DICOMCullingToolsManager.Instance.HandleToolVisibility((bool)nv["SliceVisible"], DICOMConstants._SLICE_TOOL_LAYER);
            DICOMCullingToolsManager.Instance.HandleToolVisibility((bool)nv["BoxVisible"], DICOMConstants._CUTOFF_TOOL_LAYER);
        }

        lDI._VolumePreset = preset;
        DICOMLoader.LoadNetPreset(lDI);
    }

    /// <summary>
    /// Handles several colour scheme messages by which keys are present, checked in order:
    /// isPalette, then DicomTF1, then isReset, then isNode. isPalette returns at once, and a
    /// DicomTF1 message without isReset goes on to the isNode check, so isNode must then be
    /// present.
    /// </summary>
    private void SetApplyDicomColorScheme(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET APPLY DICOM COLOR SCHEME", "white");

        if (nv.ContainsKey("isPalette"))
        {
            // The palette change is applied only when the colorize panel has a colour picker: the
            // node index is stored and the node is read from that child of _nodesRoot before the
            // colour is set and pushed to it.
            if (DICOMUIManager.instance._DICOMColorizePanel._ColorPicker != null)
            {
                DICOMColorManager.Instance._CurrentNodeIndex = (int)nv["CurrentNodeIndex"];
                DICOMColorManager.Instance._CurrentNode = DICOMColorManager.Instance._nodesRoot.transform.GetChild((int)nv["CurrentNodeIndex"]).GetComponent<ColorSchemeNode>();
                if (DICOMColorManager.Instance._CurrentNode != null)
                    Tester.Log(DICOMColorManager.Instance._CurrentNode,"white");
                else
                    Tester.Log("NO CURRENT NODE","white");
                DICOMUIManager.instance._DICOMColorizePanel._ColorPicker.GetComponent<ColorPicker>().CurrentColor = (Color)nv["CurrentColor"];
                DICOMColorManager.Instance.UpdateCurrentNodeColor();
            }            
            return;
        }
        if (nv.ContainsKey("DicomTF1"))
        {
            // The transfer function is deserialised and then applied in this order: histogram
            // reset, scheme update, histogram colour, node generation, node values, histogram
            // shift.
            UnityVolumeRendering.DICOMTransferFunction dtf = UnityVolumeRendering.TransferFunctionDatabase.DeserializeTransferFunction((UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData)nv["DicomTF1"]);
            DICOMColorManager.Instance.ResetHistogram();
            DICOMColorManager.Instance.UpdateDICOMColorScheme(dtf);
            DICOMColorManager.Instance.UpdateHistogramColor(dtf);
            DICOMColorManager.Instance.GenerateColorSchemeNodes();
            DICOMColorManager.Instance.UpdateColorSchemeValues();
            DICOMColorManager.Instance.ShiftHistogram();
        }        
        if (nv.ContainsKey("isReset"))
        {
            DICOMColorManager.Instance.ResetColorScheme();
            return;
        }

        if ((bool)nv["isNode"])
        {
            DICOMColorManager.Instance.ToggleInfoPanel?.Invoke(true);
            // Alpha is shown as a rounded percentage, so 0.456 displays as 46; the HU value is
            // mapped back from its normalised form between the DICOM HU scale limits before it is
            // rounded.
            DICOMColorsUIManager.Instance._currentNodeAlpha.SetTextWithoutNotify(Mathf.Round((float)nv["NodeAlpha"] * 100).ToString());
            DICOMColorsUIManager.Instance._currentNodeHU.SetTextWithoutNotify(Mathf.Round(HUScaleTransform.ReverseNormalization((float)nv["NodeHU"], minimum: DICOMConstants._HUSCALEMIN, maximum: DICOMConstants._HUSCALEMAX)).ToString());
            DICOMColorManager.Instance._CurrentNodeIndex = (int)nv["NodeIndex"];
            // SelectNewNode fires before _CurrentNode is reassigned, so its handlers still see the
            // previous node while _CurrentNodeIndex already holds the new index.
            DICOMColorManager.Instance.SelectNewNode?.Invoke();
            DICOMColorManager.Instance._CurrentNode = DICOMColorManager.Instance._nodesRoot.transform.GetChild((int)nv["NodeIndex"]).GetComponent<ColorSchemeNode>();
            if (DICOMColorManager.Instance._CurrentNode != null)
                Tester.Log(DICOMColorManager.Instance._CurrentNode,"white");
            else
                Tester.Log("NO CURRENT NODE","white");
            return;
        }

        // A message that is not a node selection hides the node info panel.
        DICOMColorManager.Instance.ToggleInfoPanel?.Invoke(false);
    }

    /// <summary>
    /// Hands the scene download to DicomNetCoordinator as a coroutine on CoroutineInvoker, keyed by
    /// UniqueHash.
    /// </summary>
    private void SetLoadDicomScene(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET LOAD DICOM SCENE", "white");

        CoroutineInvoker.Instance.StartCoroutine(DicomNetCoordinator.ClientLoadDicomScene((string)nv["UniqueHash"]));
    }

    /// <summary>
    /// Follows the same wait, download and load flow as SetLoadDicomFileEnum, for a scene preset. A
    /// privileged client also sets NetworkManager.LockNet true before downloading, and nothing here
    /// sets it back.
    /// </summary>
    IEnumerator SetLoadDicomSceneEnum(Dictionary<string, object> nv)
    {
        if (DICOMScenesManager.isLoadingDScene || DICOMLibraryManager.isLoadingDFile)
        {
            TesterLogger.Log("WAIT FOR COMPLETE", "white");
            yield return new WaitUntil(() => !DICOMScenesManager.isLoadingDScene && !DICOMLibraryManager.isLoadingDFile);
            TesterLogger.Log("NOW GO", "white");
        }

        LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false, "", "Downloading Scene..");

        if (NetworkManager.ClientWithPrivileges)
            NetworkManager.LockNet = true;

        DICOMScenesManager.Instance.DownloadDICOMNetScenePreset(hash: (string)nv["UniqueHash"],
            OnCompleteFile: dicomscene =>
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
                LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false, "", Languages.LanguagesController.Instance.ReturnTranslationofId("MM0340"));
                DICOMScenesManager.Instance.LoadSceneNetFile(dicomscene, () => { NetworkManager.UpdateDicomLoadedProperties((string)nv["UniqueHash"]); });
            },
           OnError: error =>
           {
               Tester.Log(error, "white");
               LoadingUIManager.Instance.CloseLoadingScreen();
               DialogueUIManager.Instance.OpenOkDialogue("MM0370");
           });
    }

    /// <summary>
    /// Passes the UserLoadedModel string to DicomNetCoordinator's sync check.
    /// </summary>
    private void SetDicomModelLoaded(Dictionary<string, object> nv)
    {
        DicomNetCoordinator.DicomNetVerifySync((string)nv["UserLoadedModel"]);
    }

    /// <summary>
    /// Moves the DICOM volume to DicomPos and DicomRot through its VR controller.
    /// </summary>
    private void SetDicomDrag(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET DICOM DRAG", "white");
        DICOMInfoHolder.instance._VolumeObject.GetComponent<ModelTransformInteractionControllerVR>().SmoothDragDicomObject((Vector3)nv["DicomPos"], (Quaternion)nv["DicomRot"], 0.3f);
    }

    /// <summary>
    /// Tape messages are ignored. A VR client that is privileged or the true master only updates
    /// the tool toggle for FuncID, switching it off for Recording and on for every other tool, and
    /// returns without calling SetActiveTool; every other client activates the tool directly.
    /// </summary>
    private void SetActivateDicomTool(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET ACTIVATE DICOM TOOL", "white");

        if (((int)nv["ToolType"]) == (int)(ToolType.Tape))
            return;

        if (AppManager.Instance._IsVR)
        {
            if (NetworkManager.ClientWithPrivileges || NetworkManager.isTrueMaster)
            {
                Tester.Log("SET TOOL UI","white");
                if (((int)nv["ToolType"]) != (int)ToolType.Recording)
                {
                    // FuncID, not ToolType, chooses the toggle: it is cast to DICOMFunctionsIds
                    // and the enum name is the key into _toolToggles.
                    DICOMUIManager.instance.DICOM_ToolsUIListeners._toolToggles[((DICOMFunctionsIds)((int)nv["FuncID"])).ToString()].isOn = true;
                    return;
                }
                DICOMUIManager.instance.DICOM_ToolsUIListeners._toolToggles[((DICOMFunctionsIds)((int)nv["FuncID"])).ToString()].isOn = false;
                return;
            }
        }

        DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool((ToolType)((int)nv["ToolType"]));
    }

    private void SetPlaceDicomTool(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET PLACE DICOM TOOL", "white");

        // The received tool is made active first when it differs from the active one, compared as
        // ints.
        if ((int)DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool != ((int)nv["Tool"]))
            DICOMModuleManager.Instance.DICOMToolsManager.SetActiveTool((ToolType)(int)nv["Tool"]);

        // For the distance tool, a release stores DistanceMod before placing and passes the
        // Distance text; a press, and every other tool, passes an empty distance string.
        if (DICOMModuleManager.Instance.DICOMToolsManager._ActiveTool == ToolType.Distance)
        {
            if ((bool)nv["Release"])
            {
                DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier = (float)nv["DistanceMod"];
                DICOMModuleManager.Instance.DICOMToolsManager.DicomToolPlaceNetListener(((bool)nv["Continuous"]), ((Vector3)nv["PlacePos"]), (bool)nv["Release"], ((string)nv["Distance"]));
            }
            else
            {
                DICOMModuleManager.Instance.DICOMToolsManager.DicomToolPlaceNetListener(((bool)nv["Continuous"]), ((Vector3)nv["PlacePos"]), (bool)nv["Release"], "");
            }

            
        }
        else
        {
            DICOMModuleManager.Instance.DICOMToolsManager.DicomToolPlaceNetListener(((bool)nv["Continuous"]), ((Vector3)nv["PlacePos"]), (bool)nv["Release"], "");
        }
    }

    /// <summary>
    /// PermDel true deletes every instance of the tool type; false only shows or hides them as
    /// Visibility says.
    /// </summary>
    private void SetRemoveDicomTool(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET REMOVE DICOM TOOL", "white");

        //DELETE TOOL
        if ((bool)nv["PermDel"])
        {
            DICOMModuleManager.Instance.DICOMToolsManager.DeleteToolInstances((ToolType)(int)nv["ToolType"]);
        }
        else
        {
            DICOMUIManager.instance.DICOM_ToolsUIListeners.DicomToolHideNetListener((ToolType)(int)nv["ToolType"], (bool)nv["Visibility"]);
        }
    }

    /// <summary>
    /// Change picks the adjustment: 0 colour, 1 brush size, 2 pin note, 3 distance point. ToolType
    /// values are compared as raw ints, each branch labelled by the comment above it.
    /// </summary>
    private void SetAdjustDicomTool(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET ADJUST DICOM TOOL", "white");

        //CHANGE COLORS
        if ((int)nv["Change"] == 0)
        {
            //CHANGE PINS COLOR
            if ((int)nv["ToolType"] == 11)
            {
                DICOMModuleManager.Instance.DICOMToolsManager.SetPinColor((Color)nv["Color"]);
                // The matching colour swatch is found by comparing each toggle's target graphic
                // colour with the received colour; SetIsOnWithoutNotify marks it without running
                // its onValueChanged listeners.
                for (int t = 0; t < DICOMUIManager.instance._DICOMPinsPanel._ColorContainter.transform.childCount; t++)
                {
                    if (DICOMUIManager.instance._DICOMPinsPanel._ColorContainter.GetChild(t).GetComponent<Toggle>().targetGraphic.color == (Color)nv["Color"])
                    {
                        DICOMUIManager.instance._DICOMPinsPanel._ColorContainter.GetChild(t).GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                        break;
                    }
                }
            }

            //CHANGE PAINT COLOR
            if ((int)nv["ToolType"] == 5)
            {
                DICOMModuleManager.Instance.DICOMToolsManager.SetPaintColor((Color)nv["Color"]);
                for (int t = 0; t < DICOMUIManager.instance._DICOMPaintPanel._ColorContainter.transform.childCount; t++)
                {
                    if (DICOMUIManager.instance._DICOMPaintPanel._ColorContainter.GetChild(t).GetComponent<Toggle>().targetGraphic.color == (Color)nv["Color"])
                    {
                        DICOMUIManager.instance._DICOMPaintPanel._ColorContainter.GetChild(t).GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                        break;
                    }
                }                
            }

            //CHANGE DISTANCE COLOR
            if ((int)nv["ToolType"] == 12)
            {
                DICOMModuleManager.Instance.DICOMToolsManager.SetDistanceColor((Color)nv["Color"]);
                for (int t = 0; t < DICOMUIManager.instance._DICOMDistancePanel._ColorContainter.transform.childCount; t++)
                {
                    if (DICOMUIManager.instance._DICOMDistancePanel._ColorContainter.GetChild(t).GetComponent<Toggle>().targetGraphic.color == (Color)nv["Color"])
                    {
                        DICOMUIManager.instance._DICOMDistancePanel._ColorContainter.GetChild(t).GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                        break;
                    }
                }
            }
        }

        //CHANGE PAINT SIZE
        if ((int)nv["Change"] == 1)
        {
            if((int)nv["ToolType"] == 5)
            {
                // BrushChange -1 or 1 clicks the decrease or increase button when it is assigned,
                // so its listeners run as for a local click; without the button the paint tool's
                // brush size is adjusted by the same step.
                if ((int)nv["BrushChange"] == -1)
                {
                    if (DICOMUIManager.instance.DICOM_ToolsUIListeners._decreaseSizeButton != null)
                        DICOMUIManager.instance.DICOM_ToolsUIListeners._decreaseSizeButton.onClick.Invoke();
                    else
                        DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Paint>().AdjustBrushSize(-1);
                }
                if ((int)nv["BrushChange"] == 1)
                {
                    if (DICOMUIManager.instance.DICOM_ToolsUIListeners._increaseSizeButton != null)
                        DICOMUIManager.instance.DICOM_ToolsUIListeners._increaseSizeButton.onClick.Invoke();
                    else
                        DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Paint>().AdjustBrushSize(1);
                }
            }
        }

        //CHANGE PIN NOTE
        if ((int)nv["Change"] == 2)
        {
            //CHANGE PIN NOTE
            if ((int)nv["ToolType"] == 11)
            {
                // The note text is written only when PinIndex is below the number of pin
                // instances.
                if (DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Pin>()._ToolsInstances.Count > (int)nv["PinIndex"])
                    DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Pin>()._ToolsInstances[(int)nv["PinIndex"]].GetComponent<PinBehaviour>()._Input.text = (string)nv["PinText"];
            }
        }

        //CHANGE DISTANCE POSITION
        if ((int)nv["Change"] == 3)
        {
            Tester.Log("CHANGE DIS POINT","white");
            // DistancePairIndex must fall within the distance tool's instance list. DistanceMod is
            // stored, then DistancePointPos is applied to the first DistanceMeasurement child
            // whose _IsStartingPoint equals IsStartingPoint; the Distance text is only logged.
            if (DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>()._ToolsInstances.Count > 0
                && DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>()._ToolsInstances.Count >= (int)nv["DistancePairIndex"] + 1)
            {
                DICOMModuleManager.Instance.DICOMInfoHolder._CurrentDistanceModifier = (float)nv["DistanceMod"];
                var temparr = new DistanceMeasurement[2];
                temparr = DICOMModuleManager.Instance.DICOMToolsManager.GetTool<Distance>()._ToolsInstances[(int)nv["DistancePairIndex"]].transform.GetComponentsInChildren<DistanceMeasurement>();
                if (!(bool)nv["IsStartingPoint"])
                {
                    foreach (var tra in temparr)
                    {
                        if (tra._IsStartingPoint == false)
                        {
                            tra.transform.position = (Vector3)nv["DistancePointPos"];
                            break;
                        }
                    }
                    Tester.Log((string)nv["Distance"], "white");
                }
                else
                {
                    foreach (var tra in temparr)
                    {
                        if (tra._IsStartingPoint == true)
                        {
                            tra.transform.position = (Vector3)nv["DistancePointPos"];
                            break;
                        }
                    }
                    Tester.Log((string)nv["Distance"], "white");
                }
            }
        }
    }

    /// <summary>
    /// LoadScreenEnabled true opens the loading screen with Message; false closes it and, when
    /// Message is present, shows that message in an OK dialogue.
    /// </summary>
    private void SetLoadingScreen(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET LOADING SCREEN", "white");

        if ((bool)nv["LoadScreenEnabled"])
        {
            LoadingUIManager.Instance.OpenLoadingScreen(informMaster: false, "", (string)nv["Message"]);
        }
        else
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            if (nv.ContainsKey("Message"))
            {
                DialogueUIManager.Instance.OpenOkDialogue((string)nv["Message"]);
            }
        }
    }

    /// <summary>
    /// Sends the local avatar with the AvatarEnabled flag through the avatar controller.
    /// </summary>
    private void SetForceSendAvatar(Dictionary<string, object> nv)
    {
        Tester.Log("ON SET FORCE SEND AVATAR","white");
        NetworkManager.Instance._AvatarController.SendAvatar((bool)nv["AvatarEnabled"]);
    }
    #endregion
    #endregion
}
