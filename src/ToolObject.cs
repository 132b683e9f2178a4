/*
 * Pairs a Tool with the prefab that shows it and keeps each GameObject spawned through
 * CreateInstance. With no prefab set, CreateInstance returns null and records nothing.
 */
using LanteMex.Tools;
using System.Collections.Generic;
using UnityEngine;

public class ToolObject
{
    public readonly Tool Tool;

    public ToolType ToolType => Tool.ToolID;

    public readonly GameObject ToolObjectPrefab;
    public readonly List<GameObject> ToolInstances = new List<GameObject>();

    public ToolObject(Tool tool, GameObject toolObjectPrefab)
    {
        Tool = tool;
        ToolObjectPrefab = toolObjectPrefab;
    }

    public GameObject CreateInstance(Transform parent)
    {
        if (this.ToolObjectPrefab == null)
        {
            return null;
        }

        var tool_instance = Object.Instantiate(ToolObjectPrefab, parent);
        // Each instance is kept here so callers can reach every copy spawned for this tool.
        ToolInstances.Add(tool_instance );
        return tool_instance;
    }
}
