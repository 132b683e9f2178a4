using System;
using System.Collections;

namespace LanteMex.Scheduling.Coroutines
{
    /// <summary>
    /// A feature that needs the objects it works with handed in when it starts.
    /// </summary>
    public interface IFeatureWithDependencies<T>
    {
        IEnumerator InitializeFeature(T dependencies, Action onComplete = null, Action onSuccess = null, Action onError = null);
        IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null);
    }
}
