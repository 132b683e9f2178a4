/*
 * Records the scene to video files and keeps a library of recorded clips that can be played,
 * scrubbed and deleted. InitializeFeature picks the platform's capture component, subscribes to
 * its stop event and applies recorder settings before scanning the capture folder. The scan needs
 * _CapturesDirectory, which SetVideoSettings sets. _videoFilesPaths is the shared list of clip
 * paths. The scan fills it, each stopped capture appends to it and deletion trims it, and the UI
 * is told through the _CreateVideoItems and _CreateVideoItem callbacks. In VR the library is shown
 * inside a sphere that coroutines scale up on open and down on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LanteMex.Anatomy
{
    public class Video360CaptureController : MonoBehaviour, Scheduling.Coroutines.IFeature
    {
        /// <summary>
        /// The one capture component left after InitializeFeature destroys the other platform
        /// variant; unassigned until the end-of-frame wait there has passed.
        /// </summary>
        CaptureBase _capture;
        /// <summary>
        /// Full paths of recorded clips: replaced as a whole by CheckForRecordedVideos, appended by
        /// OnCaptureStopped, and entries removed by DeleteVideo.
        /// </summary>
        public List<string> _videoFilesPaths;
        [SerializeField]
        private RenderTexture thumbnailRT;
        [SerializeField]
        RenderTexture _videoPlayerRT;
        [SerializeField]
        GameObject _videoButtonPref;
        [SerializeField]
        Camera _thumbnailCamera;
        public VideoPlayer _VideoPlayer;
        public Action _UpdateProgress;
        public Action _CreateVideoItems;
        public Action<string> _CreateVideoItem;
        public GameObject _Video360Sphere;
        /// <summary>
        /// True between SliderPressDown and SliderPressUp; Update withholds progress updates
        /// meanwhile so the slider is not moved under the user's pointer.
        /// </summary>
        private bool _isInteractingWithSlider;
        /// <summary>
        /// Remembers whether playback was running at press-down, so release resumes only a clip
        /// that was playing.
        /// </summary>
        private bool _wasPlayingBeforeInteraction;
        private List<PanelBase> _openPanels = new List<PanelBase>();

        public static Video360CaptureController s_Instance;

        public Action _CloseVideoLibraryUI;
        /// <summary>
        /// Folder name relative to Application.persistentDataPath, taken from the loaded recorder
        /// settings.
        /// </summary>
        public string _CapturesDirectory;

        /// <summary>
        /// Model mode saved by OpenVideoLibrary in VR and restored by CloseVideoLibrary.
        /// </summary>
        ModelModes _lastModelMode;

        public Toggle _Video360PlayToggle;
        /// <summary>
        /// Handle to the running sphere-grow coroutine, kept so a reopen or a close can stop it
        /// before another scale animation starts.
        /// </summary>
        private Coroutine _openPanelCoroutine;

        /// <summary>
        /// The first instance becomes the singleton; a later duplicate removes only this component,
        /// not its GameObject.
        /// </summary>
        private void Awake()
        {
            if (s_Instance == null)
            {
                s_Instance = this;
            }
            else
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Keeps CaptureFromCamera360 in VR and otherwise keeps the other capture component,
        /// pointing its camera selector at the main camera.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            if (AppManager.Instance._IsVR)
            {
                Destroy(GetComponent<CaptureFromCamera>());
            }
            else
            {
                Destroy(GetComponent<CaptureFromCamera360>());
                GetComponent<CameraSelector>().Camera = Camera.main;
            }

            // Object.Destroy takes effect only after the current frame's update, so waiting lets
            // GetComponent<CaptureBase> return the surviving capture component instead of the
            // destroyed one.
            yield return new WaitForEndOfFrame();
            _capture = GetComponent<CaptureBase>();
            _capture._OnStopedCapture += OnCaptureStopped;
            // Must run before the scan below, because it sets _CapturesDirectory.
            SetVideoSettings();
            CheckForRecordedVideos();
            yield return null;

        }

        /// <summary>
        /// Registers a finished recording and asks the UI to add one item for it.
        /// </summary>
        private void OnCaptureStopped(string path)
        {
            _videoFilesPaths.Add(path);
            _CreateVideoItem?.Invoke(path);
        }
        /// <summary>
        /// Outside VR it only brings the player panel to the front. In VR it saves the model mode
        /// and clears the model. It then hides the environment, closes the active VR panel, shows
        /// the sphere and starts growing it.
        /// </summary>
        public void OpenVideoLibrary()
        {
            if (!AppManager.Instance._IsVR)
            {
                CanvasUIReferencesHolder.s_Instance._VideoPlayerPanel.transform.SetAsLastSibling();
            }
            else
            {
                _lastModelMode = AnatomyModuleManager.Instance.ModelMode;
                AnatomyModuleManager.Instance.ChangeModelMode(ModelModes.None, null);
                AnatomyModuleManager.Instance.EnvironmentManager.DisableEnvironmentOnVideoLoading(false);
                if (AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR != null)
                {
                    Tester.Log("CURRENT PANEL", AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR, "white"); AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR.ClosePanel(false);
                }

                _Video360Sphere.SetActive(true);
                if (AppManager.Instance._IsVRStandAlone)
                {
                    // Standalone headsets turn the sphere 90 degrees about the vertical axis.
                    _Video360Sphere.transform.eulerAngles = new Vector3(0, 90, 0);
                }
                if (_openPanelCoroutine != null)
                {
                    Scheduling.Coroutines.CoroutineInvoker.Instance.StopCoroutine(_openPanelCoroutine);
                }
                _openPanelCoroutine = Scheduling.Coroutines.CoroutineInvoker.Instance.StartCoroutine(OpenVideoSphere());
            }
            CanvasUIReferencesHolder.s_Instance._VideoPlayerPanel.SetPanelActive(true, false);
        }

        IEnumerator OpenVideoSphere()
        {
            // On standalone the target scale is negated on every axis, giving (-15,-15,-15)
            // instead of (15,15,15), reached over 2 seconds.
            int reversePlayer = AppManager.Instance._IsVRStandAlone ? -1 : 1;
            yield return LerpFunctions.LerpVector3(_Video360Sphere.transform.localScale, new Vector3(15, 15, 15) * reversePlayer, 2f, (Vector3 scale) =>
            {
                _Video360Sphere.transform.localScale = scale;
            });
        }

        /// <summary>
        /// In VR it undoes OpenVideoLibrary. It restores the environment and the saved model mode,
        /// closing the loading screen once the mode change completes. It then reopens the VR panel
        /// and shrinks the sphere to 0.001 over 0.5 seconds.
        /// </summary>
        public void CloseVideoLibrary()
        {
            if (AppManager.Instance._IsVR)
            {
                AnatomyModuleManager.Instance.EnvironmentManager.DisableEnvironmentOnVideoLoading(true);
                AnatomyModuleManager.Instance.ChangeModelMode(_lastModelMode, () =>
                {
                    LoadingUIManager.Instance.CloseLoadingScreen();
                });

                // Stops a still-running grow so it and the shrink below do not both write the
                // sphere's scale.
                if (_openPanelCoroutine != null)
                {
                    Scheduling.Coroutines.CoroutineInvoker.Instance.StopCoroutine(_openPanelCoroutine);
                }

                if (AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR != null)
                {
                    Tester.Log("CURRENT PANEL", AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR, "white"); AnatomyModuleManager.Instance.ModelUIManager._CurrentActivePanelVR.SetPanelActive(true, false);
                }

                // The completion callback deactivates the sphere only after the shrink has
                // finished.
                Scheduling.Coroutines.CoroutineInvoker.Instance.RunFeature(
                    new Scheduling.Coroutines.Feature(LerpFunctions.LerpVector3(_Video360Sphere.transform.localScale, new Vector3(0.001f, 0.001f, 0.001f), 0.5f, (Vector3 scale) =>
                      {
                          _Video360Sphere.transform.localScale = scale;
                      })), () =>
                      {
                          _Video360Sphere.SetActive(false);

                      });
            }

            CanvasUIReferencesHolder.s_Instance._VideoPlayerPanel.ClosePanel(false);
        }

        /// <summary>
        /// Each platform branch loads a settings asset from Resources and applies its recording
        /// resolution and anti-aliasing to the capture. It also sizes the playback render texture
        /// and sets the capture folder.
        /// </summary>
        private void SetVideoSettings()
        {
            // A RenderTexture's width and height can be changed only while it is not created, so
            // it is released before being resized.
            _videoPlayerRT.Release();

            if (AppManager.Instance._IsVR)
            {
                VideoRecorderSettings.VR360RecorderSettings videoSetting = Resources.Load<VideoRecorderSettings>(AppManager.Instance._IsVRStandAlone ? "Video Recorder Settings Standalone" : "Video Recorder Settings")._VR360RecorderSettings;
                CaptureFromCamera360 camera3D = _capture as CaptureFromCamera360;

                // The recording, camera render and cubemap face resolutions all come from the VR
                // settings asset.
                camera3D.SelectRecordingResolution(videoSetting.VideoResolution.x, videoSetting.VideoResolution.y);
                camera3D.CameraRenderResolution = CaptureBase.Resolution.Custom;
                camera3D.CameraRenderCustomResolution = new Vector2(videoSetting.VideoResolution.x, videoSetting.VideoResolution.y);
                camera3D.CameraRenderAntiAliasing = videoSetting.AntiAliasing;
                camera3D.CubemapFaceResolution = videoSetting.CubemapResolution;

                _videoPlayerRT.width = 4096;
                _videoPlayerRT.height = 2560;
                _CapturesDirectory = videoSetting.CaptureDirectory;
            }
            else if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
            {
                VideoRecorderSettings.PCRecorderSettings videoSetting = Resources.Load<VideoRecorderSettings>("Video Recorder Settings")._PCRecorderSettings;

                CaptureBase camera = _capture as CaptureFromScreen;

                // A zero resolution means "use the screen", e.g. 1920x1080 on such a display.
                if (videoSetting.VideoResolution == Vector2.zero)
                {
                    videoSetting.VideoResolution = new Vector2Int(Screen.width, Screen.height);
                }

                camera.SelectRecordingResolution(videoSetting.VideoResolution.x, videoSetting.VideoResolution.y);
                camera.CameraRenderAntiAliasing = videoSetting.AntiAliasing;

                _videoPlayerRT.width = 1280;
                _videoPlayerRT.height = 720;
                _CapturesDirectory = videoSetting.CaptureDirectory;
            }
            else if (AppManager.Instance._IsPhone)
            {
                Tester.PrintString("Phone", "red");
                VideoRecorderSettings.MobileRecorderSettings videoSetting = Resources.Load<VideoRecorderSettings>("Video Recorder Settings")._MobileRecorderSettings;
                CaptureBase camera = _capture as CaptureFromScreen;

                if (videoSetting.VideoResolution == Vector2.zero)
                {
                    videoSetting.VideoResolution = new Vector2Int(Screen.width, Screen.height);
                }

                camera.SelectRecordingResolution(videoSetting.VideoResolution.x, videoSetting.VideoResolution.y);
                camera.CameraRenderAntiAliasing = videoSetting.AntiAliasing;

                // Phones use a portrait playback texture, 1200 wide by 2500 high.
                _videoPlayerRT.width = 1200;
                _videoPlayerRT.height = 2500;
                _CapturesDirectory = videoSetting.CaptureDirectory;
            }
        }

        /// <summary>
        /// False stops the capture and turns off the thumbnail camera. True turns that camera on
        /// and lifts it to the main camera's height. It then starts capturing and writes a
        /// thumbnail named after the new clip.
        /// </summary>
        public void ToggleVideoCapture(bool value)
        {
            if (value == false)
            {
                _capture.StopCapture(false, false, false);
                _thumbnailCamera.enabled = false;
            }
            else
            {
                _thumbnailCamera.enabled = true;
                _thumbnailCamera.transform.position = new Vector3(_thumbnailCamera.transform.position.x, Camera.main.transform.position.y, _thumbnailCamera.transform.position.z);
                _capture.StartCapture();

                SaveThumbnail(_capture.LastFilePath);
            }
        }

        /// <summary>
        /// Takes a 256x256 RGB24 shot from the main camera and stores it as PNG beside the clip,
        /// e.g. "clip.mp4" becomes "clip.png".
        /// </summary>
        private void SaveThumbnail(string videoPath)
        {
            byte[] imageData = HelperFunctions.GetScreenShot(Camera.main, 256, 256, TextureFormat.RGB24, false).EncodeToPNG();
            File.WriteAllBytes(videoPath.Replace(".mp4", ".png"), imageData);
        }

        /// <summary>
        /// Returns null when the file is missing. LoadImage resizes the 512x512 placeholder texture
        /// to the PNG's own size, so the sprite covers the whole image.
        /// </summary>
        public Sprite SetVideoThumbnail(string thumbnailURL)
        {
            if (File.Exists(Path.Combine(thumbnailURL)) == false)
            {
                return null;
            }

            byte[] imageData = File.ReadAllBytes(thumbnailURL);
            Texture2D rt = new Texture2D(512, 512);
            rt.LoadImage(imageData);

            return Sprite.Create(rt, new Rect(0, 0, rt.width, rt.height), new Vector2(rt.width / 2, rt.height / 2));
        }

        public void SetVideoAndPlay(string videoURL)
        {
            _VideoPlayer.url = videoURL;
            _VideoPlayer.aspectRatio = VideoAspectRatio.FitInside;
            _VideoPlayer.Play();
        }

        public void StopVideo()
        {
            _VideoPlayer.Stop();
        }

        /// <summary>
        /// Stops playback and clears the player's URL if it points at the clip being deleted. It
        /// then drops the path from the list and deletes the clip and its thumbnail.
        /// </summary>
        public void DeleteVideo(string videoURL, string thumbnailURL)
        {
            if (_VideoPlayer.isPlaying) _VideoPlayer.Stop();

            if (_VideoPlayer.url == videoURL) _VideoPlayer.url = "";

            _videoFilesPaths.Remove(videoURL);
            File.Delete(videoURL);
            File.Delete(thumbnailURL);
        }

        /// <summary>
        /// Progress callbacks fire only while playing and not dragging. While the Record tool is
        /// active in VR, the sphere follows the main camera.
        /// </summary>
        private void Update()
        {
            if (_VideoPlayer.isPlaying)
            {
                if (_isInteractingWithSlider == false)
                {
                    _UpdateProgress?.Invoke();
                }
            }
            if (Tools.GenericToolsManager.CurrentTool == ToolsIds.Record)
            {
                if (AppManager.Instance._IsVR)
                {
                    _Video360Sphere.transform.position = Camera.main.transform.position;
                }
            }
        }

        /// <summary>
        /// Value is a fraction of the clip length: 3000 frames at 30 fps is 100 s, so 0.25 seeks to
        /// 25 s.
        /// </summary>
        public void SetVideoTime(float value)
        {
            _VideoPlayer.time = _VideoPlayer.frameCount / _VideoPlayer.frameRate * value;
        }

        /// <summary>
        /// Pauses during a drag so scrubbing does not fight playback.
        /// </summary>
        public void SliderPressDown()
        {
            _wasPlayingBeforeInteraction = _VideoPlayer.isPlaying;
            _isInteractingWithSlider = true;
            if (_wasPlayingBeforeInteraction)
            {
                _VideoPlayer.Pause();
            }
        }

        public void SliderPressUp()
        {
            _isInteractingWithSlider = false;
            if (_wasPlayingBeforeInteraction)
            {
                _VideoPlayer.Play();
            }
        }

        /// <summary>
        /// Replaces the list with every file path in the capture folder and refreshes the UI. If
        /// the folder does not exist, the list and UI are left as they were.
        /// </summary>
        public void CheckForRecordedVideos(string str = "")
        {
            if (!Directory.Exists(Application.persistentDataPath + '/' + _CapturesDirectory))
            {
                return;
            }

            _videoFilesPaths = Directory.GetFiles(Application.persistentDataPath + '/' + _CapturesDirectory).ToList();
            _CreateVideoItems?.Invoke();
        }

        /// <summary>
        /// An unprepared clip is prepared first and starts playing when preparation completes; a
        /// prepared one plays at once.
        /// </summary>
        public void ToggleVideoPlay(bool value)
        {
            if (value)
            {
                if (_VideoPlayer.isPrepared == false)
                {
                    _VideoPlayer.Prepare();
                    _VideoPlayer.prepareCompleted += (VideoPlayer a) =>
                    {
                        _VideoPlayer.Play();
                    };
                }
                else
                {
                    _VideoPlayer.Play();
                }
            }
            else
            {
                _VideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Releases the playback texture and removes the stop-capture handler added in
        /// InitializeFeature.
        /// </summary>
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _videoPlayerRT.Release();
            _capture._OnStopedCapture -= OnCaptureStopped;
            yield return null;
        }
    }
}
