/*
 * Builds the list of cadaver images at start-up and shows the images that belong to the anatomy
 * path currently selected. InitializeFeature loads two addressable XML assets in order: the first
 * maps image ids to sprite addresses, and the second supplies titles, descriptions and parent ids,
 * keeping only images that have an address. When the panel opens, LoadCadaverImages picks the
 * records whose parent ids match AnatomyDataManager's path ids, and LoadCadaverButtons spawns one
 * button per record while each sprite loads in its own coroutine. DeleteCadaverImages undoes a
 * load so the next opening rebuilds it, and DestroyFeature also releases the two XML handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanteMex.Scheduling.Coroutines;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations; 


namespace LanteMex.Anatomy
{
    /// <summary>
    /// One image's metadata from the XML files, plus its sprite and handle, which are set only when
    /// the asynchronous sprite load completes.
    /// </summary>
    public class CadaverInfo
    {
        public string address;
        public string CadaverImageId;
        public string ImageDescription;
        public string[] ParentIds;
        public string ImageTitle;
        public Sprite cadaverImage;
        public AsyncOperationHandle<Sprite> spriteHandle;
    }
    public class CadaverImages : IFeature
    {
        /// <summary>
        /// Image id to addressable sprite address, filled from the first XML asset.
        /// </summary>
        private Dictionary<string,string> cadaverinit = new Dictionary<string,string>();
        /// <summary>
        /// Every image that has an address, built once in InitializeFeature and later filtered per
        /// selection.
        /// </summary>
        private List<CadaverInfo> _cadaverListInfos = new List<CadaverInfo>();
        /// <summary>
        /// Images shown for the current selection, keyed by id so one image never gets two buttons.
        /// </summary>
        private Dictionary<string, CadaverInfo> _cadaverImagesDict = new Dictionary<string, CadaverInfo>();
        private List<UIInfoBase> _spawnedCadaverImages = new List<UIInfoBase>();
        public List<UIInfoBase> _SpawnedCadaverImages { get { return _spawnedCadaverImages; } }
        /// <summary>
        /// Path ids handled by the current load; while it is not empty, LoadCadaverImages does
        /// nothing until DeleteCadaverImages clears it.
        /// </summary>
        private List<string> PathIds = new List<string>();
        /// <summary>
        /// Every parent id of every preview image, including images without an address and repeated
        /// ids, used by PathIdExists.
        /// </summary>
        public List<string> parentIdsList = new List<string>();

        private TextAsset _previewImagesXml;
        private TextAsset _cadaverXml;

        /// <summary>
        /// Written by PathIdExists from the scroll view's activeSelf.
        /// </summary>
        public bool IsScollViewOpen;

        public AsyncOperationHandle<TextAsset> _cadaverXmlHandle;
        public AsyncOperationHandle<TextAsset> _previewImageXmlHandle;

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Must finish before the preview XML is read, because the second callback looks ids up
            // in cadaverinit.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Icons/Cadaver.xml", (handle) =>
            {
                _cadaverXmlHandle = handle;
                _cadaverXml = handle.Result;
                LoadDataFromXml _loadCadaverDataXML = new LoadDataFromXml();
                _loadCadaverDataXML.LoadXMLFromString(_cadaverXml.text);
                foreach (string holderpaths in _loadCadaverDataXML.HolderPaths)
                {
                    // Each holder path is "id;address", for example "C01;Assets/x.png" gives key
                    // "C01" and value "Assets/x.png". An entry with no ';' throws on index 1, and
                    // a repeated id makes Dictionary.Add throw.
                    string[] pathsData = holderpaths.Split(";");
                    cadaverinit.Add(pathsData[0], pathsData[1]);
                }
            }, (percent) =>
            {
                // Progress reports are ignored.
                return;
            });

            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Icons/CadaverImages/PreviewImagesXML.xml", (handle) =>
            {
                _previewImageXmlHandle = handle;
                _previewImagesXml = handle.Result;
                LoadCadaverXml _loadCadaverXML = new LoadCadaverXml();
                _loadCadaverXML.LoadImgXML(_previewImagesXml);
                foreach (var cadaverimageData in _loadCadaverXML.xmlimages)
                {
                    // Collected before the address check, so parent ids of images without an
                    // address still count in PathIdExists.
                    foreach (string id in cadaverimageData.ParentIds)
                    {
                        parentIdsList.Add(id);
                    }
                    // Images whose id has no address in the first file are dropped here and never
                    // get a button.
                    if (cadaverinit.ContainsKey(cadaverimageData.CadaverId))
                    {
                        CadaverInfo cadaverinfo = new CadaverInfo();
                        cadaverinfo.address = cadaverinit[cadaverimageData.CadaverId];
                        cadaverinfo.CadaverImageId = cadaverimageData.CadaverId;
                        cadaverinfo.ParentIds = cadaverimageData.ParentIds;
                        cadaverinfo.ImageTitle = cadaverimageData.ImageTitle;
                        cadaverinfo.ImageDescription = cadaverimageData.ImageDescription;
                        _cadaverListInfos.Add(cadaverinfo);
                    }
                }
            }, (percent) => 
            {
                return; 
            });

            // Awaited last, so the feature reports as initialised only after this load.
            yield return PartToolsManager.s_Clinical.LoadClinicalXml();
        }

        /// <summary>
        /// True opens the scroll view and fills it, and false closes it. Either way, a message with
        /// the new state and the next order counter value is sent only when CheckNet(false) passes.
        /// </summary>
        public void CadaverToggle(bool value)
        {
            if (value)
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._CadaverScrollView.SetActive(true);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnOpen("Cadaver");
                LoadCadaverImages();
            }
            else
            {
                ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._CadaverScrollView.SetActive(false);
                ModelUIManager.s_Instance.PartToolsUIManager.UpdatePartToolsUIOnClose();
            }

            if (!NetworkManager.Instance.CheckNet(false)) return;
            Dictionary<string, object> data = new Dictionary<string, object>() 
            { {"Status", value },
              {"Order", NetworkManager.IncStateCounter() }
            };
            NetworkManager.OnModeAction?.Invoke(8200, data, null);
        }

        /// <summary>
        /// Creates one item button per selected image under the cadaver holder, labelled with the
        /// image title. Clicking it shows the image full screen and, when online, sends the image
        /// id with the next order counter value.
        /// </summary>
        public IEnumerator LoadCadaverButtons()
        {
            foreach(CadaverInfo cadaverinfo in _cadaverImagesDict.Values)
            {  
                GameObject cadaverImageObj = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab,
                        ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._CadaverHolder.transform,
                        "",
                        cadaverinfo.ImageTitle,
                        () => 
                        { 
                        DisplayCadaverFullScreen(cadaverinfo.cadaverImage, cadaverinfo.ImageTitle);
                        if (!NetworkManager.Instance.CheckNet(false)) return;
                        Dictionary<string, object> data = new Dictionary<string, object>() {
                             {"Status",true },
                             {"CadaverImageID", cadaverinfo.CadaverImageId },
                             {"Order", NetworkManager.IncStateCounter() }
                            };

                        NetworkManager.OnModeAction?.Invoke(8300, data, null);
                        }, ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._CadaverSizeRect, (buttoninfo) => 
                        {
                            // Spawned buttons are recorded so DeleteCadaverImages can destroy
                            // them.
                            _spawnedCadaverImages.Add(buttoninfo);
                        });

                // Runs as a separate coroutine, so the button exists before its sprite. The
                // callback sets the button's foreground and stores the sprite and handle on the
                // record for later release.
                CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAsset<Sprite>(cadaverinfo.address, 
                    (handle) =>
                    {
                        cadaverImageObj.GetComponent<ItemButtonInfo>()._Foreground.sprite = handle.Result;
                        cadaverinfo.cadaverImage = handle.Result;
                        cadaverinfo.spriteHandle = handle;
                    }));
            }
            // Waits one end of frame after starting every sprite load, and does not wait for the
            // loads themselves.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Releases only handles that are valid, that is, images whose load has stored a handle. It
        /// then destroys surviving buttons and clears the selection state, so the next
        /// LoadCadaverImages passes its empty-PathIds check.
        /// </summary>
        public void DeleteCadaverImages()
        {
            foreach(CadaverInfo cadaverinfo in _cadaverImagesDict.Values)
            {
                if (cadaverinfo.spriteHandle.IsValid())
                {
                    Addressables.Release(cadaverinfo.spriteHandle);
                }
            }
            foreach(UIInfoBase obj in _spawnedCadaverImages)
            {
                if (obj != null)
                {
                    GameObject.Destroy(obj.gameObject);
                }
            }
            PathIds.Clear();
            _cadaverImagesDict.Clear();
            _spawnedCadaverImages.Clear();
            cadaverinit.Clear();
        }

        /// <summary>
        /// In VR, a separate cadaver object is created and the panel is left untouched. Otherwise
        /// the shared full-screen panel gets the sprite, moves to last sibling so it draws above
        /// its siblings, and shows the title translated into the selected language.
        /// </summary>
        public void DisplayCadaverFullScreen(Sprite cadaverimg, string cadaverimgtitle)
        {
           
            if (AppManager.Instance._IsVR)
            {
                ModelUIManager.s_Instance.PartToolsUIManager.CreateNewCadaver(cadaverimg, cadaverimgtitle);
                return;
            }
            ModelUIManager.s_Instance.PartToolsUIManager._CadaverFullScreenPanel.CadaverFullScreenImage.sprite = cadaverimg;
            ModelUIManager.s_Instance.PartToolsUIManager._CadaverFullScreenPanel.transform.SetAsLastSibling();
            ModelUIManager.s_Instance.PartToolsUIManager._CadaverFullScreenPanel._CadaverFullScreenHeader.GetComponent<ItemTextInfo>()._LabelText.text = Languages.LanguagesController.Instance.ReturnTranslationofId(cadaverimgtitle ,Languages.LanguagesController.Instance._SelectedLanguage);
            ModelUIManager.s_Instance._CanvasUIReferencesHolder._CadaverFullScreenPanel.SetPanelActive(true, false);
        }

        /// <summary>
        /// Works only when some selected path id is a known parent id and nothing is loaded yet.
        /// For example, path ids [A, B] and an image with parents [B, C] add that image once,
        /// because the key check blocks repeats when several parents match.
        /// </summary>
        public void LoadCadaverImages()
        {

            if (PathIdExists() && PathIds.Count == 0 )
            {
                foreach(string clickedpartid in AnatomyDataManager.Instance.PathIds)
                {
                    if(!PathIds.Contains(clickedpartid))
                    {
                        PathIds.Add(clickedpartid);
                        foreach (CadaverInfo cadaverInfo in _cadaverListInfos)
                        {
                            foreach(string parentid in cadaverInfo.ParentIds)
                            {
                                if(parentid == clickedpartid && !_cadaverImagesDict.ContainsKey(cadaverInfo.CadaverImageId))
                                {

                                    _cadaverImagesDict.Add(cadaverInfo.CadaverImageId, cadaverInfo);
                                }
                            }
                        }
                    }
                }
                // With no matching image, no button coroutine starts.
                if (_cadaverImagesDict.Count != 0)
                {
                    CoroutineInvoker.Instance.StartCoroutine(LoadCadaverButtons());
                }
            }                     
        }

        /// <summary>
        /// Also updates the scroll-view-open flag of the instance held by
        /// PartToolsManager.s_CadaverImages as a side effect. It returns true when any selected
        /// path id equals any collected parent id, and checks every pair without stopping early.
        /// </summary>
        public bool PathIdExists()
        {
            bool doesPathIdExist = false;


            PartToolsManager.s_CadaverImages.IsScollViewOpen = ModelUIManager.s_Instance._CanvasUIReferencesHolder._PartToolsPanel._CadaverScrollView.activeSelf;

            foreach (string clickedpartid in AnatomyDataManager.Instance.PathIds)
            {
                foreach(string parentidcomp in parentIdsList)
                {
                    if(parentidcomp == clickedpartid)
                    {
                        doesPathIdExist = true;
                    }
                }
            }
            return doesPathIdExist;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            DeleteCadaverImages();
            // The XML handles are released after DeleteCadaverImages has released the sprite
            // handles.
            Addressables.Release(_previewImageXmlHandle);
            Addressables.Release(_cadaverXmlHandle);
            parentIdsList.Clear();
            yield return null;
        }

        public void CadaverListener(string CadaverImageID)
        {
            Tester.Log(_cadaverImagesDict.Count);
            // Throws KeyNotFoundException for an id not in the current selection, for example
            // after DeleteCadaverImages has cleared the dictionary.
            CadaverInfo cadaverInfo = _cadaverImagesDict[CadaverImageID];
            DisplayCadaverFullScreen(cadaverInfo.cadaverImage, cadaverInfo.ImageTitle);
        }
    }
}
