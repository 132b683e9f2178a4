namespace LanteMex
{
    /// <summary>
    /// The app's modules. Network rooms carry the module as its int value.
    /// </summary>
    public enum AppModule
    {
        None,
        Login,
        Lobby,
        Anatomy,
        Dicom,
        Ultrasound,
        Quiz,
        Examverse,
        AssetManagement
    }
}
