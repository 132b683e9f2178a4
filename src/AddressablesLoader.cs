/*
 * Static helpers that load Addressables assets by address, each with a different way to wait: a
 * coroutine yielding the handle, coroutines polling the handle's Task, a Completed callback, async
 * methods awaiting the Task, and blocking WaitForCompletion calls. LoadAssetsByLabels loads many
 * keys as a batch. In the callback overloads, success passes the result to onSuccess, failure
 * passes a message to onError, and onComplete runs after either. Any non-success status produces
 * the same error text built from the path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

public static class AddressablesLoader
{
     
    /// <summary>
    /// Yielding the handle itself makes Unity resume the coroutine only when the load has finished,
    /// so Status and Result are read after completion.
    /// </summary>
    public static IEnumerator LoadAddressableEnumerator<T>(
        string path,
        Action<T> onSuccess,
        Action<string> onError = null,
        Action onComplete = null)
    {
        AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);

        yield return asyncOperationHandle;

        if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
        {
            onSuccess?.Invoke(asyncOperationHandle.Result);
        }
        else
        {
            onError?.Invoke($"Addressable path not found: {path}");
        }

        onComplete?.Invoke();
    }
    
    public static IEnumerator LoadAddressableEnumeratorTaskHandle<T>(
        string path,
        Action<T> onSuccess,
        Action<string> onError = null,
        Action onComplete = null)
    {
        AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
		
		
        // Polls the handle's Task every frame instead of yielding the handle. The status check
        // below runs once the Task has completed, whether the load succeeded or failed.
        yield return new WaitUntil(()=> asyncOperationHandle.Task.IsCompleted);
        if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
        {
            onSuccess?.Invoke(asyncOperationHandle.Result);
        }
        else
        {
            onError?.Invoke($"Addressable path not found: {path}");
        }

        onComplete?.Invoke();
    }
    
    
    public static IEnumerator LoadAddressableEnumeratorTask<T>(
        string path,
        Action<T> onSuccessTask,
        Action<string> onError = null,
        Action onComplete = null)
    {
        AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
		
		
        yield return new WaitUntil(()=> asyncOperationHandle.Task.IsCompleted);
        if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
        {
            // onSuccessTask runs on a thread-pool thread, so it must not call Unity APIs that
            // require the main thread. The coroutine keeps polling until the task ends.
            var task = Task.Run(() => {
	            onSuccessTask?.Invoke(asyncOperationHandle.Result);
            });
			
			yield return new WaitUntil(()=> task.IsCompleted);
			// An exception from onSuccessTask faults the task. The exception is logged and onError
			// gets the path message, even though the asset itself loaded.
			if (task.IsFaulted)
			{
				Debug.LogException(task.Exception);
				onError?.Invoke($"Addressable path not found: {path}");
			}
        }
        else
        {
            onError?.Invoke($"Addressable path not found: {path}");
        }

        onComplete?.Invoke();
    }

     /// <summary>
     /// For each key in order, resolves its locations filtered to type T, loads every location,
     /// waits for all of them and collects the distinct results into one inner list. loadasset is
     /// then called once: keys ["a", "b"] give [[assets of a], [assets of b]], and an empty key
     /// list gives an empty outer list.
     /// </summary>
     public static IEnumerator LoadAssetsByLabels<T>(
	    List<string> addresstoasset,
	    Action<List<List<T>>> loadasset,
	    Action<float> loadingCallback = null)
    {
		List<List<T>> listOfAssetsLists = new List<List<T>>();
	    AsyncOperationHandle<T> dependencyHandle;
	    
        foreach (var addressmatch in addresstoasset)
	    {
		    AsyncOperationHandle<IList<IResourceLocation>> loadResourceLocationsHandle = 
			    Addressables.LoadResourceLocationsAsync(addressmatch, typeof(T));
		    yield return loadResourceLocationsHandle;

		    List<T> assets = new List<T>();
		    List<Task> tasks = new List<Task>();
		    List<AsyncOperationHandle<T>> loadAssetHandles = new List<AsyncOperationHandle<T>>();

		    foreach (var assetLocation in loadResourceLocationsHandle.Result)
		    {
				dependencyHandle = Addressables.LoadAssetAsync<T>(assetLocation);
			    tasks.Add(dependencyHandle.Task);
			    loadAssetHandles.Add(dependencyHandle);
		    }
			
		    // Task.WhenAll over an empty list completes at once, so a key with no locations yields
		    // an empty inner list instead of stalling.
		    yield return new WaitUntil(()=>Task.WhenAll(tasks).IsCompleted);
		
		    foreach (var loadAssetHandle in loadAssetHandles)
		    {
				// An asset reached through two locations is added once. Duplicates are checked per
				// key, not across keys.
				if(!assets.Contains(loadAssetHandle.Result))
					assets.Add(loadAssetHandle.Result);
		    }
		    listOfAssetsLists.Add(assets);
	    }
	    
	    loadasset.Invoke(listOfAssetsLists);
    }
    
     
     
    public static void LoadAddressableAsync<T>(
        string path,
        Action<T> onSuccess,
        Action<string> onError = null,
        Action onComplete = null)
    {
        // Returns immediately; the callbacks run later from the handle's Completed event.
        Addressables.LoadAssetAsync<T>(path).Completed += (asyncOperationHandle) =>
        {
            if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
            {
                onSuccess?.Invoke(asyncOperationHandle.Result);
            }
            else
            {
                onError?.Invoke($"Addressable path not found: {path}");
            }

            onComplete?.Invoke();
        };
        
    }

    /// <summary>
    /// Being async void, callers cannot await it or catch its exceptions and learn of completion
    /// only through the callbacks.
    /// </summary>
    public static async void LoadAddressableAsyncAwait<T>(
        string path,
        Action<T> onSuccess,
        Action<string> onError = null,
        Action onComplete = null)
    {
	    AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
	    
	    await asyncOperationHandle.Task;
	    
	    if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
	    {
		    onSuccess?.Invoke(asyncOperationHandle.Result);
	    }
	    else
	    {
		    onError?.Invoke($"Addressable path not found: {path}");
	    }

	    onComplete?.Invoke();
    }
    
    public static async Task LoadAddressableTask<T>(
	    string path,
	    Action<T> onSuccess,
	    Action<string> onError = null,
	    Action onComplete = null)
    {
	    AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
	    
	    await asyncOperationHandle.Task;
	    
	    if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
	    {
		    onSuccess?.Invoke(asyncOperationHandle.Result);
	    }
	    else
	    {
		    onError?.Invoke($"Addressable path not found: {path}");
	    }

	    onComplete?.Invoke();
    }
    
    
    /// <summary>
    /// Does no status check; the caller reads Status and Result on the returned handle.
    /// </summary>
    public static async Task<AsyncOperationHandle<T>> LoadAddressableTask<T>(string path)
    {
        AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
		
        await asyncOperationHandle.Task;
        
        return asyncOperationHandle;
    }

    /// <summary>
    /// Blocks the calling thread until the load ends and returns the result without checking
    /// Status.
    /// </summary>
    public static T LoadAddressableSync<T>(string path)
    {
        var asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
        
        T asset = asyncOperationHandle.WaitForCompletion();

        return asset;
    }

    public static void LoadAddressableSync<T>(
        string path,
        Action<T> onSuccess,
        Action<string> onError = null,
        Action onComplete = null)
    {
        var asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);

        T asset = asyncOperationHandle.WaitForCompletion();
        // Unlike the other overloads, success is judged by a non-null asset rather than by the
        // handle's Status.
        if (asset != null)
        {
            onSuccess?.Invoke(asset);
        }
        else
        {
            onError?.Invoke($"Addressable path not found: {path}");
        }

        onComplete?.Invoke();
    }
}
