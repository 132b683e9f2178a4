using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Program.Tests.Start
{
    // The menu the login screen offers (its "Languages" toggle opens it: options, themes, languages), log out and quit.
    public class MenuTests
    {
        /// <summary>
        /// Waits for the login screen, opens the menu through Languages and lets it settle; tests
        /// append their own steps.
        /// </summary>
        private static readonly string[] Menu = { "frames 400", "click Languages", "frames 30" };

        // The [n] of a language's primary (0) or secondary (1) toggle in a `ui` listing.
        private static string Toggle(string screen, string language, int which) =>
            "#" + Regex.Matches(screen, "\\[(\\d+)\\] toggle \\(icon I0026 beside \"" + language + "\"\\)")[which].Groups[1].Value;

        /// <summary>
        /// Gives the on/off word after each of the language's toggles in listing order, joined by
        /// spaces: primary on and secondary off reads "on off".
        /// </summary>
        private static string States(string screen, string language) =>
            string.Join(" ", Regex.Matches(screen, "toggle \\(icon I0026 beside \"" + language + "\"\\) (on|off)").Select(m => m.Groups[1].Value));

        [Fact]
        public async Task SwitchedLanguagesAreKeptForTheNextStart()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string first = HostRun.Screen(run.Start(Menu.Append("ui").ToArray()));
            // Clicks Latin's primary and English's secondary toggle by the numbers read from the
            // first start's listing, so those numbers must match on this start.
            run.Start(Menu.Concat(new[] { "click " + Toggle(first, "Latin", 0), "click " + Toggle(first, "English", 1), "frames 10" }).ToArray());
            string next = HostRun.Screen(run.Start(Menu.Append("ui").ToArray()));

            // English starts as primary and Latin as secondary; the next start must show them
            // swapped, so the switch has to be saved.
            Assert.Equal("on off", States(first, "English"));
            Assert.Equal("off on", States(first, "Latin"));
            Assert.Equal("off on", States(next, "English"));
            Assert.Equal("on off", States(next, "Latin"));
        }

        [Fact]
        public async Task LogoutFromAModuleReturnsToTheLoginScreen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Guest login (LS26), open MM0419, then log out through the code's own call rather
            // than a button.
            string screen = HostRun.Screen(run.Start("frames 400", "click LS26", "frames 300", "click MM0419", "frames 300",
                "call LanteMex.AppManager.LogoutFromModule", "frames 300", "ui"));

            Assert.Contains("== Login(Clone)", screen);
            Assert.Contains("button \"LS26\"", screen);
            Assert.DoesNotContain("AnatomyModule(Clone)", screen);
        }

        [Fact]
        public async Task LogoutFromTheLobbyReturnsToTheLoginScreen()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string screen = HostRun.Screen(run.Start("frames 400", "click LS26", "frames 300", "call LanteMex.AppManager.LogoutFromModule", "frames 300", "ui"));

            Assert.Contains("== Login(Clone)", screen);
            Assert.DoesNotContain("LobbyCanvasPC(Clone)", screen);
        }

        // Log out (MM220, confirmed) forgets the saved credentials: the next start has nothing to log in with.
        [Fact]
        public async Task LogoutForgetsTheSavedCredentials()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // Logs in with typed credentials, confirms with Ok, then in the menu picks MM220 and
            // confirms with MM0176.
            string output = run.Start("frames 400", "type LS01 user@school.example", "type LS02 secret", "type LS03 KEY-1", "click LS04",
                "frames 200", "click Ok", "click Languages", "frames 30", "click MM220", "frames 30", "click MM0176", "frames 60", "ui");
            string next = HostRun.Screen(run.Start("frames 600", "ui"));

            Assert.Contains("field \"LS01\" = \"\"", HostRun.Screen(output));
            // On the next start the key field is empty and no dialogue shows up.
            Assert.Contains("field \"LS03\" = \"\"", next);
            Assert.DoesNotContain("Dialogue:", next);
        }

        [Fact]
        public async Task QuitEndsTheProgramAndPostsTheAnalytics()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(Menu.Concat(new[] { "click MM0034", "frames 30", "click MM0176", "ui" }).ToArray());

            // No echo of the trailing ui, so the program ended on the confirmed MM0034 before
            // reading it.
            Assert.DoesNotContain("> ui", output);
            string path = Path.Combine(run.DataDir, "store", "analytics", "guest.jsonl");
            // Polls every 100 ms, up to 100 times (about ten seconds), until the guest's analytics
            // file exists.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
            {
                await Task.Delay(100); // the services may still be writing the post that arrived just before the exit
            }
            string[] posts = File.ReadAllLines(path);
            // Exactly one post with no functionalities, as the run only opened the menu and quit.
            Assert.Equal("{\"product_type\":\"windows\",\"functionalities\":{}}", Assert.Single(posts));
        }
    }
}
