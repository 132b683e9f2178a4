using System;
using System.Collections;

namespace LanteMex.Scheduling.Coroutines
{
    /// <summary>
    /// A part of the app that sets itself up and tears itself down as coroutines, so a Feature can
    /// run it in CoroutineInvoker's sequence.
    /// </summary>
    public interface IFeature
    {
        IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null);
        IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null);
    }

    /// <summary>
    /// A feature that hands itself to actionOnSelf and takes extra arguments, passed one by one.
    /// </summary>
    public interface IFeature<T>
    {
        IEnumerator InitializeFeature(Action<T> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters);
        IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null);
    }
}
