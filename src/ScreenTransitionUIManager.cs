/*
 * Fades a full-screen CanvasGroup to cover or reveal the view, through a single scene-wide
 * instance. The covering fade turns on interactable and blocksRaycasts before it starts. The
 * revealing fade passes LerpFunctions a second callback that turns both off. The plain methods
 * stop any running fade and start their own, while the Enumerator versions are yielded by a caller
 * and stop nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenTransitionUIManager : MonoBehaviour
{

    [SerializeField]
    private Image _transitionImage;

    [SerializeField]
    private CanvasGroup _transitionCanvasGroup;

    public static ScreenTransitionUIManager Instance { get; private set; }

    /// <summary>
    /// A second instance removes only this component and leaves its GameObject alive.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    public void TurnScreenOff( float duration)
    {
        // Stopping coroutines first keeps an earlier fade from writing alpha at the same time as
        // this one.
        StopAllCoroutines();
        _transitionCanvasGroup.interactable = _transitionCanvasGroup.blocksRaycasts = true;
        StartCoroutine(LerpFunctions.LerpFloat(0, 1, duration, (float value) => { _transitionCanvasGroup.alpha = value; }));
    }

    public void TurnScreenOn(float duration)
    {
        StopAllCoroutines();
        StartCoroutine(LerpFunctions.LerpFloat(1, 0, duration, (float value) => { _transitionCanvasGroup.alpha = value; }, () => { _transitionCanvasGroup.interactable = _transitionCanvasGroup.blocksRaycasts = false; }));
    }

    public IEnumerator TurnScreenOffEnumerator(float duration)
    {
        _transitionCanvasGroup.interactable = _transitionCanvasGroup.blocksRaycasts = true;
       yield return LerpFunctions.LerpFloat(0, 1, duration, (float value) => { _transitionCanvasGroup.alpha = value; });
    }
    public IEnumerator TurnScreenOnEnumerator(float duration)
    {
        yield return LerpFunctions.LerpFloat(1, 0, duration, (float value) => { _transitionCanvasGroup.alpha = value; }, () => { _transitionCanvasGroup.interactable = _transitionCanvasGroup.blocksRaycasts = false; });
    }
}
