using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Quiz
{
    // The Examverse module from the lobby, run through host/ as a guest. The exam list is asked for by the
    // user's email, which a guest has not: the service has no list for them and the module shows its no-connection label.
    public class ExamverseTests
    {
        [Fact]
        public async Task ExamverseOpensFromTheLobbyAndClosesBackToIt()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start("frames 400", "click LS26", "frames 300", "call LobbyManager.OpenExamVerse", "frames 300", "ui",
                "click MM0272", "frames 300", "ui");

            string exams = HostRun.Screen(output, 0);
            Assert.Contains("== ExamverseCanvas(Clone)", exams);
            Assert.Contains("toggle \"MM0517\" on", exams);
            Assert.Contains("\"MM0526\"", exams);
            Assert.Contains("button \"MM0525\"", exams);
            string lobby = HostRun.Screen(output);
            Assert.Contains("== LobbyCanvasPC(Clone)", lobby);
            Assert.DoesNotContain("Examverse", lobby);
        }
    }
}
