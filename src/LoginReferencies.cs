/*
 * Holds the login screen's scene references, assigned in the Inspector. Each Rect field marks
 * where LoginUIManager creates a widget, with the rect's parent used as the container. Most paired
 * fields are filled at runtime with the created object, and the manager's handlers read them from
 * there.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoginReferencies : MonoBehaviour{

    [Header("Header Items")]
    public GameObject _LoginInputField;
    public RectTransform _LanguageToggleRect;
    public Toggle _LanguageToggle;
    public RectTransform _AccountButtonRect;
    public Button _AccountButton;

    public RectTransform _GlobalDropdownRect;
    public GameObject _GlobalParent;

    [Header("Body Items")]
    public GameObject _LoginHolderButtons;
    /// <summary>
    /// The double-underscore rect names are the ones LoginUIManager reads, so they must be kept as
    /// they stand.
    /// </summary>
    public RectTransform __UserNameInputFieldRect;
    public GameObject _UserNameInputField;
    public RectTransform __PasswordInputFieldRect;
    public GameObject _PasswordInputField;
    public RectTransform __LicenseInputFieldRect;
    public GameObject _LicenselInputField;
    public RectTransform _LoginButtonRect;
    public GameObject _Loginbutton;
    public RectTransform _GuestButtonRect;
    public Button _GuestButton;
    public RectTransform _VersionTextRect;
    public Text _VersionText;

    [Header("Footer Items")]
    public RectTransform _CopywriteTextRect;
    public Text _CopywriteText;
    public RectTransform _WarningTextRect;
    public Text _WarningText;

    [Header("Misc")]
    public Image _AnimationImage;
    public Image _DefaultImage;
    public GameObject _LoginHolder;

    [Header("AutoLogin")]
    public GameObject _AutoLoginGameObject;
    public Text _AutoLoginText;
    public Text _TimerText;
    public Button _CancelButton;
    public Text _CancelButtonLabel;
    public Image _CancelIcon;

    /// <summary>
    /// Labels for the server dropdown. Their order sets the index passed to SelectServerByIndex, so
    /// index 0 is the first label.
    /// </summary>
    public List<string> _GlobalData = new List<string> { "Global", "简体中文" };

}
