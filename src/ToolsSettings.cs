/*
 * Defines an asset from the RTI menu holding one flat Toolscriptable per tool, each repeating all
 * option fields. Each group of value fields follows a bool of the same name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ToolsSettings", menuName = "RTI/ToolsSettings", order = 1)]
public class ToolsSettings : ScriptableObject
{
    public Toolscriptable Growth;
    public Toolscriptable Spur;
    public Toolscriptable Pain;
    public Toolscriptable Paint;
    public Toolscriptable Dissolve;
}
[System.Serializable]
public class Toolscriptable
{
    /// <summary>
    /// Identifies which tool the entry describes, independent of the field it sits in.
    /// </summary>
    public LanteMex.Anatomy.ToolsIds Tool;

    public bool ToolObjectSize;
    public float ToolObjectSizeVal;
    public float MaxToolObjectSizeVal;
    public float MinToolObjectSizeVal;

    public bool ToolObjectDensity;
    public float ToolObjectDensityVal;
    public float MaxToolObjectDensityVal;
    public float MinToolObjectDensityVal;

    public bool ToolBrushSize;
    public float ToolBrushSizeVal;
    public float MaxToolBrushSizeVal;
    public float MinToolBrushSizeVal;

    public bool ToolColor;
    public Color ToolColorVal;

    public float RandomScaleRange;

    public bool Continuous;

    public bool DissolveSettings;
}
