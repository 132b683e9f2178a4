/*
 * Links a subfeature's GameObject, name and id back to its feature map's id.
 */
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class SubFeatureMap
    {
        public GameObject subfeaturegameObject;
        public string featuremapid;
        public string subfeaturename;
        public string subfeatureid;
    }
}
