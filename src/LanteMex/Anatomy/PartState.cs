/*
 * Holds the runtime state of one placed part. The fixed PartInfo supplies the defaults, and a
 * serializable PartStateData holds what changes: hidden, faded, the local transform and tool
 * artifacts. The show and hide calls set the GameObject's active flag and the data's hidden flag
 * together, so the two stay opposite, and each call checks the GameObject for null. Sub-part
 * GameObjects are collected in their own list, which starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Per instantiated part state information.
    /// </summary>
    public class PartState
    {
        private string _id;
        /// <summary>
        /// Use PartGameObject instead.
        /// </summary>
        [System.Obsolete]
        public GameObject _GameObject => _PartGameObject;
        public GameObject _PartGameObject; //Part of a subsystem
        public List<GameObject> _SubPartsGameObjects; //Part of the same subsystem
        /// <summary>
        /// Reads and writes straight through to the data object, so after SetPartData this flag
        /// belongs to the new object.
        /// </summary>
        public bool _Fade { get { return _partStateData._IsFaded; } set { _partStateData._IsFaded = value; } }

        PartStateData _partStateData;
        public PartStateData _PartStateData => _partStateData;

        private PartInfo _partInfo;
        public PartInfo _PartInfo => _partInfo;
        public string _Id => _id;

        /// <summary>
        /// The id is copied from PartInfo once, here, and does not change when SetPartData swaps in
        /// another data object.
        /// </summary>
        public PartState(PartInfo partInfo)
        {
            _id = partInfo._Id;
            _partStateData = new PartStateData(partInfo);
            _partInfo = partInfo;
            _SubPartsGameObjects = new List<GameObject>();
        }

        /// <summary>
        /// Copies the transform's local values into the data without moving the GameObject; the
        /// rotation is stored as Euler angles.
        /// </summary>
        public void SetPartTransform(Transform transform)
        {
            _partStateData._LocalPositon = transform.localPosition;
            _partStateData._LocalRotation = transform.localEulerAngles;
            _partStateData._LocalScale = transform.localScale;
        }

        /// <summary>
        /// Only the transform fields go back to PartInfo's values, with scale forced to one.
        /// Hidden, faded and the artifacts are kept, unlike in ResetPartState.
        /// </summary>
        public void ResetPartTransform()
        {
            _partStateData._LocalPositon = _partInfo._LocalPosition;
            _partStateData._LocalRotation = _partInfo._LocalRotation;
            _partStateData._LocalScale = new Vector3(1,1,1);
        }

        public void ResetPartState()
        {
            _partStateData.ResetPartStateData(_partInfo);
        }

        public void Reinitialize()
        {
            if (_PartGameObject != null) { _PartGameObject.SetActive(true); }
            _PartStateData.HidePart(false);
        }

        public void HidePart()
        {
            if (_PartGameObject != null) { _PartGameObject.SetActive(false); }
            _PartStateData.HidePart(true);
        }

        /// <summary>
        /// For example, a status of false deactivates the GameObject and marks the data hidden.
        /// </summary>
        public void TogglePartState(bool status)
        {
            if (_PartGameObject != null) 
            {
                _PartGameObject.SetActive(status);
            }
            _PartStateData.HidePart(!status);
        }

        public void SetPartData(PartStateData partStateData)
        {
            _partStateData = partStateData;
        }

        public bool HasSubParts()
        {
            return _SubPartsGameObjects.Count > 0;
        }

        public void AddSubParts(GameObject subPart)
        {
            _SubPartsGameObjects.Add(subPart);
        }

        public GameObject GetSubSystemGameObject()
        {
            return AnatomyDataManager.Instance._SubSystemStates[_partInfo._SubSystemId]._GameObject;
        }
    }
}
