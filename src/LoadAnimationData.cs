using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
/// <summary> XML Version 1.1
/// 
/// EXAMPLE <AddressablesPaths><HolderPaths>***************</HolderPaths></AddressablesPaths>
///  -The <AddressablesPaths> is the root of the Serializable XML class
///  -The <HolderPaths> is the value stored used for saving and loading
///  -<AnimHolderPositions> hold the tool positions in xml version 1.1
/// 
/// -HolderPaths: is the addressables path positions
/// -AnimHolderPositions NEW VERSION 1.1 
/// </summary>
[System.Serializable]
public class AnimInfo
{
    [SerializeField] public string id;
    [SerializeField] public Vector3 _AnimPosition;
    [SerializeField] public Vector3 _AnimRotation;
}

/// <summary>
/// Version 1.0 files without AnimHolderPositions still load, leaving that list empty.
/// </summary>
[System.Serializable]
[XmlRoot("AddressablesPaths")]
public class LoadAnimDataFromXml
{
    [UnityEngine.SerializeField]
    public List<string> HolderPaths = new List<string>();

    [SerializeField] public List<AnimInfo> AnimHolderPositions = new List<AnimInfo>();
    public void LoadXMLFromString(string systemtext)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadAnimDataFromXml));
        using (StringReader reader = new StringReader(systemtext))
        {
            var con = (LoadAnimDataFromXml)serializer.Deserialize(reader);
            HolderPaths = con.HolderPaths;
            AnimHolderPositions = con.AnimHolderPositions;
        }
    }
}
