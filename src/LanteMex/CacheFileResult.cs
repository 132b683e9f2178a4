namespace LanteMex
{
    // What a save of an app cache file gave: the file on success, else the state and the reason.
    public class CacheFileResult
    {
        public CacheFile _CacheFile;
        public AssetFileTaskState _State;
        public string _Message;
    }
}
