using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests.Anatomy
{
    // The part tools of the anatomy module on two parts each, from the start as a guest (tile MM0419); parts are
    // picked through the search results. The model's state is read back from a workspace scene saved through the
    // Scenes panel, as in AnatomyTests.
    public class AnatomyToolsTests
    {
        private static readonly string[] Open = { "frames 400", "click LS26", "frames 300", "click MM0419", "frames 600", "type MM0055 N010000", "frames 5" };

        private static string[] After(params string[] commands) => Open.Concat(commands).ToArray();

        // MM0038 fades the picked part; clicked again (off), it fades it back in.
        [Fact]
        public async Task FadeAndUnfadeActOnEachPickedPart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(new[] { "click N01000003", "frames 60", "click MM0038", "frames 60", "click N01000001", "frames 60",
                "click MM0038", "frames 60", "click MM0038", "frames 60", "ui" }.Concat(AnatomyTests.SaveScene("S")).ToArray()));

            Assert.Contains("toggle \"MM0038\" off", HostRun.Screen(output));
            Assert.Equal("N01000001 N01000002 N01000003 faded N01000004 N01000005", AnatomyTests.Parts(AnatomyTests.Scene(run, "S")));
            Assert.DoesNotContain("[Exception]", output);
        }

        // The tools' multiselect toggle (the first one, icon I0010 shown as I0026), then two picks; MM0036 hides.
        [Fact]
        public async Task TwoPartsPickedInMultiSelectAreHiddenTogether()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(new[] { "click Tools", "frames 30", "click (icon I0026)", "frames 30", "click Tools", "frames 30",
                "click N01000003", "frames 60", "click N01000001", "frames 60", "ui", "click MM0036", "frames 60" }.Concat(AnatomyTests.SaveScene("S")).ToArray()));

            Assert.Contains("PartToolsPanel:\n    \"Selected Parts : 2\"", HostRun.Screen(output));
            Assert.Equal("N01000002 N01000004 N01000005", AnatomyTests.Parts(AnatomyTests.Scene(run, "S")));
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM212 shows the cranium's landmarks map, whose sub-features are L0100001 and L0100002; MM212 again ends it.
        [Fact]
        public async Task AFeatureMapTakesSubFeaturePicksAndSwitchesOff()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(new[] { "click N01000001", "frames 60", "click MM212", "frames 60", "click L0100001", "frames 30",
                "click L0100002", "frames 30", "ui", "click MM212", "frames 60", "ui" }.Concat(AnatomyTests.SaveScene("S")).ToArray()));

            Assert.Matches("toggle \"MM212\" on\n.*toggle \"L0100001\" off\n.*toggle \"L0100002\" on", HostRun.Screen(output, 0));
            Assert.Contains("toggle \"MM212\" off", HostRun.Screen(output, 1));
            Assert.DoesNotContain("L0100001", HostRun.Screen(output, 1));
            Assert.Equal("false", (string)XElement.Load(Path.Combine(run.DataDir, "persistent", "User", "Scenes", "S")).Elements("_PartStateData")
                .Single(p => (string)p.Element("_Id") == "N01000001").Element("_IsFeatureMap"));
            Assert.DoesNotContain("[Exception]", output);
        }

        // The part info's voice button (I0091) is off while the name is spoken and back after it; the definition view
        // (MM0065) closes by its own toggle.
        [Fact]
        public async Task ThePartInfoIsReadAloudForEachPickedPart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("click N01000003", "frames 60", "click MM0065", "frames 10", "click I0091", "ui", "frames 300", "click MM0065",
                "frames 10", "ui", "click N01000001", "frames 60", "click I0091", "frames 300", "ui"));

            Assert.Contains("button (icon I0091) (not interactable)", HostRun.Screen(output, 0));
            Assert.Contains("toggle \"MM0065\" off", HostRun.Screen(output, 1));
            Assert.Contains("button (icon I0091)\n", HostRun.Screen(output, 1));
            Assert.StartsWith("PartToolsPanel:\n    \"N01000001\"", HostRun.Screen(output, 2).Substring(HostRun.Screen(output, 2).IndexOf("PartToolsPanel:")));
            Assert.Contains("button (icon I0091)\n", HostRun.Screen(output, 2));
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
