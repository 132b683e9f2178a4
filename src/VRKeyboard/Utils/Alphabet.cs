/*
 * Letter key that handles caps lock by rewriting its own label text in place to upper or lower
 * case.
 */
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

namespace VRKeyboard.Utils
{
    public class Alphabet : Key
    {
        public override void CapsLock(bool isUppercase)
        {
            if (isUppercase)
            {
                key.text = key.text.ToUpper();
            }
            else
            {
                key.text = key.text.ToLower();
            }
        }
    }
}
