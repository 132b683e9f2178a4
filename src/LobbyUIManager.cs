/*
 * Builds and tears down the lobby menu canvas as a feature with coroutine-based initialize and
 * destroy steps. InitializeFeature instantiates a canvas prefab chosen by platform and loads the
 * shared background, shimmer mask and animator controllers. It then goes through the modules one
 * by one: each gets a sprite, a translated header, and, when allowed, a click handler and a hover
 * overlay. CreateRawImage builds that overlay and the pointer triggers that call PointerEnter and
 * PointerExit, reading the shared mask and controller, so those must be loaded first. Every
 * Addressables handle is recorded in one of three lists, and DestroyFeature releases them,
 * destroys the canvas and clears the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRKeyboard.Utils;

public class LobbyUIManager : IFeature
{
    /// <summary>
    /// Creates the manager lazily on first access. DestroyFeature nulls _instance, so the next
    /// access after teardown builds a new manager with empty handle lists.
    /// </summary>
    public static LobbyUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LobbyUIManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Set only in the Medverse block of InitializeFeature, when the Anatomy module is licensed on
    /// a non-web build; otherwise it stays null.
    /// </summary>
    public NetworkUIManager NetworkUIManager { get; private set; }
    private LinkedList<GameObject> _environments = new LinkedList<GameObject>();
    private LinkedListNode<GameObject> _currentenvironemnt;
    private GameObject test;
    private static LobbyUIManager _instance;
    /// <summary>
    /// The platform-specific canvas instance created in InitializeFeature; DestroyFeature destroys
    /// it.
    /// </summary>
    private GameObject _canvas;
    /// <summary>
    /// Component on the canvas root that holds every button, image, panel and shared asset
    /// reference used below; it is null before InitializeFeature and after DestroyFeature.
    /// </summary>
    private LobbyCanvasRefereces _lobbyCanvasRefereces;

    /// <summary>
    /// Handles are grouped by asset type so DestroyFeature can pass each one to
    /// Addressables.Release; an asset loaded without recording its handle here would stay loaded
    /// after teardown.
    /// </summary>
    private List<AsyncOperationHandle<Sprite>> _spriteHandles = new List<AsyncOperationHandle<Sprite>>();
    private List<AsyncOperationHandle<Texture>> _textureHandles = new List<AsyncOperationHandle<Texture>>();
    private List<AsyncOperationHandle<RuntimeAnimatorController>> _animatorHandles = new List<AsyncOperationHandle<RuntimeAnimatorController>>();
    /// <summary>
    /// The private constructor means instances come only from Instance.
    /// </summary>
    private LobbyUIManager() { }

    /// <summary>
    /// Undoes InitializeFeature: unregisters and destroys the asset management panel, tears down
    /// the VR keyboard, releases all recorded handles, destroys the canvas and clears the
    /// singleton. The three callback parameters are never invoked.
    /// </summary>
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Phone builds never add userAssetsUIManager to the theme registry during initialization,
        // so removing it is skipped here too.
        if (!AppManager.Instance._IsPhone)
        {
            // Clear empties the whole "AssetManagement" list in the theme manager, including any
            // entries other than this canvas's panel.
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["AssetManagement"].Clear();
            _lobbyCanvasRefereces.userAssetsUIManager.Destroy();
        }

        if (LanteMex.AppManager.Instance._IsVR)
        {
            // Waits for the keyboard's own teardown coroutine to finish before assets are
            // released.
            yield return KeyboardManager.instance.DestroyFeature();
        }

        foreach (var spriteHandle in _spriteHandles)
        {
            Addressables.Release(spriteHandle);
        }

        // Clearing after release means a later call on this object does not pass the same handles
        // to Release again.
        _spriteHandles.Clear();


        foreach (var animatorHandle in _animatorHandles)
        {
            Addressables.Release(animatorHandle);
        }
        _animatorHandles.Clear();

        foreach (var textureHandle in _textureHandles)
        {

            Addressables.Release(textureHandle);
        }
        _textureHandles.Clear();

        
        // Object.Destroy is deferred until the end of the current frame.
        MonoBehaviour.Destroy(_canvas);
        _lobbyCanvasRefereces = null;
        // Only the canvas references and the singleton slot are cleared; the remaining fields of
        // this object keep their values.
        _instance = null;


        // Yields one frame so the deferred canvas destruction has taken place before the caller
        // resumes.
        yield return null;
    }

    /// <summary>
    /// Runs strictly in sequence: every asset load, overlay and sub-feature initialization is
    /// awaited before the next step starts. The callback parameters are not used.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null,
        Action onSuccess = null,
        Action onError = null)
    {
        // The platform flags are checked in order, so VR wins over desktop/tablet, and
        // desktop/tablet win over phone, if more than one flag is set.
        if (AppManager.Instance._IsVR)
        {
            _canvas = GameObject.Instantiate(LobbyManager.Instance._LobbyUiVr);
        }
        else if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            _canvas = GameObject.Instantiate(LobbyManager.Instance.LobbyUiPc);
        }
        else if (AppManager.Instance._IsPhone)
        {
            _canvas = GameObject.Instantiate(LobbyManager.Instance._LobbyUIMobile);
        }

        // All later steps read and write the canvas through this component.
        _lobbyCanvasRefereces = _canvas.GetComponent<LobbyCanvasRefereces>();

        // The four shared loads come before any module button because CreateRawImage reads
        // _transitionImagetexture and _buttonAnimatorController from the canvas references.
        yield return (LoadAddressablesRemote.LoadAsset<Texture>("Assets/UI/LobbyUI/PC screen option background.jpg", (handle) =>
        {
            _textureHandles.Add(handle);
            _lobbyCanvasRefereces._backgroundImage.GetComponent<RawImage>().texture =handle.Result;
            // Mirror makes UV coordinates outside 0–1 reflect the image instead of tiling it; the
            // setting is made on the loaded Texture object.
            _lobbyCanvasRefereces._backgroundImage.GetComponent<RawImage>().texture.wrapMode = TextureWrapMode.Mirror;
        }));

        // This mask becomes the texture of every hover overlay that CreateRawImage creates.
        yield return (LoadAddressablesRemote.LoadAsset<Texture>("Assets/UI/LobbyUI/Animations/ButtonAnimationShimmer/transition_mask_for_PC_option.png",(handle) =>
        {
            _textureHandles.Add(handle);
            _lobbyCanvasRefereces._transitionImagetexture = handle.Result;
        }));

        // This controller is assigned to each overlay's Animator; PointerEnter and PointerExit
        // fire its "Hover" and "Exit" triggers.
        yield return (LoadAddressablesRemote.LoadAsset<RuntimeAnimatorController>("Assets/UI/LobbyUI/Animations/ButtonAnimationShimmer/RawImage.controller",(handle) =>
        {
            _animatorHandles.Add(handle);
            _lobbyCanvasRefereces._buttonAnimatorController = handle.Result;
        }));

        // Unlike the shimmer controller, this one goes straight onto the background image's
        // Animator.
        yield return (LoadAddressablesRemote.LoadAsset<RuntimeAnimatorController>("Assets/UI/LobbyUI/Animations/LobbyAnimation/BackgroundLobbyImageAnimated.controller",(handle) =>
        {
            _animatorHandles.Add(handle);
            _lobbyCanvasRefereces._backgroundImage.GetComponent<Animator>().runtimeAnimatorController = handle.Result;
        }));

        // Waits until the end of this frame before any module button is built.
        yield return new WaitForEndOfFrame();

        // Module blocks share one pattern: ProductHasModule decides whether the button is shown at
        // all, and the license's _AvailableModules decides whether it gets a listener and overlay
        // or is set non-interactable. Example: a product with Anatomy whose license lacks Anatomy
        // shows the Anatomy button with interactable false and no listener.
        if (AppManager.Instance.ProductHasModule(AppModule.Anatomy))
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/Anatomy.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._anatomyButtoninfo._ButtonImage.sprite = handle.Result;
            }));
            // Adding the entry to _TextsToTranslate registers the header with the language
            // controller; the next lines also fill the header at once from the currently selected
            // language.
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._anatomyButtoninfo._Header;
            translated._TextId = "MM0419";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._anatomyButtoninfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
            
            if (AppManager.Instance._SelectedLicenseSettings._AvailableModules.Contains(AppModule.Anatomy))
            {
                _lobbyCanvasRefereces._anatomyButtoninfo._Button.onClick.AddListener(() =>
                {
                    LobbyManager.Instance.OpenAnatomy();
                });

                // Hover overlays are created only on non-phone platforms.
                if (!AppManager.Instance._IsPhone) { 
                    yield return (CreateRawImage(_lobbyCanvasRefereces._anatomyButtoninfo));
                }
            }
            else
            {
                _lobbyCanvasRefereces._anatomyButtoninfo._Button.interactable = false;
            }

            _lobbyCanvasRefereces._anatomyButtoninfo._Parent.SetActive(true);
        }
        else
        {
            // Without the module in the product, the whole button parent is hidden and nothing is
            // loaded for it.
            _lobbyCanvasRefereces._anatomyButtoninfo._Parent.SetActive(false);
        }

        if (AppManager.Instance.ProductHasModule(AppModule.Dicom))
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/Dicom.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._dicomButtoninfo._ButtonImage.sprite = handle.Result;
            }));
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._dicomButtoninfo._Header;
            translated._TextId = "MM0420";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._dicomButtoninfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
            if (AppManager.Instance._SelectedLicenseSettings._AvailableModules.Contains(AppModule.Dicom))
            {
                _lobbyCanvasRefereces._dicomButtoninfo._Button.onClick.AddListener(() =>
                {
                    // The click opens a yes/no dialogue for text id "MM0283" and hands it
                    // OpenDICOM as the callback, instead of opening DICOM directly.
                    DialogueUIManager.Instance.OpenYesNoDialogue("MM0283",
                        () => LobbyManager.Instance.OpenDICOM());
                });

                if (!AppManager.Instance._IsPhone)
                {
                    yield return (CreateRawImage(_lobbyCanvasRefereces._dicomButtoninfo));
                }

            }
            else
            {
                _lobbyCanvasRefereces._dicomButtoninfo._Button.interactable = false;
            }

            _lobbyCanvasRefereces._dicomButtoninfo._Button.interactable = false;
            _lobbyCanvasRefereces._dicomButtoninfo._Parent.SetActive(true);
        }
        else
        {
            _lobbyCanvasRefereces._dicomButtoninfo._Parent.SetActive(false);
        }

        if (AppManager.Instance.ProductHasModule(AppModule.Ultrasound))
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/Ultrasound.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._ultrasoundButtoninfo._ButtonImage.sprite = handle.Result;
            }));
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._ultrasoundButtoninfo._Header;
            translated._TextId = "MM0418";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._ultrasoundButtoninfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
            if (AppManager.Instance._SelectedLicenseSettings._AvailableModules.Contains(AppModule.Ultrasound))
            {
                _lobbyCanvasRefereces._ultrasoundButtoninfo._Button.onClick.AddListener(() =>
                {
                    LobbyManager.Instance.OpenUltrasound();
                });

                if (!AppManager.Instance._IsPhone)
                {
                    yield return (CreateRawImage(_lobbyCanvasRefereces._ultrasoundButtoninfo));
                }



            }
            else
            {
                _lobbyCanvasRefereces._ultrasoundButtoninfo._Button.interactable = false;
            }

            _lobbyCanvasRefereces._ultrasoundButtoninfo._Button.interactable = false;
            _lobbyCanvasRefereces._ultrasoundButtoninfo._Parent.gameObject.SetActive(true);
        }
        else
        {
            _lobbyCanvasRefereces._ultrasoundButtoninfo._Parent.gameObject.SetActive(false);
        }

        // The phone layout uses the full-size quiz button with Quiz.png, and other platforms use
        // the half-size one with QuizHalf.png. Both share _QuizParent, and SetCurrentQuizButton
        // handles the text and listener.
        if (AppManager.Instance.ProductHasModule(AppModule.Quiz))
        {
            if (AppManager.Instance._IsPhone)
            {
                yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/Quiz.png",(handle) =>
                {
                    _spriteHandles.Add(handle);
                    _lobbyCanvasRefereces._quizButtoninfo._ButtonImage.sprite = handle.Result;
                }));
                yield return SetCurrentQuizButton(_lobbyCanvasRefereces._quizButtoninfo);
            }
            else
            {
                yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/QuizHalf.png",(handle) =>
                {
                    _spriteHandles.Add(handle);
                    _lobbyCanvasRefereces._quizButtoninfoHalf._ButtonImage.sprite = handle.Result;
                }));
                yield return SetCurrentQuizButton(_lobbyCanvasRefereces._quizButtoninfoHalf);
            }

            _lobbyCanvasRefereces._quizButtoninfo._Button.interactable = false;
            _lobbyCanvasRefereces._quizButtoninfoHalf._Button.interactable = false;
            _lobbyCanvasRefereces._QuizParent.SetActive(true);
        }
        else
        {
            _lobbyCanvasRefereces._QuizParent.SetActive(false);
        }


        // ExamVerse is built only off phone, and whether it is enabled depends on _HasExamverse,
        // not the license module list. With no else branch, the phone layout leaves its parent in
        // whatever state the prefab has.
        if (!AppManager.Instance._IsPhone)
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/ExamVerse.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._examVerseButtoninfoHalf._ButtonImage.sprite = handle.Result;
            }));
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._examVerseButtoninfoHalf._Header;
            translated._TextId = "MM0472";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._examVerseButtoninfoHalf._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
            if (AppManager.Instance._HasExamverse)
            {
                if (!AppManager.Instance._IsPhone)
                {
                    yield return (CreateRawImage(_lobbyCanvasRefereces._examVerseButtoninfoHalf));
                }

                _lobbyCanvasRefereces._examVerseButtoninfoHalf._Button.onClick.AddListener(() =>
                {
                    // The analytics entry is recorded before the ExamVerse scene is opened.
                    AnalyticsManager.RegisterEntry("ExamVerse");
                    LobbyManager.Instance.OpenExamVerse();
                });
            }
            else
            {
                _lobbyCanvasRefereces._examVerseButtoninfoHalf._Button.interactable = false;
            }

            _lobbyCanvasRefereces._examVerseButtoninfoHalf._Button.interactable = false;
            _lobbyCanvasRefereces._examVerseButtoninfoHalf._Parent.SetActive(true);
        }

        // Medverse is tied to the Anatomy module rather than a module of its own, and it is
        // skipped on web builds.
        if (AppManager.Instance.ProductHasModule(AppModule.Anatomy) && !AppManager.Instance._IsWeb)
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/Medverse.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._medverseButtoninfo._ButtonImage.sprite = handle.Result;
            }));
            
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._medverseButtoninfo._Header;
            translated._TextId = "MM0430";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._medverseButtoninfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);

            if (AppManager.Instance._SelectedLicenseSettings._AvailableModules.Contains(AppModule.Anatomy))
            {
                // global:: names the NetworkUIManager type, as opposed to this class's property of
                // the same name; the global singleton is cached only the first time.
                if (NetworkUIManager == null)
                {
                    NetworkUIManager = global::NetworkUIManager.Instance;
                }

                _lobbyCanvasRefereces._medverseButtoninfo._Button.onClick.AddListener(() =>
                {
                    _lobbyCanvasRefereces._networkUIPanel.SetPanelActive(true, false);
                });

                if (!AppManager.Instance._IsPhone)
                {
                    yield return (CreateRawImage(_lobbyCanvasRefereces._medverseButtoninfo));
                }

                // The network manager is given this canvas's network panel and info panel in an
                // object array, and its initialization is awaited before the asset management
                // block runs.
                yield return (NetworkUIManager.InitializeFeatureLobby(null,null,null,null, new object[]{_lobbyCanvasRefereces._networkUIPanel, _lobbyCanvasRefereces._networkInfoPanel}));
            }
            else
            {
                _lobbyCanvasRefereces._medverseButtoninfo._Button.interactable = false;
            }

            _lobbyCanvasRefereces._medverseButtoninfo._Button.interactable = false;
            _lobbyCanvasRefereces._medverseButtoninfo._Parent.SetActive(true);
        }
        else
        {
            _lobbyCanvasRefereces._medverseButtoninfo._Parent.SetActive(false);
        }

        // Asset management needs the product module and a build that is neither web nor phone, and
        // whether the button is enabled depends on _HasAssetManagement.
        if (AppManager.Instance.ProductHasModule(AppModule.AssetManagement) && !AppManager.Instance._IsWeb && !AppManager.Instance._IsPhone)
        {
            yield return (LoadAddressablesRemote.LoadAsset<Sprite>("Assets/UI/LobbyUI/AssetManagement.png",(handle) =>
            {
                _spriteHandles.Add(handle);
                _lobbyCanvasRefereces._assetManagementButtoninfo._ButtonImage.sprite = handle.Result;
            }));
            var translated = new TranslatedText();
            translated._LabelText = _lobbyCanvasRefereces._assetManagementButtoninfo._Header;
            translated._TextId = "MM0459";
            Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
            _lobbyCanvasRefereces._assetManagementButtoninfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
            if (AppManager.Instance._HasAssetManagement)
            {
                if (!AppManager.Instance._IsPhone)
                {
                    yield return (CreateRawImage(_lobbyCanvasRefereces._assetManagementButtoninfo));
                }
                _lobbyCanvasRefereces._assetManagementButtoninfo._Button.onClick.AddListener(() =>
                {
                    AnalyticsManager.RegisterEntry("AssetsManagement");
                    // The analytics entry is recorded before the user assets panel opens.
                    _lobbyCanvasRefereces.userAssetsUIManager.SetPanelActive(true, false);
                });
            }
            else
            {
                _lobbyCanvasRefereces._assetManagementButtoninfo._Button.interactable = false;
            }

            _lobbyCanvasRefereces._assetManagementButtoninfo._Parent.SetActive(true);
        }
        else
        {
            // The parent is hidden only off phone, so the phone layout keeps the prefab's state
            // here.
            if (!AppManager.Instance._IsPhone)
            {
                _lobbyCanvasRefereces._assetManagementButtoninfo._Parent.SetActive(false);
            }
        }

        // Runs on every platform and polls once per frame with no timeout; if _Ready never becomes
        // true, InitializeFeature never completes.
        yield return new WaitUntil(() => { return AppManager.Instance._UserAssetsManager._Ready; });
        if (!AppManager.Instance._IsPhone)
        {
            // The panel is registered under "AssetManagement" before InitializeTheme runs;
            // DestroyFeature clears this list.
            AppManager.Instance._ThemeManager._ModulePanelsReferencies["AssetManagement"].Add(_lobbyCanvasRefereces.userAssetsUIManager);

            _lobbyCanvasRefereces.userAssetsUIManager.Initialize();
        }

        // The theme is applied only after all module buttons and panels have been set up.
        AppManager.Instance._ThemeManager.InitializeTheme();


        if (AppManager.Instance._IsVR)
        {
            // The VR keyboard is initialized last, and DestroyFeature tears it down.
            yield return KeyboardManager.instance.InitializeFeature();
        }
    }

    /// <summary>
    /// Fills the header for text id "MM0421" and, when Quiz is licensed, wires OpenQuiz and a hover
    /// overlay off phone; otherwise the button is set non-interactable. InitializeFeature passes it
    /// either the full or the half quiz button.
    /// </summary>
    public IEnumerator SetCurrentQuizButton(LobbyButtonInfo quizbuttonInfo)
    {
        var translated = new TranslatedText();
        translated._LabelText = quizbuttonInfo._Header;
        translated._TextId = "MM0421";
        Languages.LanguagesController.Instance._TextsToTranslate.Add(translated);
        quizbuttonInfo._Header.text = Languages.LanguagesController.Instance.ReturnTranslationofId(translated._TextId,Languages.LanguagesController.Instance._SelectedLanguage);
        if (AppManager.Instance._SelectedLicenseSettings._AvailableModules.Contains(AppModule.Quiz))
        {
            quizbuttonInfo._Button.onClick.AddListener(() =>
            {
                LobbyManager.Instance.OpenQuiz();
            });

            if (!AppManager.Instance._IsPhone)
            {
                yield return CreateRawImage(quizbuttonInfo);
            }
        }
        else
        {
            quizbuttonInfo._Button.interactable = false;
        }
    }

    /// <summary>
    /// Needs the shared mask and controller already loaded on the canvas references. Each call
    /// instantiates a new overlay and adds a new EventTrigger, so two calls for one button give it
    /// two overlays and two sets of triggers, and _AnimatorController ends up pointing at the last
    /// overlay.
    /// </summary>
    public IEnumerator CreateRawImage(LobbyButtonInfo buttoninfo)
    {
        var rawimageTest = GameObject.Instantiate(_lobbyCanvasRefereces._transitionImage);
        // Passing false keeps the template's local position, rotation and scale under the button
        // instead of preserving its world placement.
        rawimageTest.transform.SetParent(buttoninfo._Button.transform, false);
        rawimageTest.GetComponent<Animator>().runtimeAnimatorController =
            _lobbyCanvasRefereces._buttonAnimatorController;
        rawimageTest.GetComponent<RawImage>().texture = _lobbyCanvasRefereces._transitionImagetexture;
        // Storing the Animator here is what lets PointerEnter and PointerExit reach the overlay
        // later.
        buttoninfo._AnimatorController = rawimageTest.GetComponent<Animator>();
        var eventTrigger = buttoninfo.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();

        // The trigger sits on the LobbyButtonInfo's GameObject, so pointer events there drive the
        // overlay that lives under the button's transform.
        eventTrigger.AddPointerEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerEnter, () =>
        {
            PointerEnter(buttoninfo);
        });
        eventTrigger.AddPointerEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerExit, () =>
        {
            PointerExit(buttoninfo);
        });
        // The overlay is activated only after its Animator controller and texture have been set.
        rawimageTest.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Relies on _AnimatorController having been set by CreateRawImage, which happens only for
    /// buttons that were given an overlay.
    /// </summary>
    public void PointerExit(LobbyButtonInfo buttoninfo)
    {
        buttoninfo._AnimatorController.SetTrigger("Exit");
        buttoninfo._OutlineImage.enabled = false;
    }

    /// <summary>
    /// Mirrors PointerExit: it fires the "Hover" trigger and shows the outline instead of hiding
    /// it.
    /// </summary>
    public void PointerEnter(LobbyButtonInfo buttoninfo)
    {
        buttoninfo._AnimatorController.SetTrigger("Hover");
        buttoninfo._OutlineImage.enabled = true;
    }
}
