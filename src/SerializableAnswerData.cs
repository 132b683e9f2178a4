/*
 * Snapshots one question's answer key/value pairs, with its assessment id, at construction, so
 * later answer changes do not reach it.
 */
using System;
using System.Collections.Generic;
[System.Serializable]
public class SerializableAnswerData {
    public int _ID;
    public int _AssessmentID;
    public List<string> _AnswersKeys;
    public List<string> _AnswersValues;

    public SerializableAnswerData(int assessmentID, QuestionData questionData) {
        _AssessmentID = assessmentID;
        _ID = questionData.id;
        questionData.ExtractWWWFormData(out _AnswersKeys, out _AnswersValues);
    }
}
