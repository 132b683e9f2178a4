/*
 * Checks a first start: with services running it reaches a login screen with LS01 and LS02 empty,
 * without them it shows the MM0520 dialogue, and the guest login through LS26 opens the lobby.
 */
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Start
{
    public class StartTests
    {
        [Fact]
        public async Task StartReachesTheLoginScreen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start("frames 400", "ui"));

            Assert.Contains("== Login(Clone)", screen);
            Assert.Contains("field \"LS01\" = \"\"", screen);
            Assert.Contains("field \"LS02\" = \"\"", screen);
            Assert.Contains("button \"LS04\"", screen);
            Assert.Contains("button \"LS26\"", screen);
        }

        [Fact]
        public async Task WithoutTheServicesAFirstStartShowsTheOfflineDialogue()
        {
            // No services and no earlier start, so nothing cached exists for this first start.
            await using HostRun run = await HostRun.Create(services: false);
            string screen = HostRun.Screen(run.Start("frames 300", "ui"));

            Assert.Contains("\"MM0520\"", screen);
            Assert.Contains("button \"MM0034\"", screen);
        }

        [Fact]
        public async Task GuestLoginOpensTheLobbyWithTheGuestTiles()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start("frames 400", "click LS26", "frames 300", "ui"));

            Assert.Contains("== LobbyCanvasPC(Clone)", screen);
            // The newline after MM0419 rules out the "(not interactable)" suffix that MM0420 must
            // carry.
            Assert.Contains("button \"MM0419\"\n", screen);
            Assert.Contains("button \"MM0420\" (not interactable)", screen);
        }
    }
}
