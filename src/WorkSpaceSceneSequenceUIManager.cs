/*
 * Implements IFeature with initialize and destroy coroutines that yield one frame and never invoke
 * any of their callbacks.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;

public class WorkSpaceSceneSequenceUIManager : IFeature
{

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return null;
    }
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {

        yield return null;
    }
}
