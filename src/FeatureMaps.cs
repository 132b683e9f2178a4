/*
 * Holds a system id and its list of feature categories as a serializable data container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class FeatureMaps
{
    [SerializeField] public string systemid = "";

    [SerializeField] public List<FeatureCategories> featurecategories = new List<FeatureCategories>();
   
}
