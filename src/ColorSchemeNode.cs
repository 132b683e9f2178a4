/*
 * Turns a UI marker into an editable control point of a 1D transfer function drawn over a
 * histogram. Clients in a Photon room that are not the true master have every pointer handler
 * ignored. For everyone else, dragging moves the marker, clamps it between its neighbours and the
 * histogram edges, and rebuilds the control point from the local position. Each update writes the
 * point into the manager's node list and this node's own linked-list node, then refreshes the
 * color manager. Ending a drag serializes the whole function and broadcasts it. InitializeInfo
 * must run first: it fetches the manager and subscribes to selection changes, which OnDisable
 * unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityVolumeRendering;

public class ColorSchemeNode : MonoBehaviour, IDragHandler, IDropHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
{
    /// <summary>
    /// Linked-list node holding this marker's point; it is passed to LinkedListNodePositions to
    /// find the neighbour x limits.
    /// </summary>
    public LinkedListNode<TFControlPoint> _ControlNode;
    public Color _NodeColor;
    public float _NodeDataValue;
    public int _NodeIndex;
    /// <summary>
    /// Scratch result filled by AdjustWithAdjacency and returned by AdjustPosition.
    /// </summary>
    Vector3 _clampedPos;
    /// <summary>
    /// Local position saved at drag start, restored when a drag is cancelled.
    /// </summary>
    Vector3 _startingPosition;
    DICOMColorManager _DICOMColorManager;
    public Image _FrontImage;
    public Image _OutlineImage;
    /// <summary>
    /// Outline color captured in InitializeInfo and shown whenever the node is not selected.
    /// </summary>
    Color _defaultOutlineColor;
    public bool _Selected;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only the true master, or a user outside a room, may edit; every handler below repeats
        // this guard.
        if (PhotonNetwork.inRoom && !NetworkManager.isTrueMaster)
        {
            return;
        }
        _startingPosition = transform.localPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (PhotonNetwork.inRoom && !NetworkManager.isTrueMaster)
        {
            return;
        }
        // Leaving the UI or entering removal mode snaps the marker back and clears pointerDrag,
        // ending the gesture; data is still recomputed so it matches the restored position.
        if (!EventSystem.current.IsPointerOverGameObject() || _DICOMColorManager._RemovingNodesMode)
        {
            transform.localPosition = _startingPosition;
            eventData.pointerDrag = null;
            UpdateNodeData();
            UpdateInfo();
            return;
        }

        // VR uses the raycast world position and desktop uses the screen position; z always comes
        // from the world hit, then AdjustPosition clamps the result in local space.
        Vector2 eventPosition = LanteMex.AppManager.Instance._IsVR ? (Vector2)(eventData.pointerCurrentRaycast.worldPosition) : eventData.pointerCurrentRaycast.screenPosition;
        transform.position = new Vector3(eventPosition.x, eventPosition.y, eventData.pointerCurrentRaycast.worldPosition.z);
        transform.localPosition = AdjustPosition();

        UpdateNodeData();
        UpdateInfo();
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (PhotonNetwork.inRoom && !NetworkManager.isTrueMaster)
        {
            return;
        }
        UpdateNodeData();
        UpdateInfo();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (PhotonNetwork.inRoom && !NetworkManager.isTrueMaster)
        {
            return;
        }
        UpdateNodeData();
        UpdateInfo();

        // The payload carries the full function plus alpha and data value read from the manager's
        // _CurrentNode; IncStateCounter gives the message an ordering number.
        UnityVolumeRendering.TransferFunctionDatabase.TF1DSerialisationData TF = TransferFunctionDatabase.SerializeTransferFunction(_DICOMColorManager._CurrentTransferFunction);
        Dictionary<string, object> CKData = new Dictionary<string, object>{ { "DicomTF1", TF }, { "isNode", true }, { "NodeAlpha", _DICOMColorManager._CurrentNode._ControlNode.Value.alphaPoint.alphaValue }, { "NodeHU", _DICOMColorManager._CurrentNode._ControlNode.Value.colorPoint.dataValue }, { "NodeIndex", _NodeIndex }, { "Order", NetworkManager.IncStateCounter() } };
        NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, CKData, null);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (PhotonNetwork.inRoom && !NetworkManager.isTrueMaster)
        {
            return;
        }

        // In removal mode a click deletes the point and skips selection.
        if (_DICOMColorManager._RemovingNodesMode)
        {
            _DICOMColorManager.RemoveColorSchemeNode(_ControlNode.Value);
            return;
        }

        _DICOMColorManager.SetCurrentColorSchemeNode(this);

        // With the color picker open, the picker is set to this node's color.
        if (_DICOMColorManager._ColorPickerMode)
            _DICOMColorManager._GetColorPicker().SetColorExternal(_NodeColor);

        UpdateNodeData();
        UpdateInfo();
    }

    public void LateUpdate()
    {
        _FrontImage.color = _NodeColor;

        if (_Selected)
        {
            // PingPong(Time.time, 0.5f) swings between 0 and 0.5, so the outline only moves
            // halfway toward the selection color; at time 0.75 it sits a quarter of the way.
            _OutlineImage.color = Color.Lerp(LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor, LanteMex.AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor, Mathf.PingPong(Time.time, 0.5f));
        }
        else
        {
            _OutlineImage.color = _defaultOutlineColor;
        }
    }

    private void OnDisable()
    {
        _DICOMColorManager.SelectNewNode -= OnSelectNewNode;
    }

    public void InitializeInfo(int index)
    {
        _DICOMColorManager = DICOMModuleManager.Instance.DICOMColorManager;
        _NodeColor = _ControlNode.Value.colorPoint.colourValue;
        _NodeDataValue = _ControlNode.Value.colorPoint.dataValue;
        _NodeIndex = index;
        _defaultOutlineColor = _OutlineImage.color;

        // Paired with the unsubscribe in OnDisable.
        _DICOMColorManager.SelectNewNode += OnSelectNewNode;

    }

    void OnSelectNewNode()
    {
        // Selected only when the manager's current index equals this node's index.
        _Selected = (_DICOMColorManager._CurrentNodeIndex == _NodeIndex) ? true : false;
    }

    public void UpdateNodeData()
    {
        // Both coordinates are measured against the histogram rect centred on zero, from minus
        // half to plus half its width or height.
        TFAlphaControlPoint newAlpha = (new TFAlphaControlPoint(
            HUScaleTransform.NormalizedValue(transform.localPosition.x,
                                              -(_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2),
                                              (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2)),
            HUScaleTransform.NormalizedValue(transform.localPosition.y,
                                              -(_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.height / 2),
                                              (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.height / 2)))
            );

        // The color point reuses the same x as the alpha point, so both share one data value.
        TFColourControlPoint newColour = (new TFColourControlPoint(
            HUScaleTransform.NormalizedValue(transform.localPosition.x,
                                              -(_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2),
                                              (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2)),
            _NodeColor)
            );

        TFControlPoint cp = new TFControlPoint(newAlpha, newColour);
        // The lookup must run before _ControlNode.Value is replaced, because it searches the list
        // for the old point.
        _DICOMColorManager._ColorSchemeNodes.Find(_ControlNode.Value).Value = cp;
        _ControlNode.Value = cp;
        _FrontImage.color = _NodeColor;
    }

    public void UpdateInfo()
    {
        _DICOMColorManager.UpdateColorSchemeGraph(this);
        _DICOMColorManager.UpdateColorSchemeValues();
    }

    Vector3 AdjustPosition()
    {
        LinkedListNode<TFControlPoint> nodeReference;

        nodeReference = _ControlNode;
        AdjustWithAdjacency(nodeReference);

        return _clampedPos;
    }

    void AdjustWithAdjacency(LinkedListNode<TFControlPoint> nodeReference)
    {
        // Lower x bound is the largest of the previous node, the left edge, and an edge shifted by
        // the histogram's overflow past its parent and its anchored x. Example: width 400, parent
        // 300, anchor 0 gives -200+100-0 = -100. Upper bound is the next node or 200 minus the
        // anchor.
        _clampedPos.x = Mathf.Clamp(transform.localPosition.x,
                                    Mathf.Max(
                                        LinkedListNodePositions.PreviousPositionX(nodeReference, _DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2), //Previous node position
                                        -_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2, //Histogram left limit
                                        -(_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2) + (((_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width) - (_DICOMColorManager._GetHistogram().transform.parent.GetComponent<RectTransform>().rect.width))) - (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().anchoredPosition.x) //Histogram position
                                        ),
                                    Mathf.Min(
                                        LinkedListNodePositions.NextPositionX(nodeReference, _DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2), //Next node position
                                        (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.width / 2) - (_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().anchoredPosition.x) //Histogram limit
                                       )
                                    );

        // Height is clamped to the histogram's half-height either side of zero.
        _clampedPos.y = Mathf.Clamp(transform.localPosition.y,
                                    -_DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.height / 2,
                                    _DICOMColorManager._GetHistogram().GetComponent<RectTransform>().rect.height / 2);

        // A fixed small negative z is written on every drag.
        _clampedPos.z = -0.05f;
    }
}
