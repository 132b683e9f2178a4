/*
 * Dims a panel when the pointer leaves and restores full opacity when it enters, lerping the
 * CanvasGroup alpha between MIN_FADE and 1 over FADE_DURATION. Each trigger stops the running fade
 * first, so the latest event wins.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using LanteMex;

[RequireComponent(typeof(CanvasGroup))]
public class FocusFadePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private const float MIN_FADE = 0.2f; // must be between 0 and 1
    private const float FADE_DURATION = 0.2f;
    private const float DELAY = 0f;
    
    private CanvasGroup _canvasGroup;

    // Start is called before the first frame update
    void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Stopping the running fades first keeps two lerps from writing alpha at the same time.
        StopAllCoroutines();
        StartCoroutine(FadeIn());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    public void FadeInThenOut()
    {
        StopAllCoroutines();
        StartCoroutine(FadeInThenOutEnum());
    }

    private IEnumerator FadeOut()
    {
        yield return new WaitForSeconds(DELAY);

        // Starts from the current alpha, so a fade cut off midway continues from where it stopped.
        yield return LerpFunctions.LerpFloat(_canvasGroup.alpha, MIN_FADE, FADE_DURATION, (value) => { _canvasGroup.alpha = value; });
    }

    private IEnumerator FadeIn()
    {
        yield return LerpFunctions.LerpFloat(_canvasGroup.alpha, 1, FADE_DURATION, (value) => { _canvasGroup.alpha = value; });
    }

    private IEnumerator FadeInThenOutEnum()
    {
        // Runs the two fades back to back: up to 1, then down to MIN_FADE.
        yield return FadeIn();
        yield return FadeOut();
    }
}
