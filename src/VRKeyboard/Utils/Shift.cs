/*
 * Key with a second label named "Subscript"; each ShiftKey call swaps the two label texts, so
 * clicks emit the other character until a second call swaps them back.
 */
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

namespace VRKeyboard.Utils
{
    public class Shift : Key, IFeature
    {
        public Text subscript;

        public override void Awake()
        {
            base.Awake();
            subscript = transform.Find("Subscript").GetComponent<Text>();

        }

        public override void ShiftKey()
        {

            var temp = key.text;
            key.text = subscript.text;
            subscript.text = temp;
        }
    }
}
