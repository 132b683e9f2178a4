/*
 * Exercises UserAssetsManager against file servers started inside the test process. Each test
 * begins signed in with a Premium licence and an indexed manager, then uploads, lists, downloads,
 * deletes or shares files of type dicom_file. Every asynchronous manager call runs as a coroutine
 * on the CoroutineInvoker, and Run pumps it frame by frame until a callback sets its done flag, an
 * error callback fills _error, or 2000 frames pass. Login reruns the manager's initialization, so
 * the cloud list reflects the server after each change. SignIn switches the user path before that.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Utilities.Web;
using UnityEngine;
using Xunit;

namespace Program.Tests.Assets
{
    // The user's files as UserAssetsManager keeps them after a login (the AppManager is there but not started), with the
    // file service of stubs/Servers in this process.
    public class UserAssetsManagerTests : PlayerTest, IAsyncLifetime
    {
        /// <summary>
        /// Started for each test with its store under this test's DataDir, and disposed in
        /// DisposeAsync.
        /// </summary>
        private Servers.StandInServers _servers;
        private UserAssetsManager _assets;
        /// <summary>
        /// Set by the error callbacks. Run stops pumping as soon as it is non-null and fails with
        /// its text.
        /// </summary>
        private string _error;

        public async Task InitializeAsync()
        {
            _servers = await Servers.StandInServers.StartAsync(0, HostRun.AssetsDir, Path.Combine(DataDir, "store"));
            // Set before the AppManager is created and before any request is made.
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", _servers.Hosts);
            GameObject scene = StandInAssets.LoadPrefab("Assets/Scenes/Main.prefab");
            AppManager app = UnityEngine.Object.Instantiate(scene.transform.Find("AppManager").gameObject).GetComponent<AppManager>();
            // The instance, login manager and licence that the manager uses are set by hand in the
            // next lines.
            app.enabled = false;
            AppManager.Instance = app;
            app._LoginManager = new LoginManager();
            app.SetLicenceType(new AppLicenceType("Premium", 1, 1, "no"));
            // Run starts every coroutine through CoroutineInvoker.Instance, so one must exist
            // before the first SignIn.
            new GameObject("CoroutineInvoker").AddComponent<CoroutineInvoker>();
            _assets = UserAssetsManager.Instance;
            SignIn("ann@example.com");
        }

        private void SignIn(string email)
        {
            AppManager.Instance._LoginManager.Email = email;
            AppManager.Instance.InitializeUserPath(email);
            Login();
        }

        public async Task DisposeAsync() => await _servers.DisposeAsync();

        // What the login does: index the local folders and the cloud list.
        private void Login()
        {
            bool ready = false;
            // OnLoop starts Initialize one frame later. Its completion callback is the only signal
            // Login waits for.
            Run(OnLoop(() => _assets.Initialize(() => ready = true)), () => ready);
        }

        /// <summary>
        /// Turns a plain call into a coroutine that waits one frame before making it. Used for
        /// manager methods that do not return an enumerator.
        /// </summary>
        private static IEnumerator OnLoop(Action action)
        {
            yield return null;
            action();
        }

        private void Run(IEnumerator work, Func<bool> done)
        {
            // The code awaits Task.Delay (wall clock) between polls of a request, so frames are paced.
            CoroutineInvoker.Instance.StartCoroutine(work);
            // At most 2000 frames, which is about 4 s of 2 ms sleeps plus frame time. The loop
            // also stops early when done or when _error is set.
            for (int i = 0; i < 2000 && !done() && _error == null; i++)
            {
                UnityPlayer.RunFrames(1);
                Thread.Sleep(2);
            }
            // The failure message is _error if an error callback fired, and "timed out" otherwise.
            Assert.True(done(), _error ?? "timed out");
        }

        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        private FileData Upload(string name)
        {
            // The upload sends the bytes of the local copy that the test added earlier, with an
            // empty JSON object as metadata.
            AssetFile local = _assets.GetLocalAssetFile(name, "dicom_file");
            FileData uploaded = null;
            Run(_assets.AddCloudFile(new PostFileForm(local.GetFileBytes(), name, Bytes("{}"), "dicom_file"), f => uploaded = f, e => _error = e),
                () => uploaded != null);
            return uploaded;
        }

        /// <summary>
        /// Tests call Login before reading this, so the list is rebuilt from the server.
        /// </summary>
        private FileData[] Cloud() => _assets.EnumarateCloudFilesByType("dicom_file").Cast<FileData>().ToArray();

        [Fact]
        public void AFileUploadedIsListedAtTheNextLoginDownloadsAndDeletes()
        {
            _assets.AddLocalAssetFile("Heart", "dicom_file", Bytes("volume"), Bytes("{}"));
            FileData uploaded = Upload("Heart");

            // A fresh login must list exactly one cloud file, with the uploaded hash.
            Login();
            Assert.Equal(uploaded.unique_hash, Assert.Single(Cloud()).unique_hash);

            // The local copy is removed first, so the download has to write the file again from
            // the cloud.
            _assets.DeleteLocalAssetFile("Heart", "dicom_file");
            AssetFile downloaded = null;
            Run(OnLoop(() => _assets.DownloadFile(Cloud()[0], a => downloaded = a, e => _error = e)), () => downloaded != null);
            Assert.Equal("volume", File.ReadAllText(downloaded._FilePath));

            bool deleted = false;
            Run(_assets.DeleteCloudFile("Heart", "dicom_file", () => deleted = true, e => _error = e), () => deleted);
            // After the cloud delete, a new login lists nothing, while the downloaded local file
            // stays.
            Login();
            Assert.Empty(Cloud());
            Assert.True(_assets.LocalAssetFileExists("Heart", "dicom_file"));
        }

        [Fact]
        public void ANameAlreadyTakenIsRefusedLocallyAndInTheCloudWithoutSending()
        {
            _assets.AddLocalAssetFile("Heart", "dicom_file", Bytes("volume"), Bytes("{}"));
            FileData uploaded = Upload("Heart");

            // A second local file with a taken name is refused through the returned task's state.
            Assert.Equal(AssetFileTaskState.NameExistsError, _assets.AddLocalAssetFile("Heart", "dicom_file", Bytes("other"), Bytes("{}"))._State);
            string code = null;
            FileData existing = null;
            bool complete = false;
            // This overload takes two more callbacks: one for a name already in the cloud, which
            // receives a code and the existing entry, and one at completion. The success callback
            // must not fire.
            Run(_assets.AddCloudFile(new PostFileForm(Bytes("other"), "Heart", Bytes("{}"), "dicom_file"), f => _error = "uploaded", e => _error = e,
                (c, f) => { code = c; existing = f; }, () => complete = true), () => complete);

            Assert.Equal("MM0371", code);
            Assert.Equal(uploaded.unique_hash, existing.unique_hash);
            Login();
            Assert.Single(Cloud());
        }

        [Fact]
        public void AnUploadOverTheStorageQuotaIsRefusedWithoutSending()
        {
            // The quota is lowered to 1 and restored in finally, because the manager is reached
            // through the static Instance.
            long max = _assets._CloudStorageSizeMax;
            _assets._CloudStorageSizeMax = 1;
            try
            {
                string error = null;
                // 2048 bytes exceed the limit of 1, so MM0382 must come back through the error
                // callback. The later Login confirms that the server holds no file.
                Run(_assets.AddCloudFile(new PostFileForm(new byte[2048], "Heart", Bytes("{}"), "dicom_file"), f => _error = "uploaded", e => error = e),
                    () => error != null);

                Assert.Equal("MM0382", error);
                Login();
                Assert.Empty(Cloud());
            }
            finally
            {
                _assets._CloudStorageSizeMax = max;
            }
        }
    
        [Fact]
        public void AFileSharedByItsHashDownloadsIntoAnotherUsersFiles()
        {
            _assets.AddLocalAssetFile("Heart", "dicom_file", Bytes("volume"), Bytes("{}"));
            string hash = Upload("Heart").unique_hash;

            // Switching to a second email moves the user path, so the file can only arrive through
            // the hash.
            SignIn("bob@example.com");
            AssetFile received = null;
            Run(OnLoop(() => _assets.DownloadFileFromHash(hash, a => received = a, f => _error = "exists", e => _error = e, e => _error = e)),
                () => received != null);

            // A dicom_file is saved under DICOM/DICOM Files in the receiving user's path, with the
            // name it was uploaded under.
            Assert.Equal(Path.Combine(AppManager.Instance._UserPath, "DICOM", "DICOM Files", "Heart"), received._FilePath);
            Assert.Equal("volume", File.ReadAllText(received._FilePath));
        }

        [Fact]
        public void ASharedFileAlreadyHereOrOfAModuleTheLicenceLacksIsNotSaved()
        {
            _assets.AddLocalAssetFile("Heart", "dicom_file", Bytes("volume"), Bytes("{}"));
            string hash = Upload("Heart").unique_hash;
            ResultGetFileData existing = null;
            // The uploading user asking for its own hash gets the already-exists callback with the
            // server's entry instead of a save.
            Run(OnLoop(() => _assets.DownloadFileFromHash(hash, a => _error = "saved", f => existing = f, e => _error = e, e => _error = e)),
                () => existing != null);
            Assert.Equal("Heart", existing.name);

            // Under a Guest licence, a second user's request for the same hash is refused with
            // MM0505 through the first error callback, and no local file is written.
            AppManager.Instance.SetLicenceType(new AppLicenceType("Guest", 0, 0, "no"));
            SignIn("bob@example.com");
            string refused = null;
            Run(OnLoop(() => _assets.DownloadFileFromHash(hash, a => _error = "saved", f => _error = "exists", e => refused = e, e => _error = e)),
                () => refused != null);

            Assert.Equal("MM0505", refused);
            Assert.False(_assets.LocalAssetFileExists("Heart", "dicom_file"));
        }
    }
}
