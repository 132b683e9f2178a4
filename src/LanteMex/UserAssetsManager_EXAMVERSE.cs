using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Utilities.Web;
using UnityEngine;

namespace LanteMex
{
    /// <summary>
    /// An anatomy question uploaded to the file service for exams; its files are under examverse_files.
    /// </summary>
    [Serializable]
    public class ExamVerseData : FileData
    {
    }

    /// <summary>
    /// The exam questions' side of the file service that UserAssetsManager uses for the cloud files: the same list,
    /// upload and delete calls and replies, under api/examverse/questions/. An upload also posts the possible answers.
    /// </summary>
    public static class UserAssetsManager_EXAMVERSE
    {
        public const string QUESTIONS_URL = "https://license.files-service.example/api/examverse/questions/";

        public static IEnumerator GetRemoteQuestions(Action<ExamVerseData[]> onSuccess, Action<string> onError = null)
        {
            yield return WebUtilities.MakeGetDataRequest<ResponseBody<FileListingPagedData<ExamVerseData>>>(QUESTIONS_URL + AppManager.Instance._LoginManager.Email + "/?per_page=100&page=1",
                responce => onSuccess?.Invoke(responce.data.data), onError);
        }

        public static IEnumerator UploadQuestion(string name, List<string> answers, byte[] file, byte[] meta, Action<ExamVerseData> onSuccess, Action<string> onError, Action onComplete)
        {
            WWWForm form = new PostFileForm(file, name, meta, "anatomy_question").ToWWWForm();
            for (int i = 0; i < answers.Count; i++)
            {
                form.AddField("answers[" + i + "]", answers[i]);
            }

            yield return WebUtilities.MakeGenericPostRequest<ResultPostFileData>(QUESTIONS_URL + AppManager.Instance._LoginManager.Email, form, (ResultPostFileData fileInfo) =>
            {
                onSuccess?.Invoke(new ExamVerseData
                {
                    id = fileInfo.id,
                    unique_hash = fileInfo.unique_hash,
                    name = fileInfo.name,
                    thumbnail = fileInfo.thumbnail,
                    file = fileInfo.file_path,
                    additional_resources = fileInfo.additional_resources_path,
                    file_type = "anatomy_question"
                });
            }, onError, onComplete);
        }

        // The service deletes by hash: the user's question of that name and type is looked up first.
        public static IEnumerator DeleteRemoteFile(string name, string fileType, Action onSuccess, Action onComplete, Action<string> onError)
        {
            ExamVerseData question = null;
            string error = "File does not exists: " + name;
            yield return GetRemoteQuestions(questions => question = Array.Find(questions, q => q.name == name && q.file_type == fileType), listError => error = listError);
            if (question == null)
            {
                onError?.Invoke(error);
                onComplete?.Invoke();
                yield break;
            }

            yield return WebUtilities.MakeDeleteRequest(QUESTIONS_URL + question.unique_hash, downloadHandler => onSuccess?.Invoke(), onError, onComplete);
        }
    }
}
