/*
 * Seeds one favourite in the User/links XML and opens the web tool from the lobby. It then checks
 * the browser controls in three ui dumps: on opening, after following the favourite, and after
 * going back. Browser keeps only the four-space-indented lines under the WebViewController header,
 * so index 0 is the forward control.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Assets
{
    public class WebViewTests
    {
        // The browser panel's controls as ui lists them: forward, back, favourite, favourites, minimise, maximise, close.
        // Back and forward are updated by the controller's 500 ms real-time timer, hence the waits.
        private static string[] Browser(string screen) =>
            screen.Substring(screen.IndexOf("WebViewController(Clone):\n")).Split('\n').Skip(1).TakeWhile(l => l.StartsWith("    ")).ToArray();

        [Fact]
        public async Task TheWebToolOpensThePageFollowsAFavouriteAndGoesBack()
        {
            await using HostRun run = await HostRun.Create(services: true);
            Directory.CreateDirectory(Path.Combine(run.DataDir, "persistent", "User"));
            File.WriteAllText(Path.Combine(run.DataDir, "persistent", "User", "links"),
                "<FavoriteLinks><Links>https://help.example/knowledge-base/</Links></FavoriteLinks>");

            string output = run.Start("frames 400", "click LS26", "frames 300", "click MM0419", "frames 900", "click Tools", "frames 60",
                "click MM0401", "frames 120", "wait 600", "frames 5", "ui", "click (icon I0019)", "frames 5", "click https://help.example/knowledge-base/",
                "frames 120", "wait 600", "frames 5", "ui", "click #2", "frames 120", "wait 600", "frames 5", "ui");
            string[] opened = Browser(HostRun.Screen(output, 0)), followed = Browser(HostRun.Screen(output, 1)), back = Browser(HostRun.Screen(output, 2));

            // On the first page there is no history, so back is not interactable, and the
            // favourite toggle is off because the page is not a favourite.
            Assert.Equal("    [2] button (icon I0004) (not interactable)", opened[1]);
            Assert.Equal("    [3] toggle (icon I0020) off", opened[2]);
            // Following the favourite makes back usable, and the toggle shows on because the new
            // page is in the favourites list.
            Assert.Equal("    [2] button (icon I0004)", followed[1]);
            Assert.Equal("    [3] toggle (icon I0021) on", followed[2]);
            // After clicking back (#2), forward becomes usable, back is disabled again, and the
            // toggle returns to off for the first page.
            Assert.Equal("    [1] button (icon I0004)", back[0]);
            Assert.Equal("    [2] button (icon I0004) (not interactable)", back[1]);
            Assert.Equal("    [3] toggle (icon I0020) off", back[2]);
        }
    }
}
