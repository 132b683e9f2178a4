/*
 * Wraps the VideoPlayer on the panel's stimulus video object. InitializeVideoPlayer must run
 * first: it hooks the prepare and error events and stores the refresh object and render texture.
 * SetVideo then prepares a URL, and the event handlers either play the clip or show the refresh
 * object, closing the loading screen in both cases. DestoryFeature unhooks the events and releases
 * and drops the texture.
 */
using System.Collections;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.Video;

public class ExamVerseVideoPlayer
{

    RenderTexture _videoRenderTexture;
    VideoPlayer _videoPlayer;
    string _currentUrl = "";
    GameObject _refreshVideo;

    public IEnumerator InitializeVideoPlayer(ExamVersePanel examversePanel, GameObject refreshVideo, RenderTexture videoTexture)
	{
        _videoPlayer = examversePanel._StimulusVideo.gameObject.GetComponent<VideoPlayer>();

        _videoPlayer.prepareCompleted += OnVideoReady;
        _videoPlayer.errorReceived += OnVideoError;
        _refreshVideo = refreshVideo;
        _videoRenderTexture = videoTexture;
        yield return null;
	}

    public IEnumerator DestoryFeature()
    {
        _currentUrl = "";
        _videoPlayer.prepareCompleted -= OnVideoReady;
        _videoPlayer.errorReceived -= OnVideoError;
        _videoRenderTexture.Release();
        _videoRenderTexture = null;
        yield return null;
    }

    /// <summary>
    /// Clears the render texture first, then calls Prepare only when the player is not already
    /// prepared. An empty URL leaves the player unchanged and is only logged.
    /// </summary>
    IEnumerator PlayVideo(string videoUrl)
    {
        _videoRenderTexture.Release();
        if (!string.IsNullOrEmpty(videoUrl))
        {
	        _videoPlayer.url = videoUrl;
	        _currentUrl = videoUrl;

	        if (!_videoPlayer.isPrepared)
	        {
		        _videoPlayer.Prepare();
	        }
        }
        else
        {
	        Tester.PrintString("Url is empty");
        }
        yield return null;
    }

    public void SetVideo(string videoUrl)
	{
		// This class is not a MonoBehaviour, so its coroutine is started on
		// CoroutineInvoker.Instance.
		CoroutineInvoker.Instance.StartCoroutine(PlayVideo(videoUrl));
    }

    public void SetVideo()
    {
	    // Replays the last non-empty URL that was set, for example after OnVideoError has shown
	    // the refresh object.
	    CoroutineInvoker.Instance.StartCoroutine(PlayVideo(_currentUrl));
    }

    void OnVideoReady(VideoPlayer videoPlayer)
    {
        _refreshVideo.SetActive(false);
        Tester.PrintString(videoPlayer.url);
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        videoPlayer.EnableAudioTrack(0, true);
        videoPlayer.Play();
        LoadingUIManager.Instance.CloseLoadingScreen();
    }

    void OnVideoError(VideoPlayer videoPlayer, string message = "Video player error")
    {
        _refreshVideo.SetActive(true);
        Tester.PrintString(message);
        LoadingUIManager.Instance.CloseLoadingScreen();
    }

    public void StopVideo()
	{
		_refreshVideo.gameObject.SetActive(false);
		_videoPlayer.Stop();
		_videoPlayer.url = "";
    }
}
