// Stand-in for the Input System's EnhancedTouch (EnhancedTouchSupport, Touch, Finger): no touchscreen, so no
// active fingers unless StandInSetFingers places some (read only once enhanced touch is enabled).
using System.Collections.Generic;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        internal static bool enabled;

        public static void Enable()
        {
            enabled = true;
        }
    }

    public struct Touch
    {
        private static readonly List<Finger> _fingers = new List<Finger>();

        public static IReadOnlyList<Finger> activeFingers
        {
            get { return EnhancedTouchSupport.enabled ? _fingers : new List<Finger>(); }
        }

        public static void StandInSetFingers(params Vector2[] screenPositions)
        {
            _fingers.Clear();
            foreach (Vector2 position in screenPositions)
            {
                _fingers.Add(new Finger(position));
            }
        }
    }

    public class Finger
    {
        public Vector2 screenPosition { get; }

        internal Finger(Vector2 screenPosition)
        {
            this.screenPosition = screenPosition;
        }
    }
}
