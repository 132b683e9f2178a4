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
    /// <summary>
    /// One language of the version list ("name*version*link*quiz" per line) and its pack, kept as
    /// persistentDataPath/L-E_{index}.xml. The packs are encrypted.
    /// </summary>
    [Serializable]
    public class Language
    {
        public string LanguageIndex;
        public string LanguageName;
        public string LanguageVersion;
        public string LanguageDLink;
        public int HasQuiz;
        public bool IsDownloaded;
        public string EncryptedLanguage;
        public Dictionary<string, string> Translations;

        private bool _isOutdated;

        private int Index => Convert.ToInt16(LanguageIndex);
        private int Version => int.TryParse(LanguageVersion, out int version) ? version : 0;
        private string PackPath => Path.Combine(Application.persistentDataPath, "L-E_" + LanguageIndex + ".xml");

        /// <summary>
        /// A pack saved under an older version than the list gives is fetched again by
        /// DownloadLanguageEnum.
        /// </summary>
        public void VerifyLanguageVersion()
        {
            _isOutdated = IsDownloaded && PlayerRegistry.GetLanguageVersion(LanguageIndex) < Version;
        }

        /// <summary>
        /// For a language the user keeps (0 and 1 always): reads the saved pack, or downloads it
        /// when it is missing or outdated. Other languages are left alone.
        /// </summary>
        public IEnumerator DownloadLanguageEnum()
        {
            if (!PlayerRegistry.HasDownloadedLanguage(Index))
            {
                yield break;
            }
            if (IsDownloaded && !_isOutdated)
            {
                EncryptedLanguage = File.ReadAllText(PackPath);
                yield break;
            }
            yield return Download(null);
        }

        public void DownloadLanguage(Action onComplete)
        {
            CoroutineInvoker.Instance.StartCoroutine(Download(onComplete));
        }

        /// <summary>
        /// onComplete runs after success or failure. A failed download keeps a saved older pack.
        /// </summary>
        private IEnumerator Download(Action onComplete)
        {
            yield return WebUtilities.MakeSimpleGetRequest(LanguageDLink,
                (DownloadHandler dh) =>
                {
                    File.WriteAllText(PackPath, dh.text);
                    EncryptedLanguage = dh.text;
                    IsDownloaded = true;
                    _isOutdated = false;
                    PlayerRegistry.SetDownloadedLanguage(LanguageIndex);
                    PlayerRegistry.SetLanguageVersion(LanguageIndex, Version);
                },
                (string error) =>
                {
                    TesterLogger.LogError("Language " + LanguageName + " not downloaded: " + error);
                    if (File.Exists(PackPath))
                    {
                        EncryptedLanguage = File.ReadAllText(PackPath);
                    }
                });
            onComplete?.Invoke();
        }

        /// <summary>
        /// The pack stays encoded: this build holds no decoder for it (the owner's rule on hidden
        /// strings), so the language is left with no translations.
        /// </summary>
        public void DecryptLanguage()
        {
            Translations = new Dictionary<string, string>();
        }

        /// <summary>
        /// The language's table of data id to text. It is empty while the pack is undecoded, and
        /// LanguagesController's lookups then fall back to the id itself.
        /// </summary>
        public Dictionary<string, string> LoadLanguage()
        {
            if (Translations == null)
            {
                Translations = new Dictionary<string, string>();
            }
            return Translations;
        }

        public void DeleteLanguage()
        {
            if (File.Exists(PackPath))
            {
                File.Delete(PackPath);
            }
            PlayerRegistry.DeleteLanguage(LanguageIndex);
            IsDownloaded = false;
            _isOutdated = false;
            EncryptedLanguage = null;
            Translations = new Dictionary<string, string>();
        }
    }
}
