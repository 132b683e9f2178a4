using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading screen, on its own canvas (AppManager creates it from the product's prefab). It is
/// either open or closed: opening an open screen only updates its texts, and closing a closed one
/// does nothing. _OnLoadingStarted and _OnLoadingFinished fire when the state changes.
/// </summary>
public class LoadingUIManager : MonoBehaviour
{
    public static LoadingUIManager Instance { get; private set; }

    public Action _OnLoadingStarted;
    public Action _OnLoadingFinished;

    public GameObject _LoadingPanel;
    public Text _TitleText;
    public Text _MessageText;
    public Text _PercentText;
    public Image _ProgressBar;
    public Text _ProgressDescriptionText;
    public Text _TotalProgressText;

    private bool _isOpen;

    private void Awake()
    {
        // The first instance wins, as with the other singletons.
        if (Instance == null)
        {
            Instance = this;
        }
        ShowPanel(false);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Opens the screen with the given title and message. The progress texts stay as they are:
    /// callers set and clear them. informMaster is taken for the callers; nothing in this build
    /// listens for it.
    /// </summary>
    public void OpenLoadingScreen(bool informMaster = false, string title = "", string message = "")
    {
        SetText(_TitleText, title);
        SetText(_MessageText, message);
        EnableLoadingScreen(true);
    }

    public void CloseLoadingScreen()
    {
        EnableLoadingScreen(false);
    }

    /// <summary>
    /// Shows or hides the screen as it is, keeping its texts and progress.
    /// </summary>
    public void EnableLoadingScreen(bool status = true)
    {
        ShowPanel(status);
        if (status == _isOpen)
        {
            return;
        }
        _isOpen = status;
        if (status)
        {
            _OnLoadingStarted?.Invoke();
        }
        else
        {
            _OnLoadingFinished?.Invoke();
        }
    }

    /// <summary>
    /// percent runs from 0 to 1, e.g. 0.25 shows "25%".
    /// </summary>
    public void LoadingPercent(float percent)
    {
        percent = Mathf.Clamp01(percent);
        if (_ProgressBar != null)
        {
            _ProgressBar.fillAmount = percent;
        }
        SetText(_PercentText, Mathf.RoundToInt(percent * 100f) + "%");
    }

    public void SetProgressDescription(string description)
    {
        SetText(_ProgressDescriptionText, description);
    }

    public void SetTotalProgress(string progress)
    {
        SetText(_TotalProgressText, progress);
    }

    private void ShowPanel(bool status)
    {
        // Without a panel assigned, the whole canvas is shown or hidden.
        if (_LoadingPanel != null)
        {
            _LoadingPanel.SetActive(status);
        }
        else if (GetComponent<Canvas>() != null)
        {
            GetComponent<Canvas>().enabled = status;
        }
    }

    private static void SetText(Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
