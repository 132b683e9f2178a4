using System.Collections.Generic;
using LanteMex.Input;
using LanteMex.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// The interactor of one VR hand (a motion controller, a tracked hand, or the DICOM rig's
/// controller). Its ray hovers parts, the trigger selects or deselects the part under it, and the
/// select button grabs a grabbable until released. Only the hand's interactor in use
/// (s_LeftHandInstance / s_RightHandInstance) answers the input, and nothing while a tool is open.
/// </summary>
public class Org_VRInteractorController : MonoBehaviour
{
    public enum Handiness { left, right }

    public static Org_VRInteractorController s_RightHandInstance;
    public static Org_VRInteractorController s_LeftHandInstance;
    private static bool s_allowInteraction = true;

    public Handiness _Handiness;
    /// <summary>
    /// The tip where tools place paint and markers.
    /// </summary>
    public GameObject PaintBallPoint;
    [SerializeField] private XRRayInteractor _rayInteractor;
    [SerializeField] private LineRenderer _lineRenderer;

    public bool _IsGrabbing;
    /// <summary>
    /// The selectable under the ray in the last frame.
    /// </summary>
    public ISelectable _prevSelectable;
    private IHoverable _hovered;
    private IGrabbable _grabbed;
    private Material _lineMaterial;
    private readonly List<ActionHolder> _actionHolders = new List<ActionHolder>();

    private bool IsInUse => this == (_Handiness == Handiness.left ? s_LeftHandInstance : s_RightHandInstance);

    /// <summary>
    /// Blocks or allows part interaction for every interactor, e.g. while the diagram is open.
    /// </summary>
    public static void SetAllowInteractionStatus(bool status)
    {
        s_allowInteraction = status;
    }

    private void Start()
    {
        _lineMaterial = _lineRenderer.material;

        bool left = _Handiness == Handiness.left;
        _actionHolders.Add(left ? InputManager.SetTriggerLeftPressDownAction(TrySelectDeselect) : InputManager.SetTriggerRightPressDownAction(TrySelectDeselect));
        _actionHolders.Add(left ? InputManager.SetSelectLeftPressDownAction(TryGrab) : InputManager.SetSelectRightPressDownAction(TryGrab));
        _actionHolders.Add(left ? InputManager.SetSelectLeftPressUpAction(context => ForceGrabEnd()) : InputManager.SetSelectRightPressUpAction(context => ForceGrabEnd()));
    }

    private void OnDestroy()
    {
        foreach (ActionHolder actionHolder in _actionHolders)
        {
            if (actionHolder._InputAction != null)
            {
                InputManager.RemoveAction(actionHolder);
            }
        }
    }

    public XRRayInteractor GetControllerInteractor()
    {
        return _rayInteractor;
    }

    /// <summary>
    /// While a video is recorded the ray is drawn with the tools panel's recording material.
    /// </summary>
    public void ChangeLineRendererMaterial(bool isRecording)
    {
        _lineRenderer.material = isRecording ? CanvasUIReferencesHolder.s_Instance._ToolsPanel._RayInteractorRecordMaterial : _lineMaterial;
    }

    private void Update()
    {
        if (_IsGrabbing)
        {
            _grabbed.WhileGrabbed();
        }

        Transform target = IsInUse && s_allowInteraction ? GetTarget() : null;
        IHoverable hoverable = target != null ? target.GetComponent<IHoverable>() : null;
        if (_hovered != null && _hovered != hoverable)
        {
            _hovered.OnHoverEnd();
        }
        if (hoverable != null && !hoverable._IsHovered)
        {
            hoverable.OnHover();
        }
        _hovered = hoverable;
        _prevSelectable = target != null ? target.GetComponent<ISelectable>() : null;
    }

    private Transform GetTarget()
    {
        GetControllerInteractor().GetLineOriginAndDirection(out Vector3 origin, out Vector3 direction);
        return Physics.Raycast(new Ray(origin, direction), out RaycastHit hit) ? hit.transform : null;
    }

    private bool CanInteract()
    {
        return IsInUse && s_allowInteraction && !GenericToolsManager.ToolBlocker;
    }

    private void TrySelectDeselect(InputAction.CallbackContext context)
    {
        if (!CanInteract() || _IsGrabbing)
        {
            return;
        }

        Transform target = GetTarget();
        ISelectable selectable = target != null ? target.GetComponent<ISelectable>() : null;
        if (selectable == null)
        {
            return;
        }

        if (selectable._IsSelected)
        {
            selectable.OnDeselect();
        }
        else
        {
            selectable.OnSelect();
        }
    }

    /// <summary>
    /// One grab at a time; grabbing a part that is not selected selects it too.
    /// </summary>
    private void TryGrab(InputAction.CallbackContext context)
    {
        if (!CanInteract() || _IsGrabbing)
        {
            return;
        }

        Transform target = GetTarget();
        IGrabbable grabbable = target != null ? target.GetComponent<IGrabbable>() : null;
        if (grabbable == null || grabbable._IsGrabed)
        {
            return;
        }

        _grabbed = grabbable;
        _IsGrabbing = true;
        grabbable.OnGrab(transform);
        ISelectable selectable = target.GetComponent<ISelectable>();
        if (selectable != null && !selectable._IsSelected)
        {
            selectable.OnSelect();
        }
    }

    /// <summary>
    /// Releases what this interactor holds, if anything.
    /// </summary>
    public void ForceGrabEnd()
    {
        if (!_IsGrabbing)
        {
            return;
        }

        _IsGrabbing = false;
        _grabbed.OnGrabRelease();
        _grabbed = null;
    }
}
