/*
 * Builds a GrowthPool controller from the ToolsHolder prefab for each test, hangs pool markers on
 * made-up part hierarchies, and checks that ClearPoolablesInSystem removes only one system's
 * markers. Part builds the chain system > system plus "02" > id(Clone), and Mark takes a marker
 * from ObjPool, parents it to the part and sets its Artid. The test fills Spawned, SpawnedGroups
 * and both artifact lists by hand before clearing.
 */
using System.Linq;
using LanteMex.Anatomy;
using LanteMex.Tools.Poolables;
using UnityEngine;
using Xunit;

namespace Program.Tests.Tools
{
    // A marker pool of the spawner (Assets/Prefabs/Modules/AnatomyTools/ToolsHolder.prefab) with markers on parts laid out
    // as the model spawns them: system S01 > subsystem S0102 > part N01000003(Clone).
    public class PoolControllerTests : PlayerTest
    {
        private readonly PoolController _pool;

        public PoolControllerTests()
        {
            // A fresh instance is made in each test's constructor, after PlayerTest's base
            // constructor has reset the player.
            _pool = Object.Instantiate(StandInAssets.LoadPrefab("Assets/Prefabs/Modules/AnatomyTools/ToolsHolder.prefab").transform.Find("GrowthPool").gameObject)
                .GetComponent<PoolController>();
        }

        private static Transform Part(string system, string id)
        {
            // The subsystem name is the system name plus "02", for example S01 gives S0102.
            Transform subsystem = new GameObject(system + "02").transform;
            subsystem.SetParent(new GameObject(system).transform);
            Transform part = new GameObject(id + "(Clone)").transform;
            part.SetParent(subsystem);
            return part;
        }

        private Poolable Mark(Transform part, string id)
        {
            // The marker comes from the pool, so releasing it must reparent it to the pool object,
            // as the last assertions check.
            Poolable marker = _pool.ObjPool.Get().GetComponent<Poolable>();
            marker.transform.SetParent(part);
            marker.Artid = id;
            return marker;
        }

        [Fact]
        public void ClearingASystemReleasesOnlyTheMarkersOnItsPartsWithTheirRecords()
        {
            Transform sternum = Part("S01", "N01000003"), muscle = Part("S03", "N03000001");
            Poolable single = Mark(sternum, "P1"), kept = Mark(muscle, "P2");
            _pool.Spawned.AddRange(new[] { single, kept });
            _pool.AllArtifacts.AddRange(new[] { new ToolArtifact { _ArtId = "P1" }, new ToolArtifact { _ArtId = "P2" } });
            SpawnGroup stroke = new SpawnGroup();
            // This two-marker group sits on the same sternum part and matches the single
            // ToolArtifactGroup holding P11 and P12.
            stroke.Group.AddRange(new[] { Mark(sternum, "P11"), Mark(sternum, "P12") });
            _pool.SpawnedGroups.Add(stroke);
            _pool.AllArtifactGroups.Add(new ToolArtifactGroup(new[] { "P11", "P12" }.Select(id => new ToolArtifact { _ArtId = id }).ToList()));

            _pool.ClearPoolablesInSystem("S01");

            Assert.Equal(new[] { kept }, _pool.Spawned);
            Assert.Empty(_pool.SpawnedGroups);
            Assert.Equal(new[] { "P2" }, _pool.AllArtifacts.Select(a => a._ArtId));
            Assert.Empty(_pool.AllArtifactGroups);
            // A released marker is moved back under the pool and deactivated; the kept one stays
            // on its S03 part.
            Assert.Equal(_pool.transform, single.transform.parent);
            Assert.False(single.gameObject.activeSelf);
            Assert.Equal(muscle, kept.transform.parent);
        }
    }
}
