using LanteMex.Tools;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a DICOM licence (Premium or Standard) lacks: tools and generic functions.
/// </summary>
[CreateAssetMenu(fileName = "DICOMLicenseSettings", menuName = "App/DICOMLicenseSettings")]
public class DICOMLicenseSettings : ScriptableObject
{
    public List<ToolType> RemovedTools = new List<ToolType>();
    public List<string> _MissingGenericFunctions = new List<string>();
}
