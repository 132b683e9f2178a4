namespace LanteMex
{
    // Kinds of file the scene caches hold.
    public enum CacheFileExtensions
    {
        Xml
    }
}
