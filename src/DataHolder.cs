using UnityEngine;
using System.Xml.Serialization;
using System;
using System.IO;
using LanteMex.Anatomy;

/// <summary> XML Version 1.1
/// 
/// {ItemsData}
/// -DataID: is the ItemData ID of a element and need to match with *AddressablesNameRemote/DisplayName*
/// -DataName: is the ItemData name of a element
/// - DataInfo: is the ItemData description of a element and need to match with *DescriptionRemote/DisplayName*
/// - DataLatin: is the ItemData Latin Id of a element and need to match with *LatinRemote/DisplayName*
/// -DataMaxFileName: is the ItemData FileName of a element and need to match with *AddressablesNameRemote/DisplayName*
/// -DataPartOfMaleOrFemale: is the ItemData GenderBelongsTo of a element and need to be "Male", "Female" or "Both" and need to match with *SelectionBelonging/DisplayName*
/// -NEW: DataDisease is the ItemData DiseaseID of a element and need to match with *ClinicalCases/DisplayName*
/// - NEW: DataChildOrder is the ItemData ChildOrder of a element
/// </summary>
[Serializable]
[XmlRoot("ItemsData")]
public class DataHolder
{
    public enum BelongsTo { Male, Female, Both };

    [SerializeField] public string[] DataID;
    [SerializeField] public string[] DataName;
    [SerializeField] public string[] DataInfo;
    [SerializeField] public string[] DataLatin;
    [SerializeField] public string[] DataMaxFileName;
    [SerializeField] public string[] DataPartOfMaleOrFemale;
    [SerializeField] public string[] DataChild;
    [SerializeField] public string[] DataDisease;
    [SerializeField] public string[] DataChildOrder;
    [SerializeField] public BelongsTo[] SelectionBelongs;

    /// <summary>
    /// Deserializes into a temporary instance, then copies the arrays. An element missing from the
    /// file leaves its array null. Array lengths are not checked against each other.
    /// SelectionBelongs keeps whatever value it had before the call.
    /// </summary>
    public void Load(TextAsset itemtext)
    {
        // With no array attributes, XmlSerializer expects each array as an element holding
        // <string> children, e.g. <DataID><string>x</string></DataID>.
        XmlSerializer serializer = new XmlSerializer(typeof(DataHolder));
        using (StringReader reader = new StringReader(itemtext.text))
        {
            var con = (DataHolder)serializer.Deserialize(reader);
            DataID = con.DataID;
            DataName = con.DataName;
            DataInfo = con.DataInfo;
            DataLatin = con.DataLatin;
            DataMaxFileName = con.DataMaxFileName;

            DataPartOfMaleOrFemale = con.DataPartOfMaleOrFemale;
            DataChild = con.DataChild;
            DataDisease = con.DataDisease;
            DataChildOrder = con.DataChildOrder;
        }


    }
}
