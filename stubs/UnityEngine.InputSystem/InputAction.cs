// Stand-in for the Input System's InputAction and InputAction.CallbackContext: a named action whose phases
// (started, performed, canceled) are raised by StandInPerform/StandInCancel, or by name (StandInActuate/StandInRelease, as the
// control bound to it would, e.g. from the host's `press` or `call`); no device is read.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputAction
    {
        public string name;
        private object _value;
        private bool _inProgress;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public bool enabled { get; private set; }

        private static readonly List<InputAction> s_Enabled = new List<InputAction>();

        static InputAction() => UnityPlayer.Resetting += s_Enabled.Clear;

        public void Enable()
        {
            if (!enabled)
            {
                s_Enabled.Add(this);
            }
            enabled = true;
        }

        public void Disable()
        {
            StandInCancel();
            enabled = false;
            s_Enabled.Remove(this);
        }

        // Actuates every enabled action of this name with the value (x, y): a pointer delta, a scroll, a pressed button.
        public static void StandInActuate(string name, float x = 0, float y = 0)
        {
            foreach (InputAction action in s_Enabled.FindAll(a => a.name == name))
            {
                action.StandInPerform(new Vector2(x, y));
            }
        }

        // Releases the control bound to every enabled action of this name.
        public static void StandInRelease(string name)
        {
            foreach (InputAction action in s_Enabled.FindAll(a => a.name == name))
            {
                action.StandInCancel();
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return _value is TValue v ? v : default;
        }

        // Drives the action as a control actuated with `value`: started once, then performed (only while enabled).
        public void StandInPerform(object value = null)
        {
            if (!enabled)
            {
                return;
            }
            _value = value;
            if (!_inProgress)
            {
                _inProgress = true;
                started?.Invoke(new CallbackContext(this));
            }
            performed?.Invoke(new CallbackContext(this));
        }

        // Releases the control: canceled, and the value goes back to default.
        public void StandInCancel()
        {
            if (!enabled || !_inProgress)
            {
                return;
            }
            _inProgress = false;
            _value = null;
            canceled?.Invoke(new CallbackContext(this));
        }

        public struct CallbackContext
        {
            private readonly InputAction _action;

            internal CallbackContext(InputAction action)
            {
                _action = action;
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return _action == null ? default : _action.ReadValue<TValue>();
            }
        }
    }
}
