/*
 * Settings asset for one profile, listing entries that pair a path string with a
 * FunctionalitySettings component. Its Resources name is the prefix plus the profile name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    [CreateAssetMenu(fileName = "RTI_Settings", menuName = "RTI/Settings", order = 1)]
    public class RTI_Settings : ScriptableObject
    {
        public const string SCRIPLABLE_PREFIX = "RTI_Scriptable/Settings/RTI_Settings_";

        /// <summary>
        /// For example, profile "Default" gives "RTI_Scriptable/Settings/RTI_Settings_Default".
        /// </summary>
        public static string GetSettingsScriptableName(string profile)
        {
            return SCRIPLABLE_PREFIX + profile;
        }

        public string _Profile;

        public List<_functionalitySettings> _FunctionalitySettingsList;

        [System.Serializable]
        public struct _functionalitySettings
        {
            public string _FunctionalitySettingsPath;
            public FunctionalitySettings _FunctionalitySettings;
        }
    }
}
