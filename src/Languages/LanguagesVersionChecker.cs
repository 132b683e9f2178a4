/*
 * Compares the version listed for each chosen language in LanguagesController.Languages with the
 * number saved in PlayerPrefs under "LanguageVersion_{i}", and queues a download for each language
 * whose listed version is newer. CheckLanguagesVersions builds that list and starts
 * DownloadDifferentVersionLanguages. That method hands each request to CoroutineInvoker's
 * sequence, and each successful response replaces "L-E_{index}.xml" in persistent data.
 */
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Languages
{
    public class LanguagesVersionChecker : MonoBehaviour, IFeature
    {
        private static LanguagesVersionChecker _instance;
        public static LanguagesVersionChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguagesVersionChecker();
                }
                return _instance;
            }
        }


        private List<Language> _LanguagesToDownload;
        public List<Language> LanguagesToDownload { get => _LanguagesToDownload; set => _LanguagesToDownload = value; }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return null;
        }

        /// <summary>
        /// Position i in ChooseLangs is paired with Languages[i]. GetInt returns 0 for a missing
        /// key, so a chosen language listed with version 2 and no saved value is queued. A saved
        /// version higher than the listed one queues nothing. Listed versions must parse as Int16
        /// or Convert throws.
        /// </summary>
        public void CheckLanguagesVersions()
        {
            LanguagesToDownload = new List<Language>();
            for (int i = 0; i < LanguagesController.Instance.ChooseLangs.Count; i++)
            {
                if (LanguagesController.Instance.ChooseLangs[i])
                {
                    if (PlayerPrefs.GetInt("LanguageVersion_" + i.ToString()) == Convert.ToInt16(LanguagesController.Languages[i].LanguageVersion))
                        Tester.PrintString("SAME LANGUAGE VERSION", "white");
                    else if (PlayerPrefs.GetInt("LanguageVersion_" + i.ToString()) < Convert.ToInt16(LanguagesController.Languages[i].LanguageVersion))
                    {
                        Tester.PrintString("DIFFERENT LANGUAGE VERSION", "white");             
                        LanguagesToDownload.Add(LanguagesController.Languages[i]);
                    }
                }
            }
            // The download coroutine starts only when at least one language needs updating.
            if (LanguagesToDownload.Count != 0)
                CoroutineInvoker.Instance.StartCoroutine(DownloadDifferentVersionLanguages());
        }

        public IEnumerator DownloadDifferentVersionLanguages()
        {
            // Requests are enlisted rather than awaited, so this coroutine ends after one frame
            // while the invoker runs the queued requests.
            for (int i = 0; i < LanguagesToDownload.Count; i++)
            {
                // Copied into a local so each callback writes the file of its own language.
                var languageIndex = LanguagesToDownload[i].LanguageIndex;
                CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(WebUtilities.MakeSimpleGetRequest(
                   LanguagesToDownload[i].LanguageDLink,
                   (DownloadHandler dh) =>
                   {
                       // Any existing file is deleted before the downloaded text is written in its
                       // place.
                       if (File.Exists(Path.Combine(Application.persistentDataPath, "L-E_" + languageIndex + ".xml")))
                       {
                           File.Delete(Path.Combine(Application.persistentDataPath, "L-E_" + languageIndex + ".xml"));

                       }
                       File.WriteAllText(Path.Combine(Application.persistentDataPath, "L-E_" + languageIndex + ".xml"), dh.text);
                   },
                   (error) =>
                   {
                       Tester.PrintString("DOWNLOAD LANGUAGE ERROR: " + error, "white");
                   }
           )));
            }
            yield return null;
        }
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }
    }
}
