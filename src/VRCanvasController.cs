/*
 * Turns off interaction on the assigned CanvasGroup while the shared loading UI reports loading in
 * progress, and turns it back on when loading finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRCanvasController : MonoBehaviour
{
    [SerializeField] CanvasGroup canvasGroup;

    void Awake()
    {
        LoadingUIManager.Instance._OnLoadingStarted += DisableCanvasInteraction;
        LoadingUIManager.Instance._OnLoadingFinished += EnableCanvasInteraction;
    }

    private void EnableCanvasInteraction()
    {
        canvasGroup.interactable = true;
    }

    private void DisableCanvasInteraction()
    {
        canvasGroup.interactable = false;
    }


    /// <summary>
    /// Removes both handlers so the loading manager no longer calls into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        LoadingUIManager.Instance._OnLoadingStarted -= DisableCanvasInteraction;
        LoadingUIManager.Instance._OnLoadingFinished -= EnableCanvasInteraction;
    }
}
