/*
 * Holds the renderers, input field, label and text of one pin, and turns its input field toward
 * the main camera on request.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PinBehaviour : MonoBehaviour
{
    public Renderer _PinMainRenderer;

    public Renderer _PinSecondaryRenderer;

    public InputField _Input;

    public Text _LabelText;

    [SerializeField] public string _Text;

    public void LookAtCamera()
    {
        // LookRotation of the vector from the main camera to the input field points the field's
        // forward axis straight away from the camera, along the line of sight.
        _Input.gameObject.transform.rotation = Quaternion.LookRotation(_Input.gameObject.transform.position - Camera.main.transform.position);
    }
}
