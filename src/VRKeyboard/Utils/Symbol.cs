/*
 * Key subtype with no overrides, so caps lock and shift ignore it.
 */
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

namespace VRKeyboard.Utils
{
    public class Symbol : Key
    {
    }
}
