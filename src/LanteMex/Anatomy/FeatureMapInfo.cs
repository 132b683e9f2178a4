/*
 * Serializable record of one feature map's id, system id and mode, written by GetFeatureMapInfo
 * and read back by SpawnFeatureMapsFromScene.
 */
using System;
using UnityEngine;

namespace LanteMex.Anatomy
{
    [Serializable]
    public class FeatureMapInfo
    {
        [SerializeField] public string _Id;
        [SerializeField] public string _SystemId;
        [SerializeField] public FeatureMapModes _FeatureMapMode;
    }
}
