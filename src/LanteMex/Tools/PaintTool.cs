/*
 * Draws freehand strokes as LineRenderer children of a holder object and sends each stroke action
 * to other participants as NetworkManager events. AddPaintLine starts a stroke: it instantiates a
 * line and clears PathPoints. CheckContinuousPaint(true) then calls AddPaintPoint every 0.01 s,
 * which appends the pointer or VR position and rewrites the whole line.
 * CheckContinuousPaint(false) stops that and sets NeedsNewLine. Undo and redo only toggle children
 * active, and the next new line destroys the inactive ones. The listener methods replay remote
 * events into the same ActiveLine and PathPoints state, and GetLines with CreateLinesFromScene
 * round-trips strokes through LineData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Ultrasound;
using LanteMex.Anatomy;
using LanteMex.Input;
using UnityEngine.EventSystems;
using System.Collections;

namespace LanteMex.Tools
{
    public class PaintTool : MonoBehaviour, IFeature
    {
        private int brushSize;
        public int NumCapVert = 200;
        public GameObject LinePrefab;
        [SerializeField]
        private GameObject LinePrefabUI;
        [SerializeField]
        public GameObject LinePrefabPC;

        [SerializeField]
        public GameObject LinePrefabVR;

        [SerializeField]
        public GameObject LinePrefabVRDICOM;

        [SerializeField]
        private GameObject LineHolder;
        /// <summary>
        /// The line now receiving points, set by CreateLine; AddPaintPoint and AddPointListener
        /// write to it, so a line must have been created first.
        /// </summary>
        private GameObject ActiveLine;
        /// <summary>
        /// True until CreateLine runs and again after continuous painting stops; while true
        /// AddPaintPoint drops every call, so points never land on a finished stroke.
        /// </summary>
        private bool NeedsNewLine;
        /// <summary>
        /// Points of the stroke in progress; each new point copies the whole list into ActiveLine.
        /// </summary>
        public List<Vector3> PathPoints;

        /// <summary>
        /// Every line CreateLine produced, including lines restored from a scene; ClearPaint and
        /// HasLines work from this list rather than from the holder's children.
        /// </summary>
        private List<GameObject> _lineInstances = new List<GameObject>();
        private static PaintTool _instance;

        [Obsolete]
        public static PaintTool Instance
        {
            get
            {
                if (_instance == null) { _instance = new PaintTool(); }
                return _instance;
            }
        }
        private Vector3 PaintPos;

        public GameObject CurrentPaintBall;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            Tester.Log("START PAINT", "white");
            brushSize = 20;
            NeedsNewLine = true;
            // In VR inside the Ultrasound module both conditions hold; the second block runs later
            // and wins, so VR always ends with LinePrefabVR and a weight of 0.1.
            if (!AppManager.Instance._IsVR ||AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                LinePrefab = LinePrefabPC;
                brushWeight = 10;
            }
            if (AppManager.Instance._IsVR)
            {
                LinePrefab = LinePrefabVR;
                brushWeight = 0.1f;
            }
            Tester.Log("Initialize line parent here", "white");

            yield return null;
        }

        /// <summary>
        /// On desktop the holder follows the main camera so strokes stay fixed to the view; in
        /// Ultrasound it is then moved under the screenshot view and recentred, which replaces the
        /// camera parent.
        /// </summary>
        private void OnEnable()
        {
            if (!AppManager.Instance._IsVR && Camera.main.transform)
            {
                LineHolder.transform.SetParent(Camera.main.transform);
            }
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                LineHolder.transform.SetParent(UltrasoundManager.Instance._ultrasoundReferencies.ScreenshotView.transform);
                LineHolder.transform.localPosition = Vector3.zero;

            }
        }


        /// <summary>
        /// OnEnable can move the holder outside this object, so it is destroyed explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            if (LineHolder != null)
            {
                Destroy(LineHolder);
            }

        }
        /// <summary>
        /// Multiplier from brush size to LineRenderer width, set by InitializeFeature; GetLines
        /// divides by it so saved widths stay in brush units.
        /// </summary>
        private float brushWeight;

        /// <summary>
        /// Sets base and emission colour to the current tool's colour, only when a VR controller
        /// exists and Paint is the current tool.
        /// </summary>
        public void RefreshPaintBallColor()
        {
            if (GenericToolsManager.CurrentVRController && GenericToolsManager.CurrentTool == ToolsIds.Paint)
            {
                CurrentPaintBall.GetComponent<Renderer>().material.SetColor("_BaseColor", AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool]);
                CurrentPaintBall.GetComponent<MeshRenderer>().material.EnableKeyword("_EMISSION");
                CurrentPaintBall.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool]);
            }
        }

        /// <summary>
        /// A black emission colour turns the glow off but leaves the base colour as it was.
        /// </summary>
        public void DisablePaintBall()
        {
            if (GenericToolsManager.CurrentVRController && GenericToolsManager.CurrentTool == ToolsIds.Paint)
            {
                CurrentPaintBall.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.black);
            }
        }
        /// <summary>
        /// On the first call the controller's ball is just adopted; on later calls the old ball's
        /// glow is turned off before the new one is taken and recoloured.
        /// </summary>
        public void SwitchPaintBalls()
        {
            if (GenericToolsManager.CurrentVRController != null)
            {
                if (CurrentPaintBall == null)
                {
                    CurrentPaintBall = GenericToolsManager.CurrentVRController.PaintBallPoint;
                }
                else
                {
                    CurrentPaintBall.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.black); CurrentPaintBall = GenericToolsManager.CurrentVRController.PaintBallPoint;
                    RefreshPaintBallColor();
                }

            }
        }
        /// <summary>
        /// Outside Ultrasound, returns without a line when ToolBlocker is false or, on desktop, the
        /// pointer is over UI; NeedsNewLine then stays true after a finished stroke, so
        /// AddPaintPoint keeps rejecting points.
        /// </summary>
        public void AddPaintLine()
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                if (!GenericToolsManager.ToolBlocker)
                    return;
                if ((!AppManager.Instance._IsVR) && HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
                {
                    return;
                }
            }
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(ToolsIds.Paint);
            }
            
            Tester.Log("NEW LINE", "white");
            // Inactive children are undone lines; destroying them here means redo can no longer
            // restore them once a new stroke begins.
            ClearInactivePaint();

            PathPoints.Clear();
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                CreateLine(AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool], GenericToolsManager.CurrentToolBrushSize);
            }
            else
            {
                CreateLine(UltrasoundUITools.CurrentLineColor, UltrasoundUITools.CurrentLineWidth);

            }
            // The event carries the same colour and size given to CreateLine; colour goes as r, g,
            // b in a Vector3, so alpha is not sent.
            Color Color;
            float Size;
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                Color = UltrasoundUITools.CurrentLineColor;
                Size = UltrasoundUITools.CurrentLineWidth;


            }
            else
            {
                Color = AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool];
                Size = GenericToolsManager.CurrentToolBrushSize;

            }
            var parameters = new Dictionary<string, object>();
            parameters.Add("Cvalue", new Vector3(Color.r, Color.g, Color.b));
            parameters.Add("Bvalue", Size);
            parameters.Add("Order", NetworkManager.IncStateCounter());
            NetworkManager.OnModeAction?.Invoke((int)UserEventIds.AddPaintLine, parameters, null);
        }

        /// <summary>
        /// Width is brushSize times brushWeight at both ends, e.g. 20 × 10 = 200 on desktop or 20 ×
        /// 0.1 = 2 in VR. With PathPointsArray, as in a scene restore, all positions are set at
        /// once; otherwise the line starts empty and AddPaintPoint fills it.
        /// </summary>
        private void CreateLine(Color color, float brushSize, Vector3[] PathPointsArray = null)
        {

            GameObject TemporaryLine = Instantiate(LinePrefab, LineHolder.transform);
            ActiveLine = TemporaryLine;
            ActiveLine.GetComponent<LineRenderer>().material.SetColor("_Color", color);
            ActiveLine.GetComponent<LineRenderer>().material.SetColor("_SpecularColor", color);
            ActiveLine.GetComponent<LineRenderer>().numCornerVertices = 0;
            ActiveLine.GetComponent<LineRenderer>().startWidth = brushSize * brushWeight;
            ActiveLine.GetComponent<LineRenderer>().endWidth = brushSize * brushWeight;
            ActiveLine.gameObject.SetActive(true);
            // Cleared here so that AddPaintPoint starts accepting points for this line.
            NeedsNewLine = false;
            if (PathPointsArray != null) {
                ActiveLine.GetComponent<LineRenderer>().positionCount = PathPointsArray.Length;
                ActiveLine.GetComponent<LineRenderer>().SetPositions(PathPointsArray);
            }
            _lineInstances.Add(TemporaryLine);

        }
        /// <summary>
        /// Called by name through InvokeRepeating; uses the same ToolBlocker and UI gating as
        /// AddPaintLine.
        /// </summary>
        public void AddPaintPoint()
        {

            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                if (!GenericToolsManager.ToolBlocker)
                    return;
                if ((!AppManager.Instance._IsVR) && HelperFunctions.IsPointerOverUIElement(HelperFunctions.GetEventSystemRaycastResults(), LayerMask.NameToLayer("UI")))
                {
                    return;
                }
            }
            if (NeedsNewLine)
                return;
            // Desktop maps the pointer into the world; VR uses the controller's paint ball, or the
            // ultrasound panel hit in that module.
            Vector3 thePaintPos = new Vector3();
            if (!AppManager.Instance._IsVR)
            {
                thePaintPos = GetPaintPos();
            }

            if (AppManager.Instance._IsVR)
            {
                thePaintPos = GetPaintPosVR();
            }
                

            PathPoints.Add(thePaintPos);

            // The full list is copied on every call, so each tick costs more as the stroke grows.
            Vector3[] TemLinePoints = PathPoints.ToArray();
            ActiveLine.GetComponent<LineRenderer>().positionCount = TemLinePoints.Length;
            ActiveLine.GetComponent<LineRenderer>().SetPositions(TemLinePoints);
            // The point is already drawn locally, so a failed CheckNet skips only the broadcast.
            if (!NetworkManager.Instance.CheckNet(false))
                return;
            var parameters = new Dictionary<string, object>();
            parameters.Add("PaintPoint", thePaintPos);

            parameters.Add("Order", NetworkManager.IncStateCounter());
            NetworkManager.OnModeAction?.Invoke((int)UserEventIds.AddPaintPoint, parameters, null);
        }

        private Vector3 GetPaintPos()
        {
            Vector3 mousePos = InputManager.s_PointerPos;
            // ScreenToWorldPoint takes z as distance from the camera, so every desktop point lies
            // on one plane 900 units in front of it.
            mousePos.z = 900.0f;
            mousePos = Camera.main.ScreenToWorldPoint(mousePos);
            return mousePos;
        }
        private Vector3 GetPaintPosVR()
        {
            if (AppManager.Instance._AppModule == AppModule.Ultrasound)
            {
                return UltrasoundManager.Instance._ultrasoundReferencies.UltrasoundUIToolsPanel.GetActiveHit();
            }
            else
            {
                return CurrentPaintBall.transform.position;
            }
                
            
        }

        /// <summary>
        /// Stopping is not gated by ToolBlocker, so a stroke can always be ended. The repeat starts
        /// after 0.01 s and fires every 0.01 s.
        /// </summary>
        public void CheckContinuousPaint(bool add)
        {
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                if (add && !GenericToolsManager.ToolBlocker)
                    return;
            }

            if (add)
            {
                InvokeRepeating("AddPaintPoint", 0.01f, 0.01f);
            }
            else
            {
                Tester.Log("NO POINT", "white");
                // CancelInvoke with no arguments cancels every pending Invoke on this behaviour.
                CancelInvoke();
                PathPoints.Clear();
                NeedsNewLine = true;
            }
        }

        private void ClearInactivePaint()
        {
            if (LineHolder.transform.childCount == 0) { return; }
            Tester.Log("CLEAR IN P", "white");
            // Walks from the last child to the first.
            for (int i = (LineHolder.transform.childCount - 1); i >= 0; i--)
            {
                if (!LineHolder.transform.GetChild(i).gameObject.activeSelf)
                {
                    Destroy(LineHolder.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Hides the newest still-visible line, one per call; does nothing when all are hidden.
        /// </summary>
        public void UndoPaint()
        {
            Tester.Log(LineHolder.transform.childCount, "white");
            for (int i = (LineHolder.transform.childCount - 1); i >= 0; i--)
            {
                if (LineHolder.transform.GetChild(i).gameObject.activeSelf)
                {
                    LineHolder.transform.GetChild(i).gameObject.SetActive(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the oldest hidden line. Example: with lines A, B, C, two undos hide C then B, and
        /// two redos show B then C.
        /// </summary>
        public void RedoPaint()
        {
            for (int i = 0; i < LineHolder.transform.childCount; i++)
            {
                if (!LineHolder.transform.GetChild(i).gameObject.activeSelf)
                {
                    LineHolder.transform.GetChild(i).gameObject.SetActive(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Destroys every tracked line and, outside Ultrasound, releases Paint from tool use before
        /// broadcasting.
        /// </summary>
        public void ClearPaint()
        {
            foreach (var lineInstance in _lineInstances)
            {
                Destroy(lineInstance);
            }
            _lineInstances.Clear();
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {

                AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(ToolsIds.Paint);
            }
            if (!NetworkManager.Instance.CheckNet(false))
                return;
            var parameters = new Dictionary<string, object>();
            parameters.Add("Order", NetworkManager.IncStateCounter());
            NetworkManager.OnModeAction?.Invoke((int)UserEventIds.ClearPaint, parameters, null);
        }
        /// <summary>
        /// Counts tracked lines, hidden ones included.
        /// </summary>
        public bool HasLines()
        {
            Tester.Log("HAZ LINESZ " + (_lineInstances.Count > 0), "white");
            return _lineInstances.Count > 0;
        }

        /// <summary>
        /// Hiding makes every line inactive, so the next AddPaintLine or AddLineListener destroys
        /// them all as undone lines; showing also brings back undone lines.
        /// </summary>
        public void SetPaintActive(bool status)
        {
            foreach (Transform child in LineHolder.transform)
            {
                child.gameObject.SetActive(status);
            }

            if (!NetworkManager.Instance.CheckNet(false))
                return;
            var parameters = new Dictionary<string, object>();
            parameters.Add("Status", status);
            parameters.Add("Order", NetworkManager.IncStateCounter());

            NetworkManager.OnModeAction?.Invoke((int)UserEventIds.SetPaintStatus, parameters, null);
        }

        /// <summary>
        /// Collects every child, hidden ones included. Width is divided back by brushWeight, e.g.
        /// 200 / 10 = 20, which CreateLine multiplies again on restore; only startWidth is read
        /// because CreateLine sets both ends equal.
        /// </summary>
        public List<LineData> GetLines()
        {

            List<LineData> lines = new List<LineData>();
            LineRenderer lineRenderer;
            foreach (Transform child in LineHolder.transform)
            {
                lineRenderer = child.GetComponent<LineRenderer>();
                Vector3[] points = new Vector3[lineRenderer.positionCount];

                lineRenderer.GetPositions(points);
                LineData lineData = new LineData
                {
                    _LineColor = lineRenderer.material.color,
                    _LineWidth = lineRenderer.startWidth / brushWeight,
                    _LinePoints = points,
                };
                lines.Add(lineData);
            }
            return lines;
        }
        /// <summary>
        /// Each entry becomes a new line; ActiveLine is left on the last one restored.
        /// </summary>
        public void CreateLinesFromScene(List<LineData> lines)
        {
            foreach (LineData lineData in lines)
            {
                CreateLine(lineData._LineColor, lineData._LineWidth, lineData._LinePoints);
            }
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }
        /// <summary>
        /// Builds a line for another participant's AddPaintLine. It sends nothing back and skips
        /// the ToolBlocker and UI checks. It uses this client's current colour and width, which the
        /// receiver (SetPaintCreateLine) first sets from the event.
        /// </summary>
        public void AddLineListener()
        {
            ClearInactivePaint();

            PathPoints.Clear();
            if (AppManager.Instance._AppModule != AppModule.Ultrasound)
            {
                CreateLine(AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._ToolColors[GenericToolsManager.CurrentTool], GenericToolsManager.CurrentToolBrushSize);

            }
            else {
                CreateLine(UltrasoundUITools.CurrentLineColor, UltrasoundUITools.CurrentLineWidth);
            }
                
        }

        /// <summary>
        /// Has no NeedsNewLine check and appends to the current PathPoints, so it relies on
        /// AddLineListener having started the line.
        /// </summary>
        public void AddPointListener(Vector3 PaintPoint)
        {
            PathPoints.Add(PaintPoint);
            Vector3[] TemLinePoints = PathPoints.ToArray();
            ActiveLine.GetComponent<LineRenderer>().positionCount = TemLinePoints.Length;
            ActiveLine.GetComponent<LineRenderer>().SetPositions(TemLinePoints);
        }


    }

    /// <summary>
    /// Serializable record of one line as GetLines produces it: colour, width in brush units, and
    /// the LineRenderer's positions.
    /// </summary>
    [System.Serializable]
    public class LineData
    {
        [SerializeField]
        public Color _LineColor;
        [SerializeField]
        public float _LineWidth;
        [SerializeField]
        public Vector3[] _LinePoints;
    }

}
