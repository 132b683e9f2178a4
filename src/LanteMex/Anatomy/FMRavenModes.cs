namespace LanteMex.Anatomy
{
    // Network codes of the feature maps, passed as int.
    public static class FMRavenModes
    {
        public const int ISOLATEORDISPLAYALLFEATUREMAPS = 4700;
        public const int HIGHLIGHTSUBFEATUREMAP = 5200;
    }
}
