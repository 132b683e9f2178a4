/*
 * Each test starts from OpenQuiz and then scripts choices of body systems (S01, S03), a
 * difficulty, a question count on the slider and the start, followed by answers, submission and
 * review. HostRun.Screen with an index reads that numbered ui dump counted from 0, and the form
 * without an index is used for the final one. Results are checked both on screen and in the
 * QuizHistory file the module writes under the run's data directory. The run's frame counts leave
 * time for loading, for the 120 frames a started quiz gets, and for the timer to run out.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Quiz
{
    // The quiz module from the lobby and its jobs, run through host/ as a guest. The lobby's quiz
    // tile is not interactable, so the module is opened with the lobby's own call.
    public class QuizTests
    {
        /// <summary>
        /// The 400- and 300-frame waits let the lobby, then the module, load before the next step
        /// runs.
        /// </summary>
        private static readonly string[] OpenQuiz = { "frames 400", "click LS26", "frames 300", "call LobbyManager.OpenQuiz", "frames 300" };

        /// <summary>
        /// Then puts a test's own steps after the opening sequence.
        /// </summary>
        private static string[] Then(params string[] commands) => OpenQuiz.Concat(commands).ToArray();

        [Fact]
        public async Task TheQuizOpensFromTheLobbyAndClosesBackToIt()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then("ui", "click MM0272", "frames 300", "ui"));

            string quiz = HostRun.Screen(output, 0);
            Assert.Contains("== QuizModule(Clone)", quiz);
            Assert.Contains("toggle \"S01\" off", quiz);
            // Before any system is chosen, the slider's range is 0..1 and it cannot be moved.
            Assert.Contains("slider QuestionsSlider = 0 of 0..1 (not interactable)", quiz);
            string lobby = HostRun.Screen(output);
            Assert.Contains("== LobbyCanvasPC(Clone)", lobby);
            Assert.DoesNotContain("QuizModule", lobby);
        }

        [Fact]
        public async Task SystemsAndDifficultySetHowManyQuestionsCanBeAsked()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then("click S01", "ui", "choose MM0439", "ui", "choose MM0440", "ui"));

            // S01 alone allows up to 3 questions; MM0439 narrows this to 2, and MM0440 to 1, as
            // the three dumps show in turn.
            Assert.Contains("slider QuestionsSlider = 0 of 0..3\n", HostRun.Screen(output, 0));
            Assert.Contains("slider QuestionsSlider = 0 of 0..2\n", HostRun.Screen(output, 1));
            Assert.Contains("slider QuestionsSlider = 0 of 0..1\n", HostRun.Screen(output, 2));
        }

        [Fact]
        public async Task ASubmittedQuizShowsItsResultsAndEachIsAddedToTheHistory()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Two quizzes run back to back with no answer given. The first has two questions on
            // S01; after clicking MM0182, a second with one question on S03 is started.
            string output = run.Start(Then("click S01", "slide QuestionsSlider 2", "click MM0151", "frames 120", "ui",
                "click MM0173", "frames 30", "click MM0176", "frames 30", "ui",
                "click MM0182", "frames 30", "click S03", "slide QuestionsSlider 1", "click MM0151", "frames 120",
                "click MM0173", "frames 30", "click MM0176", "frames 30"));

            string question = HostRun.Screen(output, 0);
            // The first dump shows question 1 of 2.
            Assert.Contains("\"MM0152 1/2\"", question);
            // The regex counts buttons whose labels are not MM keys and that cannot be clicked
            // yet; there must be exactly five.
            Assert.Equal(5, Regex.Matches(question, "button \"(?!MM)[^\"]+\" \\(not interactable\\)").Count);
            string results = HostRun.Screen(output, 1);
            Assert.Contains("button \"Question 2\"", results);
            // Both unanswered questions count as wrong.
            Assert.Contains("\"Wrong Answers\"\n      \"2\"", results);
            string history = File.ReadAllText(Path.Combine(run.DataDir, "persistent", "User", "QuizHistory"));
            // Each submitted quiz adds its own record, so the two scoreless quizzes give two
            // entries with a score of 0.
            Assert.Equal(2, Regex.Matches(history, "<_Score>0</_Score>").Count);
        }

        // The part is picked with the part's own OnSelect, as the pointer's tap on the model does (host/ has no 3D pointer):
        // it takes the first spawned part of the question's regional, here the sternum, the right answer.
        [Fact]
        public async Task AnAnswerAppliedOnTheModelIsCountedRight()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // MM0440 leaves one question, whose first spawned part is its right answer, so
            // OnSelect followed by MM0130 answers it correctly.
            string output = run.Start(Then("click S01", "choose MM0440", "slide QuestionsSlider 1", "click MM0151", "frames 120",
                "call QuizSelectablePart.OnSelect", "click MM0130", "frames 5", "ui", "click MM0173", "frames 30", "click MM0176", "frames 30", "ui"));

            Assert.Contains("\"MM0174\"", HostRun.Screen(output, 0));
            Assert.Contains("\"Right Answers\"\n      \"1\"", HostRun.Screen(output, 1));
            // The saved history records the score of 1.
            Assert.Contains("<_Score>1</_Score>", File.ReadAllText(Path.Combine(run.DataDir, "persistent", "User", "QuizHistory")));
        }

        [Fact]
        public async Task AResultRowReopensItsQuestionWithTheRationale()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The unanswered S03 question is submitted, and its "Question 1" row on the results
            // screen is then clicked.
            string output = run.Start(Then("click S03", "choose MM0441", "slide QuestionsSlider 1", "click MM0151", "frames 120",
                "click MM0173", "frames 30", "click MM0176", "frames 30", "click Question 1", "frames 120", "ui"));

            string review = HostRun.Screen(output);
            Assert.Contains("\"Temporalis and masseter both elevate the mandible.\"", review);
            Assert.Contains("button \"MM0134\"", review);
            // The review screen shows MM0134 and no MM0130 button, so the answer cannot be applied
            // again.
            Assert.DoesNotContain("button \"MM0130\"", review);
        }

        [Fact]
        public async Task WhenTheChosenTimeRunsOutTheResultsOpen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // 3700 frames pass with no answer, so the chosen time runs out and the results open on
            // their own.
            string output = run.Start(Then("click S03", "slide QuestionsSlider 1", "click MM0151", "frames 3700", "ui"));

            string results = HostRun.Screen(output);
            Assert.Contains("button \"Question 1\"", results);
            // The Timer field on the results screen reads 01.
            Assert.Contains("\"Timer\"\n      \"01\"", results);
        }
    }
}
