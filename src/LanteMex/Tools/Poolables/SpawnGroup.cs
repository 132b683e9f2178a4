using System.Collections.Generic;

namespace LanteMex.Tools.Poolables
{
    /// <summary>
    /// The markers placed in one continuous stroke; undo, redo and removal act on it as a whole.
    /// </summary>
    public class SpawnGroup
    {
        public List<Poolable> Group = new List<Poolable>();
    }
}
