/*
 * End-to-end tests of the anatomy module that drive the program with command scripts. Each test
 * creates a HostRun with services and gives Start a script. After puts the Open steps at the front
 * of that script. The test then checks one of two things: the text dumps made by the script's `ui`
 * commands, which HostRun.Screen picks by position, or the scene XML that SaveScene writes and
 * that Scene and Parts read back. `frames N` steps give the program time between clicks; a script
 * that leaves them out between two clicks tests a second click that comes before the first has
 * settled. A run can be started twice, and the second start sees the files the first one left
 * under DataDir.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests.Anatomy
{
    // The anatomy module from the lobby as a guest (tile MM0419), on the sample anatomy of Assets/ (systems S01 bones,
    // S03 muscles, S15 skin; part ids N + 8 digits, shown untranslated). What the model holds is read back from a
    // workspace scene saved through the Scenes panel: the program's own record of the spawned parts and their state.
    public class AnatomyTests
    {
        /// <summary>
        /// Every script in this class begins with these steps, through After, and the long waits
        /// let each screen load before the next click; scripts that are not built with After, such
        /// as SaveScene alone, assume the module is already open.
        /// </summary>
        private static readonly string[] Open = { "frames 400", "click LS26", "frames 300", "click MM0419", "frames 600" };

        /// <summary>
        /// For example, After("ui") gives the five Open steps followed by "ui", so that dump is
        /// HostRun.Screen(output, 0).
        /// </summary>
        internal static string[] After(params string[] commands) => Open.Concat(commands).ToArray();

        // MM0442 is the note the Scenes toggle shows to users who cannot write questions; MM0276 saves as, MM0173 keeps
        // no category.
        internal static string[] SaveScene(string name) =>
            new[] { "click Scenes", "frames 30", "click Ok", "frames 5", "click MM0276", "frames 10", "type \"\" " + name, "click MM0294", "frames 10", "click MM0173", "frames 60" };

        /// <summary>
        /// Types N010000 into field MM0055, which needs at least three characters to list parts
        /// (see SearchWaitsForThreeCharactersAndKeepsToTheModelsSex), waits, and then picks
        /// N01000003, the part that the hide, isolate and fade theory expects to be acted on.
        /// </summary>
        private static readonly string[] PickSternum = { "type MM0055 N010000", "frames 5", "click N01000003", "frames 60" };
        /// <summary>
        /// Same search as PickSternum, but it picks N01000001.
        /// </summary>
        private static readonly string[] PickCranium = { "type MM0055 N010000", "frames 5", "click N01000001", "frames 60" };

        /// <summary>
        /// XElement.Load throws when no scene of that name was saved, so a failed save shows up
        /// here as a missing file rather than as a failed assertion.
        /// </summary>
        internal static XElement Scene(HostRun run, string name) =>
            XElement.Load(Path.Combine(run.DataDir, "persistent", "User", "Scenes", name));

        // The saved parts in id order, "faded" appended to a faded one.
        internal static string Parts(XElement scene) => string.Join(" ", scene.Elements("_PartStateData")
            .Select(p => (string)p.Element("_Id") + ((bool)p.Element("_IsFaded") ? " faded" : "")).OrderBy(p => p));

        /// <summary>
        /// Runs Open, the given commands and SaveScene("S") in one start, and fails on any
        /// [Exception] in the output. Scene is read inside the method, so the XML is in memory
        /// before `await using` disposes the run.
        /// </summary>
        private static async Task<XElement> SavedAfter(params string[] commands)
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(commands.Concat(SaveScene("S")).ToArray()));
            Assert.DoesNotContain("[Exception]", output);
            return Scene(run, "S");
        }

        /// <summary>
        /// The five parts Parts lists for the starting model; the sex toggle test expects N01000006
        /// in place of N01000005, so the fifth is the one that differs by sex.
        /// </summary>
        private const string MaleSkeleton = "N01000001 N01000002 N01000003 N01000004 N01000005";

        [Fact]
        public async Task OpensFromTheLobbyExitReturnsToItAndItOpensAgain()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Three dumps in order: the module after Open, the lobby after Exit and MM0176, and
            // the module again after a second click on tile MM0419, with the same 600-frame wait
            // Open uses.
            string output = run.Start(After("ui", "click Exit", "frames 10", "click MM0176", "frames 600", "ui", "click MM0419", "frames 600", "ui"));

            string open = HostRun.Screen(output, 0), lobby = HostRun.Screen(output, 1);
            Assert.Contains("== AnatomyCanvasPC(Clone)", open);
            Assert.Contains("toggle \"Systems\" on", open);
            Assert.Contains("toggle \"S01\" on", open);
            Assert.Contains("== LobbyCanvasPC(Clone)", lobby);
            // Checks that the module canvas is gone from the lobby dump, not just hidden behind
            // it.
            Assert.DoesNotContain("AnatomyCanvasPC", lobby);
            Assert.Contains("toggle \"Systems\" on", HostRun.Screen(output, 2));
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task LogoutFromTheSettingsReturnsToTheLoginScreen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Settings, MM220 and MM0176 lead back to the login screen, which is recognised by the
            // LS26 button that Open clicks first.
            string screen = HostRun.Screen(run.Start(After("click Settings", "frames 10", "click MM220", "frames 10", "click MM0176", "frames 600", "ui")));

            Assert.Contains("== Login(Clone)", screen);
            Assert.Contains("button \"LS26\"", screen);
            Assert.DoesNotContain("AnatomyCanvasPC", screen);
        }

        [Fact]
        public async Task TheSettingsClosedAndOpenedAgainWhileFadingStayOpen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The second and third Settings clicks have no frames between them, so the panel is
            // reopened before it can finish closing; 30 frames later it must still be on, with
            // MenuUiController in the dump.
            string screen = HostRun.Screen(run.Start(After("click Settings", "frames 30", "click Settings", "click Settings", "frames 30", "ui")));

            Assert.Contains("toggle \"Settings\" on", screen);
            Assert.Contains("MenuUiController:", screen);
        }

        [Fact]
        public async Task APartPickedFromTheSearchShowsItsNameItsPlaceAndItsInfo()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(After(PickCranium.Append("ui").ToArray())));

            // Cutting the dump at PartToolsPanel keeps the name and info checks inside that panel;
            // StartsWith needs N01000001 as the panel's first line.
            string tools = screen.Substring(screen.IndexOf("PartToolsPanel:"));
            Assert.StartsWith("PartToolsPanel:\n    \"N01000001\"", tools);
            Assert.Contains("\"D01000001\"", tools);
            Assert.Contains("toggle \"CN0101\"", tools);
            // Requires buttons N01000000, N01000100 and N01000001 in that order, with the last
            // one, the picked part, not interactable.
            Assert.Matches("button \"N01000000\"\n.*button \"N01000100\"\n.*button \"N01000001\" \\(not interactable\\)", screen);
        }

        [Fact]
        public async Task CadaverImagesOfThePickedPartAreListed()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(After(PickCranium.Concat(new[] { "click MM0125", "frames 30", "ui" }).ToArray())));

            Assert.Contains("toggle \"MM0125\" on", screen);
            Assert.Contains("button \"CT0001\"", screen);
        }

        [Fact]
        public async Task TheMuscleSystemToggleSpawnsItsOuterLayer()
        {
            XElement scene = await SavedAfter("click S03", "frames 60");

            // The muscle toggle adds only N03000003 to the skeleton; compare
            // AMuscleLayerUpShowsTheNextLayer, where level 1 also adds N03000002.
            Assert.Equal(MaleSkeleton + " N03000003", Parts(scene));
        }

        [Fact]
        public async Task AMuscleLayerUpShowsTheNextLayer()
        {
            // One I0032 click gives _MuscleLevel 1; TheMuscleLayerStopsAtTheDeepest shows the
            // level going no further than 3.
            XElement scene = await SavedAfter("click S03", "frames 60", "click I0032", "frames 30");

            Assert.Equal("1", (string)scene.Element("_MuscleLevel"));
            Assert.Equal(MaleSkeleton + " N03000002 N03000003", Parts(scene));
        }

        [Fact]
        public async Task TheSexToggleSwapsTheSexedParts()
        {
            // MM0389 switches to FEMALE, and only the fifth part changes, from N01000005 to
            // N01000006.
            XElement scene = await SavedAfter("click MM0389", "frames 60");

            Assert.Equal("FEMALE", (string)scene.Element("_Gender"));
            Assert.Equal("N01000001 N01000002 N01000003 N01000004 N01000006", Parts(scene));
        }

        [Fact]
        public async Task ARegionalPresetReplacesTheModel()
        {
            XElement scene = await SavedAfter("click Regional", "frames 60", "click R0100001", "frames 120");

            Assert.Equal("N01000001 N01000002", Parts(scene));
            // Reads the element texts of _ModelCameraPosition in document order and joins them
            // with spaces, so both the order and the number format of the saved values are part of
            // the check.
            Assert.Equal("0 1.5 -3.2", string.Join(" ", scene.Element("_ModelCameraPosition").Elements().Select(e => e.Value)));
        }

        [Fact]
        public async Task SwitchingTheRegionalSystemBeforeItsPicturesLoadListsTheLastSystem()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // S01 and S03 are clicked with no frames between them, so the last choice arrives
            // before the S01 list has loaded; after 30 frames the list must still show S03's
            // R0300001.
            string output = run.Start(After("click Regional", "frames 60", "click S03", "frames 30", "click S01", "click S03", "frames 30", "ui"));

            Assert.Contains("button \"R0300001\"", HostRun.Screen(output));
            Assert.Contains("toggle \"S03\" on", HostRun.Screen(output));
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task AFavouriteRegionalIsRememberedInTheNextStart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // I0020 is the star beside the first preset, R0100001; on, it shows I0021.
            run.Start(After("click Regional", "frames 60", "click I0020", "frames 10"));
            // This second start makes no clicks before its dump, so the star can only be on
            // because of what the first start left under DataDir.
            string screen = HostRun.Screen(run.Start(After("click Regional", "frames 60", "ui")));

            // The indices [2] and [4] in the expected text also pin the list order: R0100001's
            // star is on and R0100002's is off.
            Assert.Contains("button \"R0100001\"\n      [2] toggle (icon I0021) on\n", screen);
            Assert.Contains("button \"R0100002\"\n      [4] toggle (icon I0020) off\n", screen);
        }

        // MM0036 hide (twice: shown again), MM0042 isolate, MM0038 fade, MM0040 fade the others.
        [Theory]
        [InlineData("MM0036", "N01000001 N01000002 N01000004 N01000005")]
        [InlineData("MM0036 MM0036", MaleSkeleton)]
        [InlineData("MM0042", "N01000003")]
        [InlineData("MM0038", "N01000001 N01000002 N01000003 faded N01000004 N01000005")]
        [InlineData("MM0040", "N01000001 faded N01000002 faded N01000003 N01000004 faded N01000005 faded")]
        public async Task HideIsolateFadeAndFadeOthersActOnThePickedPart(string tools, string parts)
        {
            // Each tool name becomes a click plus a 60-frame wait after the sternum pick, so
            // "MM0036 MM0036" clicks hide twice. For example, MM0040 fades every part except
            // N01000003, which gives four faded entries.
            XElement scene = await SavedAfter(PickSternum.Concat(tools.Split(' ').SelectMany(t => new[] { "click " + t, "frames 60" })).ToArray());

            Assert.Equal(parts, Parts(scene));
        }

        [Fact]
        public async Task ATopographicToggleSpawnsItsRegionAndRaisesTheMuscleLayer()
        {
            // IS03 spawns N03000001 and N03000002 and sets _MuscleLevel to 2, whereas the plain
            // S03 toggle adds N03000003 and leaves the level alone.
            XElement scene = await SavedAfter("click Topographic", "frames 60", "click IS03", "frames 60");

            Assert.Equal("2", (string)scene.Element("_MuscleLevel"));
            Assert.Equal(MaleSkeleton + " N03000001 N03000002", Parts(scene));
        }

        [Fact]
        public async Task AMicroscopicModelOpensInMicroMode()
        {
            // Only the mode and the micro id are checked; the parts list is not.
            XElement scene = await SavedAfter("click Microscopic", "frames 60", "click MI01001000", "frames 60");

            Assert.Equal("Micro", (string)scene.Element("_ModelMode"));
            Assert.Equal("MI01001000", (string)scene.Element("_MicroId"));
        }

        [Fact]
        public async Task AnActionPlaysStopsAndPlaysAgain()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // I0072 stops; I0049 is the play toggle (shown as I0048 while playing).
            string output = run.Start(After("click Actions", "frames 60", "click AS0001", "frames 10", "click A0100001", "frames 5", "ui", "frames 60", "ui",
                "click I0072", "frames 30", "ui", "click I0049", "frames 30", "ui"));

            // Reads the slider value with the invariant culture; the pattern accepts exponent
            // notation such as 1E-05, which a value near zero may be written in.
            double Time(int screen) => double.Parse(Regex.Match(HostRun.Screen(output, screen), "slider _actionTimeSlider = ([0-9.E-]+)").Groups[1].Value,
                System.Globalization.CultureInfo.InvariantCulture);
            Assert.Contains("ActionControlsPanel:\n    \"A0100001\"", HostRun.Screen(output, 1));
            // Time(1) > Time(0) shows playback advancing, Time(2) == 0 shows the stop went back to
            // the start, and Time(3) > 0 shows play works again after that stop.
            Assert.True(Time(1) > Time(0));
            Assert.Equal(0, Time(2));
            Assert.Contains("toggle (icon I0049) off", HostRun.Screen(output, 2));
            Assert.True(Time(3) > 0);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task AnExplodeStepRaisesTheExplosionLevel()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // #52 is the explode panel's increase button (both steppers are I0004); the first screen shows it there.
            string output = run.Start(After(new[] { "click Tools", "frames 30", "click MM0402", "frames 30", "ui", "click #52", "frames 60", "ui" }
                .Concat(SaveScene("S")).ToArray()));

            Assert.Matches("\\[52\\] button \\(icon I0004\\)\n    \\[53\\] button \\(icon I0004\\) \\(not interactable\\)", HostRun.Screen(output, 0));
            Assert.Contains("\"2\"", HostRun.Screen(output, 1));
            // After one increase the panel shows "2" and the scene stores 0.2.
            Assert.Equal("0.2", (string)Scene(run, "S").Element("_ExplosionLevel"));
        }

        [Fact]
        public async Task ResetWhileThePartsExplodeBringsThemBack()
        {
            // The increase and Reset come with no frames between them, so Reset lands while the
            // parts are still moving apart; after 120 frames the saved level must be 0.
            XElement scene = await SavedAfter("click Tools", "frames 30", "click MM0402", "frames 30", "click #52", "click Reset", "frames 120");

            Assert.Equal("0", (string)scene.Element("_ExplosionLevel"));
        }

        [Fact]
        public async Task ASavedSceneLoadsInTheNextStart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The first start saves Head. The second start sees it listed in dump 0, loads it and
            // saves it again as Copy, so Copy holding the preset's two parts shows that the load
            // took effect.
            run.Start(After(new[] { "click Regional", "frames 60", "click R0100001", "frames 60" }.Concat(SaveScene("Head")).ToArray()));
            string output = run.Start(After(new[] { "click Scenes", "frames 30", "click Ok", "frames 5", "ui", "click Head", "frames 120", "click Ok", "frames 5" }
                .Concat(SaveScene("Copy")).ToArray()));

            Assert.Contains("button \"Head\"", HostRun.Screen(output, 0));
            Assert.Equal("N01000001 N01000002", Parts(Scene(run, "Copy")));
        }

        [Fact]
        public async Task ADeletedSceneLeavesTheListAndTheDisk()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // (icon I0116) is the delete button listed under the scene's own button.
            string output = run.Start(After(SaveScene("S").Concat(new[] { "ui", "click (icon I0116)", "frames 10", "ui" }).ToArray()));

            Assert.Matches("button \"S\"\n      \\[\\d+\\] button \\(icon I0116\\)", HostRun.Screen(output, 0));
            Assert.Contains("\"MM0458\"", HostRun.Screen(output, 1));
            Assert.DoesNotContain("button \"S\"", HostRun.Screen(output, 1));
            // Directory.GetFiles throws when the folder is missing, so this also requires the
            // Scenes folder itself to remain after the delete.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.DataDir, "persistent", "User", "Scenes")));
        }

        [Fact]
        public async Task LandmarksReplaceThePickedPart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(PickCranium.Concat(new[] { "click MM212", "frames 60", "ui" }).Concat(SaveScene("S")).ToArray()));

            Assert.Matches("toggle \"MM212\" on\n.*toggle \"L0100001\" off\n.*toggle \"L0100002\" off", HostRun.Screen(output));
            // Single throws if N01000001 is missing or saved more than once; a true _IsFeatureMap
            // is the scene's record that the landmarks are shown.
            XElement cranium = Scene(run, "S").Elements("_PartStateData").Single(p => (string)p.Element("_Id") == "N01000001");
            Assert.Equal("true", (string)cranium.Element("_IsFeatureMap"));
        }

        [Fact]
        public async Task AViewButtonTurnsTheModel()
        {
            XElement scene = await SavedAfter("click Views", "frames 10", "click I0088", "frames 120");

            XElement turn = scene.Element("_ModelHolderValues").Element("_Rotation").Element("eulerAngles");
            // Assert.Equal with precision 3 rounds both values to three decimals, so 179.9996
            // passes but 179.99 fails.
            Assert.Equal(180, double.Parse((string)turn.Element("y"), System.Globalization.CultureInfo.InvariantCulture), 3);
        }

        [Fact]
        public async Task ResetBringsBackTheStartingModel()
        {
            // Reset must bring back exactly the five starting parts, with none of the preset's
            // state left.
            XElement scene = await SavedAfter("click Regional", "frames 60", "click R0100001", "frames 60", "click Reset", "frames 120");

            Assert.Equal(MaleSkeleton, Parts(scene));
        }

        [Fact]
        public async Task TheDiagramModeLocksTheModelTools()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(After("click Diagram", "frames 60", "ui")));

            Assert.Contains("DiagramPanel:", screen);
            // In diagram mode Reset and Tools stay in the dump but are not interactable.
            Assert.Contains("button \"Reset\" (not interactable)", screen);
            Assert.Contains("toggle \"Tools\" off (not interactable)", screen);
        }

        // ---- rules ----

        [Fact]
        public async Task TheGuestLicenceLeavesOutTheSystemsItDoesNotList()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(After("click Regional", "frames 60", "ui")));

            // The trailing newline in the S01 and S03 patterns means nothing may follow on/off, so
            // those toggles must be interactable; only S15 carries "(not interactable)".
            Assert.Contains("toggle \"S01\" on\n", screen);
            Assert.Contains("toggle \"S03\" off\n", screen);
            Assert.Contains("toggle \"S15\" off (not interactable)", screen);
        }

        [Fact]
        public async Task SearchWaitsForThreeCharactersAndKeepsToTheModelsSex()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // "N0" has two characters and must list no N01 buttons; "N010000" lists N01000005 but
            // not N01000006, the part of the other sex.
            string output = run.Start(After("type MM0055 N0", "frames 5", "ui", "type MM0055 N010000", "frames 5", "ui"));

            Assert.DoesNotContain("button \"N01", HostRun.Screen(output, 0));
            string found = HostRun.Screen(output, 1);
            Assert.Contains("button \"N01000005\"", found);
            Assert.DoesNotContain("button \"N01000006\"", found);
        }

        [Fact]
        public async Task AMergedRegionalPresetKeepsTheModel()
        {
            // MM0413 merges the preset into the model: with S03 chosen, R0300001 adds N03000001
            // and N03000002 and the skeleton stays. Replace removes the fade marks to compare the
            // set, and the second check needs N01000001 to be faded.
            XElement scene = await SavedAfter("click Regional", "frames 60", "click MM0413", "frames 5", "click S03", "frames 10", "click R0300001", "frames 60");

            Assert.Equal(MaleSkeleton + " N03000001 N03000002", Parts(scene).Replace(" faded", ""));
            Assert.Contains("N01000001 faded", Parts(scene));
        }

        [Theory]
        [InlineData(false, "")]
        [InlineData(true, MaleSkeleton)]
        public async Task ASystemToggledOffLeavesTheModelUnlessTheSystemsAreLocked(bool locked, string parts)
        {
            // "frames 1" takes the place of the MM0390 click so both cases run the same number of
            // steps. Unlocked, turning S01 off removes all five parts and Parts returns "";
            // locked, they stay.
            XElement scene = await SavedAfter(locked ? "click MM0390" : "frames 1", "frames 10", "click S01", "frames 60");

            Assert.Equal(parts, Parts(scene));
        }

        [Fact]
        public async Task TheMuscleLayerStopsAtTheDeepest()
        {
            // Four I0032 clicks with no frames between them still leave _MuscleLevel at 3, one
            // less than the four clicks.
            XElement scene = await SavedAfter("click S03", "frames 60", "click I0032", "click I0032", "click I0032", "click I0032", "frames 30");

            Assert.Equal("3", (string)scene.Element("_MuscleLevel"));
        }

        [Fact]
        public async Task ASceneNameInUseIsRefused()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(SaveScene("S").Concat(new[] { "click MM0276", "frames 10", "type \"\" S", "click MM0294", "frames 10", "ui" }).ToArray()));

            Assert.Contains("\"MM0365\"", HostRun.Screen(output));
            // The pattern "S" has no wildcard and matches only a file named S, so the refused save
            // must neither overwrite it nor add a second file.
            Assert.Single(Directory.GetFiles(Path.Combine(run.DataDir, "persistent", "User", "Scenes"), "S"));
        }

        [Fact]
        public async Task AHiddenPartStaysOutAfterAnotherMode()
        {
            // The hidden sternum must stay out after a trip through Microscopic and back to
            // Systems, and the saved mode must be Model again.
            XElement scene = await SavedAfter(PickSternum.Concat(new[] { "click MM0036", "frames 30", "click Microscopic", "frames 60", "click Systems", "frames 60" }).ToArray());

            Assert.Equal("Model", (string)scene.Element("_ModelMode"));
            Assert.Equal("N01000001 N01000002 N01000004 N01000005", Parts(scene));
        }
    }
}
