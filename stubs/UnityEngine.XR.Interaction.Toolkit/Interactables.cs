// Stand-in for the XR Interaction Toolkit interactables (XRBaseInteractable, XRGrabInteractable, XRSimpleInteractable)
// and their event args: nothing tracked; the StandIn methods hover and select as an interactor would, raising the events.
using UnityEngine.Events;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverEnterEventArgs { }
    public class HoverExitEventArgs { }
    public class SelectEnterEventArgs { }
    public class SelectExitEventArgs { }

    public abstract class XRBaseInteractable : MonoBehaviour
    {
        public UnityEvent<HoverEnterEventArgs> firstHoverEntered = new UnityEvent<HoverEnterEventArgs>();
        public UnityEvent<HoverEnterEventArgs> hoverEntered = new UnityEvent<HoverEnterEventArgs>();
        public UnityEvent<HoverExitEventArgs> lastHoverExited = new UnityEvent<HoverExitEventArgs>();
        public UnityEvent<SelectEnterEventArgs> selectEntered = new UnityEvent<SelectEnterEventArgs>();
        public UnityEvent<SelectExitEventArgs> selectExited = new UnityEvent<SelectExitEventArgs>();

        private int _hovers;

        public bool isSelected { get; private set; }

        public void StandInHoverEnter()
        {
            if (!enabled)
            {
                return;
            }
            if (_hovers++ == 0)
            {
                firstHoverEntered.Invoke(new HoverEnterEventArgs());
            }
            hoverEntered.Invoke(new HoverEnterEventArgs());
        }

        public void StandInHoverExit()
        {
            if (_hovers > 0 && --_hovers == 0)
            {
                lastHoverExited.Invoke(new HoverExitEventArgs());
            }
        }

        public void StandInSelectEnter()
        {
            if (!enabled || isSelected)
            {
                return;
            }
            isSelected = true;
            selectEntered.Invoke(new SelectEnterEventArgs());
        }

        public void StandInSelectExit()
        {
            if (!isSelected)
            {
                return;
            }
            isSelected = false;
            selectExited.Invoke(new SelectExitEventArgs());
        }

        // A disabled interactable loses its selection and hovers, as the interaction manager would end them.
        protected virtual void OnDisable()
        {
            StandInSelectExit();
            if (_hovers > 0)
            {
                _hovers = 1;
                StandInHoverExit();
            }
        }
    }

    public class XRGrabInteractable : XRBaseInteractable
    {
    }

    public class XRSimpleInteractable : XRBaseInteractable
    {
    }
}
