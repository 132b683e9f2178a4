/*
 * Asset holding capture settings for three recording targets, mobile, PC and 360-degree VR, each
 * with a video resolution, anti-aliasing level and capture folder; the VR set also picks a cubemap
 * resolution from the capture library.
 */
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;

[CreateAssetMenu(fileName = "Video Recorder Settings", menuName = "RTI/Video Recorder Settings", order = 1)]
public class VideoRecorderSettings : ScriptableObject
{

    [System.Serializable]
    public struct MobileRecorderSettings
    {
        [Tooltip("Leave It At Zero For Window Resolution")]
        public Vector2Int VideoResolution;
        public int AntiAliasing;
        public string CaptureDirectory;
    }

    [System.Serializable]
    public struct PCRecorderSettings
    {
        [Tooltip("Leave It At Zero For Window Resolution")]
        public Vector2Int VideoResolution;
        public int AntiAliasing;
        public string CaptureDirectory;
    }
    [System.Serializable]
    public struct VR360RecorderSettings
    {
        /// <summary>
        /// Unlike the mobile and PC sets, this resolution has no tooltip about zero meaning window
        /// size.
        /// </summary>
        public Vector2Int VideoResolution;
        public CaptureBase.CubemapResolution CubemapResolution;
        public int AntiAliasing;
        public string CaptureDirectory;
    }

    /// <summary>
    /// One field per target, so each target's settings are edited separately in the inspector.
    /// </summary>
    public VR360RecorderSettings _VR360RecorderSettings;
    public PCRecorderSettings _PCRecorderSettings;
    public MobileRecorderSettings _MobileRecorderSettings;
}
