/*
 * Three in-process checks run without a host run. First, the shipped English.xml loads through
 * QuizXml, and every correct part ID of each question is found in that question's regional file.
 * Second, CurrentAnswerInfo.ApplyAnswer re-judges correctness on every call. Third, JSON question
 * data is split into typed questions by SegregateQuestions, and each type's ToWWWForm body is
 * decoded by Form and compared as text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using QuizXml;
using UnityEngine;
using Xunit;

namespace Program.Tests.Quiz
{
    // The rules the quiz and exam jobs rest on, in process: the quiz XML as shipped, the quiz's answer check, and the
    // answer form each exam question type posts for the exam service to score.
    public class QuizRulesTests : PlayerTest
    {
        [Fact]
        public void TheShippedQuizXmlReadsWithItsOptionsAlignedAndAnswerableOnItsRegional()
        {
            // global:: names the class QuizXml inside namespace QuizXml without the namespace name
            // getting in the way.
            global::QuizXml.QuizXml quiz = new global::QuizXml.QuizXml();
            quiz.LoadQuestionsXml(File.ReadAllText(Path.Combine(HostRun.AssetsDir, "Resources", "English.xml")));
            List<XmlQuestion> questions = quiz.Questions.ToList();

            Assert.Equal(4, questions.Count);
            // Each question carries five part options and five text options, so index i of one
            // list belongs to index i of the other.
            Assert.All(questions, q => Assert.Equal(new[] { 5, 5 }, new[] { q.Distractors.Count, q.TextDistractors.Count }));
            // An unused fifth option stays as an empty string in both lists, which keeps them the
            // same length.
            Assert.Equal(new[] { "", "" }, new[] { questions[1].Distractors[4], questions[1].TextDistractors[4] });
            Assert.Equal(new[] { "N03000000", "N01000000" }, questions[3].BodySystemIDs);
            foreach (XmlQuestion q in questions)
            {
                string regional = File.ReadAllText(Path.Combine(HostRun.AssetsDir, "Regional", q.RegionalID + ".xml"));
                // DistractorCorrect may hold several IDs separated by commas. Each one must appear
                // in the regional file as "<string>id,", so every right answer exists on the model
                // that question loads.
                Assert.All(q.DistractorCorrect.Split(','), id => Assert.Contains("<string>" + id + ",", regional));
            }
        }

        [Fact]
        public void AnAnswerIsRightWhenItIsTheCorrectPartOrOneOfTheCorrectParts()
        {
            CurrentAnswerInfo single = new CurrentAnswerInfo { _Question = new XmlQuestion { DistractorCorrect = "N01000002" } };
            // The result follows the most recent ApplyAnswer: a wrong answer followed by the right
            // one ends as right.
            single.ApplyAnswer("N01000001");
            Assert.False(single._AnswerIsCorrect);
            single.ApplyAnswer("N01000002");
            Assert.True(single._AnswerIsCorrect);

            // With a comma list, any one of the listed IDs counts as right, and _AnswerId holds
            // the last one applied.
            CurrentAnswerInfo several = new CurrentAnswerInfo { _Question = new XmlQuestion { DistractorCorrect = "N03000001,N03000002" } };
            several.ApplyAnswer("N01000002");
            Assert.False(several._AnswerIsCorrect);
            several.ApplyAnswer("N03000002");
            Assert.True(several._AnswerIsCorrect);
            Assert.Equal("N03000002", several._AnswerId);
        }

        /// <summary>
        /// Decoding the UTF-8, URL-encoded body lets the bracketed keys be compared exactly as
        /// written.
        /// </summary>
        private static string Form(QuestionData question) => WebUtility.UrlDecode(Encoding.UTF8.GetString(question.ToWWWForm().data));

        [Fact]
        public void EachExamQuestionTypePostsItsAnswersInItsOwnForm()
        {
            QuizFileData file = JsonUtility.FromJson<QuizFileData>(
                "{\"_QuestionDataArray\":[{\"id\":1,\"question_type\":\"Matching (EMQ)\",\"answers\":[{\"id\":11},{\"id\":12},{\"id\":13}]}," +
                "{\"id\":2,\"question_type\":\"True/False (T/F)\",\"answers\":[{\"id\":21},{\"id\":22},{\"id\":23}]}," +
                "{\"id\":3,\"question_type\":\"Anatomy 3D\",\"answers\":[]},{\"id\":4,\"question_type\":\"Essay\",\"answers\":[]}]}");
            List<QuestionData> questions = file.SegregateQuestions();

            MultipleChoiseQuestionData choice = Assert.IsType<MultipleChoiseQuestionData>(questions[0]);
            // Options are set in the order index 2, then index 0. The form still lists them in
            // option order, renumbered from 0: answer[0]=11&answer[1]=13.
            choice.SetAnswerStatus(true, 2);
            choice.SetAnswerStatus(true, 0);
            Assert.Equal("answer[0]=11&answer[1]=13", Form(choice));
            TrueFalseQuestionData statements = Assert.IsType<TrueFalseQuestionData>(questions[1]);
            statements._possibleAnswers[0].SetOptionStatus("1");
            statements._possibleAnswers[1].SetOptionStatus("0");
            // True/false answers are keyed by answer id. An unset statement (23) is still posted,
            // with an empty value.
            Assert.Equal("answer[21]=1&answer[22]=0&answer[23]=", Form(statements));
            AppQuestionData model = Assert.IsType<AppQuestionData>(questions[2]);
            // A 3D question posts an empty body until a part is selected, and then posts
            // answer=<selected id>.
            Assert.Equal("", Form(model));
            model.GetPossibleAnswer().selectedId = "N01000002";
            Assert.Equal("answer=N01000002", Form(model));
            // An Essay question falls back to the base QuestionData, and its ToWWWForm throws an
            // exception whose message names the type.
            Assert.Contains("Essay", Assert.Throws<System.Exception>(() => Assert.IsType<QuestionData>(questions[3]).ToWWWForm()).Message);
        }
    }
}
