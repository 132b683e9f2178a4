/*
 * Passes pivot choices on to the non-VR interaction controller that a caller assigns. Select
 * stores the target and forwards it, and Deselect forwards the given target without changing
 * _target. Both do nothing until _interactionControllerNonVrBase is set.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

public class PivotController : MonoBehaviour, IFeature<PivotController>
{
    private Transform _target;

    [HideInInspector]
    public ModelTransformInteractionControllerNonVrBase _interactionControllerNonVrBase;

    public IEnumerator InitializeFeature(Action<PivotController> actionOnSelf, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        // Invoked without a null check, so callers must pass a delegate, typically one that
        // assigns the interaction controller.
        actionOnSelf.Invoke(this);
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        yield return null;
    }

    public void SelectTransformToRotateAround(Transform target)
    {
        _target = target;

        if(_interactionControllerNonVrBase == null)
        {
            return;
        }

        _interactionControllerNonVrBase.SetTargetPosition(target);
    }

    public void DeselectTransformToRotateAround(Transform target)
    {
        if (_interactionControllerNonVrBase == null)
        {
            return;
        }

        _interactionControllerNonVrBase.SetTargetPosition(target);
    }
}
