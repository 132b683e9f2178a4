/*
 * XML root wrapper whose Links list is written as repeated elements, one per link.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRootAttribute]
public class FavoriteLinks
{
    [XmlElement] public List<string> Links;
}
