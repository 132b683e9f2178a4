/*
 * Once the canvas web view finishes initializing, turns off its default background.
 */
using UnityEngine;
using Vuplex.WebView;

public class QuestionBody : MonoBehaviour
{
    public CanvasWebViewPrefab _WebViewPrefab;

    async void Start()
	{
        await _WebViewPrefab.WaitUntilInitialized();
        _WebViewPrefab.WebView.SetDefaultBackgroundEnabled(false);
    }
}
