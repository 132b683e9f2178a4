/*
 * Runs the anatomy module's tools through host starts and checks both the dumped screens and the
 * files written under the run's data folder: screenshots, scene XML with its .res file, and
 * captures. Open logs in as guest and opens tile MM0419, and OpenTools adds the Tools panel.
 * SaveScene saves the current scene under a name, and LoadS loads scene S. SaveSceneWith runs a
 * whole first start that saves S, then appends hand-built marker records to its XML, so the next
 * start's LoadS spawns them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests.Tools
{
    // The anatomy module's tools (Tools panel, guest login, tile MM0419). A tool's options are listed right before its
    // toggle; the artifact tools are Growth MM198 (pool 0), Spur MM199 (pool 1), Pain MM200 (pool 2). host/ cannot
    // click on the 3D model, so markers come from a saved scene (the records the spawner saves), and the spawner's
    // undo and redo, which no control calls, are called as the code's own methods.
    public class ToolsTests
    {
        private static readonly string[] Open = { "frames 400", "click LS26", "frames 300", "click MM0419", "frames 600" };
        private static readonly string[] OpenTools = Open.Concat(new[] { "click Tools", "frames 30" }).ToArray();

        // MM0442 is the note the Scenes toggle shows to guests; MM0276 saves as, MM0173 keeps no category.
        private static string[] SaveScene(string name) =>
            new[] { "click Scenes", "frames 30", "click Ok", "frames 5", "click MM0276", "frames 10", "type \"\" " + name, "click MM0294", "frames 10", "click MM0173", "frames 60" };

        /// <summary>
        /// Loads scene S: Ok closes the note shown after Scenes, then S is clicked, then Ok again
        /// after 120 frames, and the Tools panel is reopened for the tool clicks that follow.
        /// </summary>
        private static readonly string[] LoadS = { "click Scenes", "frames 30", "click Ok", "frames 5", "click S", "frames 120", "click Ok", "frames 5", "click Tools", "frames 30" };

        private static string ScenePath(HostRun run, string name) => Path.Combine(run.DataDir, "persistent", "User", "Scenes", name);

        /// <summary>
        /// Joins command arrays in order, so one start's script can chain Open, LoadS, extra
        /// commands and SaveScene.
        /// </summary>
        private static string[] Run(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>
        /// Builds one marker record; inside a stroke group the element is named ToolArtifact
        /// instead of _ToolArtifacts.
        /// </summary>
        private static XElement Marker(int pool, string part, string id, string element = "_ToolArtifacts") =>
            new XElement(element, new XElement("_PoolType", pool), new XElement("_PartId", part), new XElement("_ArtId", id));

        // Scene S saved by a first start, with these marker records added to it.
        private static void SaveSceneWith(HostRun run, params XElement[] markers)
        {
            // This is a whole start of its own that only saves S; the test's next Start call loads
            // it.
            run.Start(Run(Open, SaveScene("S")));
            XElement scene = XElement.Load(ScenePath(run, "S"));
            // The records are appended to the scene's root element, beside what SaveScene wrote.
            scene.Add(markers);
            scene.Save(ScenePath(run, "S"));
        }

        /// <summary>
        /// The call prints "= True" or "= False" for whether the named tool has spawned markers.
        /// </summary>
        private static string Spawned(string tool) => "call GenericToolsManager.ArtifactToolHasArtifactsSpawned " + tool;

        [Fact]
        public async Task AScreenshotIsWrittenAsAPngAndItsPathShown()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start(Run(OpenTools, new[] { "click MM0010", "frames 20", "ui" })));

            // Single also requires exactly one matching screenshot file in Pictures.
            string png = Directory.GetFiles(Path.Combine(run.DataDir, "Pictures"), "3DORGANON_*.png").Single();
            Assert.Contains("\"Saved at: " + png + "\"", screen);
            // The first four bytes must be the start of the PNG signature: 0x89, then "PNG".
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4));
        }

        [Fact]
        public async Task ANoteWithTextAndAPickedImageIsSavedWithTheScene()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string image = Path.Combine(run.DataDir, "xray.png");
            // A 3×2 PNG is written into the data folder for the pick command, and its size is
            // checked after the round trip.
            File.WriteAllBytes(image, new UnityEngine.Texture2D(3, 2).EncodeToPNG());
            string output = run.Start(Run(OpenTools, new[] { "click MM084", "frames 5", "click I0094", "frames 30", "type NoteText Fracture here",
                "click AddImage", "frames 5", "pick " + image, "frames 30", "ui" }, SaveScene("S")));

            Assert.Contains("field \"NoteText\" = \"Fracture here\"", HostRun.Screen(output));
            // The text goes into the scene file, and the image goes into S.res as base64 bytes
            // with its file name.
            Assert.Equal("Fracture here", (string)XElement.Load(ScenePath(run, "S")).Element("_ScreenNoteData").Element("_Text"));
            XElement picture = XElement.Load(ScenePath(run, "S.res")).Element("_SceneImageByteArray");
            Assert.Equal("xray.png", (string)picture.Element("_ImageName"));
            UnityEngine.Texture2D saved = new UnityEngine.Texture2D(1, 1);
            saved.LoadImage(Convert.FromBase64String((string)picture.Element("_ImagePathArrayBytes")));
            // Decoding the stored bytes must give back the 3×2 size, so the bytes are the image
            // itself.
            Assert.Equal((3, 2), (saved.width, saved.height));
        }

        [Fact]
        public async Task ANoteAddedFromThePartToolsIsPinnedToThePickedPart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Typing N010000 into MM0055 and clicking N01000003, then MM084, adds a note. The dump
            // and the saved _PartId both tie the note to that part.
            string output = run.Start(Run(Open, new[] { "type MM0055 N010000", "frames 5", "click N01000003", "frames 60", "click MM084", "frames 30", "ui" }, SaveScene("S")));

            Assert.Matches("ScreenNote\\(Clone\\):\n +\"N01000003\"", HostRun.Screen(output));
            XElement note = XElement.Load(ScenePath(run, "S")).Element("_ScreenNoteData");
            Assert.Equal("N01000003", (string)note.Element("_PartId"));
            Assert.Equal("Model", (string)note.Element("_Mode"));
        }

        [Fact]
        public async Task ARecordingIsListedInTheVideoLibraryWithItsThumbnail()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The first dump, taken between the two I0052 clicks, must show I0019 not
            // interactable. After the second I0052 and I0019, the last dump lists the MovieCapture
            // mp4.
            string output = run.Start(Run(OpenTools, new[] { "click MM0166", "frames 5", "click I0052", "frames 30", "ui", "click I0052", "frames 5",
                "click I0019", "frames 30", "ui" }));

            Assert.Contains("button (icon I0019) (not interactable)", HostRun.Screen(output, 0));
            // The clip name without ".mp4" also names its thumbnail png in persistent/Captures.
            string clip = Regex.Match(HostRun.Screen(output), "button \"(MovieCapture_[^\"]+)\\.mp4\"").Groups[1].Value;
            Assert.True(File.Exists(Path.Combine(run.DataDir, "persistent", "Captures", clip + ".png")), clip);
        }

        [Fact]
        public async Task MarkersOfALoadedSceneAreSpawnedAndClearRemovesThoseOfTheOpenToolOnly()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // One Growth record and one Pain record, so clearing with Growth open can be seen to
            // leave the Pain marker.
            SaveSceneWith(run, Marker(0, "N01000003", "GrowthPool1"), Marker(2, "N01000001", "PainPool1"));
            string output = run.Start(Run(Open, LoadS, new[] { Spawned("Growth"), Spawned("Pain"), "click MM198", "frames 5", "click (icon I0116)",
                "frames 5", Spawned("Growth"), Spawned("Pain") }, SaveScene("T")));

            // Before the clear both tools report markers; after MM198 and icon I0116 only Pain
            // does. Saved scene T then holds only Pain's record.
            Assert.Equal(new[] { "True", "True", "False", "True" }, Regex.Matches(output, "\n= (\\w+)").Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "PainPool1" }, XElement.Load(ScenePath(run, "T")).Elements("_ToolArtifacts").Select(a => (string)a.Element("_ArtId")));
        }

        [Fact]
        public async Task TheVisibilityToggleHidesTheMarkersAndTheSceneKeepsThemHidden()
        {
            await using HostRun run = await HostRun.Create(services: true);
            SaveSceneWith(run, Marker(0, "N01000003", "GrowthPool1"));
            const string Shown = "call UnityEngine.GameObject.Find Poolable(Clone)";
            // Find returns the marker before I0027 is clicked and prints an empty result
            // afterwards, because GameObject.Find skips inactive objects.
            string output = run.Start(Run(Open, LoadS, new[] { Shown, "click MM198", "frames 5", "click (icon I0027)", "frames 5", Shown }, SaveScene("T")));

            Assert.Equal(new[] { "Poolable(Clone) (UnityEngine.GameObject)", "" }, Regex.Matches(output, "\n= (.*)").Select(m => m.Groups[1].Value));
            XElement scene = XElement.Load(ScenePath(run, "T"));
            // Hiding is saved per tool in _ToolsUISceneElements, while the marker's own record
            // stays in T.
            Assert.Equal("false", (string)scene.Elements("_ToolsUISceneElements").Single(t => (string)t.Element("_ToolId") == "Growth").Element("_IsVisible"));
            Assert.Equal("GrowthPool1", (string)scene.Element("_ToolArtifacts").Element("_ArtId"));
        }

        // Growth sizes 0.01..0.05 in 2 steps (Assets/Prefabs/Modules/AnatomyToolsStartSettings.asset.json), shown as 1-based
        // steps: 0.02 is "2". #25 is the size stepper's increase button once the settings panel is open.
        [Fact]
        public async Task TheGrowthSizeStopsAtItsMaximumAndIsKeptWhenAnotherToolWasUsed()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Opens Growth's settings and dumps, raises the size twice and dumps, then switches to
            // Spur and back before a third dump.
            string output = run.Start(Run(OpenTools, new[] { "click MM198", "frames 5", "click (icon I0065)", "frames 5", "ui", "click #25", "click #25", "ui",
                "click MM199", "frames 5", "click MM198", "frames 5", "ui" }));

            // Captures the size shown after MM202 together with the line of button #25, including
            // any suffix on it.
            static string Size(string screen) => Regex.Match(screen, "\"MM202\"\n +(\"\\d\"\n +\\[25\\] button \\(icon I0004\\).*)\n").Groups[1].Value;
            Assert.Equal("\"2\"\n    [25] button (icon I0004)", Size(HostRun.Screen(output, 0)));
            // The first click reaches 3 and the second changes nothing, so 3 is the top step and
            // the button turns not interactable.
            Assert.Equal("\"3\"\n    [25] button (icon I0004) (not interactable)", Size(HostRun.Screen(output, 1)));
            // The third dump shows the size still at 3 after using Spur and coming back to Growth.
            Assert.Equal("\"3\"\n    [25] button (icon I0004) (not interactable)", Size(HostRun.Screen(output, 2)));
        }

        // ---- rules ----

        // Spur strokes are continuous: undo hides the whole last stroke and drops its records; redo brings it back once.
        [Fact]
        public async Task AnUndoneStrokeIsLeftOutOfTheSavedSceneAndRedoRestoresItOnce()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // One stroke of three Spur records in a _ToolArtifactGroups element, which load as one
            // group.
            SaveSceneWith(run, new XElement("_ToolArtifactGroups", new XElement("Group",
                new[] { "SpurPool11", "SpurPool12", "SpurPool13" }.Select(id => Marker(1, "N01000003", id, "ToolArtifact")))));
            // T is saved after UndoSpawn, and U is saved after RedoSpawn. U repeats SaveScene's
            // commands from MM0276 on, without clicking Scenes again.
            run.Start(Run(Open, LoadS, new[] { "click MM199", "frames 5", "call Spawner.UndoSpawn", "frames 5" }, SaveScene("T"),
                new[] { "call Spawner.RedoSpawn", "frames 5", "click MM0276", "frames 10", "type \"\" U", "click MM0294", "frames 10", "click MM0173", "frames 60" }));

            // Counts the records in each stroke group: T must have no group, and U one group of
            // three.
            static int[] Strokes(XElement scene) => scene.Elements("_ToolArtifactGroups").Select(g => g.Element("Group").Elements().Count()).ToArray();
            Assert.Empty(Strokes(XElement.Load(ScenePath(run, "T"))));
            Assert.Equal(new[] { 3 }, Strokes(XElement.Load(ScenePath(run, "U"))));
        }
    }
}
