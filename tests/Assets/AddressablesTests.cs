/*
 * Starts the program once with the file services up, checks that no addressable path is reported
 * missing and that catalog JSON files were written to the persistent addressables cache, then
 * starts it again offline.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Assets
{
    public class AddressablesTests
    {
        [Fact]
        public async Task CatalogsDownloadAtTheFirstStartAndTheNextStartLoadsThemFromTheCacheOffline()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string first = run.Start("frames 400");
            string cache = Path.Combine(run.DataDir, "persistent", "com.unity.addressables");

            Assert.DoesNotContain("Addressable path not found", first);
            Assert.NotEmpty(Directory.GetFiles(cache, "*.json"));

            // With the services stopped, the second start can only load catalogs from the cache
            // written by the first; it must still reach the login screen and must not show MM0520.
            await run.StopServices();
            string screen = HostRun.Screen(run.Start("frames 400", "ui"));

            Assert.Contains("== Login(Clone)", screen);
            Assert.DoesNotContain("MM0520", screen);
        }
    }
}
