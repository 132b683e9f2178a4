/*
 * Bundles an input action, the callback given for it and a performed flag, so the three can be
 * stored and passed around together as one value.
 */
using System;
using UnityEngine.InputSystem;

namespace LanteMex.Input
{
    public struct ActionHolder
    {
        public bool _Performed;
        public InputAction _InputAction;
        public Action<InputAction.CallbackContext> _GivenAction;

        public ActionHolder(InputAction inputAction, Action<InputAction.CallbackContext> givenAction, bool performed)
        {
            _InputAction = inputAction;
            _GivenAction = givenAction;
            _Performed = performed;
        }
    }
}
