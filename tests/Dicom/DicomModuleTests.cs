/*
 * Each test creates a fresh host run with services and starts the player with a command script
 * built on the Open prefix. It then asserts on the ui dumps in the output or on files the module
 * wrote under the data directory. Scenes, presets and colour schemes are saved through their
 * panels and read back as JSON, with scene files gzip-compressed. Several tests call Start more
 * than once on one run, so a later start reads what an earlier one saved.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Dicom
{
    // The DICOM module from the lobby (guest login, then the licence set with the code's own call), mostly on the
    // bundled sample scan "Phantom" (Assets/DICOM, listed by the content host's catalog_dicom.json).
    public class DicomModuleTests
    {
        /// <summary>
        /// Shared prefix of every script: guest login through LS26, the licence call, then
        /// OpenDICOM, with frame waits so each screen exists before the next command.
        /// </summary>
        private static readonly string[] Open =
        {
            "frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 1 0 user",
            "call LobbyManager.OpenDICOM", "frames 300",
        };

        /// <summary>
        /// Concat builds a new array each call, so the shared Open prefix is never changed.
        /// </summary>
        private static string[] After(params string[] commands) => Open.Concat(commands).ToArray();

        // The library's browse button, then the folder chosen in the file browser.
        private static string[] Import(string folder, params string[] commands) =>
            After(new[] { "click Library", "frames 20", "click MM0295", "frames 5", "pick " + folder }.Concat(commands).ToArray());

        /// <summary>
        /// Opens the bundled Phantom scan and waits 200 frames so the volume is loaded before the
        /// given commands run.
        /// </summary>
        private static string[] OnSample(params string[] commands) =>
            After(new[] { "click Library", "frames 20", "click Phantom", "frames 200" }.Concat(commands).ToArray());

        // The commands that save the scan's current state under a name in the Scenes or Presets panel.
        private static string[] Save(string panel, string name) =>
            new[] { "click " + panel, "frames 5", "type \"Enter new " + panel.TrimEnd('s') + " name...\" " + name, "click MM0296", "frames 30" };

        /// <summary>
        /// First two steps of saving a scheme; SchemeNamed continues by typing into the field with
        /// the empty label.
        /// </summary>
        private static readonly string[] SaveScheme = { "click MM0276", "frames 10" };

        /// <summary>
        /// The name goes into the field labelled "" that SaveScheme opens, MM0176 confirms, and 20
        /// frames let the file be written before later commands or asserts.
        /// </summary>
        private static string[] SchemeNamed(string name) => SaveScheme.Concat(new[] { "type \"\" " + name, "click MM0176", "frames 20" }).ToArray();

        /// <summary>
        /// Finds the one directory with this name anywhere under the data dir; Single throws when
        /// there is none or more than one. The returned path need not exist, so it also serves
        /// File.Exists checks.
        /// </summary>
        private static string File(HostRun run, string folder, string name) =>
            Path.Combine(Directory.GetDirectories(run.DataDir, folder, SearchOption.AllDirectories).Single(), name);

        private static JObject Read(HostRun run, string folder, string name)
        {
            string path = File(run, folder, name);
            // Only scene files are gzip-compressed; presets and colour schemes are plain JSON
            // text.
            if (folder != "Scene Files")
            {
                return JObject.Parse(System.IO.File.ReadAllText(path));
            }
            using StreamReader reader = new StreamReader(new GZipStream(System.IO.File.OpenRead(path), CompressionMode.Decompress));
            return JObject.Parse(reader.ReadToEnd());
        }

        // The ui number of the control listed right under the line that ends with this label.
        private static string Below(string screen, string label) =>
            "#" + Regex.Match(screen, Regex.Escape(label) + "\\n\\s*\\[(\\d+)\\]").Groups[1].Value;

        [Fact]
        public async Task OpensFromTheLobbyAndExitReturnsToTheLobby()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The three dumps are: the module open, the dialog after Exit, and the lobby after
            // MM0176 confirms and 300 frames pass.
            string output = run.Start(After("ui", "click Exit", "frames 10", "ui", "click MM0176", "frames 300", "ui"));

            string open = HostRun.Screen(output, 0);
            Assert.Contains("== DICOMModule(Clone)", open);
            Assert.Contains("toggle \"Library\" off", open);
            Assert.Contains("button \"Exit\"", open);
            Assert.Contains("\"MM0272D\"", HostRun.Screen(output, 1));
            string closed = HostRun.Screen(output, 2);
            Assert.Contains("== LobbyCanvasPC(Clone)", closed);
            Assert.DoesNotContain("DICOMModule", closed);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task TheBundledSampleOpensFromTheLibrary()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After("call DICOMInfoHolder.IsDICOM_Visible", "click Library", "frames 20", "ui", "click Phantom",
                "frames 200", "call DICOMInfoHolder.IsDICOM_Visible"));

            Assert.Contains("button \"Phantom\"", HostRun.Screen(output));
            // (.|\n)* spans lines, so the match needs False before the sample is opened and True
            // after it, in that order.
            Assert.Matches("IsDICOM_Visible\\n= False(.|\\n)*IsDICOM_Visible\\n= True", output);
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task AnImportedSeriesIsKeptInTheLibraryAndOpensFromItAfterARestart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string folder = Path.Combine(run.DataDir, "Chest");
            DicomSeriesWriter.Write(folder, 4, 3, 3, 0.5, 2.0, 2.0, -1000.0, (x, y, z) => (short)(100 * z + 10 * y + x));
            // The second Start is a new session on the same data dir, so Chest can only appear
            // there if the import stored it on disk.
            string first = run.Start(Import(folder, "frames 200", "ui"));
            string second = run.Start(After("click Library", "frames 20", "ui", "click Chest", "frames 200", "call DICOMInfoHolder.IsDICOM_Visible"));

            Assert.Contains("button \"Chest\"", HostRun.Screen(first));
            Assert.True(System.IO.File.Exists(File(run, "DICOM Files", "Chest")));
            Assert.Contains("button \"Chest\"", HostRun.Screen(second));
            Assert.Contains("IsDICOM_Visible\n= True", second);
        }

        [Fact]
        public async Task ImportingFewerThanTwoFilesShowsMM0346AndImportsNothing()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string folder = Path.Combine(run.DataDir, "One");
            // A depth of 1 writes a single slice, below the two files an import needs.
            DicomSeriesWriter.Write(folder, 4, 3, 1, 0.5, 2.0, 1.0, 0.0, (x, y, z) => 0);
            string output = run.Start(Import(folder, "frames 60", "ui", "call DICOMInfoHolder.IsDICOM_Visible"));

            Assert.Contains("\"MM0346\"", HostRun.Screen(output));
            Assert.Contains("IsDICOM_Visible\n= False", output);
            // Nothing is opened and no Chest-style file is stored for the rejected folder.
            Assert.False(System.IO.File.Exists(File(run, "DICOM Files", "One")));
        }

        // Reset gives the black-to-white ramp; a node added on the histogram, then the first node's HU and alpha typed in.
        [Fact]
        public async Task EditingTheTransferFunctionChangesTheSavedScheme()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start(OnSample(new[] { "click Colorize", "frames 10", "click I0055", "click I0094", "click Histogram", "click I0094",
                "click DICOMColorNode(Clone)", "type 0 100", "type #36 50" }.Concat(SchemeNamed("Edited")).ToArray()));

            JObject scheme = Read(run, "Color Scheme Files", "Edited");
            Assert.Equal(3, scheme["colourPoints"].Count());
            // HU is mapped over −1024..3071, a span of 4095, so the typed 100 HU becomes (100 +
            // 1024) / 4095 = 1124/4095. The typed 50 percent becomes an alpha of 0.5.
            Assert.Equal(1124f / 4095f, (float)scheme["alphaPoints"][0]["dataValue"], 4);
            Assert.Equal(0.5f, (float)scheme["alphaPoints"][0]["alphaValue"], 4);
            // The third point keeps the ramp's white, fully opaque end, since the added node sits
            // between the two reset ends.
            Assert.Equal(1f, (float)scheme["alphaPoints"][2]["alphaValue"], 4);
            Assert.Equal(1f, (float)scheme["colourPoints"][2]["colourValue"]["g"], 4);
        }

        [Fact]
        public async Task TypedNodeValuesAreClampedToTheHUAndPercentRanges()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(OnSample("click Colorize", "frames 10", "click I0055", "click DICOMColorNode(Clone)", "ui",
                "type 0 5000", "type #36 150", "ui"));

            // After the reset, the first node sits at the bottom of the HU range. Typing 5000 is
            // then clamped to the top, 3071, and 150 percent is clamped to 100.
            Assert.Contains("[35] field \"0\" = \"-1024\"", HostRun.Screen(output, 0));
            string typed = HostRun.Screen(output, 1);
            Assert.Contains("[35] field \"0\" = \"3071\"", typed);
            Assert.Contains("[36] field \"0\" = \"100\"", typed);
        }

        // The applied scheme is the one saved: both give the same colour and opacity along the data range.
        [Fact]
        public async Task AnAppliedColourSchemeIsSavedAsTheSameFunction()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(OnSample(new[] { "click Colorize", "frames 10", "click Angio", "frames 5" }.Concat(SchemeNamed("MyAngio")).Append("ui").ToArray()));

            Assert.Contains("button \"MyAngio\"", HostRun.Screen(output));
            JObject saved = Read(run, "Color Scheme Files", "MyAngio");
            JObject angio = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(HostRun.AssetsDir, "Resources/DICOMTransferFunctions/Angio.json")));
            // Sampling the two functions at fixed x, instead of comparing point lists, lets the
            // saved file hold different points as long as colour and opacity agree.
            foreach (float x in new[] { 0f, 0.3f, 0.52f, 0.55f, 0.8f, 1f })
            {
                Assert.Equal(At(angio["alphaPoints"], x, p => p["alphaValue"]), At(saved["alphaPoints"], x, p => p["alphaValue"]), 3);
                Assert.Equal(At(angio["colourPoints"], x, p => p["colourValue"]["r"]), At(saved["colourPoints"], x, p => p["colourValue"]["r"]), 3);
            }
        }

        // A piecewise-linear function given by points sorted by data value.
        private static float At(JToken points, float x, System.Func<JToken, JToken> value)
        {
            // Sorting by data value lets FindIndex return the first point at or beyond x, so x0 <
            // x ≤ x1 and the division never hits zero.
            JToken[] p = points.OrderBy(q => (float)q["dataValue"]).ToArray();
            int i = System.Array.FindIndex(p, q => (float)q["dataValue"] >= x);
            // An index of −1 means x lies past the last point, so the last value holds; an index
            // of 0 means x is at or before the first point, so the first value holds.
            if (i <= 0)
            {
                return (float)value(p[i < 0 ? p.Length - 1 : 0]);
            }
            float x0 = (float)p[i - 1]["dataValue"], x1 = (float)p[i]["dataValue"];
            // Example: points (0.2, 0) and (0.6, 1) with x = 0.5 give 0 + 1 × 0.3 / 0.4 = 0.75.
            return (float)value(p[i - 1]) + ((float)value(p[i]) - (float)value(p[i - 1])) * (x - x0) / (x1 - x0);
        }

        [Fact]
        public async Task OnlyAUserColourSchemeCanBeDeleted()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start(OnSample(new[] { "click Colorize", "frames 10" }.Concat(SchemeNamed("Mine")).ToArray()));
            // A second start lists the schemes so that Below can read the ui numbers of the
            // controls under "Mine" and "Profile_1".
            string listed = HostRun.Screen(run.Start(After("click Colorize", "frames 10", "ui")));
            // The numbers read in the second start are reused here, which holds only if this start
            // lists the schemes in the same layout.
            string output = run.Start(After("click Colorize", "frames 10", "click " + Below(listed, "\"Mine\""), "frames 5", "ui", "click MM0176",
                "frames 10", "click " + Below(listed, "\"Profile_1\""), "frames 5", "ui"));

            // The user scheme asks for confirmation with MM0285, and MM0176 deletes both its entry
            // and its file. Profile_1 answers with MM0378 and its file stays.
            Assert.Contains("\"MM0285\"", HostRun.Screen(output, 0));
            Assert.DoesNotContain("\"Mine\"", HostRun.Screen(output, 1));
            Assert.False(System.IO.File.Exists(File(run, "Color Scheme Files", "Mine")));
            Assert.Contains("\"MM0378\"", HostRun.Screen(output, 1));
            Assert.True(System.IO.File.Exists(File(run, "Color Scheme Files", "Profile_1")));
        }

        [Fact]
        public async Task RenderingModeAndDensityReachTheVolumeAndResetRestoresThem()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Iso stores render mode 1 with density 1500. Then I0055 in the Shaders panel is saved
            // as Reset, which holds mode 0 and density 512.
            run.Start(OnSample(new[] { "click Shaders", "frames 5", "click I0107", "slide Density 1500" }.Concat(Save("Presets", "Iso"))
                .Concat(new[] { "click Shaders", "frames 5", "click I0055" }).Concat(Save("Presets", "Reset")).ToArray()));

            JObject iso = Read(run, "Preset Files", "Iso"), reset = Read(run, "Preset Files", "Reset");
            Assert.Equal(1, (int)iso["_RenderMode"]);
            Assert.Equal(1500f, (float)iso["_Density"]);
            Assert.Equal(0, (int)reset["_RenderMode"]);
            Assert.Equal(512f, (float)reset["_Density"]);
        }

        [Fact]
        public async Task TheSlicingToolMovesItsPlaneWithTheSlider()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The slider's 0.3 is stored as a plane y of −0.3, and the tool's getter confirms it
            // is enabled.
            string output = run.Start(OnSample(new[] { "click Slicing", "frames 5", "slide SliceZ 0.3", "call DICOMCullingToolsManager.get__EnabledSlicingTool" }
                .Concat(Save("Scenes", "Sliced")).ToArray()));

            Assert.Contains("get__EnabledSlicingTool\n= True", output);
            JObject scene = Read(run, "Scene Files", "Sliced");
            Assert.True((bool)scene["_SlicingEnabled"]);
            Assert.Equal(-0.3f, (float)scene["_SlicingPanelPosition"]["y"], 4);
        }

        [Fact]
        public async Task TheCutoutBoxTakesItsModeScaleAndPosition()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The box keeps the scale of 0.5 on x, and the Z slider's 0.2 is stored as a y of
            // −0.2.
            run.Start(OnSample(new[] { "click Cutoff", "frames 5", "click I0115", "slide CutoffScale 0.5", "slide CutoffZ 0.2" }
                .Concat(Save("Scenes", "Cut")).ToArray()));

            JObject scene = Read(run, "Scene Files", "Cut");
            Assert.True((bool)scene["_CutoffEnabled"]);
            Assert.Equal((int)UnityVolumeRendering.CutoutType.Inclusive, (int)scene["_CutOutMode"]);
            Assert.Equal(0.5f, (float)scene["_CutOutBoxScale"]["x"], 4);
            Assert.Equal(-0.2f, (float)scene["_CutOutBoxPosition"]["y"], 4);
        }

        [Fact]
        public async Task ASavedSceneLoadsAfterARestartWithItsScanAndSettings()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start(OnSample(new[] { "click Shaders", "frames 5", "click I0107", "slide Density 1500", "click Cutoff", "frames 5", "click I0115" }
                .Concat(Save("Scenes", "First")).ToArray()));
            // The second start loads the scene straight from the Scenes panel without opening
            // Phantom first. Saving it again as Again shows what the load restored.
            string output = run.Start(After(new[] { "click Scenes", "frames 5", "click First", "frames 100", "call DICOMInfoHolder.IsDICOM_Visible" }
                .Concat(Save("Scenes", "Again")).ToArray()));

            Assert.Contains("IsDICOM_Visible\n= True", output);
            JObject scene = Read(run, "Scene Files", "Again");
            Assert.Equal("Phantom", (string)scene["_VolumeDataset"]["DatasetName"]);
            // The scene embeds the dataset itself, name and full voxel array, so loading it needs
            // no separate scan file.
            Assert.Equal(2048, scene["_VolumeDataset"]["Data"].Count());
            Assert.Equal(1, (int)scene["_VolumePreset"]["_RenderMode"]);
            Assert.Equal(1500f, (float)scene["_VolumePreset"]["_Density"]);
            Assert.True((bool)scene["_CutoffEnabled"]);
            Assert.Equal((int)UnityVolumeRendering.CutoutType.Inclusive, (int)scene["_CutOutMode"]);
        }

        [Fact]
        public async Task ASavedPresetAppliesToTheOpenScan()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start(OnSample(new[] { "click Shaders", "frames 5", "click I0107", "slide Density 2000" }.Concat(Save("Presets", "Dense")).ToArray()));
            // The second start reopens the sample with default settings, so the saved Applied
            // values can only come from the Dense preset.
            run.Start(OnSample(new[] { "click Presets", "frames 5", "click Dense", "frames 60" }.Concat(Save("Presets", "Applied")).ToArray()));

            JObject applied = Read(run, "Preset Files", "Applied");
            Assert.Equal(1, (int)applied["_RenderMode"]);
            Assert.Equal(2000f, (float)applied["_Density"]);
        }
    }
}
