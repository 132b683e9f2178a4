/*
 * Walks a spawned model's hierarchy and adds interaction components to every object with a
 * renderer, skipping objects tagged "Poolable" and those that already have an ISelectable. In VR
 * it adds BonePartDemo and, when a label prefab is known, a label under the part; otherwise it
 * adds BonePartSelectableOnlyDemo and, for parts that are not sub-parts, a kinematic Rigidbody.
 * Each part also gets a MeshCollider, and sub-parts are recognized by the first nine characters of
 * the object name.
 */
using Languages;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LanteMex.Anatomy
{
    [Obsolete]
    public class PopulateModelWithInteractionScripts : MonoBehaviour
    {
        /// <summary>
        /// Spawned model main gameodject
        /// </summary>
        [HideInInspector]
        public static GameObject gameObj;

        [SerializeField]
        GameObject _vrLabelPrefab;

        /// <summary>
        /// Static so the static Traverse can use it; set from the prefab by Start of any instance,
        /// and left null when no instance set it, in which case no labels are created.
        /// </summary>
        public static GameObject s_label;

        void Start()
        {
            if (_vrLabelPrefab != null)
            {
                s_label = _vrLabelPrefab;
            }
        }

        static Dictionary<string, int> s_renderQeues = new Dictionary<string, int>();

        /// <summary>
        /// Over all function to traverse in the spawned model, and add traverse function
        /// </summary>
        /// <param name="obj"></param>
        [Obsolete]
        public static void GetObject(GameObject obj)
        {
            Traverse(obj.transform);
        }

        /// <summary>
        /// Travers inside the model till last child
        /// Add the require script to all necessary bone parts
        /// </summary>
        /// <param name="model"></param>
        private static void Traverse(Transform model)
        {
            // Children are handled in the loop and the model itself afterwards. A child with
            // children is first handled by the recursive call as its model, so when the loop
            // reaches it the ISelectable check skips it instead of adding components twice.
            if (model.childCount > 0)
            {
                foreach (Transform child in model)
                {
                    if (child.childCount > 0)
                    {
                        Traverse(child);
                    }

                    if (child.tag == "Poolable")
                    {
                        continue;
                    }

                    Renderer material = child.GetComponent<Renderer>();

                    if (material != null)
                    {
                        if (child.GetComponent<ISelectable>() == null)
                        {
                            // Sets the keyword on the shared material, so every renderer using
                            // that material is affected.
                            material.sharedMaterial.EnableKeyword("_FADE_ON");

                            if (AppManager.Instance._IsVR)
                            {
                                child.gameObject.AddComponent<BonePartDemo>();

                                // Names shorter than nine characters make Substring throw.
                                if (AnatomyDataManager.Instance._SubPartInfos.ContainsKey(child.name.Substring(0, 9)))
                                {
                                    child.gameObject.GetComponent<BonePartDemo>()._IsSubPart = true;
                                }

                                if (s_label != null)
                                {
                                    var label = child.gameObject.GetComponent<ISelectable>().Label = Instantiate(s_label, child, false);
                                    label.transform.localPosition = Vector3.zero;
                                    // Takes the name from index 10 onward after removing
                                    // "(Clone)", which skips a nine-character id and one
                                    // separator: "ABCDEFGHI_Name" shows "Name".
                                    label.GetComponentInChildren<Text>().text = child.name.Replace("(Clone)", "").Substring(10);
                                    label.SetActive(false);
                                }

                                child.gameObject.AddComponent<MeshCollider>();

                            }
                            else
                            {
                                child.gameObject.AddComponent<BonePartSelectableOnlyDemo>();

                                if (AnatomyDataManager.Instance._SubPartInfos.ContainsKey(child.name.Substring(0, 9)))
                                {
                                    child.gameObject.GetComponent<BonePartSelectableOnlyDemo>()._IsSubPart = true;
                                }
                                else
                                {
                                    // Only non-sub-parts get the kinematic Rigidbody in the
                                    // desktop branch; the VR branch adds none.
                                    child.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                                }

                                child.gameObject.AddComponent<MeshCollider>();
                            }
                        }
                    }
                }
            }

            // Handles the model passed in; unlike the child loop, its label text comes from the
            // language controller and its panel is registered with the theme manager.
            MeshRenderer meshRenderer = model.GetComponent<MeshRenderer>();

            if (model.CompareTag("Poolable"))
            {
                return;
            }

            if (meshRenderer)
            {
                if (model.GetComponent<ISelectable>() != null)
                {
                    return;
                }

                meshRenderer.sharedMaterial.EnableKeyword("_FADE_ON");

                if (AppManager.Instance._IsVR)
                {
                    model.gameObject.AddComponent<BonePartDemo>();

                    if (AnatomyDataManager.Instance._SubPartInfos.ContainsKey(model.name.Substring(0, 9)))
                    {
                        model.gameObject.GetComponent<BonePartDemo>()._IsSubPart = true;
                    }

                    if (s_label != null)
                    {
                        var label = model.gameObject.GetComponent<ISelectable>().Label = Instantiate(s_label, model, false);
                        label.transform.localPosition = Vector3.zero;
                        LabelPanel labelPanel = label.GetComponent<LabelPanel>();
                        labelPanel._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(model.name.Substring(0, 9));
                        ThemeManager.Instance._ModulePanelsReferencies["Anatomy"].Add(labelPanel);
                        labelPanel.IntializeUITheme(ThemeManager.Instance._CurrentTheme);
                    }

                    model.gameObject.AddComponent<MeshCollider>();

                }
                else
                {
                    model.gameObject.AddComponent<BonePartSelectableOnlyDemo>();

                    if (AnatomyDataManager.Instance._SubPartInfos.ContainsKey(model.name.Substring(0, 9)))
                    {
                        model.gameObject.GetComponent<BonePartSelectableOnlyDemo>()._IsSubPart = true;
                    }
                    else
                    {
                        model.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                    }
                    model.gameObject.AddComponent<MeshCollider>();
                }
            }
        }
    }
}
