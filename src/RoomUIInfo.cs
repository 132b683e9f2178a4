/*
 * Builds one remote room's entry: tints the background with the theme's normal button colour,
 * creates labels for title, host, module and client count, a password field and a join button, and
 * returns every created element in _RoomColoredElements. The password field and join button are
 * linked: each edit re-checks the password and sets whether the button can be pressed. info, both
 * anchors and _JoinRoom need to be set before UpdateInfo runs; calling it twice appends a second
 * set of elements to the same list.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Languages;
using System.Collections.Generic;
using LanteMex;

/// <summary>
/// Remote room UI instatiator
/// </summary>
public class RoomUIInfo : MonoBehaviour
{
    public List<UIInfoBase> UpdateInfo()
    {
        //Set colorable background
        _RoomBackground.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
        #region ROOM TITLE
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, TitleTextPosition.parent, info.RoomTitle, AppManager.Instance._UIData._HeaderTextSettings, TitleTextPosition, "", (infoValue =>
        {
            _RoomColoredElements.Add(infoValue);
        }));
        #endregion
        #region ROOM HOST
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, TitleTextPosition.parent, info.RoomHost, AppManager.Instance._UIData._HeaderTextSettings, TitleTextPosition, "", (infoValue =>
        {
            _RoomColoredElements.Add(infoValue);
        }));
        #endregion
        #region ROOM NAME
        // RoomModule holds the module as numeric text cast to AppModule, e.g. "2" shows the name
        // of the member whose value is 2, or "2" itself if none; non-numeric text throws
        // FormatException.
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, TitleTextPosition.parent, ((AppModule)int.Parse(info.RoomModule)).ToString(), AppManager.Instance._UIData._HeaderTextSettings, TitleTextPosition, "", (infoValue =>
        {
            _RoomColoredElements.Add(infoValue);
        }));
        #endregion
        #region ROOM CLIENTS
        // Shown as current over maximum, e.g. 3/8.
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, TitleTextPosition.parent, info.RoomClients + "/" + info.RoomMaxClients, AppManager.Instance._UIData._HeaderTextSettings, TitleTextPosition, "", (infoValue =>
        {
            _RoomColoredElements.Add(infoValue);
        }));
        #endregion
        #region ROOM PASSWORD

        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab,
        TitleTextPosition.parent, "Enter password", new UnityAction<string>((string textValue) =>
        {
            textValue.TrimEnd(AppManager.Instance._UIData._InvalidChars);
            // Every edit compares the field with the room password to decide whether the join
            // button can be pressed.
            _joinButton.interactable = CheckPass();

        }), TitleTextPosition, (infoValue =>
        {
            // Rooms without a password get a locked field, so their join button depends only on
            // the client limit below.
            if (string.IsNullOrEmpty(info.RoomPassword))
                infoValue._InputField.interactable = false;

            _passwordInput = infoValue._InputField;
            // Registers the placeholder under text id LS02 so the language controller translates
            // it.
            TranslatedText RoomPasswordTranlsation = new TranslatedText();
            RoomPasswordTranlsation._TextId = "LS02";
            RoomPasswordTranlsation._LabelText = infoValue._PlaceHolderText;
            LanguagesController.Instance._TextsToTranslate.Add(RoomPasswordTranlsation);
            _RoomColoredElements.Add(infoValue);
        }), string.Empty);
        #endregion
        #region JOIN ROOM

        AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, JoinRoomButtonPosition.parent, "MM0094", new UnityAction(() =>
        {
            // With no handler assigned the click does nothing.
            _JoinRoom?.Invoke();
        }), 15f, JoinRoomButtonPosition, (buttoninfo =>
        {
            // Open rooms can be joined only while clients are below the maximum; password rooms
            // start disabled until CheckPass succeeds in the field's change handler.
            if (string.IsNullOrEmpty(info.RoomPassword))
            {
                if (CheckClientLimit() == true)
                    buttoninfo._Button.interactable = true;
                else
                    buttoninfo._Button.interactable = false;
            }
            else
            {
                buttoninfo._Button.interactable = false;
            }
            _joinButton = buttoninfo._Button;
            _RoomColoredElements.Add(buttoninfo);
        }));
        #endregion

        Tester.Log("PASS: " + (string.IsNullOrEmpty(info.RoomPassword) ? "none" : "set"), "white");
        return _RoomColoredElements;
    }

    /// <summary>
    /// No password, or an exact case-sensitive match with the typed text, passes.
    /// </summary>
    private bool CheckPass()
    {
        if (string.IsNullOrEmpty(info.RoomPassword))
            return true;

        if (info.RoomPassword == _passwordInput.text)
            return true;

        return false;
    }

    public bool CheckClientLimit()
    {
        // Strict less-than: a 7/8 room can be joined, an 8/8 room cannot. Both fields are parsed
        // on each call and non-numeric text throws FormatException.
        if (int.Parse(info.RoomClients) < int.Parse(info.RoomMaxClients))
            return true;
        return false;
    }

    public RoomData info;
    public List<UIInfoBase> _RoomColoredElements = new List<UIInfoBase>();
    public Image _RoomBackground;
    public RectTransform TitleTextPosition;
    public RectTransform JoinRoomButtonPosition;
    private InputField _passwordInput;
    public Action _JoinRoom;
    public Button _joinButton;
}
