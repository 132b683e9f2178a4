using System;
using System.Collections;
using System.Collections.Generic;

namespace LanteMex
{
    /// <summary>
    /// The user's anatomy questions uploaded for exams, by unique hash, as listed by the file service at Initialize.
    /// </summary>
    public class ExamVerseRemote
    {
        private Dictionary<string, ExamVerseData> _remoteFiles = new Dictionary<string, ExamVerseData>();

        // onComplete runs also when the list can't be had (offline); the dictionary then stays empty.
        public IEnumerator Initialize(Action onComplete)
        {
            yield return UserAssetsManager_EXAMVERSE.GetRemoteQuestions(questions =>
            {
                foreach (ExamVerseData question in questions)
                {
                    _remoteFiles[question.unique_hash] = question;
                }
            },
            error => Tester.Log("Exam questions not listed: " + error));
            onComplete?.Invoke();
        }

        public IEnumerator Destroy()
        {
            _remoteFiles.Clear();
            yield return null;
        }

        public IEnumerable<KeyValuePair<string, ExamVerseData>> GetRemoteFilesFromDictionary()
        {
            return _remoteFiles;
        }
    }
}
