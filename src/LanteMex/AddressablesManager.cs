/*
 * Prepares remote addressable content at startup and reports the outcome through callbacks. It
 * creates a local cache folder, then takes one of three routes: wipe the cache and download,
 * reload catalogs recorded in PlayerRegistry from cached json files, or fall back to a download
 * when the cache is empty or incomplete. Every route ends in VerifyBundles, which checks a fixed
 * list of asset keys. DownloadBundles reads the links given to SetLinks, so SetLinks has to run
 * before any route that downloads. Progress goes to LoadingUIManager, and a failure clears the
 * cache and shows a dialogue whose OK quits the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using UnityEngine;
using UnityEngine.Networking;

namespace LanteMex
{
    /// <summary>
    /// Handles the loading of Asset Bundles from the server.
    /// </summary>
    public class AddressablesManager : IFeature
    {
        #region Variables
        /// <summary>
        /// Created lazily by Instance; the constructor is private, so Instance is the only way to
        /// get an object.
        /// </summary>
        private static AddressablesManager _instance;
        /// <summary>
        /// Catalog URLs placed by SetLinks at the index given by each link's numeric code.
        /// </summary>
        private string[] _selectedLinks;
        /// <summary>
        /// Count of finished items shown as "n/total"; VerifyBundles resets it to zero and
        /// SetTotalProgress increments it.
        /// </summary>
        private int _currentLink;
        /// <summary>
        /// Set at the start of InitializeFeature; ClearAddressables deletes this folder, so it must
        /// not run before that.
        /// </summary>
        private string _AddressablesPersistentPath;
        #endregion

        #region Singleton
        public static AddressablesManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AddressablesManager();

                return _instance;
            }
        }

        private AddressablesManager()
        {

        }
        #endregion

        /// <summary>
        /// The array is sized to the number of links, and each link goes to the slot given by its
        /// code, so codes are expected to run from 0 to n-1. Example: codes "1" and "0" put the
        /// second link first. A non-numeric code leaves its slot null, a duplicate code overwrites
        /// the earlier link, and a code outside the range throws IndexOutOfRangeException.
        /// </summary>
        public void SetLinks(DynamicLink[] dynamicLinks)
        {
            _selectedLinks = new string[dynamicLinks.Length];
            foreach (var dynamicLink in dynamicLinks)
            {
                string link = dynamicLink.link;
                if (int.TryParse(dynamicLink.code, out int result))
                {
                    _selectedLinks[result] = link;
                }
            }
        }

        /// <summary>
        /// Passed as a callback to each DownloadBundle call. The total is the link count, minus one
        /// outside VR; with 5 links on a non-VR device the first call shows "1/4".
        /// </summary>
        private void SetTotalProgress()
        {
            if (_selectedLinks == null) return;

            var total = _selectedLinks.Length;
            if (!AppManager.Instance._IsVR)
            {
                total -= 1;
            }
            LoadingUIManager.Instance.SetTotalProgress($"{++_currentLink}/{total}");

        }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The folder is created here so that the Directory.GetFiles call in the cache check
            // does not throw on a first run.
            _AddressablesPersistentPath = Path.Combine(Application.persistentDataPath, "com.unity.addressables");
            // Ensure the persistent data directory exists
            if (!Directory.Exists(_AddressablesPersistentPath))
                Directory.CreateDirectory(_AddressablesPersistentPath);

            // When updates are allowed, every top-level file in the cache is deleted before a
            // fresh download; subfolders are left in place.
            if (AppManager.Instance.BundlesCanUpdate)
            {
                if (Directory.Exists(_AddressablesPersistentPath))
                {
                    // Get all files in the directory
                    foreach (var file in Directory.EnumerateFiles(_AddressablesPersistentPath))
                    {
                        File.Delete(file);
                    }
                }

                yield return DownloadBundles();
            }
            else if (PlayerRegistry.GetBundlesCount() > 0 && Directory.GetFiles(_AddressablesPersistentPath).Length > 0)
            {
                // The cache route is used only when a bundle count is stored and the folder holds
                // files. Each index from 0 to count-1 is looked up as a hash key, and a json named
                // "<hash>.json" is expected for it.
                var jsons = new List<string>();
                for (int i = 0; i < PlayerRegistry.GetBundlesCount(); i++)
                {
                    // An empty hash adds nothing to the list, so it makes the count check below
                    // fail just as a missing file does.
                    if (!string.IsNullOrEmpty(PlayerRegistry.GetBundleHash(i.ToString())))
                    {
                        string currentJson = Path.Combine(_AddressablesPersistentPath, $"{PlayerRegistry.GetBundleHash(i.ToString())}.json");
                        if (File.Exists(currentJson))
                        {
                            jsons.Add(currentJson);
                        }
                        else
                        {
                            TesterLogger.LogInfo($"Missing {currentJson}");
                        }
                    }
                }
                // All or nothing: catalogs load only if every recorded index has its json. For
                // example, a count of 3 with one file missing gives 2, which is not 3, so the
                // fallback runs.
                if (jsons.Count == PlayerRegistry.GetBundlesCount())
                {

                    foreach (var json in jsons)
                    {
                        yield return LoadAddressablesRemote.LoadCatalog(json);
                    }

                }
                else
                {
                    yield return Fallaback();
                }
            }
            else
            {
                // Download new asset bundles
                yield return Fallaback();
            }
            // Runs after every branch, including the fallback that has already shown the quit
            // dialogue.
            yield return VerifyBundles(onSuccess, onError);
        }

        /// <summary>
        /// With internet this downloads everything. Without it, it waits one frame, clears the
        /// cache and stored counts, closes the loading screen and shows a dialogue whose OK button
        /// quits.
        /// </summary>
        private IEnumerator Fallaback()
        {
            if (AppManager.Instance.Internet)
                yield return DownloadBundles();
            else
            {
                yield return null;
                ClearAddressables();
                LoadingUIManager.Instance.CloseLoadingScreen();
                DialogueUIManager.Instance.OpenOkDialogue("MM0520", () => Application.Quit(), "MM0034");
            }
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Nothing is held that needs releasing, so the coroutine ends at once.
            yield break;
        }

        public void ClearAddressables(Action OnComplete = null)
        {
            // The deletion is recursive; the folder is recreated on the next InitializeFeature.
            Directory.Delete(_AddressablesPersistentPath, true);
            // A count of zero makes the next startup skip the cache route and go to the fallback.
            PlayerRegistry.SetBundlesCount(0);
            PlayerPrefs.SetInt("addressables_build_number", 0);
            OnComplete?.Invoke();

        }

        private void UpdateLoadingScreen(float percent, string size)
        {
            LoadingUIManager.Instance.LoadingPercent(percent);
            // An empty or null size keeps the description already on screen.
            if (!string.IsNullOrEmpty(size))
            {
                LoadingUIManager.Instance.SetProgressDescription(size);
            }
        }

        private IEnumerator DownloadBundles()
        {
            // The count is reset first, so an interrupted download leaves no cache route for the
            // next launch; the real count is written only at the end.
            PlayerRegistry.SetBundlesCount(0);
            List<string> _validLinks = new();

            for (int i = 0; i <= _selectedLinks.Length - 1; i++)
            {
                if (Path.GetFileName(_selectedLinks[i]) == "catalog_dicom.json")
                {
                    // This is checked before _IsStandAloneBased, so a VR standalone device gets
                    // the downscaled catalog even if it is also standalone-based.
                    if (AppManager.Instance._IsVRStandAlone)
                    {
                        TesterLogger.Log(value: _selectedLinks[i].Replace("catalog_dicom.json", "catalog_dicomdownscale.json"), color: "green");
                        _selectedLinks[i] = _selectedLinks[i].Replace("catalog_dicom.json", "catalog_dicomdownscale.json");

                    }
                    else if (AppManager.Instance._IsStandAloneBased)
                    {
                        TesterLogger.Log(value: $"Skip", color: "green");
                        continue;
                    }
                    TesterLogger.Log(value: $"Nothing of note", color: "green");

                }

                // The environments catalog is only used in VR builds.
                if (Path.GetFileName(_selectedLinks[i]) == "catalog_environmentsxml.json" && !AppManager.Instance._IsVR) continue;

                _validLinks?.Add(_selectedLinks[i]);
            }

            LoadingUIManager.Instance.SetProgressDescription(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0521"));
            for (int i = 0; i <= _validLinks.Count - 1; i++)
            {
                // The logged value is the same hash that is stored on the line below.
                Tester.Log(Path.GetFileName(_validLinks[i]) + " : " + _validLinks[i].Replace(".json", ".hash").GetHashCode(), "white");
                yield return LoadAddressablesRemote.LoadCatalog(_validLinks[i]);
                // The key is the index in the filtered list, matching the 0..count-1 lookup in
                // InitializeFeature. The value is the string hash of the URL with ".json" replaced
                // by ".hash"; the cache route looks for a json named after it.
                PlayerRegistry.SetBundleHash(i.ToString(), _validLinks[i].Replace(".json", ".hash").GetHashCode().ToString());

            }

            // These keys must stay in step with the list in VerifyBundles, including the VR-only
            // environment prefab.
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Items.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/initialize.prefab", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/AddressablesAnimationsPath.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Animations2021/3D_Organon_Animations_urp.prefab", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Microscopic/SavedScenesMicro/MI01001000.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/AddressablesMicro.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/AddressablesFeaturesMapsTest.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Icons/CadaverImages/PreviewImagesXML.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Icons/WhiteIcons/All_Other_Icons/I0000.png", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Icons/MicroscopicIcons.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Icons/RegionalThumbnails.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/Icons/AnimationThumbnails.xml", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/UI/LobbyUI/Anatomy.png", UpdateLoadingScreen, SetTotalProgress);
            yield return LoadAddressablesRemote.DownloadBundle("Assets/UI/LoginUI/Cross-platform.jpg", UpdateLoadingScreen, SetTotalProgress);
            if (AppManager.Instance._IsVR)
            {
                yield return LoadAddressablesRemote.DownloadBundle("Assets/Environments/Scifi_Blue.prefab", UpdateLoadingScreen, SetTotalProgress);
            }
            yield return LoadAddressablesRemote.DownloadBundle("Assets/StaticModelMaterials.xml", UpdateLoadingScreen, SetTotalProgress);


            // Written only after every catalog and bundle step has finished, so the count marks a
            // completed download.
            PlayerRegistry.SetBundlesCount(_validLinks.Count);

        }

        private IEnumerator VerifyBundles(Action onSuccess, Action onError = null)
        {
            bool somethingWentWrong = false;
            string errorMessage = "";
            // Progress counting restarts here, so the "n/total" text starts again from 1.
            _currentLink = 0;
            LoadingUIManager.Instance.SetProgressDescription(Languages.LanguagesController.Instance.ReturnTranslationofId("MM0522"));
            List<string> bundleLink = new List<string>() {
            "Assets/Items.xml",
            "Assets/initialize.prefab",
            "Assets/AddressablesAnimationsPath.xml",
            "Assets/Animations2021/3D_Organon_Animations_urp.prefab",
            "Assets/Microscopic/SavedScenesMicro/MI01001000.xml",
            "Assets/AddressablesMicro.xml",
            "Assets/AddressablesFeaturesMapsTest.xml",
            "Assets/Icons/CadaverImages/PreviewImagesXML.xml",
            "Assets/Icons/WhiteIcons/All_Other_Icons/I0000.png",
            "Assets/Icons/MicroscopicIcons.xml",
            "Assets/Icons/RegionalThumbnails.xml",
            "Assets/Icons/AnimationThumbnails.xml",
            "Assets/UI/LobbyUI/Anatomy.png",
            "Assets/UI/LoginUI/Cross-platform.jpg",
            "Assets/StaticModelMaterials.xml"};
            if (AppManager.Instance._IsVR)
            {
                // Appended last, so in VR the verification order differs slightly from the
                // download order.
                bundleLink?.Add(item: "Assets/Environments/Scifi_Blue.prefab");
            }
            yield return LoadAddressablesRemote.VerifyBundles(bundleLink,
                (message) => { TesterLogger.LogSuccess(message,"green"); },
                (error) =>
                {
                    // If several errors are reported, only the last message is kept, but any
                    // single error marks the run as failed.
                    errorMessage = error;
                    somethingWentWrong = true;
                }, UpdateLoadingScreen);
            if (somethingWentWrong)
            {
                // ThrowError clears the cache before onError runs, so callers see an emptied
                // cache.
                ThrowError(errorMessage);
                onError?.Invoke();
            }
            else
            {
                onSuccess?.Invoke();
            }
        }

        /// <summary>
        /// Logs the message, clears the cache and stored counts so the next launch downloads again,
        /// and shows the same quit dialogue as the offline fallback.
        /// </summary>
        private void ThrowError(string errorMessage)
        {
            Debug.LogError(errorMessage);
            ClearAddressables();
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenOkDialogue("MM0520", () => Application.Quit(), "MM0034");
        }
    }
}
