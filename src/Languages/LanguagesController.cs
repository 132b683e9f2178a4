/*
 * Builds the language list from a remote text file, or from a bundled text asset when there is no
 * internet or the request fails, and turns each line into a Language. It then decrypts and loads
 * each language's translations and restores the player's saved primary and secondary choices.
 * InitializeFeature runs these steps in a fixed order: the availability check, then loading, then
 * selection, so Languages is filled before any index-based setter reads it. Lookups fall back from
 * the chosen language to the default language (index "0") and then to the id itself. Changing the
 * primary language rewrites every registered label.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Languages
{
    public class LanguagesController : IFeature
    {
        private static LanguagesController _instance;
        /// <summary>
        /// Creates one shared controller on first access and returns that same object afterwards.
        /// </summary>
        public static LanguagesController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguagesController();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Labels that TranslateAllTexts rewrites when the primary language changes; entries whose
        /// label has become null are removed during that pass.
        /// </summary>
        public List<TranslatedText> _TextsToTranslate = new List<TranslatedText> ();
        public Dictionary<string, Font> _FontsList = new Dictionary<string, Font>();
        /// <summary>
        /// LanguagesVersionChecker reads this by position, pairing entry i with Languages[i].
        /// </summary>
        public List<bool> ChooseLangs = new List<bool>();

        /// <summary>
        /// Static so other classes can read it directly; each entry's position equals its
        /// LanguageIndex, because CheckDownloadedLanguages numbers entries in list order.
        /// </summary>
        public static List<Language> Languages;

        public Language _SelectedLanguage;
        public Language _SelectedSecondaryLanguage;
        public Language _DefaultLanguage;
        public Action _SetSecondaryLanguage;
        public Action _SetPrimaryLanguage;

        /// <summary>
        /// Holds only the non-null dictionaries returned by LoadLanguage, in load order, so its
        /// positions can differ from those in Languages.
        /// </summary>
        public List<Dictionary<string, string>> Translations;
        [SerializeField] public List<string> DataIds;
        [SerializeField] public List<string> AllTranslations;

        string path = "";
        string resourcespath = "LanguagesTest/Test_Lang_Versions";
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // The lists are recreated on every call, so a repeated initialization starts from
            // empty collections.
            Languages = new List<Language>();

            Translations = new List<Dictionary<string, string>>();
            DataIds = new List<string>();
            AllTranslations = new List<string>();

            path = "http://download.example/files/Stps2024/Test_Lang_Versions.txt";

            // The availability check must fill Languages and fetch files before loading can
            // decrypt them and before a language can be selected.
            yield return LanguageAvailabilityCheck();
            yield return LoadLanguagesEnum();
            var lang = PlayerRegistry.GetPrimaryLanguage();
            // Falls back to index 0, which is also the default language, when the saved primary
            // language is not recorded as downloaded.
            if (PlayerRegistry.HasDownloadedLanguage(lang))
                SetPrimaryLanguageByIndex(lang);
            else
                SetPrimaryLanguageByIndex(0);

            lang = PlayerRegistry.GetSecondaryLanguage();
            // Falls back to index 1, so the list must hold at least two languages or Languages[1]
            // throws.
            if (PlayerRegistry.HasDownloadedLanguage(lang))
                SetSecondaryLanguageByIndex(lang);
            else
                SetSecondaryLanguageByIndex(1);

            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }

        private IEnumerator LanguageAvailabilityCheck()
        {
            if (AppManager.Instance.Internet)
            {
                bool connectionError = false;
                string ServerTxtHolder = "";
                // On success the CRLF-separated list is parsed into Languages. On error only a
                // flag is set, and the bundled list is used afterwards. VerifyLanguagesVersion is
                // given to the helper as its third callback.
                yield return WebUtilities.MakeSimpleGetRequest(
                    path,
                    (DownloadHandler dh) =>
                    {
                        ServerTxtHolder = dh.text;
                        // The text is split on "\r\n" only, so a list saved with bare "\n" line
                        // endings would be read as a single line.
                        var temp = ServerTxtHolder.Split("\r\n").ToList();
                        CheckDownloadedLanguages(temp);
                    },
                    (error) =>
                    {
                        connectionError = true;
                        Tester.PrintString(ServerTxtHolder + "   isEmpty", "white");
                    },
                    () =>
                    {
                        VerifyLanguagesVersion();
                    });
                // The error callback sets connectionError, and the flag is read only after the
                // request coroutine has finished.
                if (connectionError)
                    yield return NoConnectionManager();
                else
                    yield return DownloadLanguagesEnum();
            }
            else
                yield return NoConnectionManager();


            yield return null;
        }

        private IEnumerator NoConnectionManager()
        {
            // Parses the bundled asset the same way as the server list, then fills each language's
            // text from local files.
            var temp = Resources.Load<TextAsset>(resourcespath).text.Split("\r\n").ToList();
            CheckDownloadedLanguages(temp, () => VerifyNoConnectionDownloadedLanguages());
            yield return null;
        }

        /// <summary>
        /// Each line has the form "name*version*link*quiz" split on '*'. For example, "Name*3*L*1"
        /// at position 2 gives index "2", version "3" and HasQuiz 1. A line with fewer than three
        /// fields throws an index error, while a missing or non-numeric fourth field only logs a
        /// message and leaves HasQuiz unset.
        /// </summary>
        private void CheckDownloadedLanguages(List<string> AvailableLanguages, Action oncomplete = null)
        {
            // Blank lines, such as the one a trailing CRLF leaves, are dropped before numbering so
            // they take no index.
            AvailableLanguages.RemoveAll(string.IsNullOrWhiteSpace);
            for (int i = 0; i < AvailableLanguages.Count; i++)
            {
                Language temp2 = new Language();
                var temp = AvailableLanguages[i].Split('*').ToList();
                temp2.LanguageIndex = i.ToString();
                temp2.LanguageName = temp[0];
                temp2.LanguageVersion = temp[1];
                temp2.LanguageDLink = temp[2];
                try
                {
                    temp2.HasQuiz = Convert.ToInt16(temp[3]);
                }
                catch
                {
                    Tester.PrintString("Available Quiz Language" + temp2.LanguageName +"does not exist", "white");
                }

                // IsDownloaded becomes true only when the registry already records the language
                // and "L-E_{i}.xml" exists in the persistent data folder.
                if (PlayerRegistry.HasDownloadedLanguage(i))
                {
                    try
                    {
                        temp2.IsDownloaded = File.Exists(Path.Combine(Application.persistentDataPath, "L-E_" + i.ToString() + ".xml"));
                    }
                    catch
                    {
                        temp2.IsDownloaded = false;
                    }
                }
                Languages.Add(temp2);
            }
            if (oncomplete != null)
                oncomplete();
        }

        private void VerifyLanguagesVersion()
        {
            for (int i = 0; i < Languages.Count; i++)
            {
                Languages[i].VerifyLanguageVersion();
            }
        }

        /// <summary>
        /// A downloaded language reads its persistent file. A language the registry lists but that
        /// has no file is taken from the bundled "LanguagesTest/L-E_{i}" asset if one exists.
        /// Otherwise its registry entry is deleted so it no longer counts as downloaded.
        /// </summary>
        private void VerifyNoConnectionDownloadedLanguages()
        {
            for (int i = 0; i < Languages.Count; i++)
            {
                if (Languages[i].IsDownloaded)
                {
                    Languages[i].EncryptedLanguage = File.ReadAllText(Path.Combine(Application.persistentDataPath, string.Format("L-E_{0}.xml", i)));
                }
                else if (!Languages[i].IsDownloaded && PlayerRegistry.HasDownloadedLanguage(i))
                {
                    if (Resources.Load<TextAsset>(string.Format("LanguagesTest/L-E_{0}", i)) != null)
                    {
                        Languages[i].IsDownloaded = true;
                        Languages[i].EncryptedLanguage = Resources.Load<TextAsset>(string.Format("LanguagesTest/L-E_{0}", i)).text;
                    }
                    else
                    {
                        Languages[i].IsDownloaded = false;
                        PlayerRegistry.DeleteLanguage(i.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Each download is awaited before the next one starts, so the downloads run one at a time.
        /// </summary>
        IEnumerator DownloadLanguagesEnum()
        {
            for (int i = 0; i < Languages.Count; i++)
            {
                yield return Languages[i].DownloadLanguageEnum();
            }
        }

        IEnumerator LoadLanguagesEnum()
        {
            yield return new WaitForEndOfFrame();
            for (int i = 0; i < Languages.Count; i++)
            {
                Languages[i].DecryptLanguage();
                var temp  = Languages[i].LoadLanguage();
                if (temp != null)
                {
                    Translations.Add(temp);
                }

                // The default is the entry with index "0", and only if its translations loaded.
                // ReturnTranslationofId dereferences _DefaultLanguage, so lookups need this to be
                // set.
                if (Languages[i].Translations != null && Languages[i].LanguageIndex == "0")
                {
                    _DefaultLanguage = Languages[i];
                }
            }
        }

        public string ReturnDefaultTranslation(string dataId)
        {
            return ReturnTranslationofId(dataId, _DefaultLanguage);
        }

        public string ReturnTranslationofId(string dataId)
        {
            return ReturnTranslationofId(dataId, _SelectedLanguage);
        }

        /// <summary>
        /// Lookup order is the given language's trimmed value, then the default language's value,
        /// then the id itself; a null or empty id returns "". A value containing "_" is treated as
        /// a reference: the text before the first "_" is looked up again in the default language.
        /// For example, "greet_x" resolves to the default translation of "greet".
        /// </summary>
        public string ReturnTranslationofId(string dataId, Language selectedlang)
        {
            string Temp = "";
            if (!string.IsNullOrEmpty(dataId))
            {
                if (selectedlang.Translations.ContainsKey(dataId))
                {
                    Temp = selectedlang.Translations[dataId].Trim();
                    if (Temp.Contains("_"))
                    {
                        var temp2 = Temp.Split("_");
                        Temp = ReturnTranslationofId(temp2[0], _DefaultLanguage);
                    }
                }
                else if (_DefaultLanguage.Translations.ContainsKey(dataId))
                {
                    Temp = _DefaultLanguage.Translations[dataId].Trim();
                }
                else
                    Temp = dataId;
            }
            return Temp;
        }

        /// <summary>
        /// The index is a position in Languages.
        /// </summary>
        private void SetPrimaryLanguageByIndex(int languageIndex)
        {
            SetPrimaryLanguage(Languages[languageIndex], true);
        }

        /// <summary>
        /// When status is true, the language is selected, its index is saved and all labels are
        /// retranslated. When status is false, the selection resets to index 0 without
        /// retranslating. _SetPrimaryLanguage listeners are notified in both cases.
        /// </summary>
        public void SetPrimaryLanguage(Language language, bool status)
        {
            if (status)
            {
                _SelectedLanguage = language;
                // LanguageIndex is held as a string, so it must parse as Int16 here.
                PlayerRegistry.SetPrimaryLanguage(Convert.ToInt16(language.LanguageIndex));
                TranslateAllTexts();
            }
            else
            {
                _SelectedLanguage = Languages[0];
                PlayerRegistry.SetPrimaryLanguage(0);
            }
            _SetPrimaryLanguage?.Invoke();
        }

        private void SetSecondaryLanguageByIndex(int languageIndex)
        {
            // Uses index 1 instead when the requested language is not downloaded.
            var temp = Languages[languageIndex].IsDownloaded ? languageIndex : 1;
            SetSecondaryLanguage(Languages[temp], true);
        }

        /// <summary>
        /// When status is true, the language is selected and saved. When status is false, the
        /// selection resets to index 1. _SetSecondaryLanguage listeners are notified in both cases.
        /// </summary>
        public void SetSecondaryLanguage(Language language, bool status)
        {
            if (status)
            {
                _SelectedSecondaryLanguage = language;
                PlayerRegistry.SetSecondaryLanguage(Convert.ToInt16(language.LanguageIndex));
            }
            else
            {
                _SelectedSecondaryLanguage = Languages[1];
                PlayerRegistry.SetSecondaryLanguage(1);
            }
               
            _SetSecondaryLanguage?.Invoke();
        }

        /// <summary>
        /// Selections are moved to the fallback indices (0 for primary, 1 for secondary) before
        /// deletion, so neither selection points at the removed language. The callbacks let the
        /// caller clear its selection markers.
        /// </summary>
        public void RemoveLanguage(Language language, Action unSetSelectedPrimary, Action unSetSelectedSecondary)
        {
            if (_SelectedLanguage.LanguageIndex == language.LanguageIndex)
            {
                SetPrimaryLanguageByIndex(0);
                unSetSelectedPrimary?.Invoke();
            }
            if (_SelectedSecondaryLanguage.LanguageIndex == language.LanguageIndex)
            {
                SetSecondaryLanguageByIndex(1);
                unSetSelectedSecondary?.Invoke();
            }

            language.DeleteLanguage();
        }

        /// <summary>
        /// Decrypting and loading run only inside the download's completion callback. The
        /// dictionary LoadLanguage returns is not added to Translations here.
        /// </summary>
        public void AddLanguage(Language language, Action onComplete = null)
        {
            language.DownloadLanguage(() =>
            {
                language.DecryptLanguage();
                language.LoadLanguage();
                if (onComplete != null)
                    onComplete();
            });
        }

        void TranslateAllTexts()
        {
            // Iterates backwards so that removing entry i does not skip the entry after it.
            for (var i = _TextsToTranslate.Count - 1; i >= 0; i--)
            {
                if (_TextsToTranslate[i]._LabelText != null)
                {
                    var temp = ReturnTranslationofId(Instance._TextsToTranslate[i]._TextId);
                    _TextsToTranslate[i]._LabelText.text = temp;

                    // Scrolling labels recompute their mask and rect so they fit the new text
                    // length.
                    if (_TextsToTranslate[i]._LabelText.gameObject.GetComponent<ScrollingText_Legacy>() != null)
                    {
                        Instance._TextsToTranslate[i]._LabelText.gameObject.GetComponent<ScrollingText_Legacy>().AdjustMaskRect();
                        _TextsToTranslate[i]._LabelText.gameObject.GetComponent<ScrollingText_Legacy>().ConfigureTextRectTransform();
                    }

                    continue;
                }
                // Reached only when the label is null, which drops the dead entry from the list.
                _TextsToTranslate.Remove(Instance._TextsToTranslate[i]);
            }
        }
    }
}
