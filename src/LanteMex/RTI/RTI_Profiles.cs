using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.RTI
{
    /// <summary>
    /// Lists selectable profile names. Each name maps to a path made of the functionality prefix
    /// plus the name.
    /// </summary>
    [CreateAssetMenu(fileName = "RTI_Profiles", menuName = "RTI/Profiles", order = 1)]
    public class RTI_Profiles : ScriptableObject
    {
        private const string SCRIPLABLE_PREFIX = "RTI_Scriptable/RTI_Functionality_";

        /// <summary>
        /// Lista profili
        /// </summary>
        public List<string> ProfileNames;

        /// <summary>
        /// Wybrany profil
        /// </summary>
        public string SelectedProfileName;

        /// <summary>
        /// Zwraca ilość pozycji na liście profili
        /// </summary>
        public int Length => ProfileNames?.Count ?? 0;

        /// <summary>
        /// Zwraca ścieżkę ze scriplable (AssetDatabase.LoadAssetAtPath<SO>(SSC_RTI_Profile..));
        /// </summary>
        public string SelectedProfileScriptableName => SCRIPLABLE_PREFIX + SelectedProfileName;

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException; there is no bounds check
        /// here.
        /// </summary>
        public void SetSelectedProfileNameByIndex(int index)
        {
            SelectedProfileName = ProfileNames[index];
        }

        /// <summary>
        /// Zwraca ścieżkę scriplable dla podanego profilu
        /// </summary>
        public string GetProfileScriptableName(string profile)
        {
            // Profile "A" gives "RTI_Scriptable/RTI_Functionality_A". The name is not checked
            // against ProfileNames.
            return SCRIPLABLE_PREFIX + profile;
        }

        public string GetProfileScriptableNameByIndex(int index)
        {
            return SCRIPLABLE_PREFIX + ProfileNames[index];
        }

        public string GetProfileNameByIndex(int index)
        {
            return ProfileNames[index];
        }

        /// <summary>
        /// Zwraca wszystkie ścieżki AssetDatabase.LoadAssetAtPath<SO>([ścież do scriplable])
        /// </summary>
        public string[] GetProfileScriptablePaths()
        {
            // Unlike Length, this throws if ProfileNames is null. Paths keep list order, and an
            // empty list gives an empty array.
            string[] paths = new string[ProfileNames.Count];
            for (int i = 0; i < ProfileNames.Count; i++)
            {
                paths[i] = GetProfileScriptableName(ProfileNames[i]);
            }
            return paths;
        }
    }
}
