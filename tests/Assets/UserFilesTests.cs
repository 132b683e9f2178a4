using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanteMex;
using Program.Tests.Dicom;
using UnityEngine;
using UnityVolumeRendering;
using Xunit;

namespace Program.Tests.Assets
{
    // Content and the user's own files from the start (host/), as guest with the licence set by the code's own call.
    public class UserFilesTests
    {
        private static readonly string[] Lobby =
            { "frames 400", "click LS26", "call LanteMex.AppManager.SetLicenceType Premium 1 1 user", "frames 600" };

        [Fact]
        public async Task RepairAsksThenClearsTheCachedContentAndTheNextStartDownloadsItAgain()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string cache = Path.Combine(run.DataDir, "persistent", "com.unity.addressables");
            string output = run.Start(Lobby.Concat(new[] { "press Purge", "frames 5", "ui", "click MM0176", "frames 5" }).ToArray());

            Assert.Contains("Dialogue:\n    \"Do you want to repair the application?", HostRun.Screen(output));
            Assert.False(Directory.Exists(cache));
            // The restart starts <dataPath with _Data as .exe>, a Windows player's program: here it is refused, after the quit.
            Assert.Single(Regex.Matches(output, @"\[Exception\]"));
            Assert.Contains("at PurgeBundles", output.Substring(output.IndexOf("[Exception]")));

            string next = run.Start("frames 400", "ui");
            Assert.NotEmpty(Directory.GetFiles(cache, "*.json"));
            Assert.Contains("== Login(Clone)", HostRun.Screen(next));
            Assert.DoesNotContain("[Exception]", next);
        }

        [Fact]
        public async Task TwoScansImportedInTheAssetPanelAreSavedWithTheirThumbnailsAndOpenFromTheLibrary()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string chest = Path.Combine(run.DataDir, "Chest"), knee = Path.Combine(run.DataDir, "Knee");
            DicomSeriesWriter.Write(chest, 4, 3, 3, 0.5, 2.0, 2.0, -1000.0, (x, y, z) => (short)(100 * z + 10 * y + x));
            DicomSeriesWriter.Write(knee, 5, 4, 2, 0.5, 2.0, 2.0, -1000.0, (x, y, z) => (short)(300 + x));
            string imported = run.Start(Lobby.Concat(new[] { "click MM0459", "frames 60", "click MM0460", "frames 5", "pick " + chest, "frames 200",
                "click MM0460", "frames 5", "pick " + knee, "frames 200", "ui" }).ToArray());
            string opened = run.Start(Lobby.Concat(new[] { "call LobbyManager.OpenDICOM", "frames 300", "click Library", "frames 20", "ui",
                "click Knee", "frames 200", "call DICOMInfoHolder.IsDICOM_Visible" }).ToArray());

            Assert.Contains("button \"Chest\"", HostRun.Screen(imported));
            Assert.Contains("button \"Knee\"", HostRun.Screen(imported));
            string files = Path.Combine(run.DataDir, "persistent", "User", "DICOM", "DICOM Files");
            Texture2D thumbnail = JsonUtility.FromJson<VolumeDatasetMetaData>(File.ReadAllText(Path.Combine(files, "Chest.metadata"))).Thumbnail;
            Assert.Equal((4, 3), (thumbnail.width, thumbnail.height));
            Assert.Equal(5, JsonUtility.FromJson<VolumeDatasetMetaData>(File.ReadAllText(Path.Combine(files, "Knee.metadata"))).Thumbnail.width);
            Assert.Contains("button \"Chest\"", HostRun.Screen(opened));
            Assert.Contains("= True", opened);
            Assert.DoesNotContain("[Exception]", imported + opened);
        }
    }
}
