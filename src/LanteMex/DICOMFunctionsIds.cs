namespace LanteMex
{
    /// <summary>
    /// The DICOM menu functions. Names equal the FunctionData ids; the network sends the int value.
    /// </summary>
    public enum DICOMFunctionsIds
    {
        Settings,
        Share,
        Library,
        Network,
        Colorize,
        Shaders,
        Slicing,
        Cutoff,
        Paint,
        Pins,
        Distance,
        Screenshot,
        Scenes,
        Presets,
        Views,
        Reset,
        Exit
    }
}
