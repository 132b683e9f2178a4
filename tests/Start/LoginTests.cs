/*
 * Drives the login screen through scripted host starts and checks the dumped screens and call
 * results. Each test creates one HostRun with services running, then calls Start once per program
 * start with a list of commands. Later Starts see what earlier ones saved, which is how the cache,
 * saved credentials and chosen server are checked. As the assertions read it, Screen(output, 0) is
 * a start's first ui dump and Screen(output) its last.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Start
{
    // The login screen's jobs from the program's start (host/): the licence service stand-in refuses every login.
    public class LoginTests
    {
        /// <summary>
        /// Waits for the login screen, fills LS01, LS02 and LS03, clicks LS04 and leaves 200 frames
        /// for the reply. The refusal test and the auto-login test both use it.
        /// </summary>
        private static readonly string[] TypedLogin =
            { "frames 400", "type LS01 user@school.example", "type LS02 secret", "type LS03 KEY-1", "click LS04", "frames 200" };

        [Fact]
        public async Task LoginWithALicenceKeyShowsTheServicesRefusal()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The first ui dump catches the refusal dialogue. Clicking Ok and waiting 10 frames
            // closes it before the second dump, where LS03 must still hold the typed key.
            string output = run.Start(TypedLogin.Concat(new[] { "ui", "click Ok", "frames 10", "ui" }).ToArray());

            Assert.Contains("Dialogue:\n    \"This licence service grants no licence.\"", HostRun.Screen(output, 0));
            Assert.DoesNotContain("Dialogue:", HostRun.Screen(output));
            Assert.Contains("field \"LS03\" = \"KEY-1\"", HostRun.Screen(output));
            // The whole output, not only one screen, must lack the lobby canvas, so no dump of
            // this start reached the lobby.
            Assert.DoesNotContain("LobbyCanvas", output);
        }

        [Fact]
        public async Task ASecondStartWithoutTheServicesOpensTheLoginFromTheCache()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // This first start runs with the services up and leaves behind what the second start
            // reads.
            run.Start("frames 400");
            // Stopping the services between the two starts makes the second one run without them.
            await run.StopServices();
            string screen = HostRun.Screen(run.Start("frames 360", "ui"));

            Assert.Contains("Toast:\n    \"MM0370\"", screen);
            Assert.Contains("button \"LS04\"", screen);
        }

        // Offline, the fields must equal the saved credentials (empty here) and the saved expiry must not be past:
        // a refused or never granted licence keeps the expired default.
        [Fact]
        public async Task OfflineLoginChecksTheSavedCredentialsAndTheirExpiry()
        {
            await using HostRun run = await HostRun.Create(services: true);
            run.Start("frames 400");
            await run.StopServices();
            // The two LS04 clicks differ only in LS01: it is empty on the first (dialogue LS06)
            // and typed on the second (dialogue LS09).
            string output = run.Start("frames 400", "click LS04", "frames 60", "ui", "click Ok", "type LS01 user@school.example",
                "click LS04", "frames 60", "ui");

            Assert.Contains("Dialogue:\n    \"LS06\"", HostRun.Screen(output, 0));
            Assert.Contains("Dialogue:\n    \"LS09\"", HostRun.Screen(output));
        }

        [Fact]
        public async Task SavedCredentialsLogInAutomaticallyOnTheNextStartUnlessCancelled()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Only the typed login runs in this start, and its refused attempt leaves the
            // credentials that the next two starts read.
            run.Start(TypedLogin);
            // After 340 frames the login screen shows the saved LS01 and LS25. The next 300 frames
            // let the automatic login end in the refusal.
            string auto = run.Start("frames 340", "ui", "frames 300", "ui");
            // Clicking MM0301 at the same point leaves neither LS25 nor any dialogue after the
            // same 300 frames.
            string cancelled = run.Start("frames 340", "click MM0301", "frames 300", "ui");

            Assert.Contains("field \"LS01\" = \"user@school.example\"", HostRun.Screen(auto, 0));
            Assert.Contains("\"LS25\"", HostRun.Screen(auto, 0));
            Assert.Contains("\"This licence service grants no licence.\"", HostRun.Screen(auto));
            Assert.DoesNotContain("Dialogue:", HostRun.Screen(cancelled));
            Assert.DoesNotContain("\"LS25\"", HostRun.Screen(cancelled));
        }

        [Fact]
        public async Task TheChosenServerIsKeptForTheNextStart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The server is only chosen here; the next start's dropdown label shows it was kept.
            run.Start("frames 400", "choose 简体中文");

            Assert.Contains("dropdown \"简体中文\"", HostRun.Screen(run.Start("frames 400", "ui")));
        }

        // The licence name picks its settings: Guest, Premium, and any other name (Standard).
        [Fact]
        public async Task TheLicenceNameSelectsItsSettings()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Each call prints its result on a line starting with "= ", and the regex at the end
            // collects these in order.
            const string has = "call LanteMex.AppManager.LicenseHasModule ";
            // Guest login through LS26 gives False for Dicom. SetLicenceType Premium gives True.
            // Standard gives False for Dicom but True for Quiz, which yields "False True False
            // True".
            string output = run.Start("frames 400", "click LS26", "frames 300", has + "Dicom",
                "call LanteMex.AppManager.SetLicenceType Premium 1 1 user", has + "Dicom",
                "call LanteMex.AppManager.SetLicenceType Standard 0 0 no", has + "Dicom", has + "Quiz");

            Assert.Equal("False True False True", string.Join(" ", Regex.Matches(output, "^= (\\w+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value)));
        }
    }
}
