using LanteMex;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// The VR rig's interactors: per hand a motion controller and a tracked hand, plus the DICOM
/// rig's controllers. Follows the input modality (hands or controllers) and keeps
/// Org_VRInteractorController.s_LeftHandInstance / s_RightHandInstance on the interactors in use.
/// </summary>
public class VRControllerManager : MonoBehaviour
{
    public static VRControllerManager Instance;

    public XRInputModalityManager XRInputModalityManager;
    public GesturesController GesturesController;
    public bool HasHandTracking;

    public Org_VRInteractorController LeftControllerOrg_VRInteractorController;
    public Org_VRInteractorController RightControllerOrg_VRInteractorController;
    public Org_VRInteractorController LeftHandOrg_VRInteractorController;
    public Org_VRInteractorController RightHandOrg_VRInteractorController;
    public Org_VRInteractorController LeftControllerOrg_VRInteractorControllerDicom;
    public Org_VRInteractorController RightControllerOrg_VRInteractorControllerDicom;

    private bool _handsTracked;

    private void Awake()
    {
        Instance = this;
        XRInputModalityManager.trackedHandModeStarted.AddListener(() => SetHandsTracked(true));
        XRInputModalityManager.motionControllerModeStarted.AddListener(() => SetHandsTracked(false));
        Org_VRInteractorController.s_LeftHandInstance = LeftControllerOrg_VRInteractorController;
        Org_VRInteractorController.s_RightHandInstance = RightControllerOrg_VRInteractorController;
        if (HasHandTracking)
        {
            GesturesController.Initialize();
        }
    }

    private void SetHandsTracked(bool handsTracked)
    {
        _handsTracked = handsTracked;
        Org_VRInteractorController.s_LeftHandInstance = GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.left);
        Org_VRInteractorController.s_RightHandInstance = GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness.right);
    }

    /// <summary>
    /// The interactor in use for the hand: the DICOM rig's controller in the DICOM module,
    /// otherwise the tracked hand or the motion controller, after the current modality.
    /// </summary>
    public Org_VRInteractorController GetOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness handiness)
    {
        if (AppManager.Instance._AppModule == AppModule.Dicom)
        {
            return handiness == Org_VRInteractorController.Handiness.left ? LeftControllerOrg_VRInteractorControllerDicom : RightControllerOrg_VRInteractorControllerDicom;
        }
        return _handsTracked ? GetHandsOrg_VRInteractorControllerByHandiness(handiness) : GetControllersOrg_VRInteractorControllerByHandiness(handiness);
    }

    public Org_VRInteractorController GetHandsOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness handiness)
    {
        return handiness == Org_VRInteractorController.Handiness.left ? LeftHandOrg_VRInteractorController : RightHandOrg_VRInteractorController;
    }

    public Org_VRInteractorController GetControllersOrg_VRInteractorControllerByHandiness(Org_VRInteractorController.Handiness handiness)
    {
        return handiness == Org_VRInteractorController.Handiness.left ? LeftControllerOrg_VRInteractorController : RightControllerOrg_VRInteractorController;
    }
}
