/*
 * Reads a Status XML text asset into a list of child item names, replacing the current list with
 * the deserialized one.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
[XmlRoot("Status")]
public class LoadXmlAnimations 
{
    [SerializeField]
    public List<string> AllChildsItemsNames = new List<string>();
    public void LoadXMLFromTextAsset(TextAsset textAsset)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadXmlAnimations));
        using (StringReader reader = new StringReader(textAsset.text))
        {
            var con = (LoadXmlAnimations)serializer.Deserialize(reader);
            // Unlike LoadIDAddressables, entries are kept whole, with no comma splitting.
            AllChildsItemsNames = con.AllChildsItemsNames;

        }
    }
}
