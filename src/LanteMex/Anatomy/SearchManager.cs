/*
 * Finds anatomy entries whose translated or plain name contains a query, in Model mode only, and
 * collects them into an id-keyed dictionary of SearchItem. Each hit passes through
 * AddSearchItemToSearchList, which filters by part type and system gender and also adds
 * zero-padded prefix ids that exist in DataIdChildrenDict. With _DeepSearch on, SearchDataChilds
 * also adds each hit's descendants recursively. The last query is stored, so RefreshSearch can
 * rerun it and pass the new results to the UI through the two Action fields. InitializeFeature
 * must run before the child searches, because they read the cached _anatomyDataManager.
 */
using LanteMex.Scheduling.Coroutines;
using LanteMex.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanteMex.Anatomy
{
    public class SearchManager : IFeature
    {
        /// <summary>
        /// Created on the first Instance access. DestroyFeature clears it, so the next access
        /// builds a fresh manager whose _anatomyDataManager stays null until InitializeFeature runs
        /// again.
        /// </summary>
        private static SearchManager _instance;

        /// <summary>
        /// When true, AddSearchItemToSearchList keeps only items whose IsPart() is true and adds no
        /// prefix ids. SearchDataChild also stops listing unspawned intermediate children.
        /// </summary>
        public bool _OnlyParts = false;
        /// <summary>
        /// When true, every direct name match also pulls in its descendants through
        /// SearchDataChilds.
        /// </summary>
        public bool _DeepSearch = false;

        /// <summary>
        /// RefreshSearch invokes this before rerunning the query, then hands the new dictionary to
        /// _CreateSearchButtonList; both are null-checked.
        /// </summary>
        public Action _ClearSearchButtonList;
        public Action<Dictionary<string, SearchItem>> _CreateSearchButtonList;

        /// <summary>
        /// Holds the last query passed to Search. RefreshSearch reruns it only when it is longer
        /// than two characters.
        /// </summary>
        private string _searchedString;

        private AnatomyDataManager _anatomyDataManager;

        public static SearchManager Instance
        {
            get
            {
                if (_instance == null) _instance = new SearchManager();
                return _instance;
            }
        }

        private SearchManager() {  }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Cached because SearchDataChilds and SearchDataChild read it. The other methods go
            // through AnatomyModuleManager.Instance on each call.
            _anatomyDataManager = AnatomyModuleManager.Instance.AnatomyDataManager;

            yield return null;
        }


        public void DisplayParts( List<string> ids, Action onComplete,
            Action<GameObject, PartInfo, int> onPartInstantiated)
        {
            // A lone id that is already spawned is reinitialized and selected at once. The
            // regional spawn below still runs for it in Model mode.
            if(ids.Count == 1 && 
               AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts.ContainsKey(ids[0]))
            {
                var part =
                    AnatomyModuleManager.Instance.AnatomyDataManager._SpawnedParts[ids[0]];
                part.Reinitialize();
                part._PartGameObject.GetComponent<ISelectable>()
                    .OnSelect();
            }
            
            // Outside Model mode nothing is spawned, and this method never invokes onComplete.
            if (IsMode(ModelModes.Model))
            {
                // The final lambda passed to SpawnRegional asks SystemsManager for the highest
                // muscle-level index among the same ids.
                AnatomyModuleManager.Instance.RegionalManager.SpawnRegional(
                    RegionalManager.RegionalMode.MergeOnSystems,
                    ids, onComplete, onPartInstantiated, null,
                    () => { AnatomyModuleManager.Instance.SystemsManager
                            .GetHighestIndexofMusclesLevel(ids); });
            }
        }
        
        public void Search(string value, out Dictionary<string, SearchItem> ids)
        {
            _searchedString = value;
            // Each call builds a new dictionary. Keys are ids, so an entry reached both as a
            // direct match and as a descendant is stored once.
            ids = new Dictionary<string, SearchItem>();

            if (IsMode(ModelModes.Model))
            {
                foreach (var dataItem in AnatomyModuleManager.Instance.AnatomyDataManager
                             .DataIdChildrenDict)
                {
                    // With a languages controller, the translation of "N" + id is matched;
                    // otherwise the entry's dataname is matched. Both sides are lowercased, so
                    // "Heart" matches the query "hea".
                    if (AppManager.Instance._LanguagesController != null)
                    {
                        if (AppManager.Instance._LanguagesController.ReturnTranslationofId
                            ("N" + dataItem.Key).ToLower().Contains(value.ToLower()))
                        {
                            AddSearchItemToSearchList(new SearchItem(dataItem.Key), ids);
                            if (_DeepSearch) SearchDataChilds(dataItem.Key, ids);
                        }
                    }

                    else if (dataItem.Value.dataname.ToLower().Contains(value.ToLower()))
                    {
                        AddSearchItemToSearchList(new SearchItem(dataItem.Key), ids);
                        if (_DeepSearch) SearchDataChilds(dataItem.Key, ids);
                    } 
                }
            }
        }

        /// <summary>
        /// Walks childrenids depth-first. It trims each entry and adds only entries that are keys
        /// of DataIdChildrenDict, and it recurses into those that have children of their own. An id
        /// that is not a key of the dictionary throws at the first lookup.
        /// </summary>
        public void SearchDataChilds(string id, Dictionary<string, SearchItem> ids)
        {
            if (_anatomyDataManager.DataIdChildrenDict[id].childrenids.Count != 0)
            {
                var childrens = _anatomyDataManager.DataIdChildrenDict[id].childrenids;

                for (int i = 0; i < childrens.Count; i++)
                {
                    if(!string.IsNullOrEmpty(childrens[i]))
                    {
                        var subId = childrens[i].Trim();

                        if (_anatomyDataManager.DataIdChildrenDict.ContainsKey(subId.Trim()))
                        {
                            // Descendants go through the same filter as direct matches, so the
                            // gender, part and prefix rules apply to them too.
                            AddSearchItemToSearchList(new SearchItem(subId.Trim()), ids);

                            if (_anatomyDataManager.DataIdChildrenDict[subId.Trim()].childrenids.Count != 0)
                                SearchDataChilds(subId, ids);
                        }
                    }
                    
                }
            }
        }

        public void SearchDataParents(string id, List<SearchItem> ids)
        {

        }

        private void AddSearchItemToSearchList(SearchItem searchItem, Dictionary<string, SearchItem> ids)
        {

            if (_OnlyParts)
            {
                // The gender check indexes DataIdChildrenDict by the item id, so an id missing
                // from it throws here instead of being skipped.
                if (searchItem.IsPart() && IsSearchItemCorrectGender(searchItem) 
                                        && !ids.ContainsKey(searchItem.Id))
                {
                    ids.Add(searchItem.Id, searchItem);
                }
            }

            else if(searchItem.IsNotSubPart() && IsSearchItemCorrectGender(searchItem))
            {
                if(!ids.ContainsKey(searchItem.Id))
                    ids.Add(searchItem.Id, searchItem);

                // Builds up to six shorter ids by replacing one more trailing character with "0"
                // on each round, and adds each one that exists in DataIdChildrenDict. For
                // "12345678" the rounds give "12345670", "12345600", "12345000", "12340000",
                // "12300000" and "12000000". These added ids skip the gender and part checks. The
                // first Substring needs an id of at least seven characters.
                string newID = searchItem.Id;
                var divider = "0";

                for (int i = 1; i <= 6; i++)
                {
                    newID = newID.Substring(0, 8 - i) + divider;

                    if (!ids.ContainsKey(newID) &&
                        AnatomyModuleManager.Instance.AnatomyDataManager
                            .DataIdChildrenDict.ContainsKey(newID))
                    {
                        ids.Add(newID, new SearchItem(newID));
                    }

                    divider += "0";
                }
            }
        }

        /// <summary>
        /// Reads the gender tag stored at the entry's index in DataPartOfMaleOrFemale. "Both"
        /// always passes, "Male" and "Female" pass only when SystemsManager's current gender
        /// matches, and any other tag fails.
        /// </summary>
        private bool IsSearchItemCorrectGender(SearchItem searchItem)
        {
            var bothMaleFemale = AnatomyModuleManager.Instance.AnatomyDataManager
                .DataPartOfMaleOrFemale[AnatomyModuleManager.Instance.AnatomyDataManager
                    .DataIdChildrenDict[searchItem.Id].index];

            if (bothMaleFemale == "Both") return true;
            
            if (bothMaleFemale == "Male" && 
                AnatomyModuleManager.Instance.SystemsManager.SystemGender ==
                Gender.MALE) return true;
            
            if (bothMaleFemale == "Female" && 
                AnatomyModuleManager.Instance.SystemsManager.SystemGender ==
                Gender.FEMALE) return true;

            return false;
        }

        /// <summary>
        /// Applies the same rule using the Gender enum on _PartInfos, keyed by "N" + the trimmed
        /// name. SHARED passes for either system gender, and a missing key throws.
        /// </summary>
        public bool GenderPart(string name)
        {
            var bothMaleFemale =
                AnatomyModuleManager.Instance.AnatomyDataManager._PartInfos["N" + name.Trim()]._Gender;
            var systemSelector =
                AnatomyModuleManager.Instance.SystemsManager.SystemGender;
          
            if (bothMaleFemale == Gender.MALE && systemSelector == Gender.MALE)
            {
                return true;
            }

            if (bothMaleFemale == Gender.FEMALE && systemSelector == Gender.FEMALE)
            {
                return true;
            }

            if (bothMaleFemale == Gender.SHARED)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the result buttons from the stored query. A query of two characters or fewer,
        /// including the empty string set by ClearSearchString, leaves the buttons unchanged.
        /// </summary>
        public void RefreshSearch()
        {
            if (_searchedString != null && _searchedString.Length > 2)
            {
                _ClearSearchButtonList?.Invoke();
                Search(_searchedString, out var list);
                _CreateSearchButtonList?.Invoke(list);
            }
        }

        private bool IsMode(ModelModes modelMode)
        {
            return AnatomyModuleManager.Instance.ModelMode == modelMode;
        }
        
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Only the singleton reference is dropped. Delegates held in the two Action fields
            // stay attached to the old object.
            _instance = null;
            yield return null;
        }

        public void ClearSearchString()
        {
            _searchedString = "";
        }

        /// <summary>
        /// This list variant yields spawned children, which are gender-filtered; their ids are
        /// looked up with the "N" prefix but listed without it. It descends into unspawned
        /// children that have their own children. Unspawned leaf children are skipped, and
        /// duplicates are not filtered.
        /// </summary>
        public void SearchDataChild(string id, List<SearchItem> ids)
        {
            Tester.Log(id);

            if (_anatomyDataManager.DataIdChildrenDict[id].childrenids.Count != 0)
            {
                var childrens = _anatomyDataManager.DataIdChildrenDict[id].childrenids;

                for (int i = 0; i < childrens.Count; i++)
                {
                    if (!string.IsNullOrEmpty(childrens[i]))
                    {
                        var subId = childrens[i].Trim();

                        // Spawned parts are keyed with the "N" prefix. The fully trimmed id is
                        // tried first, then the id with only its leading whitespace removed.
                        if (_anatomyDataManager._SpawnedParts
                            .ContainsKey("N" + subId.Trim()))
                        {
                            if (GenderPart(subId))
                            {
                                ids.Add(new SearchItem(subId.Trim()));
                            }
                        }
                        else if (_anatomyDataManager._SpawnedParts
                            .ContainsKey("N" + childrens[i].TrimStart()))
                        {
                            if (GenderPart(subId))
                            {
                                // Unlike the first branch, this one lists the id with only its
                                // leading whitespace removed.
                                ids.Add(new SearchItem(childrens[i].TrimStart()));
                            }
                        }
                        else if (_anatomyDataManager.DataIdChildrenDict.ContainsKey(subId.Trim()) &&
                                 _anatomyDataManager.DataIdChildrenDict[subId.Trim()]
                                     .childrenids.Count != 0)
                        {
                            // An unspawned child that has children is listed (unless _OnlyParts is
                            // set) and then searched, so its own spawned descendants get listed
                            // too.
                            if (!_OnlyParts) ids.Add(new SearchItem(subId.Trim()));
                            SearchDataChild(subId, ids);
                        }
                    }

                }
            }
        }
    }
}
