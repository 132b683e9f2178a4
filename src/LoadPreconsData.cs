/*
 * Defines a serializable record of a precon name path with a position and a rotation, and a loader
 * that reads a list of these records from an AddressablesPrecons XML string into the instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class PreconsInfo
{
    [SerializeField] public string _PreconNamePath;
    [SerializeField] public Vector3 _PreconPosition;
    [SerializeField] public Vector3 _PreconRotation;

    public PreconsInfo(string preconnamepath, Vector3 position, Vector3 rotation)
    {
        this._PreconNamePath = preconnamepath;
        this._PreconPosition = position;
        this._PreconRotation = rotation;
    }
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to create each record, which starts with
    /// an empty path and zero vectors until the XML fills them.
    /// </summary>
    public PreconsInfo()
    {
        _PreconNamePath = "";
        _PreconPosition = Vector3.zero;
        _PreconRotation = Vector3.zero;
    }
}

[System.Serializable]
[XmlRoot("AddressablesPrecons")]
public class LoadPreconFromXml
{
    [SerializeField] public List<PreconsInfo> PreconHolderNamesPositions = new List<PreconsInfo>();
    public void ReadPreconsPositionsRotations(string precontext)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadPreconFromXml));
        using (StringReader reader = new StringReader(precontext))
        {
            var con = (LoadPreconFromXml)serializer.Deserialize(reader);
            // The parsed list replaces the old one rather than being appended to it.
            PreconHolderNamesPositions = con.PreconHolderNamesPositions;
        }
    }
}
