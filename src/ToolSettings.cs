/*
 * Defines a ScriptableObject asset, created from the Tools asset menu, that holds one serializable
 * settings block per tool. The blocks are built from small shared classes: ObjectSize,
 * ObjectDensity and BrushSize each hold a current value next to its maximum and minimum, and
 * ToolColor wraps a single Color.
 */
using UnityEngine;
using LanteMex.Anatomy;

[CreateAssetMenu(fileName = "ToolSettings", menuName = "Tools/Create new Tool Settings", order = 1)]
public class ToolSettings : ScriptableObject
{
    public GrowthSettings GrowthSettings;
    public SpurSettings SpurSettings;
    public PainSettings PainSettings;
    public PaintSettings PaintSettings;
    public ExplodeSettings ExplodeSettings;
    public DissolveSettings DissolveSettings;
    public PinSettings PinSettings;
    public DistanceSettings DistanceSettings;
}

[System.Serializable]
public class GrowthSettings
{
    public ObjectSize ObjectSize;
    public ToolColor ToolColor;
    public float RandomScaleRange;
    public bool Continuous;
}

[System.Serializable]
public class SpurSettings
{
    public ObjectSize ObjectSize;
    public ObjectDensity ObjectDensity;
    public BrushSize BrushSize;
    public float RandomScaleRange;
    public bool Continuous;
}

[System.Serializable]
public class PainSettings
{
    public ObjectSize ObjectSize;
    public ToolColor ToolColor;
    public bool Continuous;
}

[System.Serializable]
public class PaintSettings
{
    public BrushSize BrushSize;
    public ToolColor ToolColor;
    public bool Continuous;
}

[System.Serializable]
public class ExplodeSettings
{
    public float Speed;
    public float MaxDistance;
    public float MinValue;
    public float MaxValue;
    [Range(1, 20)]
    public int ExplodeToolStep;
    /// <summary>
    /// Size of one step between MinValue and MaxValue, for example MinValue 0, MaxValue 1 and
    /// ExplodeToolStep 4 give 0.25; the Range attribute limits the inspector value to 1–20.
    /// </summary>
    public float ValueStep => (MaxValue - MinValue) / ExplodeToolStep;
}

[System.Serializable]
public class PinSettings
{
    public ObjectSize ObjectSize;
    public ToolColor ToolColor;
}

[System.Serializable]
public class DistanceSettings
{
    public ObjectSize ObjectSize;
    public ToolColor ToolColor;
}

[System.Serializable]
public class DissolveSettings
{

}

/// <summary>
/// The current value and its bounds are separate plain fields; nothing in this class ties one to
/// the others.
/// </summary>
[System.Serializable]
public class ObjectSize
{
    public float ToolObjectSizeVal;
    public float MaxToolObjectSizeVal;
    public float MinToolObjectSizeVal;
}
[System.Serializable]
public class ObjectDensity
{
    public float ToolObjectDensityVal;
    public float MaxToolObjectDensityVal;
    public float MinToolObjectDensityVal;
}
[System.Serializable]
public class BrushSize
{
    public float ToolBrushSizeVal;
    public float MaxToolBrushSizeVal;
    public float MinToolBrushSizeVal;
}
[System.Serializable]
public class ToolColor
{
    public Color ToolColorVal;
}
