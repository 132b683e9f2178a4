/*
 * Wraps a copied QuestionData for true/false questions, where each option carries its own status
 * string that starts empty. Both form methods key each entry by the option id instead of a
 * counter. For example, option id 42 set to "True" gives answer[42]=True.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrueFalseQuestionData : QuestionData {

    public List<TrueFalseQuestionOptionData> _possibleAnswers;

    public override WWWForm ToWWWForm() {
        var ret = new WWWForm();
        for (int i = 0; i < _possibleAnswers.Count; ++i) {
            // This adds every option, including those whose status is still empty.
            ret.AddField(string.Format("answer[{0}]", _possibleAnswers[i]._QuestionOptionData.id), _possibleAnswers[i]._OptionStatus.ToString());
        }
        return ret;
    }

    public override void ExtractWWWFormData(out List<string> answersKeys, out List<string> answersValues) {
        answersKeys = new List<string>();
        answersValues = new List<string>();
        for (int i = 0; i < _possibleAnswers.Count; ++i) {
            // Options with no status set are skipped, so the stored pairs can hold fewer entries
            // than ToWWWForm posts.
            if (_possibleAnswers[i]._OptionStatus != "") {
                answersKeys.Add(string.Format("answer[{0}]", _possibleAnswers[i]._QuestionOptionData.id));
                answersValues.Add(_possibleAnswers[i]._OptionStatus);
            }            
        }
    }

    public TrueFalseQuestionData(QuestionData questionData) : base(questionData) {
        _possibleAnswers = new List<TrueFalseQuestionOptionData>();
        foreach (QuestionOptionData questionOptionData in answers) {
            _possibleAnswers.Add(new TrueFalseQuestionOptionData(questionOptionData));
        }
    }


    public IEnumerable<TrueFalseQuestionOptionData> GetPossibleAnswers() {
        foreach (var currQuestion in _possibleAnswers) {
            yield return currQuestion;
        }
    }

    public class TrueFalseQuestionOptionData {
        public QuestionOptionData _QuestionOptionData;
        public string _OptionStatus;

        public TrueFalseQuestionOptionData(QuestionOptionData questionOptionData) {
            _QuestionOptionData = questionOptionData;
            _OptionStatus = "";
        }
        /// <summary>
        /// The status string is stored as given, with no check that it is a true or false value.
        /// </summary>
        public void SetOptionStatus(string status) {
            Tester.PrintString(status, "blue");
            _OptionStatus = status;
        }
    }
}
