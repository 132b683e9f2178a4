using UnityEngine;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using LanteMex.Anatomy;
using System.Linq;
using Newtonsoft.Json;
using LanteMex.Scheduling.Coroutines;

/// <summary>
/// Static coroutine helpers around Addressables calls. Callers either yield them inside another
/// coroutine or start them with StartCoroutine.
/// </summary>
public static class LoadAddressablesRemote
{
    /// <summary>
    /// LoadTextAsset adds each successful handle here, which keeps the asset loaded. Whoever clears
    /// this list owns releasing those handles.
    /// </summary>
    public static List<AsyncOperationHandle<TextAsset>> asyncOperationHandles = new List<AsyncOperationHandle<TextAsset>>();
    /// <summary>
    /// 
    /// Example use in an IEnumerator:               yield return LoadCatalog(path to json, onComplete)
    /// 
    /// Example use in a coroutine function:         StartCoroutine(LoadCatalog(path to json, onComplete));
    /// </summary>
    public static IEnumerator LoadCatalog(string pathurltojson, System.Action onComplete = null)
    {
        // The second argument makes Addressables release the catalog handle once it completes. The
        // locator stays registered after that. onComplete runs whether or not the catalog loaded.
        AsyncOperationHandle<IResourceLocator> loadAssetFromCatalog = Addressables.LoadContentCatalogAsync(pathurltojson, true);// remote path

        yield return loadAssetFromCatalog;

        onComplete?.Invoke();

    }

    /// <summary>
    /// 
    /// Example use in an IEnumerator:               yield return InstatiateGameObject(address, onAssetLoaded);
    /// 
    /// Example use in a coroutine function:         StartCoroutine(InstatiateGameObject(address, onAssetLoaded));
    /// </summary>
    public static IEnumerator InstatiateGameObject(string addresstoasset, System.Action<GameObject> onResultFound, System.Action<string> onResultNotFound = null, System.Action<float> loadingCallback = null)
    {

        AsyncOperationHandle<GameObject> handle = Addressables.InstantiateAsync(addresstoasset);

        // The do-while reports progress once before the first IsDone check. The last value
        // reported can be below 1, because the loop exits without a final report.
        do
        {
            loadingCallback?.Invoke(handle.PercentComplete);
            yield return null;
        } while (handle.IsDone == false);

        // A null Result means instantiation failed. The address is passed back so the caller can
        // tell which one was missing.
        if (handle.Result != null)
        {
            onResultFound?.Invoke(handle.Result);
        }
        else
        {
            onResultNotFound?.Invoke(addresstoasset);
        }

    }

    /// <summary>
    /// Builds one instantiate coroutine per id, then runs them together and waits for all.
    /// Callbacks arrive in completion order, and the index argument gives the id's position in ids.
    /// dictionary[id] is read while the list is built, so a missing id throws before any load
    /// starts. Failed loads never advance progress. With 4 ids and 3 loaded, the last value
    /// reported is 0.75.
    /// </summary>
    public static IEnumerator InstatiateListOfGameObjectsFromDictinary<T, K>(List<T> ids, Dictionary<T, K> dictionary, System.Func<Dictionary<T, K>, T, T> getAddressFromDict, System.Action<GameObject, K, int> onAssetLoaded, System.Action onComplete, System.Action<float> loadingCallback = null)
    {
        int progress = 0;
        int count = 0;
        List<IEnumerator> listCoroutines = new List<IEnumerator>();
        foreach (T id in ids)
        {
            listCoroutines.Add(InstatiateGameObjectListItem(getAddressFromDict(dictionary, id), (GameObject go, K info, int _index) =>
            {
                onAssetLoaded?.Invoke(go, info, _index);

                // progress only advances when a loadingCallback is given.
                if (loadingCallback != null)
                {
                    loadingCallback?.Invoke((float)(progress + 1) / (float)ids.Count);
                    progress++;
                }
            }, dictionary[id], count));

            count++;
        }

        // Iterator bodies run lazily, so no InstantiateAsync call happens until
        // WaitConcurrentCoroutines starts iterating.
        yield return CoroutineInvoker.Instance.WaitConcurrentCoroutines(listCoroutines);

        onComplete?.Invoke();
    }

    static IEnumerator InstatiateGameObjectListItem<K>(object address, System.Action<GameObject, K, int> onAssetLoaded, K dictionaryValue, int index)
    {

        AsyncOperationHandle<GameObject> loadAssetFromCatalog = Addressables.InstantiateAsync(address);

        yield return loadAssetFromCatalog;

        // The UnityEngine.Object bool test is false for null or destroyed objects. A failed
        // instantiation calls nothing.
        if (loadAssetFromCatalog.Result)
        {
            onAssetLoaded?.Invoke(loadAssetFromCatalog.Result, dictionaryValue, index);
        }
    }

    /// <summary>
    /// Unlike the list version, onAssetLoaded is invoked without a null check.
    /// </summary>
    static IEnumerator InstatiateGameObject<K>(object address, System.Action<GameObject, K> onAssetLoaded, K dictionaryValue)
    {

        AsyncOperationHandle<GameObject> loadAssetFromCatalog = Addressables.InstantiateAsync(address);

        yield return loadAssetFromCatalog;

        if (loadAssetFromCatalog.Result)
        {
            onAssetLoaded.Invoke(loadAssetFromCatalog.Result, dictionaryValue);
        }
    }

    /// <summary>
    /// Loads a single asset by its address and passes the handle to the callback when loading succeeded.
    /// 
    /// Example use in an IEnumerator:               yield return LoadAsset<GameObject>(address, handle => { use handle.Result, then release the handle });
    /// 
    /// Example use in a coroutine function:         StartCoroutine(LoadAsset<GameObject>(address, handle => { use handle.Result, then release the handle }));
    /// </summary>
    public static IEnumerator LoadAsset<T>(string addresstoasset, Action<AsyncOperationHandle<T>> callbackOnAsset, System.Action<float> loadingCallback = null) where T : class
    {

        // The callback gets the handle only on Succeeded. From then on the caller owns the handle
        // and must release it.
        AsyncOperationHandle<T> loadAssetFromCatalog = Addressables.LoadAssetAsync<T>(addresstoasset);

        yield return loadAssetFromCatalog;

        if (loadAssetFromCatalog.Status == AsyncOperationStatus.Succeeded)
        {
            callbackOnAsset.Invoke(loadAssetFromCatalog);

        }
    }
    /// <summary>
    /// 
    /// Loads all assets of type T for each label (key of type string) and passes a list of lists of handles to the callback.
    /// Each inner list holds the handles of the assets found for the label at the same index.
    /// 
    /// Example use in an IEnumerator:  yield return LoadAssetsByLabels<GameObject>(list of labels, result => { result[0] holds the handles of the first label });
    /// 
    /// Example use in an coroutine function: StartCoroutine(LoadAssetsByLabels<GameObject>(list of labels, result => { ... }));
    /// 
    /// </summary>
    public static IEnumerator LoadAssetsByLabels<T>(List<string> addresstoasset, Action<List<List<AsyncOperationHandle<T>>>> loadasset, System.Action<float> loadingCallback = null)
    {
        // There is one inner list per label, in label order. A label with no locations gives an
        // empty inner list. Assets load one after another, not in parallel. Handles are added
        // whatever their Status, so callers should check it.
        List<List<AsyncOperationHandle<T>>> listOfAssetsLists = new List<List<AsyncOperationHandle<T>>>();
        foreach (string address in addresstoasset)
        {
            AsyncOperationHandle<IList<IResourceLocation>> loadResourceLocationsHandle = Addressables.LoadResourceLocationsAsync(address, typeof(T));


            yield return loadResourceLocationsHandle;

            List<AsyncOperationHandle<T>> assets = new List<AsyncOperationHandle<T>>();

            foreach (IResourceLocation location in loadResourceLocationsHandle.Result)
            {
                AsyncOperationHandle<T> loadAssetHandle = Addressables.LoadAssetAsync<T>(location);

                yield return loadAssetHandle;

                if (!assets.Contains(loadAssetHandle))
                {
                    assets.Add(loadAssetHandle);
                }
            }

            listOfAssetsLists.Add(assets);

        }

        loadasset.Invoke(listOfAssetsLists);
    }

    public static IEnumerator LoadAssetsByLabels2<T>(List<string> addresstoasset, Action<List<List<T>>> loadasset, System.Action<float> loadingCallback = null)
    {

        // This version hands back the loaded assets themselves, not handles.
        yield return AddressablesLoader.LoadAssetsByLabels<T>(addresstoasset, loadasset, loadingCallback);

    }

    /// <summary>
    /// 
    /// 
    /// Example Generic use in an IEnumerator:  yield return LoadAssetAddressesByLabels(list of string {all labels to look up in one call},
    /// result list of list containing the address paths; each inner List<string> holds the located addresses of one label (resultlist index 0 holds the addresses of the first label etc.)
    /// 
    /// Example Generic use in a coroutine function:  StartCoroutine(LoadAssetAddressesByLabels(list of string {all labels to look up in one call},
    /// result list of list containing the address paths; each inner List<string> holds the located addresses of one label (resultlist index 0 holds the addresses of the first label etc.)
    ///
    ///</summary>
    public static IEnumerator LoadAssetAddressesByLabels(List<string> labels, System.Action<List<List<string>>> callbackOnAddressList, System.Action<float> loadingCallback = null)
    {
        // Each inner list holds location InternalIds for one label. Duplicates are removed within
        // a label but not across labels. Passing null as the type matches locations of any type.
        List<List<string>> listOfAssetsLists = new List<List<string>>();//list of of lists
        foreach (string label in labels)
        {
            AsyncOperationHandle<IList<IResourceLocation>> loadResourceLocationsHandle = Addressables.LoadResourceLocationsAsync(label, null);
            while (!loadResourceLocationsHandle.IsDone)
            {
                {
                    // Progress covers only the current label's lookup, so it restarts from 0 for
                    // every label.
                    loadingCallback?.Invoke(loadResourceLocationsHandle.PercentComplete);
                    yield return new WaitForEndOfFrame();
                }
            }
            List<string> assets = new List<string>();
            foreach (IResourceLocation location in loadResourceLocationsHandle.Result)
            {
                if (!assets.Contains(location.InternalId))
                    assets.Add(location.InternalId);
            }

            listOfAssetsLists.Add(assets);
        }
        callbackOnAddressList?.Invoke(listOfAssetsLists);
    }


    /// <summary>
    /// 
    /// Example Generic message for  loadAssetsByList<T>: I action/callback passes single asset(assetHandle) based on the address (key type string) we are calling, to the next action which
    ///  needs a T as parameter.
    ///  the T is the asset to use -> in the example is a GameObject but you can use it to load Text with the T -> AssetHandle<TextAsset>.";
    /// 
    /// 
    /// Example use in an IEnumerator:  yield return loadAssetsByList(Single address to load
    /// , an action with a result AsyncOperationHandle<GameObject> {result contains the loaded asset }, 
    /// 
    /// </summary>
    /// <param name="callbackOnAsset">callback for single asset to load</param>
    public static IEnumerator LoadAssetsByList<T>(string addresstoasset, Action<AsyncOperationHandle<T>> callbackOnAsset)
    {
        AsyncOperationHandle<T> loadAssetFromCatalog = Addressables.LoadAssetAsync<T>(addresstoasset);

        // Polls once per frame until done. The callback fires only on Succeeded.
        while (!loadAssetFromCatalog.IsDone)
        {
            yield return new WaitForEndOfFrame();
        }

        if (loadAssetFromCatalog.Status == AsyncOperationStatus.Succeeded)
        {
            callbackOnAsset?.Invoke(loadAssetFromCatalog);

        }
    }
    public static IEnumerator DownloadBundle(string address, System.Action<float, string> callBackOnPercentAndSize, System.Action onComplete)
    {

        // The false argument disables auto-release, so the handle is released explicitly after the
        // loop.
        AsyncOperationHandle downloadDependencies = UnityEngine.AddressableAssets.Addressables.DownloadDependenciesAsync(address, false);

        while (!downloadDependencies.IsDone)
        {
            // A total of 0 means there is nothing to fetch or the size is not known yet. In that
            // case 1.0 and an empty label are reported.
            if (downloadDependencies.GetDownloadStatus().TotalBytes > 0)
            {
                // MB is shown from 1 MiB (1048576 bytes) upward, otherwise KB. Division is
                // integer. For 2,621,440 of 5,242,880 bytes the label is "2MB / 5MB". 1.9 MiB
                // shows as "1MB".
                if (downloadDependencies.GetDownloadStatus().TotalBytes / 1048576 > 0)
                {
                    callBackOnPercentAndSize?.Invoke(downloadDependencies.GetDownloadStatus().Percent, $"{downloadDependencies.GetDownloadStatus().DownloadedBytes / 1048576}MB / {downloadDependencies.GetDownloadStatus().TotalBytes / 1048576}MB");
                }
                else
                    callBackOnPercentAndSize?.Invoke(downloadDependencies.GetDownloadStatus().Percent, $"{downloadDependencies.GetDownloadStatus().DownloadedBytes / 1024}KB / {downloadDependencies.GetDownloadStatus().TotalBytes / 1024}KB");
            }
            else
                callBackOnPercentAndSize?.Invoke(1.0f, "");
            yield return null;
        }

        UnityEngine.AddressableAssets.Addressables.Release(downloadDependencies);

        // onComplete runs whether the download succeeded or failed.
        onComplete?.Invoke();
    }

    public static IEnumerator VerifyBundle<T>(string address, System.Action<string> onSuccess, System.Action<string> onError)
    {
        // WaitForCompletion blocks the main thread until the size is known. The size is only
        // logged; the download below runs either way.
        var downloadSize = Addressables.GetDownloadSizeAsync(address).WaitForCompletion();

        if (downloadSize > 0)
            TesterLogger.LogAttention($"{address} needs download ({downloadSize / 1048576} MB)");

        AsyncOperationHandle loadAssetFromCatalog = UnityEngine.AddressableAssets.Addressables.DownloadDependenciesAsync(address, false);
        yield return loadAssetFromCatalog;

        if (loadAssetFromCatalog.Status == AsyncOperationStatus.Succeeded)
        {
            UnityEngine.AddressableAssets.Addressables.Release(loadAssetFromCatalog);
            onSuccess?.Invoke($"Addressable path found: {address}");
        }

        else
            onError?.Invoke($"Addressable path not found: {address}");
    }

    public static IEnumerator VerifyBundles(System.Collections.IEnumerable address, System.Action<string> onSuccess, System.Action<string> onError, System.Action<float, string> callBackOnPercentAndSize)
    {
        var downloadSize = Addressables.GetDownloadSizeAsync(address).WaitForCompletion();

        if (downloadSize > 0)
        {
            TesterLogger.LogAttention($"Needs download ({downloadSize / 1048576} MB)");

            // Union merge mode downloads dependencies of locations matching any of the keys.
            AsyncOperationHandle downloadDependencies = UnityEngine.AddressableAssets.Addressables.DownloadDependenciesAsync(address, Addressables.MergeMode.Union, false);

            while (!downloadDependencies.IsDone)
            {
                if (downloadDependencies.GetDownloadStatus().TotalBytes > 0)
                {
                    if (downloadDependencies.GetDownloadStatus().TotalBytes / 1048576 > 0)
                    {
                        callBackOnPercentAndSize?.Invoke(downloadDependencies.GetDownloadStatus().Percent, $"{downloadDependencies.GetDownloadStatus().DownloadedBytes / 1048576}MB / {downloadDependencies.GetDownloadStatus().TotalBytes / 1048576}MB");
                    }
                    else
                        callBackOnPercentAndSize?.Invoke(downloadDependencies.GetDownloadStatus().Percent, $"{downloadDependencies.GetDownloadStatus().DownloadedBytes / 1024}KB / {downloadDependencies.GetDownloadStatus().TotalBytes / 1024}KB");
                }
                else
                    callBackOnPercentAndSize?.Invoke(1.0f, "");
                yield return null;
            }

            if (downloadDependencies.Status == AsyncOperationStatus.Succeeded)
            {
                UnityEngine.AddressableAssets.Addressables.Release(downloadDependencies);
                onSuccess?.Invoke($"Addressable path found: {address}");

            }
            else
                onError?.Invoke($"Addressable path not found: {address}");
        }
        else
        {
            // When nothing needs downloading, success is reported without starting a download.
            onSuccess?.Invoke($"Addressable path found: {address}");
            yield return null;

        }

    }
    public static IEnumerator LoadTextAsset(string addresstoasset, Action<string> callbackOnAsset, System.Action<float> loadingCallback = null)
    {
        AsyncOperationHandle<TextAsset> loadAssetFromCatalog = Addressables.LoadAssetAsync<TextAsset>(addresstoasset);

        while (!loadAssetFromCatalog.IsDone)
        {
            loadingCallback?.Invoke(loadAssetFromCatalog.PercentComplete);
            yield return new WaitForEndOfFrame();
        }

        // The handle is already done here, so this yield adds no further loading.
        yield return loadAssetFromCatalog;

        if (loadAssetFromCatalog.Status == AsyncOperationStatus.Succeeded)
        {
            // string.Copy hands the callback a separate string instead of the TextAsset's text
            // instance.
            string returnval = string.Copy(loadAssetFromCatalog.Result.text);
            callbackOnAsset.Invoke(returnval);
            // The handle is recorded only after the callback returns. If the callback throws, the
            // handle is not kept in the list.
            asyncOperationHandles.Add(loadAssetFromCatalog);
        }
    }

    public static IEnumerator LoadAssetsFromRemoteAndInstantiateList<T>(string pathurltojson, List<string> addresstoassets, Action<T> loadAsset) where T : class
    {
        // With auto-release off, the catalog handle stays alive after this method ends.
        AsyncOperationHandle<IResourceLocator> catalogHandle = Addressables.LoadContentCatalogAsync(pathurltojson, false);//remote path

        if (!catalogHandle.IsDone)
        {
            yield return catalogHandle.WaitForCompletion();
        }

        IResourceLocator resourceLocator = catalogHandle.Result;

        // Result is null when the catalog failed to load.
        if (resourceLocator == null)
        {
            Tester.Log("null ResourceLocator");
            yield break;
        }

        foreach (string asset in addresstoassets)
        {
            // Lookup uses only this catalog's locator. On no match it returns false and leaves
            // locations null.
            resourceLocator.Locate(asset, typeof(T), out IList<IResourceLocation> locations);
            // Yielding a plain object pauses the coroutine for one frame per address.
            yield return locations;

            if (locations == null)
            {
                Tester.Log("No locations");
                continue;
            }

            foreach (IResourceLocation location in locations)
            {
                // The address must equal the location's InternalId exactly.
                if (location.InternalId == asset)
                {

                    AsyncOperationHandle<GameObject> loadasset = Addressables.InstantiateAsync(location);

                    // Only instances that complete synchronously get the "Async " prefix. Others
                    // are left unrenamed.
                    if (!loadasset.IsDone)
                        break;

                    Tester.Log("Async " + loadasset.Result.name);
                    loadasset.Result.name = "Async " + loadasset.Result.name;

                    break;
                }
            }
            locations = null;
        }
    }


}
