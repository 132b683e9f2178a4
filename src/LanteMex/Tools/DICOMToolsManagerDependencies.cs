/*
 * Carries the settings, tools profile, tool data and a float-returning callback that a DICOM tools
 * manager receives at construction.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    public class DICOMToolsManagerDependencies : ToolsManagerDependencies
    {
        public ToolSettings _ToolSettings;
        public ToolsProfile _ToolsProfile;
        public ModuleToolData _ToolData;
        /// <summary>
        /// Stored from the constructor's completeAction argument; callers invoke it to obtain a
        /// float.
        /// </summary>
        public Func<float> _OnScaling;
        public DICOMToolsManagerDependencies(ToolSettings toolSettings, ToolsProfile toolsProfile, ModuleToolData toolData, Func<float> completeAction)
        {
            _ToolSettings = toolSettings;
            _ToolsProfile = toolsProfile;
            _ToolData = toolData;
            _OnScaling = completeAction;
        }
    }
}
