using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Ultrasound
{
    public enum USProbesIDs
    {
        Curved = 0,
        Linear = 1,
        Cardiac = 2
    }

    /// <summary>
    /// One probe's slider ranges and the defaults it starts with (depth, noise opacity, shadow
    /// intensity).
    /// </summary>
    [System.Serializable]
    public class USProbeSet
    {
        public USProbesIDs Probe;
        public float MinDepth, MaxDepth, DefaultDepth;
        public float MinNoiseOpacity, MaxNoiseOpacity, DefaultNoiseOpacity;
        public float MinShadowIntensity, MaxShadowIntensity, DefaultShadowIntensity;
    }

    /// <summary>
    /// The probe settings asset: one entry per probe.
    /// </summary>
    [CreateAssetMenu(fileName = "USProbesSettings", menuName = "Ultrasound/Probes Settings")]
    public class USProbesSettings : ScriptableObject
    {
        public List<USProbeSet> Probes = new List<USProbeSet>();
    }
}
