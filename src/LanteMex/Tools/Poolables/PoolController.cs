using System.Collections.Generic;
using LanteMex.Anatomy;
using UnityEngine;

namespace LanteMex.Tools.Poolables
{
    /// <summary>
    /// One marker pool (Growth, Spur or Pain; its index among the Spawner's children is the tool
    /// id). Spawned and SpawnedGroups hold the markers in the scene; AllArtifacts and
    /// AllArtifactGroups hold the records that a scene saves and that respawn the markers.
    /// </summary>
    public class PoolController : MonoBehaviour
    {
        [SerializeField] private GameObject _poolablePrefab;

        public List<Poolable> Spawned = new List<Poolable>();
        public List<SpawnGroup> SpawnedGroups = new List<SpawnGroup>();
        public List<ToolArtifact> AllArtifacts = new List<ToolArtifact>();
        public List<ToolArtifactGroup> AllArtifactGroups = new List<ToolArtifactGroup>();

        /// <summary>
        /// A hidden pool shows none of its markers and refuses new ones.
        /// </summary>
        public bool _Hidden;

        private GameObjectPool _objPool;
        public GameObjectPool ObjPool => _objPool ??= new GameObjectPool(this);

        /// <summary>
        /// Get hands out a kept marker, or a new one when none is kept, and shows it. Release hides
        /// a marker and moves it back under the pool, so it survives its part being despawned.
        /// </summary>
        public class GameObjectPool
        {
            private readonly PoolController _owner;
            private readonly Stack<GameObject> _free = new Stack<GameObject>();

            public GameObjectPool(PoolController owner)
            {
                _owner = owner;
            }

            public GameObject Get()
            {
                GameObject poolable = _free.Count > 0 ? _free.Pop() : _owner.CreatePoolable();
                poolable.SetActive(true);
                return poolable;
            }

            public void Release(GameObject poolable)
            {
                poolable.SetActive(false);
                poolable.transform.SetParent(_owner.transform, false);
                _free.Push(poolable);
            }
        }

        public GameObject CreatePoolable()
        {
            GameObject poolable = Instantiate(_poolablePrefab, transform);
            poolable.SetActive(false);
            poolable.GetComponent<Poolable>()._Pool = this;
            return poolable;
        }

        /// <summary>
        /// Releases every marker in the scene; the saved records stay, so the markers can be
        /// respawned.
        /// </summary>
        public void Clear()
        {
            ClearMissingPoolables();
            Spawned.ForEach(p => p.ReleaseObject());
            SpawnedGroups.ForEach(g => g.Group.ForEach(p => p.ReleaseObject()));
            Spawned.Clear();
            SpawnedGroups.Clear();
        }

        public void ClearToolArtifacts()
        {
            AllArtifacts.Clear();
            AllArtifactGroups.Clear();
        }

        /// <summary>
        /// Undone markers are hidden but kept for redo; this releases them for good.
        /// </summary>
        public void ClearInactiveSpawns()
        {
            ClearMissingPoolables();
            foreach (Poolable poolable in Spawned.FindAll(p => !p.gameObject.activeSelf))
            {
                poolable.ReleaseObject();
                Spawned.Remove(poolable);
            }
        }

        public void ClearInactiveGroups()
        {
            ClearMissingPoolables();
            foreach (SpawnGroup spawnGroup in SpawnedGroups.FindAll(g => !g.Group[0].gameObject.activeSelf))
            {
                spawnGroup.Group.ForEach(p => p.ReleaseObject());
                SpawnedGroups.Remove(spawnGroup);
            }
        }

        /// <summary>
        /// Drops the saved record of the marker, alone or inside its stroke; a stroke left empty is
        /// dropped too.
        /// </summary>
        public void RemoveToolArtifact(Poolable poolable)
        {
            AllArtifacts.RemoveAll(a => a._ArtId == poolable.Artid);
            foreach (ToolArtifactGroup artifactGroup in AllArtifactGroups)
            {
                artifactGroup.Group.RemoveAll(a => a._ArtId == poolable.Artid);
            }
            AllArtifactGroups.RemoveAll(g => g.Group.Count == 0);
        }

        public void SetArtifactsActive(bool status)
        {
            ClearMissingPoolables();
            foreach (Poolable poolable in Spawned)
            {
                poolable.gameObject.SetActive(status);
            }
            foreach (SpawnGroup spawnGroup in SpawnedGroups)
            {
                spawnGroup.Group.ForEach(p => p.gameObject.SetActive(status));
            }
        }

        public bool HasArtifacts()
        {
            return Spawned.Count > 0 || SpawnedGroups.Count > 0;
        }

        /// <summary>
        /// Releases the markers that are shown, with their records; undone (hidden) ones stay.
        /// </summary>
        public void ClearVisible()
        {
            RemoveWhere(p => p.gameObject.activeSelf);
        }

        /// <summary>
        /// A despawned part destroys the markers on it; their entries are dropped here.
        /// </summary>
        public void ClearMissingPoolables()
        {
            Spawned.RemoveAll(p => p == null);
            foreach (SpawnGroup spawnGroup in SpawnedGroups)
            {
                spawnGroup.Group.RemoveAll(p => p == null);
            }
            SpawnedGroups.RemoveAll(g => g.Group.Count == 0);
        }

        /// <summary>
        /// Releases, with their records, the markers on parts of a system: the part sits under the
        /// system's object (e.g. "S01", above its subsystem "S0101").
        /// </summary>
        public void ClearPoolablesInSystem(string system)
        {
            RemoveWhere(p => InSystem(p.transform.parent, system));
        }

        private static bool InSystem(Transform t, string system) => t != null && (t.name == system || InSystem(t.parent, system));

        private void RemoveWhere(System.Predicate<Poolable> match)
        {
            ClearMissingPoolables();
            List<Poolable> removed = Spawned.FindAll(match);
            foreach (SpawnGroup spawnGroup in SpawnedGroups)
            {
                removed.AddRange(spawnGroup.Group.FindAll(match));
                spawnGroup.Group.RemoveAll(match);
            }
            Spawned.RemoveAll(match);
            SpawnedGroups.RemoveAll(g => g.Group.Count == 0);
            foreach (Poolable poolable in removed)
            {
                RemoveToolArtifact(poolable);
                poolable.ReleaseObject();
            }
        }
    }
}
