// Stand-in for Unity's UnityEngine.AssetBundle (AssetBundleModule) and GraphicsBuffer: Unity's bundle format is not read here, so loading a bundle always gives null, on the next frame.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private AssetBundle() { }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            UnityPlayer.Post(request.Complete);
            return request;
        }

        public bool Contains(string name) => false;

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            var request = new AssetBundleRequest();
            UnityPlayer.Post(request.Complete);
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle => null;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset => null;
    }

    public sealed class GraphicsBuffer { }
}
