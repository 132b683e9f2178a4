/*
 * Lazily created singleton feature whose initialization loads the PlayerSettings asset from
 * Resources into a static field. DestroyFeature only yields once.
 */
using LanteMex.RTI.Settings;
using LanteMex.Scheduling.Coroutines;
using System.Collections;
using System;
using UnityEngine;

namespace LanteMex.RTI.Settings
{
    public class RTISettingsManager : IFeature
    {
        private static RTISettingsManager _Instance;

        public static RTISettingsManager s_Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RTISettingsManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Static, so it keeps its value after DestroyFeature and is shared by every instance.
        /// </summary>
        public static PlayerControllerSettings s_PlayerControllerSettings;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The "as" cast leaves the field null if the asset is missing or is not a
            // PlayerControllerSettings.
            s_PlayerControllerSettings = Resources.Load("PlayerSettings") as PlayerControllerSettings;
            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return null;
        }
    }
}
