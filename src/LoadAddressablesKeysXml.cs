using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System;

/// <summary> XML Version 1.0
/// 
/// {imageTitleID}
/// -ImageTitle: is the displayed text (Title) above image and need to match with *DisplayName*
/// -ImageDescription: is the displayed text (description) under the image and need to match with *DisplayName*
/// -ImageID: is the name of image and need to match with *DisplayName*
/// </summary>
[Serializable]
[XmlRoot("data-set")]
public class XmlImage
{
    [SerializeField] public string CadaverId;
    [SerializeField] public string ImageDescription;
    [SerializeField] public string[] ParentIds;
    [SerializeField] public string ImageTitle;
}

/// <summary>
/// Reads Image nodes directly under the root element. Each call appends to xmlimages, so loading
/// the same file twice duplicates entries.
/// </summary>
public class LoadCadaverXml
{
    [SerializeField] public List<XmlImage> xmlimages = new List<XmlImage>();

    public void LoadImgXML(TextAsset textasset)
    {
        var xmlDoc = new System.Xml.XmlDocument();
        // A null resolver stops external entities and DTDs from being fetched while parsing.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(textasset.text);

        var imageNode = xmlDoc.DocumentElement.SelectNodes("Image");
        for (int i = 0; i < imageNode.Count; i++)
        {
            XmlImage _xmlimage = new XmlImage();
            // ImageID and ImageTitleID are required. A missing one throws NullReferenceException.
            _xmlimage.CadaverId = imageNode[i].SelectSingleNode("ImageID").InnerText;
            if (imageNode[i].SelectSingleNode("ImageDescription") != null)
            {
                _xmlimage.ImageDescription = imageNode[i].SelectSingleNode("ImageDescription").InnerText;
            }
            else
            {
                _xmlimage.ImageDescription = "";
            }
            _xmlimage.ImageTitle = imageNode[i].SelectSingleNode("ImageTitleID").InnerText;
            // ParentID is optional and becomes null when absent. The comma split does not trim, so
            // "a, b" gives "a" and " b".
            if (imageNode[i].SelectSingleNode("ParentID") != null)
            {
                string[] _parents = imageNode[i].SelectSingleNode("ParentID").InnerText.Split(',');
                _xmlimage.ParentIds = _parents;
            }
            else
            {
                _xmlimage.ParentIds = null;
            }

            xmlimages.Add(_xmlimage);
        }
    }
}
