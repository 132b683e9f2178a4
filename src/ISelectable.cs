using UnityEngine;

/// <summary>
/// An object the pointer can select and deselect; a selected part can carry a label and be the
/// pivot of the model.
/// </summary>
public interface ISelectable
{
    bool _IsSelected { get; }
    GameObject Label { get; set; }
    void OnSelect();
    void OnDeselect(bool forceDeselect = false);
    void WhileSelected();
    void NotifyPivot(bool selected);
}
