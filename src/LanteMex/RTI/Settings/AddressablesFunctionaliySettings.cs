/*
 * Settings component carrying a catalog URL and a serialized reference to a scriptable asset that
 * also stores a catalog URL.
 */
using LanteMex.RTI.Settings;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace LanteMex.RTI.Settings
{
    public class AddressablesFunctionaliySettings : FunctionalitySettings
    {
        [SerializeField] private AddressablesFunctionaliySettingsScriptable addressablesFunctionaliySettingsScriptable;


        public string _CatalogURL;
    }
}
