/*
 * A serializable snapshot of one part's changeable state, which scene data stores as a list. It
 * can be seeded from a RegionalPart, which supplies the scale, or from a PartInfo, which fixes the
 * scale at one. Both start visible, unfaded, at the starting position and with an empty artifact
 * list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// Per instantiated part state information.
    /// </summary>
    [Serializable]
    public class PartStateData
    {
        public string _Id;
        public bool _IsHidden;
        public bool _IsFaded;
        public Vector3 _LocalPositon;
        public Vector3 _LocalRotation;
        public Vector3 _LocalScale;
        public bool _IsFeatureMap;
        public bool _isAtStartingPosition;
        public List<ToolArtifact> _toolArtifacts;

        /// <summary>
        /// Leaves every field at its default, including a null artifact list, for a serializer to
        /// fill in.
        /// </summary>
        public PartStateData() {}

        public PartStateData(RegionalPart regionalPart)
        {
            _Id = regionalPart._Id;
            _IsHidden = false;
            _IsFaded = false;
            _LocalPositon = regionalPart._Position;
            _LocalRotation = regionalPart._EulerAngles;
            _LocalScale = regionalPart._Scale;
            _IsFeatureMap = false;
            _toolArtifacts = new List<ToolArtifact>();
            _isAtStartingPosition = true;
        }

        public PartStateData(PartInfo partInfo)
        {
            _Id = partInfo._Id;
            _IsHidden = false;
            _IsFaded = false;
            _LocalPositon = partInfo._LocalPosition;
            _LocalRotation = partInfo._LocalRotation;
            _LocalScale = new Vector3(1,1,1);
            _IsFeatureMap = false;
            _toolArtifacts = new List<ToolArtifact>();
            _isAtStartingPosition = true;
        }

        public void HidePart(bool status)
        {
            _IsHidden = status;
        }

        /// <summary>
        /// Assigns a new artifact list instead of clearing the old one, so any other holder of the
        /// old list keeps its entries.
        /// </summary>
        public void ResetPartStateData(PartInfo partInfo)
        {
            _Id = partInfo._Id;
            _IsHidden = false;
            _IsFaded = false;
            _LocalPositon = partInfo._LocalPosition;
            _LocalRotation = partInfo._LocalRotation;
            _LocalScale = new Vector3(1,1,1);
            _IsFeatureMap = false;
            _toolArtifacts = new List<ToolArtifact>();
            _isAtStartingPosition = true;
        }

        public void AddArtifact(ToolArtifact toolArtifact)
        {
            _toolArtifacts.Add(toolArtifact);
        }

        /// <summary>
        /// ToolArtifact does not override equality, so this removes the first entry that is the
        /// same object and does nothing if there is none.
        /// </summary>
        public void RemoveArtifact(ToolArtifact toolArtifact)
        {
            _toolArtifacts.Remove(toolArtifact);
        }
    }
}
