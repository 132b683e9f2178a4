// Stand-in for the Input System's InputActionAsset and InputActionMap: plain data (as in an .inputactions file:
// {"maps":[{"name":"MouseInput","actions":[{"name":"MousePos"}]}]}) with lookups by name, case-insensitive.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        public List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap FindActionMap(string nameOrId)
        {
            return maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable]
    public class InputActionMap
    {
        public string name;
        public List<InputAction> actions = new List<InputAction>();

        public InputAction FindAction(string nameOrId)
        {
            return actions.Find(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));
        }

        public void Enable()
        {
            foreach (InputAction action in actions)
            {
                action.Enable();
            }
        }
    }
}
