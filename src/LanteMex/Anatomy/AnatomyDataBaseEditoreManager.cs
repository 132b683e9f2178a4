/*
 * Defines plain data records for an anatomy model: systems, subsystems, parts and subparts,
 * gathered in one ModelInfo container. Records refer to each other by string ids instead of
 * nesting objects. A parent record lists its children's ids, and a child stores its parent's id.
 * Nothing here keeps those two directions consistent, so code that edits one side must update the
 * other.
 */
using SimpleFileBrowser;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// XmlRoot names the root element only when XmlSerializer is used. Unity serialization ignores
    /// it and relies on Serializable and the public fields.
    /// </summary>
    [Serializable]
    [XmlRoot("AddressablesPrecons")]
    public class ModelInfo
    {
        /// <summary>
        /// Each list is initialized so that a new ModelInfo starts empty rather than null.
        /// </summary>
        [SerializeField]
        public List<SystemInfo> _SystemInfos = new List<SystemInfo>();
        [SerializeField]
        public List<SubSystemInfo> _SubSystemInfos = new List<SubSystemInfo>();
        [SerializeField]
        public List<PartInfo> _PartInfos = new List<PartInfo>();
        [SerializeField]
        public List<SubPartInfo> _SubPartInfos = new List<SubPartInfo>();
    }

    [Serializable]
    public class SystemInfo
    {
        [SerializeField]
        public string _Id;
        [SerializeField]
        public List<string> _PartListIds = new List<string>();
        [SerializeField]
        public List<string> _SubsystemListIds = new List<string>();
    }

    [Serializable]
    public class SubSystemInfo
    {
        [SerializeField]
        public string _Id;
        [SerializeField]
        public Vector3 _LocalPosition;
        [SerializeField]
        public Vector3 _LocalRotation;
        /// <summary>
        /// This back-reference should match an entry in SystemInfo._SubsystemListIds for the same
        /// system.
        /// </summary>
        [SerializeField]
        public string _ParentSystemId;
        [SerializeField]
        public Gender _Gender;
        [SerializeField]
        public string _OppositeGenderId;
        [SerializeField]
        public List<string> _PartListIds = new List<string>();
    }

    [Serializable]
    public class PartInfo
    {
        [SerializeField]
        public string _Id;
        [SerializeField]
        public string _Address;
        [SerializeField]
        public Vector3 _LocalPosition;
        [SerializeField]
        public Vector3 _LocalRotation;
        [SerializeField]
        public string _SubSystemId;
        [SerializeField]
        public string _SystemId;
        [SerializeField]
        public Gender _Gender;
        [SerializeField]
        public string _OppositeGenderId;
        [SerializeField]
        public float _FadeAlphaValue;
        [SerializeField]
        public float _Fade;
        [SerializeField]
        public string _MaterialName;
        [SerializeField]
        public List<string> _SubpartsListIds = new List<string>();

        /// <summary>
        /// This counts ids in the list only. It does not check that matching SubPartInfo records
        /// exist in ModelInfo._SubPartInfos.
        /// </summary>
        public bool HasSubParts()
        {
            return _SubpartsListIds.Count > 0;
        }
    }

    [Serializable]
    public class SubPartInfo
    {
        [SerializeField]
        public string _Id;
        [SerializeField]
        public string _ParentPartId;
        [SerializeField]
        public float _FadeAlphaValue;
        [SerializeField]
        public float _Fade;
        [SerializeField]
        public string _MaterialName;
    }

    /// <summary>
    /// This class has no Serializable attribute, unlike the records above, so Unity will not
    /// serialize it as a field.
    /// </summary>
    public class ChildrenDataIdsList
    {
        public int index;
        public string dataname;
        public string datanameLatin;
        public List<string> childrenids = new List<string>();
    }
}
