using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuizXml
{
    /// <summary>
    /// The quiz questions of one language, read from the quiz XML: a root element Questions holding one Question
    /// element per question, whose child elements are named as the fields of XmlQuestion (lists hold ID or Text items).
    /// </summary>
    public class QuizXml
    {
        public IEnumerable<XmlQuestion> Questions { get; private set; } = new List<XmlQuestion>();

        public void LoadQuestionsXml(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<XmlQuestion>), new XmlRootAttribute("Questions"));
            using (StringReader reader = new StringReader(xml))
            {
                Questions = (List<XmlQuestion>)serializer.Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// One question. Distractors holds the part ids of the five options and TextDistractors their texts, aligned by
    /// index (an empty text is an unused slot). DistractorCorrect is the correct part id, or several separated by commas.
    /// </summary>
    [XmlType("Question")]
    public class XmlQuestion
    {
        public string RegionalID;
        public string Difficulty;
        [XmlArrayItem("ID")] public List<string> BodySystemIDs = new List<string>();
        public string QuestionStem;
        public string QuestionLead;
        [XmlArrayItem("ID")] public List<string> Distractors = new List<string>();
        [XmlArrayItem("Text")] public List<string> TextDistractors = new List<string>();
        public string DistractorCorrect;
        public string TextDistractorCorrect;
        public string Rationale;
    }
}
