/*
 * Tracks one subsystem: its id, an optional root object, a render queue value, and the ids of the
 * parts in it. The root and the spawned parts can be toggled together.
 */
using LanteMex.Anatomy;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SubSystemState
{
    public string _Id;
    public bool _IsSpawned;
    public int _RenderQueue;
    public List<string> _PartIds;
    public GameObject _GameObject;

    public SubSystemState(string id, GameObject gameObject, int renderQueue)
    {
        _Id = id;
        _GameObject = gameObject;
        _PartIds = new List<string>();
        _RenderQueue = renderQueue;
    }

    public void AddPart(string partId)
    {
        _PartIds.Add(partId);
    }

    /// <summary>
    /// The callback fires whenever the list ends up empty, including when the id was absent and the
    /// list was already empty.
    /// </summary>
    public void RemovePart(string partId, Action onAllPartsRemoved)
    {
        _PartIds.Remove(partId);
        if(_PartIds.Count == 0)
        {
            onAllPartsRemoved?.Invoke();
        }
    }

    public void SetSubSystemActive(bool state)
    {
        if(_GameObject != null)
        {
            _GameObject.SetActive(state);
        }

        // Parts that are not currently spawned in AnatomyDataManager are skipped.
        foreach (string partId in _PartIds)
        {
            if (AnatomyDataManager.Instance._SpawnedParts.ContainsKey(partId))
            {
                AnatomyDataManager.Instance._SpawnedParts[partId].TogglePartState(state);
            }
        }
    }

}
