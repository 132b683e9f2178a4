/*
 * Serializable data for system-independent movement: a layout slot for one system icon, and a
 * saved group pose with its system ids.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    [System.Serializable]
    public class SystemUiPosition
    {
        /// <summary>
        /// The group's slot code sets this together with SystemUI and clears both when an icon
        /// moves away.
        /// </summary>
        public bool IsOccupied = false;
        public Transform UiPosition;
        public GameObject SystemUI;
    }

    [System.Serializable]
    public struct GroupInfo
    {
        public Vector3 _Position;
        public Quaternion _Rotation;
        public Vector3 _Scale;
        public List<string> _SystemIds;

        public GroupInfo(Vector3 _position, Quaternion _rotation, Vector3 _scale, List<string> _systemIds)
        {
            _Position = _position;
            _Rotation = _rotation;
            _Scale = _scale;
            _SystemIds = _systemIds;
        }
    }
}
