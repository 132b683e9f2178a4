using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on a player controller and sets up that platform's features (its interactors and zoom),
/// listed in _Features, in list order; tears them down in reverse order. Entries that are not
/// IFeature components are skipped.
/// </summary>
public class FeaturesInitializer : MonoBehaviour, IFeature
{
    public MonoBehaviour[] _Features = new MonoBehaviour[0];

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        foreach (MonoBehaviour component in _Features)
        {
            if (component is IFeature feature)
            {
                yield return feature.InitializeFeature();
            }
        }
        onComplete?.Invoke();
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        for (int i = _Features.Length - 1; i >= 0; i--)
        {
            if (_Features[i] is IFeature feature)
            {
                yield return feature.DestroyFeature();
            }
        }
        onComplete?.Invoke();
    }
}
