/*
 * Singleton feature that, only in the DICOM module, takes the DICOM library and scenes managers
 * from the parameters passed to InitializeFeature; DestroyFeature drops the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;


namespace LanteMex.Utilities.Web
{
    public class ShareHashManager : IFeature<ShareHashManager>
    {
        private static ShareHashManager instance;
        public static ShareHashManager Instance
        {
            get
            {
                if (instance == null) instance = new ShareHashManager();
                return instance;
            }
        }

        public DICOMLibraryManager _DICOMLibraryManager;
        public DICOMScenesManager _DICOMScenesManager;
        
        /// <summary>
        /// In the DICOM module the caller must pass at least two parameters, library manager first
        /// and scenes manager second; a wrong type makes the cast throw, and a null or shorter
        /// array makes the indexing throw. Other modules ignore parameters.
        /// </summary>
        public IEnumerator InitializeFeature(Action<ShareHashManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, params object[] parameters)
        {
            if (AppManager.Instance._AppModule == AppModule.Dicom)
            {
                _DICOMLibraryManager = (DICOMLibraryManager)parameters[0];
                _DICOMScenesManager = (DICOMScenesManager)parameters[1];
            }
            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            instance = null;
            yield return null;
        }
    }
}
