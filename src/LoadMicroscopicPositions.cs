/*
 * Parses a Status XML text asset into a model position, a model rotation and a camera position,
 * and copies them onto the instance.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System;

/// <summary> XML Version 1.0
/// 
/// EXAMPLE <Status><ModelPosition>...</ModelPosition><ModelRotation>...</ModelRotation><CameraPosition>...</CameraPosition></Status>
///  -The <Status> is the root of the Serializable XML class
/// 
/// </summary>
[Serializable]
[XmlRoot("Status")]
public class LoadMicroscopicPositions
{
    [SerializeField] public Vector3 ModelPosition;
    /// <summary>
    /// An element missing from the XML leaves this at its default, an all-zero quaternion rather
    /// than identity.
    /// </summary>
    [SerializeField] public Quaternion ModelRotation;
    [SerializeField] public Vector3 CameraPosition;

    public void LoadMicrosscopicPositionsXml(TextAsset text)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadMicroscopicPositions));
        using (StringReader reader = new StringReader(text.text))
        {
            // The values are read into a temporary instance first, so a failed parse throws before
            // any of the three fields changes.
            var con = (LoadMicroscopicPositions)serializer.Deserialize(reader);
            ModelPosition = con.ModelPosition;
            ModelRotation = con.ModelRotation;
            CameraPosition = con.CameraPosition;
        }
    }
}
