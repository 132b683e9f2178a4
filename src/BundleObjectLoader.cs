/*
 * Coroutine that loads named assets of type T from an AssetBundle in StreamingAssets, opening the
 * bundle file when none is passed in. It hands the assets to a callback as an array and then
 * unloads the bundle.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BundleObjectLoader : MonoBehaviour
{
    public string _UI = "UI";
    public string _Prefab = "prefabs";

    public AssetBundleCreateRequest _BundleLoadRequest;
    public AssetBundleCreateRequest _BundlePrefabRequest;

    public AssetBundle _AllUIElements;
    public AssetBundle _AllPrefabs;

    /// <summary>
    /// Static, so every loader instance and every running Load call share it. Load sets it true on
    /// entry and false after the callback.
    /// </summary>
    public static bool s_IsActive = true;

    public IEnumerator Load<T>(AssetBundle bundle, AssetBundleCreateRequest loadrequest, string typeofobjects, List<string> names, System.Action<T[]> spr) where T : class
    {
        s_IsActive = true;
        if (bundle == null)
        {
            loadrequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, typeofobjects));
            yield return loadrequest;

            bundle = loadrequest.assetBundle;
        }

        if (bundle == null)
        {
            Tester.Log("Failed to load AssetBundle!");
            yield break;
        }


        yield return new WaitUntil(() => loadrequest.isDone);

        List<T> objectList = new List<T>();
        // Names missing from the bundle are skipped, so the array can be shorter than names. Its
        // order follows names.
        for (int i = 0; i < names.Count; i++)
        {
            if (bundle.Contains(names[i]))
            {
                AssetBundleRequest asset = bundle.LoadAssetAsync<T>(names[i]);
                yield return asset;
                objectList.Add(asset.asset as T);
            }
        }

        spr.Invoke(objectList.ToArray());

        s_IsActive = false;
        yield return new WaitUntil(() => !s_IsActive);

        // Unload(false) frees the bundle's data but keeps alive the objects already passed to spr.
        bundle.Unload(false);
    }
}
