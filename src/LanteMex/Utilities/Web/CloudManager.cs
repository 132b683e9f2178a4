/*
 * Singleton feature that copies the current login email from AppManager's login manager into a
 * static field when initialised; destroying it drops the singleton so the next Instance read
 * builds a new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace LanteMex.Utilities.Web
{
    public class CloudManager : IFeature<CloudManager>
    {
        private static CloudManager instance = null;
        /// <summary>
        /// Static, so the email outlives DestroyFeature; only the next InitializeFeature overwrites
        /// it.
        /// </summary>
        private static string _userEmail = "";
        public static CloudManager Instance
        {
            get
            {
                if (instance == null) instance = new CloudManager();
                return instance;
            }
        }

        public IEnumerator InitializeFeature(Action<CloudManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
        {
            _userEmail = AppManager.Instance._LoginManager.Email;
            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            instance = null;
            yield return null;
        }
    }
}
