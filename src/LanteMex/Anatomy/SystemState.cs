/*
 * Tracks one system's GameObject and the ids of the parts and subsystems it contains.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanteMex.Anatomy
{
    public class SystemState
    {
        string _id;
        bool _isSpawned;
        public List<string> _PartIds;
        public List<string> _SubSystemIds;
        public GameObject _GameObject;

        public SystemState(string id, GameObject gameObject)
        {
            _id = id;
            _GameObject = gameObject;
            _PartIds = new List<string>();
            _SubSystemIds = new List<string>();
        }

        public void AddPart(string partId)
        {
            _PartIds.Add(partId);
        }

        /// <summary>
        /// Subsystem ids are kept unique here, whereas AddPart allows duplicates.
        /// </summary>
        public void AddSubSystem(string subpartId)
        {
            if(!_SubSystemIds.Contains(subpartId))
            {
                _SubSystemIds.Add(subpartId);
            }
        }

        /// <summary>
        /// Removes only the first matching id. It then calls the callback whenever the list is
        /// empty afterwards, even if the id was not in it.
        /// </summary>
        public void RemovePart(string partId, System.Action onAllPartsRemoved)
        {
            _PartIds.Remove(partId);
            if(_PartIds.Count == 0 && onAllPartsRemoved != null)
            {
                onAllPartsRemoved();
            }
        }

        public void RemoveSubSystem(string subpartId)
        {
            _SubSystemIds.Remove(subpartId);
        }
    }
}
