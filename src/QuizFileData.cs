/*
 * Holds one quiz's settings and its raw question array. It attaches downloaded stimulus files to
 * questions by id and converts the array into type-specific question objects. AddStimulusFile must
 * run before SegregateQuestions, because the wrappers copy the stimulusBytes reference at
 * construction and do not see bytes assigned afterwards.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuizData {

    public int assessment_id;
    public string title;
    public int is_result_released;

    public string timezone;

    public string assessment_time;
    public string result_date;

    public int is_practice;
    public int status;
    public string created_at;
    public string assessment_local_time;
    public string assessment_result_time;
    public string running_time;
    public string result_local_time;
    public string local_time_formatted;
    public string app_timezone;
    public string running_time_seconds;
}

[System.Serializable]
public class QuizDataAdmin : QuizData {
    public int id;
    public string is_immediate_result;
    public string is_manual_release;
}

[System.Serializable]
public class QuizFileData {

    public QuizData _QuizData;
    public QuestionData[] _QuestionDataArray;

    public bool HasQuestions() {
        bool hasQuestions = false;
        // This assumes _QuestionDataArray is set; a null array throws here.
        if (_QuestionDataArray.Length > 0) {
            hasQuestions = true;
        } else {
            hasQuestions = false;
        }
        return hasQuestions;
    }

    public List<QuestionData> SegregateQuestions() {
        var questions = new List<QuestionData>();
        foreach (QuestionData currentQuestionData in _QuestionDataArray) {
            // Multiple choice and matching share one wrapper. The comparisons are exact,
            // case-sensitive string matches.
            if (currentQuestionData.question_type == "Multiple choice (MCQ)" || currentQuestionData.question_type == "Matching (EMQ)") {
                questions.Add(new MultipleChoiseQuestionData(currentQuestionData));
            } else if (currentQuestionData.question_type == "Anatomy 3D") {
                questions.Add(new AppQuestionData(currentQuestionData));
            } else if (currentQuestionData.question_type == "True/False (T/F)") {
                questions.Add(new TrueFalseQuestionData(currentQuestionData));
            } else {
                // Unknown types are kept as the base QuestionData, so a later ToWWWForm or
                // ExtractWWWFormData call on that entry throws.
                questions.Add(currentQuestionData);
                Tester.Error("Invalid type " + currentQuestionData.question_type, "red");
            }
        }

        return questions;
    }

    public void AddStimulusFile(int questionID, byte[] stimulusBytes) {
        if (_QuestionDataArray == null) throw new System.MemberAccessException("Not initialized properly");
        foreach (QuestionData qData in _QuestionDataArray) {
            // Only the first question with a matching id gets the bytes. An id with no match
            // leaves every question unchanged.
            if (qData.id == questionID) {
                qData.stimulusBytes = stimulusBytes;
                break;
            }
        }
    }
}
