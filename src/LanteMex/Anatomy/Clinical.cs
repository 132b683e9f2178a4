/*
 * Builds a clinical-information panel for the selected anatomy part from a disease XML asset.
 * LoadClinicalXml has to run first: it loads the asset through the addressables loader, keeps the
 * handle for later release, and fills a dictionary keyed by disease id. LoadClinical and
 * DeleteClinicalButtons then create header, toggle and description UI objects for the entries that
 * match the selected part. The toggles and descriptions are tracked in _ClinicalButtonList, which
 * also serves as the guard against building them twice. Switching an entry's toggle shows its
 * description and, when the network check passes, sends the entry's list index as mode action
 * 8100.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace LanteMex.Anatomy
{ 
    public class Clinical : IFeature
    {
        /// <summary>
        /// Filled by LoadClinicalXml and emptied only by DestroyFeature. Because the fill uses
        /// Dictionary.Add, a key that is already present throws.
        /// </summary>
        private Dictionary<string, ClinicalInfo> _clinicalInfoDict = new();

        /// <summary>
        /// Kept so that DestroyFeature can hand the loaded asset back to Addressables.Release.
        /// </summary>
        private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<TextAsset> _deseasesXml;
        public string[] _diseaseInfos;
        public string[] _diseaseNames;
        public string[] _diseaseIds;
        private string systemid = "";
        /// <summary>
        /// Holds both the toggles and their description texts. An empty list is the only state in
        /// which LoadClinicalButtons builds anything.
        /// </summary>
        public List<UIInfoBase> _ClinicalButtonList = new List<UIInfoBase>();

        public IEnumerator LoadClinicalXml()
        {
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Deseases.xml", handle =>
            {
                _deseasesXml = handle;
                ClinicalHolder holder = new ClinicalHolder();
                // ClinicalHolder parses the XML text into three parallel arrays, which are read
                // below by matching index.
                holder.LoadClinicalXml(_deseasesXml.Result.text);
                _diseaseIds = holder.DataDiseaseID;
                _diseaseInfos = holder.DataDiseaseDescription;
                _diseaseNames = holder.DataDiseaseName;

                for (int i = 0; i < _diseaseIds.Length; i++)
                {
                    // The id is looked up in the same array it came from, so x is never -1. For an
                    // id listed twice, x is the first occurrence, so both copies take the first
                    // entry's name and description.
                    int x = System.Array.IndexOf(_diseaseIds, _diseaseIds[i]);
                    if (x != -1)
                    {
                        ClinicalInfo clinicalInfo = new ClinicalInfo();
                        clinicalInfo._diseaseInfo = _diseaseInfos[x];
                        clinicalInfo._diseaseName = _diseaseNames[x];
                        clinicalInfo._diseaseId = _diseaseIds[i];
                        _clinicalInfoDict.Add(_diseaseIds[i], clinicalInfo);
                    }
                }
            }, (percent) => {});

            // After the load callback has run, waits for one more end of frame before the
            // coroutine finishes.
            yield return new WaitForEndOfFrame();
        }

        public void LoadClinical(bool value)
        {
            if (value)
            {
                // Builds only while the list is empty, so reopening the panel reuses the existing
                // buttons.
                LoadClinicalButtons();
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalScrollView.SetActive(true);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnOpen("Clinical");
            }
            else
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalScrollView.SetActive(false);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnClose();
            }
        }

        public void DeleteClinicalButtons()
        {
            // Destroys every toggle and description, then the header, and clears the list.
            // Clearing is needed so that the rebuild below is not skipped by the empty-list guard
            // in LoadClinicalButtons.
            foreach (var clinicalButton in _ClinicalButtonList)
            {
                Object.Destroy(clinicalButton.gameObject);
            }
            Object.Destroy(ModelUIManager.s_Instance.PartToolsUIManager.PartToolsPanel._ClinicalHeader);
            _ClinicalButtonList.Clear();
            LoadClinicalButtons();
        }

        private void LoadClinicalButtons()
        {
            if (_ClinicalButtonList.Count == 0 )
            {
                foreach (KeyValuePair<string, ClinicalInfo> kvp in _clinicalInfoDict)
                {

                    // Compares two characters of the key, starting at index 2, with two characters
                    // of the selected part id, starting at index 1. For example, key "AB07x" gives
                    // "07" and part id "P07" gives "07", which is a match. Substring throws if the
                    // key is shorter than 4 characters or the id is shorter than 3.
                    if (kvp.Key.Substring(2,2) == PartToolsManager.s_SelectionController._SelectedPartId.Substring(1, 2))
                    {
                        // Keys whose second character is S become the panel header instead of a
                        // toggle. If several keys match, the header reference ends up pointing at
                        // the last one created.
                        if (kvp.Key.Substring(1, 1) == "S")
                        {
                            GameObject headerText = AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButtonHolder.transform, AppManager.Instance._UIData._HeaderTextSettings, AppManager.Instance._IsPhone ? ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButton.GetComponent<RectTransform>() : null, kvp.Value._diseaseId, (tempInfo) =>
                            {
                                tempInfo._LabelText.alignment = TextAnchor.MiddleCenter;
                            });
                            ModelUIManager.s_Instance.PartToolsUIManager.PartToolsPanel._ClinicalHeader = headerText;
                            ModelUIManager.s_Instance.PartToolsUIManager.PartToolsPanel._ClinicalHeader.SetActive(true);
                        }
                        else
                        {
                            systemid = kvp.Key.Substring(2, 2);
                            // On phones the toggle is sized from the clinical button's
                            // RectTransform; on other platforms it is sized from the
                            // multiselection button's.
                            GameObject clinicalButton = AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButtonHolder.transform, kvp.Value._diseaseId, (toggleValue) => { }, AppManager.Instance._UIData._VerticalItemSize, AppManager.Instance._IsPhone ? ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButton.GetComponent<RectTransform>() : ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._MultiselectionButton.GetComponent<RectTransform>(), (toggleinfo) =>
                            {
                                toggleinfo.gameObject.AddComponent<LayoutElement>();
                                // Preferred height follows the clinical button on phones and is
                                // fixed at 25 elsewhere. Preferred width is always 338.69.
                                toggleinfo.gameObject.GetComponent<LayoutElement>().preferredHeight = AppManager.Instance._IsPhone ? ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButton.GetComponent<RectTransform>().rect.height : 25f;
                                toggleinfo.gameObject.GetComponent<LayoutElement>().preferredWidth = 338.69f;
                                _ClinicalButtonList.Add(toggleinfo);
                            });

                            // The description is created from the disease id with every N replaced
                            // by D. It starts hidden until its toggle is switched on.
                            GameObject clinicaldescription = AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._ClinicalButtonHolder.transform, AppManager.Instance._UIData._BodyTextSettings, null, kvp.Value._diseaseId.Replace("N", "D"), (descriptiontextinfo) =>
                            {
                                descriptiontextinfo.gameObject.SetActive(false);
                                descriptiontextinfo._LabelText.fontSize = 15;
                                _ClinicalButtonList.Add(descriptiontextinfo);
                            });

                            // The description is shown or hidden locally before the network check,
                            // so it still changes when that check fails. The index sent is the
                            // toggle's position in the mixed toggle-and-description list, looked
                            // up at the moment of the click.
                            clinicalButton.GetComponent<ItemToggleInfo>()._Toggle.onValueChanged.AddListener((toggleValue) =>
                            {
                                clinicaldescription.SetActive(toggleValue);
                                if (!NetworkManager.Instance.CheckNet(false)) return;
                                Dictionary<string, object> messageDict = new Dictionary<string, object>()
            {
                {"ClinicalIndex", _ClinicalButtonList.FindIndex((a) => {return a == clinicalButton.GetComponent<ItemToggleInfo>(); })},
                { "Order", NetworkManager.IncStateCounter()}
            };

                                NetworkManager.OnModeAction?.Invoke(8100, messageDict, null);
                            });
                        }
                    }
                }
            }
        }

        private void ReturnGO(bool status, GameObject go)
        {
            go.SetActive(status);

        }

        /// <summary>
        /// Does nothing; the data is loaded by LoadClinicalXml instead.
        /// </summary>
        public IEnumerator InitializeFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            yield break;
        }

        public IEnumerator DestroyFeature(System.Action onComplete = null, System.Action onSuccess = null, System.Action onError = null)
        {
            // Releases the XML handle and destroys the remaining UI entries; the null check skips
            // objects Unity has already destroyed. It then empties both collections so that a
            // later load starts fresh.
            Addressables.Release(_deseasesXml);
            foreach (var a in _ClinicalButtonList)
            {
                if (a != null)
                {
                    Object.Destroy(a.gameObject);
                }
            }
            _clinicalInfoDict.Clear();
            _ClinicalButtonList.Clear();
            yield return null;
        }
    }
   
}
