using UnityEngine;

namespace LanteMex.Tools.Poolables
{
    /// <summary>
    /// A marker that a PoolController hands out. Artid names the marker (pool name plus counts, see
    /// Spawner.Spawn) and Partid the part it sits on.
    /// </summary>
    public class Poolable : MonoBehaviour
    {
        public string Artid;
        public string Partid;
        [HideInInspector]
        public PoolController _Pool;

        /// <summary>
        /// Hands the marker back to the pool that created it, which hides it and keeps it for the
        /// next Get.
        /// </summary>
        public void ReleaseObject()
        {
            _Pool.ObjPool.Release(gameObject);
        }
    }
}
