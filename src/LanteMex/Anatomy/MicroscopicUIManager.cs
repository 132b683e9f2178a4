/*
 * Builds, animates and tears down the microscopic-slide side panel of the anatomy module as a
 * lazily created singleton feature. InitializeFeature first reads an XML list of thumbnail entries
 * into a key-to-address dictionary. It then builds either the desktop/phone layout or the VR
 * layout: a close control, one item button per microscopic key, and a sprite thumbnail for each
 * button that loads in the background. A button press shows the loading screen and asks the
 * microscopic manager to enable that slide; its completion callback updates the dissect and reset
 * tool states, and a network report follows when online. DestroyFeature destroys the created UI,
 * releases the stored asset handles and clears the singleton, so the next Instance access builds a
 * fresh manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using ColorUtility = UnityEngine.ColorUtility;

namespace LanteMex.Anatomy
{
    public class MicroscopicUIManager : IFeature
    {
        /// <summary>
        /// Created on first access through Instance and set back to null in DestroyFeature.
        /// </summary>
        private static MicroscopicUIManager _instance;
        public static MicroscopicUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MicroscopicUIManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keyed by the first field of each XML entry; the AddressableItem holds that key and the
        /// second field as its address.
        /// </summary>
        private Dictionary<string, AddressableItem> _microThumbnailsAddressables = new Dictionary<string, AddressableItem>();

        private List<UIInfoBase> _microscopicButtonsList = new List<UIInfoBase>();
        public List<UIInfoBase> _MicroscopicButtonsList { get { return _microscopicButtonsList; } }

        /// <summary>
        /// Holds every thumbnail sprite handle loaded by either builder so DestroyFeature can
        /// release them.
        /// </summary>
        public List<AsyncOperationHandle<Sprite>> _microscopicHandleList = new List<AsyncOperationHandle<Sprite>>();
        
        private ModelUIManager _modelUIManager;
        private MicroscopicPanel _microscopicPanel;

        /// <summary>
        /// Both handles are kept so a new open/close request can stop the animations still running
        /// before it starts new ones.
        /// </summary>
        private Coroutine _panelCoroutine;
        private Coroutine _arrowCoroutine;

        private Toggle _minimizeMicroToggle;

        /// <summary>
        /// Handle of the thumbnail XML, kept alive until DestroyFeature releases it.
        /// </summary>
        private AsyncOperationHandle<TextAsset> _handle;
        
        private MicroscopicUIManager()
        {
            
        }
        
        /// <summary>
        /// The base UI must finish first, because both main-UI builders iterate the dictionary it
        /// fills. The callback parameters are not invoked here.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield return InitializeBaseUI();
            
            if (AppManager.Instance._IsVR)
            {
                InitializeMainUIVR();
            }
            else
            {
                InitializeMainUI();
            }
            
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Caches the panel references, fills the thumbnail dictionary from the XML asset and then
        /// activates the panel.
        /// </summary>
        private IEnumerator InitializeBaseUI()
        {
            _modelUIManager = AnatomyModuleManager.Instance.ModelUIManager;
            _microscopicPanel = AnatomyModuleManager.Instance.ModelUIManager._CanvasUIReferencesHolder._MicroPanel;
            
            // Each HolderPaths entry is split on ';', so "a;b" gives key "a" and address "b". An
            // entry without ';' throws on index 1, and a duplicate key throws from Add. Both are
            // caught and logged, so the first entry for a key wins and loading continues.
            yield return LoadAddressablesRemote.LoadAsset<TextAsset>("Assets/Icons/MicroscopicIcons.xml", (handle) =>
            {
                _handle = handle;
                LoadDataFromXml loadDataFromXml = new LoadDataFromXml();
                loadDataFromXml.LoadXMLFromString(handle.Result.text);
                
                foreach (string path in loadDataFromXml.HolderPaths) {
                    string[] keyAndValue = path.Split(";"); 

                    try
                    {
                        _microThumbnailsAddressables.Add(keyAndValue[0], new AddressableItem(keyAndValue[0], keyAndValue[1])); 
                    }
                    catch (Exception e)
                    {
                        Tester.Log("AddressablesAnimationsPath.xml" + path + " failed");
                    }
                }
            });
            // Set active here; both main-UI builders set it inactive again at their end.
            _microscopicPanel.SetPanelActive(true, false);
        }

        private void InitializeMainUI()
        {
            RectTransform microscopicPanelRect = CanvasUIReferencesHolder.s_Instance._MicroPanel.gameObject.GetComponent<RectTransform>();
            RectTransform scrollbarRect = _microscopicPanel._MicroScrollbar.GetComponent<RectTransform>(); 
            // Outside phones the panel grows by the scrollbar width, e.g. 300 wide with a 20
            // scrollbar becomes 320.
            if (!AppManager.Instance._IsPhone)
            {
                microscopicPanelRect.sizeDelta = new Vector2(microscopicPanelRect.sizeDelta.x + AppManager.Instance._UIData._ScrollbarWidth, microscopicPanelRect.sizeDelta.y);
            }

            // The VR check never fails here, because this builder only runs outside VR. The arrow
            // moves left by the same scrollbar width so it stays beside the widened panel.
            if (!AppManager.Instance._IsVR && !AppManager.Instance._IsPhone)
            {
                RectTransform arrowRootRect = _microscopicPanel._CloseMicroToggleBackground;
                arrowRootRect.anchoredPosition = new Vector2(arrowRootRect.anchoredPosition.x - AppManager.Instance._UIData._ScrollbarWidth,
                    arrowRootRect.anchoredPosition.y);
            }


            if (!AppManager.Instance._IsPhone)
            {
                scrollbarRect.sizeDelta = new Vector2(AppManager.Instance._UIData._ScrollbarWidth, scrollbarRect.sizeDelta.y);
            }
            
            // The toggle starts on, which means the panel is open. Every later change animates the
            // panel through HandlePanelStatus. The setup callback stores the toggle for the phone
            // auto-collapse. It also mirrors the arrow on its x scale: on gives 1, off gives -1.
            // The listener is added after isOn is set, so the initial value does not flip the
            // arrow.
            AppUIManager.Instance.CreateIconToggle(AppManager.Instance._UIData._MenuTogglePrefab, _microscopicPanel._CloseMicroTogglePosition.parent, "I0004", "", ItemStatus.Active,
                (bool status) =>
                {
                    HandlePanelStatus(status);
                }, _microscopicPanel._CloseMicroTogglePosition, (toggleinfo) =>
                {
                    toggleinfo._Toggle.isOn = true;
                    _minimizeMicroToggle = toggleinfo._Toggle;
                    toggleinfo._Toggle.onValueChanged.AddListener((boolValue) =>
                    {
                        toggleinfo._Toggle.gameObject.transform.localScale = new Vector3(boolValue ? 1 : -1, 1, 1);
                    });
                    _microscopicButtonsList.Add(toggleinfo);
                }).GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
            
            foreach (string micro in _microThumbnailsAddressables.Keys)
            {                
                string address = micro;
                GameObject microButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _microscopicPanel._MicroButtonHolder.transform, "",
                    micro, () =>
                    {
                        MicroButtonListener(micro);
                    }, _microscopicPanel._MicroButton, (itembuttoninfo) =>
                    {
                        _microscopicButtonsList.Add(itembuttoninfo);
                    });
                // Thumbnail loads are started and not awaited. Each sprite is assigned to its
                // button whenever its load completes, and the handle is stored for release.
                CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAssetsByList<Sprite>(_microThumbnailsAddressables[address]._Address, (handle) =>
                {
                    _microscopicHandleList.Add(handle);
                    microButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = handle.Result;
                }));
            }

            // Only phones collapse the panel after a slide opens; DestroyFeature unsubscribes
            // under the same condition.
            if (AppManager.Instance._IsPhone)
            {
                AnatomyModuleManager.Instance.MicroscopicManager.MicroOpenedMobile += SelectMicroMobile;
            }
            
            _microscopicPanel.SetPanelActive(false, false);
        }

        private void InitializeMainUIVR()
        {            
            // The title label is created only when a title position is assigned.
            if (_microscopicPanel._TitlePosition)
            {
                AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _microscopicPanel._TitlePosition.parent, "MM0118",
                    AppManager.Instance._UIData._HeaderTextSettings,_microscopicPanel._TitlePosition, "MM0118");
            }
            
            // In VR the close control is a plain button. It unchecks the microscopic toggle in the
            // left panel, closes this panel and reopens the main menu.
            AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _microscopicPanel._CloseMicroTogglePosition.parent, "I0005", "", 
                ItemStatus.Active, () =>
                {
                    AnatomyModuleManager.Instance.ModelUIManager._LeftPanelToggles[FunctionsIds.Microscopic.ToString()].isOn = false;
                    _microscopicPanel.ClosePanel(false);
                    CanvasUIReferencesHolder.s_Instance._MainMenuPanel.OpenPanel(false);
                }, _microscopicPanel._CloseMicroTogglePosition);

            // Keys come from the microscopic manager, yet thumbnails are looked up in the XML
            // dictionary. Each key must therefore exist there, because the indexer throws for a
            // missing key.
            foreach (string micro in AnatomyModuleManager.Instance.MicroscopicManager._AddressableMicroscopic.Keys)
            {
                string address = micro;
                GameObject microButton = AppUIManager.Instance.CreateItemButton(AppManager.Instance._UIData._ItemButtonPrefab, _microscopicPanel._MicroButtonHolder.transform, "",
                    micro, () =>
                    {
                        MicroButtonListener(micro);
                    }, _microscopicPanel._MicroButton, (itembuttoninfo) =>
                    {
                        _microscopicButtonsList.Add(itembuttoninfo);
                        itembuttoninfo._LabelText.fontSize = 10;
                    });
                CoroutineInvoker.Instance.StartCoroutine(LoadAddressablesRemote.LoadAssetsByList<Sprite>(_microThumbnailsAddressables[address]._Address, (handle) =>
                {
                    _microscopicHandleList.Add(handle);
                    microButton.GetComponent<ItemButtonInfo>()._Foreground.sprite = handle.Result;
                }));
            }
            
            _microscopicPanel.SetPanelActive(false, false);
        }
        
        /// <summary>
        /// Turning the toggle off fires its onValueChanged, which runs HandlePanelStatus(false) and
        /// slides the panel away.
        /// </summary>
        private void SelectMicroMobile()
        {
            if (_minimizeMicroToggle != null) _minimizeMicroToggle.isOn = false;
        }

        /// <summary>
        /// The completion callback runs in this order: it notifies MicroOpenedMobile, resets the
        /// dissect UI in VR, hides the loading screen, and enables the dissect toggle only for the
        /// key "MI07001000". The reset button is enabled for every slide.
        /// </summary>
        private void MicroButtonListener(string micro)
        {
            _modelUIManager.SetLoadingScreenActive(true);
            AnatomyModuleManager.Instance.MicroscopicManager.EnableMicroscopic(micro, () =>
            {
                AnatomyModuleManager.Instance.MicroscopicManager.MicroOpenedMobile?.Invoke();
                if (AppManager.Instance._IsVR)
                {
                    ModelUIManager.s_Instance.PartToolsUIManager.ResetDissectUI();
                }
                
                _modelUIManager.SetLoadingScreenActive(false);
                
                if (micro == "MI07001000")
                {
                    ModelUIManager.s_Instance.PartToolsUIManager._DissectToggleStatus.Invoke(true);   
                }
                else
                {
                    ModelUIManager.s_Instance.PartToolsUIManager._DissectToggleStatus.Invoke(false);    
                }
                ModelUIManager.s_Instance.PartToolsUIManager._ResetButtonStatus?.Invoke(true);
            });

            // The network report is sent on this call path and does not depend on the completion
            // callback. It is skipped when CheckNet fails.
            if (!NetworkManager.Instance.CheckNet()) { return; }
            
            var para = new Dictionary<string, object> { { "MicroName", micro }, { "Order", NetworkManager.IncStateCounter() } }; 
            NetworkManager.OnModeAction?.Invoke(400, para);
        }
        
        /// <summary>
        /// Stopping the old coroutines first keeps two lerps from writing the same positions at
        /// once. The arrow slide only runs on phones.
        /// </summary>
        private void HandlePanelStatus(bool status)
        {
            if (_panelCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_panelCoroutine);
            }

            if (_arrowCoroutine != null)
            {
                CoroutineInvoker.Instance.StopCoroutine(_arrowCoroutine);
            }
            
            _panelCoroutine = CoroutineInvoker.Instance.StartCoroutine(TogglePanelStatus(status));
            if (AppManager.Instance._IsPhone)
            {
                _arrowCoroutine = CoroutineInvoker.Instance.StartCoroutine(ToggleArrowStatus(status));
            }
        }

        private IEnumerator TogglePanelStatus(bool status)
        {
            RectTransform microscopicPanelRect = _microscopicPanel.GetComponent<RectTransform>();
            Image arrowBackground = _microscopicPanel._CloseMicroTogglePosition.parent.GetComponent<Image>();

            // Opening moves x from the panel width to 0; closing moves it from 0 to the width,
            // e.g. 300 to 0 over 0.4 seconds for a 300-wide panel.
            yield return LerpFunctions.LerpFloat(status ? microscopicPanelRect.rect.width : 0f, status ? 0f : microscopicPanelRect.rect.width, 0.4f, floatValue =>
            {
                microscopicPanelRect.anchoredPosition = new Vector3(floatValue, microscopicPanelRect.anchoredPosition.y);
            });
            // This runs only after the slide finishes, because the first lerp is yielded. It eases
            // the arrow background's pixelsPerUnitMultiplier from 2.5 to 5 on open and back on
            // close, over 1.2 seconds.
            if (!AppManager.Instance._IsPhone)
            {
                yield return LerpFunctions.LerpFloat(status ? 2.5f : 5, status ? 5 : 2.5f, 1.2f, floatValue =>
                {
                    arrowBackground.pixelsPerUnitMultiplier = floatValue;
                });
            }
        }
        
        private IEnumerator ToggleArrowStatus(bool status)
        {
            RectTransform arrowRootRect = _microscopicPanel._CloseMicroToggleBackground;
            RectTransform microscopicPanelRect = _microscopicPanel.GetComponent<RectTransform>();
            // With a 60-wide arrow and a 300-wide panel, the target is -30 when open and -330 when
            // closed.
            float lerpToX = status ? -arrowRootRect.sizeDelta.x / 2 : -(arrowRootRect.sizeDelta.x/2 + microscopicPanelRect.rect.width);
            // The lerp starts from the current x, so a reversal that interrupts a running slide
            // continues from where the arrow stopped.
            yield return LerpFunctions.LerpFloat(arrowRootRect.anchoredPosition.x, lerpToX, 0.4f, floatValue =>
            {
                arrowRootRect.anchoredPosition = new Vector3(floatValue, arrowRootRect.anchoredPosition.y);
            });
        }
        
        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            if (AppManager.Instance._IsPhone)
            {
                AnatomyModuleManager.Instance.MicroscopicManager.MicroOpenedMobile -= SelectMicroMobile;
            }
            
            // Destroys the toggle and item buttons that both builders recorded through their setup
            // callbacks.
            foreach (UIInfoBase info in _microscopicButtonsList)
            {
                UnityEngine.Object.Destroy(info.gameObject);
            }
            
            _microscopicButtonsList.Clear();
            
            foreach (AsyncOperationHandle<Sprite> handle in _microscopicHandleList)
            {
                Addressables.Release<Sprite>(handle);
            }
            
            _microscopicHandleList.Clear();
            
            Addressables.Release(_handle);
            
            // Clearing the singleton lets a later InitializeFeature run on a new manager with
            // empty collections.
            _instance = null;
            _modelUIManager = null;
            _microThumbnailsAddressables.Clear();
            Tester.PrintString("make sure micro thumbnails are released properly");
            
            yield return null; 
        }

        /// <summary>
        /// Opens a slide by name with only the loading screen around it. Unlike the button path, it
        /// does not update the tool states and sends no network report.
        /// </summary>
        public void MicroListener(string MicroName)
        {
            _modelUIManager.SetLoadingScreenActive(true);
            AnatomyModuleManager.Instance.MicroscopicManager.EnableMicroscopic(MicroName, OnMicroscopicLoaded);
        }

        private void OnMicroscopicLoaded()
        {
            _modelUIManager.SetLoadingScreenActive(false);
        }
    }
}
