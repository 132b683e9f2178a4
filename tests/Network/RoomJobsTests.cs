using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Program.Tests.Ultrasound;
using Xunit;

namespace Program.Tests.Network
{
    // Rooms with other players. The Photon stand-in runs this one client; the test plays the others: their rooms and
    // joins through the stand-in's StandInOtherClient* calls, their messages given to NetworkManager.NetValuesTransfer
    // as the network would, and what this client sends them read from the stand-in's "[Photon] ... to #2 'Dan'" lines.
    public class RoomJobsTests
    {
        static readonly string[] Licensed = { "frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 1 0 user" };

        // The anatomy's Network toggle starts non-interactable; leaving the diagram enables it.
        static readonly string[] Anatomy = Licensed.Concat(new[] { "call LobbyManager.OpenAnatomy", "frames 600", "click Diagram", "frames 100", "click Systems", "frames 100" }).ToArray();

        static readonly string[] Dicom = Licensed.Concat(new[] { "call LobbyManager.OpenDICOM", "frames 300" }).ToArray();

        // Another player's room, as its program creates it (RoomModule: 3 anatomy, 4 DICOM).
        static string OtherRoom(string host, string title, int module) =>
            $"call PhotonNetwork.StandInOtherClientCreatesRoom {host} 11 RoomTitle=\"{title}\" RoomHostName=\"{host}\" RoomHostNameId=\"{host}\" " +
            $"RoomPassword=\"\" RoomVR=\"False\" RoomModule=\"{module}\" MicIsOn=false ClientWithPrivileges=false";

        const string DanJoins = "call PhotonNetwork.StandInOtherClientJoins Dan MicIsOn=true ClientWithPrivileges=false";

        static readonly string[] CreateLiver = { "click +", "frames 10", "type \"Type Room name\" Liver", "click MM0108", "frames 30" };

        static readonly string[] TwoMessages = { "type \"Enter Message\" hello", "click MM0137", "frames 5", "type \"Enter Message\" again", "click MM0137", "frames 5" };

        // Two rooms listed, then as a participant in Bob's: the host and this player listed, two chat messages, and the
        // host's privileges (6000) unlock the functions a participant is locked out of.
        static string[] AsParticipant(string[] open, int module) => open.Concat(new[]
        {
            OtherRoom("Bob", "Heart", module), OtherRoom("Eve", "Lungs", module), "click Network", "frames 130", "ui",
            "click MM0094", "frames 30", "ui",
        }).Concat(TwoMessages).Concat(new[] { "ui", "call NetworkManager.NetValuesTransfer 6000 Order=1", "frames 5", "ui" }).ToArray();

        static void AssertParticipant(string output, string[] functions)
        {
            Assert.Matches("\"Heart\"\n\\s*\"Bob\"\n(.|\n)*\"Lungs\"\n\\s*\"Eve\"", HostRun.Screen(output, 0));
            string joined = HostRun.Screen(output, 1), chat = HostRun.Screen(output, 2), privileged = HostRun.Screen(output, 3);
            Assert.Matches("\"Bob\"(.|\n)*\"User\\d+ \\(You\\)\"", joined);
            Assert.Matches(":</color> hello\"\n\\s*\"<COLOR=BLUE>User\\d+:</color> again\"", chat);
            foreach (string function in functions)
            {
                Assert.Contains($"toggle \"{function}\" off (not interactable)", joined);
                Assert.Matches($"toggle \"{function}\" (on|off)\n", privileged);
            }
            Assert.DoesNotContain("[Exception]", output);
        }

        // As the host: the joiner's row offers the host's mic and privilege toggles (the mic on, in the row after this
        // player's own); switching them sends the joiner "mic off" (6800) and privileges (6000). The toggles' ui numbers
        // are read from a first start that stops at the row.
        static string HostMutesAndGivesPrivileges(HostRun run, string[] open)
        {
            string[] commands = open.Concat(new[] { "click Network", "frames 10" }).Concat(CreateLiver).Concat(new[] { DanJoins, "frames 30", "ui" }).ToArray();
            Match row = Regex.Match(HostRun.Screen(run.Start(commands)), @"\[(\d+)\] toggle \(icon I0091\) on\n\s*\[(\d+)\] toggle \(icon I0077\) off");
            Assert.True(row.Success, "no row with the host's toggles for the joiner");
            return run.Start(commands.Concat(new[] { "click #" + row.Groups[1].Value, "click #" + row.Groups[2].Value, "frames 5" }).ToArray());
        }

        static void AssertHost(string output)
        {
            Assert.Matches(@"\[Photon\] NetValuesTransfer to #2 'Dan': 6800, \{Status=False", output);
            Assert.Matches(@"\[Photon\] NetValuesTransfer to #2 'Dan': 6000, \{Order=", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task InAnatomyTwoRoomsAreListedAndAParticipantChatsAndIsGivenPrivileges()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(AsParticipant(Anatomy, 3));

            AssertParticipant(output, new[] { "Systems", "Diagram", "Tools", "Views" });
            Assert.Contains("button \"Reset\" (not interactable)", HostRun.Screen(output, 1));
            Assert.Contains("button \"Reset\"\n", HostRun.Screen(output, 3));
        }

        [Fact]
        public async Task InAnatomyTheHostMutesAParticipantAndGivesItPrivileges()
        {
            await using HostRun run = await HostRun.Create(services: true);
            AssertHost(HostMutesAndGivesPrivileges(run, Anatomy));
        }

        [Fact]
        public async Task InDicomTwoRoomsAreListedAndAParticipantChatsAndIsGivenPrivileges()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(AsParticipant(Dicom, 4));

            AssertParticipant(output, new[] { "Library", "Colorize", "Slicing", "Views" });
        }

        [Fact]
        public async Task InDicomTheHostMutesAParticipantAndGivesItPrivileges()
        {
            await using HostRun run = await HostRun.Create(services: true);
            AssertHost(HostMutesAndGivesPrivileges(run, Dicom));
        }

        // The room info panel's "-" (#info) and the chat panel's (#chat): each hides its panel's body and leaves its header
        // and "-" shown (the header's group ignores the panel's), and a second click brings the body back.
        [Theory]
        [InlineData("anatomy", 30, 33)]
        [InlineData("dicom", 15, 18)]
        public async Task TheRoomAndChatPanelsMinimiseToTheirHeadersAndRestore(string module, int info, int chat)
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start((module == "anatomy" ? Anatomy : Dicom).Concat(new[] { "click Network", "frames 10" }).Concat(CreateLiver)
                .Concat(new[] { "type \"Enter Message\" hello", "click MM0137", "frames 5", $"click #{info}", "frames 30", "ui", $"click #{info}",
                    "frames 30", $"click #{chat}", "frames 30", "ui", $"click #{chat}", "frames 30", "ui" }).ToArray());

            string infoMinimised = HostRun.Screen(output, 0), chatMinimised = HostRun.Screen(output, 1), restored = HostRun.Screen(output, 2);
            Assert.Matches($"\"Liver\"\n\\s*\\[{info}\\] toggle \"-\" on\n", infoMinimised);
            Assert.DoesNotContain("(You)", infoMinimised);
            Assert.Matches($"\"MM0136\"\n\\s*\\[{chat}\\] toggle \"-\" on\n", chatMinimised);
            Assert.DoesNotContain(":</color> hello", chatMinimised);
            Assert.Contains("(You)", chatMinimised);
            Assert.Matches($"toggle \"-\" off\n(.|\n)*\"User\\d+ \\(You\\)\"(.|\n)*\\[{chat}\\] toggle \"-\" off\n(.|\n)*:</color> hello", restored);
            Assert.DoesNotContain("[Exception]", output);
        }

        // #12 is the exit button (I0092); MM0176 confirms. The second create happens in a reopened module.
        [Fact]
        public async Task UltrasoundExitLeavesTheRoomAndANewRoomCanBeCreated()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(UltrasoundTests.After(new[] { "click Network", "frames 10" }.Concat(CreateLiver).Concat(new[]
            {
                "call NetworkManager.CheckIfRoom", "click #12", "frames 10", "click MM0176", "frames 300", "call NetworkManager.CheckIfRoom",
                "call LobbyManager.OpenUltrasound", "frames 300", "click Network", "frames 10", "click +", "frames 10",
                "type \"Type Room name\" Kidney", "click MM0108", "frames 30", "ui",
            }).ToArray()));

            Assert.Contains("> call NetworkManager.CheckIfRoom\n= True\n", output);
            Assert.Contains("> call NetworkManager.CheckIfRoom\n= False\n", output);
            Assert.Contains("NetworkInfoPanel:\n    Header:\n      \"Kidney\"", HostRun.Screen(output));
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM0105 makes the room private; without a password the create is refused.
        [Fact]
        public async Task ARefusedCreateCanBeRetried()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(UltrasoundTests.After("click Network", "frames 10", "click +", "frames 10", "click MM0105",
                "type \"Type Room name\" Liver", "click MM0108", "frames 30", "ui", "click +", "frames 10", "type \"Enter password\" pw",
                "click MM0108", "frames 30", "ui"));

            string refused = HostRun.Screen(output, 0);
            Assert.Contains("[14] button \"+\"\n", refused);
            Assert.DoesNotContain("CreateRoomPanel:", refused);
            Assert.Contains("NetworkInfoPanel:\n    Header:\n      \"Liver\"", HostRun.Screen(output, 1));
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM0010 opens the drawing tools: #17 widens the line by one step (width 20 -> 30, shown as 3), #20 is a colour.
        // Then the other player's colour and width (50) arrive, and the next step goes on from 50.
        [Fact]
        public async Task ColourAndWidthReachTheOtherPlayerInUltrasound()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(UltrasoundTests.After(new[] { "click Network", "frames 10" }.Concat(CreateLiver).Concat(new[]
            {
                DanJoins, "frames 10", "click MM0010", "frames 10", "click #17", "click #20", "frames 5",
                "call NetworkManager.NetValuesTransfer 3300 value=(1,0,0) Order=50", "call NetworkManager.NetValuesTransfer 3200 value=50.0 Order=51",
                "click #17", "ui",
            }).ToArray()));

            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 3200, {value=30, Order=", output);
            Assert.Matches(@"\[Photon\] NetValuesTransfer to #2 'Dan': 3300, \{value=\(", output);
            Assert.Contains("\"MM193\"\n    [16] button (icon I0004 beside \"MM193\")\n    \"6\"", HostRun.Screen(output));
            Assert.DoesNotContain("\n! ", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        // The other player's line (3600: red, width 50), its point (3700) and a clear (6100); the next step of the width (#17)
        // goes on from 50.
        [Fact]
        public async Task TheOtherPlayersLineTakesItsColourAndWidthInUltrasound()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(UltrasoundTests.After(new[] { "click Network", "frames 10" }.Concat(CreateLiver).Concat(new[]
            {
                DanJoins, "frames 10", "call NetworkManager.NetValuesTransfer 3600 Cvalue=(1,0,0) Bvalue=50.0 Order=50",
                "call NetworkManager.NetValuesTransfer 3700 PaintPoint=(1,2,3) Order=51", "call NetworkManager.NetValuesTransfer 6100 Order=52", "click MM0010", "frames 10", "click #17",
            }).ToArray()));

            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 3200, {value=60, Order=", output);
            Assert.DoesNotContain("\n! ", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        // 9000 is the host's DICOM file for the room; with no file hash there is nothing to load.
        [Fact]
        public async Task ALoadWithNoFileHashClosesTheLoadingScreenInDicom()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Dicom.Concat(new[] { "call NetworkManager.NetValuesTransfer 9000 UniqueHash=\"\" Order=1", "frames 10", "ui" }).ToArray());

            string screen = HostRun.Screen(output);
            Assert.Contains("== DICOMModule(Clone)", screen);
            Assert.DoesNotContain("LoadingCanvas", screen);
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM199 is Spur and I0065 opens its settings; #21 steps its brush size (MM193) up.
        [Fact]
        public async Task TheSpurBrushSizeReachesTheOtherPlayerAsABrushSizeInAnatomy()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Anatomy.Concat(new[] { "click Network", "frames 10" }).Concat(CreateLiver).Concat(new[]
            {
                DanJoins, "frames 10", "click Tools", "frames 30", "click MM199", "frames 5", "click (icon I0065)", "frames 5", "click #21", "frames 5",
            }).ToArray());

            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 3200, {value=0.095, Order=", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        // 6200 is the host's part added to the multi-select list: a participant sees its toggle beside the part the host
        // picked (900).
        [Fact]
        public async Task APartTheHostAddsToMultiSelectShowsItsToggleToAParticipantInAnatomy()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Anatomy.Concat(new[]
            {
                OtherRoom("Bob", "Heart", 3), "click Network", "frames 130", "click MM0094", "frames 30",
                "call NetworkManager.NetValuesTransfer 900 SelectItem=\"N01000001\" Order=3", "frames 60",
                "call NetworkManager.NetValuesTransfer 6200 PartId=\"N01000003\" Order=5", "frames 10", "ui",
            }).ToArray());

            Assert.Contains("toggle \"N01000003\" off", HostRun.Screen(output));
            Assert.DoesNotContain("[Exception]", output);
        }

        // The host's restore for a player who joins later: probe pose, model pose and the depth set before.
        [Fact]
        public async Task ALateJoinerGetsTheDepthAndPoseInUltrasound()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(UltrasoundTests.After(new[] { "click Network", "frames 10" }.Concat(CreateLiver)
                .Concat(new[] { "slide DepthSlider 0.15", DanJoins, "frames 10" }).ToArray()));

            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 8400, {ProbePos=", output);
            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 500, {Position=", output);
            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 600, {Rotation=", output);
            Assert.Contains("[Photon] NetValuesTransfer to #2 'Dan': 8600, {ProbeSetting=0, Value=0.15, Order=", output);
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
