// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (UI package): selection, a pointer target chosen by the caller, and Click(target) delivering a pointer click as the input module would.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        // Stand-in: the object under the pointer (no screen here); null means the pointer is over nothing.
        public GameObject PointerTarget { get; set; }

        protected override void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>
        /// Unlike the UI package, this stub has no guard against selecting again from inside an
        /// OnSelect or OnDeselect handler. The package logs an error and ignores such a nested
        /// call.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
            {
                return;
            }
            BaseEventData data = new BaseEventData(this);
            Execute<IDeselectHandler>(currentSelectedGameObject, h => h.OnDeselect(data));
            currentSelectedGameObject = selected;
            Execute<ISelectHandler>(selected, h => h.OnSelect(data));
        }

        public bool IsPointerOverGameObject()
        {
            return PointerTarget != null && PointerTarget.activeInHierarchy;
        }

        /// <summary>
        /// This gives at most one hit, PointerTarget, at the event's position. The UI package asks
        /// every active raycaster and returns all their hits sorted.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (IsPointerOverGameObject())
            {
                raycastResults.Add(new RaycastResult { gameObject = PointerTarget, screenPosition = eventData.position });
            }
        }

        // Stand-in: a left click on target (press, release, click), sent to the first handler on target or its parents.
        public void Click(GameObject target)
        {
            PointerEventData data = new PointerEventData(this)
            {
                button = PointerEventData.InputButton.Left,
                clickCount = 1,
                pointerEnter = target,
                pointerCurrentRaycast = new RaycastResult { gameObject = target }
            };
            GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject clickHandler = FindHandler<IPointerClickHandler>(target);
            if (pressed == null)
            {
                pressed = clickHandler;
            }
            data.pointerPress = pressed;
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed != null && pressed == clickHandler)
            {
                Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
            data.pointerPress = null;
        }

        internal static GameObject FindHandler<T>(GameObject start) where T : class
        {
            for (Transform t = start != null ? start.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject start, Action<T> call) where T : class
        {
            GameObject handler = FindHandler<T>(start);
            Execute(handler, call);
            return handler;
        }

        internal static bool Execute<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null)
            {
                return false;
            }
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                // As the engine's event execution does: a handler's exception is logged and the event goes on.
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> result = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    result.Add(handler);
                }
            }
            return result;
        }
    }
}
