/*
 * Passes this object's position and up direction into every tracked material that has the
 * _DissolvePosition or _DissolveNormal shader properties. Update writes them only while the tool
 * is active or the app module is Ultrasound, and only after the transform moves or
 * OverideIdleCheck is called. The material set is rebuilt by GetMaterialsAndSetDissolvable, from
 * dissolve-enabled systems, feature-map sub-objects and pooled spawner objects, or by the
 * Ultrasound variant. RemoveAllMaterials writes fixed values into each material before dropping
 * it, so materials no longer tracked keep a defined state.
 */
using LanteMex.Networking;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools.Poolables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class DissolveController : MonoBehaviour, IFeature
    {
        /// <summary>
        /// A set, so a material shared by many renderers is written once per frame.
        /// </summary>
        private HashSet<Material> _materials = new HashSet<Material>();
        private Vector3 _lastFramePosition;
        private Quaternion _lastFrameRotation;
        /// <summary>
        /// Forces the next Update to write even when the transform has not moved, and is reset
        /// after that write.
        /// </summary>
        private bool _OverideIdleCheck;

        public bool _IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }
        private bool _isActive;


        public bool _IsVisible
        {
            get => _isVisible;
            set => _isVisible = value;
        }
        private bool _isVisible;

        public virtual IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            _IsVisible = true;
            yield return null;
        }

        public virtual IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            RemoveAllMaterials();
            yield return null;
        }

        public void SetMaterials(List<Material> materials)
        {
            // Replaces the set without resetting the old materials, so callers run
            // RemoveAllMaterials first. Repeated entries in the list collapse.
            _materials = new HashSet<Material>(materials);
        }

        /// <summary>
        /// Adding a material that is already tracked changes nothing.
        /// </summary>
        public void AddMaterial(Material material)
        {
            if (_materials.Contains(material))
            {
                return;
            }
            _materials.Add(material);
        }

        /// <summary>
        /// Removing an untracked material changes nothing.
        /// </summary>
        public void RemoveMaterial(Material material)
        {
            if (!_materials.Contains(material))
            {
                return;
            }
            _materials.Remove(material);
        }

        public void RemoveAllMaterials()
        {
            foreach (Material material in _materials)
            {
                // A failure on one material is logged and the loop carries on with the rest. The
                // set is cleared afterwards in every case.
                try
                {
                    if (material.HasProperty("_DissolvePosition"))
                    {
                        material.SetVector("_DissolvePosition", new Vector4(0, 20, 0, 1));
                    }
                    if (material.HasProperty("_DissolveNormal"))
                    {
                        // The Vector3 converts to a Vector4 with w = 0, the same w Update uses for
                        // the normal.
                        material.SetVector("_DissolveNormal", Vector3.down);
                    }
                }
                catch
                {
                    Tester.Error("Missimg dissolve amterial", "red");
                }
            }
            _materials.Clear();
        }

        /// <summary>
        /// Update runs while _IsActive still holds its old value, so the reset transform reaches
        /// the materials before deactivation. With _IsActive already false, Update would return
        /// early outside the Ultrasound module.
        /// </summary>
        public void ResetDissolve(Vector3 position, Vector3 rotation, Vector3 scale)
        {
            transform.position = position;
            transform.rotation = Quaternion.Euler(rotation);
            transform.localScale = scale;
            Update();
            _IsActive = false;
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.RemoveToolFromUse(ToolsIds.Dissolve);
        }
        
        public void OverideIdleCheck()
        {
            _OverideIdleCheck = true;
        }

        protected void SetDissolveAsUsed()
        {
            AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager.SetToolInUse(ToolsIds.Dissolve);
        }
        #region Unity Methods
        public void Update()
        {

            // In the Ultrasound module, materials are written even while the tool is inactive.
            if ((!_isActive) && AppManager.Instance._AppModule != AppModule.Ultrasound) 
            {
                return;
            }
            
            // Position and rotation are compared, so an unmoved transform is not written unless the
            // idle check is overridden.
            if (_lastFramePosition == transform.position && _lastFrameRotation == transform.rotation && !_OverideIdleCheck) 
            {
                return;
                
            }

            // The position carries w = 1 and the direction w = 0, so they are told apart as a
            // point and a vector.
            Vector4 position = new Vector4(transform.position.x, transform.position.y, transform.position.z, 1);
            Vector4 normal = new Vector4(transform.up.x, transform.up.y, transform.up.z, 0);
            foreach (Material dissolvable in _materials)
            {
                if (dissolvable.HasProperty("_DissolvePosition"))
                {
                    dissolvable.SetVector("_DissolvePosition", position);
                }
                if (dissolvable.HasProperty("_DissolveNormal"))
                {
                    dissolvable.SetVector("_DissolveNormal", normal);
                }
            }

           
            // Cached only after a write, so the next frame compares against the values last sent
            // to the materials.
            _lastFramePosition = transform.position;
            _lastFrameRotation = transform.rotation;
            _OverideIdleCheck = false;
        }
        #endregion

        public void GetMaterialsAndSetDissolvable() 
        {
            RemoveAllMaterials();
            SetMaterials(GetMaterialsFromInstantiatedParts());
            OverideIdleCheck();
        }

        /// <summary>
        /// Gathers the shared materials of parts and sub-parts in every spawned system marked
        /// dissolvable. It then adds feature-map sub-objects and pooled spawner objects, skipping
        /// nulls and objects without a Renderer.
        /// </summary>
        private List<Material> GetMaterialsFromInstantiatedParts()
        {
            HashSet<Material> materials = new HashSet<Material>();
            foreach (string systemId in AnatomyDataManager.Instance._SpawnedSystems.Keys)
            {
                // The indexer throws if a spawned system id has no entry in the dissolvable table.
                if (AnatomyModuleManager.Instance.GetToolsManager()._GenericToolsManager._IsSystemSlicableByDissolve[systemId])
                {
                    foreach (string partId in AnatomyDataManager.Instance._SpawnedSystems[systemId]._PartIds)
                    {
                        if (!materials.Contains(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject.GetComponent<Renderer>().sharedMaterial))
                        {
                            materials.Add(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject.GetComponent<Renderer>().sharedMaterial);
                        }
                        foreach (GameObject subPart in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
                        {
                            if (!materials.Contains(subPart.GetComponent<Renderer>().sharedMaterial))
                            {
                                materials.Add(subPart.GetComponent<Renderer>().sharedMaterial);
                            }
                        }
                    }
                }
            }
            
            foreach(SubFeatureMap subfeature in  AnatomyModuleManager.Instance.FeatureMappingManager.subFeatureObjects.Values)
            {
                // The system key is "S" plus characters 1 and 2 of the feature map id, for example
                // "F07A" gives "S07". Unknown keys give false, so those sub-features are skipped,
                // and an id shorter than three characters throws.
                if(AnatomyModuleManager.Instance.GenericToolsManager._IsSystemSlicableByDissolve.GetValueOrDefault("S" + subfeature.featuremapid.Substring(1,2)))
                {
                    if(subfeature.subfeaturegameObject != null)
                    {
                        if(subfeature.subfeaturegameObject.TryGetComponent<Renderer>(out Renderer subfeaturerenderer))
                        {
                            if(!materials.Contains(subfeaturerenderer.sharedMaterial))
                            {
                               materials.Add(subfeaturerenderer.sharedMaterial);
                            }

                        }
                    }
                }
            }

            if (AnatomyModuleManager.Instance.GenericToolsManager.spawner != null)
            {
                if (AnatomyModuleManager.Instance.GenericToolsManager.spawner.HasPoolableListValues())
                {
                    foreach (Poolable poolable in AnatomyModuleManager.Instance.GenericToolsManager.spawner.ReturnPoolableList())
                    {
                        if (poolable != null)
                        {
                            if (poolable.gameObject.TryGetComponent<Renderer>(out Renderer renderer))
                            {

                                if (!materials.Contains(renderer.sharedMaterial))
                                {
                                    materials.Add(renderer.sharedMaterial);
                                }
                            }
                        }
                    }

                }
            }

            return materials.ToList();
        }

        /// <summary>
        /// Uses renderer.material, which Unity gives as the renderer's own instance rather than its
        /// shared material, so only this object is affected.
        /// </summary>
        protected void AddToolMaterialToList(GameObject go)
        {
            if (go.TryGetComponent<Renderer>(out Renderer renderer))
            {
                AddMaterial(renderer.material);
            }
        }

        protected void RemoveToolMaterialFromList(GameObject artifact)
        {
            if (artifact.TryGetComponent<Renderer>(out Renderer renderer))
            {
                RemoveMaterial(renderer.material);
            }
        }

        /// <summary>
        /// The base version does nothing.
        /// </summary>
        public virtual void ResetTransform() { }

        /// <summary>
        /// Takes every spawned system except "S14", ignoring the dissolvable table, and leaves out
        /// feature maps and pooled objects.
        /// </summary>
        private List<Material> GetMaterialsFromInstantiatedPartsUltrasound()
        {
            HashSet<Material> materials = new HashSet<Material>();
            foreach (string systemId in AnatomyDataManager.Instance._SpawnedSystems.Keys)
            {
                if (systemId == "S14")
                {
                    continue;
                }
                foreach (string partId in AnatomyDataManager.Instance._SpawnedSystems[systemId]._PartIds)
                {
                    if (!materials.Contains(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject.GetComponent<Renderer>().sharedMaterial))
                    {
                        materials.Add(AnatomyDataManager.Instance._SpawnedParts[partId]._PartGameObject.GetComponent<Renderer>().sharedMaterial);
                    }
                    foreach (GameObject subPart in AnatomyDataManager.Instance._SpawnedParts[partId]._SubPartsGameObjects)
                    {
                        if (!materials.Contains(subPart.GetComponent<Renderer>().sharedMaterial))
                        {
                            materials.Add(subPart.GetComponent<Renderer>().sharedMaterial);
                        }
                    }
                }
            }
            return materials.ToList();
        }
        public void GetMaterialsAndSetDissovableUltrasound()
        {
            RemoveAllMaterials();
            SetMaterials(GetMaterialsFromInstantiatedPartsUltrasound());
            OverideIdleCheck();
        }
    }
}
