namespace LanteMex.Anatomy
{
    /// <summary>
    /// The anatomy menu functions. Names equal the FunctionData ids.
    /// </summary>
    public enum FunctionsIds
    {
        Systems,
        Regional,
        Topographic,
        Microscopic,
        Actions,
        Diagram,
        Scenes,
        Tools,
        Views,
        Network,
        Menu,
        Reset,
        Exit,
        AR,
        Multiselect,
        Cadaver,
        Clinical,
        Definition,
        FeatureMaps,
        Search
    }
}
