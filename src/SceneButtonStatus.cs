using LanteMex.Anatomy;
using UnityEngine;

/// <summary>
/// The buttons of one scene entry in the scenes panel, shown by where the scene is kept: local
/// delete and categories for a local file; upload for a local file not yet uploaded; remote
/// delete and share for an uploaded one (those three only with asset management). The entry
/// shows while the scene is kept anywhere.
/// </summary>
public class SceneButtonStatus
{
    private readonly GameObject _sceneButton;
    private readonly string _sceneName;
    private readonly GameObject _deleteLocalButton;
    private readonly GameObject _categoriesButton;
    private readonly GameObject _deleteRemoteButton;
    private readonly GameObject _uploadButton;
    private readonly GameObject _shareButton;
    private readonly bool _hasAssetManagement;

    public SceneButtonStatus(GameObject sceneButton, string sceneName, GameObject deleteLocalButton, GameObject categoriesButton,
        GameObject deleteRemoteButton, GameObject uploadButton, GameObject shareButton, bool hasAssetManagement)
    {
        _sceneButton = sceneButton;
        _sceneName = sceneName;
        _deleteLocalButton = deleteLocalButton;
        _categoriesButton = categoriesButton;
        _deleteRemoteButton = deleteRemoteButton;
        _uploadButton = uploadButton;
        _shareButton = shareButton;
        _hasAssetManagement = hasAssetManagement;
        SetStatus();
    }

    public SceneButtonStatus(GameObject sceneButton, string sceneName, GameObject deleteLocalButton, GameObject categoriesButton, bool hasAssetManagement)
        : this(sceneButton, sceneName, deleteLocalButton, categoriesButton, null, null, null, hasAssetManagement)
    {
    }

    public void SetStatus()
    {
        bool isLocal = WorkSpaceSceneManager.Instance.IsLocal(_sceneName);
        bool isRemote = _hasAssetManagement && WorkSpaceSceneManager.Instance.IsRemote(_sceneName);

        SetActive(_deleteLocalButton, isLocal);
        SetActive(_categoriesButton, isLocal);
        SetActive(_uploadButton, isLocal && !isRemote);
        SetActive(_deleteRemoteButton, isRemote);
        SetActive(_shareButton, isRemote);
        SetActive(_sceneButton, isLocal || isRemote);
    }

    private static void SetActive(GameObject button, bool value)
    {
        // A destroyed entry (Unity's == null) or a button made only with asset management stays as it is.
        if (button != null)
        {
            button.SetActive(value);
        }
    }
}
