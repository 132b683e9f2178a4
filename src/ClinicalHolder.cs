using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System;

/// <summary> XML Version 1.0
/// 
/// {DiseasesData}
/// -DataDiseaseID: is the id of the disease
/// -DataDiseaseName: is the displayname of the disease
/// -DataDiseaseDescription: is the display of the disease description
/// </summary>
[Serializable]
[XmlRoot("DiseasesData")]
public class ClinicalHolder
{
    [SerializeField] public string[] DataDiseaseID;
    [SerializeField] public string[] DataDiseaseName;
    [SerializeField] public string[] DataDiseaseDescription;

    /// <summary>
    /// Each array is read independently. A missing element gives null, and malformed XML throws
    /// InvalidOperationException.
    /// </summary>
    public void LoadClinicalXml(string xmltext)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(ClinicalHolder));
        using (StringReader reader = new StringReader(xmltext))
        {
            var con = (ClinicalHolder)serializer.Deserialize(reader);
            DataDiseaseID = con.DataDiseaseID;
            DataDiseaseName = con.DataDiseaseName;
            DataDiseaseDescription = con.DataDiseaseDescription;
        }
    }
}
