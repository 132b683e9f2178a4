// Stand-in for RenderHeads AVPro Movie Capture (RenderHeads.Media.AVProMovieCapture): no video is encoded or written.
// StartCapture/StopCapture switch the capture state; LastFilePath names the .mp4 the capture would write, in
// OutputFolderPath under the persistent data folder (the folder is created, the file is not).
// _OnStopedCapture is the project's addition to CaptureBase: it receives that path when a capture stops.
using System;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureBase : MonoBehaviour
    {
        public enum Resolution { Custom }
        public enum CubemapResolution { Size256 = 256, Size512 = 512, Size1024 = 1024, Size2048 = 2048, Size4096 = 4096, Size8192 = 8192 }

        public string OutputFolderPath = "Captures";
        public int CameraRenderAntiAliasing = 1;
        public Action<string> _OnStopedCapture;
        int _width, _height;
        bool _capturing;

        public string LastFilePath { get; private set; }

        public bool IsCapturing() => _capturing;

        public void SelectRecordingResolution(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public bool StartCapture()
        {
            if (_capturing) return false;
            var folder = Path.Combine(Application.persistentDataPath, OutputFolderPath);
            Directory.CreateDirectory(folder);
            LastFilePath = Path.Combine(folder, "MovieCapture_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + _width + "x" + _height + ".mp4");
            _capturing = true;
            return true;
        }

        public void StopCapture(bool skipPendingFrames, bool ignorePendingFileWrites, bool abortCapture)
        {
            if (!_capturing) return;
            _capturing = false;
            _OnStopedCapture?.Invoke(LastFilePath);
        }
    }

    public class CaptureFromScreen : CaptureBase { }

    public class CaptureFromCamera : CaptureBase { }

    public class CaptureFromCamera360 : CaptureBase
    {
        public Resolution CameraRenderResolution;
        public Vector2 CameraRenderCustomResolution;
        public CubemapResolution CubemapFaceResolution = CubemapResolution.Size2048;
    }

    public class CameraSelector : MonoBehaviour
    {
        public Camera Camera;
    }

    public class CaptureAudioFromAudioListener : MonoBehaviour { }
}
