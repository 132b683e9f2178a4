/*
 * Wraps a copied QuestionData for the 3D anatomy question type. It holds the chosen option id,
 * which is posted as the single "answer" field, and deserializes the stimulus bytes as XML into an
 * AnatomyQuestionData scene. Neither form method emits anything until selectedId is set to a
 * non-empty value.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using LanteMex.Anatomy;

public class AppQuestionData : QuestionData {

    private AppQuestionOptionData _possibleanswer;

    public override WWWForm ToWWWForm() {
        var ret = new WWWForm();
        if(!string.IsNullOrEmpty(_possibleanswer.selectedId))
            ret.AddField("answer", _possibleanswer.selectedId);
        return ret;
    }

    public override void ExtractWWWFormData(out List<string> answersKeys, out List<string> answersValues) {
        answersKeys = new List<string>();
        answersValues = new List<string>();
        if(!string.IsNullOrEmpty(_possibleanswer.selectedId))
        {
            answersKeys.Add("answer");
            answersValues.Add(_possibleanswer.selectedId);
            }
    }

    public AppQuestionData(QuestionData questionData) : base(questionData) {
        // ToList copies the answers array into a new list, so later changes to this list do not
        // touch the array. A null answers array makes ToList throw.
        _possibleanswer = new AppQuestionOptionData(answers.ToList());
    }

    public AppQuestionOptionData GetPossibleAnswer() {
        return _possibleanswer;
    }

    public AnatomyQuestionData GetScene() {
        if (stimulusBytes == null) return null;
        
        var serializer = new XmlSerializer(typeof(AnatomyQuestionData));      

        AnatomyQuestionData sceneData = null;

        using (Stream stream = new MemoryStream(stimulusBytes)) {
            // The as cast yields null rather than throwing when the deserialized object is not an
            // AnatomyQuestionData.
            sceneData = serializer.Deserialize(stream) as AnatomyQuestionData;
        }

        return sceneData;
    }

    public class AppQuestionOptionData {
        public List<QuestionOptionData> optionData = new List<QuestionOptionData>();
        public string selectedId = "";
        public AppQuestionOptionData(List<QuestionOptionData> data) {
            this.optionData = data;
        }
    }
}
