/*
 * MonoBehaviour that holds Addressables handles and runs two coroutines. One loads every asset
 * under a label from Labels and passes each asset to a callback as it arrives. The other loads
 * icons one at a time from addresses built as path plus name plus suffix, then clears the static
 * s_IsActive flag. Both deliver assets only through callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class LoadAddressables : MonoBehaviour
{
    public static bool s_IsActive = true;

    /// <summary>
    /// Member names become label keys through ToString, so each must match a label exactly as
    /// spelled.
    /// </summary>
    public enum Labels
    {
        microscopicIcons,
        microPrefabs,
        regionalIcons,
        animationIcons
    };
    
    //The asset to load
    public AsyncOperationHandle<Sprite> _LoadWhiteIcons;
    public AsyncOperationHandle<IList<Sprite>> loadRegionalSprite;

    public AsyncOperationHandle<IList<Sprite>> loadMicroscopicSprite;

    public AsyncOperationHandle<IList<Sprite>> loadAnimationIcons;
    public AsyncOperationHandle <IList<GameObject>> loadMicroscopicPrefab;
    
    
    /// <summary>
    /// labelname is identified in unity addresable inspector. <br/>
    /// assethandle is what you are loading like: AsyncOperationHandle of Sprite it is one of the asset of that label. <br/>
    /// addressable is one of the asset that that got load (LTR)
    /// </summary>
    public IEnumerator LoadAssetsAddressables<T>(AsyncOperationHandle<IList<T>> assethandle, Labels labelname, System.Action<T> assettoload) where T : class
    {
        IEnumerable<string> addresstoloaad = new List<string>(){labelname.ToString()};
        // The handle parameter is a struct copy, so this assignment stays local to the coroutine.
        // Null assets are skipped, and false keeps the assets that loaded when others fail.
        assethandle = Addressables.LoadAssetsAsync<T>(addresstoloaad, addressable=>
        {
            if(addressable!= null)
            assettoload.Invoke(addressable);
        }, Addressables.MergeMode.Union, false);
        yield return assethandle;
    }

    void ReleaseAddressables(AsyncOperationHandle assethandle)
    {
        Addressables.Release(assethandle);
    }
    #region loading white icons

    public IEnumerator LoadWhiteIcons<T>(AsyncOperationHandle<T> assethandle, List<string> whiteiconnames, string addressablepath, string suffix, System.Action<T> assettoload) where T : class
    {
      
        foreach (string whiteicon in whiteiconnames)
        {
            // For example, path "Icons/", name "star" and suffix "_white" give the address
            // "Icons/star_white". Failed loads are skipped without notice.
            assethandle = Addressables.LoadAssetAsync<T>(addressablepath +whiteicon+ suffix);
            if (!assethandle.IsDone)
            {
                yield return assethandle;
            }
            yield return assethandle;

            if (assethandle.Status == AsyncOperationStatus.Succeeded)
            {
                var LoadedIcon = assethandle.Result;
                assettoload.Invoke(LoadedIcon);
            }
        }
        
        s_IsActive = false;
        Addressables.Release(assethandle);
    }
    #endregion
}
