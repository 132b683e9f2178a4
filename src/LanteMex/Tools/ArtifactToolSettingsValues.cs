namespace LanteMex.Tools
{
    /// <summary>
    /// The range and the current value of one artifact-tool setting (size, density, brush), as
    /// the settings panel shows them.
    /// </summary>
    public class ArtifactToolSettingsValues
    {
        public float MinValue;
        public float MaxValue;
        public float CurrentValue;
    }
}
