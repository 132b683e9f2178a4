// Stand-in for the Input System's Pointer device and Vector2Control: no pointer (current is null) until
// StandInMoveTo attaches one at a given screen position; no device is read.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Pointer
    {
        public static Pointer current { get; private set; }

        public Vector2Control position { get; } = new Vector2Control();

        public static void StandInMoveTo(Vector2 screenPosition)
        {
            if (current == null)
            {
                current = new Pointer();
            }
            current.position.value = screenPosition;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        public Vector2 value { get; internal set; }
    }
}
