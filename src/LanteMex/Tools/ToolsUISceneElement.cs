using System;
using System.Xml.Serialization;
using LanteMex.Anatomy;

namespace LanteMex.Tools
{
    /// <summary>
    /// One tool's menu state as saved in a scene: whether it is on, visible and has its settings
    /// open. XmlSerializer needs the public parameterless constructor, which this class has
    /// implicitly.
    /// </summary>
    [Serializable]
    public class ToolsUISceneElement
    {
        [XmlElement] public ToolsIds _ToolId;
        [XmlElement] public bool _IsActive;
        [XmlElement] public bool _IsVisible;
        [XmlElement] public bool _IsSettingsOpen;
    }
}
