/*
 * Lets the user draw freehand strokes as line renderers under a shared holder, and saves and
 * restores them as JSON. InitializeFeature must run first: it takes the prefab, holder, brush
 * color and size from PaintDependencies and creates the PaintData that Reset, Show, Hide and every
 * stroke write to. A stroke starts on the first PlaceTool call, grows with each later call, and
 * ends with ReleaseTool, which copies the line's points into the stroke's PaintInfo. LoadTool
 * rebuilds strokes from saved PaintInfo entries, and brush size moves in fixed steps between the
 * configured minimum and maximum.
 */
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LanteMex.Tools
{
    /// <summary>
    /// Bundles what InitializeFeature reads: brush settings, the module tool list that supplies the
    /// prefab, and the Transform that parents every stroke.
    /// </summary>
    public class PaintDependencies
    {
        public PaintSettings _PaintSettings;
        public ModuleToolData _PaintData;
        public Transform _PaintingsHolder;

        public PaintDependencies(PaintSettings settings, ModuleToolData paintData, Transform paintingsHolder)
        {
            this._PaintSettings = settings;
            this._PaintData = paintData;
            this._PaintingsHolder = paintingsHolder;
        }
    }

    [Serializable]
    public class PaintData : ToolInstanceData
    {
        /// <summary>
        /// One saved stroke: its color, line width and points. The LineRenderer is excluded from
        /// both Unity and JSON serialization and is only meaningful at runtime.
        /// </summary>
        [Serializable]
        public class PaintInfo
        {
            public Color _PaintColor;
            public float _BrushSize;
            public Vector3[] _PaintPoints;

            [NonSerialized]
            [JsonIgnore]
            public LineRenderer _PaintLine = new LineRenderer();

            /// <summary>
            /// Width is taken from the renderer's startWidth, so it already includes the VR or
            /// desktop weight modifier applied in PlaceTool.
            /// </summary>
            public PaintInfo(LineRenderer paintLine, Color paintColor)
            {
                _PaintLine = paintLine;
                _PaintColor = paintColor;
                _BrushSize = _PaintLine.startWidth;
            }

            /// <summary>
            /// Parameterless constructor that Newtonsoft can use when LoadTool builds PaintInfo
            /// entries from JSON.
            /// </summary>
            public PaintInfo()
            {
            }

            /// <summary>
            /// Snapshots the renderer's current positions into a new array; later changes to the
            /// line are not reflected until this runs again.
            /// </summary>
            public void UpdatePaintPoints()
            {
                _PaintPoints = new Vector3[_PaintLine.positionCount];
                _PaintLine.GetPositions(_PaintPoints);
            }
        }

        [SerializeField]
        public List<PaintInfo> _Paintings;

        [SerializeField]
        public Color _SelectedColor;

        public PaintData()
        {
            _ID = ToolType.Paint.ToString();

            _Paintings = new List<PaintInfo>();
        }
    }

    public class Paint : OverlayTool, IActivateable, IVisible, ISpawnable, IFeatureWithDependencies<PaintDependencies>
    {
        private PaintDependencies _paintDependencies = null;
        private Transform _paintingsHolder = null;
        private bool _isActivated = false;
        private bool _isVisible = false;
        /// <summary>
        /// Non-null while a stroke is in progress; PlaceTool uses it to tell a stroke's first call
        /// from the later ones.
        /// </summary>
        private GameObject _currentBrush = null;
        private PaintData _toolInstanceData = null;
        private float _brushSize = 0.0f;
        /// <summary>
        /// Turns brush size into line width: 0.1 in VR and 10 otherwise, so a brush size of 0.02
        /// gives a width of 0.002 or 0.2.
        /// </summary>
        private float _brushWeightModifier = 0.0f;
        private LineRenderer _currentLineRenderer = null;
        private Color _currentBrushColor;
        private float _currentBrushSize = default;
        private float _paintToolStep = default;

        public override ToolType ToolID { get => ToolType.Paint; }

        public List<GameObject> _ToolsInstances { get; set; } = new List<GameObject>();

        /// <summary>
        /// Positions passed to PlaceTool during the current stroke; emptied by ReleaseTool.
        /// </summary>
        private List<Vector3> _paintPoints = new List<Vector3>();

        #region Properties

        public bool IsActivated => _isActivated;

        public bool IsVisible => _isVisible;

        public GameObject _ToolPrefab { get; set; }

        public override ToolInstanceData ToolInstanceData => _toolInstanceData;

        #endregion Properties

        #region Feature

        public IEnumerator InitializeFeature(PaintDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _paintDependencies = dependencies;
            _ToolsInstances = new List<GameObject>();

            // If no entry matches ToolID, Find returns null and reading ToolPrefab below throws.
            var toolData = _paintDependencies._PaintData.ToolsData.Find(x => x.ToolType == ToolID);

            _paintingsHolder = _paintDependencies._PaintingsHolder;
            _ToolPrefab = toolData.ToolPrefab;
            _brushWeightModifier = AppManager.Instance._IsVR ? 0.1f : 10f;
            _currentBrushColor = _paintDependencies._PaintSettings.ToolColor.ToolColorVal;
            _currentBrushSize = _paintDependencies._PaintSettings.BrushSize.ToolBrushSizeVal;
            // Splits the size range into the configured number of steps, e.g. min 0.01, max 0.05
            // and 4 steps give a step of 0.01.
            _paintToolStep = (_paintDependencies._PaintSettings.BrushSize.MaxToolBrushSizeVal - _paintDependencies._PaintSettings.BrushSize.MinToolBrushSizeVal) / AppManager.Instance._UIData._PaintToolsStep;

            _toolInstanceData = new PaintData();

            onComplete?.Invoke();

            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
           Reset();

           yield return null;

        }

        public override void Initialize()
        {

        }

        /// <summary>
        /// Needs InitializeFeature to have set the holder and instance data. Unity defers Destroy
        /// to the end of the frame, so the children linger until then, while the bookkeeping lists
        /// are emptied at once.
        /// </summary>
        public override void Reset()
        {
            foreach (Transform child in _paintingsHolder)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            _toolInstanceData._Paintings.Clear();
            _ToolsInstances.Clear();
        }

        public void Activate()
        {
            _isActivated = true;
        }

        public void Deactivate()
        {
            _isActivated = false;
        }

        public void Show()
        {
            _isVisible = true;
            _toolInstanceData._ToolIsVisible = true;
            // Covers every stroke created or loaded since the last Reset, as tracked in
            // _ToolsInstances.
            foreach (GameObject instance in _ToolsInstances)
            {
                instance.SetActive(true);
            }
        }

        public void Hide()
        {
            _isVisible = false;
            _toolInstanceData._ToolIsVisible = false;
            foreach (GameObject instance in _ToolsInstances)
            {
                instance.SetActive(false);
            }
        }
        #endregion Feature

        public GameObject CreateToolInstance(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
            GameObject newPaint = UnityEngine.Object.Instantiate(_ToolPrefab, position, Quaternion.identity, parent);
            // The position is assigned again after instantiation, as a world position.
            newPaint.transform.position = position;
            return newPaint;
        }

        public void PlaceTool(Vector3 position, Transform parent = null, bool WorldPositionStays = false)
        {
            // Ignored unless the tool is both activated and visible.
            if (_isActivated && _isVisible)
            {
                // The first call of a stroke only spawns and configures the brush; the position
                // given here is not added to the line.
                if (_currentBrush == null)
                {
                    GameObject newPaint = CreateToolInstance(position, _paintingsHolder, WorldPositionStays);

                    _currentBrush = newPaint;
                    // Uses the LinePrefabVRDICOM object as the line to draw, then colors its
                    // material through both _Color and _SpecularColor.
                    _currentBrush.GetComponent<PaintTool>().LinePrefab = _currentBrush.GetComponent<PaintTool>().LinePrefabVRDICOM;
                    _currentBrush.GetComponent<PaintTool>().LinePrefab.GetComponent<Renderer>().material.SetColor("_Color", _currentBrushColor);
                    _currentBrush.GetComponent<PaintTool>().LinePrefab.GetComponent<Renderer>().material.SetColor("_SpecularColor", _currentBrushColor);

                    _currentLineRenderer = _currentBrush.GetComponent<PaintTool>().LinePrefab.GetComponent<LineRenderer>();
                    _currentLineRenderer.numCornerVertices = 0;
                    // Both ends share one width, e.g. size 0.02 on desktop gives 0.02 × 10 = 0.2.
                    _currentLineRenderer.startWidth = _currentLineRenderer.endWidth = _currentBrushSize * _brushWeightModifier;

                    // Registered right away so the stroke is in the saved data even before
                    // ReleaseTool captures its points.
                    _toolInstanceData._Paintings.Add(new PaintData.PaintInfo(_currentLineRenderer, _currentBrushColor));
                    _ToolsInstances.Add(newPaint);
                }
                else
                {
                    Vector3 currentPoint = (position);
                    _paintPoints.Add(currentPoint);

                    // The whole point list is copied and reapplied on every call, so the cost
                    // grows with stroke length.
                    Vector3[] _paintPointsArray = _paintPoints.ToArray();
                    _currentLineRenderer.positionCount = _paintPointsArray.Length;
                    _currentLineRenderer.SetPositions(_paintPointsArray);
                }
            }
        }

        public void ReleaseTool()
        {
            _currentBrush = null;
            // With no strokes recorded the null-conditional call does nothing; otherwise the
            // latest stroke's points are captured.
            _toolInstanceData._Paintings.LastOrDefault()?.UpdatePaintPoints();
            _currentLineRenderer = null;
            _paintPoints.Clear();
        }

        public void ChangeColor(Color newColor)
        {
            // Affects strokes started later, since existing lines keep their material color; the
            // color is also stored for saving.
            _currentBrushColor = newColor;
            _toolInstanceData._SelectedColor = newColor;
        }

        public void ChangeBrushSize(float newSize)
        {
            // Sets the size as given, without the clamping that AdjustBrushSize applies.
            _currentBrushSize = newSize;
        }

        public void AdjustBrushSize(float value)
        {
            // value counts steps, e.g. +1 with a step of 0.01 takes 0.045 to 0.055, which the
            // clamp below brings back to a 0.05 maximum.
            _currentBrushSize += value * _paintToolStep;

            if (_currentBrushSize >= _paintDependencies._PaintSettings.BrushSize.MaxToolBrushSizeVal)
            {
                _currentBrushSize = _paintDependencies._PaintSettings.BrushSize.MaxToolBrushSizeVal;
            }

            if (_currentBrushSize <= _paintDependencies._PaintSettings.BrushSize.MinToolBrushSizeVal)
            {
                _currentBrushSize = _paintDependencies._PaintSettings.BrushSize.MinToolBrushSizeVal;
            }

            // In the Anatomy module the clamped size and an incremented order counter go to
            // NetworkManager.OnModeAction with id 3200, but only when CheckNet(false) returns
            // true.
            if (AppManager.Instance._AppModule == AppModule.Anatomy)
            {
                if (!NetworkManager.Instance.CheckNet(false)) 
                    return;

                var data = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "value", _currentBrushSize },
                    { "Order", NetworkManager.IncStateCounter() }
                };

                NetworkManager.OnModeAction?.Invoke(3200, data, null);
            }
        }

        public float GetCurrentBrushSizeNormalized()
        {
            // One-based step index: with min 0.01 and step 0.01, a size of 0.03 gives 3, and a
            // maximum of 0.05 gives 5.
            return ((_currentBrushSize - _paintDependencies._PaintSettings.BrushSize.MinToolBrushSizeVal) / _paintToolStep) + 1;
        }

        public bool CanDecreaseBrushSize()
        {
            return _currentBrushSize > _paintDependencies._PaintSettings.BrushSize.MinToolBrushSizeVal;
        }

        public bool CanIncreaseBrushSize()
        {
            return _currentBrushSize < _paintDependencies._PaintSettings.BrushSize.MaxToolBrushSizeVal;
        }

        /// <summary>
        /// Returns the live PaintData itself; each stroke's points are those captured at its last
        /// ReleaseTool.
        /// </summary>
        public override ToolInstanceData SerializeToolData()
        {
            return ToolInstanceData;
        }

        public override void LoadTool(JObject toolSavedData)
        {
            Tester.Log("LOAD PAINT");
            Reset();

            // Each saved stroke gets a fresh prefab at local zero with unit scale, and its points
            // are applied exactly as saved.
            var paintingsDataRestore = (List<PaintData.PaintInfo>)toolSavedData["_Paintings"].ToObject(typeof(List<PaintData.PaintInfo>));
            foreach (var paintRestore in paintingsDataRestore)
            {
                GameObject newPaint = UnityEngine.Object.Instantiate(_ToolPrefab, _paintingsHolder);
                newPaint.transform.localScale = Vector3.one;
                newPaint.transform.localPosition = Vector3.zero;

                // Uses the LinePrefabVR object and applies the saved width directly, because that
                // width already includes the weight modifier.
                var lineRenderer = newPaint.GetComponent<PaintTool>().LinePrefabVR.GetComponent<LineRenderer>();
                lineRenderer.GetComponent<Renderer>().material.SetColor("_Color", paintRestore._PaintColor);
                lineRenderer.GetComponent<Renderer>().material.SetColor("_SpecularColor", paintRestore._PaintColor);
                lineRenderer.numCornerVertices = 0;
                lineRenderer.startWidth = lineRenderer.endWidth = paintRestore._BrushSize;
                lineRenderer.positionCount = paintRestore._PaintPoints.Length;
                lineRenderer.SetPositions(paintRestore._PaintPoints);

                // A new PaintInfo rereads the points from the renderer, so the in-memory list
                // matches what is drawn.
                PaintData.PaintInfo paintInfoRestore = new PaintData.PaintInfo(lineRenderer, paintRestore._PaintColor);
                paintInfoRestore.UpdatePaintPoints();

                _toolInstanceData._Paintings.Add(paintInfoRestore);
                _ToolsInstances.Add(newPaint);
            }

            // The saved brush color is restored only when in a Photon room, CheckNet(false)
            // returns false and the key is present.
            if(PhotonNetwork.inRoom && !NetworkManager.Instance.CheckNet(false) && toolSavedData.ContainsKey("_SelectedColor"))
            {
                _currentBrushColor = (Color)toolSavedData["_SelectedColor"].ToObject(typeof(Color));
            }
        }
    }
}
