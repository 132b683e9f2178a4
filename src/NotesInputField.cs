/*
 * An InputField that forwards Unity's rect-dimension-change callback to actions added or removed
 * through its public methods, and drops all of them when destroyed.
 */
using System;
using UnityEngine.UI;

public class NotesInputField : InputField
{
    private Action onRectTransformDimensionsChange;

    /// <summary>
    /// Base handling runs before the registered actions are invoked; with no actions, only the base
    /// runs.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        onRectTransformDimensionsChange?.Invoke();
    }

    /// <summary>
    /// Delegates combine, so adding the same action twice makes it run twice per change.
    /// </summary>
    public void AddOnRectTransformDimensionsChangeAction(Action action)
    {
        onRectTransformDimensionsChange += action;
    }

    public void RemoveOnRectTransformDimensionsChangeAction(Action action)
    {
        onRectTransformDimensionsChange -= action;
    }

    public void RemoveAllOnRectTransformDimensionsChangeActions()
    {
        HelperFunctions.ClearAction(ref onRectTransformDimensionsChange);
        onRectTransformDimensionsChange = null;
    }

    /// <summary>
    /// Registered actions are cleared before base teardown, so this field no longer holds
    /// references to them.
    /// </summary>
    protected override void OnDestroy()
    {
        RemoveAllOnRectTransformDimensionsChangeActions();
        base.OnDestroy();
    }
}
