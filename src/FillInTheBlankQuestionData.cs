/*
 * Wraps a copied QuestionData for typed-in answers, keeping the text set through SetAnswer and
 * posting it under the single key "answer".
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class FillInTheBlankQuestionData : QuestionData {

    private FillInTheBlankOptionData _possibleanswer;

    public override WWWForm ToWWWForm() {
        var ret = new WWWForm();
        // Unlike the app question type, the field is added even while the answer is still the
        // default empty string, so an unanswered question posts "answer" with no text.
        ret.AddField("answer", _possibleanswer.answer);
        return ret;
    }

    public override void ExtractWWWFormData(out List<string> answersKeys, out List<string> answersValues) {
        answersKeys = new List<string>();
        answersValues = new List<string>();
        answersKeys.Add("answer");
        answersValues.Add(_possibleanswer.answer);
    }

    public FillInTheBlankQuestionData(QuestionData questionData) : base(questionData) {
        _possibleanswer = new FillInTheBlankOptionData(answers.ToList());
    }

    public void SetAnswer(string answer) {
        _possibleanswer.answer = answer;
    }

    public class FillInTheBlankOptionData {
        public List<QuestionOptionData> optionData = new List<QuestionOptionData>();
        public string answer = "";
        public FillInTheBlankOptionData(List<QuestionOptionData> data) {
            this.optionData = data;
        }
    }
}
