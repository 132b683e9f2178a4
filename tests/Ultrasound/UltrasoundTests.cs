/*
 * Opens the ultrasound module as a guest with a premium licence set by call, then checks probe
 * switching, image control ranges and reset, the screenshot line width, saved probe positions kept
 * over restarts, and that calls reaching the module after it closes are reported rather than
 * failing. Each test adds its steps after Open through After and reads the numbered `ui` listings
 * from the output.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Ultrasound
{
    // The ultrasound module from the lobby (guest login, then the licence set with the code's own call).
    public class UltrasoundTests
    {
        /// <summary>
        /// The licence call comes before OpenUltrasound, and the last 300 frames let the module
        /// load before any step After appends.
        /// </summary>
        public static readonly string[] Open =
        {
            "frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 1 1 user",
            "call LobbyManager.OpenUltrasound", "frames 300",
        };

        /// <summary>
        /// Returns a new array, so a test never changes Open itself.
        /// </summary>
        public static string[] After(params string[] commands) => Open.Concat(commands).ToArray();

        [Fact]
        public async Task OpensWithTheCurvedProbeAndItsExitReturnsToTheLobbyForAnotherOpen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // #12 is the exit button (I0092); MM0176 confirms the "Exit to Lobby?" dialogue.
            string output = run.Start(After("ui", "click #12", "frames 10", "click MM0176", "frames 300", "ui",
                "call LanteMex.Ultrasound.UltrasoundManager.ChangeDepth 0.1", "call LanteMex.Ultrasound.UltrasoundUIManager.ChangeLinearRectSliderValues 0.1",
                "call LobbyManager.OpenUltrasound", "frames 300", "ui", "call LanteMex.Ultrasound.UltrasoundUIManager.ChangeLinearRectSliderValues 0.1"));

            // Listing 0 is the open module and listing 1 the lobby after exit; the calls in
            // between find no live manager and must print "! no instance" lines, not a null
            // reference error.
            string open = HostRun.Screen(output, 0), closed = HostRun.Screen(output, 1);
            Assert.Contains("toggle \"MM246\" on", open);
            Assert.Contains("slider DepthSlider = 0.1 of 0.05..0.2", open);
            Assert.Contains("== LobbyCanvasPC(Clone)", closed);
            Assert.DoesNotContain("UltrasoundModule", closed);
            Assert.Contains("! no instance of UltrasoundManager", output);
            Assert.Contains("! no instance of UltrasoundUIManager", output);
            Assert.DoesNotContain("\n! Object reference", output);
            // Opened again, the module shows the curved probe's depth, 0.1 of 0.05..0.2.
            Assert.Contains("slider DepthSlider = 0.1 of 0.05..0.2", HostRun.Screen(output, 2));
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task SwitchingToTheLinearProbeLoadsItsRangesAndItsDepthMovesTheCameraSlide()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("click MM248", "frames 5", "ui", "slide DepthSlider 0.07", "frames 5", "ui", "click MM247", "ui"));

            // Listings after MM248, after sliding the depth to 0.07, and after MM247.
            string linear = HostRun.Screen(output, 0), deeper = HostRun.Screen(output, 1), cardiac = HostRun.Screen(output, 2);
            Assert.Contains("toggle \"MM246\" off", linear);
            Assert.Contains("slider DepthSlider = 0.05 of 0.03..0.08", linear);
            Assert.Contains("slider LinearCamSlide = 0 of -0.144", linear);
            // Raising the depth from 0.05 to 0.07 moves the camera slide's lower end from -0.144
            // to -0.288.
            Assert.Contains("slider LinearCamSlide = 0 of -0.288..0", deeper);
            Assert.Contains("slider DepthSlider = 0.15 of 0.1..0.2", cardiac);
        }

        [Fact]
        public async Task ResetReturnsTheImageControlsToTheProbeDefaults()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("slide DepthSlider 0.18", "slide NoiseSlider 0.9", "slide AttenuationSlider 0.1", "ui",
                "click MM0001", "ui"));

            // The noise is confirmed at 0.9 first, so the 0.5 after MM0001 comes from the reset
            // and not from an untouched start.
            Assert.Contains("slider NoiseSlider = 0.9 of 0..1", HostRun.Screen(output, 0));
            string reset = HostRun.Screen(output, 1);
            Assert.Contains("slider DepthSlider = 0.1 of 0.05..0.2", reset);
            Assert.Contains("slider NoiseSlider = 0.5 of 0..1", reset);
            Assert.Contains("slider AttenuationSlider = 0.5 of 0..1", reset);
        }

        [Fact]
        public async Task TheDrawingToolsStepTheLineWidthAndStopAtTheNarrowest()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // MM0010 opens the screenshot tools; #16 and #17 are the line width's decrease and increase buttons.
            string output = run.Start(After("click MM0010", "frames 10", "ui", "click #17", "ui", "click #16", "click #16", "click #16", "ui"));

            Assert.Contains("button \"Save Screenshot\"", HostRun.Screen(output, 0));
            // One increase shows the width 3 beside [17]; three decreases then end at 1 with [16]
            // not interactable, so the width stops at its narrowest.
            Assert.Contains("\"3\"\n    [17]", HostRun.Screen(output, 1));
            Assert.Contains("[16] button (icon I0004 beside \"MM193\") (not interactable)\n    \"1\"", HostRun.Screen(output, 2));
        }

        [Fact]
        public async Task ASavedProbePositionIsListedAgainAfterARestartUntilCleared()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Three starts on one run: save a position named "Liver view", list it and clear all,
            // then list again.
            run.Start(After("click Probe Positions", "frames 10", "click Save", "frames 10", "type #3 Liver view", "click Enter", "frames 10"));
            string again = run.Start(After("click Probe Positions", "frames 10", "ui", "click Clear All", "frames 10"));
            string cleared = run.Start(After("click Probe Positions", "frames 10", "ui"));

            Assert.Contains("button \"Liver view\"", HostRun.Screen(again));
            Assert.Contains("button \"Clear All\"", HostRun.Screen(cleared));
            // The Clear All button is still listed, so the panel opened, but the saved name is
            // gone.
            Assert.DoesNotContain("Liver view", HostRun.Screen(cleared));
        }
    }
}
