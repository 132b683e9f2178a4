/*
 * Pairs a local AssetFile, a remote FileData, or both, and records at construction which sources
 * are present.
 */
namespace LanteMex
{
    public class CommonFile
    {
        public AssetFile _AssetFile;
        public Utilities.Web.FileData _FileData;

        /// <summary>
        /// Only the constructors set these flags. The three properties below are mutually
        /// exclusive, so exactly one of them is true for any constructed instance: (true, false)
        /// gives local, (false, true) gives remote, and (true, true) gives both.
        /// </summary>
        private bool _isLocal, _isRemote;
        public bool _IsLocal { get { return _isLocal && !_isRemote; } }
        public bool _IsRemote { get { return !_isLocal && _isRemote; } }
        public bool _IsRemoteAndLocal { get { return _isLocal && _isRemote; } }

        public CommonFile(AssetFile assetFile)
        {
            _AssetFile = assetFile;
            _isLocal = true;
            _isRemote = false;
        }

        public CommonFile(Utilities.Web.FileData fileData)
        {
            _FileData = fileData;
            _isLocal = false;
            _isRemote = true;
        }

        public CommonFile(AssetFile assetFile, Utilities.Web.FileData fileData)
        {
            _AssetFile = assetFile;
            _FileData = fileData;
            _isLocal = true;
            _isRemote = true;
        }


    }
}
