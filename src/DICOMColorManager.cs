/*
 * Keeps a single shared editor for a DICOM volume's colour and opacity transfer function, built
 * from an ordered linked list of control points. Each edit (adding, removing, moving, recolouring
 * or resetting points, or loading a saved scheme) changes that list. The edit is then pushed
 * through the same chain: the histogram's node objects and line are rebuilt, the transfer
 * function's texture is regenerated, and the texture is applied to the volume material and the
 * histogram image. When networking is active, most edits are then broadcast as a dictionary
 * payload that carries a value from the state counter. UI objects are reached through delegates
 * that the view assigns. InitializeFeature must run first, since it resolves the info holder and
 * loads the saved schemes.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityVolumeRendering;

public class DICOMColorManager : IFeature
{
    /// <summary>
    /// Created lazily by Instance; DestroyFeature sets it back to null so the next access builds a
    /// fresh manager.
    /// </summary>
    private static DICOMColorManager instance;
    public static DICOMColorManager Instance
    {
        get
        {
            if (instance == null)
                instance = new DICOMColorManager();
            return instance;
        }
    }

    /// <summary>
    /// Folder tree under the user path that holds saved colour scheme files; set in
    /// InitializeFeature.
    /// </summary>
    private DirectoryInfo _defaultDirectory;
    private VolumeRenderedObject _volume;
    public DICOMTransferFunction _CurrentTransferFunction;
    /// <summary>
    /// Maps each transfer function loaded at start-up to the full path of the file it came from.
    /// </summary>
    public Dictionary<DICOMTransferFunction, string> _SavedTransferFunctions;

    public GameObject _nodesRoot;

    /// <summary>
    /// Control points in data-value order. UpdateHistogramColor takes this list from the volume's
    /// transfer function, and UpdateColorSchemeValues writes it back, so edits here become the
    /// rendered function.
    /// </summary>
    public LinkedList<TFControlPoint> _ColorSchemeNodes;

    /// <summary>
    /// Supplied by the UI so the manager can look up the histogram, colour picker and HU readout
    /// when it needs them, instead of holding references.
    /// </summary>
    public Func<GameObject> _GetHistogram;
    public Func<ColorPicker> _GetColorPicker;
    public Action<bool, string> _DisplayHUValue;

    public Action<DICOMTransferFunction> UpdateDICOMColors;

    private List<FileInfo> _existingColorSchemes = new List<FileInfo>();

    public ColorSchemeNode _CurrentNode;
    public GameObject _CurrentNodeObject;
    /// <summary>
    /// Index of the selected node within _ColorSchemeNodes, or -1 when none is selected; node
    /// selection is restored from it after each rebuild.
    /// </summary>
    public int _CurrentNodeIndex = -1;

    [HideInInspector]
    public bool _AddingNodesMode;
    [HideInInspector]
    public bool _RemovingNodesMode;
    [HideInInspector]
    public bool _ColorPickerMode;
    [HideInInspector]
    public bool _SavingSchemeMode;

    private DICOMInfoHolder DICOMInfoHolder;
    public Action ShowNodeInfo;
    public Action<bool> ToggleInfoPanel;
    public Action SelectNewNode;

    public float _DefaultHistogramRectWidth;

    /// <summary>
    /// Private so that Instance is the only way to get a manager.
    /// </summary>
    private DICOMColorManager()
    {

    }

    /// <summary>
    /// Coroutine that binds a volume and loads the preset's transfer function. The rebuild steps
    /// are passed as the completion callback to GetTexture, so they run in that callback rather
    /// than straight away. Uses the global DICOM info when no info is given. The histogram is shown
    /// even if the volume or its material was missing.
    /// </summary>
    public IEnumerator UpdateValues(VolumeRenderedObject volume, DICOMInformation info = null)
    {
        if (volume != null && volume._VolumeMaterial != null)
        {
            _volume = volume;

            DICOMInformation information = info ?? DICOMInfoHolder._GlobalInfo;

            UpdateTransferFunction(information._VolumePreset._TransferFunction, () =>
            {
                ResetHistogram();
                UpdateDICOMColorScheme(information._VolumePreset._TransferFunction);
                UpdateHistogramColor(information._VolumePreset._TransferFunction);
                GenerateColorSchemeNodes();
                UpdateColorSchemeValues();
            });
        }

        if (_GetHistogram.Invoke() != null)
        {
            _GetHistogram?.Invoke().SetActive(true);
        }

        yield return null;

    }

    #region Color Functions

    /// <summary>
    /// Stores the function as current and sets its texture from GetTexture, forwarding OnComplete
    /// to that call.
    /// </summary>
    public void UpdateTransferFunction(DICOMTransferFunction transferFunction, Action OnComplete = null)
    {
        _CurrentTransferFunction = transferFunction;
        _CurrentTransferFunction.SetTexture(transferFunction.GetTexture(OnComplete));
    }

    /// <summary>
    /// Saves only while a DICOM volume is visible; otherwise an OK dialogue opens and nothing is
    /// written. The file goes to the colour schemes folder under the user path, using the given
    /// name.
    /// </summary>
    public void SaveNewColorScheme(string nameToCheck, Action OnComplete)
    {
        if (!DICOMInfoHolder.IsDICOM_Visible())
        {
            DialogueUIManager.Instance.OpenOkDialogue("MM0487");
            return;
        }

        TransferFunctionDatabase.SaveTransferFunction(_CurrentTransferFunction,
            Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER, nameToCheck), OnComplete);
    }

    /// <summary>
    /// File.Delete does not throw when the file is absent, but it does throw for a bad path or when
    /// access is denied.
    /// </summary>
    public void DeleteColorScheme(string pathToDelete)
    {
        File.Delete(pathToDelete);
    }

    public bool IsDefaultColorScheme(string nameToCheck)
    {
        return DICOMConstants._DEFAULT_COLOR_SCHEMES.Contains(nameToCheck);
    }

    /// <summary>
    /// Makes a new material from the shared scheme material on each call, so setting _TFTex here
    /// does not change the texture on other images that use the shared asset.
    /// </summary>
    public void ApplyColorVisuals(GameObject targetVisual, DICOMTransferFunction transferFunctionToLoad)
    {
        if (targetVisual != null && AppManager.Instance._UIData._DICOMColorSchemeMaterial != null)
        {
            Material visualMat = new Material(AppManager.Instance._UIData._DICOMColorSchemeMaterial);
            visualMat.SetTexture("_TFTex", transferFunctionToLoad.GetTexture());
            targetVisual.GetComponent<Image>().material = visualMat;
        }
    }

    /// <summary>
    /// Must run after UpdateDICOMColorScheme, because it takes the node list from the volume's
    /// transfer function, which that method has just replaced.
    /// </summary>
    public void UpdateHistogramColor(DICOMTransferFunction transferFunctionToLoad)
    {
        if (transferFunctionToLoad != null)
        {
            _GetHistogram?.Invoke().GetComponent<Image>().material.SetTexture("_TFTex", transferFunctionToLoad.GetTexture());
            _ColorSchemeNodes = _volume.transferFunction._ColorAlphaPair;
        }
    }

    /// <summary>
    /// Clears the info panel and the selection because every node object is about to be replaced.
    /// The loaded scheme then goes through the full rebuild chain and, if networking is active, is
    /// broadcast as a serialised function; when no DICOM volume is visible, only OnFail runs.
    /// </summary>
    public void ApplyColorScheme(string filePath, Action OnFail = null)
    {
        ToggleInfoPanel?.Invoke(false);
        _CurrentNodeIndex = -1;

        if (DICOMInfoHolder.IsDICOM_Visible())
        {

            ResetHistogram();
            UpdateDICOMColorScheme(TransferFunctionDatabase.LoadTransferFunction(filePath));
            UpdateHistogramColor(TransferFunctionDatabase.LoadTransferFunction(filePath));
            GenerateColorSchemeNodes();
            UpdateColorSchemeValues();
            ShiftHistogram();

            if (!NetworkManager.Instance.CheckNet()) return;
            
            TransferFunctionDatabase.TF1DSerialisationData serializableTF = TransferFunctionDatabase.SerializeTransferFunction(TransferFunctionDatabase.LoadTransferFunction(filePath));

            Dictionary<string, object> tfColorNode = new Dictionary<string, object>()
            {
                { "DicomTF1", serializableTF },
                { "isNode", false },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tfColorNode);

        }
        else
        {
            OnFail?.Invoke();
        }

    }

    #endregion
    #region Transfer Color functions

    /// <summary>
    /// Prepares an empty node root under the histogram. The line is cut to zero points, and the
    /// root is parented without keeping its world position. In VR the root is set 0.1 toward
    /// negative z. Destroy is deferred to the end of the frame, so the old children still exist
    /// while new ones are added in the same frame.
    /// </summary>
    public void ResetHistogram()
    {
        if (_nodesRoot == null)
        {
            _nodesRoot = new GameObject("Color Scheme Nodes Root");
        }

        InitializeNodeGraph(_nodesRoot, 0);

        if (_nodesRoot.transform.parent != _GetHistogram?.Invoke().transform)
        {
            _nodesRoot.transform.SetParent(_GetHistogram?.Invoke().transform, false);
            _nodesRoot.transform.localPosition = new Vector3(_nodesRoot.transform.localPosition.x, _nodesRoot.transform.localPosition.y,
                AppManager.Instance._IsVR ? -0.1f : 0);
        }

        foreach (Transform child in _nodesRoot.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Creates one node object per control point. Data value maps to x across −width/2..width/2 and
    /// alpha maps to y across −height/2..height/2; for a 400-wide rect, x is mapped within
    /// −200..200. The line's Points array was sized to the count first, so index stays within
    /// range.
    /// </summary>
    public void GenerateColorSchemeNodes()
    {
        int index = 0;

        InitializeNodeGraph(_nodesRoot, _ColorSchemeNodes.Count);

        foreach (var colorSchemeNode in _ColorSchemeNodes)
        {
            TFControlPoint controlPoint = colorSchemeNode;
            GameObject colorNodeObject = UnityEngine.Object.Instantiate<GameObject>(AppManager.Instance._UIData._DICOMNodePrefab, _nodesRoot.transform, false);
            Vector3 tempPosition;

            Rect tempRect = _GetHistogram.Invoke().GetComponent<RectTransform>().rect;

            tempPosition.x = HUScaleTransform.ReverseNormalization(controlPoint.alphaPoint.dataValue, -tempRect.width / 2, tempRect.width / 2);
            tempPosition.y = HUScaleTransform.ReverseNormalization(controlPoint.alphaPoint.alphaValue, -tempRect.height / 2, tempRect.height / 2);
            // Sets the node 0.05 further along negative local z than the prefab's own depth.
            tempPosition.z = colorNodeObject.transform.localPosition.z - 0.05f;

            colorNodeObject.transform.localPosition = tempPosition;

            // The component gets a new, detached LinkedListNode wrapping the value, not the entry
            // in _ColorSchemeNodes. Changes are therefore written back through Find on the value,
            // as SetCurrentNodeAlpha does.
            LinkedListNode<TFControlPoint> controlNode = new LinkedListNode<TFControlPoint>(controlPoint);
            ColorSchemeNode colorSchemeNodeComponent = colorNodeObject.GetComponent<ColorSchemeNode>();
            colorSchemeNodeComponent._ControlNode = controlNode;

            _nodesRoot.GetComponent<UILineRenderer>().Points[index] = new Vector2(tempPosition.x, tempPosition.y);

            colorSchemeNodeComponent.InitializeInfo(index);
            colorSchemeNodeComponent._Selected = index == _CurrentNodeIndex;

            SetupNodeEvents(colorSchemeNodeComponent);

            index++;
        }
    }

    /// <summary>
    /// On hover and drag, shows the node's colour data value mapped onto the HU scale and rounded
    /// to a whole number; on exit, hides the readout. If the object has no EventTrigger, one is
    /// added first.
    /// </summary>
    private void SetupNodeEvents(ColorSchemeNode nodeToSetup)
    {
        if (nodeToSetup.gameObject.TryGetComponent<EventTrigger>(out EventTrigger eventTrigger))
        {
            eventTrigger.AddPointerEventTrigger(EventTriggerType.PointerEnter, () =>
            {
                _DisplayHUValue?.Invoke(true, MathF.Round(HUScaleTransform.ReverseNormalization(nodeToSetup._ControlNode.Value.colorPoint.dataValue,
                    DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString());
            });
            eventTrigger.AddPointerEventTrigger(EventTriggerType.Drag, () =>
            {
                _DisplayHUValue?.Invoke(true, MathF.Round(HUScaleTransform.ReverseNormalization(nodeToSetup._ControlNode.Value.colorPoint.dataValue,
                    DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString());
            });
            eventTrigger.AddPointerEventTrigger(EventTriggerType.PointerExit, () => _DisplayHUValue?.Invoke(false, ""));
        }
        else
        {
            nodeToSetup.gameObject.AddComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerEnter, () =>
            {
                _DisplayHUValue?.Invoke(true, MathF.Round(HUScaleTransform.ReverseNormalization(nodeToSetup._ControlNode.Value.colorPoint.dataValue,
                    DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString());
            });
            nodeToSetup.gameObject.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.Drag, () =>
            {
                _DisplayHUValue?.Invoke(true, MathF.Round(HUScaleTransform.ReverseNormalization(nodeToSetup._ControlNode.Value.colorPoint.dataValue,
                    DICOMConstants._HUSCALEMIN, DICOMConstants._HUSCALEMAX)).ToString());
            });
            nodeToSetup.gameObject.GetComponent<EventTrigger>().AddPointerEventTrigger(EventTriggerType.PointerExit, () => _DisplayHUValue?.Invoke(false, ""));
        }
    }

    public void ToggleAddingNodesMode(bool modeEnabled)
    {
        _AddingNodesMode = modeEnabled;
    }

    public void ToggleRemovingNodesMode(bool modeEnabled)
    {
        _RemovingNodesMode = modeEnabled;
    }

    public void ToggleColorPickerMode(bool modeEnabled)
    {
        _ColorPickerMode = modeEnabled;
        _GetColorPicker?.Invoke().gameObject.SetActive(_ColorPickerMode);
    }

    /// <summary>
    /// Flips the mode and makes the save window match it, so repeated calls open and close it in
    /// turn.
    /// </summary>
    public void ToggleSavingSchemeMode(GameObject saveUIwindow)
    {
        _SavingSchemeMode = !_SavingSchemeMode;
        saveUIwindow.SetActive(_SavingSchemeMode);
    }

    /// <summary>
    /// Does nothing while no volume is bound or the function is null. Otherwise it sets the
    /// function on the volume, its material texture and the current reference, then notifies
    /// UpdateDICOMColors subscribers.
    /// </summary>
    public void UpdateDICOMColorScheme(DICOMTransferFunction transferFunctionToApply)
    {
        if (_volume != null && transferFunctionToApply != null)
        {
            _volume.transferFunction = transferFunctionToApply;
            _volume._VolumeMaterial.SetTexture("_TFTex", transferFunctionToApply.GetTexture());
            _CurrentTransferFunction = transferFunctionToApply;
            _CurrentTransferFunction.SetTexture(transferFunctionToApply.GetTexture());
            UpdateDICOMColors?.Invoke(_CurrentTransferFunction);
        }
    }

    /// <summary>
    /// Desktop uses the screen position, shifted by half the histogram width, with a null camera.
    /// VR projects the raycast's world hit to screen space through the main camera, then applies
    /// the half-width shift after the local conversion.
    /// </summary>
    private Vector2 PointerDataToRelativePos(PointerEventData eventData)
    {
        Vector2 localPos;

        Vector2 pointerPos = !AppManager.Instance._IsVR ? eventData.position : (Vector2)Camera.main.WorldToScreenPoint(eventData.pointerCurrentRaycast.worldPosition);

        RectTransform histogramRect = _GetHistogram.Invoke().GetComponent<RectTransform>();

        if (!AppManager.Instance._IsVR)
        {
            pointerPos = new Vector2(pointerPos.x + histogramRect.sizeDelta.x / 2, pointerPos.y);
        }

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            histogramRect,
            pointerPos,
            AppManager.Instance._IsVR ? Camera.main : null,
            out localPos);

        if (AppManager.Instance._IsVR)
        {
            localPos = new Vector2(localPos.x + histogramRect.sizeDelta.x / 2, localPos.y);
        }

        return localPos;
    }

    /// <summary>
    /// Acts only in add mode with a volume bound, on a left click whose raycast hit the histogram
    /// itself. The new line has raycastTarget off, so the line does not block these hits. The
    /// pointer is normalised against the histogram rect, and the list is passed by ref to
    /// GetClosestNode before the rebuild and broadcast.
    /// </summary>
    public void AddColorSchemeNode(PointerEventData pointerEventData)
    {
        if (!_AddingNodesMode || _volume == null || pointerEventData.button != PointerEventData.InputButton.Left ||
            pointerEventData.pointerCurrentRaycast.gameObject != _GetHistogram?.Invoke())
        {
            return;
        }

        FindSpecificNode.GetClosestNode(
            HUScaleTransform.NormalizedValue(PointerDataToRelativePos(pointerEventData).x, -_GetHistogram.Invoke().GetComponent<RectTransform>().rect.width / 2, _GetHistogram.Invoke().GetComponent<RectTransform>().rect.width / 2),
            HUScaleTransform.NormalizedValue(PointerDataToRelativePos(pointerEventData).y, -_GetHistogram.Invoke().GetComponent<RectTransform>().rect.height / 2, _GetHistogram.Invoke().GetComponent<RectTransform>().rect.height / 2),
            ref _ColorSchemeNodes);

        ResetHistogram();
        GenerateColorSchemeNodes();
        UpdateColorSchemeValues();

        if (!NetworkManager.Instance.CheckNet()) return;

        TransferFunctionDatabase.TF1DSerialisationData serializableTF = TransferFunctionDatabase.SerializeTransferFunction(_CurrentTransferFunction);

        Dictionary<string, object> tfColorNode = new Dictionary<string, object>()
        {
            { "DicomTF1", serializableTF },
            { "isNode", false },
            { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tfColorNode);

    }

    /// <summary>
    /// Refuses when two or fewer points remain and shows a dialogue instead; with three points, one
    /// is removed and two are left.
    /// </summary>
    public void RemoveColorSchemeNode(TFControlPoint controlNodeToRemove)
    {
        if (_ColorSchemeNodes.Count <= 2)
        {
            DialogueUIManager.Instance.OpenOkDialogue("MM0431");
            return;
        }

        _ColorSchemeNodes.Remove(controlNodeToRemove);
        ResetHistogram();
        GenerateColorSchemeNodes();
        UpdateColorSchemeValues();

        if (!NetworkManager.Instance.CheckNet()) return;

        TransferFunctionDatabase.TF1DSerialisationData serializableTF = TransferFunctionDatabase.SerializeTransferFunction(_CurrentTransferFunction);

        Dictionary<string, object> tfColorNode = new Dictionary<string, object>()
        {
            { "DicomTF1", serializableTF },
            { "isNode", false },
            { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tfColorNode);
    }

    /// <summary>
    /// Replaces every point with two: data 0 with alpha 0 in black, and data 1 with alpha 1 in
    /// white. The network message carries only an isReset flag and an order value, not the function
    /// itself.
    /// </summary>
    public void ResetColorScheme()
    {
        ToggleInfoPanel?.Invoke(false);
        _CurrentNodeIndex = -1;
        if (!DICOMInfoHolder.IsDICOM_Visible())
        {
            DialogueUIManager.Instance.OpenOkDialogue("MM0432");
            return;
        }

        _ColorSchemeNodes.Clear();
        _ColorSchemeNodes.AddFirst(new LinkedListNode<TFControlPoint>(new TFControlPoint(new TFAlphaControlPoint(0, 0), new TFColourControlPoint(0, Color.black))));
        _ColorSchemeNodes.AddLast(new LinkedListNode<TFControlPoint>(new TFControlPoint(new TFAlphaControlPoint(1, 1), new TFColourControlPoint(1, Color.white))));

        ResetHistogram();
        GenerateColorSchemeNodes();
        UpdateColorSchemeValues();

        if (!NetworkManager.Instance.CheckNet()) return;

        Dictionary<string, object> tFColorNode = new Dictionary<string, object>()
        {
            { "isReset", true },
            { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tFColorNode);
    }

    public void ManageHoveringColorSchemeButton(GameObject colorButton, bool isHovering, GameObject hoverVisuals)
    {
        hoverVisuals.SetActive(isHovering);
    }

    /// <summary>
    /// Reuses the existing line renderer or creates a styled one with a line thickness of 5. In
    /// both cases Points is replaced by a new array of the requested length.
    /// </summary>
    private void InitializeNodeGraph(GameObject targetObject, int positionsCount)
    {
        if (targetObject.TryGetComponent<UILineRenderer>(out UILineRenderer graph))
        {
            graph.Points = new Vector2[positionsCount];
        }
        else
        {
            UILineRenderer newGraph = targetObject.AddComponent<UILineRenderer>();
            newGraph.Points = new Vector2[positionsCount];
            newGraph.material = AppManager.Instance._UIData._DICOMGraphMaterial;
            newGraph.LineThickness = 5;
            newGraph.raycastTarget = false;
        }
    }

    /// <summary>
    /// Records the node and its index, then runs the UI callbacks: select, open the panel, show
    /// info. The broadcast sends the node's alpha, colour data value and index.
    /// </summary>
    public void SetCurrentColorSchemeNode(ColorSchemeNode node)
    {
        _CurrentNode = node;
        _CurrentNodeIndex = node._NodeIndex;
        SelectNewNode?.Invoke();
        ToggleInfoPanel?.Invoke(true);
        ShowNodeInfo?.Invoke();

        if (!NetworkManager.Instance.CheckNet()) return;

        Dictionary<string, object> tFColorNode = new Dictionary<string, object>()
        {
            { "isNode", true },
            { "NodeAlpha", _CurrentNode._ControlNode.Value.alphaPoint.alphaValue },
            { "NodeHU", _CurrentNode._ControlNode.Value.colorPoint.dataValue },
            { "NodeIndex", _CurrentNodeIndex },
            { "Order", NetworkManager.IncStateCounter() }
        };

        NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tFColorNode);
    }

    /// <summary>
    /// Copies the picker's current colour onto the selected node and refreshes the node; nothing
    /// happens when no node is selected.
    /// </summary>
    public void UpdateCurrentNodeColor()
    {
        if (_CurrentNode != null)
        {
            _CurrentNode._NodeColor = _GetColorPicker.Invoke().CurrentColor;
            _CurrentNode.UpdateNodeData();
            _CurrentNode.UpdateInfo();

            if (!NetworkManager.Instance.CheckNet()) return;

            Dictionary<string, object> tFColorNode = new Dictionary<string, object>()
            {
                { "isPalette", true },
                { "CurrentColor", _GetColorPicker.Invoke().CurrentColor },
                { "CurrentNodeIndex", _CurrentNode._NodeIndex },
                { "Order", NetworkManager.IncStateCounter() }
            };

            NetworkManager.OnModeAction?.Invoke(MirrorDICOMFunction.DICOM_TF1_COLOR, tFColorNode);
        }
    }

    /// <summary>
    /// Builds a new control point with the same data value and colour and the new alpha. Find must
    /// run before the node's own copy is overwritten, because it locates the list entry by the old
    /// value. ShiftHistogram then redraws.
    /// </summary>
    public void SetCurrentNodeAlpha(float alpha)
    {
        TFAlphaControlPoint alpha1 = new TFAlphaControlPoint(_CurrentNode._ControlNode.Value.alphaPoint.dataValue, alpha);
        TFColourControlPoint colorControlPoint = new TFColourControlPoint(_CurrentNode._ControlNode.Value.colorPoint.dataValue, _CurrentNode._ControlNode.Value.colorPoint.colourValue);
        TFControlPoint controlPoint = new TFControlPoint(alpha1, colorControlPoint);
        _ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Value = controlPoint;
        _CurrentNode._ControlNode.Value = controlPoint;
        ShiftHistogram();
    }

    /// <summary>
    /// Clamps the new data value between its neighbours' values, or to 0 and 1 at the ends, so the
    /// list stays in order. With neighbours at 0.2 and 0.6, an input of 0.75 becomes 0.6. The alpha
    /// and colour points get the same data value.
    /// </summary>
    public void SetCurrentNodeValue(float value)
    {
        float leftBoundary = 0, rightBoundary = 1;

        if (_ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Previous != null)
        {
            leftBoundary = _ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Previous.Value.alphaPoint.dataValue;
        }
        if (_ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Next != null)
        {
            rightBoundary = _ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Next.Value.alphaPoint.dataValue;
        }

        value = Mathf.Clamp(value, leftBoundary, rightBoundary);

        TFAlphaControlPoint alpha1 = new TFAlphaControlPoint(value,
            _CurrentNode._ControlNode.Value.alphaPoint.alphaValue);
        TFColourControlPoint colorControlPoint = new TFColourControlPoint(value,
            _CurrentNode._ControlNode.Value.colorPoint.colourValue);
        TFControlPoint controlPoint = new TFControlPoint(alpha1, colorControlPoint);
        _ColorSchemeNodes.Find(_CurrentNode._ControlNode.Value).Value = controlPoint;
        _CurrentNode._ControlNode.Value = controlPoint;
        ShiftHistogram();
    }

    /// <summary>
    /// Writes the node list into the current function and regenerates its texture, pushes it to the
    /// volume, and gives the histogram its own new material that shows the texture.
    /// </summary>
    public void UpdateColorSchemeValues()
    {
        _CurrentTransferFunction._ColorAlphaPair = _ColorSchemeNodes;
        _CurrentTransferFunction.GenerateTexture();

        UpdateDICOMColorScheme(_CurrentTransferFunction);

        Material visualMat = new Material(AppManager.Instance._UIData._DICOMColorSchemeMaterial);
        visualMat.SetTexture("_TFTex", _CurrentTransferFunction.GetTexture());
        (_GetHistogram?.Invoke()).GetComponent<Image>().material = visualMat;

        ShowNodeInfo?.Invoke();
    }

    /// <summary>
    /// Overwrites one line point with the node's local position, with z dropped by the Vector2
    /// conversion. SetAllDirty is needed because changing an array element in place does not
    /// trigger a redraw.
    /// </summary>
    public void UpdateColorSchemeGraph(ColorSchemeNode currentColorSchemeNode)
    {
        _nodesRoot.GetComponent<UILineRenderer>().Points[currentColorSchemeNode._NodeIndex] = currentColorSchemeNode.transform.localPosition;
        _nodesRoot.GetComponent<UILineRenderer>().SetAllDirty();
    }

    /// <summary>
    /// Rebuilds the node graph from _CurrentTransferFunction without regenerating its texture; it
    /// logs and stops when no volume is bound, and skips the rebuild when there is no histogram.
    /// </summary>
    public void ShiftHistogram()
    {
        if (_volume == null)
        {
            TesterLogger.Log("_volume is null", "red");
            return;
        }

        if (_GetHistogram?.Invoke() != null)
        {
            ResetHistogram();
            UpdateDICOMColorScheme(_CurrentTransferFunction);
            UpdateHistogramColor(_CurrentTransferFunction);
            GenerateColorSchemeNodes();
        }
    }

    /// <summary>
    /// Sends subscribers a temporary two-point black-to-white function without changing the volume
    /// or _CurrentTransferFunction; passing false sends the current function again.
    /// </summary>
    public void ShowGreyScale(bool status)
    {
        if (status)
        {
            LinkedList<TFControlPoint> _greyScaleMapping = new LinkedList<TFControlPoint>();

            DICOMTransferFunction tempTransferFunc = new DICOMTransferFunction();

            _greyScaleMapping.AddFirst(new LinkedListNode<TFControlPoint>(new TFControlPoint(new TFAlphaControlPoint(0, 0),
                new TFColourControlPoint(0, Color.black))));
            _greyScaleMapping.AddLast(new LinkedListNode<TFControlPoint>(new TFControlPoint(new TFAlphaControlPoint(1, 1),
                new TFColourControlPoint(1, Color.white))));

            tempTransferFunc._ColorAlphaPair = _greyScaleMapping;

            UpdateDICOMColors?.Invoke(tempTransferFunc);

        }
        else
        {
            UpdateDICOMColors?.Invoke(_CurrentTransferFunction);
        }
    }

    #endregion
    #region Caster Methods

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        DICOMInfoHolder = DICOMModuleManager.Instance.DICOMInfoHolder;

        _defaultDirectory = new DirectoryInfo(Path.Combine(AppManager.Instance._UserPath, DICOMConstants.COLOR_SCHEMES_FOLDER));
        _CurrentTransferFunction = new DICOMTransferFunction();

        // Saved schemes are listed across all subfolders, oldest creation time first.
        _existingColorSchemes = _defaultDirectory.GetFiles("*.", SearchOption.AllDirectories)
            .OrderBy(x => x.CreationTime - new DateTime(2020,1,1)).ToList();

        _SavedTransferFunctions = new Dictionary<DICOMTransferFunction, string>(_existingColorSchemes.Count);

        foreach (var file in _existingColorSchemes)
        {
            _SavedTransferFunctions.Add(TransferFunctionDatabase.LoadTransferFunction(file.FullName), file.FullName);
        }

        yield return null;
    }

    /// <summary>
    /// Expects InitializeFeature to have run, since _SavedTransferFunctions is only created there.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _existingColorSchemes.Clear();
        _SavedTransferFunctions.Clear();

        _defaultDirectory = null;

        instance = null;

        yield return null;
    }

    #endregion
}
