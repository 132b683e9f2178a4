/*
 * Coroutine helpers that move a value from a start to a target over a duration, advancing by
 * Time.deltaTime once per frame, and callers run them with StartCoroutine. Each one reads its
 * start value when first stepped and writes an interpolated value every frame. After the loop it
 * writes the exact target. A duration of zero or less skips the loop, so the target is set on the
 * first step. The position and Vector3 helpers apply an ease-out curve, while LerpFloat is linear.
 */
using System;
using System.Collections;
using UnityEngine;

public static class LerpFunctions
{
    public static IEnumerator LerpLocalPosition(Transform targetTransform, Vector3 targetPosition, float duration,
        Action oncomplete = null)
    {
        float time = 0;
        Vector3 startPosition = targetTransform.localPosition;

        while (time < duration)
        {
            // Stops if the transform is destroyed mid-lerp, and oncomplete is then not invoked.
            if (targetTransform == null)
                yield break;

            float t = time / duration;

            // Quadratic ease-out: t = 0.5 becomes 1 - 0.25 = 0.75, so movement is fast at first
            // and slows near the target.
            t = 1f - (t - 1f) * (t - 1f); //easing
            targetTransform.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
            // Time.deltaTime is scaled time, so with Time.timeScale at 0 the loop never advances.
            time += Time.deltaTime;
            yield return null;
        }

        // The final snap is needed because the last in-loop fraction is below 1. For example, with
        // duration 1 and 0.3 s frames, the last frame uses t = 0.9, which eases to 0.99.
        targetTransform.localPosition = targetPosition;
        oncomplete?.Invoke();
    }

    public static IEnumerator LerpWorldPosition(Transform targetTransform, Vector3 targetPosition, float duration)
    {
        float time = 0;
        Vector3 startPosition = targetTransform.position;
        while (time < duration)
        {
            float t = time / duration;
            t = 1f - (t - 1f) * (t - 1f); //easing
            targetTransform.position = Vector3.Lerp(startPosition, targetPosition, t);
            time += Time.deltaTime;
            yield return null;
        }

        targetTransform.position = targetPosition;
    }

    public static IEnumerator LerpLocalRotation(Transform targetTransform, Quaternion targetRotation, float duration)
    {
        float time = 0;
        Quaternion startValue = targetTransform.localRotation;

        while (time < duration)
        {
            float t = time / duration;
            t = 1f - (t - 1f) * (t - 1f); //easing
            // Quaternion.Lerp returns a normalized quaternion, so every intermediate value is a
            // valid rotation.
            targetTransform.localRotation = Quaternion.Lerp(startValue, targetRotation, time / duration);
            time += Time.deltaTime;
            yield return null;
        }

        // Ensures the rotation ends exactly on the target regardless of frame timing.
        targetTransform.localRotation = targetRotation;
    }

    public static IEnumerator LerpWorldRotation(Transform targetTransform, Quaternion targetRotation, float duration)
    {
        float time = 0;
        Quaternion startValue = targetTransform.rotation;

        while (time < duration)
        {
            float t = time / duration;
            t = 1f - (t - 1f) * (t - 1f); //easing
            targetTransform.rotation = Quaternion.Lerp(startValue, targetRotation, time / duration);
            time += Time.deltaTime;
            yield return null;
        }

        targetTransform.rotation = targetRotation;
    }

    /// <summary>
    /// Lerping float Coroutine
    /// </summary>
    /// <param name="startValue"> float starting value</param>
    /// <param name="endValue"> float ending value</param>
    /// <param name="duration"> duration of the lerp</param>
    /// <param name="actionOnFloatLerp"> action to get lerped value</param>
    /// <param name="onCompleteLerp">action to do after lerp is done</param>
    /// <returns></returns>
    public static IEnumerator LerpFloat(float startValue, float endValue, float duration,
        Action<float> actionOnFloatLerp, Action onCompleteLerp = null)
    {
        float time = 0;
        float currentValue = startValue;
        while (time < duration)
        {
            // Linear interpolation: halfway through the duration, 0 to 10 yields 5.
            currentValue = Mathf.Lerp(startValue, endValue, time / duration);
            actionOnFloatLerp?.Invoke(currentValue);
            time += Time.deltaTime;
            yield return null;
        }

        // The callback receives endValue exactly after the loop, and only then does onCompleteLerp
        // run.
        actionOnFloatLerp?.Invoke(endValue);
        onCompleteLerp?.Invoke();
    }

    /// <summary>
    /// Lerp a Vector3 over a duration once
    /// </summary>
    /// <param name="startingVector3"></param>
    /// <param name="targetVector3"></param>
    /// <param name="duration"></param>
    /// <param name="actionOnVector3"></param>
    /// <returns></returns>
    public static IEnumerator LerpVector3(Vector3 startingVector3, Vector3 targetVector3, float duration,
        Action<Vector3> actionOnVector3)
    {
        float time = 0;
        Vector3 currentValue = startingVector3;
        while (time < duration)
        {
            float t = time / duration;
            t = 1f - (t - 1f) * (t - 1f); //easing
            currentValue = Vector3.Lerp(startingVector3, targetVector3, t);
            actionOnVector3?.Invoke(currentValue);
            time += Time.deltaTime;
            yield return null;
        }

        // Guarantees the callback's last value is exactly targetVector3.
        actionOnVector3?.Invoke(targetVector3);
    }
}
