using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using static Program.Tests.Anatomy.AnatomyTests;

namespace Program.Tests.Anatomy
{
    // The anatomy module's views from the lobby as a guest (tile MM0419): the diagram, the wheel zoom, dragging the model,
    // the skin. The mouse is the Input System stand-in's, driven by action name (README, "Run").
    public class AnatomyViewTests
    {
        private const string Input = "call UnityEngine.InputSystem.InputAction.";

        // The diagram's tree (Assets/Prefabs/Modules/Anatomy.prefab.json) lists its items by their name ids; a picked item
        // shows its title (primary, then secondary language) and its description; Systems leaves the diagram.
        [Fact]
        public async Task ADiagramItemPickedShowsItsTitleAndDescriptionAndSystemsLeadsBack()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("click Diagram", "frames 60", "ui", "click N01000100", "frames 5", "ui",
                "click N01000003", "frames 5", "ui", "click Systems", "frames 60", "ui"));

            Assert.Contains("== AnatomyModule(Clone)\n  \"N01000000\"\n  \"N01000100\"\n  \"N01000200\"\n  \"N01000001\"\n  \"N01000003\"\n",
                HostRun.Screen(output, 0));
            Assert.Contains("DiagramPanel:\n    \"N01000100\"\n    \"N01000100\"\n    \"D01000100\"\n", HostRun.Screen(output, 1));
            Assert.Contains("DiagramPanel:\n    \"N01000003\"\n    \"N01000003\"\n    \"D01000003\"\n", HostRun.Screen(output, 2));
            string back = HostRun.Screen(output, 3);
            Assert.DoesNotContain("DiagramPanel:", back);
            Assert.DoesNotContain("AnatomyModule(Clone)", back);
            Assert.Contains("toggle \"Tools\" off\n", back);
            Assert.DoesNotContain("[Exception]", output);
        }

        // One wheel notch away from the UI carries the camera toward the model, from its viewing position.
        [Fact]
        public async Task TheWheelZoomsTheCameraTowardTheModel()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("call CameraController.GetCurrentCameraPosition", Input + "StandInActuate WheelAxis 0 1",
                Input + "StandInRelease WheelAxis", "frames 60", "call CameraController.GetCurrentCameraPosition"));

            float[][] at = Regex.Matches(output, @"= \((.*)\)\n").Select(m => m.Groups[1].Value.Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(new[] { 0f, 1f, -3f }, at[0]);
            Assert.Equal(new[] { 0f, 1f }, at[1].Take(2));
            Assert.InRange(at[1][2], -2.95f, -2.5f);
            Assert.DoesNotContain("[Exception]", output);
        }

        // A left drag of 20 frames of 64 px (half the 2560 px the rotation counts as the screen) turns the model about its
        // vertical axis; a right drag as long moves it sideways, in the horizontal plane, within view. Read back from a
        // saved scene (Scenes panel: MM0276 saves as, MM0173 keeps no category).
        [Fact]
        public async Task ADragTurnsAndMovesTheModel()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(Input + "StandInActuate MousePos 64 0", Input + "StandInActuate LeftMouseHold", "frames 20",
                Input + "StandInRelease LeftMouseHold", Input + "StandInActuate RightMouseDown", "frames 20", Input + "StandInActuate RightMouseUp",
                Input + "StandInRelease RightMouseDown", Input + "StandInRelease RightMouseUp", Input + "StandInRelease MousePos", "frames 5",
                "click Scenes", "frames 30", "click Ok", "frames 5", "click MM0276", "frames 10", "type \"\" S", "click MM0294", "frames 10",
                "click MM0173", "frames 60"));

            XElement holder = XElement.Load(Path.Combine(run.DataDir, "persistent", "User", "Scenes", "S")).Element("_ModelHolderValues");
            float Value(string part, string axis) => float.Parse(holder.Element(part).Element(axis).Value, CultureInfo.InvariantCulture);
            Assert.Equal(0f, Value("_Rotation", "x"));
            Assert.Equal(0f, Value("_Rotation", "z"));
            Assert.InRange(2 * Math.Acos(Math.Abs(Value("_Rotation", "w"))) * 180 / Math.PI, 45, 135);
            Assert.InRange(Value("_Position", "x"), 1f, 6f);
            Assert.Equal(0f, Value("_Position", "y"));
            Assert.InRange(Value("_Position", "z"), -3f, 3f);
            Assert.DoesNotContain("[Exception]", output);
        }

        // The skin (S15) is registered for the dissolve tool, so its part spawns from the search and the loading screen closes.
        [Fact]
        public async Task ASkinPartSpawnsAndTheLoadingScreenCloses()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("type MM0055 N15000001", "frames 5", "click N15000001", "frames 60", "ui"));

            string screen = HostRun.Screen(output);
            Assert.Contains("toggle \"S15\" on", screen);
            Assert.Contains("PartToolsPanel:\n    \"N15000001\"", screen);
            Assert.DoesNotContain("LoadingCanvas", screen);
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
