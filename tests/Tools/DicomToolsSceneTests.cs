using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Tools;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Tools
{
    // Tool jobs the desktop start can't show whole, run in this process on the host's own start (host/'s Player: the
    // main scene from its data, the pointer at the screen's centre, the same commands): the DICOM tools are the VR
    // tools, which no desktop screen offers, so the DICOM tools manager is driven through its own save and load; a
    // marker needs a part with geometry, which the made-up models don't have, so the test gives one its mesh.
    public class DicomToolsSceneTests : PlayerTest
    {
        private static void Run(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }

        // The DICOM tools as the VR module holds them, the screenshot initialized as the manager does it (its record's _ID
        // set); the serializer is the main scene's.
        [Fact]
        public void ADicomSceneHoldingAScreenshotSavesAndLoadsBackItsTools()
        {
            Host.Player.LoadScene();
            UnityPlayer.RunFrames(1);
            ModuleToolData dicomTools = new ModuleToolData { AppModule = AppModule.Dicom };
            dicomTools.ToolsData.Add(new ToolData { ToolType = ToolType.Screenshot });
            DICOMToolsManager manager = new DICOMToolsManager { _ToolData = dicomTools };
            Run(manager.GetTool<Screenshot>().InitializeFeature(new ScreenshotDependencies(null)));

            DICOMInformation scene = new DICOMInformation();
            scene._VolumeScene._SceneTools = manager.SaveToolData();
            Run(manager.UpdateValues(null, scene));

            Assert.Equal("Screenshot", (string)JArray.Parse(scene._VolumeScene._SceneTools).Single()["_ID"]);
        }

        // Growth (MM198) open; part N01000003 given a 10 cm box one metre in front of the camera, where the pointer is.
        [Fact]
        public async Task AMarkerIsPlacedWhereThePointerPoints()
        {
            await using Servers.StandInServers services = await Servers.StandInServers.StartAsync(0, HostRun.AssetsDir, Path.Combine(DataDir, "store"));
            string hosts = Environment.GetEnvironmentVariable("PROGRAM_HOSTS");
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", services.Hosts);
            try
            {
                Host.Player.LoadScene();
                foreach (string command in new[] { "frames 400", "click LS26", "frames 300", "click MM0419", "frames 600", "click Tools", "frames 30", "click MM198", "frames 5" })
                {
                    Host.Player.Command(command);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_HOSTS", hosts);
            }
            GameObject part = GameObject.Find("N01000003(Clone)");
            part.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -0.05f * Vector3.one, 0.05f * Vector3.one } };
            part.transform.position = Camera.main.transform.position + Camera.main.transform.forward;

            Host.Player.Command("call LanteMex.Tools.Spawner.SpawnTool");

            Assert.True(GenericToolsManager.s_Instance.ArtifactToolHasArtifactsSpawned(ToolsIds.Growth));
            Transform marker = part.transform.Cast<Transform>().Single(t => t.name == "Poolable(Clone)");
            Assert.Equal(0.05f, Vector3.Distance(marker.position, part.transform.position), 3);
        }

        // The Growth settings (its I0065) list the colour presets: the template stays hidden, and a picked preset is the
        // only one on.
        [Fact]
        public async Task OneColourPresetIsOnAtATime()
        {
            await using HostRun run = await HostRun.Create(services: true);
            string output = run.Start("frames 400", "click LS26", "frames 300", "click MM0419", "frames 600", "click Tools", "frames 30",
                "click MM198", "frames 5", "click (icon I0065)", "frames 5", "ui", "click #17", "frames 5", "ui");

            Assert.DoesNotContain("(_ColorPreset)", HostRun.Screen(output, 0));
            string picked = HostRun.Screen(output, 1);
            Assert.Equal(new[] { "[17]" }, Regex.Matches(picked, @"(\[\d+\]) toggle \(_ColorPreset\(Clone\)\) on").Select(m => m.Groups[1].Value));
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
