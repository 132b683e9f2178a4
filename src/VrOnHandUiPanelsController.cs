using LanteMex.Tools;
using UnityEngine;

/// <summary>
/// Holds the VR tools panels on one hand; the tools act with the other hand. The panels start on
/// the left hand and the tools on the right.
/// </summary>
public class VrOnHandUiPanelsController : MonoBehaviour
{
    private static VrOnHandUiPanelsController s_Instance;

    [SerializeField] private Transform _leftHandAnchor;
    [SerializeField] private Transform _rightHandAnchor;
    private Org_VRInteractorController.Handiness _panelHand = Org_VRInteractorController.Handiness.left;

    private void Awake()
    {
        s_Instance = this;
    }

    /// <summary>
    /// Moves the panels to the other hand, keeping their local layout, and gives the tools to the
    /// hand that held the panels (GenericToolsManager.SwitchControllers then binds it).
    /// </summary>
    public static void ChangeToolsPanelHand()
    {
        bool toRight = s_Instance._panelHand == Org_VRInteractorController.Handiness.left;
        s_Instance._panelHand = toRight ? Org_VRInteractorController.Handiness.right : Org_VRInteractorController.Handiness.left;
        s_Instance.transform.SetParent(toRight ? s_Instance._rightHandAnchor : s_Instance._leftHandAnchor, false);
        GenericToolsManager.CurrentHand = toRight ? Org_VRInteractorController.Handiness.left : Org_VRInteractorController.Handiness.right;
    }
}
