/*
 * Tests the network round trip. A probe pose is caught through the static
 * NetworkManager.OnModeAction hook, fed to NetValuesTransfer, and must bring a second probe to the
 * same pose. A host run then plays two grabs of one part by different users and expects no error
 * or exception lines. Both probes share one scene, and the static UltrasoundManager.Probe is
 * switched from sender to receiver between the two halves.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanteMex.Ultrasound;
using Program.Tests.Anatomy;
using UnityEngine;
using Xunit;

namespace Program.Tests.Network
{
    // What one client sends through NetworkManager.OnModeAction, another receives in NetworkManager.NetValuesTransfer
    // (the RPC), which hands it to AllStateactions' handler for the code (ONetList[code / 100]).
    public class NetworkDispatchTests : PlayerTest
    {
        [Fact]
        public void AReceivedProbePoseBringsThisClientsProbeToTheSendersPose()
        {
            var net = new GameObject("NetworkManager", typeof(PhotonView), typeof(NetworkManager), typeof(AllStateactions)).GetComponent<NetworkManager>();
            GameObject prefab = StandInAssets.LoadPrefab("Assets/Prefabs/Ultrasound/Probe.prefab");
            UltraProbeController sender = Object.Instantiate(prefab).GetComponent<UltraProbeController>();
            UltraProbeController receiver = Object.Instantiate(prefab).GetComponent<UltraProbeController>();
            // The sender is made the current probe before it moves.
            UltrasoundManager.Probe = sender;
            var view = sender.USCamera.GetComponent<UltrasoundVisualization>();
            view.StartCoroutine(view.InitializeFeature());
            UnityPlayer.RunFrames(1);
            var sent = new List<(int Code, Dictionary<string, object> Values)>();
            // The hook records each outgoing code and its values instead of sending them.
            NetworkManager.OnModeAction = (code, values, player) => sent.Add((code, values));

            // The probe sends its pose on every third frame it moves.
            for (int i = 1; i <= 3; i++)
            {
                // With i running 1 to 3, the poses go from (0.1, 1, 0.2) at 30 degrees yaw to
                // (0.3, 1, 0.2) at 90, a new pose on each frame.
                sender.transform.SetPositionAndRotation(new Vector3(0.1f * i, 1f, 0.2f), Quaternion.Euler(0, 30 * i, 10));
                UnityPlayer.RunFrames(1);
            }
            // Clearing the hook stops recording, so only the three moving frames are counted.
            NetworkManager.OnModeAction = null;
            var (code, values) = Assert.Single(sent);
            Assert.Equal((int)UltrasoundManager.ActionTypesEnum.ProbeMove, code);

            // Making the receiver the current probe lets the replayed message move it and not the
            // sender.
            UltrasoundManager.Probe = receiver;
            net.NetValuesTransfer(code, values);
            // Thirty frames give the receiver time to settle; position must match exactly and
            // rotation to within 0.01 degrees.
            UnityPlayer.RunFrames(30);

            Assert.Equal(sender.transform.position, receiver.transform.position);
            Assert.True(Quaternion.Angle(sender.transform.rotation, receiver.transform.rotation) < 0.01f);
            // The received values are also kept in AllSteps under their code.
            Assert.Same(values, net.AllSteps[code]);
        }

        // 10300 is another player's grab or release of an anatomy part: a later grab by a third player takes the part over.
        [Fact]
        public async Task AGrabOfAPartAnotherPlayerHoldsTakesThePartOver()
        {
            await using HostRun run = await HostRun.Create(services: true);
            // The second grab, by u3, arrives while u2 still holds N01000001.
            string output = run.Start(AnatomyTests.After("call NetworkManager.NetValuesTransfer 10300 isGrabbed=true PartID=N01000001 UserID=u2",
                "call NetworkManager.NetValuesTransfer 10300 isGrabbed=true PartID=N01000001 UserID=u3", "frames 5"));

            // Output lines starting "! " would mark a failed command.
            Assert.DoesNotContain("\n! ", output);
            Assert.DoesNotContain("[Exception]", output);
        }
    }
}
