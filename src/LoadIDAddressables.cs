using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary> XML Version 1.0
/// 
/// EXAMPLE <Status><AllChildrenItemNames>name,True</AllChildrenItemNames></Status>
///  -The <Status> is the root of the Serializable XML class
///  -Each entry holds an item name followed by a comma and its fade flag
/// 
/// </summary>
[System.Serializable]
[XmlRoot("Status")]
public class LoadIDAddressables
{
    [SerializeField]
    public List<string> AllChildrenItemNames = new List<string>();
    public List<bool> AllChildrenFadeBool = new List<bool>();
    /// <summary>
    /// Each entry is split at commas. The name is the first part, and the flag is true only if the
    /// second part contains "True". Matching is case-sensitive, so "true" gives false. An entry
    /// without a comma throws IndexOutOfRangeException.
    /// </summary>
    public void LoadXMLFromTextAsset(TextAsset textAsset)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadIDAddressables));
        using (StringReader reader = new StringReader(textAsset.text))
        {
            var con = (LoadIDAddressables)serializer.Deserialize(reader);
            AllChildrenItemNames = con.AllChildrenItemNames;

        }

        // Fade flags line up with names by index only while AllChildrenFadeBool started empty.
        for (int i = 0; i < AllChildrenItemNames.Count; i++)
        {
            var spl = AllChildrenItemNames[i].Split(',');
            AllChildrenFadeBool.Add(spl[1].Contains("True"));
            AllChildrenItemNames[i] = spl[0];
        }
    }
}
