using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanteMex;
using LanteMex.Utilities.Web;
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

    // The cloud jobs need an account with an e-mail, and the licence service grants no e-mail login (by rule): so the run is
    // host/'s player in this process, with the services, and after the guest lobby the account is signed in as a granted
    // login does (as UserAssetsManagerTests do). One start: the engine's static caches outlive a scene in one process.
    public class UserCloudFilesTests : PlayerTest, IAsyncLifetime
    {
        private const string Ann = "ann@example.com", Bob = "bob@example.com";
        private Servers.StandInServers _servers;
        private readonly TextWriter _console = Console.Out;

        public async Task InitializeAsync()
        {
            _servers = await Servers.StandInServers.StartAsync(0, HostRun.AssetsDir, Path.Combine(DataDir, "store"));
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", _servers.Hosts);
        }

        public async Task DisposeAsync() => await _servers.DisposeAsync();

        // The files' singleton outlives the scene in this process: the asset panel's gauge no longer listens to it.
        public override void Dispose()
        {
            Console.SetOut(_console);
            UserAssetsManager.Instance.OnStorageUpdated = null;
            base.Dispose();
        }

        private string Folder(string email, string type) => Directory.CreateDirectory(Path.Combine(DataDir, "persistent", HelperFunctions.ReplaceInvalidChars(email), type)).FullName;

        private static void Frames(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                UnityPlayer.RunFrames(1);
                System.Threading.Thread.Sleep(2);
            }
            Assert.True(done());
        }

        // What a granted login does before the lobby: the user's folder and files, local and in the cloud.
        private static void SignIn(string email)
        {
            AppManager.Instance._LoginManager.Email = email;
            AppManager.Instance.InitializeUserPath(email);
            bool ready = false;
            AppManager.Instance._UserAssetsManager.Initialize(() => ready = true);
            Frames(() => ready);
        }

        private static string Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Player.Command(command);
            }
            return Host.Player.Ui();
        }

        // I0109 uploads the first listed file not yet in the cloud: each upload is waited for before the next click.
        private static void UploadTwo(string fileType)
        {
            for (int count = 1; count <= 2; count++)
            {
                Run("frames 60", "click (icon I0109)");
                Frames(() => AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType(fileType).Cast<object>().Count() == count);
            }
            Run("frames 60");
        }

        [Fact]
        public void UploadedFilesAreListedOnceAtTheNextLoginAndSharedScenesArriveWithTheirNotes()
        {
            foreach (string name in new[] { "Chest", "Knee" })
            {
                File.WriteAllText(Path.Combine(Folder(Ann, "DICOM/DICOM Files"), name), "volume");
                File.WriteAllText(Path.Combine(Folder(Ann, "DICOM/DICOM Files"), name + ".metadata"),
                    JsonUtility.ToJson(new VolumeDatasetMetaData { FileName = name, Thumbnail = new Texture2D(2, 2) }));
            }
            foreach (string name in new[] { "Heart", "Lungs" })
            {
                File.WriteAllText(Path.Combine(Folder(Ann, "Scenes"), name), "<SceneXML />");
                File.WriteAllText(Path.Combine(Folder(Ann, "Scenes"), name + ".metadata"), "<SceneMetadataXML><_SceneName>" + name + "</_SceneName></SceneMetadataXML>");
                File.WriteAllText(Path.Combine(Folder(Ann, "Scenes"), name + ".res"), "<SceneImageData><_SceneName>" + name + " notes</_SceneName></SceneImageData>");
            }
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Host.Player.LoadScene();
            Run("frames 400", "click LS26", "call LanteMex.AppManager.SetLicenceType Premium 1 1 user", "frames 600");
            SignIn(Ann);
            // The panel was filled at the lobby, before the sign-in: choosing a tab lists the files again (#8 is the DICOM files tab).
            Run("click MM0459", "frames 60", "click MM0461");
            UploadTwo("anatomy_scene");
            Run("click #8");
            UploadTwo("dicom_file");

            SignIn(Ann);
            string scans = Run("click MM0461", "frames 30", "click #8", "frames 60"), scenes = Run("click MM0461", "frames 60");
            foreach ((string name, string screen) in new[] { ("Chest", scans), ("Knee", scans), ("Heart", scenes), ("Lungs", scenes) })
            {
                Assert.Single(Regex.Matches(screen, "button \"" + name + "\""));
            }
            Assert.Equal(2, Regex.Matches(scans, "icon I0131").Count);
            Assert.Equal(2, Regex.Matches(scenes, "icon I0131").Count);

            string[] hashes = AppManager.Instance._UserAssetsManager.EnumarateCloudFilesByType("anatomy_scene").Cast<FileData>().Select(f => f.unique_hash).ToArray();
            SignIn(Bob);
            foreach (string hash in hashes)
            {
                AssetFile received = null;
                AppManager.Instance._UserAssetsManager.DownloadFileFromHash(hash, a => received = a);
                Frames(() => received != null);
                Assert.Equal("<SceneImageData><_SceneName>" + received._Name + " notes</_SceneName></SceneImageData>", File.ReadAllText(received._ResoursesPath));
            }
            Assert.Equal(2, hashes.Length);
            Assert.False(log.ToString().Contains("[Exception]"), log.ToString());
        }
    }
}
