/*
 * Bundles the inputs that the distance tool needs at initialization: its settings, the module's
 * tool data, the parent transform for new measurements, and whether the tool is unlocked in the
 * module.
 */
using LanteMex.Input;
using SimpleFileBrowser;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LanteMex.Tools
{
    public class DistanceDependencies
    {
        public DistanceSettings _DistanceSettings;
        public ModuleToolData _DistanceData;
        public Transform _DistanceHolder;
        /// <summary>
        /// Called to get the current scale factor. DICOMToolsManager supplies its dependencies'
        /// _OnScaling here.
        /// </summary>
        public Func<float> _ScaleModifier;
        public bool _IsUnlockedInModule;
        public DistanceDependencies(DistanceSettings settings, ModuleToolData distanceData, Transform distanceHolder, Func<float> scaleModifier, bool isUnlockedInModule)
        {
            _DistanceSettings = settings;
            _DistanceData = distanceData;
            _DistanceHolder = distanceHolder;
            _ScaleModifier = scaleModifier;
            _IsUnlockedInModule = isUnlockedInModule;
        }
    }
}
