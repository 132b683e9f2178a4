// Stand-in for Unity's legacy UnityEngine.Input, KeyCode and Cursor (InputLegacyModule): no device is attached, so no key, button or axis is ever active;
// the mouse position is the Input System pointer's, as both read the one mouse in the engine.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, KeypadEnter = 271 }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Pointer.current != null ? (Vector3)InputSystem.Pointer.current.position.value : Vector3.zero;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
