/*
 * Reads an XML document rooted at AddressablesPrecons into four lists (system, subsystem, part and
 * subpart info) and copies the parsed lists onto the instance it is called on.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using LanteMex.Anatomy;

[System.Serializable]
[XmlRoot("AddressablesPrecons")]
public class LoadAnatomyData
{
    [SerializeField] public List<LanteMex.Anatomy.SystemInfo> _SystemInfos = new List<LanteMex.Anatomy.SystemInfo>();
    [SerializeField] public List<SubSystemInfo> _SubSystemInfos = new List<SubSystemInfo>();
    [SerializeField] public List<PartInfo> _PartInfos = new List<PartInfo>();
    [SerializeField] public List<SubPartInfo> _SubPartInfos = new List<SubPartInfo>();
    public void LoadXMLFromString(string systemtext)
    {
        // A new XmlSerializer is built on every call, and Deserialize throws on text that does not
        // fit this root, before any field is assigned.
        XmlSerializer serializer = new XmlSerializer(typeof(LoadAnatomyData));
        using (StringReader reader = new StringReader(systemtext))
        {
            var con = (LoadAnatomyData)serializer.Deserialize(reader);
            // Each list is replaced, not merged, so earlier contents are dropped.
            _SystemInfos = con._SystemInfos;
            _SubSystemInfos = con._SubSystemInfos;
            _PartInfos = con._PartInfos;
            _SubPartInfos = con._SubPartInfos;

        }
    }
}
