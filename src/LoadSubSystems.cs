/*
 * Reads a list of precon name paths with positions, but no rotations, from an AddressablesPrecons
 * XML string and replaces the instance's list with the parsed one.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using LanteMex.Anatomy;

[System.Serializable]
public class PreconsSubSystemInfo
{
    [SerializeField] public string _PreconNamePath;
    [SerializeField] public Vector3 _PreconPosition;
}

[System.Serializable]
[XmlRoot("AddressablesPrecons")]
public class LoadPreconSubSystemToXml
{
    [SerializeField] public List<PreconsSubSystemInfo> PreconSubSystemPositions = new List<PreconsSubSystemInfo>();
    public void ReadPreconsPositions(string precontext)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadPreconSubSystemToXml));
        using (StringReader reader = new StringReader(precontext))
        {
            // XML with no entries yields an empty list, while invalid XML throws and leaves the
            // old list in place.
            var con = (LoadPreconSubSystemToXml)serializer.Deserialize(reader);
            PreconSubSystemPositions = con.PreconSubSystemPositions;
        }
    }

}
