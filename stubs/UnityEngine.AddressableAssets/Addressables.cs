// Stand-in for the Addressables package's UnityEngine.AddressableAssets.Addressables: content read from the project's Assets/ folder
// (an address such as "Assets/Items.xml" is that file, loaded through StandInAssets) and from the catalog file Assets/addressables.json:
//   { "addresses": { "<address>": "Assets/<path>" },          addresses that are not paths
//     "labels":    { "<label>": [ "Assets/<path or address>", "Assets/Dir/*.xml" ] },   '*' matches files present in that folder
//     "remote":    { "Assets/<path>": <bytes> } }             remote bundles: counted by GetDownloadSizeAsync until downloaded
// A content catalog loaded by LoadContentCatalogAsync (a local file, or a URL fetched over HTTP) has the same form and adds to it.
// Absent art loads as a blank placeholder; absent data (text, XML, prefab, ScriptableObject) fails the operation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        static readonly Dictionary<GameObject, ResourceOp> s_instances = new Dictionary<GameObject, ResourceOp>(ReferenceEqualityComparer.Instance);

        static Addressables()
        {
            UnityPlayer.Resetting += () =>
            {
                s_instances.Clear();
                Catalog.Reset();
            };
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return new AsyncOperationHandle<TObject>(ResourceOp.Start((op, _) =>
            {
                var location = Catalog.Resolve(key, typeof(TObject)).FirstOrDefault();
                object asset = location == null ? null : Catalog.Load(location, typeof(TObject));
                if (asset == null)
                    op.Fail(InvalidKey(key, typeof(TObject)));
                else
                    op.Succeed(asset);
            }));
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode, bool releaseDependenciesOnFailure)
        {
            return new AsyncOperationHandle<IList<TObject>>(ResourceOp.Start((op, _) =>
            {
                var locations = Catalog.Merge(keys, mode, typeof(TObject));
                if (locations.Count == 0)
                {
                    op.Fail(InvalidKey(keys, typeof(TObject)));
                    return;
                }
                var assets = new List<TObject>();
                bool failed = false;
                foreach (var location in locations)
                {
                    object asset = Catalog.Load(location, typeof(TObject));
                    failed |= asset == null;
                    assets.Add(asset is TObject t ? t : default);
                    if (asset != null)
                        callback?.Invoke((TObject)asset);
                }
                if (failed)
                    op.Fail(new Exception("Addressables: some assets of the keys failed to load"), releaseDependenciesOnFailure ? null : assets);
                else
                    op.Succeed(assets);
            }));
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(ResourceOp.Start((op, _) => op.Succeed(Catalog.Resolve(key, type))));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
        {
            return new AsyncOperationHandle<GameObject>(ResourceOp.Start((op, _) =>
            {
                var location = Catalog.Resolve(key, typeof(GameObject)).FirstOrDefault();
                var prefab = location == null ? null : Catalog.Load(location, typeof(GameObject)) as GameObject;
                if (prefab == null)
                {
                    op.Fail(InvalidKey(key, typeof(GameObject)));
                    return;
                }
                var instance = Object.Instantiate(prefab);
                s_instances[instance] = op;
                op.Succeed(instance);
            }));
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !s_instances.Remove(instance, out var op))
                return false;
            op.Released = true;
            Object.Destroy(instance);
            return true;
        }

        public static void Release(AsyncOperationHandle handle) => Release(handle.Op);

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release(handle.Op);

        static void Release(ResourceOp op)
        {
            if (op == null || op.Released)
                return;
            if (op.Result is GameObject instance && s_instances.TryGetValue(instance, out var owner) && owner == op)
                ReleaseInstance(instance);
            op.Released = true;
        }

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, bool autoReleaseHandle = true)
        {
            bool remote = catalogPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || catalogPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            var request = remote ? UnityWebRequest.Get(catalogPath) : null;
            request?.SendWebRequest();
            return new AsyncOperationHandle<IResourceLocator>(ResourceOp.Start((op, mustFinish) =>
            {
                string text;
                if (request != null)
                {
                    if (!request.isDone && !mustFinish)
                        return;
                    request.WaitNow();
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        // As with InvalidKey, this is a plain Exception that names
                        // RemoteProviderException in its message. The Addressables package fails
                        // with that exception type itself.
                        op.Fail(new Exception("RemoteProviderException : Unable to load content catalog " + catalogPath + " : " + request.error));
                        return;
                    }
                    text = request.downloadHandler.text;
                    var cache = Path.Combine(Application.persistentDataPath, "com.unity.addressables");
                    Directory.CreateDirectory(cache);
                    File.WriteAllText(Path.Combine(cache, catalogPath.Replace(".json", ".hash").GetHashCode() + ".json"), text);
                }
                else if (File.Exists(catalogPath))
                {
                    text = File.ReadAllText(catalogPath);
                }
                else
                {
                    op.Fail(new Exception("Unable to load content catalog " + catalogPath + " : file not found"));
                    return;
                }
                op.Succeed(Catalog.Add(text));
            }, autoReleaseHandle));
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) =>
            Download(() => Catalog.Locate(key), key, autoReleaseHandle);

        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false) =>
            Download(() => Catalog.Merge(keys, mode, null), keys, autoReleaseHandle);

        // The first frame finds the bundles still to fetch and their size; each later frame fetches one into the bundle cache.
        static AsyncOperationHandle Download(Func<List<IResourceLocation>> find, object key, bool autoRelease)
        {
            List<string> pending = null;
            return new AsyncOperationHandle(ResourceOp.Start((op, _) =>
            {
                if (pending == null)
                {
                    var found = find();
                    if (found.Count == 0)
                    {
                        op.Fail(InvalidKey(key, null));
                        return;
                    }
                    pending = Catalog.Pending(found);
                    op.Download.TotalBytes = pending.Sum(Catalog.RemoteSize);
                }
                else if (pending.Count == 0)
                {
                    op.Succeed(null);
                }
                else
                {
                    Catalog.MarkCached(pending[0]);
                    op.Download.DownloadedBytes += Catalog.RemoteSize(pending[0]);
                    pending.RemoveAt(0);
                }
            }, autoRelease));
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return new AsyncOperationHandle<long>(ResourceOp.Start((op, _) =>
            {
                var found = Catalog.Locate(key);
                if (found.Count == 0)
                    op.Fail(InvalidKey(key, null), 0L);
                else
                    op.Succeed(Catalog.Pending(found).Sum(Catalog.RemoteSize));
            }));
        }

        /// <summary>
        /// Failures carry a plain Exception whose message only begins with the exception's name.
        /// The Addressables package raises the InvalidKeyException type itself, so a catch clause
        /// or type test for InvalidKeyException does not match these failures in this stub.
        /// </summary>
        static Exception InvalidKey(object key, Type type)
        {
            string name = key is IEnumerable keys && !(key is string) ? string.Join(", ", keys.Cast<object>()) : key?.ToString();
            return new Exception("InvalidKeyException: No Location found for Key=" + name + (type == null ? "" : ", Type=" + type.Name));
        }

    }

    // The addresses, labels and remote bundles known: Assets/addressables.json and the catalogs loaded since.
    internal static class Catalog
    {
        internal sealed class Content : IResourceLocator
        {
            public Dictionary<string, string> addresses = new Dictionary<string, string>();
            public Dictionary<string, List<string>> labels = new Dictionary<string, List<string>>();
            public Dictionary<string, long> remote = new Dictionary<string, long>();

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                var found = Resolve(new[] { this }, key, type, false);
                locations = found.Count > 0 ? found : null;
                return locations != null;
            }
        }

        sealed class Location : IResourceLocation
        {
            public string InternalId { get; set; }
            public string PrimaryKey { get; set; }
        }

        static readonly string[] DataExtensions = { "", ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".prefab", ".asset" };
        static readonly List<Content> s_loaded = new List<Content>();
        static Content s_main;
        static string s_mainFile;

        static string Full(string path) => Path.Combine(StandIn.AssetsDir, path.StartsWith("Assets/") ? path.Substring(7) : path);
        static string CacheFile => Path.Combine(StandIn.DataDir, "UnityCache", "bundles.txt");

        static IEnumerable<Content> All
        {
            get
            {
                string file = Path.Combine(StandIn.AssetsDir, "addressables.json");
                if (s_mainFile != file)
                {
                    s_mainFile = file;
                    s_main = File.Exists(file) ? Parse(File.ReadAllText(file)) : new Content();
                }
                return s_loaded.Prepend(s_main);
            }
        }

        static Content Parse(string json) => JsonConvert.DeserializeObject<Content>(json) ?? new Content();

        internal static IResourceLocator Add(string json)
        {
            var content = Parse(json);
            s_loaded.Add(content);
            return content;
        }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_mainFile = null;
        }

        internal static List<IResourceLocation> Resolve(object key, Type type) => Resolve(All, key, type, true);

        // A label gives its addresses; an address (listed, or any file under Assets/, or art that may be absent) gives itself.
        static List<IResourceLocation> Resolve(IEnumerable<Content> scope, object key, Type type, bool anyPath)
        {
            var result = new List<IResourceLocation>();
            if (key is IResourceLocation given)
            {
                if (Fits(given.InternalId, type))
                    result.Add(given);
                return result;
            }
            string name = key?.ToString();
            if (name == null)
                return result;
            var contents = scope.ToList();
            var entries = contents.Where(c => c.labels != null && c.labels.ContainsKey(name)).SelectMany(c => c.labels[name]).ToList();
            if (entries.Count == 0 && (anyPath || contents.Any(c => Mentions(c, name))))
                entries.Add(name);
            foreach (string address in entries.SelectMany(Expand))
            {
                string path = All.Reverse().Select(c => c.addresses != null && c.addresses.TryGetValue(address, out var p) ? p : null).FirstOrDefault(p => p != null) ?? address;
                if (Fits(path, type) && Exists(path) && !result.Any(l => l.InternalId == path))
                    result.Add(new Location { InternalId = path, PrimaryKey = address });
            }
            return result;
        }

        static bool Mentions(Content c, string address) =>
            c.addresses?.ContainsKey(address) == true || c.remote?.ContainsKey(address) == true || c.labels?.Values.Any(l => l.Contains(address)) == true;

        static IEnumerable<string> Expand(string entry)
        {
            int slash = entry.LastIndexOf('/');
            if (!entry.Contains('*') || slash < 0)
                return new[] { entry };
            string dir = Full(entry.Substring(0, slash));
            if (!Directory.Exists(dir))
                return Array.Empty<string>();
            return Directory.GetFiles(dir, entry.Substring(slash + 1)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => entry.Substring(0, slash + 1) + (f.EndsWith(".prefab.json") || f.EndsWith(".asset.json") ? f.Substring(0, f.Length - 5) : f));
        }

        static string Extension(string path) => Path.GetExtension(path).ToLowerInvariant();

        // The files StandInAssets would read for the address; art is always there (absent art is a blank placeholder).
        static bool Exists(string path)
        {
            if (!DataExtensions.Contains(Extension(path)))
                return true;
            string full = Full(path), stem = Extension(path) == ".prefab" || Extension(path) == ".asset" ? Path.ChangeExtension(full, null) : full;
            return File.Exists(full) || File.Exists(stem + ".prefab.json") || File.Exists(stem + ".asset.json") || DataExtensions.Any(e => e != "" && File.Exists(full + e));
        }

        static bool Fits(string path, Type type)
        {
            if (type == null || type == typeof(object) || type == typeof(Object))
                return true;
            string[] names;
            switch (Extension(path))
            {
                case ".prefab": names = new[] { "GameObject" }; break;
                case ".asset": return typeof(ScriptableObject).IsAssignableFrom(type);
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".exr": case ".tif": case ".bmp": case ".gif":
                    names = new[] { "Texture2D", "Texture", "Sprite" }; break;
                case ".mat": names = new[] { "Material" }; break;
                case ".anim": names = new[] { "AnimationClip", "Motion" }; break;
                case ".controller": names = new[] { "RuntimeAnimatorController" }; break;
                default:
                    if (Extension(path) == "" || !DataExtensions.Contains(Extension(path)))
                        return true;
                    names = new[] { "TextAsset" }; break;
            }
            return names.Contains(type.Name);
        }

        internal static object Load(IResourceLocation location, Type type)
        {
            object asset = StandInAssets.Load(location.InternalId, type);
            if (asset != null && RemoteSize(location.InternalId) > 0)
                MarkCached(location.InternalId);
            return asset;
        }

        internal static List<IResourceLocation> Merge(IEnumerable keys, Addressables.MergeMode mode, Type type)
        {
            var lists = keys.Cast<object>().Select(k => Resolve(k, type)).ToList();
            if (lists.Count == 0)
                return new List<IResourceLocation>();
            IEnumerable<IResourceLocation> merged = mode switch
            {
                Addressables.MergeMode.Union => lists.SelectMany(l => l),
                Addressables.MergeMode.Intersection => lists[0].Where(l => lists.All(o => o.Any(x => x.InternalId == l.InternalId))),
                _ => lists.FirstOrDefault(l => l.Count > 0) ?? lists[0]
            };
            return merged.GroupBy(l => l.InternalId).Select(g => g.First()).ToList();
        }

        internal static List<IResourceLocation> Locate(object key) =>
            key is IEnumerable keys && !(key is string) ? Merge(keys, Addressables.MergeMode.Union, null) : Resolve(key, null);

        internal static long RemoteSize(string path) =>
            All.Select(c => c.remote != null && c.remote.TryGetValue(path, out long size) ? size : 0).Max();

        static HashSet<string> Cached() =>
            new HashSet<string>(File.Exists(CacheFile) ? File.ReadAllLines(CacheFile) : Array.Empty<string>());

        internal static List<string> Pending(List<IResourceLocation> found)
        {
            var cached = Cached();
            return found.Select(l => l.InternalId).Where(p => RemoteSize(p) > 0 && !cached.Contains(p)).ToList();
        }

        internal static void MarkCached(string path)
        {
            if (Cached().Contains(path))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            File.AppendAllLines(CacheFile, new[] { path });
        }
    }
}
