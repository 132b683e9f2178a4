using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;


namespace LanteMex.Tools
{
    /// <summary>
    /// Profile used to save configurations per tool.
    /// </summary>
    public class ToolProfile
    {
        #region variables

        /// <summary>
        /// Identifier to be used to check which tool is configured in this profile.
        /// </summary>
        public Anatomy.ToolsIds Tool { get; private set; }

        /// <summary>
        /// Bool to show if slider for tool object for selected tool is used.
        /// </summary>
        public bool ToolObjectSize { get; private set; }

        /// <summary>
        /// Float value used for setting and saving tool object size.
        /// </summary>
        public float ToolObjectSizeVal { get; private set; }

        /// <summary>
        /// Max overall size value that the object can be.
        /// </summary>
        public float MaxToolObjectSizeVal { get; private set; }

        /// <summary>
        /// Min overall size value that the object can be.
        /// </summary>
        public float MinToolObjectSizeVal { get; private set; }

        /// <summary>
        /// Bool to show if slider for tool object density for selected tool is used.
        /// </summary>
        public bool ToolObjectDensity { get; private set; }

        /// <summary>
        /// Float value used for setting and saving tool object density.
        /// </summary>
        public float ToolObjectDensityVal { get; private set; }

        /// <summary>
        /// Max Overall value that tool object density can be set to.
        /// </summary>
        public float MaxToolObjectDensityVal { get; private set; }

        /// <summary>
        /// Min Overall value that tool object density can be set to.
        /// </summary>
        public float MinToolObjectDensityVal { get; private set; }

        /// <summary>
        /// Boolean to check if Brush size value was used and set.
        /// </summary>
        public bool ToolBrushSize { get; private set; }

        /// <summary>
        /// Float value used for setting and saving tool brush size.
        /// </summary>
        public float ToolBrushSizeVal { get; private set; }

        /// <summary>
        /// Max Overall value Tool brush size can be set to.
        /// </summary>
        public float MaxToolBrushSizeVal { get; private set; }

        /// <summary>
        /// Min Overall value Tool brush size can be set to.
        /// </summary>
        public float MinToolBrushSizeVal { get; private set; }

        /// <summary>
        /// Bool used to check if tool color was set and used.
        /// </summary>
        public bool ToolColor { get; private set; }

        /// <summary>
        /// Color Value being set.
        /// </summary>
        public Color ToolColorVal { get; private set; }

        /// <summary>
        /// Random Scale Range used in randomisation functionality.
        /// </summary>
        public float RandomScaleRange { get; private set; }

        /// <summary>
        /// Continuous boolean check, used to know whether continuous toggle was active on the specified tool.
        /// </summary>
        public bool Continuous { get; private set; }

        /// <summary>
        /// Boolean used when setting value via slider for what amount if model being displayed from top or the bottom on a toggle, in-depth.
        /// </summary>
        public bool DissolveSettings { get; private set; }
        #endregion

        /// <summary>
        /// Leaves every field at its default: the Tool enum at its zero value, every flag false,
        /// every number 0 and the colour all zeros.
        /// </summary>
        public ToolProfile() { }

        /// <summary>
        /// Every optional number defaults to 1, so a profile given no range has value, min and max
        /// all equal to 1. The dissolve flag is positional and comes before the optional floats.
        /// </summary>
        public ToolProfile(Anatomy.ToolsIds _tool, bool _toolobjectsize, bool _toolobjectdensity, bool _toolbrushsize, bool _toolcolor, Color _toolcolorval, bool _dissolvesettings,
                           float _toolobjectsizeval = 1f, float _maxtoolobjectsizeval = 1f, float _mintoolobjectsizeval = 1f, float _toolobjectdensityval = 1f, 
                           float _maxtoolobjectdensityval = 1f, float _mintoolobjectdensityval = 1f, float _toolbrushsizeval = 1f, float _maxtoolbrushsizeval = 1f, 
                           float _mintoolbrushizeval = 1f, float _randomscalerange = 1f, bool _continuous = false)
        {
            // The setters are private, so after construction only SaveProfile can change a
            // profile, and only its four values.
            Tool = _tool;
            ToolObjectSize = _toolobjectsize;
            ToolObjectDensity = _toolobjectdensity;
            ToolBrushSize = _toolbrushsize;
            ToolColor = _toolcolor;
            ToolColorVal = _toolcolorval;
            ToolObjectSizeVal = _toolobjectsizeval;
            MaxToolObjectSizeVal = _maxtoolobjectsizeval;
            MinToolObjectSizeVal = _mintoolobjectsizeval;
            ToolObjectDensityVal = _toolobjectdensityval;
            MaxToolObjectDensityVal = _maxtoolobjectdensityval;
            MinToolObjectDensityVal = _mintoolobjectdensityval;
            ToolBrushSizeVal = _toolbrushsizeval;
            MaxToolBrushSizeVal = _maxtoolbrushsizeval;
            MinToolBrushSizeVal = _mintoolbrushizeval;
            RandomScaleRange = _randomscalerange;
            Continuous = _continuous;
            DissolveSettings = _dissolvesettings;
        }

        /// <summary>
        /// Loading setting profile from Module Script, not in use in current System.
        /// </summary>
        public void LoadProfile()
        {
        }

        /// <summary>
        /// Saving profiles/settings method being called by switch tool, checking all values set.
        /// </summary>
        /// <param name="toolObjectSizeVal"></param>
        /// <param name="toolObjectDensityVal"></param>
        /// <param name="toolBrushSizeVal"></param>
        /// <param name="toolColorVal"></param>
        public void SaveProfile(float toolObjectSizeVal, float toolObjectDensityVal, float toolBrushSizeVal, Color toolColorVal)
        {
            // Values are stored as given and are not clamped to the min/max range. Tool, the
            // flags, RandomScaleRange and Continuous stay as set in the constructor.
            ToolObjectSizeVal = toolObjectSizeVal;
            ToolObjectDensityVal = toolObjectDensityVal;
            ToolBrushSizeVal = toolBrushSizeVal;
            ToolColorVal = toolColorVal;
        }
    }
}
