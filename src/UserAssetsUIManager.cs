/*
 * Builds and runs a paged grid panel that lists the user's assets of one file type. Each entry is
 * local only, cloud only, or present in both places. Initialize creates the panel once: header,
 * exit button, two category tabs, paging buttons, page and storage labels, and a fixed pool of
 * entry slots. After that, RefreshItems refills the slots from the assets manager for the current
 * type and page. The slot buttons call back into the delete, upload and download methods, and each
 * of those ends by refreshing the grid. On PC, an import button loads a chosen DICOM folder into a
 * shared temporary volume, captures a thumbnail and saves it as a local asset.
 */
using LanteMex;
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using LanteMex.Scheduling.Tasks;
using SimpleFileBrowser;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityVolumeRendering;
using LanteMex.Utilities.Web;
using System;
using Languages;

public class UserAssetsUIManager : PanelBase
{
    /// <summary>
    /// Sets both the length of the slot pool built in Initialize and the page size passed to every
    /// enumeration and page count, so the two always agree.
    /// </summary>
    [SerializeField] 
    private int _numberOfItems = 15;

    [SerializeField]
    private Image _tabBackground;

    [SerializeField]
    private Image _gridBackground;

    [SerializeField]
    private Image _footerBackground;

    [SerializeField]
    private Image _sliderBackground;

    [SerializeField]
    private Image _sliderFill;

    [SerializeField]
    private Transform _tabHolderTransform;

    [SerializeField]
    private RectTransform _titleRect;

    [SerializeField]
    private RectTransform _exitButtonRect;

    [SerializeField]
    private RectTransform _openDicomRect;

    [SerializeField]
    private RectTransform _openAnatomyScenesRect;

    [SerializeField]
    private RectTransform _importRect;

    [SerializeField]
    private RectTransform _previousPageButtonRect;

    [SerializeField]
    private RectTransform _nextPageButtonRect;

    [SerializeField]
    private RectTransform _footerRect;

    [SerializeField]
    private RectTransform _sliderValueTextRect;

    [SerializeField]
    private RectTransform _entryPrefabRect;

    [SerializeField]
    private Transform _gridHolder;

    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private GameObject _FileBrowserParent;

    [SerializeField]
    private GameObject _FileBrowser;

    /// <summary>
    /// Created on the first import click and reused by every later import; Destroy removes it.
    /// </summary>
    public VolumeRenderedObject _TempVolume;

    private Button _previousPageButton;

    private Button _nextPageButton;

    private Text _pageText;

    private Text _sliderValueText;

    /// <summary>
    /// Parented under the temporary volume and kept inactive except while TakeScreenshot is
    /// capturing.
    /// </summary>
    public Camera _DICOMScreenshotCamera;

    /// <summary>
    /// Created only on PC builds; otherwise it stays null, which is why the DICOM tab checks it
    /// before toggling it.
    /// </summary>
    private GameObject _importButton;

    /// <summary>
    /// Slot i shows the i-th entry of the current page; the pool is never resized after Initialize.
    /// </summary>
    private Item[] _items;

    /// <summary>
    /// Collects the info object of every generated element; only Destroy clears it.
    /// </summary>
    private List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();

    /// <summary>
    /// Keyed by the file's unique hash. It is cleared on close and on Destroy, so reopening the
    /// panel downloads remote metadata again.
    /// </summary>
    private Dictionary<string, Sprite> _cachedRemoteThumbnails = new Dictionary<string, Sprite>();



    /// <summary>
    /// Passed to every enumeration and page count; Initialize sets a start value and ChangeCategory
    /// replaces it.
    /// </summary>
    private string _currentFileType;

    /// <summary>
    /// Set only at the end of Initialize, so RefreshItems does nothing until the slots, paging
    /// buttons and labels exist.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Zero-based; the footer shows it plus one, so page 0 reads as "1/n".
    /// </summary>
    private int _currentPage = 0;
    /// <summary>
    /// Only the four background images take the theme color; the slider fill is recolored
    /// separately by UpdateSliderValues.
    /// </summary>
    public override void IntializeUITheme(UITheme theme)
    {
        _tabBackground.color = theme._PanelDefaultColor;
        _gridBackground.color = theme._PanelDefaultColor;
        _footerBackground.color = theme._PanelDefaultColor;
        _sliderBackground.color = theme._PanelDefaultColor;
    }

    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
    }

    /// <summary>
    /// Hiding keeps the slots and the storage subscription; only the remote thumbnail cache is
    /// dropped here.
    /// </summary>
    void CloseAssetsPanel()
    {
        SetPanelActive(false);

        _cachedRemoteThumbnails.Clear();
    }


    /// <summary>
    /// Runs synchronously: delete, toast, refresh, and only then the continuation. A chained retry
    /// such as DownloadEntry therefore starts after the grid already reflects the removal.
    /// </summary>
    void DeleteLocalEntry(AssetFile assetFile, System.Action onComplete = null)
    {
        AppManager.Instance._UserAssetsManager.DeleteLocalAssetFile(assetFile._Name, assetFile._FileType);
        ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0454");
        RefreshItems();
        onComplete?.Invoke();
    }

    /// <summary>
    /// The delete runs as a coroutine behind a loading screen. onComplete is invoked only in the
    /// success callback, so a chained re-upload does not run after a failed delete.
    /// </summary>
    void DeleteCloudEntry(FileData fileData, System.Action onComplete = null)
    {
        LoadingUIManager.Instance.OpenLoadingScreen();

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.DeleteCloudFile(fileData.name, fileData.file_type, OnSuccess: () =>
        {
            Tester.Log("success");
            LoadingUIManager.Instance.CloseLoadingScreen();
            ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0455");
            onComplete?.Invoke();
        }, OnError: (error) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0456");

            Tester.Log(error);
        }, OnComplete: () =>
        {
            // When the delete has finished, the current page is redrawn.
            RefreshItems();
        }));
    }

    /// <summary>
    /// Packs the file bytes, name, metadata bytes and zipped resources into one form; resources are
    /// zipped only when present, otherwise null is sent. On a name clash the user is asked to
    /// confirm. A yes deletes the cloud copy and then calls UploadEntry again with the same asset.
    /// A no ends the flow, since the loading screen is already closed.
    /// </summary>
    void UploadEntry(AssetFile assetFile)
    {
        LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0338"));

        byte[] resources = assetFile.GetResoursesBytes();
        PostFileForm sceneForm = new PostFileForm(assetFile.GetFileBytes(), assetFile._Name, assetFile.GetMetaDataBytes(), resources == null ? null : HelperFunctions.Zip(resources), assetFile._FileType);

        CoroutineInvoker.Instance.StartCoroutine(AppManager.Instance._UserAssetsManager.AddCloudFile(sceneForm, OnSuccess: (FileData filedata) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0457");
        }, OnError: (error) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            Tester.Log(error);
        }, OnSameName: (onsamename, filedata) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", () =>
            {
                DeleteCloudEntry(filedata, () => { UploadEntry(assetFile); });
            }, () => { });
        }, OnComplete: () =>
        {
            RefreshItems();
        }));
    }

    /// <summary>
    /// Unlike the cloud calls, DownloadFile is called directly rather than started as a coroutine.
    /// On a name clash a confirmed overwrite deletes the local copy and then retries this same
    /// download from its completion callback.
    /// </summary>
    void DownloadEntry(FileData fileData)
    {
        LoadingUIManager.Instance.OpenLoadingScreen();

        AppManager.Instance._UserAssetsManager.DownloadFile(fileData, OnSuccess: (assetfile) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0447");
        }, OnError: (error) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            Tester.Log("error " + error);
        }, OnNameExists: (samename) =>
        {
            LoadingUIManager.Instance.CloseLoadingScreen();
            DialogueUIManager.Instance.OpenYesNoDialogue("MM0303", onButton0Clicked: () =>
            {
                // If no local file matches the name and type, the confirmation closes without
                // doing anything.
                if (AppManager.Instance._UserAssetsManager.GetLocalAssetFile(fileData.name, fileData.file_type) != null)
                {
                    AssetFile file = AppManager.Instance._UserAssetsManager.GetLocalAssetFile(fileData.name, fileData.file_type);

                    DeleteLocalEntry(file, () => 
                    {
                        DownloadEntry(fileData);
                    });
                }
            });
        }, OnComplete: () =>
        {
            RefreshItems();
        });
    }
    /// <summary>
    /// Must run once before the panel is used. Elements are built first, then the slot pool, then
    /// the browser listeners and storage subscription. _initialized is set only just before the
    /// first refresh, so that refresh can reach every slot and label.
    /// </summary>
    public void Initialize()
    {
        _currentFileType = AppManager.Instance._IsVR ? "dicom_sceneVR" : "dicom_scene";

        // The storage slider is shown only when the app reports an internet connection.
        _slider.gameObject.SetActive(AppManager.Instance.Internet);

        _items = new Item[_numberOfItems];
        // With switch-off disallowed, exactly one tab stays on, so clicking the active tab cannot
        // leave the grid without a category.
        _tabHolderTransform.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = false;

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _titleRect.parent, "", AppManager.Instance._UIData._HeaderTextSettings, positionInCanvas: _titleRect, callbackOnText: (textinfo) =>
        {
            textinfo._LabelText.alignment = TextAnchor.MiddleCenter;
            textinfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0459");
            _ColoredElements.Add(textinfo);
        });

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _exitButtonRect.parent, "I0120", "", ItemStatus.Active,
        () => { CloseAssetsPanel(); }, _exitButtonRect, (menubuttoninfo) =>
        {
            _ColoredElements.Add(menubuttoninfo);
        });

        if (AppManager.Instance._IsPcBased)
        {
            // The click hides layer 6 from the player camera, lazily creates the temporary volume
            // and its screenshot camera, and then opens the folder browser.
            _importButton = AppUIManager.Instance.CreatePartToolButton
                (_importRect.parent,
                () =>
                {
                    // Clears bit 6 of the culling mask, so the player camera stops drawing objects
                    // on layer 6; for example, a mask of 0b1111111 becomes 0b0111111. Destroy sets
                    // the bit again.
                    AppManager.Instance._PlayerController.GetComponentInChildren<Camera>().cullingMask &= ~(1 << 6);

                    if (_TempVolume == null)
                        _TempVolume = GameObject.Instantiate(AppManager.Instance._DICOMVolumePrefab).GetComponent<VolumeRenderedObject>();

                    if (_DICOMScreenshotCamera == null)
                        _DICOMScreenshotCamera = GameObject.Instantiate(AppManager.Instance._UIData._DICOMScreenshotCamera, _TempVolume.transform).GetComponent<Camera>();

                    _FileBrowserParent.SetActive(true);
                    OpenFileBrowser();

                }, "I0019", "MM0460", _importRect, callbackonparttoggle: (partbuttoninfo) =>
                {
                    // The import button starts hidden; the DICOM tab's toggle callback shows it.
                    partbuttoninfo.gameObject.SetActive(false);
                    _ColoredElements.Add(partbuttoninfo);
                });
        }

        // The import button's visibility follows this tab's status, so switching to the other tab
        // hides it and switching back shows it.
        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _tabHolderTransform, "MM0420",
            (status) =>
            {
                if(status)
                {
                    ChangeCategory("dicom_file");
                }

                if(_importButton != null)
                {
                    _importButton.SetActive(status);
                }
            }, 20, _openDicomRect, (menutoggleinfo) =>
        {
            menutoggleinfo._Toggle.group = _tabHolderTransform.GetComponent<ToggleGroup>();
            // Joins the group before being switched on, making DICOM the tab that is active by
            // default.
            menutoggleinfo._Toggle.isOn = true;
            _ColoredElements.Add(menutoggleinfo);
        });

        // Only the "on" transition is handled; turning this tab off is handled by the other tab
        // switching on.
        AppUIManager.Instance.CreateLabelToggle(AppManager.Instance._UIData._ItemTogglePrefab, _tabHolderTransform, "MM0461",
            (status) =>
            {
                if (status)
                ChangeCategory(AppManager.Instance._IsVR ? "anatomy_sceneVR" : "anatomy_scene");
            }, 20, _openAnatomyScenesRect, (menutoggleinfo) =>
        {
            menutoggleinfo._Toggle.group = _tabHolderTransform.GetComponent<ToggleGroup>();
            _ColoredElements.Add(menutoggleinfo);
        });

        // The previous button reuses the next button's icon and is mirrored below.
        GameObject pButton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _previousPageButtonRect.parent, "I0004", "", ItemStatus.Active,
        () => { PreviousPage(); }, _previousPageButtonRect, (menubuttoninfo) =>
        {
            menubuttoninfo._Icon.GetComponent<RectTransform>().localScale = new Vector2(2, 2);
            _previousPageButton = menubuttoninfo._Button;
            _ColoredElements.Add(menubuttoninfo);
        });

        // The pivot is centered first, so the x scale of -1 flips the button in place instead of
        // around one edge.
        pButton.GetComponent<RectTransform>().SetPivot(new Vector2(0.5f, 0.5f));
        pButton.transform.localScale = new Vector3(-1, 1, 1);

        AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _nextPageButtonRect.parent, "I0004", "", ItemStatus.Active,
        () => { NextPage(); }, _nextPageButtonRect, (menubuttoninfo) =>
        {
            menubuttoninfo._Icon.GetComponent<RectTransform>().localScale = new Vector2(2, 2);
            _nextPageButton = menubuttoninfo._Button;
            _ColoredElements.Add(menubuttoninfo);
        });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _footerRect.parent, "", AppManager.Instance._UIData._BodyTextSettings, positionInCanvas: _footerRect, callbackOnText: (textinfo) =>
        {
            textinfo._LabelText.alignment = TextAnchor.MiddleCenter;
            // Both footer labels use the login font size, overriding the body text settings.
            textinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
            _pageText = textinfo._LabelText;
            _ColoredElements.Add(textinfo);
        });

        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _sliderValueTextRect.parent, "", AppManager.Instance._UIData._BodyTextSettings, positionInCanvas: _sliderValueTextRect, callbackOnText: (textinfo) =>
        {
            textinfo._LabelText.alignment = TextAnchor.MiddleRight;
            textinfo._LabelText.fontSize = AppManager.Instance._UIData._LoginFontSize;
            _sliderValueText = textinfo._LabelText;
            _ColoredElements.Add(textinfo);
        });

        // Each slot gets an item button plus three menu buttons. The up/down and delete buttons go
        // into the item's button layout, and the share button goes at its badge position. Their
        // click handlers are empty here; the Item set methods replace them on every refresh.
        for(int i = 0; i < _numberOfItems; i++)
        {
            GameObject itembuttonInfo = AppUIManager.Instance.CreateItemButton
            (AppManager.Instance._UIData._ItemButtonPrefab, 
                _gridHolder, "","",
                () => 
                {  },
                _entryPrefabRect, (itembuttoninfo) =>
                {
                    itembuttoninfo.ActivateBorderOnHover();
                    itembuttoninfo._Label.SetActive(true);
                    _ColoredElements.Add(itembuttoninfo);

                });

            GameObject updownbutton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, itembuttonInfo.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", 0, () => {}, itembuttonInfo.GetComponent<ItemButtonInfo>()._ButtonPosition);
            GameObject deletebutton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, itembuttonInfo.GetComponent<ItemButtonInfo>()._ButtonsLayout, "I0116", "", 0, () => {}, itembuttonInfo.GetComponent<ItemButtonInfo>()._ButtonPosition);
            GameObject sharebutton = AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, itembuttonInfo.GetComponent<ItemButtonInfo>()._BadgePosition.parent, "I0066", "", 0, () => {}, itembuttonInfo.GetComponent<ItemButtonInfo>()._BadgePosition);


            // The constructor takes the delete button before the up/down button, which is the
            // reverse of their creation order above.
            Item item = new Item(i, itembuttonInfo.GetComponent<ItemButtonInfo>(), deletebutton.GetComponent<MenuButtonInfo>(), updownbutton.GetComponent<MenuButtonInfo>(), sharebutton.GetComponent<MenuButtonInfo>());

            _items[i] = item;
        }


        InitializeFileBrowser();

        // The immediate call fills the slider and label before any storage update event arrives.
        AppManager.Instance._UserAssetsManager.OnStorageUpdated += UpdateSliderValues;
        UpdateSliderValues(AppManager.Instance._UserAssetsManager._CloudStorageSize);

        _initialized = true;

        RefreshItems();
    }

    void ChangeCategory(string fileType)
    {
        _currentFileType = fileType;
        _currentPage = 0;
        RefreshItems();
    }

    /// <summary>
    /// The label uses integer division by 1024 and the slider uses float division. Example: current
    /// 51200 and max 102400 give "50  /  100 MB", a slider value of 0.5, and a fill color halfway
    /// between green and red. Color.Lerp clamps its factor to the 0 to 1 range.
    /// </summary>
    void UpdateSliderValues(long currentStorageSize)
    {
        _sliderValueText.text = (currentStorageSize / 1024).ToString() + "  /  " + (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024).ToString() + " MB";
        _slider.value = (currentStorageSize / 1024f) / (AppManager.Instance._UserAssetsManager._CloudStorageSizeMax / 1024f);
        _sliderFill.color = Color.Lerp(Color.green, Color.red, _slider.value);
    }

    /// <summary>
    /// The call Destroy(_TempVolume.gameObject) takes an argument, so it resolves to
    /// UnityEngine.Object.Destroy rather than to this parameterless method. The culling bit is
    /// restored only when a temporary volume exists, which is only after the import button has been
    /// used.
    /// </summary>
    public void Destroy()
    {
        AppManager.Instance._UserAssetsManager.OnStorageUpdated -= UpdateSliderValues;

        if (_TempVolume != null)
        {
            Destroy(_TempVolume.gameObject);

            AppManager.Instance._PlayerController.GetComponentInChildren<Camera>().cullingMask |= (1 << 6);
        }

        _ColoredElements.Clear();

        _cachedRemoteThumbnails.Clear();
    }

    /// <summary>
    /// Fills the slots from the enumeration, resets the unused ones, and then updates the paging
    /// controls and footer. The enumeration must yield no more than _numberOfItems entries, because
    /// i indexes _items directly. Example: with 15 slots, page index 2 and 7 entries, slots 0 to 6
    /// are filled and 7 to 14 are reset. If GetNumberOfPages returns 3, next is disabled and the
    /// footer reads "3/3".
    /// </summary>
    void RefreshItems()
    {
        if(_initialized)
        {
            Tester.Log("ITEMS REFRESHED");

            int i = 0;
            foreach (CommonFile entry in AppManager.Instance._UserAssetsManager.EnumerateAllFilesByType(_currentFileType, _currentPage, _numberOfItems))
            {
                // Entries flagged neither local nor remote are treated as existing in both places.
                if (entry._IsLocal)
                {
                    _items[i].SetByAssetFile(entry._AssetFile, (assetfile, oncomplete) =>
                    {
                        DeleteLocalEntry(assetfile, oncomplete);
                    }, (assetfile) =>
                    {
                        UploadEntry(assetfile);
                    }, (image, assetfile) =>
                    {
                        SetLocalThumbnail(image, assetfile);
                    });
                }
                else if(entry._IsRemote)
                {
                    _items[i].SetByFileData(entry._FileData, (filedata, oncomplete) =>
                    {
                        DeleteCloudEntry(filedata, oncomplete);
                    }, (filedata) =>
                    {
                        DownloadEntry(filedata);
                    }, (image, filedata) =>
                    {
                        SetRemoteThumbnail(image, filedata);
                    });
                }
                else //blended scenes
                {
                    _items[i].SetByCommon(entry, (assetfile, oncomplete) =>
                    {
                        DeleteLocalEntry(assetfile, oncomplete);
                    }, (filedata, oncomplete) => 
                    {
                        DeleteCloudEntry(filedata, oncomplete);
                    }, (image, assetfile) =>
                    {
                        SetLocalThumbnail(image, assetfile);
                    });
                }

                i++;
            }

            for(int j = i; j < _numberOfItems; j++)
            {
                _items[j].Reset();
                i++;
            }

            // Previous is disabled only on page 0, and next only on the last page index as
            // reported by GetNumberOfPages.
            _previousPageButton.interactable = _currentPage != 0;
            _nextPageButton.interactable = _currentPage != AppManager.Instance._UserAssetsManager.GetNumberOfPages(_currentFileType, _numberOfItems) - 1;

            _pageText.text = string.Format("{0}/{1}", _currentPage + 1, AppManager.Instance._UserAssetsManager.GetNumberOfPages(_currentFileType, _numberOfItems));
        }
    }

    /// <summary>
    /// Scene types read _Thumbnail from XML metadata, while DICOM files read Thumbnail from JSON
    /// metadata. Any other file type leaves the image's current sprite as it is.
    /// </summary>
    void SetLocalThumbnail(Image image, AssetFile assetFile)
    {
        switch (assetFile._FileType)
        {
            case "anatomy_scene":
            case "anatomy_sceneVR":
                image.sprite = HelperFunctions.CreateThumbnail(assetFile.GetMetaDataXML<SceneMetadataXML>()._Thumbnail);
                break;
            case "dicom_file":
                image.sprite = HelperFunctions.CreateThumbnail(JsonUtility.FromJson<VolumeDatasetMetaData>(assetFile.GetMetaDataString()).Thumbnail);
                break;
        }
    }

    /// <summary>
    /// A cache hit sets the sprite immediately. A miss downloads the metadata, builds the sprite,
    /// and stores it under the hash so later refreshes of the same file skip the download.
    /// </summary>
    void SetRemoteThumbnail(Image image, FileData fileData)
    {
        if (_cachedRemoteThumbnails.ContainsKey(fileData.unique_hash))
        {
            image.sprite = _cachedRemoteThumbnails[fileData.unique_hash];
        }
        else
        {
            AppManager.Instance._UserAssetsManager.DownloadFileMetaData(fileData, OnSuccess: (bytes) =>
            {
                image.sprite = SerializeBytesToSprite(fileData.file_type, bytes, fileData);
                _cachedRemoteThumbnails.Add(fileData.unique_hash, image.sprite);
            },
            OnError: (error) =>
            {
                try
                {
                    // On a download error the slot shows a fixed white icon, and any failure while
                    // fetching that icon is only logged.
                    image.sprite = AppUIManager.Instance.GetWhiteIcon("I0121");
                }
                catch(System.Exception e)
                {
                    Tester.Error("MPHKA " + e.Message);
                }
            },
            OnComplete: null);
        }
    }

    /// <summary>
    /// Scene metadata is parsed as XML with DTD processing prohibited and no resolver, so the
    /// document cannot pull in external entities. DICOM metadata is decoded as UTF-8 JSON. Any
    /// other type returns null.
    /// </summary>
    Sprite SerializeBytesToSprite(string fileType, byte[] bytes, FileData data = null)
    {
        switch (fileType)
        {
            case "anatomy_scene":
            case "anatomy_sceneVR":
                var serializer = new XmlSerializer(typeof(SceneMetadataXML));
                SceneMetadataXML _metadata = new SceneMetadataXML();
                try
                {
                    using (Stream s = new MemoryStream(bytes))
                    using (XmlReader reader = XmlReader.Create(s, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        _metadata = serializer.Deserialize(reader) as SceneMetadataXML;

                    return HelperFunctions.CreateThumbnail(_metadata._Thumbnail);
                }
                catch (System.Exception e)
                {
                    // If deserialization throws, _metadata still holds the empty instance created
                    // above, and the thumbnail is built from that.
                    Tester.Error("BROKEN " + data.name);
                    return HelperFunctions.CreateThumbnail(_metadata._Thumbnail);
                }
            case "dicom_file":
                return HelperFunctions.CreateThumbnail(JsonUtility.FromJson<VolumeDatasetMetaData>(Encoding.UTF8.GetString(bytes)).Thumbnail);
        }
        return null;
    }


    /// <summary>
    /// Moves forward only while the current page is before the last page index; otherwise it only
    /// logs.
    /// </summary>
    void NextPage()
    {
        if (_currentPage < AppManager.Instance._UserAssetsManager.GetNumberOfPages(_currentFileType, _numberOfItems) - 1)
        {
            _currentPage++;
            RefreshItems();
        }
        else
        {
            Tester.Log("out of range");
        }
    }

    /// <summary>
    /// Both buttons only hide the browser's parent; the actual result handling is in the
    /// ShowLoadDialog callbacks.
    /// </summary>
    void InitializeFileBrowser()
    {
        _FileBrowser.GetComponent<FileBrowser>()._CancelButton.onClick.AddListener(() =>
        {
            _FileBrowserParent.SetActive(false);
        });
        _FileBrowser.GetComponent<FileBrowser>()._SubmitButton.onClick.AddListener(() =>
        {
            _FileBrowserParent.SetActive(false);
        });
    }

    /// <summary>
    /// Opens the browser in folder mode with single selection, so paths[0] is the one chosen folder
    /// whose slices are imported. The filter lists DICOM extensions for display.
    /// </summary>
    public void OpenFileBrowser()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("DICOM", ".dcm"));
        FileBrowser.SetDefaultFilter(".dcm,.dicom,.dicm");

        FileBrowser.ShowLoadDialog(paths =>
        {
            AnalyticsManager.RegisterEntry("AssetsManagement/DICOM/Import");

            LoadingUIManager.Instance.OpenLoadingScreen(message: LanguagesController.Instance.ReturnTranslationofId("MM0340"));

            // Import order: load the slices from the chosen folder, build the volume, show its
            // mesh, queue the thumbnail capture, then store the asset and refresh the grid. The
            // loading screen opened above closes only in the final callback or in OnError.
            DICOMLoader.ImportDICOMSlices(paths[0], OnComplete: async (dataset) =>
            {
                await _TempVolume.InitializeDataset(dataset, onComplete: () =>
                {
                    // The mesh renderer is enabled once the dataset is ready, so the screenshot
                    // camera has something visible to capture.
                    _TempVolume.gameObject.GetComponent<MeshRenderer>().enabled = true;
                    // The capture is queued as a sequence feature and runs over later frames,
                    // while the storage task below starts right away.
                    CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(TakeScreenshot(), () =>
                    {
                        Tester.Log("TAKE SCREENSHOT");
                    }));

                    TaskInvoker.RunAsTask(() =>
                    {
                        AssetFile asset;
                        // The dataset is stored zipped as JSON under its own dataset name with
                        // type "dicom_file", and the metadata is stored as plain JSON.
                        AppManager.Instance._UserAssetsManager.AddLocalAssetFile(out asset, _TempVolume._GlobalDataset.DatasetName, "dicom_file", HelperFunctions.Zip(JsonUtility.ToJson(_TempVolume._GlobalDataset)), JsonUtility.ToJson(_TempVolume._GlobalMetadata));
                    },
                    () =>
                    {
                        // Runs after the storage work, refreshing the grid so the new asset
                        // appears and then closing the loading screen.
                        RefreshItems();
                        LoadingUIManager.Instance.CloseLoadingScreen();
                    });
                });

            }, OnError:() =>
            {
                LoadingUIManager.Instance.CloseLoadingScreen();
            });
        }, () =>
        {
            Tester.Log("File selection was canceled");
        }, FileBrowser.PickMode.Folders, false, null, null, LanguagesController.Instance.ReturnTranslationofId("MM0485"), LanguagesController.Instance.ReturnTranslationofId("MM0294"));
    }

    /// <summary>
    /// Waits one second, activates the camera, and waits for the end of a frame. It then sets a 60
    /// degree field of view, stores a 256 by 256 RGB24 capture as the metadata thumbnail, and
    /// deactivates the camera again.
    /// </summary>
    IEnumerator TakeScreenshot()
    {
        yield return new WaitForSeconds(1);

        _DICOMScreenshotCamera.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        _DICOMScreenshotCamera.fieldOfView = 60;
        _TempVolume._GlobalMetadata.Thumbnail = HelperFunctions.GetScreenShot(_DICOMScreenshotCamera, 256, 256, TextureFormat.RGB24);

        _DICOMScreenshotCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves back only from pages after 0; on page 0 it only logs.
    /// </summary>
    void PreviousPage()
    {
        if (_currentPage > 0)
        {
            _currentPage--;
            RefreshItems();
        }
        else
        {
            Tester.Log("out of range");
        }
    }

    /// <summary>
    /// Represents one reusable grid slot. Each set method removes the old listeners before adding
    /// new ones, so reusing a slot across refreshes never stacks handlers.
    /// </summary>
    class Item
    {
        public int _Index;

        public ItemButtonInfo _ItemButton;

        public Image _Thumbnail;

        public Text _LabelText;

        public MenuButtonInfo _DeleteButton;

        public MenuButtonInfo _UpDownButton;

        public MenuButtonInfo _ShareButton;

        /// <summary>
        /// This is the up/down button's own icon. It is tinted green for entries present in both
        /// places and white otherwise.
        /// </summary>
        public Image _UploadIcon; 

        public Item(int index, ItemButtonInfo itembutton, MenuButtonInfo deleteButton, MenuButtonInfo uploadOrDownloadButton, MenuButtonInfo shareButton)
        {
            _Index = index;

            _ItemButton = itembutton;

            _LabelText = itembutton._LabelText;

            _DeleteButton = deleteButton;

            _Thumbnail = itembutton._Foreground;

            _UpDownButton = uploadOrDownloadButton;
            _ShareButton = shareButton;

            _ItemButton.gameObject.SetActive(true);
            // Named by index so each slot can be told apart in the hierarchy.
            _ItemButton.gameObject.name = "Item_" + index;

            _UploadIcon = uploadOrDownloadButton._Icon;
        }

        /// <summary>
        /// Local-only mode: up/down uploads, and share is hidden because a local file has no cloud
        /// hash to copy.
        /// </summary>
        public void SetByAssetFile(AssetFile assetFile, System.Action<AssetFile, System.Action> deleteAction, System.Action<AssetFile> uploadAction, System.Action<Image, AssetFile> setThumbnail)
        {
            _LabelText.text = assetFile._Name;

            _DeleteButton._Button.onClick.RemoveAllListeners();
            _DeleteButton._Button.onClick.AddListener(() =>
            {
                DialogueUIManager.Instance.OpenYesNoDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0462"), () =>
                {
                    // The delete gets an empty continuation, so nothing runs after it beyond the
                    // refresh inside DeleteLocalEntry.
                    deleteAction?.Invoke(assetFile, () => { });
                }, () => { }, null, "MM0301");
            });

            _DeleteButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0116");

            _UpDownButton._Button.onClick.RemoveAllListeners();
            _UpDownButton._Button.onClick.AddListener(() =>
            {
                uploadAction?.Invoke(assetFile);
            });

            _UpDownButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0109");

            _ItemButton.gameObject.SetActive(true);
            _ShareButton.gameObject.SetActive(false);

            _UploadIcon.color = Color.white;
            _UpDownButton._Button.interactable = true;

            setThumbnail?.Invoke(_Thumbnail, assetFile);
        }

        /// <summary>
        /// Cloud-only mode: up/down downloads, and share copies the file's unique hash.
        /// </summary>
        public void SetByFileData(FileData fileData, System.Action<FileData, System.Action> deleteAction, System.Action<FileData> downloadAction, System.Action<Image, FileData> setThumbnail)
        {
            _LabelText.text = fileData.name;

            _DeleteButton._Button.onClick.RemoveAllListeners();
            _DeleteButton._Button.onClick.AddListener(() =>
            {
                DialogueUIManager.Instance.OpenYesNoDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0463"), () =>
                {
                    deleteAction?.Invoke(fileData, () => { });
                }, () => { }, null, "MM0301");
            });

            _DeleteButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0116");

            _UpDownButton._Button.onClick.RemoveAllListeners();
            _UpDownButton._Button.onClick.AddListener(() =>
            {
                downloadAction?.Invoke(fileData);
            });

            _UpDownButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0096");
            SetCopyHashToClipboard(fileData);

            _ShareButton.gameObject.SetActive(true);

            _ItemButton.gameObject.SetActive(true);

            _UploadIcon.color = Color.white;
            _UpDownButton._Button.interactable = true;

            setThumbnail?.Invoke(_Thumbnail, fileData);
        }

        /// <summary>
        /// Mode for entries present in both places. The delete dialog offers local, cloud, or both.
        /// Up/down has its listeners removed and is made non-interactable, since there is nothing
        /// left to sync.
        /// </summary>
        public void SetByCommon(CommonFile commonFile, System.Action<AssetFile, System.Action> deleteLocalAction, System.Action<FileData, System.Action> deleteRemoteAction, System.Action<Image, AssetFile> setThumbnail)
        {
            _LabelText.text = commonFile._AssetFile._Name;

            _DeleteButton._Button.onClick.RemoveAllListeners();
            _DeleteButton._Button.onClick.AddListener(() =>
            {
                DialogueUIManager.Instance.OpenMultipleAnswerDialogue(LanguagesController.Instance.ReturnTranslationofId("MM0464"), () =>
                {
                    deleteLocalAction?.Invoke(commonFile._AssetFile, () => { });
                }, () =>
                {
                    deleteRemoteAction?.Invoke(commonFile._FileData, () => { });
                }, () =>
                {
                    // The local delete finishes and refreshes synchronously before the cloud
                    // delete starts its coroutine.
                    deleteLocalAction?.Invoke(commonFile._AssetFile, () => { });
                    deleteRemoteAction?.Invoke(commonFile._FileData, () => { });
                }, null, "MM0465", "MM0466", "MM0467", "MM0301");
            });

            _DeleteButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0116");

            _UpDownButton._Icon.sprite = AppUIManager.Instance.GetWhiteIcon("I0131");
            _UpDownButton._Button.onClick.RemoveAllListeners();

            SetCopyHashToClipboard(commonFile._FileData);

            _ShareButton.gameObject.SetActive(true);

            _ItemButton.gameObject.SetActive(true);

            _UploadIcon.color = Color.green;
            _UpDownButton._Button.interactable = false;

            setThumbnail?.Invoke(_Thumbnail, commonFile._AssetFile);
        }

        /// <summary>
        /// Hides the slot and clears its thumbnail and all three buttons' listeners, so a hidden
        /// slot cannot act on a stale entry.
        /// </summary>
        public void Reset()
        {
            _LabelText.text = "empty";

            _Thumbnail.sprite = null;

            _DeleteButton._Button.onClick.RemoveAllListeners();
            _UpDownButton._Button.onClick.RemoveAllListeners();
            _ShareButton._Button.onClick.RemoveAllListeners();

            _ItemButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// GUIUtility.systemCopyBuffer writes to the system clipboard, so clicking share places the
        /// hash there.
        /// </summary>
        void SetCopyHashToClipboard(FileData fileData)
        {
            _ShareButton._Button.onClick.RemoveAllListeners();
            _ShareButton._Button.onClick.AddListener(() =>
            {
                GUIUtility.systemCopyBuffer = fileData.unique_hash;
                ToastMessageUIManager.Instance.ShowToastTranslatedMessage("MM0484");
            });
        }
    }
}
