using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Tools
{
    /// <summary>
    /// A tool that places copies of its prefab in the scene and keeps them in _ToolsInstances.
    /// </summary>
    public interface ISpawnable
    {
        List<GameObject> _ToolsInstances { get; set; }
        GameObject _ToolPrefab { get; set; }
        GameObject CreateToolInstance(Vector3 position, Transform parent = null, bool WorldPositionStays = false);
        void PlaceTool(Vector3 position, Transform parent = null, bool WorldPositionStays = false);
    }
}
