/*
 * Drives one on-screen note window with text, colour choice, minimize, close, an optional image
 * and a leader line from the window to a point in the 3D scene. Awake caches the CanvasGroup and
 * input field, and Initialize must then run before anything else, because it sets the canvas,
 * camera, colour table, colour buttons and every UI listener the other methods rely on. While the
 * note is attached, Update re-projects the target every frame: outside VR it moves a UI line end
 * to the target's screen point, and in VR it drives a world LineRenderer to an end sphere.
 * GetScreenNoteData and SetScreenNoteData turn the window into ScreenNoteData and back,
 * reattaching through the injected GetAttachmentTransform lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.XR.Interaction.Toolkit;
using LanteMex;
using LanteMex.Anatomy;

/// <summary>
/// Awake reads this CanvasGroup for fading, so the attribute makes Unity add one when it is
/// missing.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ScreenNote : MonoBehaviour
{
    /// <summary>
    /// Height the window is set to in OpenImage once an image has been added; the width is kept.
    /// </summary>
    [SerializeField] private float _screenNoteAdjustSize = 300;
    /// <summary>
    /// These minimums are passed to the WindowScaler and copied into _widthLimit and _heightLimit.
    /// </summary>
    private const float MIN_WIDTH = 200f;
    private const float MIN_HEIGHT = 65f;
    private RectTransform _canvasRect;
    private Camera _camera;
    [Header("Controls")]
    [SerializeField] private Text _title;
    [SerializeField] private Toggle _colorToggle;
    [SerializeField] private Toggle _minimizeToggle;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Toggle _addImageToggle;

    [SerializeField] private WindowDragger _windowDragger;

    [Header("Prefabs")]
    [SerializeField] private GameObject _colorButtonPrefab;

    [Header("Main Panel")]
    [SerializeField] private Image _inputFieldImage;

    [SerializeField] private GameObject _colorsPanel;
    [SerializeField] private GameObject _linePanel;
    [SerializeField] private GameObject _bodyPanel;
    [SerializeField] private GameObject _scalePanel;

    [Header("Image Tool")]
    [SerializeField] private Image _ImagePlaceHolder;
    [SerializeField] private RectTransform _AddScreenNoteImageRect;
    public Image _ScreenNoteImage;
    /// <summary>
    /// Remembers whether the image placeholder was showing when the note was minimized, so
    /// restoring re-shows it only in that case.
    /// </summary>
    private bool _CheckIfImageWasActive=false;
    [SerializeField]public string _ScreenNoteImageName;
    [SerializeField] public string _ImagePath;
    [SerializeField] public bool _isImageAddedOnTheScreenNote;
    /// <summary>
    /// Seconds taken by the CanvasGroup alpha fade that FadeIn runs.
    /// </summary>
    private float fadeDuration = 0.2f;
    [Header("Line")]
    [SerializeField] private ScreenNoteLinePanel _screenNoteLinePanel;
    [SerializeField] private UILineRenderer _uiLineRenderer;
    [SerializeField] private RectTransform _linePointRect;
    [SerializeField] private Image _linePointImage;
    [SerializeField] private LineRenderer _LineRenderer;
    [SerializeField] private Transform LineEndSphere;

    /// <summary>
    /// Size from before minimizing, which restoring puts back; Initialize first fills it from the
    /// window's starting size.
    /// </summary>
    private Vector2 _size;

    private RectTransform _rectTransform;
    private bool _isAttached;
    private Transform _attachedTrasform;
    private string _attachedId;
    /// <summary>
    /// Index into _colors of the last colour picked; it is saved in ScreenNoteData and replayed
    /// through the matching button on load.
    /// </summary>
    private byte _colorIndex;
    private ModelModes _noteModelMode = ModelModes.None;

    private NotesInputField _notesInputField;

    private Color[] _colors;
    private string[] _colorsHex;
    private List<Button> _colorButtons;

    private Action<ScreenNote> onNoteClosed;
    private Action<ScreenNote,ModelModes> onAttachTransform;
    private Action<ScreenNote,ModelModes> onDettachTransform;

    /// <summary>
    /// Injected lookups: GetAttachmentData maps a transform to part id, transform and mode, where
    /// null means it cannot be attached; GetAttachmentTransform maps a saved id and mode back to a
    /// transform.
    /// </summary>
    public Func<Transform, ScreenNoteAttachmentData> GetAttachmentData;
    public Func<string, ModelModes, Transform> GetAttachmentTransform;

    public CanvasGroup uiCanvasGroup;

    private float _widthLimit;
    private float _heightLimit;

    /// <summary>
    /// Four anchors around the window; SetLinerendererInitialPosition starts the leader line at
    /// whichever one is nearest the line end point.
    /// </summary>
    public RectTransform _LineRendererPos1;
    public RectTransform _LineRendererPos2;
    public RectTransform _LineRendererPos3;
    public RectTransform _LineRendererPos4;
    public RectTransform _StartPoint;

    public string _AttachedId => _attachedId;

    /// <summary>
    /// Runs before Initialize; both Initialize and OnDestroy use _notesInputField, so
    /// _inputFieldImage must carry a NotesInputField.
    /// </summary>
    public void Awake()
    {
        uiCanvasGroup = GetComponent<CanvasGroup>();

        _notesInputField = _inputFieldImage.GetComponent<NotesInputField>();
    }
    /// <summary>
    /// Removes the size-change callback registered in Initialize, so the input field stops calling
    /// into this destroyed note.
    /// </summary>
    private void OnDestroy()
    {
        _notesInputField.RemoveOnRectTransformDimensionsChangeAction(SetLinerendererInitialPositionDelayed);
    }

    /// <summary>
    /// Parses RRGGBB or RRGGBBAA strings, with every '#' removed, into Colors, and alpha defaults
    /// to 255. For example, "#FF8000" gives r=255, g=128, b=0, which becomes Color(1, 0.502, 0, 1).
    /// Fewer than six digits makes Substring throw, and non-hex digits make byte.Parse throw.
    /// </summary>
    public void ConvertHexToColors(string[] colorsHex)
    {
        _colors = new Color[colorsHex.Length];
        for (int i = 0; i < colorsHex.Length; i++)
        {
            string hex = colorsHex[i].Replace("#", "");
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            byte a = 255;
            // Alpha is read only at an exact length of 8; any other length of six or more stays
            // opaque.
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            }

            _colors[i] = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }
    }

    /// <summary>
    /// Call once after instantiation, before attaching, loading data or showing the note. It builds
    /// the colour table and one button per colour, registers all UI listeners, and paints the line
    /// and body with the first colour, so colors needs at least one entry. A second call would
    /// register the listeners and colour buttons again.
    /// </summary>
    public void Initialize(
        RectTransform canvasRect,
        Camera camera,
        string[] colors,
        Func<Transform,ScreenNoteAttachmentData> GetAttachmentData,
        Func<string,ModelModes,Transform> GetAttachmentTransform,
        Action<ScreenNote> onNoteClosed=null,
        Action<ScreenNote,ModelModes> onAttachTransform=null,
        Action<ScreenNote,ModelModes> onDettachTransform=null)
    {
        _canvasRect = canvasRect;
        _camera = camera;
        _colorsHex = colors;
        _colorButtons = new List<Button>();
        this.onNoteClosed = onNoteClosed;
        this.onAttachTransform = onAttachTransform;
        this.onDettachTransform = onDettachTransform;

        this.GetAttachmentData = GetAttachmentData;
        this.GetAttachmentTransform = GetAttachmentTransform;

        ConvertHexToColors(colors);

        _noteModelMode = ModelModes.None;

        // Outside VR the window can be dragged, and each drag re-picks the nearest line anchor.
        if (!AppManager.Instance._IsVR)
        {
            _windowDragger.Initialize(_canvasRect, GetComponent<RectTransform>());
            _windowDragger._OnDragAction = SetLinerendererInitialPosition;
        }


        _scalePanel.GetComponent<WindowScaler>().Initialize(_canvasRect, GetComponent<RectTransform>(), MIN_WIDTH, MIN_HEIGHT);



        _isAttached = false;
        _colorsPanel.SetActive(false);
        _rectTransform = GetComponent<RectTransform>();
        // Set here because Update, minimize and GetScreenNoteData all read _rectTransform.
        _size = _rectTransform.sizeDelta;

        _linePointImage.color = _colors[0];
        _linePanel.GetComponent<Image>().color = _colors[0];
        _uiLineRenderer.color = _colors[0];
        _inputFieldImage.color = _colors[0];

        _screenNoteLinePanel.Initialize(this, _canvasRect, _camera);

        ///     COLOR BUTTONS       ///
        _title.text = "Note";
        _attachedId = "";

        _widthLimit = MIN_WIDTH;
        _heightLimit = MIN_HEIGHT;

        // Colour and index are copied into locals so each lambda keeps its own values instead of
        // the shared loop variable's final value.
        for (byte i = 0; i < _colors.Length; i++)
        {
            GameObject colorButton = Instantiate(_colorButtonPrefab);
            colorButton.transform.SetParent(_colorsPanel.transform, false);
            colorButton.SetActive(true);
            colorButton.GetComponent<Image>().color = _colors[i];
            Button b = colorButton.GetComponent<Button>();
            _colorButtons.Add(b);

            Color temp = _colors[i];
            byte index = i;
            b.onClick.AddListener
            (
                () =>
                {
                    _linePointImage.color = temp;
                    _linePanel.GetComponent<Image>().color = temp;
                    _uiLineRenderer.color = temp;
                    _inputFieldImage.color = temp;
                    _ImagePlaceHolder.color = temp;
                    _colorIndex = index;
                }
            );
        }


        _colorToggle.onValueChanged.AddListener
        (
            (bool status) =>
            {
                _colorsPanel.SetActive(status);
            }
        );

        // Minimizing keeps the width, drops the height to 20, and hides the image and text body.
        // Restoring reapplies the saved size and re-shows the image only if it was visible before.
        // The anchor is re-picked at the end of the frame, after the new size has been laid out.
        _minimizeToggle.onValueChanged.AddListener
        (
            (bool status) =>
            {
                SetLinerendererInitialPositionDelayed();
                if (status)
                {
                    _size = _rectTransform.sizeDelta;
                    _rectTransform.sizeDelta = new Vector2(_size.x, 20);
                    _CheckIfImageWasActive = _ImagePlaceHolder.gameObject.activeSelf;
                    _ImagePlaceHolder.gameObject.SetActive(!status);
                }
                else
                {
                    _rectTransform.sizeDelta = _size;
                    if (_CheckIfImageWasActive) 
                    { 
                        _ImagePlaceHolder.gameObject.SetActive(!status);
                        _CheckIfImageWasActive = false;
                    }
                }
                _inputFieldImage.gameObject.SetActive(!status);
            }
        );

        _closeButton.onClick.AddListener
        (
            () =>
            {
                CloseNote();
            }
        );

        // On each text change, the fitter relayouts vertically at once so the anchor is re-picked
        // against the new height.
        _contentSizeFitter = _inputFieldImage.GetComponent<ContentSizeFitter>();
        _notesInputField.onValueChanged.AddListener
        (
            (string text) =>
            {
                _contentSizeFitter.SetLayoutVertical();
                SetLinerendererInitialPosition();
            }
        );
        // Size changes of the input field re-pick the anchor at frame end; OnDestroy removes this
        // callback.
        _notesInputField.AddOnRectTransformDimensionsChangeAction(SetLinerendererInitialPositionDelayed);

        // The image tool is set up only on desktop or tablet; elsewhere _ScreenNoteImage stays
        // unset.
        if (AppManager.Instance._IsDesktop || AppManager.Instance._IsTablet)
        {
            InitializeImageTool();
        }
    }


    void SetLinerendererInitialPositionDelayed()
    {
        LanteMex.Scheduling.Coroutines.CoroutineInvoker.Instance.StartCoroutine(SetLinerendererInitialPositionEnumerator());
    }

    /// <summary>
    /// Waits for the end of the frame so that sizes changed this frame are already laid out before
    /// the anchor distances are measured.
    /// </summary>
    IEnumerator SetLinerendererInitialPositionEnumerator()
    {
        yield return new WaitForEndOfFrame();
        SetLinerendererInitialPosition();
    }

    /// <summary>
    /// Desktop and tablet path: moves the end marker to a screen position and copies its local
    /// position into the UI line's second point. SetVerticesDirty makes the UILineRenderer rebuild
    /// its mesh. Does nothing in VR.
    /// </summary>
    public void SetLinePosition(Vector2 position)
    {
        if (!AppManager.Instance._IsVR)
        {
            _linePointRect.position = position;
            _uiLineRenderer.Points[1] = _linePointRect.localPosition;
            _uiLineRenderer.SetVerticesDirty();
        }

    }
    Dictionary<Transform, float> linerendererposdict = new();
    /// <summary>
    /// Measures each anchor's distance to the line end point and picks the nearest one; for
    /// example, distances 120, 40, 75 and 300 choose _LineRendererPos2. The line's first point
    /// takes that anchor's local position, and _StartPoint and _linePanel are reparented under it,
    /// keeping their local values.
    /// </summary>
    public void SetLinerendererInitialPosition()
    {
        // Cleared on every call because Add throws for a key that is already present.
        linerendererposdict.Clear();

        float distance1 = Vector2.Distance(_LineRendererPos1.position, _linePointRect.position);
        linerendererposdict.Add(_LineRendererPos1, distance1);

        float distance2 = Vector2.Distance(_LineRendererPos2.position, _linePointRect.position);
        linerendererposdict.Add(_LineRendererPos2, distance2);

        float distance3 = Vector2.Distance(_LineRendererPos3.position, _linePointRect.position);
        linerendererposdict.Add(_LineRendererPos3, distance3);

        float distance4 = Vector2.Distance(_LineRendererPos4.position, _linePointRect.position);
        linerendererposdict.Add(_LineRendererPos4, distance4);

        KeyValuePair<Transform, float> shortest = linerendererposdict.OrderBy(s => s.Value).First();
        _uiLineRenderer.Points[0].x = shortest.Key.localPosition.x;
        _uiLineRenderer.Points[0].y = shortest.Key.localPosition.y;

        _StartPoint.SetParent(shortest.Key,false);
        _linePanel.transform.SetParent(shortest.Key,false);

    }

    /// <summary>
    /// VR path: when a new controller or target is given, the end sphere is reparented to it with
    /// zero local rotation. If the note is unattached, the sphere is placed 0.5 units along local
    /// z; otherwise it keeps its world position. The LineRenderer then spans from its own position
    /// to the sphere, and with null it only refreshes those two points.
    /// </summary>
    public void SetLinePosition(Transform Controller = null)
    {
        if (Controller && LineEndSphere.parent != Controller)
        {
            LineEndSphere.SetParent(Controller);
            LineEndSphere.localRotation = Quaternion.identity;
            if (!_isAttached)
                LineEndSphere.localPosition = new Vector3(0,0,0.5f);
        }
        _LineRenderer.SetPosition(0, _LineRenderer.transform.position);
        _LineRenderer.SetPosition(1, LineEndSphere.position);
    }

    /// <summary>
    /// Collapses the leader line onto the window. Outside VR, the end marker moves to the line
    /// panel and both UI points coincide. In VR, the sphere returns under the LineRenderer and both
    /// world points sit at the line panel.
    /// </summary>
    public void ResetLinePosition()
    {
        if (!AppManager.Instance._IsVR)
        {
            _linePointRect.position = _linePanel.GetComponent<RectTransform>().position;
            _uiLineRenderer.Points[1] = _uiLineRenderer.Points[0];
            _uiLineRenderer.SetVerticesDirty();
        }

        if (AppManager.Instance._IsVR)
        {
            LineEndSphere.SetParent(_LineRenderer.transform);
            LineEndSphere.localPosition = Vector3.zero;
            _LineRenderer.SetPosition(0, _linePanel.transform.position);
            _LineRenderer.SetPosition(1, _linePanel.transform.position);
        }
    }

    /// <summary>
    /// This is called by screennotemanager after the note is instantiated
    /// </summary>
    /// <param name="transform"></param>
    public void AttachTransform(Transform transform)
    {
        ScreenNoteAttachmentData data = GetAttachmentData?.Invoke(transform);
        if (data != null)
        {
            _noteModelMode = data._Mode;
            AttachTransformAndId(data._PartId, data._Transform, _hitpos);
            Tester.Log("PART ID " + data._PartId, data._Transform);
            onAttachTransform?.Invoke(this,_noteModelMode);
        }
        else
        {
            DetachTransform();
        }
    }
    Vector3 _hitpos;
    /// <summary>
    /// This is called when the note was instantiated in the scene
    /// </summary>
    /// <param name="id"></param>
    /// <param name="transform"></param>
    void AttachTransformAndId(string id, Transform transform,Vector3 hitpos)
    {
        _isAttached = true;
        _attachedTrasform = transform;
        _attachedId = id;
        _title.text = Languages.LanguagesController.Instance.ReturnTranslationofId(id);

        // window drag
        if (!AppManager.Instance._IsVR)
        {
            SetLinePosition(RectTransformUtility.WorldToScreenPoint(_camera, _notesFromTools?hitpos:transform.position));
        }

        if (AppManager.Instance._IsVR)
        {
            SetLinePosition((Vector2)_attachedTrasform.position);
        }
    }

    /// <summary>
    /// This function is called during startup to check if the transform or id is null
    /// </summary>
    public void AttachTransformToId()
    {
        // Used when restoring: looks up a transform for the saved id and mode, and if none is
        // found the whole note GameObject is deactivated rather than shown unattached.
        Transform transform = GetAttachmentTransform?.Invoke(_attachedId,_noteModelMode);

        if (transform != null)
        {
            Tester.Log("ATTACHED IT SHOULD BE", gameObject);
            AttachTransform(transform);
        }
        else
        {
            Tester.Log("NO WHERE TO ATTAATCH", gameObject);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// onDettachTransform runs before anything is cleared, so the listener still sees the current
    /// mode. Target, id, title and hit point are then reset; passing false leaves the line where it
    /// is.
    /// </summary>
    public void DetachTransform(bool resetLinePosition=true)
    {
        onDettachTransform?.Invoke(this, _noteModelMode);
        _isAttached = false;
        _attachedTrasform = null;
        _attachedId = "";
        _title.text = "Note";
        _hitpos = Vector3.zero;


        if (resetLinePosition)
        {
            ResetLinePosition();
        }
    }

    /// <summary>
    /// Tests an unrotated box at the end sphere, using half its local scale as the half-extents.
    /// Returns the first collider that has a BonePartDemo, or null when nothing overlaps or no hit
    /// has one.
    /// </summary>
    public Transform CheckCollisions()
    {
        Collider[] hitColliders = Physics.OverlapBox(LineEndSphere.position,
            LineEndSphere.localScale / 2, Quaternion.identity);
        if (hitColliders.Length != 0)
        {
            for (int i = 0; i < hitColliders.Length; i++)
            {

                if (hitColliders[i].GetComponent<LanteMex.Anatomy.BonePartDemo>())
                {
                    return hitColliders[i].transform;
                }
            }
            return null;
        }
        else
        {
            return null;
        }
    }


    ///   Image Tool    ///

    public void InitializeImageTool()
    {
        // Turning the toggle on shows the shared file browser and opens it for this note. Turning
        // it off hides the browser, marks no image as added and hides the placeholder.
        _addImageToggle.onValueChanged.AddListener
            (
                (bool status) =>
                {
                    ScreenNoteManager.Instance._ImageScreenNoteManager._fileBrowserParent.SetActive(status);
                    if (status)
                    {
                        ScreenNoteManager.Instance._ImageScreenNoteManager.OpenFileBrowser(this);
                    }
                    else
                    {
                        _isImageAddedOnTheScreenNote = false;
                        OpenImage(status);
                    }

                }
            );
        // The callback makes the created image clickable, fits it inside its parent at a 1:1
        // ratio, stores its Image as _ScreenNoteImage and hooks up the full-screen click.
        AppUIManager.Instance.CreateImageItem(AppManager.Instance._UIData._ItemImagePrefab, _AddScreenNoteImageRect.parent, "", _AddScreenNoteImageRect, (ItemImageInfo itemimageInfo) =>
        {
            itemimageInfo._ItemImage.raycastTarget = true;
            itemimageInfo._ItemImage.type = Image.Type.Simple;
            itemimageInfo.gameObject.AddComponent<AspectRatioFitter>().aspectMode= AspectRatioFitter.AspectMode.FitInParent;
            itemimageInfo.gameObject.GetComponent<AspectRatioFitter>().aspectRatio=1;
            _ScreenNoteImage = itemimageInfo._ItemImage;
            AddImageListener(itemimageInfo);

        }, default);
    }

    /// <summary>
    /// Shows or hides the placeholder; when an image has been added, sets the height to
    /// _screenNoteAdjustSize while keeping the width, then re-picks the anchor after layout.
    /// </summary>
    public void OpenImage(bool status)
    {
        _ImagePlaceHolder.gameObject.SetActive(status);
        if (_isImageAddedOnTheScreenNote)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, _screenNoteAdjustSize);
        }
        SetLinerendererInitialPositionDelayed();
    }

    /// <summary>
    /// Adds an EventTrigger whose click entry registers this note with the image manager and opens
    /// the full-screen image tool.
    /// </summary>
    private void AddImageListener(ItemImageInfo itemImageInfo)
    {
        itemImageInfo.gameObject.AddComponent<EventTrigger>();
        var pointerdownentry = new EventTrigger.Entry();
        pointerdownentry.eventID = EventTriggerType.PointerClick;
        pointerdownentry.callback.AddListener((openimagetoolfullscreen) =>
        {
            ScreenNoteManager.Instance._ImageScreenNoteManager.SetScreenNoteOnSceneCreated(this);
            ScreenNoteManager.Instance._ImageScreenNoteManager.OpenImageToolFullScreen();
        });
        itemImageInfo.gameObject.GetComponent<EventTrigger>().triggers.Add(pointerdownentry);
    }

    /// <summary>
    /// Pairs the image name with PNG bytes encoded from the current sprite's texture. Any exception
    /// while encoding, including a missing image or sprite, returns null.
    /// </summary>
    public ImageNoteData SetScreenNoteImagePathOnScene(string sceneName)
    {
        byte[] bytes=null;
        try
        {
            bytes = this._ScreenNoteImage.sprite.texture.EncodeToPNG();
            return new ImageNoteData()
            {
                _ImageName = _ScreenNoteImageName,
                 _ImagePathArrayBytes = bytes
            };
        }
        catch
        {
            return null;
        }
        
    }

    /// <summary>
    /// Rebuilds a sprite from the image bytes cached under name, and LoadImage resizes the 100x100
    /// texture to fit them. On success it stores the name, sets the sprite, registers this note and
    /// shows the placeholder. Otherwise it hides the placeholder and returns null.
    /// </summary>
    Sprite GetScreenNoteImageOnScene(string name)
    {
        Sprite returnsprite = null;
        if (ScreenNoteManager.Instance._ImageScreenNoteManager._SceneLoadedImagesDict.ContainsKey(name) && name != "")
        {
            byte[] bytes = ScreenNoteManager.Instance._ImageScreenNoteManager._SceneLoadedImagesDict[name];
            Texture2D texture = new Texture2D(100, 100);
            texture.LoadImage(bytes);
            returnsprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2));
            _ScreenNoteImageName = name;
            _ScreenNoteImage.sprite = returnsprite;
            ScreenNoteManager.Instance._ImageScreenNoteManager.SetScreenNoteOnSceneCreated(this);
            _ImagePlaceHolder.gameObject.SetActive(true);
        }
        else
        {
            _ImagePlaceHolder.gameObject.SetActive(false);
        }
        return returnsprite;
    }

    bool isVisible;
    /// <summary>
    /// While attached, re-projects the target every frame. A tool note converts its stored local
    /// hit point to world space with TransformPoint; otherwise the target's origin is used. In VR
    /// the world line is re-pointed at the target, and a grabbed line panel refreshes it too.
    /// </summary>
    public void Update()
    {
        if (_isAttached)
        {
            if (_attachedTrasform != null)
            {

                // window drag
                if (!AppManager.Instance._IsVR)
                {
                    if (_notesFromTools)
                    {
                        SetLinePosition(RectTransformUtility.WorldToScreenPoint(_camera, _attachedTrasform.TransformPoint(_hitpos)));
                    }
                    else
                    {
                        SetLinePosition(RectTransformUtility.WorldToScreenPoint(_camera, _attachedTrasform.position));
                    }
                }
                if (AppManager.Instance._IsVR)
                {
                    SetLinePosition(_attachedTrasform);
                }
            }

            // A fade starts only when the target Renderer's visibility changes, not every frame.
            // The target must have a Renderer, or reading isVisible throws.
            if (_attachedTrasform != null && _attachedTrasform.GetComponent<Renderer>().isVisible != isVisible)
            {
                isVisible = _attachedTrasform.GetComponent<Renderer>().isVisible;
                FadeIn(isVisible);
            }

        }
        if (_screenNoteLinePanel._IsGrabed)
        {
            SetLinePosition();
        }
    }

    /// <summary>
    /// StopAllCoroutines cancels any fade still running on this component, so the new fade starts
    /// from the current alpha. Interactivity and raycast blocking switch only once the fade ends.
    /// </summary>
    void FadeIn(bool status)
    {
        StopAllCoroutines();
        StartCoroutine(FadeCanvasGroup(uiCanvasGroup, uiCanvasGroup.alpha, status ? 1 : 0, fadeDuration, canvasgroup =>
        {
            // Code to execute after fading completes
            canvasgroup.interactable = status; // Enable interaction
            canvasgroup.blocksRaycasts = status; // Allow UI interaction with the canvas group
        }));
    }
    /// <summary>
    /// Linear lerp over scaled time; for example, fading from 1 to 0 over 0.2 s gives alpha 0.5
    /// after 0.1 s. The final assignment sets the exact end value after the last frame.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup cg, float start, float end, float duration, Action<CanvasGroup> onComplete)
    {
        float startTime = Time.time;
        while (Time.time - startTime < duration)
        {
            cg.alpha = Mathf.Lerp(start, end, (Time.time - startTime) / duration);
            yield return null;
        }
        cg.alpha = end;
        onComplete?.Invoke(cg);

    }

    /// <summary>
    /// Closing is handed to onNoteClosed. Unity's overloaded null check then clears the drag
    /// callback only if the note is not yet destroyed.
    /// </summary>
    public void CloseNote()
    {
        onNoteClosed?.Invoke(this);
        
        if (this != null && !AppManager.Instance._IsVR)
        {
            _windowDragger._OnDragAction = null;
        }
    }

    /// <summary>
    /// Snapshot for saving; the mode written is the argument passed in, which defaults to None, not
    /// _noteModelMode.
    /// </summary>
    public ScreenNoteData GetScreenNoteData(string sceneName, ModelModes modelMode = ModelModes.None)
    {
       

        return new ScreenNoteData()
        {
            _LocalPosition = _rectTransform.localPosition,
            _SizeDelta = _rectTransform.sizeDelta,
            _Text = _notesInputField.text,
            _ColorIndex = _colorIndex,
            _PartId = _attachedId,
            _Mode = modelMode,
            _Hitpos=_hitpos,
            _NotesFromTools=_notesFromTools,
            _ImageName=_ScreenNoteImageName
        };
    }

    /// <summary>
    /// Restores a saved note after Initialize. Invoking the saved index's colour button repaints
    /// the line and body, and an index past the buttons throws. The hit point and tools flag are
    /// set before reattaching so AttachTransform uses them, and an empty part id leaves the note
    /// unattached.
    /// </summary>
    public void SetScreenNoteData(ScreenNoteData data)
    {

        Tester.Log("SETTDATANOTE", "white");
        Tester.Log("PARTIDIA " + data._PartId, "white");
        Tester.Log("PARTOMOF " + data._Mode, "white");

        _rectTransform.localPosition = data._LocalPosition;
        _rectTransform.sizeDelta = data._SizeDelta;
        _notesInputField.text = data._Text;
        _colorButtons[data._ColorIndex].onClick.Invoke();
        _noteModelMode = data._Mode;
        _notesFromTools = data._NotesFromTools;
        _hitpos = data._Hitpos;
        if (!string.IsNullOrEmpty(data._ImageName))
        {
            _ScreenNoteImage.sprite = GetScreenNoteImageOnScene(data._ImageName);
        }

        if (!string.IsNullOrEmpty(data._PartId))
        {
            _attachedId = data._PartId;
            AttachTransformToId();
        }

    }

    /// <summary>
    /// True when _hitpos is a tool hit point local to the target; when false, the line follows the
    /// target's origin.
    /// </summary>
    bool _notesFromTools;
    /// <summary>
    /// Call before AttachTransform so the attachment uses this hit point; the defaults make the
    /// line follow the origin.
    /// </summary>
    public void SetHitPointNote(Vector3 hitpos=default,bool notesfromtools=false)
    {
        _hitpos = hitpos;
        _notesFromTools = notesfromtools;
    }

    ContentSizeFitter _contentSizeFitter;
    
}

/// <summary>
/// Image name plus PNG bytes, produced by SetScreenNoteImagePathOnScene.
/// </summary>
[Serializable]
public class ImageNoteData
{
    public string _ImageName;
    public byte[] _ImagePathArrayBytes;
}
/// <summary>
/// Serializable snapshot written by GetScreenNoteData and read by SetScreenNoteData; _ColorIndex
/// indexes the note's colour list.
/// </summary>
[Serializable]
public class ScreenNoteData
{
    public Vector2 _LocalPosition;
    public Vector2 _SizeDelta;
    public string _Text;
    public byte _ColorIndex;
    public string _PartId;
    public ModelModes _Mode;
    public Vector3 _Hitpos;
    public bool _NotesFromTools;
    public string _ImageName;
}

/// <summary>
/// Result of GetAttachmentData: the part id, the transform to follow and its mode.
/// </summary>
public class ScreenNoteAttachmentData
{
    public string _PartId;
    public Transform _Transform;
    public ModelModes _Mode;
}
