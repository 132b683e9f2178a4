/*
 * Each test builds one command script for the program that HostRun starts. Imported writes two
 * synthetic series into the run's data folder, puts the shared start from Open and one Library
 * import per series in front, and adds the test's own steps from Scan, Save and Load at the end.
 * After the run, Scene reads a saved scene back by name, and the tests compare its fields. Every
 * test also requires that the output holds no "[Exception]" line.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Dicom
{
    // The user's own two series imported from the Library (guest, licence set with the code's own call): A of 5×4×4
    // voxels at 3.0×3.2×12 mm, B of 3×2×3 at 4.5×3×12 mm; B is open after the imports. Scenes are saved and loaded
    // through the Scenes panel.
    public class DicomScenesTests
    {
        /// <summary>
        /// This start is shared by every script, and the second start of ASceneLoadsWithNoScanOpen
        /// replays it alone, so that scene is loaded without any import.
        /// </summary>
        private static readonly string[] Open =
        {
            "frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 1 0 user",
            "call LobbyManager.OpenDICOM", "frames 300",
        };

        /// <summary>
        /// The steps run in this order: Open, the import of A, the import of B, then the given
        /// commands, so B is the last series imported when the commands begin.
        /// </summary>
        private static string[] Imported(HostRun run, params string[] commands)
        {
            string a = Path.Combine(run.DataDir, "A"), b = Path.Combine(run.DataDir, "B");
            // Each raw voxel value spells its own coordinate as 100z + 10y + x, so the last voxel
            // of A (x 4, y 3, z 3) holds 334.
            DicomSeriesWriter.Write(a, 5, 4, 4, 3.0, 12.0, 1.0, -1000.0, (x, y, z) => (short)(100 * z + 10 * y + x), rowSpacing: 3.2);
            DicomSeriesWriter.Write(b, 3, 2, 3, 4.5, 12.0, 1.0, -1000.0, (x, y, z) => (short)(100 * z + 10 * y + x), rowSpacing: 3.0);
            // The picked path is the full folder path, while Scan later clicks only the bare names
            // A and B.
            return Open.Concat(new[] { a, b }.SelectMany(f => new[] { "click Library", "frames 20", "click MM0295", "frames 5", "pick " + f, "frames 200" }))
                .Concat(commands).ToArray();
        }

        private static string[] Scan(string name) => new[] { "click Library", "frames 20", "click " + name, "frames 200" };

        private static string[] Save(string name) =>
            new[] { "click Scenes", "frames 5", "type \"Enter new Scene name...\" " + name, "click MM0296", "frames 30" };

        private static string[] Load(string name) => new[] { "click Scenes", "frames 5", "click " + name, "frames 100" };

        /// <summary>
        /// Single() throws if there is no folder named Scene Files anywhere under the data folder,
        /// or more than one; the scene file has the bare scene name and holds gzip-compressed JSON.
        /// </summary>
        private static JObject Scene(HostRun run, string name)
        {
            string folder = Directory.GetDirectories(run.DataDir, "Scene Files", SearchOption.AllDirectories).Single();
            using StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(Path.Combine(folder, name)), CompressionMode.Decompress));
            return JObject.Parse(reader.ReadToEnd());
        }

        private static float[] Xyz(JToken v) => new[] { (float)v["x"], (float)v["y"], (float)v["z"] };

        // Hue 120 of 360, saturation 360 of 360, brightness 180 of 360: pure green at half brightness.
        [Fact]
        public async Task APickedColourIsTheHsvChosen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Imported(run, "click Colorize", "frames 10", "click I0055", "click I0105", "click DICOMColorNode(Clone)",
                "slide Hue 120", "slide Saturation 360", "slide Brightness 180", "click MM0276", "frames 10", "type \"\" Green", "click MM0176", "frames 20"));

            // The scheme file takes the name typed for it, Green, sits in the one Color Scheme
            // Files folder, and holds plain JSON, unlike a scene file.
            string scheme = Path.Combine(Directory.GetDirectories(run.DataDir, "Color Scheme Files", SearchOption.AllDirectories).Single(), "Green");
            JToken colour = JObject.Parse(File.ReadAllText(scheme))["colourPoints"][0]["colourValue"];
            // Hue 120 of 360 is a third of the circle, where green equals the brightness (0.5),
            // and red and blue equal brightness × (1 − saturation) = 0.
            Assert.Equal(new[] { 0f, 0.5f, 0f }, new[] { (float)colour["r"], (float)colour["g"], (float)colour["b"] });
            Assert.DoesNotContain("[Exception]", output);
        }

        // The box is saved on A near its limit (0.048 × 2 + 1 / 2 = 0.596), then loaded while B, of a smaller limit, is open.
        [Fact]
        public async Task ASavedCutoutBoxLoadsBackTheSame()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Imported(run, Scan("A").Concat(new[] { "click Cutoff", "frames 5", "click I0115", "slide CutoffScale 0.5",
                "slide CutoffX 0.59", "slide CutoffY 0.4", "slide CutoffZ -0.55" }).Concat(Save("Box")).Concat(Scan("B")).Concat(Load("Box"))
                .Concat(Save("Again")).ToArray()));

            JObject saved = Scene(run, "Box"), again = Scene(run, "Again");
            // The saved x is the negated X slider (0.59 → -0.59), y is the negated Z slider (-0.55
            // → 0.55), and z is the Y slider (0.4).
            Assert.Equal(new[] { -0.59f, 0.55f, 0.4f }, Xyz(saved["_CutOutBoxPosition"]));
            // Again is saved after Box is loaded onto B, so equal positions mean the load kept the
            // position that was saved on A.
            Assert.Equal(Xyz(saved["_CutOutBoxPosition"]), Xyz(again["_CutOutBoxPosition"]));
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, Xyz(again["_CutOutBoxScale"]));
            Assert.DoesNotContain("[Exception]", output);
        }

        // Scan size × spacing in metres: A 15 × 12.8 × 48 mm, B 13.5 × 6 × 36 mm; after import, after a scene load and on
        // the scan opened next.
        [Fact]
        public async Task TheVolumeIsSizedFromEachScan()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Imported(run, Save("B").Concat(Load("B")).Concat(Save("B2"))
                .Concat(Scan("A")).Concat(Save("A2")).ToArray()));

            float[] a = { 0.015f, 0.0128f, 0.048f }, b = { 0.0135f, 0.006f, 0.036f };
            foreach ((string scene, float[] scale) in new[] { ("B", b), ("B2", b), ("A2", a) })
            {
                float[] saved = Xyz(Scene(run, scene)["_VolumePreset"]["_Scale"]);
                // Each axis is compared within 1e-5; on failure the message names the scene and
                // its saved scale.
                Assert.True(scale.Zip(saved, (x, y) => System.Math.Abs(x - y) < 1e-5f).All(ok => ok), scene + ": " + string.Join(", ", saved));
            }
            Assert.DoesNotContain("[Exception]", output);
        }

        [Fact]
        public async Task ASceneLoadsWithNoScanOpen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start(Imported(run, Save("S")));
            // A second start of the same run keeps the data folder, so scene S from the first
            // start is loaded in a module opened without any import.
            string output = run.Start(Open.Concat(Load("S")).Append("call DICOMInfoHolder.IsDICOM_Visible").ToArray());

            Assert.Contains("IsDICOM_Visible\n= True", output);
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
