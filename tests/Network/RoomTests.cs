/*
 * Each test starts a host run with its services, feeds it a scripted list of commands and checks
 * either the printed screen text or the echoed results of calls. Premium appends a test's own
 * commands after the CreateAsAna script and passes the combined list to UltrasoundTests.After, so
 * those commands run once the room has been made. The licence test instead starts straight from
 * the lobby.
 */
using System.Linq;
using System.Threading.Tasks;
using Program.Tests.Ultrasound;
using Xunit;

namespace Program.Tests.Network
{
    // Multi-user rooms from the ultrasound module's network panel, on the Photon stand-in.
    public class RoomTests
    {
        // The network toggle opens the room list; #16 is its profile button (I0000), #17 the profile panel's close button.
        static readonly string[] CreateAsAna =
        {
            "click Network", "frames 10", "click #16", "frames 10", "type \"Enter Name\" Ana", "click #17", "frames 10",
            "click +", "frames 10", "type \"Type Room name\" Liver scan", "click MM0108", "frames 30",
        };

        /// <summary>
        /// The commands are appended after CreateAsAna, so they see a room called Liver scan made
        /// under the profile name Ana.
        /// </summary>
        static string[] Premium(params string[] commands) => UltrasoundTests.After(CreateAsAna.Concat(commands).ToArray());

        // The room list refreshes every two seconds (NetworkManager.RefreshRoomInfo); here the code's own refresh runs
        // right after the create, while the creator is still in the lobby.
        [Fact]
        public async Task ACreatedRoomIsListedWithItsTitleAndModule()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // No profile name is typed here, so the host appears under a default name that matches
            // User\d+. One frame after the refresh call is enough for the list to be drawn.
            string screen = HostRun.Screen(run.Start(UltrasoundTests.After("click Network", "frames 10", "click +", "frames 10",
                "type \"Type Room name\" Liver scan", "click MM0108", "call NetworkUIManager.RunRoomsRefresh", "frames 1", "ui")));

            // (.|\n)* spans the lines after NetworkPanel:, so the title, host, module and 0/11
            // text must each appear in that order on consecutive indented lines.
            Assert.Matches(@"NetworkPanel:(.|\n)*""Liver scan""\n\s*""User\d+""\n\s*""Ultrasound""\n\s*""0/11""", screen);
        }

        [Fact]
        public async Task ACreatedRoomShowsItsTitleAndItsHostByTheProfileName()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(Premium("ui")));

            // The title has to be the first entry under the panel's Header, at exactly this
            // indentation.
            Assert.Contains("NetworkInfoPanel:\n    Header:\n      \"Liver scan\"", screen);
            Assert.Contains("\"Ana (You)\"", screen);
            // While the player is in a room, the network toggle stays on but cannot be clicked.
            Assert.Contains("toggle \"Network\" on (not interactable)", screen);
        }

        [Fact]
        public async Task AChatMessageComesBackToTheRoom()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(Premium("type \"Enter Message\" hello all", "click MM0137", "frames 5", "ui")));

            // The sender's name comes back wrapped in a colour tag before the message text.
            Assert.Contains("\"<COLOR=BLUE>Ana:</color> hello all\"\n    [", screen);
            // The input field is emptied once the message is sent.
            Assert.Contains("field \"Enter Message\" = \"\"", screen);
        }

        [Fact]
        public async Task LeaveRoomTakesThePlayerOutOfTheRoom()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The output echoes each call as "> call …" followed by its result as "= …". The same
            // check before and after LeaveRoom therefore yields two distinct lines.
            string output = run.Start(Premium("call NetworkManager.CheckIfRoom", "call NetworkManager.LeaveRoom", "frames 5",
                "call NetworkManager.CheckIfRoom"));

            Assert.Contains("> call NetworkManager.CheckIfRoom\n= True\n", output);
            Assert.Contains("> call NetworkManager.CheckIfRoom\n= False\n", output);
        }

        [Fact]
        public async Task WithoutTheCreateRoomFunctionTheGuestGetsTheLicenceDialogue()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // This run skips UltrasoundTests.After and opens the module as a guest from the
            // lobby's own call, with no room functions granted.
            string screen = HostRun.Screen(run.Start("frames 400", "click LS26", "frames 300", "call LobbyManager.OpenUltrasound", "frames 300",
                "click Network", "frames 10", "click +", "frames 10", "ui"));

            Assert.Contains("Dialogue:\n    \"MM0524\"", screen);
            // The dialogue is shown in place of the create panel, not on top of it.
            Assert.DoesNotContain("CreateRoomPanel:", screen);
        }
    }
}
