namespace LanteMex
{
    // What a save of an asset file gave: the file on success, else the state and the reason.
    public class AssetFileTaskData
    {
        public AssetFile _AssetFile;
        public AssetFileTaskState _State;
        public string _Message;
    }
}
