/*
 * Gives other ultrasound code one component holding inspector-assigned references to the module's
 * panels, cameras, screenshot view and buttons. UltrasoundUITools reaches the tools camera,
 * screenshot camera, screenshot view and panels through it, via UltrasoundManager.Instance.
 * InitializeFeature registers four panels in the theme manager's "Ultrasound" list, and
 * DestroyFeature empties that list. Both are coroutines that do their work at once and then yield
 * for one frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Ultrasound {
    public class UltrasoundUIReferencies : MonoBehaviour
    {
        public UltrasoundUIManager _ultrasoundPanel;
        public GameObject GenderToglHolder;
        public RectTransform GenderToglRect;
        public GameObject ScreenshotToglHolder;
        public RectTransform ScreenshotToglRect;
        public Transform ProbeFuncsBtnsHolder;
        public RectTransform SaveBtnRect;
        public RectTransform LoadBtnRect;
        
        public GameObject ProbeObj;
        public PanelBase UltraProbePositionsPanel;
        public GameObject ProbePosContent;
        public RectTransform ProbePosLabelRect;
        public GameObject ProbePosPanelTitle;
        public RectTransform ProbePosPanelExitBtn;

        public UltrasoundUITools UltrasoundUIToolsPanel;
        public Camera ToolsCamera;
        public Camera ScreenshotCamera;
        public RawImage ScreenshotImage;
        public GameObject SaveScreenshotBtnlHolder;
        public RectTransform SaveScreenshotBtnRect;
        public RectTransform CloseScreenshotBtnRect;
        public GameObject ScreenshotView;
        public GenericToolsSettings _GenericToolsPanel;
        public RectTransform ClearPaintBtnRect;

        public NetworkPanel _NetworkPanel;
        public NetworkInfoPanel _NetworkInfoPanel;
        public NetworkChatPanel _NetworkChatPanel;

        /// <summary>
        /// Clears the entire "Ultrasound" entry, so anything else registered under that key is
        /// removed along with the four panels added by InitializeFeature.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null) {
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["Ultrasound"].Clear();
            yield return null;
        }
    
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null) {
            // Registers the main panel, probe positions panel, tools panel and generic tools
            // panel, in that order, under the shared "Ultrasound" key.
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["Ultrasound"].Add(_ultrasoundPanel);
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["Ultrasound"].Add(UltraProbePositionsPanel);
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["Ultrasound"].Add(UltrasoundUIToolsPanel);
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["Ultrasound"].Add(_GenericToolsPanel);
            yield return null;
        }
    }
}
