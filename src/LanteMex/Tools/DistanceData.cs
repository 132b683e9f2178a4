/*
 * Holds the saved state of the distance tool: a list of measurement pairs plus a scale vector and
 * a scale modifier. Each DistanceInfo snapshots one live DistanceMeasurement's start and end local
 * positions, the pair parent's local transform and a color. The live measurement references are
 * kept only at runtime and excluded from JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Tools
{
    [Serializable]
    public class DistanceData : ToolInstanceData
    {
        [SerializeField]
        public List<DistanceInfo> _DistancePairs;

        [SerializeField]
        public Vector3 _DistanceScale;
        [SerializeField]
        public float _DistanceScaleModifier;

        /// <summary>
        /// Links live measurements to their saved entries. It is excluded from both Unity and
        /// Newtonsoft serialization, so it starts empty after loading.
        /// </summary>
        [NonSerialized]
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<DistanceMeasurement, DistanceInfo> _DistanceAccessor = new();

        public DistanceData()
        {
            // _ID is the ToolType name, which DICOMToolsManager.UpdateValues parses to route saved
            // data back to the Distance tool.
            _ID = ToolType.Distance.ToString();
            _DistancePairs = new();
        }

        [Serializable]
        public class DistanceInfo
        {
            public Vector3 _DistanceStartPoint;
            public Vector3 _DistanceEndPoint;
            public Vector3 _PairPosition;
            public Quaternion _PairRotation;
            public Vector3 _PairScale;
            public Color _ObjectColor;

            /// <summary>
            /// The live measurement is not saved, so after deserialization this stays a new,
            /// unattached instance.
            /// </summary>
            [NonSerialized]
            [Newtonsoft.Json.JsonIgnore]
            public DistanceMeasurement _DistanceStartPointData = new();
            /// <summary>
            /// Captures the pair's state at creation. The start and end positions are local to the
            /// pair's parent, whose own local transform is stored beside them.
            /// </summary>
            public DistanceInfo(DistanceMeasurement distanceStartPointData, Color objectColor)
            {
                _DistanceStartPointData = distanceStartPointData;
                _DistanceStartPoint = _DistanceStartPointData.gameObject.transform.localPosition;
                _DistanceEndPoint = _DistanceStartPointData._EndPoint.transform.localPosition;
                _PairPosition = _DistanceStartPointData.transform.parent.localPosition;
                _PairRotation = _DistanceStartPointData.transform.parent.localRotation;
                _PairScale = _DistanceStartPointData.transform.parent.localScale;
                _ObjectColor = objectColor;
            }
            /// <summary>
            /// Parameterless constructor for deserializers. Fields are left at their defaults.
            /// </summary>
            public DistanceInfo()
            {

            }
            /// <summary>
            /// Refreshes only the two point positions. The pair's position, rotation, scale and
            /// color keep their creation-time values.
            /// </summary>
            public void UpdatePairInfo()
            {
                _DistanceStartPoint = _DistanceStartPointData.gameObject.transform.localPosition;
                _DistanceEndPoint = _DistanceStartPointData._EndPoint.transform.localPosition;
            }
        }

    }
}
