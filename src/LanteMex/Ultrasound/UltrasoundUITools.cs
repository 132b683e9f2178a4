/*
 * Lets the user draw lines over the ultrasound screenshot view with the right VR controller
 * trigger, and saves that view as a PNG. InitializeFeature creates a PaintTool from a prefab and
 * hands its initialization to the CoroutineInvoker together with the line setup and trigger
 * bindings. Trigger press-down casts a ray from the right hand and starts a line. Hold-start and
 * release call CheckContinuousPaint with true and false. Every trigger callback returns early
 * unless PaintActive is set, and OpenToolsUIEnum sets it only after showing or hiding the panels.
 */
using System;
using System.Collections;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using LanteMex.Input;
using LanteMex.Tools;
using LanteMex.Scheduling.Coroutines;

namespace LanteMex.Ultrasound {
    public class UltrasoundUITools : PanelBase
    {
        public UltrasoundUIReferencies _ultrasoundReferencies;
        public GameObject _PaintTool;

        /// <summary>
        /// Returned by the InputManager registrations in SetControllers and kept on the instance.
        /// </summary>
        private ActionHolder SetTriggerRightPressDownActionHolder;
        private ActionHolder SetTriggerRightHoldActionHolder;
        private ActionHolder SetTriggerRightPressUpActionHolder;

        /// <summary>
        /// Static, so colour and width are shared by every instance. Width is set to 20 in
        /// InitializeFeature, while ChangeLineColor only updates CurrentLineColor.
        /// </summary>
        public static Color CurrentLineColor;
        public static float CurrentLineWidth;
        public PaintTool paintTool { get; private set; }
        private Org_VRInteractorController ActiveController;
        /// <summary>
        /// Last valid hit, stored in the ScreenshotView's local space rather than world space.
        /// </summary>
        public static Vector3 ActiveHit;
        public bool PaintActive = false;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null) {
            _ultrasoundReferencies = UltrasoundManager.Instance._ultrasoundReferencies;
         
            CurrentLineWidth = 20f;
            CurrentLineColor = AppManager.Instance._UIData._PaintColor;
            paintTool = Instantiate(UltrasoundManager.Instance._paintprefab, UltrasoundManager.Instance._ultrasoundReferencies.UltrasoundUIToolsPanel.transform).GetComponent<PaintTool>();
            // SetPaint and SetControllers go to the Feature along with paintTool's own
            // initialization, so the prefab setup and trigger bindings are tied to that step
            // rather than run here directly.
            CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(paintTool.InitializeFeature(), () => {
                SetPaint();
                SetControllers();
            }));
            yield return null;
        }

        /// <summary>
        /// Edits the line prefab, so only lines created from it afterwards get these settings. The
        /// width is read from CurrentLineWidth when this runs, and later changes to it are not
        /// applied.
        /// </summary>
        private void SetPaint() {
            paintTool.LinePrefab.GetComponent<LineRenderer>().alignment = LineAlignment.TransformZ;
            paintTool.LinePrefab.GetComponent<LineRenderer>().numCapVertices = 10;
            paintTool.LinePrefab.GetComponent<LineRenderer>().numCornerVertices = 10;
            // Line points are interpreted in the line transform's local space, which matches
            // ActiveHit being converted into ScreenshotView local coordinates.
            paintTool.LinePrefab.GetComponent<LineRenderer>().useWorldSpace = false;
            paintTool.LinePrefab.GetComponent<LineRenderer>().startWidth = CurrentLineWidth;
            paintTool.LinePrefab.GetComponent<LineRenderer>().endWidth = CurrentLineWidth;
        }
        
        private void SetControllers() {
            SetTriggerRightPressDownActionHolder = InputManager.SetTriggerRightPressDownAction(context => {
                if(!PaintActive) return;
                // ActiveController must be set before GetActiveHit, because the raycast reads its
                // transform.
                ActiveController = Org_VRInteractorController.s_RightHandInstance;
                GetActiveHit();
                StartPaint();
            });

            SetTriggerRightHoldActionHolder = InputManager.SetTriggerRightHoldStartedAction(context => {
                if(!PaintActive) return;
                ContinuePaint(true); });

            SetTriggerRightPressUpActionHolder = InputManager.SetTriggerRightPressUpAction(context => {
                if(!PaintActive) return;
                ContinuePaint(false); });

            // Only stabilizers present at this moment get angleStabilization 0.1. Any created
            // later keep their own value.
            foreach (var item in FindObjectsOfType(typeof(XRTransformStabilizer)) as XRTransformStabilizer[]) {
                item.angleStabilization = 0.1f;
            }
        }

        private void StartPaint() {
            paintTool.AddPaintLine();
        }

        private void ContinuePaint(bool add)
        {
            if (add)
            {
                Tester.Log("CONT PAINT");
                paintTool.CheckContinuousPaint(true );
            }
            else
            {
                paintTool.CheckContinuousPaint(false);
            }
        }

        /// <summary>
        /// Casts an unbounded ray along the active controller's forward axis. A hit on layer 15
        /// replaces ActiveHit with the point in ScreenshotView local space. A hit on any other
        /// layer ends continuous painting and keeps the previous value. A miss leaves ActiveHit
        /// unchanged without stopping the paint.
        /// </summary>
        public Vector3 GetActiveHit() {
            Vector3 lastHitPosition = ActiveHit;

            Ray ray = new Ray(ActiveController.transform.position, ActiveController.transform.forward);
            Debug.DrawRay(ray.origin, ray.direction, Color.red, 10f);
            RaycastHit hit;
            
            if(Physics.Raycast(ray, out hit, Mathf.Infinity)) 
            {
                if(hit.collider.gameObject.layer == 15) {
                    Tester.Log(ActiveHit);
                    ActiveHit = hit.point;
                    ActiveHit = _ultrasoundReferencies.ScreenshotView.transform.InverseTransformPoint(ActiveHit);
                } else {
                    ContinuePaint(false);
                    ActiveHit = lastHitPosition;
                }
            }

            return ActiveHit;
        }

        /// <summary>
        /// Passing true opens the tools and enables painting. Passing false clears the paint, hides
        /// the tools panel and disables painting.
        /// </summary>
        public void OpenToolsUI(bool a) {
            Tester.Log("OPEN US TOOLS");
            CoroutineInvoker.Instance.RunFeature(new Feature(OpenToolsUIEnum(a)));
        }

        private IEnumerator OpenToolsUIEnum(bool a) {
             
            if(a) {
                yield return new WaitForEndOfFrame();
                // The tools camera stays active across a single end of frame, so it renders for
                // that frame only before it is switched off.
                UltrasoundManager.Instance._ultrasoundReferencies.ToolsCamera.gameObject.SetActive(true);
                yield return new WaitForEndOfFrame();
                UltrasoundManager.Instance._ultrasoundReferencies.ToolsCamera.gameObject.SetActive(false);

                UltrasoundManager.Instance._ultrasoundReferencies.UltrasoundUIToolsPanel.SetPanelActive(true);
                UltrasoundManager.Instance._ultrasoundReferencies._GenericToolsPanel.SetPanelActive(true);
            } else {
                // Closing wipes every line before hiding the panel. The generic tools panel is not
                // hidden on this path.
                paintTool.ClearPaint();
                
                yield return new WaitForEndOfFrame();
                UltrasoundManager.Instance._ultrasoundReferencies.UltrasoundUIToolsPanel.SetPanelActive(false);
            }
            // Set only after the waits, so trigger input during the frames in between is still
            // handled with the previous state.
            PaintActive = a;
        }

        public void ChangePaintBrush(int value) {
        }

        public void ChangeLineColor(Color color)
        {
            CurrentLineColor = color;
        }

        public void ClearAllPaint() {
            paintTool.ClearPaint();
        }

        public void SaveScreenshot() {
            CoroutineInvoker.Instance.RunFeature(new Feature(SaveScreenshotEnum()));
        }

        /// <summary>
        /// The screenshot camera is enabled and the code waits for end of frame so the camera
        /// renders into its targetTexture before that texture is saved. The file goes to the user's
        /// Pictures folder, named with the local time in yyyy-MM-dd HH-mm-ss form.
        /// </summary>
        private IEnumerator SaveScreenshotEnum() {
            _ultrasoundReferencies.ScreenshotCamera.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            string _path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "/3DORGANON_ULTRASOUND_" + System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
            SaveTextureToFile.SaveRenderTextureToFile(_ultrasoundReferencies.ScreenshotCamera.targetTexture, _path, 95);
            yield return new WaitForEndOfFrame();
            _ultrasoundReferencies.ScreenshotCamera.gameObject.SetActive(false);
        }
        
    } 
}
