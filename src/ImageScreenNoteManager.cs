using System.Collections;
using System.Collections.Generic;
using System.IO;
using LanteMex;
using SimpleFileBrowser;
using UnityEngine;

/// <summary>
/// The pictures of the screen notes: picking an image file for a note, the full-screen view of a
/// note's picture, and the pictures a loaded scene carries (by image name).
/// </summary>
public class ImageScreenNoteManager
{
    public GameObject _fileBrowserParent;
    /// <summary>
    /// PNG bytes by image name, filled by WorkSpaceSceneManager when a scene loads; notes read
    /// their picture from here.
    /// </summary>
    public Dictionary<string, byte[]> _SceneLoadedImagesDict = new Dictionary<string, byte[]>();

    private ImageToolFullScreenPanel _imageToolFullScreenPanel;
    /// <summary>
    /// The note whose picture the full-screen view shows.
    /// </summary>
    private ScreenNote _screenNote;
    private readonly List<GameObject> _createdItems = new List<GameObject>();

    /// <summary>
    /// Builds the full-screen view's title and close button and hides the file browser.
    /// </summary>
    public IEnumerator Initialize(GameObject fileBrowserParent, ImageToolFullScreenPanel imageToolFullScreenPanel)
    {
        _fileBrowserParent = fileBrowserParent;
        _imageToolFullScreenPanel = imageToolFullScreenPanel;
        _fileBrowserParent.SetActive(false);

        _createdItems.Add(AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _imageToolFullScreenPanel._ImageToolHeaderRect.parent,
            AppManager.Instance._UIData._HeaderTextSettings, _imageToolFullScreenPanel._ImageToolHeaderRect, "",
            (DescriptionTextInfo descriptionTextInfo) =>
            {
                _imageToolFullScreenPanel._ImageFullScreenHeader = descriptionTextInfo._LabelText;
                descriptionTextInfo._LabelText.alignment = TextAnchor.MiddleCenter;
                _imageToolFullScreenPanel._ColoredElements.Add(descriptionTextInfo);
            }));

        _createdItems.Add(AppUIManager.Instance.CreateMenuButton(AppManager.Instance._UIData._MenuButtonPrefab, _imageToolFullScreenPanel._ExitButtonRect.parent, "I0120", "", ItemStatus.Active,
            () => _imageToolFullScreenPanel.SetPanelActive(false),
            _imageToolFullScreenPanel._ExitButtonRect,
            (MenuButtonInfo menuButtonInfo) => _imageToolFullScreenPanel._ColoredElements.Add(menuButtonInfo)));
        yield return null;
    }

    public void Destroy()
    {
        _imageToolFullScreenPanel.SetPanelActive(false);
        _imageToolFullScreenPanel._ColoredElements.Clear();
        foreach (GameObject item in _createdItems)
        {
            Object.Destroy(item);
        }
        _createdItems.Clear();
        _SceneLoadedImagesDict.Clear();
        _screenNote = null;
    }

    /// <summary>
    /// Lets the user pick a PNG or JPG; the picture goes into the note, named by its file name.
    /// Either way the file browser is hidden again.
    /// </summary>
    public void OpenFileBrowser(ScreenNote screenNote)
    {
        FileBrowser.SetFilters(false, new FileBrowser.Filter("Images", ".png", ".jpg", ".jpeg"));
        FileBrowser.SetDefaultFilter(".png");
        FileBrowser.ShowLoadDialog(paths =>
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(paths[0]));
            screenNote._ScreenNoteImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            screenNote._ScreenNoteImageName = Path.GetFileName(paths[0]);
            screenNote._ImagePath = paths[0];
            screenNote._isImageAddedOnTheScreenNote = true;
            screenNote.OpenImage(true);
            SetScreenNoteOnSceneCreated(screenNote);
            _fileBrowserParent.SetActive(false);
        },
        () => _fileBrowserParent.SetActive(false));
    }

    public void SetScreenNoteOnSceneCreated(ScreenNote screenNote)
    {
        _screenNote = screenNote;
    }

    /// <summary>
    /// Shows the current note's picture full screen, titled with its image name.
    /// </summary>
    public void OpenImageToolFullScreen()
    {
        _imageToolFullScreenPanel.SetPanelActive(true);
        _imageToolFullScreenPanel._ImageHolder.SetActive(true);
        _imageToolFullScreenPanel._VideoHolder.SetActive(false);
        _imageToolFullScreenPanel._ImageToDisplay.sprite = _screenNote._ScreenNoteImage.sprite;
        _imageToolFullScreenPanel._ImageFullScreenHeader.text = _screenNote._ScreenNoteImageName;
        _imageToolFullScreenPanel.transform.SetAsLastSibling();
    }
}
