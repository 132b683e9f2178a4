/*
 * Forwards pointer down and up on the playback slider to the controller singleton, which pauses
 * during a drag and resumes on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LanteMex.Anatomy
{
    public class Video360Slider : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            Tester.Log("pressedDown", "white");
            Video360CaptureController.s_Instance.SliderPressDown();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Tester.Log("pressedUp", "white");
            Video360CaptureController.s_Instance.SliderPressUp();
        }
    }
}
