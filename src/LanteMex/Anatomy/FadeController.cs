/*
 * Loads the shared materials tagged with one addressable label at startup and uses them to fade
 * spawned parts and their sub-parts. Fading out gives a renderer its own material instance, may
 * raise its render queue, and animates the alpha of a white _FadeColor from the part's value down
 * to the global faded alpha. Fading back in destroys that instance and puts the shared material
 * back at once. A per-GameObject coroutine map lets a new fade stop one still running, and each
 * part's _IsFaded flag stops FadeInPart and FadeOutPart from repeating. Selection helpers apply
 * this to the selected parts or to all the others.
 */
using LanteMex.Scheduling.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using static LanteMex.AppManager;

namespace LanteMex.Anatomy
{
    public class FadeController : IFeature<FadeController>
    {

        public const float FADE_DURATION = 0.3f;


        /// <summary>
        /// Overwritten from the UI data during InitializeFeature.
        /// </summary>
        protected float _fadeAlpha = 0.02f;

        public const int DEFAULT_RENDER_QUEUE = 2000;

        /// <summary>
        /// Holds at most one running fade per GameObject, so a new fade can stop the previous one.
        /// </summary>
        Dictionary<GameObject, Coroutine> fadeCoroutines = new Dictionary<GameObject, Coroutine>();

        /// <summary>
        /// Keyed by material name; a later asset with the same name replaces the earlier entry.
        /// </summary>
        protected Dictionary<string, Material> _sharedMaterials = new Dictionary<string, Material>();
        /// <summary>
        /// Kept so that DestroyFeature can release every loaded handle.
        /// </summary>
        private List<AsyncOperationHandle<Material>> _handleMaterials = new List<AsyncOperationHandle<Material>>();

        public IEnumerator InitializeFeature(Action<FadeController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
        {
            _fadeAlpha = AppManager.Instance._UIData._FadeApha;

            yield return LoadAddressablesRemote.LoadAssetsByLabels<Material>(new List<string>() { "staticmodelmaterials" }, assetList =>
            {
                // Only one label is requested, so the first result list holds all the loaded
                // materials.
                foreach (var item in assetList[0])
                {
                    _handleMaterials.Add(item);
                    _sharedMaterials[item.Result.name] = item.Result;
                }
            });
            yield return null;
        }
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            foreach (var item in _handleMaterials)
            {
                UnityEngine.AddressableAssets.Addressables.Release(item);
            }
            _handleMaterials.Clear();
            _sharedMaterials.Clear();
            yield return null;
        }
        protected void FadeGameObject(GameObject go, float startAlpha, float endAlpha, Material sharedMaterial, Action onComplete = null)
        {
            // Reading Renderer.material gives this renderer its own material instance, which the
            // branches below either animate or destroy.
            Material material = go.GetComponent<Renderer>().material;
            Renderer renderer = go.GetComponent<Renderer>();

            // If a fade coroutine for this GameObject is already running, stop it
            if (fadeCoroutines.TryGetValue(go, out Coroutine existingCoroutine))
            {
                CoroutineInvoker.Instance.StopCoroutine(existingCoroutine);
                fadeCoroutines.Remove(go);
            }

            // Only a falling alpha is animated; equal or rising alphas take the immediate restore
            // branch.
            if (startAlpha > endAlpha)
            {
                if (material.GetFloat("_EnableFade") == 0)
                {
                    // When fading is not yet enabled on the material, it gets a random queue from
                    // 3000 to 4999 (the integer Range excludes its maximum) and _Fade is set to 1.
                    material.renderQueue = UnityEngine.Random.Range(3000, 5000);
                    material.SetFloat("_Fade", 1f);

                }

                Coroutine coroutine = CoroutineInvoker.Instance.StartCoroutine(LerpFunctions.LerpFloat(startAlpha, endAlpha, FADE_DURATION, (alpha) =>
                {
                    renderer.material.SetColor("_FadeColor", new Color(1f, 1f, 1f, alpha));
                }, () =>
                {
                    // A finished fade removes its own entry, so the map holds only running fades.
                    onComplete?.Invoke();
                    fadeCoroutines.Remove(go);
                }));


                // Store the new coroutine in the dictionary
                fadeCoroutines[go] = coroutine;
            }
            else
            {

                // Fade-in is not animated: the instance is destroyed and the shared material is
                // put back, and onComplete is not called on this path.
                GameObject.Destroy(renderer.material);
                renderer.material = null;
                renderer.sharedMaterial = sharedMaterial;
            }
        }

        public void FadeInPart(string partId, bool isDisablingFade = true)
        {
            // The _IsFaded flag makes a second fade-in of a part that is already visible do
            // nothing.
            if (AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFaded)
            {
                AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFaded = false;
                FadeGameObject(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject, _fadeAlpha, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _sharedMaterials[AnatomyDataManager.Instance._PartInfos[partId]._MaterialName]);

                foreach (var item in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
                {
                    // Sub-parts fade to the parent part's alpha but take the material of the
                    // sub-part info keyed by the first nine characters of their name, so those
                    // names need at least nine characters.
                    FadeGameObject(item, _fadeAlpha, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _sharedMaterials[AnatomyDataManager.Instance._SubPartInfos[item.name.Substring(0, 9)]._MaterialName]);
                }
            }
        }
        public void FadeOutPart(string partId)
        {
            if (!AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFaded)
            {
                AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFaded = true;
                FadeGameObject(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _fadeAlpha, _sharedMaterials[AnatomyDataManager.Instance._PartInfos[partId]._MaterialName]);

                foreach (var item in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
                {
                    FadeGameObject(item, AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue, _fadeAlpha, _sharedMaterials[AnatomyDataManager.Instance._SubPartInfos[item.name.Substring(0, 9)]._MaterialName]);
                }
            }
        }
        /// <summary>
        /// Unlike FadeOutPart, this neither checks nor sets _IsFaded, so it fades the part even
        /// when it is already marked as faded.
        /// </summary>
        public void ForceFadeOutPart(string partID)
        {
            FadeGameObject(AnatomyDataManager.Instance._SpawnedParts[partID]._PartGameObject, AnatomyDataManager.Instance._PartInfos[partID]._FadeAlphaValue, _fadeAlpha, _sharedMaterials[AnatomyDataManager.Instance._PartInfos[partID]._MaterialName]);

            foreach (var item in AnatomyDataManager.Instance._SpawnedParts[partID]._SubPartsGameObjects)
            {
                FadeGameObject(item, AnatomyDataManager.Instance._PartInfos[partID]._FadeAlphaValue, _fadeAlpha, _sharedMaterials[AnatomyDataManager.Instance._SubPartInfos[item.name.Substring(0, 9)]._MaterialName]);
            }
        }
        public void FadeOutPartFromScene(string partId, Action onComplete)
        {
            float startAlpha;

            // Starts from the part's own alpha when the part is visible, and from the faded alpha
            // when it is already faded.
            if (!AnatomyDataManager.Instance._SpawnedParts[partId]._PartStateData._IsFaded)
            {
                startAlpha = AnatomyDataManager.Instance._PartInfos[partId]._FadeAlphaValue;
            }
            else
            {
                startAlpha = _fadeAlpha;
            }

            foreach (var item in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
            {
            }
        }


        /// <summary>
        /// Restores the default queue of 2000 only when fading is off and both the alpha and _Fade
        /// are 1; for example, 0, 1, 1 resets it, while 0, 0.5, 1 leaves the queue unchanged.
        /// </summary>
        public void RenderQSetup(float _EnableFade, float _FadeColorAlpha, float _Fade, Material mat)
        {
            if (_EnableFade == 0 && _FadeColorAlpha == 1 && _Fade == 1)
            {
                mat.renderQueue = DEFAULT_RENDER_QUEUE;
            }
        }

        /// <summary>
        /// True fades the selection out and false fades it back in; with multi-selection every
        /// selected id is processed, otherwise only the single selected id.
        /// </summary>
        public void Fade(bool value)
        {
            if (value)
            {
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    foreach (var item in PartToolsManager.s_SelectionController._SelectedPartsIds)
                    {
                        FadeOutPart(item);
                    }
                }
                else
                {
                    FadeOutPart(PartToolsManager.s_SelectionController._SelectedPartId);
                }
            }
            else
            {
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    foreach (var item in PartToolsManager.s_SelectionController._SelectedPartsIds)
                    {
                        FadeInPart(item);
                    }
                }
                else
                {
                    FadeInPart(PartToolsManager.s_SelectionController._SelectedPartId);
                }
            }
        }
        /// <summary>
        /// Works like Fade but applies to every spawned part outside the current selection.
        /// </summary>
        public void FadeOther(bool value)
        {
            if (value)
            {
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    foreach (var item in AnatomyDataManager.Instance._SpawnedParts.Keys)
                    {
                        if (!PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(item))
                            FadeOutPart(item);
                    }
                }
                else
                {
                    foreach (var item in AnatomyDataManager.Instance._SpawnedParts.Keys)
                    {
                        if (item != PartToolsManager.s_SelectionController._SelectedPartId)
                            FadeOutPart(item);
                    }
                }
            }
            else
            {
                if (SelectionController.s_MultiSelectionEnabled)
                {
                    foreach (var item in AnatomyDataManager.Instance._SpawnedParts.Keys)
                    {
                        if (!PartToolsManager.s_SelectionController._SelectedPartsIds.Contains(item))
                            FadeInPart(item);
                    }
                }
                else
                {
                    foreach (var item in AnatomyDataManager.Instance._SpawnedParts.Keys)
                    {
                        if (item != PartToolsManager.s_SelectionController._SelectedPartId)
                            FadeInPart(item);
                    }
                }
            }
        }

        public void FadeInPartInScene(string partId, bool enableFadeIn = true)
        {
        }
    }
}
