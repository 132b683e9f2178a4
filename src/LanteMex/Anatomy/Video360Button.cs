/*
 * Holds a VideoPlayer reference plus private strings for video, thumbnail and capture paths.
 */
using UnityEngine;
using UnityEngine.Video;

namespace LanteMex.Anatomy{
    public class Video360Button : MonoBehaviour
    {
        public VideoPlayer videoPlayer;

        string videoUrl;
        string thumbnailUrl;
        string capturesPath;
    }
}
