using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using static Program.Tests.Anatomy.AnatomyTests;

namespace Program.Tests.Anatomy
{
    // The anatomy module's Scenes, Topographic and 360 video panels, from the lobby as a guest (tile MM0419).
    public class AnatomyPanelsTests
    {
        // The Scenes toggle shows note MM0442 to users who cannot write questions; MM0276 saves as (MM0331, name, MM0294),
        // then the tag list (MM0173 keeps the chosen tags).
        private static readonly string[] OpenScenes = { "click Scenes", "frames 30", "click Ok", "frames 30" };

        private static string[] SaveAs(string name, params string[] tags) =>
            new[] { "click MM0276", "frames 10", "type \"\" " + name, "click MM0294", "frames 10" }
                .Concat(tags.Select(t => "click " + t)).Concat(new[] { "click MM0173", "frames 60" }).ToArray();

        // The list of scene buttons and the buttons under each, as `ui` shows them.
        private static string SceneList(string screen) =>
            Regex.Replace(Regex.Match(screen, "ScenesPanel:\n(.|\n)*?(?=    \\[\\d+\\] button \\(icon I0094)").Value, "\\[\\d+\\] ", "");

        // After a name in use (MM0365) the dialogue's back button, labelled MM0294 too, brings back the name field.
        [Fact]
        public async Task TheScenesNoteClosesOnOkAndTheBackButtonWorksAfterANameInUse()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(new[] { "click Scenes", "frames 30", "ui", "click Ok", "frames 30", "ui" }
                .Concat(SaveAs("A")).Concat(new[] { "click MM0276", "frames 10", "type \"\" A", "click MM0294", "frames 10", "ui",
                    "click MM0294", "frames 10", "ui" }).ToArray()));

            Assert.Contains("Dialogue:\n    \"MM0442\"", HostRun.Screen(output, 0));
            Assert.DoesNotContain("Dialogue:", HostRun.Screen(output, 1));
            Assert.Contains("toggle \"Scenes\" on", HostRun.Screen(output, 1));
            Assert.Contains("Dialogue:\n    \"MM0365\"", HostRun.Screen(output, 2));
            Assert.Contains("Dialogue:\n    \"MM0331\"", HostRun.Screen(output, 3));
            Assert.Contains("field \"\" = \"A\"", HostRun.Screen(output, 3));
            Assert.DoesNotContain("[Exception]", output);
        }

        // Panel 1 lists IS01 (#3), IS03 (#4), IS15; panel 2 IS01, IS03 (#7); panel 3 IS01. The muscle regions S0301
        // (N03000001, N03000002) and S0302 (N03000003) are not shown when the module opens; the saved scene tells the model.
        [Fact]
        public async Task TwoTopographicRegionsSwitchOnAndOff()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(After(new[] { "click Topographic", "frames 60", "click #4", "frames 60", "click #7", "frames 60", "ui",
                "click #4", "frames 60", "click #7", "frames 60", "ui" }.Concat(OpenScenes).Concat(SaveAs("S")).ToArray()));

            Assert.Matches("\\[4\\] toggle \\(icon I0026\\) on(.|\n)*\\[7\\] toggle \\(icon I0026\\) on", HostRun.Screen(output, 0));
            Assert.Matches("\\[4\\] toggle \\(icon I0026\\) off(.|\n)*\\[7\\] toggle \\(icon I0026\\) off", HostRun.Screen(output, 1));
            Assert.Equal("N01000001 N01000002 N01000003 N01000004 N01000005", Parts(Scene(run, "S")));
            Assert.DoesNotContain("[Exception]", output);
        }

        // MM0407 makes a tag (MM0394, name, MM0176); the filter shows the scenes that have a chosen tag.
        [Fact]
        public async Task TwoStoredTagsComeBackAfterARestartAndFilterTheScenes()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string[] tag(string name) => new[] { "click MM0407", "frames 10", "type \"\" " + name, "click MM0176", "frames 10" };
            run.Start(After(OpenScenes.Concat(tag("Heart")).Concat(tag("Lungs")).Concat(SaveAs("A", "Heart")).Concat(SaveAs("B", "Lungs")).ToArray()));
            string output = run.Start(After(OpenScenes.Concat(new[] { "ui", "click Heart", "frames 10", "ui", "click Heart", "click Lungs", "frames 10", "ui" }).ToArray()));

            string all = HostRun.Screen(output, 0), heart = HostRun.Screen(output, 1), lungs = HostRun.Screen(output, 2);
            Assert.Single(Regex.Matches(all, "toggle \"Heart\" off"));
            Assert.Single(Regex.Matches(all, "toggle \"Lungs\" off"));
            Assert.Contains("button \"A\"", heart);
            Assert.DoesNotContain("button \"B\"", heart);
            Assert.Contains("button \"B\"", lungs);
            Assert.DoesNotContain("button \"A\"", lungs);
            Assert.DoesNotContain("[Exception]", output);
        }

        // The file service lists and takes a user's files by the e-mail of the session: the licence service refuses every
        // login (so the offline path meets the expired default), and guest login clears the e-mail, so it is typed on the
        // login form while the guest login goes on. Asset management comes with the licence. Scene A is saved with the
        // muscles (S03) on, B without; each is uploaded (I0109) and deleted here (I0116): the list shows each as remote
        // only (remote delete I0132, share I0066), and a click downloads and loads it, after which it is listed as both here
        // and remote (local delete I0116, tags I0097).
        [Fact]
        public async Task TwoUploadedScenesDeletedHereAreListedAsRemoteAndEachLoads()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start(new[] { "frames 400", "click LS26", "type LS01 ann@school.example", "frames 300",
                "call LanteMex.AppManager.SetLicenceType Premium 1 1 user", "click MM0419", "frames 600", "click S03", "frames 60" }
                .Concat(OpenScenes).Concat(SaveAs("A")).Concat(new[] { "click S03", "frames 60" }).Concat(SaveAs("B"))
                .Concat(new[] { "click (icon I0109)", "frames 60", "click (icon I0109)", "frames 60", "click (icon I0116)", "frames 30",
                    "click (icon I0116)", "frames 30", "ui", "click A", "frames 200", "ui" })
                .Concat(OpenScenes).Concat(new[] { "ui", "click B", "frames 200", "ui" }).ToArray());

            Assert.Contains("button \"A\"\n      button (icon I0132)\n      button (icon I0066)\n    button \"B\"\n      button (icon I0132)\n      button (icon I0066)\n",
                SceneList(HostRun.Screen(output, 0)));
            Assert.Contains("toggle \"S03\" on", HostRun.Screen(output, 1));
            Assert.Contains("button \"A\"\n      button (icon I0116)\n      button (icon I0097)\n      button (icon I0132)\n      button (icon I0066)\n    button \"B\"\n      button (icon I0132)\n",
                SceneList(HostRun.Screen(output, 2)));
            Assert.Contains("toggle \"S03\" off", HostRun.Screen(output, 3));
            Assert.True(File.Exists(Path.Combine(run.DataDir, "persistent", "User", "Scenes", "A")));
            Assert.True(File.Exists(Path.Combine(run.DataDir, "persistent", "User", "Scenes", "B")));
            Assert.DoesNotContain("[Exception]", output);
        }

        // Two captures in the video library (Tools, record MM0166, library I0019); I0024 is fullscreen. Fullscreen hides the
        // header and the library and shows the arrow (_MinimizeInteraction); off brings them back.
        [Fact]
        public async Task TwoVideosGoFullscreenAndBack()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string captures = Directory.CreateDirectory(Path.Combine(run.DataDir, "persistent", "Captures")).FullName;
            File.WriteAllText(Path.Combine(captures, "Clip1.mp4"), "video");
            File.WriteAllText(Path.Combine(captures, "Clip2.mp4"), "video");
            string[] fullscreen(string clip) => new[] { "click " + clip, "frames 10", "click (icon I0024)", "frames 30", "ui", "click (icon I0024)", "frames 30", "ui" };
            string output = run.Start(After(new[] { "click Tools", "frames 30", "click MM0166", "frames 5", "click I0019", "frames 30" }
                .Concat(fullscreen("Clip1.mp4")).Concat(fullscreen("Clip2.mp4")).ToArray()));

            for (int i = 0; i < 4; i += 2)
            {
                string full = HostRun.Screen(output, i), back = HostRun.Screen(output, i + 1);
                string player = full.Substring(full.IndexOf("VideoPlayerPanel:"));
                Assert.StartsWith("VideoPlayerPanel:\n    \"Clip" + (i / 2 + 1) + ".mp4\"", player);
                Assert.Contains("toggle (icon I0024) on", player);
                Assert.Contains("_MinimizeInteraction:", player);
                Assert.DoesNotContain("_PanelHeader:", player);
                Assert.DoesNotContain("_Video360LibraryBackground:", player);
                Assert.Contains("_PanelHeader:", back);
                Assert.Contains("_Video360LibraryBackground:", back);
                Assert.DoesNotContain("_MinimizeInteraction:", back);
            }
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
