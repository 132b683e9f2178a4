/*
 * Sets the static UltrasoundManager state by hand (main camera, probe prefab, first probe of the
 * settings asset, default depth), then calls ChangeDepth twice and checks the probe cameras and
 * sector scale derived from each new depth.
 */
using LanteMex.Ultrasound;
using UnityEngine;
using Xunit;

namespace Program.Tests.Ultrasound
{
    // UltrasoundManager.ChangeDepth on the probe prefab with the probe settings asset.
    public class ProbeDepthTests : PlayerTest
    {
        [Fact]
        public void CurvedDepthMovesTheCameraBackWhenDeeperAndSizesTheSectorTenfold()
        {
            // The tag is what makes Camera.main return this camera.
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            var manager = new GameObject("Ultrasound").AddComponent<UltrasoundManager>();
            USProbeSet curved = StandInAssets.Load<USProbesSettings>("Assets/Prefabs/Ultrasound/USProbesSettings.asset").Probes[0];
            UltraProbeController probe = Object.Instantiate(StandInAssets.LoadPrefab("Assets/Prefabs/Ultrasound/Probe.prefab")).GetComponent<UltraProbeController>();
            UltrasoundManager.Probe = probe;
            UltrasoundManager.CurrentProbeSettings = curved;
            UltrasoundManager.CurrentDepth = curved.DefaultDepth;

            // At depth 0.15 both orthographic sizes equal the depth, the sector's x scale is ten
            // times it (1.5), and the camera sits at z −0.18.
            manager.ChangeDepth(0.15f);
            Assert.Equal(-0.18f, probe.USCamera.transform.localPosition.z, 4);
            Assert.Equal(0.15f, probe.USCamera.orthographicSize, 4);
            Assert.Equal(0.15f, probe.SelectionCamera.orthographicSize, 4);
            Assert.Equal(1.5f, probe.ActiveRectangle.transform.localScale.x, 4);

            // At the minimum depth the camera's z turns positive at 0.18, and the sector's y scale
            // is 0.5.
            manager.ChangeDepth(curved.MinDepth);
            Assert.Equal(0.18f, probe.USCamera.transform.localPosition.z, 4);
            Assert.Equal(0.5f, probe.ActiveRectangle.transform.localScale.y, 4);
        }
    }
}
