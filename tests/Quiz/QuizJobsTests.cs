using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Quiz
{
    // The quiz, exam and question-authoring jobs, run through host/ from the start. The quiz is opened as a
    // guest with the lobby's own call; a part is picked with the part's own OnSelect, which takes the first active part of
    // the spawned regional (host/ has no 3D pointer), so hiding a part lets the next pick take the one after it. Examverse
    // asks the exam service by the e-mail on the login form, typed while the form is still up after the guest click. The
    // code waits for a reply by polling it every 100 ms of the clock, so the steps that ask a service run 2000 frames.
    public class QuizJobsTests
    {
        private static readonly string[] OpenQuiz = { "frames 400", "click LS26", "frames 300", "call LobbyManager.OpenQuiz", "frames 300" };

        private static readonly string[] OpenExamverse = { "frames 400", "click LS26", "type LS01 ana@example.org", "frames 300",
            "call LanteMex.AppManager.SetLicenceType Examverse 0 0 user", "call LobbyManager.OpenExamVerse", "frames 2000" };

        private static string[] Then(string[] open, params string[] commands) => open.Concat(commands).ToArray();

        [Fact]
        public async Task AQuestionOfTwoSelectedSystemsIsAskedOnce()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then(OpenQuiz, "click S01", "click S03", "ui", "slide QuestionsSlider 4", "click MM0151", "frames 120", "ui",
                "click MM0129", "frames 120", "ui", "click MM0129", "frames 120", "ui", "click MM0129", "frames 120", "ui"));

            Assert.Contains("slider QuestionsSlider = 0 of 0..4\n", HostRun.Screen(output, 0));
            string[] asked = Enumerable.Range(1, 4).Select(i => HostRun.Screen(output, i)).ToArray();
            foreach (string lead in new[] { "Select the bone that was broken.", "Select the flat bone the hands press on.",
                "Select a muscle that closes the jaw.", "Select the bone that is most likely fractured." })
            {
                Assert.Single(asked, screen => screen.Contains("\"" + lead + "\""));
            }
            Assert.DoesNotContain("[Exception]", output);
        }

        // The two easy bone questions (regionals 0100001 and 0100002) each have their right answer second: the first part
        // is hidden so that the right one is picked and applied, then brought back, picked and applied instead.
        [Fact]
        public async Task AChangedAnswerCountsAsTheLastOneApplied()
        {
            string[] rightThenWrong = { "call QuizSelectablePart.OnSelect", "click MM0036", "call QuizSelectablePart.OnSelect",
                "click MM0130", "frames 5", "click MM0164", "call QuizSelectablePart.OnSelect", "click MM0130", "frames 5" };
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then(OpenQuiz, new[] { "click S01", "choose MM0439", "slide QuestionsSlider 2", "click MM0151", "frames 120" }
                .Concat(rightThenWrong).Concat(new[] { "click MM0129", "frames 120" }).Concat(rightThenWrong)
                .Concat(new[] { "click MM0173", "frames 30", "click MM0176", "frames 30", "ui" }).ToArray()));

            string results = HostRun.Screen(output);
            Assert.Contains("\"Right Answers\"\n      \"0\"", results);
            Assert.Contains("\"Wrong Answers\"\n      \"2\"", results);
            Assert.DoesNotContain("[Exception]", output);
        }

        // Two parts hidden, both brought back with Back: each, picked again, shows its Hide toggle off.
        [Fact]
        public async Task PartsHiddenAndBroughtBackReadShown()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then(OpenQuiz, "click S01", "choose MM0439", "slide QuestionsSlider 1", "click MM0151", "frames 120",
                "call QuizSelectablePart.OnSelect", "click MM0036", "call QuizSelectablePart.OnSelect", "click MM0036",
                "click MM0164", "click MM0164", "call QuizSelectablePart.OnSelect", "ui", "click MM0036", "call QuizSelectablePart.OnSelect", "ui"));

            Assert.Contains("toggle \"MM0036\" off", HostRun.Screen(output, 0));
            Assert.Contains("toggle \"MM0036\" off", HostRun.Screen(output, 1));
            Assert.DoesNotContain("[Exception]", output);
        }

        // The practice quiz, downloaded, then started: its last question is a matching one (Q-1004); Previous wraps from the
        // first question to it.
        [Fact]
        public async Task AMatchingExamQuestionShowsItsOptionsToChooseFrom()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Then(OpenExamverse, "click MM0496", "frames 2000", "click MM0151", "frames 2000",
                "click MM0497", "frames 120", "click B.  Radial nerve", "ui"));

            string question = HostRun.Screen(output);
            Assert.Contains("\"4/4\"", question);
            Assert.Contains("toggle \"A.  Axillary nerve\" off", question);
            Assert.Contains("toggle \"B.  Radial nerve\" on", question);
            Assert.Contains("toggle \"E.  Musculocutaneous nerve\" off", question);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task DownloadedExamsAreListedOfflineUnderTheirOwnTabs()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string online = run.Start(Then(OpenExamverse, "click MM0496", "frames 2000", "click MM0399", "frames 30", "click MM0496", "frames 2000"));
            await run.StopServices();
            string offline = run.Start("frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Examverse 0 0 user",
                "call LobbyManager.OpenExamVerse", "frames 2000", "ui", "click MM0399", "frames 30", "ui");

            string practice = HostRun.Screen(offline, 0), assessments = HostRun.Screen(offline, 1);
            Assert.Contains("\"MM0526\"", practice);
            Assert.Contains("\"Upper limb: practice\"", practice);
            Assert.DoesNotContain("Upper limb: assessment", practice);
            Assert.Contains("\"Upper limb: assessment\"", assessments);
            Assert.DoesNotContain("Upper limb: practice", assessments);
            Assert.DoesNotContain("[Exception]", online + offline);
        }

        // An admin writes two questions on the anatomy model, two possible answers each, then modifies the first and saves it.
        [Fact]
        public async Task AuthoredQuestionsKeepTheirAnswersAlsoWhenModified()
        {
            static string[] Author(string name, string first, string second) => new[] { "click Scenes", "frames 30", "click MM0451", "frames 10",
                "type \"\" " + name, "click MM0294", "frames 60", "click " + first, "frames 60", "click MM0453", "frames 10",
                "click " + second, "frames 60", "click MM0453", "frames 10", "ui", "click MM0173", "frames 60" };
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(new[] { "frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 0 0 admin",
                "click MM0419", "frames 600", "type MM0055 N010000", "frames 5" }
                .Concat(Author("Q1", "N01000003", "N01000001")).Concat(Author("Q2", "N01000002", "N01000004"))
                .Concat(new[] { "click Scenes", "frames 30", "click I0045", "frames 120", "ui", "click MM0173", "frames 60" }).ToArray());

            Assert.Matches("\"Q1\"\n.*\n    \"N01000003\"\n.*I0116.*\n    \"N01000001\"\n.*I0116", HostRun.Screen(output, 0));
            Assert.Matches("\"Q2\"\n.*\n    \"N01000002\"\n.*I0116.*\n    \"N01000004\"\n.*I0116", HostRun.Screen(output, 1));
            Assert.Matches("\"Q1\"\n.*\n    \"N01000003\"\n.*I0116.*\n    \"N01000001\"\n.*I0116", HostRun.Screen(output, 2));
            string Answers(string name) => string.Join(" ", Regex.Matches(
                File.ReadAllText(Path.Combine(run.DataDir, "persistent", "User", "QuestionAnatomy", name)), "<_PossibleAnswers>(.*)</_PossibleAnswers>")
                .Select(m => m.Groups[1].Value));
            Assert.Equal("N01000003 N01000001", Answers("Q1"));
            Assert.Equal("N01000002 N01000004", Answers("Q2"));
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
