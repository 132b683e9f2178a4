/*
 * Base settings component; LoadScriptableResources loads an asset of type T from Resources at
 * _FullPath and returns null when none is found there.
 */
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    public class FunctionalitySettings : MonoBehaviour
    {
        public string _FullPath;
        protected bool status = false;

        public T LoadScriptableResources<T>() where T : ScriptableObject
        {
            return Resources.Load<T>(_FullPath);
        }
    }
}
