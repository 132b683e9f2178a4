using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary> XML Version 1.0
/// 
/// EXAMPLE <AddressablesPaths><HolderPaths>***************</HolderPaths></AddressablesPaths>
///  -The <AddressablesPaths> is the root of the Serializable XML class
///  -The <HolderPaths> is the value stored used for saving and loading
/// 
/// </summary>
[System.Serializable]
[XmlRoot("AddressablesPaths")]
public class LoadDataFromXml
{
    [UnityEngine.SerializeField]
    public List<string> HolderPaths = new List<string>();
    /// <summary>
    /// The list is replaced, not merged. It deserializes from
    /// &lt;HolderPaths&gt;&lt;string&gt;..&lt;/string&gt;&lt;/HolderPaths&gt;, and an absent
    /// element leaves an empty list.
    /// </summary>
    public void LoadXMLFromString(string systemtext)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadDataFromXml));
        using (StringReader reader = new StringReader(systemtext))
        {
            var con = (LoadDataFromXml)serializer.Deserialize(reader);
            HolderPaths = con.HolderPaths;
        }
    }
}
