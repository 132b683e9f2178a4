/*
 * Declares a name, file type and path, each with a setter private to the class.
 */
namespace LanteMex
{
    public class CacheFile
    {
        public string _Name { get; private set; }
        public string _FileType { get; private set; }
        public string _FilePath { get; private set; }
    }
}
