using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The feature-map catalogue (Assets/AddressablesFeaturesMapsTest.xml):
/// &lt;featuremaps&gt;&lt;featuremap&gt;&lt;systemid&gt;S02&lt;/systemid&gt;&lt;featurecategories&gt;
/// &lt;FeatureCategories&gt;&lt;featuremapcategory&gt;Landmarks&lt;/featuremapcategory&gt;
/// &lt;featurepath&gt;id;address&lt;/featurepath&gt;...&lt;/FeatureCategories&gt;&lt;/featurecategories&gt;&lt;/featuremap&gt;...
/// </summary>
[Serializable]
[XmlRoot("featuremaps")]
public class LoadFeatures
{
    [XmlElement("featuremap")]
    [SerializeField] public List<FeatureMaps> featuremap = new List<FeatureMaps>();

    public void LoadFeaturesText(TextAsset textAsset)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LoadFeatures));
        using (StringReader reader = new StringReader(textAsset.text))
        {
            featuremap = ((LoadFeatures)serializer.Deserialize(reader)).featuremap;
        }
    }
}

/// <summary>
/// One category of a system's feature maps; its name matches a FeatureMapModes name and each path
/// is "id;address".
/// </summary>
[Serializable]
public class FeatureCategories
{
    [SerializeField] public string featuremapcategory = "";

    [XmlElement("featurepath")]
    [SerializeField] public List<string> featurepaths = new List<string>();
}
