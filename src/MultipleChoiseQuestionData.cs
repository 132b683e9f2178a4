/*
 * Wraps a copied QuestionData whose options can be toggled on or off; it is used for both
 * multiple-choice and matching questions. Each option gets a selection flag that starts false, and
 * SetAnswerStatus changes it by position. The form methods post only the selected options' ids,
 * under consecutively numbered keys.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultipleChoiseQuestionData : QuestionData {

    private List<MultipleChoiseOptionData> _possibleAnswers = new List<MultipleChoiseOptionData>();

    public MultipleChoiseQuestionData(QuestionData questionData) : base(questionData) {
        _possibleAnswers = new List<MultipleChoiseOptionData>();
        foreach (QuestionOptionData questionOptionData in answers) {
            _possibleAnswers.Add(new MultipleChoiseOptionData(questionOptionData));
        }

    }

    /// <summary>
    /// index is a position in the answers order, not an option id, and an index out of range throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void SetAnswerStatus(bool status, int index) {
        _possibleAnswers[index]._SelectedStatus = status;

    }

    public void GetAnswers() {
        Tester.Log(id, "red");
        foreach (var singleAnswer in _selectedAnswers.OrderBy(o => o.id).ToList()) {
            Tester.Log(string.Format("answer[{0}]: {1}", singleAnswer.id, singleAnswer.answer), "orange");
        }
    }

    public override WWWForm ToWWWForm() {
        var postQueryForm = new WWWForm();
        // The counter advances only on selected options, so the keys have no gaps. If the options
        // at positions 1 and 3, with ids 11 and 15, are selected, the form gets answer[0]=11 and
        // answer[1]=15.
        int answerCounter = 0;
        foreach (MultipleChoiseOptionData currmultipleChoiseOptionData in _possibleAnswers) {
            if (currmultipleChoiseOptionData._SelectedStatus) {
                postQueryForm.AddField(string.Format("answer[{0}]", answerCounter), currmultipleChoiseOptionData._QuestionOptionData.id);
                answerCounter++;
            }
        }
        return postQueryForm;
    }

    public override void ExtractWWWFormData(out List<string> answersKeys, out List<string> answersValues) {
        answersKeys = new List<string>();
        answersValues = new List<string>();
        var answerCounter = 0;
        // This uses the same selection and numbering as ToWWWForm, so the stored pairs match what
        // would be posted.
        foreach (MultipleChoiseOptionData currmultipleChoiseOptionData in _possibleAnswers) {
            if (currmultipleChoiseOptionData._SelectedStatus) {
                answersKeys.Add(string.Format("answer[{0}]", answerCounter));
                answersValues.Add(currmultipleChoiseOptionData._QuestionOptionData.id.ToString());
                answerCounter++;
            }
        }
    }

    public IEnumerable<MultipleChoiseOptionData> GetPossibleAnswers() {
        foreach (var currQuestion in _possibleAnswers) {
            yield return currQuestion;
        }
    }

    public class MultipleChoiseOptionData {
        public QuestionOptionData _QuestionOptionData;
        public bool _SelectedStatus;

        public MultipleChoiseOptionData(QuestionOptionData questionOptionData) {
            _QuestionOptionData = questionOptionData;
            _SelectedStatus = false;
        }
    }
}
