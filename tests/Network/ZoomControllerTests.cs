using UnityEngine;
using Xunit;

namespace Program.Tests.Network
{
    public class ZoomControllerTests : PlayerTest
    {
        // A zoom velocity (as received from the network, code 1000) carries the view forward, damps out and stops.
        [Fact]
        public void AReceivedZoomVelocityDampsOutAndStops()
        {
            var zoom = new GameObject("PlayerRig").AddComponent<PcZoomController>();
            zoom.ZoomListener(new Vector3(0, 0, 1));
            UnityPlayer.RunFrames(120);
            float z = zoom.transform.position.z;
            UnityPlayer.RunFrames(60);

            Assert.InRange(z, 0.11f, 0.13f);
            Assert.Equal(z, zoom.transform.position.z);
        }
    }
}
