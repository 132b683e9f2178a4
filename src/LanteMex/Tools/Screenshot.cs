/*
 * Captures the screen to a timestamped PNG in the user's Pictures folder and reports the path
 * through the callback supplied in the dependencies. InitializeFeature must run before
 * TakeScreenshot, because the capture reads _dependencies. The capture runs on a shared coroutine
 * invoker.
 */
using Newtonsoft.Json.Linq;
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using UnityEngine;

namespace LanteMex.Tools
{	
    public class Screenshot : OverlayTool, IFeatureWithDependencies<ScreenshotDependencies>
    {
        #region Properties

        private ScreenshotDependencies _dependencies;
        public override ToolType ToolID => ToolType.Screenshot;
        public override ToolInstanceData ToolInstanceData => _toolInstanceData;
        private ToolInstanceData _toolInstanceData = new ToolInstanceData();

        #endregion

        #region Initialization Methods

        public override void Initialize()
        {         
        }

        public override void Reset()
        {   
        }

        #endregion

        #region Custom Methods

        public void TakeScreenshot()
        {
            // Throws NullReferenceException if InitializeFeature has not stored dependencies yet.
            CoroutineInvoker.Instance.StartCoroutine(CaptureScreenshotEnum(_dependencies.OnScreenshotComplete));                    
        }

        private IEnumerator CaptureScreenshotEnum(Action<string> onComplete)
        {
            // Waits until rendering for the frame is complete so the capture includes the full
            // frame.
            yield return new WaitForEndOfFrame();
            // The time uses hyphens instead of colons so the name is a valid Windows file name.
            // Two captures in the same second get the same path, and the later one overwrites the
            // earlier.
            string path =
                 Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) +
                 "/3DORGANON_" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
            ScreenCapture.CaptureScreenshot(path);


            // CaptureScreenshot does not write the file during the call, so the path is reported
            // one frame end later.
            yield return new WaitForEndOfFrame();
            onComplete?.Invoke(path);
        }

        #endregion

        #region Feature, Destroy and Load Tool Methods

        public IEnumerator InitializeFeature(ScreenshotDependencies dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _dependencies = dependencies;
            // The ID is the enum name, so it becomes "Screenshot".
            _toolInstanceData._ID = ToolID.ToString();

            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return null;
        }

        public override void LoadTool(JObject toolSavedData)
        {
        }

        #endregion
    }
}
