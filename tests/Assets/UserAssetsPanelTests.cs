/*
 * Seeds one scan file named Heart and its JSON metadata in the user's DICOM folder, then drives
 * the player from guest login to the asset panel and through the delete sequence. The test asserts
 * on the two ui dumps in order: the first must list Heart under UserAssets with a "1/1" count, and
 * the second must show MM0454 without Heart. The file must also be gone from disk.
 */
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityVolumeRendering;
using Xunit;

namespace Program.Tests.Assets
{
    public class UserAssetsPanelTests
    {
        [Fact]
        public async Task TheAssetManagementTileListsTheUsersFilesAndDeletesOne()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string dicom = Path.Combine(run.DataDir, "persistent", "User", "DICOM", "DICOM Files");
            Directory.CreateDirectory(dicom);
            File.WriteAllText(Path.Combine(dicom, "Heart"), "volume");
            File.WriteAllText(Path.Combine(dicom, "Heart.metadata"), JsonUtility.ToJson(new VolumeDatasetMetaData { FileName = "Heart", Thumbnail = new Texture2D(2, 2) }));

            string output = run.Start("frames 400", "click LS26", "call LanteMex.AppManager.SetLicenceType AssetManagment 0 1 no", "frames 600",
                "click MM0459", "frames 60", "ui", "click (icon I0116)", "frames 10", "click MM0176", "frames 10", "ui");
            string listed = HostRun.Screen(output, 0), after = HostRun.Screen(output, 1);

            Assert.Contains("UserAssets:", listed);
            Assert.Contains("button \"Heart\"", listed);
            Assert.Contains("\"1/1\"", listed);
            Assert.Contains("\"MM0454\"", after);
            Assert.DoesNotContain("Heart", after);
            Assert.False(File.Exists(Path.Combine(dicom, "Heart")));
        }
    }
}
