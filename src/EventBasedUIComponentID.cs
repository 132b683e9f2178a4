/*
 * Holds an ID string and component settings for a UI element; its Start only yields once
 * asynchronously and uses none of the fields.
 */
using LanteMex;
using LanteMex.UI;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class EventBasedUIComponentID : MonoBehaviour
{
    private Toggle _toggleComp;
    private Button _buttonComp;
    [HideInInspector] public TypeOfComponent _typeOfComponent;
    [SerializeField] private GameObject _objectToDisableWhenToggleOn;

    public string _ID;

    async void Start()
    {
        await Task.Yield();
    }
}
