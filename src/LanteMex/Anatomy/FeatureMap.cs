/*
 * A plain data holder for one feature map: its id, GameObject, parent transform, subfeature ids,
 * display mode and focus flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class FeatureMap
    {
        public string id;
        public GameObject featuremapGameobject;
        public List<string> subfeatureids;
        public Transform _featuremapParent;

        public FeatureMapModes featureMode;
        public bool _IsFocused;
    }
}
