/*
 * Checks the menu's language, theme, quality and logout screens over one or two host starts each,
 * reading saved state from the run's data folder. Menu reaches the login screen and opens its
 * Languages toggle, and InMenu puts those steps before a test's own commands. Pack builds the path
 * of a language pack file under the data folder's persistent folder, so a test can see packs being
 * written and deleted.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Start
{
    // The menu's screens (options, themes, languages) as a user reaches them from the start: from the login screen's
    // "Languages" toggle, and from the DICOM, quiz and Examverse modules' own menus.
    public class StartScreensTests
    {
        private static readonly string[] Menu = { "frames 400", "click Languages", "frames 30" };

        private static string[] InMenu(params string[] commands) => Menu.Concat(commands).ToArray();

        /// <summary>
        /// Index 2 and index 3 are where the test expects the French and Italian downloads to be
        /// written.
        /// </summary>
        private static string Pack(HostRun run, int index) => Path.Combine(run.DataDir, "persistent", "L-E_" + index + ".xml");

        [Fact]
        public async Task TwoMoreLanguagePacksAreDownloadedKeptForTheNextStartAndRemoved()
        {
            // These are the toggles with icon I0096 beside each language name; the same name
            // beside I0026 is a different toggle, asserted on its own.
            const string French = "(icon I0096 beside \"Français\")", Italian = "(icon I0096 beside \"Italiano\")";
            await using HostRun run = await HostRun.Create(services: true);
            // The first start clicks each language's I0096 toggle and allows 60 frames for each
            // download.
            string first = run.Start(InMenu("click " + French, "frames 60", "click " + Italian, "frames 60"));
            // This is checked between the two starts, because the second start removes both files.
            bool downloaded = File.Exists(Pack(run, 2)) && File.Exists(Pack(run, 3));
            // The second start dumps the panel, clicks the same toggles again and dumps once more:
            // the first dump must show both on after the restart, the last must show both off.
            string second = run.Start(InMenu("ui", "click " + French, "frames 30", "click " + Italian, "frames 30", "ui"));

            Assert.True(downloaded);
            Assert.DoesNotContain("not downloaded", first);
            Assert.Contains("toggle " + French + " on", HostRun.Screen(second, 0));
            Assert.Contains("toggle " + Italian + " on", HostRun.Screen(second, 0));
            // The trailing newline pins the match to the end of that toggle's line, so no suffix
            // may follow "off".
            Assert.Contains("toggle (icon I0026 beside \"Français\") off\n", HostRun.Screen(second, 0)); // selectable
            Assert.Contains("toggle " + French + " off", HostRun.Screen(second));
            Assert.Contains("toggle " + Italian + " off", HostRun.Screen(second));
            // The second pair of clicks must have deleted both pack files.
            Assert.False(File.Exists(Pack(run, 2)) || File.Exists(Pack(run, 3)));
            Assert.DoesNotContain("[Exception]", first + second);
        }

        [Fact]
        public async Task AChosenThemeIsKeptAtTheNextStart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Only Dark is clicked; the next start's panel must show Dark on and Blue off.
            string first = run.Start(InMenu("click Dark", "frames 10"));
            string next = run.Start(InMenu("ui"));

            Assert.Contains("toggle \"Blue\" off", HostRun.Screen(next));
            Assert.Contains("toggle \"Dark\" on", HostRun.Screen(next));
            Assert.DoesNotContain("[Exception]", first + next);
        }

        [Fact]
        public async Task AnEmptySavedThemeStartsWithTheFirstTheme()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // SelectedTheme is written empty before the first start, which must still fall back to
            // Blue and raise no exception.
            File.WriteAllText(Path.Combine(run.DataDir, "playerprefs.json"), "{ \"SelectedTheme\": \"\" }");
            string output = run.Start(InMenu("ui"));

            Assert.Contains("== Login(Clone)", HostRun.Screen(output));
            Assert.Contains("toggle \"Blue\" on", HostRun.Screen(output));
            Assert.DoesNotContain("[Exception]", output);
        }

        // High is MM0435; the saved level (0 high, 1 low) is what SetQuality applied and what the next panel shows.
        [Fact]
        public async Task LowThenHighQualityApplyFromTheLoginAndTheModuleOptions()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // GetQualityLevel is called after Low on the login screen and again after MM0435 in
            // the anatomy module's Settings. The ui dumps before MM0435 show the login panel and
            // then the module's panel.
            string output = run.Start(InMenu("click Low", "frames 5", "call PlayerRegistry.GetQualityLevel", "ui", "click LS26", "frames 300",
                "click MM0419", "frames 600", "click Settings", "frames 10", "ui", "click MM0435", "frames 5", "call PlayerRegistry.GetQualityLevel"));

            // The result for Low must come before the result for MM0435 in the output.
            Assert.Matches("(?s)= 1\n.*= 0\n", output);
            // Both dumps come before the MM0435 click, so both must still show Low on: the
            // module's panel reads the level chosen on the login screen.
            foreach (string screen in new[] { HostRun.Screen(output, 0), HostRun.Screen(output, 1) })
            {
                Assert.Contains("toggle \"Low\" on", screen);
                Assert.Contains("toggle \"MM0435\" off", screen);
            }
            Assert.Contains("== AnatomyCanvasPC(Clone)", HostRun.Screen(output, 1));
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM220 asks (MM0176 is yes); the menu opens with Settings in the DICOM module and MM0116 in the quiz and Examverse.
        [Fact]
        public async Task LogoutWithConfirmationFromTheDicomQuizAndExamverseMenus()
        {
            (string open, string menu, string module)[] modules =
            {
                ("call LobbyManager.OpenDICOM", "Settings", "DICOMModule"),
                ("call LobbyManager.OpenQuiz", "MM0116", "QuizModule"),
                ("call LobbyManager.OpenExamVerse", "MM0116", "ExamverseCanvas"),
            };
            // Each module gets its own HostRun, so no state carries over, and await using disposes
            // each one at the end of its pass.
            foreach (var (open, menu, module) in modules)
            {
                await using HostRun run = await HostRun.Create(services: true);
                // SetLicenceType Premium 1 0 is applied after the guest login and before the
                // module opens. The menu is opened and MM220 clicked, and the dialogue is dumped
                // before MM0176 confirms it.
                string output = run.Start("frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.SetLicenceType Premium 1 0 user",
                    open, "frames 300", "click " + menu, "frames 10", "click MM220", "frames 10", "ui", "click MM0176", "frames 300", "ui");

                string asked = HostRun.Screen(output, 0), after = HostRun.Screen(output);
                Assert.Contains("Dialogue:\n    \"MM220\"\n    [1] button \"MM0176\"", asked);
                Assert.Contains("== " + module + "(Clone)", asked);
                Assert.Contains("== Login(Clone)", after);
                Assert.Contains("button \"LS26\"", after);
                // After logout the module's canvas name must be gone from the final dump.
                Assert.DoesNotContain(module, after);
                Assert.DoesNotContain("[Exception]", output);
            }
        }
    }
}
