/*
 * Forwards each toggle's value changes to the matching listener given to Initialize. Null
 * listeners are skipped, and each Initialize call adds another listener pair.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class IglooUIPanel : MonoBehaviour
{
    [SerializeField]
    private Toggle _toggleIglooCamera;

    [SerializeField]
    private Toggle _toggleIglooController;

    public void Initialize(System.Action<bool> toggleIglooCameraListener, System.Action<bool> toggleIglooControllerListener)
    {
        _toggleIglooCamera.onValueChanged.AddListener(status => toggleIglooCameraListener?.Invoke(status));
        _toggleIglooController.onValueChanged.AddListener(status => toggleIglooControllerListener?.Invoke(status));
    }
}
