/*
 * Holds static slots for the global RTI settings and profiles and their Resources paths. Unity
 * runs the hook marked by its attribute before the first scene loads.
 */
using UnityEngine;
using Newtonsoft.Json;
using LanteMex.RTI.Settings;

namespace LanteMex.RTI
{
    public class RTI_MainSceneComponents
    {
        private static string settingsPath = "RTI_Scriptable/RTI_Settings";
        private static string _profilesScriptablePath = "RTI_Scriptable/RTI_Profiles";

        public static RTI_Settings s_GlobalSettings;
        public static RTI_Profiles s_Profile;


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void OnAfterSceneLoad()
        {
        }
    }
}
