/*
 * Pairs a quiz id with its question list for later posting, storing the given list reference
 * rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class QuizPendingForPost {
    public int _ID;
    public List<QuestionData> _QuestionData;


    public QuizPendingForPost(int id, List<QuestionData> questionDatas) {
        this._ID = id;
        this._QuestionData = questionDatas;
    }
}
