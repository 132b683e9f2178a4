/*
 * Scriptable asset that stores a single catalog URL string.
 */
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    public class AddressablesFunctionaliySettingsScriptable : ScriptableObject
    {
        public string _CatalogURL;
    }
}
