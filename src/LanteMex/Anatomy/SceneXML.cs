/*
 * Defines the data shapes that a scene is saved and loaded in as XML: the full scene state, its
 * listing metadata and images, and a question that wraps a scene with answer choices.
 * XmlSerializer writes each public field as an element. List fields marked XmlElement are written
 * as repeated elements with no wrapping element. The nested serializable classes carry tool
 * artifacts, dissolve settings for non-VR and VR, and per-function dissolve flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using LanteMex.Tools;

namespace LanteMex.Anatomy
{
    /// <summary>
    /// XmlRoot without a name makes the root element take the class name.
    /// </summary>
    [XmlRoot] // Mark this class as xml root
    public class SceneXML
    {
        [XmlElement] public List<ToolsUISceneElement> _ToolsUISceneElements;
        [XmlElement] public int _MuscleLevel;
        [XmlElement] public Gender _Gender;
        [XmlElement] public DissolveSceneState _Dissolve; //Non VR State
        [XmlElement] public DissolveSceneStateVR _DissolveVR;
        [XmlElement] public float _ExplosionLevel;
        [XmlElement] public bool _IsVR;
        [XmlElement] public ModelModes _ModelMode;
        //Model State Data
        [XmlElement] public ModelHolderNonVRTransformValues _ModelHolderValues;
        [XmlElement] public Vector3 _ModelCameraPosition;
        /// <summary>
        /// Per-part state entries of the same type that PartState keeps at runtime.
        /// </summary>
        [XmlElement] public List<PartStateData> _PartStateData;
        
        //Action State Data
        [XmlElement] public ModelHolderNonVRTransformValues _ActionHolderValues;
        [XmlElement] public Vector3 _ActionCameraPosition;
        [XmlElement] public string _ActionId;
        
        //Micro State Data
        [XmlElement] public ModelHolderNonVRTransformValues _MicroHolderValues;
        [XmlElement] public Vector3 _MicroCameraPosition;
        [XmlElement] public string _MicroId;
        
        //Data for all
        [XmlElement] public List<ToolArtifact> _ToolArtifacts;
        [XmlElement] public List<ToolArtifactGroup> _ToolArtifactGroups;
        [XmlElement] public List<LineData> _LineData;
        [XmlElement] public List<FeatureMapInfo> _FeatureMapInfos;
        [XmlElement] public List<ScreenNoteData> _ScreenNoteData;
    }

    #region Thumbnail Data
    [XmlRoot] // Mark this class as xml root
    public class SceneMetadataXML
    {
        [XmlElement] public string _SceneName;
        [XmlElement] public ModelModes _ModelMode;
        [XmlElement] public string _Thumbnail;
        [XmlElement] public List<string> _Categories;
        [XmlElement] public bool _IsVR;

    }
    [XmlRoot] // Mark this class as xml root
    public class SceneImageData
    {
        [XmlElement] public string _SceneName;
        [XmlElement] public List<ImageNoteData> _SceneImageByteArray;
    }
    #endregion

    #region
    [XmlRoot] // Mark this class as xml root
    public class AnatomyQuestionData
    {
        [XmlElement] public List<string> _PossibleAnswers;
        /// <summary>
        /// The whole scene nests as a child element, so a question reuses the full scene format.
        /// </summary>
        [XmlElement] public SceneXML _SceneXml;
    }
    #endregion
    
    [Serializable] 
    public class ToolArtifact
    {
        public int _PoolType;
        public string _PartId;
        public Vector3 _LocalPosition;
        public Vector3 _LocalRotation;
        public Vector3 _LocalScale;
        public Color _Color;
        public string _ArtId;

        public ToolArtifact(){}

        /// <summary>
        /// Takes a snapshot of the transform's local position, Euler rotation and scale, so later
        /// moves of that transform are not reflected here.
        /// </summary>
        public ToolArtifact(int poolType, string partId, Transform transform, Color color, string artid, string group = null)
        {
            _PoolType = poolType;
            _PartId = partId;
            _LocalPosition = transform.localPosition;
            _LocalRotation = transform.localEulerAngles;
            _LocalScale = transform.localScale;
            _Color = color;
            _ArtId = artid;
        }
    }
    
    [Serializable] 
    public class ToolArtifactGroup
    {
        public List<ToolArtifact> Group;

        public ToolArtifactGroup()
        {
            Group = new List<ToolArtifact>();
        }
        
        /// <summary>
        /// Stores the given list itself, so later changes to that list show up in the group.
        /// </summary>
        public ToolArtifactGroup(List<ToolArtifact> _group)
        {
            Group = _group;
        }
    }

    [Serializable]
    public class DissolveSceneState
    {
        public bool _IsActive;
        public bool _IsVisible;
        public Vector3 _StartPos;
        public Vector3 _EndPos;

        [SerializeField]
        public List<FunctionDissolvedData> _Filters = new List<FunctionDissolvedData>();

        public DissolveSceneState(bool isActive, bool isVisible, Vector3 startPos, Vector3 endPos, List<FunctionDissolvedData> filters)
        {
            _IsActive = isActive;
            _IsVisible = isVisible;
            _StartPos = startPos;
            _EndPos = endPos;
            _Filters = filters;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the filter list stays empty rather
        /// than null.
        /// </summary>
        public DissolveSceneState()
        {
            _IsActive = false;
            _IsVisible = false;
            _StartPos = Vector3.zero;
            _EndPos = Vector3.zero;
        }
    }

    [Serializable]
    public class DissolveSceneStateVR
    {
        public bool _IsActive;
        public bool _IsVisible;
        public Vector3 _PlanePosition;
        public Vector3 _PlaneRotation;
        
        /// <summary>
        /// Follows the same filter-list rule as the non-VR state: empty by default, or the caller's
        /// list when one is passed in.
        /// </summary>
        [SerializeField] public List<FunctionDissolvedData> _Filters = new List<FunctionDissolvedData>();

        public DissolveSceneStateVR(bool isActive, bool isVisible, Vector3 planePosition, Vector3 planeRotation, List<FunctionDissolvedData> filters)
        {
            _IsActive = isActive;
            _IsVisible = isVisible;
            _PlanePosition = planePosition;
            _PlaneRotation = planeRotation;
            _Filters = filters;
        }

        public DissolveSceneStateVR()
        {
            _IsActive = false;
            _IsVisible = false;
            _PlanePosition = Vector3.zero;
            _PlaneRotation = Vector3.zero;
        }
    }

    [Serializable]
    public class FunctionDissolvedData
    {
        public string _FunctionId;
        public bool _IsDissolved;

        /// <summary>
        /// The empty constructor lets XmlSerializer create entries before it fills in the fields.
        /// </summary>
        public FunctionDissolvedData()
        {
        }

        public FunctionDissolvedData(string functionId, bool isDissolved)
        {
            _FunctionId = functionId;
            _IsDissolved = isDissolved;
        }
    }
}
