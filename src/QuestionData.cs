/*
 * Holds one question as received, with public fields named to match the incoming serialized data,
 * plus the downloaded stimulus bytes. The base type cannot produce answers: its ToWWWForm and
 * ExtractWWWFormData throw for every question_type. Subclasses therefore wrap a copy through the
 * copy constructor and override both methods. PrintFormData works through those overrides, and
 * GetSprite works from the stored bytes.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[System.Serializable]
public class QuestionData {

    public int id;
    public string unique_id;
    public int? app_assessment_item_id;
    public string question_title;
    public string question_type;
    public string question_body;
    public string rationale;
    public string stimulus;
    public string threed_stimulas;
    public int points_award;
    public int status;
    public string stimulus_type;
    public string stimulus_url;
    public string threedstimulus_url;
    public string fill_in_the_blank_input;
    public QuestionOptionData[] answers;
    public QuestionSceneData app_assessment_item;

    public string question_body_text;

    /// <summary>
    /// This checks the stimulus string, not stimulusBytes, so it can be true before any file bytes
    /// are attached.
    /// </summary>
    public bool HasStimulus {
        get {
            return !string.IsNullOrEmpty(stimulus);
        }
    }

    public bool IsAppQuestion {
        get {
            // This is the same literal that QuizFileData.SegregateQuestions uses to choose
            // AppQuestionData.
            return question_type == "Anatomy 3D";
        }
    }

    public byte[] stimulusBytes;

    protected List<QuestionOptionData> _selectedAnswers = new List<QuestionOptionData>();

    public QuestionData() {
        _selectedAnswers = new List<QuestionOptionData>();
    }
    /// <summary>
    /// Each field is copied by assignment, so the answers array, the scene data and stimulusBytes
    /// are shared with the source rather than duplicated. Only the selected-answer list starts
    /// fresh.
    /// </summary>
    public QuestionData(QuestionData questionData) {
        id = questionData.id;
        unique_id = questionData.unique_id;
        app_assessment_item_id = questionData.app_assessment_item_id;
        question_title = questionData.question_title;
        question_type = questionData.question_type;
        question_body = questionData.question_body;
        rationale = questionData.rationale;
        stimulus = questionData.stimulus;
        threed_stimulas = questionData.threed_stimulas;
        points_award = questionData.points_award;
        status = questionData.status;
        stimulus_url = questionData.stimulus_url;
        stimulus_type = questionData.stimulus_type;
        threedstimulus_url = questionData.threedstimulus_url;
        fill_in_the_blank_input = questionData.fill_in_the_blank_input;
        answers = questionData.answers;
        app_assessment_item = questionData.app_assessment_item;
        question_body_text = questionData.question_body_text;
        stimulusBytes = questionData.stimulusBytes;
        _selectedAnswers = new List<QuestionOptionData>();
    }

    public virtual WWWForm ToWWWForm() {
        // The switch has only a default case, so every call on a base instance throws.
        switch (question_type) {
            default:
                throw new System.Exception("Invalid question type: " + question_type);
        }
    }

    public Sprite GetSprite() {
        if (stimulusBytes == null) return null;

        // Create a texture. Texture size does not matter, since
        // LoadImage will replace with with incoming image size.
        Texture2D tex = new Texture2D(64, 64);
        tex.LoadImage(stimulusBytes);

        // Vector2.one/2 puts the pivot at the sprite centre, (0.5, 0.5).
        return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one/2);
    }


    public override string ToString() {
        return "Name: " + question_title + ", Type: " + question_type + ", Body: " + question_body;
    }

    public virtual void ExtractWWWFormData(out List<string> answersKeys, out List<string> answersValues) {
        answersKeys = new List<string>();
        answersValues = new List<string>();
        switch (question_type) {
            default:
                throw new System.Exception("Invalid question type: " + question_type);
        }
    }

    public string PrintFormData() {
        List<string> keys;
        List<string> values;
        // This dispatches to the subclass override, so a base instance throws here. Keys and
        // values are read as parallel lists, indexed up to keys.Count.
        ExtractWWWFormData(out keys, out values);
        var sb = new StringBuilder();
        sb.Append("Form:\n");
        for (int i = 0; i < keys.Count; ++i) {
            sb.Append(keys[i]);
            sb.Append(";");
            sb.Append(values[i]);
            sb.Append("\n");
        }
        Tester.Log(sb.ToString(), "white");
        return sb.ToString();
    }
}
