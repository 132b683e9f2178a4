/*
 * Creates and wires the app's UI widgets from prefabs: menu and item toggles and buttons,
 * icon-only variants, label toggles and buttons, text labels, dropdowns, input fields, images,
 * dividers, description texts and part tool controls. Most Create methods instantiate a prefab
 * unparented, copy anchors, pivot, position and size from an optional reference RectTransform, and
 * hand the object to a private Setup method. That method parents the object, applies the current
 * theme's colour blocks and navigation, registers labels with the languages controller for
 * translation, and attaches listeners. Most setups store a theme-change delegate on the widget's
 * info component and pass that component to an optional callback once wiring is done. Icons come
 * from a sprite dictionary that InitializeFeature fills from an Addressables label, and the
 * selection colour is captured there too, so it must finish before any widget is built. The
 * manager is a lazily created singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LanteMex.Scheduling.Coroutines;
using Languages;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LanteMex
{
    /// <summary>
    /// This code deals with the creating and basic functions of the UI items in app.
    /// </summary>
    public class AppUIManager : IFeature
    {
        #region VARIABLES

        /// <summary>
        /// Single shared instance, created on the first read of Instance and reused afterwards; the
        /// private constructor leaves that getter as the only way to obtain one.
        /// </summary>
        private static AppUIManager _instance;

        public static AppUIManager Instance
        {
            get
            {
                // No instance exists until first requested, and nothing here resets the field, so
                // every later read returns the same object together with its icon dictionary and
                // captured selection colour.
                if (_instance == null)
                {
                    _instance = new AppUIManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Icon sprites keyed by sprite asset name, filled by InitializeFeature. Until that runs
        /// the dictionary is empty and every lookup goes to the fallback path in GetWhiteIcon.
        /// Dictionary.Add throws if two loaded sprites share a name.
        /// </summary>
        private Dictionary<string, Sprite> _whiteIcons = new Dictionary<string, Sprite>();

        #endregion

        private AppUIManager() { }

        /// <summary>
        /// Resolves an icon id to a loaded sprite. A null id yields null, so callers that pass null
        /// clear the image's sprite. An unknown id logs an error and returns the sprite stored
        /// under a fixed fallback id. That fallback is read with the indexer, so if it is absent
        /// too, for instance before InitializeFeature has loaded the icons, a KeyNotFoundException
        /// is thrown instead of a null result.
        /// </summary>
        public Sprite GetWhiteIcon(string id)
        {
            if (id == null)
                return null;
            if(_whiteIcons.ContainsKey(id)) 
                return _whiteIcons[id];
            Tester.Error("Missing icon id: " + id, "red");
            return _whiteIcons["I0026"];
        }

        #region MENU ITEMS

        //sets the default color and the theme of the toggles
        private Color32 _SelectionColor;

        void UpdateFontForText(Text text)
        {
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            yield break;
        }

        /// <summary>
        /// Builds a ColorBlock from the current theme; ColorBlock is a struct, so the edits below
        /// change a copy, not the theme. Steps run in order and later ones win: label or regular
        /// base block, optional pressed-equals-normal, optional normal colour override, then the
        /// thumbnail block, then the dropdown block. Example: isThumbnail true with a red
        /// defaultButtonColor returns the thumbnail block with only the multiplier changed, so the
        /// red is discarded. With both isThumbnail and isDropdown set, the dropdown block is
        /// returned.
        /// </summary>
        public ColorBlock CreateColorBlock(Color? defaultButtonColor = null, bool isLabel = false, bool isDropdown = false, bool isThumbnail = false, bool iconChangesColor = false)
        {
            ColorBlock defaultColor = isLabel ? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors : AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
            // When the icon itself shows the toggle state, the pressed colour is made equal to the
            // normal colour so a press does not tint the control differently from its resting
            // look.
            if (iconChangesColor)
                defaultColor.pressedColor = defaultColor.normalColor;
            ColorBlock myColor = defaultColor;
            if (defaultButtonColor.HasValue) {
                myColor.normalColor = new Color(0, 0, 0, 0);
                myColor.normalColor = defaultButtonColor.Value;
            }
            if (isThumbnail)
                myColor = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonColorBlock;
            if (isDropdown)
                myColor = AppManager.Instance._ThemeManager._CurrentTheme._DropdownColors;
            // The multiplier is forced to 1 whichever block was chosen, so theme colours are
            // applied as given rather than brightened or dimmed.
            myColor.colorMultiplier = 1;
            return myColor;
        }

        /// <summary>
        /// Swaps the background and checkmark to the full-circle sprite from the UI data to make a
        /// toggle round. Only sprites change; colours and sizes stay as setup left them, and the
        /// setup methods do not assign these sprites themselves.
        /// </summary>
        public void SetCircularBackground(MenuToggleInfo toggleInfo) {
            toggleInfo._Background.sprite = AppManager.Instance._UIData._CircleFullSprite;
            toggleInfo._Checkmark.sprite = AppManager.Instance._UIData._CircleFullSprite;
        }

        /// <summary>
        /// Button version: only the background image gets the circle sprite.
        /// </summary>
        public void SetCircularBackground(MenuButtonInfo buttonInfo) {
            buttonInfo._Background.sprite = AppManager.Instance._UIData._CircleFullSprite;
        }

        /// <summary>
        /// Creates Menu Toggle
        /// </summary>
        /// <param name="togglePrefab">The given prefab for the toggle</param>
        /// <param name="parent">Gameobject to group toggle</param>
        /// <param name="iconId">Icon id of image</param>
        /// <param name="label">Name of the item</param>
        /// <param name="functionStatus">Used for checking if it's active or inactive</param>
        /// <param name="toggleCall">Action invoked every time the toggle value changes</param>
        /// <param name="positionInCanvas">Recttransform of the specific prefab item for reference</param>
        /// <param name="callbackOnToggle">Callback invoked with the toggle info once it is set up</param>
        public GameObject CreateMenuToggle(GameObject togglePrefab, Transform parent, string iconId, string label, ItemStatus functionStatus, UnityAction<bool> toggleCall = null, RectTransform positionInCanvas = null, Action<MenuToggleInfo> callbackOnToggle = null, Color? defaultButtonColor = null, string secondarySpriteId = "", float pixelsPerUnitMod = 1, Color? trueStatusIconColor = null, Color? falseStatusIconColor = null)
        {

            // The object is created unparented. Its RectTransform is shaped first, and
            // SetupMenuToggle later parents it with worldPositionStays false, which keeps these
            // local anchor, position and size values instead of recomputing them for the new
            // parent.
            GameObject toggleGo = UnityEngine.Object.Instantiate(togglePrefab);
            MenuToggleInfo menutoggleInfo = toggleGo.GetComponent<MenuToggleInfo>();
            RectTransform rect = toggleGo.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                // Anchors, position, size and pivot are copied from the reference so the new
                // toggle occupies the same rectangle as the reference rect within its parent.
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = positionInCanvas.sizeDelta;
                rect.pivot = positionInCanvas.pivot;
            }
            SetupMenuToggle(parent, iconId, label, functionStatus, toggleCall, callbackOnToggle, defaultButtonColor, toggleGo, secondarySpriteId, pixelsPerUnitMod, trueStatusIconColor, falseStatusIconColor);
            return toggleGo;
        }

        /// <summary>
        /// Parents, names, colours and wires a menu toggle; the GameObject is renamed to its icon
        /// id. The colour block takes the iconChangesColor path only when both status icon colours
        /// are given, so passing one alone has no effect on the block. The callback runs last,
        /// after listeners and delegates are in place, so it may read or replace any of them.
        /// </summary>
        void SetupMenuToggle(Transform parent, string iconId, string label, ItemStatus functionStatus, UnityAction<bool> toggleCall, Action<MenuToggleInfo> callbackOnToggle, Color? defaultButtonColor, GameObject toggleGO, string secondarySpriteId="", float pixelsPerUnitMod = 1, Color? trueStatusIconColor = null, Color? falseStatusIconColor = null)
        {
            MenuToggleInfo itemInfo = toggleGO.GetComponent<MenuToggleInfo>();
            RectTransform rect = toggleGO.GetComponent<RectTransform>();
            toggleGO.SetActive(true);
            toggleGO.name = iconId;
            toggleGO.transform.SetParent(parent, false);
            Toggle toggle = toggleGO.GetComponent<Toggle>();
            toggle.colors = CreateColorBlock(defaultButtonColor, iconChangesColor:trueStatusIconColor.HasValue && falseStatusIconColor.HasValue);
            toggle.navigation = AppManager.Instance._ThemeManager._CurrentTheme._DefaultNavigation;
            //Add in icons for the button
            itemInfo._Icon.sprite = GetWhiteIcon(iconId);
            itemInfo._Icon.preserveAspect = true;
            itemInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            Image checkmark = itemInfo._Checkmark;
            checkmark.color = _SelectionColor;
            checkmark.preserveAspect = true;
            // The chained assignment gives the toggle's own Image and the checkmark the same
            // pixels-per-unit multiplier, so sliced borders on both scale alike; the default of 1
            // keeps the sprites' native border size.
            toggleGO.GetComponent<Image>().pixelsPerUnitMultiplier = checkmark.pixelsPerUnitMultiplier = pixelsPerUnitMod;

            // The text component and its id are added to the languages controller's list, and the
            // label is filled at once with the translation for the selected language. A
            // ScrollingText_Legacy on the label, if present, is initialized only after the
            // translated text and colour are set.
            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = toggleGO.GetComponent<MenuToggleInfo>()._Label;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemInfo._Label.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemInfo._Label.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;

                if (toggleGO.GetComponent<MenuToggleInfo>()._Label.GetComponent<ScrollingText_Legacy>() != null)
                    toggleGO.GetComponent<MenuToggleInfo>()._Label.GetComponent<ScrollingText_Legacy>().Initialize();
                UpdateFontForText(itemInfo._Label);
            }
            else //Move the icon to maximise fit without the labels
            {
                // Without a label the icon is inset on every side by 14% of the toggle's width.
                // Example: sizeDelta.x of 100 gives offsetMin (14, 14) and offsetMax (-14, -14),
                // so a stretched icon in a 100 by 100 toggle ends up 72 by 72. The width is used
                // for both axes, so the border is uniform even on a non-square toggle.
                RectTransform secondRect = itemInfo._Icon.GetComponent<RectTransform>();
                secondRect.offsetMin = new Vector2(rect.sizeDelta.x * 0.14f, rect.sizeDelta.x * 0.14f);
                secondRect.offsetMax = new Vector2(-rect.sizeDelta.x * 0.14f, -rect.sizeDelta.x * 0.14f);
            }
            // Visibility uses the same test as the branch above, so a null or empty label hides
            // the label object.
            itemInfo._Label.gameObject.SetActive(!string.IsNullOrEmpty(label));
            // Theme delegate kept on the info component. When invoked it assigns the theme's plain
            // button colour block rather than one built by CreateColorBlock, and resets icon,
            // checkmark and label colours from the theme.
            Action OnThemeChange = () => {
                itemInfo._Toggle.colors = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
                itemInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                itemInfo._Checkmark.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                itemInfo._Label.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };
            itemInfo._OnChangeTheme = OnThemeChange;

            
            // State-visual delegate, stored on the info so it can also be called directly without
            // a value-changed event. On gives the target graphic the selection colour, off gives
            // white. With both status icon colours, the icon gets falseStatusIconColor when status
            // is true and trueStatusIconColor when it is false, and the checkmark switches between
            // the theme's pressed colour (off) and the selection colour (on).
            Action<bool> ChangeMenuToggleColorOnSetInOnWithoutNotify = (bool status) => {
                toggle.targetGraphic.color = status ? AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor : Color.white;
                if (trueStatusIconColor.HasValue && falseStatusIconColor.HasValue)
                {
                    itemInfo._Icon.color = status ? falseStatusIconColor.Value : trueStatusIconColor.Value;
                    checkmark.color = !status ? AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.pressedColor : AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;

                    Tester.Log("CHECKMARK Color " + checkmark.color.ToString(), checkmark, "white") ;
                }
            };
            itemInfo._ChangeMenuToggleColorOnSetInOnWithoutNotify = ChangeMenuToggleColorOnSetInOnWithoutNotify;
            // The sprite-swap delegate is created only when a secondary id is given: true shows
            // the secondary icon, false the primary. Otherwise the info's delegate keeps whatever
            // value it already had.
            if(secondarySpriteId != "")
            {
                Action<bool> ChangeMenuToggleSecondarySprite = (bool boolValue) => {
                    itemInfo._Icon.sprite = boolValue ? GetWhiteIcon(secondarySpriteId) : GetWhiteIcon(iconId);
                };
                itemInfo._ChangeMenuToggleSecondarySprite = ChangeMenuToggleSecondarySprite;
            }
            // Active toggles forward changes to toggleCall. Inactive ones are made
            // non-interactable and never call toggleCall, but still update colours and sprite when
            // isOn is set from code, because setting isOn raises onValueChanged. Any other status
            // value adds no listener and leaves the toggle interactable.
            switch (functionStatus)
            {

                case ItemStatus.Active: //Set up action on toggle based on what was passed in. 

                    // Inside the listener the icon colour is set first, then the caller's action
                    // runs, then the shared state delegate, which sets the icon colour again along
                    // with the target graphic and checkmark; toggleCall therefore runs before the
                    // background colour changes.
                    toggle.onValueChanged.AddListener(delegate (bool status) {
                        if (trueStatusIconColor.HasValue && falseStatusIconColor.HasValue)
                            itemInfo._Icon.color = status ? falseStatusIconColor.Value : trueStatusIconColor.Value;
                        toggleCall?.Invoke(status); 
                        // The delegate is read from the info field when the event fires, so
                        // replacing _ChangeMenuToggleColorOnSetInOnWithoutNotify later, for
                        // example in callbackOnToggle, changes what runs here.
                        itemInfo._ChangeMenuToggleColorOnSetInOnWithoutNotify?.Invoke(status);
                    });
                    if (secondarySpriteId != "")
                    {
                        toggle.onValueChanged.AddListener(delegate (bool boolValue) {
                            itemInfo._ChangeMenuToggleSecondarySprite?.Invoke(boolValue);
                        });
                    }
                    break;
                case ItemStatus.Inactive:
                    toggle.onValueChanged.AddListener(delegate (bool status) {
                        itemInfo._ChangeMenuToggleColorOnSetInOnWithoutNotify?.Invoke(status);
                    });
                    if (secondarySpriteId != "")
                    {
                        toggle.onValueChanged.AddListener(delegate (bool boolValue) {
                            itemInfo._ChangeMenuToggleSecondarySprite?.Invoke(boolValue);
                        });
                    }
                    toggle.interactable = false;
                    break;
            }
            // toggle sits on the same GameObject as itemInfo, so this passes that same
            // MenuToggleInfo to the callback.
            if (callbackOnToggle != null)
                callbackOnToggle(toggle.GetComponent<MenuToggleInfo>());
        }

        #region INSPECTOR TOGGLES
        /// <summary>
        /// Wires an inspector-style item toggle. Unlike the menu toggle, toggleCall is hooked
        /// before colours are set, the label is shown as given without being added to the
        /// translation list, and the object is not renamed. Background and checkmark both show the
        /// primary icon, the checkmark tinted with the selection colour captured at initialization.
        /// </summary>
        void SetupItemToggle(Transform parent, string iconId, string label, UnityAction<bool> toggleCall, Action<ItemToggleInfo> callbackOnToggle, Color? defaultButtonColor, GameObject toggleGO, string secondarySpriteId)
        {

            toggleGO.SetActive(true);
            toggleGO.transform.SetParent(parent, false);
            ItemToggleInfo itemToggleInfo = toggleGO.GetComponent<ItemToggleInfo>();
            Toggle toggle = toggleGO.GetComponent<ItemToggleInfo>()._Toggle;

            // The off colour is read from toggle.colors when the delegate runs, so it reflects the
            // thumbnail block assigned a few lines below, or whatever block the toggle holds at
            // that moment, rather than the block at creation.
            Action<bool> ChangeItemToggleColorOnSetInOnWithoutNotify = (bool status) => {
                toggle.targetGraphic.color = status ? AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor : toggle.colors.normalColor;
            };
                itemToggleInfo._ChangeItemToggleColorOnSetInOnWithoutNotify = ChangeItemToggleColorOnSetInOnWithoutNotify;
            toggle.onValueChanged.AddListener(delegate (bool status) {
                toggleCall?.Invoke(status);
                itemToggleInfo._ChangeItemToggleColorOnSetInOnWithoutNotify?.Invoke(status);
            });

            toggle.colors = CreateColorBlock(defaultButtonColor, isThumbnail: true);
            toggle.navigation = AppManager.Instance._ThemeManager._CurrentTheme._DefaultNavigation;
            //Add in icons for the button
            itemToggleInfo._Background.sprite = GetWhiteIcon(iconId);
            itemToggleInfo._Background.preserveAspect = true;
            Image secondSpriteImage = itemToggleInfo._Checkmark;
            secondSpriteImage.sprite = GetWhiteIcon(iconId);
            secondSpriteImage.color = _SelectionColor;
            secondSpriteImage.preserveAspect = true;
            // Direction of the swap: when on, the background shows the primary icon and when off
            // the secondary one, the reverse of the menu toggle's swap. Each change also resets
            // the background tint to the theme's normal button colour.
            if(secondarySpriteId != "")
            {
                Action<bool> secondarysprite = (bool boolValue) => {
                    itemToggleInfo._Background.sprite = boolValue ? GetWhiteIcon(iconId) : GetWhiteIcon(secondarySpriteId);
                    itemToggleInfo._Background.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
                };
                itemToggleInfo._ChangeItemToggleSecondarySprite = secondarysprite;
                toggle.onValueChanged.AddListener(delegate (bool status)
                {
                    secondarysprite(status);
                });
            }
            // The theme delegate assigns the theme's plain button block, not the thumbnail block
            // set at creation, then reapplies background, checkmark and label colours.
            Action OnThemeChange = () => {
                itemToggleInfo._Toggle.colors = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
                itemToggleInfo._Background.color = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors.normalColor;
                itemToggleInfo._Checkmark.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
                itemToggleInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };
            itemToggleInfo._OnChangeTheme = OnThemeChange;

            itemToggleInfo._LabelText.text = label;
            // _Label is a GameObject and _LabelText its Text; a null or empty label hides the
            // label object.
            itemToggleInfo._Label.SetActive(!string.IsNullOrEmpty(label));
            itemToggleInfo._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            UpdateFontForText(itemToggleInfo._LabelText);

                if (callbackOnToggle != null)
                    callbackOnToggle(itemToggleInfo);
        }
        #endregion
        /// <summary>
        /// Creates Menu Button
        /// </summary>
        /// <param name="buttonPrefab">The given prefab for the button</param>
        /// <param name="parent">Gameobject to group button</param>
        /// <param name="iconId">Icon id of image</param>
        /// <param name="label">Name of the item</param>
        /// <param name="functionStatus">Used for checking if it's active or inactive</param>
        /// <param name="buttonCall">UnityEvent which happens every time the button is clicked</param>
        /// <param name="positionInCanvas">Recttransform of the specific prefab item for reference</param>
        /// <param name="callbackOnButton">Callback invoked with the button info once it is set up</param>
        public GameObject CreateMenuButton(GameObject buttonPrefab, Transform parent, string iconId, string label, ItemStatus functionStatus = ItemStatus.Active, UnityAction buttonCall = null, RectTransform positionInCanvas = null, Action<MenuButtonInfo> callbackOnButton = null, Color? defaultButtonColor = null, Action<Toggle> callbackOnFavourite = null, float pixelsPerUnitMod = 1)
        {

            // Same flow as CreateMenuToggle: instantiate unparented, copy layout from the
            // reference, then let SetupMenuButton parent and wire it. pixelsPerUnitMod sets the
            // multiplier on the button's own Image.
            GameObject buttonGo = UnityEngine.Object.Instantiate(buttonPrefab);
            MenuButtonInfo menubuttonInfo = buttonGo.GetComponent<MenuButtonInfo>();
            RectTransform rect = buttonGo.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = positionInCanvas.sizeDelta;
                rect.pivot = positionInCanvas.pivot;
            }
            SetupMenuButton(parent, iconId, label, functionStatus, buttonCall, positionInCanvas, callbackOnButton, defaultButtonColor, callbackOnFavourite, buttonGo, pixelsPerUnitMod);
            return buttonGo;
        }

        /// <summary>
        /// Builds a menu button and restyles it as a bare icon. callbackOnButton is not passed on
        /// to CreateMenuButton but invoked at the end, so it receives the info after the icon
        /// styling; pixelsPerUnitMod is not forwarded either, so the default of 1 applies.
        /// </summary>
        public GameObject CreateIconButton(GameObject buttonPrefab, Transform parent, string iconId, string label, ItemStatus functionStatus = ItemStatus.Active, UnityAction buttonCall = null, RectTransform positionInCanvas = null, Action<MenuButtonInfo> callbackOnButton = null, Color? defaultButtonColor = null, Action<Toggle> callbackOnFavourite = null, Image overrideTargetGraphic = null)
        {
            GameObject buttonGo = CreateMenuButton(buttonPrefab, parent, iconId, label, functionStatus, buttonCall, positionInCanvas, defaultButtonColor: defaultButtonColor, callbackOnFavourite: callbackOnFavourite);
            MenuButtonInfo menubuttonInfo = buttonGo.GetComponent<MenuButtonInfo>();

            // Copy of the theme block with normal set to white. ColorTint multiplies the target
            // graphic's own colour by the state tint, so white leaves the icon at its font colour
            // when idle and only the other states tint it.
            ColorBlock colorBlock = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
            colorBlock.normalColor = Color.white;

            // The icon becomes the tinted graphic unless an override image is supplied, and the
            // background image is disabled, so only that graphic reacts to hover and press.
            menubuttonInfo._Button.targetGraphic = overrideTargetGraphic == null ? menubuttonInfo._Icon : overrideTargetGraphic;
            menubuttonInfo._Background.enabled = false;
            menubuttonInfo._Button.colors = colorBlock;
            menubuttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            UpdateFontForText(menubuttonInfo._Label);

            // Replaces the theme delegate SetupMenuButton stored, so a theme change keeps the
            // white-normal rule and icon colour.
            Action OnThemeChange = () => {
                ColorBlock HomeColors = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
                HomeColors.normalColor = Color.white;
                menubuttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                menubuttonInfo._Button.colors = HomeColors;
            };
            menubuttonInfo._OnChangeTheme = OnThemeChange;

            // Zero offsets put the icon's edges on its anchors, undoing the 14% inset
            // SetupMenuButton applies when the label is empty.
            RectTransform iconRect = menubuttonInfo._Icon.rectTransform;
            iconRect.offsetMax = Vector2.zero;
            iconRect.offsetMin = Vector2.zero;
            if (callbackOnButton != null)
                callbackOnButton(menubuttonInfo);
            return buttonGo;
        }

        /// <summary>
        /// Icon-only toggle built on CreateMenuToggle, with the background disabled and
        /// callbackOnToggle invoked only at the end. The colour block is prepared before the toggle
        /// exists with the font colour as its normal colour, whereas the theme delegate below uses
        /// white. The checkmark gets the same icon sprite, so the on state is drawn as the icon in
        /// the checkmark's colour.
        /// </summary>
        public GameObject CreateIconToggle(GameObject togglePrefab, Transform parent, string iconId, string label, ItemStatus functionStatus, UnityAction<bool> toggleCall = null, RectTransform positionInCanvas = null, Action<MenuToggleInfo> callbackOnToggle = null, Color? defaultButtonColor = null, string secondarySpriteId = "")
        {
            ColorBlock colorBlock = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
            colorBlock.normalColor = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;

            GameObject toggleGo = CreateMenuToggle(togglePrefab, parent, iconId, label, functionStatus, toggleCall, positionInCanvas, defaultButtonColor: defaultButtonColor, secondarySpriteId: secondarySpriteId);
            MenuToggleInfo menubuttonInfo = toggleGo.GetComponent<MenuToggleInfo>();

            // The icon becomes the toggle's target graphic. The state delegate from
            // SetupMenuToggle reads targetGraphic when it runs, so from here on it colours the
            // icon itself: selection colour when on, white when off.
            menubuttonInfo._Toggle.targetGraphic = menubuttonInfo._Icon;
            menubuttonInfo._Background.enabled = false;
            menubuttonInfo._Checkmark.sprite = GetWhiteIcon(iconId);
            menubuttonInfo._Toggle.colors = colorBlock;
            menubuttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            UpdateFontForText(menubuttonInfo._Label);

            Action OnThemeChange = () => {
                ColorBlock HomeColors = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
                HomeColors.normalColor = Color.white;
                menubuttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                menubuttonInfo._Toggle.colors = HomeColors;
            };
            menubuttonInfo._OnChangeTheme = OnThemeChange;

            RectTransform iconRect = menubuttonInfo._Icon.rectTransform;
            iconRect.offsetMax = Vector2.zero;
            iconRect.offsetMin = Vector2.zero;

            if (callbackOnToggle != null)
                callbackOnToggle(menubuttonInfo);
            return toggleGo;
        }

        /// <summary>
        /// Parents, names and wires a menu button. Any status other than Inactive attaches the
        /// click listener, so Active and other values behave alike; Inactive buttons get no
        /// listener and are non-interactable.
        /// </summary>
        void SetupMenuButton(Transform parent, string iconId, string label, ItemStatus functionStatus, UnityAction buttonCall,RectTransform positionInCanvas, Action<MenuButtonInfo> callbackOnButton, Color? defaultButtonColor, Action<Toggle> callbackOnFavourite, GameObject buttonGo, float pixelsPerUnitMod)
        {
            buttonGo.SetActive(true);
            buttonGo.name = iconId;
            buttonGo.transform.SetParent(parent, false);
            MenuButtonInfo buttonInfo = buttonGo.GetComponent<MenuButtonInfo>();
            RectTransform rect = buttonGo.GetComponent<RectTransform>();
            Button button = buttonGo.GetComponent<Button>();
            buttonGo.GetComponent<Image>().pixelsPerUnitMultiplier = pixelsPerUnitMod;
            button.colors = CreateColorBlock (defaultButtonColor);
            // Navigation comes from the theme. Just below, the icon sprite is replaced only for a
            // non-empty id: an empty id keeps the prefab's sprite, while a null id reaches
            // GetWhiteIcon and clears it.
            button.navigation = AppManager.Instance._ThemeManager._CurrentTheme._DefaultNavigation;
            //Add in icons for the button

                if (iconId != "")
                    buttonInfo._Icon.sprite = GetWhiteIcon(iconId);

            switch (functionStatus)
            {
                case ItemStatus.Inactive:
                    button.interactable = false;
                    break;
                default:
                    // buttonCall is invoked with ?., so a null action makes the click do nothing
                    // rather than throw.
                    button.onClick.AddListener(delegate () {
                        buttonCall?.Invoke();
                    });
                    break;
            }
            buttonInfo._Icon.preserveAspect = true;
            buttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;

            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {

                TranslatedText pair = new TranslatedText();
                pair._LabelText = buttonInfo._Label;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                buttonInfo._Label.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                buttonInfo._Label.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                if (buttonInfo._Label.GetComponent<ScrollingText_Legacy>() != null)
                    buttonInfo._Label.GetComponent<ScrollingText_Legacy>().Initialize();
            } 
            else //Move the icon to maximise fit without the labels
            {
                // Same 14% inset as for label-less toggles: a button with sizeDelta.x of 120 gives
                // an inset of 16.8 on every side.
                RectTransform iconRect = buttonInfo._Icon.GetComponent<RectTransform>();
                iconRect.offsetMin = new Vector2(rect.sizeDelta.x* 0.14f, rect.sizeDelta.x * 0.14f);
                iconRect.offsetMax = new Vector2(- rect.sizeDelta.x * 0.14f, - rect.sizeDelta.x * 0.14f);
            }

            // The theme delegate assigns the theme's plain button block, so a defaultButtonColor
            // given at creation is not part of the reapplied colours.
            Action OnThemeChange = () => {
                buttonInfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._ButtonColors;
                buttonInfo._Icon.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                buttonInfo._Label.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };

            buttonInfo._OnChangeTheme = OnThemeChange;

            buttonInfo._Label.gameObject.SetActive(!string.IsNullOrEmpty(label));

            UpdateFontForText(buttonInfo._Label);
           
            if (callbackOnButton != null)
                callbackOnButton(buttonInfo);
        }

        #region INSPECTOR BUTTONS

        /// <summary>
        /// Wires a thumbnail-style item button: click listener first, then colours, the foreground
        /// icon, the hover border and an optional translated caption on a tinted label panel. The
        /// initial block comes from CreateColorBlock without the thumbnail flag, while the theme
        /// delegate switches the button to the thumbnail block with multiplier 1.
        /// </summary>
        void SetupItemButton(Transform parent, string iconId, string label, UnityAction buttonCall, RectTransform positionInCanvas, Action<ItemButtonInfo> callbackOnButton, Color? defaultButtonColor, Action<Toggle> callbackOnFavourite, GameObject buttonGo )
        {
            buttonGo.SetActive(true);
            buttonGo.name = iconId;
            buttonGo.transform.SetParent(parent, false);
            Button button = buttonGo.GetComponent<ItemButtonInfo>()._Button;
            ItemButtonInfo itemButtonInfo = buttonGo.GetComponent<ItemButtonInfo>();
            button.onClick.AddListener(delegate () {
                buttonCall?.Invoke();
            });
            button.colors = CreateColorBlock(defaultButtonColor);
            button.navigation = AppManager.Instance._ThemeManager._CurrentTheme._DefaultNavigation;
            //Add in icons for the button

                if (iconId != "")
                    itemButtonInfo._Foreground.sprite = GetWhiteIcon(iconId);
            // The foreground keeps the prefab sprite for an empty id; its tint is the thumbnail
            // foreground colour, not the font colour.
            itemButtonInfo._Foreground.preserveAspect = true;
            itemButtonInfo._Foreground.color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonForegroundColor;
            itemButtonInfo._HoverBorder.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;

            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = itemButtonInfo._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemButtonInfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemButtonInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonLabelFontColor;
                itemButtonInfo._Label.GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonLabelPanelColor;
                UpdateFontForText(itemButtonInfo._LabelText);
            }

            // button is the Button taken from _Button above, so this delegate recolours the same
            // component the click listener is attached to.
            Action OnThemeChange = () => {
                itemButtonInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonLabelFontColor;
                ColorBlock thumbnailColorBlock = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonColorBlock;
                thumbnailColorBlock.colorMultiplier = 1;
                button.colors = thumbnailColorBlock;
                itemButtonInfo._Foreground.color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonForegroundColor;
                itemButtonInfo._Label.GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._ThumbnailButtonLabelPanelColor;
                itemButtonInfo._HoverBorder.color = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
            };

            itemButtonInfo._OnChangeTheme = OnThemeChange;

            // This test compares with the empty string only, so a null label leaves the label
            // panel active even though the translation branch above was skipped.
            itemButtonInfo._Label.SetActive(label != "");
            UpdateFontForText(itemButtonInfo._LabelText);
            
            if (callbackOnButton != null)
                callbackOnButton(itemButtonInfo);
        }

        /// <summary>
        /// Creates Item Button with Canvas Logic built in
        /// </summary>
        /// <param name="buttonPrefab">The given prefab for the button</param>
        /// <param name="parent">Gameobject to group button</param>
        /// <param name="iconId">Icon id of image</param>
        /// <param name="label">Name of the item</param>
        /// <param name="buttonCall">UnityEvent which happens every time the button is clicked</param>
        /// <param name="positionInCanvas">Recttransform of the specific prefab item for reference</param>
        /// <param name="callbackOnButton">Callback invoked with the button info once it is set up</param>
        public GameObject CreateItemButton(GameObject buttonPrefab, Transform parent, string iconId, string label, UnityAction buttonCall, RectTransform positionInCanvas = null, Action<ItemButtonInfo> callbackOnButton = null, Color? defaultButtonColor = null, Action<Toggle> callbackOnFavourite = null)
        {
            // Unlike the menu variants, the object is parented and wired first and laid out
            // afterwards. The slot and padding values at the end all derive from the background
            // size, so they must run after that size is set in either branch.
            GameObject buttonGo = UnityEngine.Object.Instantiate(buttonPrefab);
            ItemButtonInfo itembuttonInfo = buttonGo.GetComponent<ItemButtonInfo>();
            SetupItemButton(parent, iconId, label, buttonCall, positionInCanvas, callbackOnButton, defaultButtonColor, callbackOnFavourite, buttonGo);

            if (positionInCanvas != null)
            {
                RectTransform rect = buttonGo.GetComponent<RectTransform>();

                // The label strip becomes a quarter of the reference height, keeping its width,
                // and the mask's bottom edge is raised by the same amount, so the masked area sits
                // above the strip. Example: a reference height of 200 gives a 50-high label and a
                // mask offsetMin.y of 50.
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                itembuttonInfo._Label.GetComponent<RectTransform>().sizeDelta = new Vector2(itembuttonInfo._Label.GetComponent<RectTransform>().sizeDelta.x, positionInCanvas.sizeDelta.y * 0.25f);
                if (itembuttonInfo._Mask != null)
                {
                    itembuttonInfo._Mask.GetComponent<RectTransform>().offsetMin = new Vector2(itembuttonInfo._Mask.GetComponent<RectTransform>().offsetMin.x, positionInCanvas.sizeDelta.y * 0.25f);
                    itembuttonInfo._Mask.GetComponent<RectTransform>().offsetMax = new Vector2(itembuttonInfo._Mask.GetComponent<RectTransform>().offsetMax.x, itembuttonInfo._Mask.GetComponent<RectTransform>().offsetMax.y);
                }
                rect.pivot = positionInCanvas.pivot;
            } else
                itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);

            // The scrolling text is initialized only after all sizes are set.
            if (itembuttonInfo._LabelText.GetComponent<ScrollingText_Legacy>() != null)
                itembuttonInfo._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();

            // Badge and button slots are 14% of the background size, which is 50 by 50 when no
            // reference was given. Example: 50 gives 7 by 7 slots; padding is (int)(7 × 1.26) = 8
            // on the side and (int)(7 × 0.1) = 0 on top, with spacing 0.7. Badges are padded from
            // the left and buttons from the right, so the two columns sit at opposite edges.
            itembuttonInfo._BadgePosition.sizeDelta = new Vector2(itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta.x * 0.14f, itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta.y * 0.14f);
            itembuttonInfo._ButtonPosition.sizeDelta = new Vector2(itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta.x * 0.14f, itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta.y * 0.14f);
            itembuttonInfo._BadgesLayout.GetComponent<VerticalLayoutGroup>().padding = new RectOffset((int)(itembuttonInfo._BadgePosition.sizeDelta.x * 1.26f), 0, (int)(itembuttonInfo._BadgePosition.sizeDelta.y * 0.1f), 0);
            itembuttonInfo._BadgesLayout.GetComponent<VerticalLayoutGroup>().spacing = itembuttonInfo._BadgePosition.sizeDelta.y * 0.1f;
            itembuttonInfo._ButtonsLayout.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(0, (int)(itembuttonInfo._ButtonPosition.sizeDelta.x * 1.26f), (int)(itembuttonInfo._ButtonPosition.sizeDelta.y * 0.1f), 0);
            itembuttonInfo._ButtonsLayout.GetComponent<VerticalLayoutGroup>().spacing = itembuttonInfo._ButtonPosition.sizeDelta.y * 0.1f;
            return buttonGo;
        }

        /// <summary>
        /// Setup first, then layout. With a reference, background and checkmark both take its size,
        /// the label a quarter of its height, and the root its pivot and size. Without one, the
        /// background keeps its width and takes the grid cell height from the UI data, and only
        /// when a secondary sprite is given does the checkmark copy that size.
        /// </summary>
        public GameObject CreateItemToggle(GameObject togglePrefab, Transform parent, string iconId, string label, UnityAction<bool> toggleCall, RectTransform positionInCanvas = null, Action<ItemToggleInfo> callbackOnToggle = null, Color? defaultButtonColor = null, string secondarySpriteId = "")
        {

            GameObject toggleGO = UnityEngine.Object.Instantiate(togglePrefab);
            ItemToggleInfo itemToggleInfo = toggleGO.GetComponent<ItemToggleInfo>();

            SetupItemToggle(parent, iconId, label, toggleCall, callbackOnToggle, defaultButtonColor, toggleGO, secondarySpriteId);

            if (positionInCanvas != null)
            {
                RectTransform rect = toggleGO.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                itemToggleInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                itemToggleInfo._Checkmark.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                itemToggleInfo._Label.GetComponent<RectTransform>().sizeDelta = new Vector2(itemToggleInfo._Label.GetComponent<RectTransform>().sizeDelta.x, positionInCanvas.sizeDelta.y * 0.25f);
                rect.pivot = positionInCanvas.pivot;
                rect.sizeDelta = positionInCanvas.sizeDelta;
            }
            else
            {
                itemToggleInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(itemToggleInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta.x, AppManager.Instance._UIData._CellSize.y);
                if (secondarySpriteId != "")
                    itemToggleInfo._Checkmark.gameObject.GetComponent<RectTransform>().sizeDelta = itemToggleInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta;
            }
            if (itemToggleInfo._LabelText.GetComponent<ScrollingText_Legacy>() != null)
                    itemToggleInfo._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            return toggleGO;
        }

        /// <summary>
        /// Text-led toggle whose height is driven by its label. With a reference the label first
        /// takes the reference size; otherwise the label height becomes toggleSize. The toggle
        /// height is then set to the label height, and label, background and checkmark are
        /// re-anchored to fit.
        /// </summary>
        public GameObject CreateLabelToggle(GameObject togglePrefab, Transform parent, string label, UnityAction<bool> toggleCall, float toggleSize = 15f, RectTransform positionInCanvas = null, Action<ItemToggleInfo> callbackOnToggle = null, Color? defaultToggleColor = null, bool changelabel = false, bool changetextpos = false, float anchortextx = 0f, float anchortexty = 0f)
        {

            GameObject toggleGO = UnityEngine.Object.Instantiate(togglePrefab);

            SetupLabelToggle(parent, label, toggleCall, callbackOnToggle, defaultToggleColor, toggleGO, changelabel);

            RectTransform toggleRect = toggleGO.GetComponent<RectTransform>();
            RectTransform backgroundrect = toggleGO.GetComponent<ItemToggleInfo>()._Background.GetComponent<RectTransform>();
            RectTransform checkmarkrect = toggleGO.GetComponent<ItemToggleInfo>()._Checkmark.GetComponent<RectTransform>();
            RectTransform labelRect = toggleGO.GetComponent<ItemToggleInfo>()._Label.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                toggleRect.anchoredPosition = positionInCanvas.anchoredPosition;
                toggleRect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                labelRect.sizeDelta = toggleRect.sizeDelta;
                toggleRect.anchorMin = positionInCanvas.anchorMin;
                toggleRect.anchorMax = positionInCanvas.anchorMax;
                toggleRect.pivot = positionInCanvas.pivot;
            }
            else
            {
                toggleGO.GetComponent<ItemToggleInfo>()._Label.GetComponent<RectTransform>().sizeDelta = new Vector2(toggleGO.GetComponent<ItemToggleInfo>()._Label.GetComponent<RectTransform>().sizeDelta.x, toggleSize);
            }



            // Height sync: with no reference and the default toggleSize of 15, the toggle becomes
            // 15 high while keeping the prefab's width.
            toggleRect.sizeDelta = new Vector2(toggleRect.sizeDelta.x, labelRect.sizeDelta.y);

                // Anchors stretch horizontally and meet at the vertical centre. Zeroing the
                // offsets gives full width and zero height, and the sizeDelta line then restores
                // the height, so the label spans the toggle's width and is exactly as tall as the
                // toggle.
                labelRect.anchorMin = new Vector2(0f, 0.5f);
                labelRect.anchorMax = new Vector2(1f, 0.5f);
                labelRect.pivot = new Vector2(0.5f, 0.5f);
                labelRect.offsetMin = Vector2.zero;
                labelRect.offsetMax = Vector2.zero;
                labelRect.sizeDelta = new Vector2(labelRect.sizeDelta.x, toggleRect.sizeDelta.y);

                // Background and checkmark are stretched to fill the toggle exactly, replacing any
                // size they had in the prefab.
                backgroundrect.anchorMin = Vector2.zero;
                backgroundrect.anchorMax = Vector2.one;
                backgroundrect.offsetMin = Vector2.zero;
                backgroundrect.offsetMax = Vector2.zero;


                checkmarkrect.anchorMin = Vector2.zero;
                checkmarkrect.anchorMax = Vector2.one;
                checkmarkrect.offsetMin = Vector2.zero;
                checkmarkrect.offsetMax = Vector2.zero;
            // Applies only when the text carries a ScrollingText_Legacy: changetextpos moves the
            // text to the given anchored position and sets changepos before Initialize runs.
            // Without that component, changetextpos and the anchor values have no effect.
            if (toggleGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<ScrollingText_Legacy>() != null)
            {
                if (changetextpos == true)
                {
                    toggleGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchortextx, anchortexty);
                    toggleGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<ScrollingText_Legacy>().changepos = true;
                    toggleGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
                }
                else
                {
                    toggleGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
                }
            }
            return toggleGO;
        }

        /// <summary>
        /// Instantiates the anatomy button held by the canvas references holder, deactivates it and
        /// adds a CanvasGroup at alpha 0, so the button is invisible when setup re-activates and
        /// parents it. SetupAnatomyButton ends by calling StartLerp with num.
        /// </summary>
        public GameObject CreateAnatomyButton(GameObject anatomybuttonprefab, Transform parent, string label, UnityAction buttonCall, Action<AnatomyButtonInfo> callbackOnButton = null, Color? defaultButtonColor = null, int num =0)
        {
            GameObject buttonGo = UnityEngine.Object.Instantiate(CanvasUIReferencesHolder.s_Instance._MainMenuPanel._AnatomyButton);

            buttonGo.SetActive(false);
            var GO = buttonGo.AddComponent<CanvasGroup>();
            GO.alpha = 0;
            SetupAnatomyButton(parent, label, buttonCall, callbackOnButton, defaultButtonColor, buttonGo, num);

            return buttonGo;
        }

        /// <summary>
        /// A null colour falls back to the theme's label normal colour, so CreateColorBlock always
        /// receives a value and, with isLabel true, returns the label block with that normal
        /// colour. The callback runs before the font update and StartLerp.
        /// </summary>
        public void SetupAnatomyButton(Transform parent, string label, UnityAction buttonCall,Action<AnatomyButtonInfo> callbackoOnButton, Color? defaultbuttonColor, GameObject go, int num = 0)
        {
            go.SetActive(true);
            go.transform.SetParent(parent, false);

            AnatomyButtonInfo anatomybuttoninfo = go.GetComponent<AnatomyButtonInfo>();
            anatomybuttoninfo._Button.onClick.AddListener(delegate () {
                buttonCall?.Invoke();
            });
            anatomybuttoninfo._Button.colors = CreateColorBlock(defaultbuttonColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, isLabel: true);

            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = go.GetComponent<AnatomyButtonInfo>()._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                go.GetComponent<AnatomyButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                go.GetComponent<AnatomyButtonInfo>()._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            }

            Action OnThemeChange = () => {
                anatomybuttoninfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
                anatomybuttoninfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };
            anatomybuttoninfo._OnChangeTheme = OnThemeChange;

            // Compared with the empty string only, so a null label keeps the label object active.
            go.GetComponent<AnatomyButtonInfo>()._Label.gameObject.SetActive(label != "");

            if (callbackoOnButton != null)
                callbackoOnButton(anatomybuttoninfo);
            
            UpdateFontForText(anatomybuttoninfo._LabelText);
            anatomybuttoninfo.StartLerp(num);
        }

        /// <summary>
        /// Wires a text toggle using the label colour block and the theme's label navigation. The
        /// label panel is tinted with the label normal colour, but its Image is disabled further
        /// down. With changelabel, each change calls the info's _ChangeItemToggleLabel through ?.,
        /// so nothing happens until something assigns it; callbackOnToggle, which receives the info
        /// at the end, is able to do so.
        /// </summary>
        void SetupLabelToggle(Transform parent, string label, UnityAction<bool> toggleCall, Action<ItemToggleInfo> callbackOnToggle, Color? defaultToggleColor, GameObject itemGO, bool changelabel = false)
        {

            itemGO.SetActive(true);
            itemGO.transform.SetParent(parent, false);
            Toggle toggle = itemGO.GetComponent<ItemToggleInfo>()._Toggle;
            toggle.onValueChanged.AddListener(delegate (bool status) {
                toggleCall?.Invoke(status);
            });
            toggle.colors = CreateColorBlock(defaultToggleColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, isLabel:true);

            UnityEngine.UI.Navigation labelnavigation = new UnityEngine.UI.Navigation();
            labelnavigation.mode = UnityEngine.UI.Navigation.Mode.None;
            toggle.navigation = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonNavigation;
            // The checkmark uses the selection colour captured at initialization, and the theme
            // delegate below does not change it.
            itemGO.GetComponent<ItemToggleInfo>()._Checkmark.color = _SelectionColor;

            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = itemGO.GetComponent<ItemToggleInfo>()._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemGO.GetComponent<ItemToggleInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemGO.GetComponent<ItemToggleInfo>()._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                itemGO.GetComponent<ItemToggleInfo>()._Label.GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor;
            }
            if(changelabel == true)
            {
            toggle.onValueChanged.AddListener(delegate (bool status) {
            itemGO.GetComponent<ItemToggleInfo>()._ChangeItemToggleLabel?.Invoke(status);
            });
            }
            itemGO.GetComponent<ItemToggleInfo>()._Label.gameObject.SetActive(label != "");
            itemGO.GetComponent<ItemToggleInfo>()._Label.GetComponent<Image>().enabled = false;

            Action OnThemeChange = () => {
                itemGO.GetComponent<ItemToggleInfo>()._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                itemGO.GetComponent<ItemToggleInfo>()._Toggle.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
            };
            UpdateFontForText(itemGO.GetComponent<ItemToggleInfo>()._LabelText);
            itemGO.GetComponent<ItemToggleInfo>()._OnChangeTheme = OnThemeChange;

            if (callbackOnToggle != null)
                callbackOnToggle(itemGO.GetComponent<ItemToggleInfo>());
        }

        /// <summary>
        /// Button version of CreateLabelToggle: the height follows the label (buttonSize when there
        /// is no reference), the label spans the full width at that height, and the background is
        /// stretched to fill the button.
        /// </summary>
        public GameObject CreateLabelButton(GameObject buttonPrefab, Transform parent, string label, UnityAction buttonCall, float buttonSize = 15f, RectTransform positionInCanvas = null, Action<ItemButtonInfo> callbackOnButton = null, Color? defaultButtonColor = null)
        {
            GameObject buttonGo = UnityEngine.Object.Instantiate(buttonPrefab);

            SetupLabelButton(parent, label, buttonCall, callbackOnButton, defaultButtonColor, buttonGo);

            RectTransform rect = buttonGo.GetComponent<RectTransform>();
            RectTransform labelRect = buttonGo.GetComponent<ItemButtonInfo>()._Label.GetComponent<RectTransform>();
            RectTransform foregroundRect = buttonGo.GetComponent<ItemButtonInfo>()._Background.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                labelRect.sizeDelta = rect.sizeDelta;
                rect.anchorMin = positionInCanvas.anchorMin;
                rect.anchorMax = positionInCanvas.anchorMax;
                rect.pivot = positionInCanvas.pivot;
            }
            else
            {
                buttonGo.GetComponent<ItemButtonInfo>()._Label.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonGo.GetComponent<ItemButtonInfo>()._Label.GetComponent<RectTransform>().sizeDelta.x, buttonSize);
            }



            rect.sizeDelta = new Vector2(rect.sizeDelta.x, labelRect.sizeDelta.y);

                labelRect.anchorMin = new Vector2(0f, 0.5f);
                labelRect.anchorMax = new Vector2(1f, 0.5f);
                labelRect.pivot = new Vector2(0.5f, 0.5f);
                labelRect.offsetMin = Vector2.zero;
                labelRect.offsetMax = Vector2.zero;
                labelRect.sizeDelta = new Vector2(labelRect.sizeDelta.x, rect.sizeDelta.y);

                foregroundRect.anchorMin = Vector2.zero;
                foregroundRect.anchorMax = Vector2.one;
                foregroundRect.offsetMin = Vector2.zero;
                foregroundRect.offsetMax = Vector2.zero;

            if (buttonGo.GetComponent<ItemButtonInfo>()._LabelText.GetComponent<ScrollingText_Legacy>() != null)
                buttonGo.GetComponent<ItemButtonInfo>()._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            return buttonGo;
        }

        /// <summary>
        /// Like SetupLabelToggle but for buttons; the positional true selects isLabel in
        /// CreateColorBlock. The label panel image and the foreground are both disabled, leaving
        /// the background and the text visible.
        /// </summary>
        void SetupLabelButton(Transform parent, string label, UnityAction buttonCall, Action<ItemButtonInfo> callbackOnButton, Color? defaultButtonColor, GameObject itemGO)
        {

            itemGO.SetActive(true);
            itemGO.transform.SetParent(parent, false);
            Button button = itemGO.GetComponent<ItemButtonInfo>()._Button;
            button.onClick.AddListener(delegate () {
                buttonCall?.Invoke();
            });
            button.colors = CreateColorBlock(defaultButtonColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, true);

            UnityEngine.UI.Navigation labelnavigation = new UnityEngine.UI.Navigation();
            labelnavigation.mode = UnityEngine.UI.Navigation.Mode.None;
            button.navigation = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonNavigation;
            if (!string.IsNullOrEmpty(label)) //Only give text if there is label in the string
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = itemGO.GetComponent<ItemButtonInfo>()._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemGO.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemGO.GetComponent<ItemButtonInfo>()._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            }

            Action OnThemeChange = () => {
                itemGO.GetComponent<ItemButtonInfo>()._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
                itemGO.GetComponent<ItemButtonInfo>()._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };
            itemGO.GetComponent<ItemButtonInfo>()._OnChangeTheme = OnThemeChange;

            itemGO.GetComponent<ItemButtonInfo>()._Label.gameObject.SetActive(label != "");

            itemGO.GetComponent<ItemButtonInfo>()._Label.GetComponent<Image>().enabled = false;
            itemGO.GetComponent<ItemButtonInfo>()._Foreground.enabled = false;

            UpdateFontForText(itemGO.GetComponent<ItemButtonInfo>()._LabelText);
            if (callbackOnButton != null)
                callbackOnButton(itemGO.GetComponent<ItemButtonInfo>());
        }
        #endregion

        #region TEXT

        /// <summary>
        /// A non-empty label id is translated and registered; otherwise fallbackText is shown as it
        /// is and not added to the translation list. Header titles are white both at creation and
        /// in the theme delegate. Font size, style and alignment come from textSettings. Without a
        /// reference the width is kept and the height becomes the UI data's label item height.
        /// </summary>
        public GameObject CreateTextLabel(GameObject textPrefab, Transform parent, string fallbackText, LabelData textSettings, RectTransform positionInCanvas = null, string label = "", Action<ItemTextInfo> callbackOnText = null, bool isHeaderTitle = false)
        {

            GameObject textGO = UnityEngine.Object.Instantiate(textPrefab);
            textGO.SetActive(true);
            ItemTextInfo labelTextInfo = textGO.GetComponent<ItemTextInfo>();
            textGO.transform.SetParent(parent, false);

            if (!string.IsNullOrEmpty(label))
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = labelTextInfo._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                labelTextInfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
            }
            else
                labelTextInfo._LabelText.text = fallbackText;

            labelTextInfo._LabelText.color = isHeaderTitle == false ? AppManager.Instance._ThemeManager._CurrentTheme._FontColor : Color.white;
            
            labelTextInfo._LabelText.fontSize = textSettings._FontSize;
            labelTextInfo._LabelText.fontStyle = textSettings._FontStyle;
            labelTextInfo._LabelText.alignment = textSettings._Alignment;

            RectTransform rect = textGO.GetComponent<RectTransform>();
            RectTransform textRect = textGO.GetComponent<ItemTextInfo>()._LabelText.rectTransform;

            if (positionInCanvas != null)
            {
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.pivot = positionInCanvas.pivot;
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            } else
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, AppManager.Instance._UIData._LabelItemHeight);


            Action OnThemeChange = () => {
                labelTextInfo._LabelText.color = isHeaderTitle == false ? AppManager.Instance._ThemeManager._CurrentTheme._FontColor : Color.white;
            };
            textGO.GetComponent<ItemTextInfo>()._OnChangeTheme = OnThemeChange;

            if (textGO.GetComponent<ItemTextInfo>()._LabelText.GetComponent<ScrollingText_Legacy>() != null)
                textGO.GetComponent<ItemTextInfo>()._LabelText.GetComponent<ScrollingText_Legacy>().Initialize();
            UpdateFontForText(labelTextInfo._LabelText);

            if (callbackOnText != null)
                callbackOnText(labelTextInfo);

            return textGO;
        }
        #endregion

        #region DROPDOWNS

        /// <summary>
        /// Colours are themed at creation only when changeTheme is true, but the theme delegate is
        /// stored either way and applies dropdown colours whenever it is invoked. AddOptions
        /// appends to any options already in the prefab. Caption and item text share the login font
        /// size and are centred.
        /// </summary>
        public GameObject CreateDropdownItem(GameObject dropdownPrefab, Transform parent, List<Dropdown.OptionData> optionsData, UnityAction<int> changeOption, RectTransform positionInCanvas = null, Action<DropdownInfo> callbackOnDropdown = null, Color? defaultButtonColor = null, bool changeTheme = false)
        {
            GameObject dropdownGO = UnityEngine.Object.Instantiate(dropdownPrefab);
            Dropdown dropdown = dropdownGO.GetComponent<Dropdown>();
            if(changeTheme)
                dropdown.colors = CreateColorBlock(defaultButtonColor, isDropdown: changeTheme);
            dropdown.navigation = AppManager.Instance._ThemeManager._CurrentTheme._DropdownNavigation;

            dropdown.onValueChanged.AddListener(delegate (int intValue) {
                changeOption?.Invoke(intValue);
            });

            dropdown.AddOptions(optionsData);

            dropdownGO.SetActive(true);
            dropdownGO.transform.SetParent(parent, false);

            if(changeTheme)
            {
                dropdown.template.GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownColors.normalColor;
                dropdown.captionText.color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownTextColor;
                dropdown.itemText.color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownTextColor;
            }

            dropdown.captionText.fontSize = AppManager.Instance._UIData._LoginFontSize;
            dropdown.captionText.alignment = TextAnchor.MiddleCenter;
            dropdown.itemText.fontSize = AppManager.Instance._UIData._LoginFontSize;
            dropdown.itemText.alignment = TextAnchor.MiddleCenter;
            UpdateFontForText(dropdown.itemText);

            RectTransform rect = dropdownGO.GetComponent<RectTransform>();
            DropdownInfo dropdowninfo = dropdownGO.GetComponent<DropdownInfo>();

            // The template's preferred height fits every option plus 20: 4 options with 30-high
            // items give 4 × 30 + 20 = 140. No options gives just 20.
            float items = optionsData.Count;
            float height = items * dropdowninfo._Item.GetComponent<RectTransform>().rect.height;
            dropdowninfo._Template.gameObject.GetComponent<LayoutElement>().preferredHeight = height + 20;

            Action OnThemeChange = () => {
                ColorBlock colorBlock = AppManager.Instance._ThemeManager._CurrentTheme._DropdownColors;
                dropdowninfo._Dropdown.colors = colorBlock;
                dropdowninfo._Template.color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownColors.normalColor;
                dropdowninfo._Dropdown.captionText.color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownTextColor;
                dropdowninfo._Dropdown.itemText.color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownTextColor;
                // Each child of the list content must hold an Image at index 0 and a Text at index
                // 2; GetChild throws for a child with fewer children.
                foreach (Transform g in dropdowninfo._Content)
                {
                    if (g != null)
                    {
                        g.GetChild(0).GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownColors.normalColor;
                        g.GetChild(2).GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._DropdownTextColor;
                    }
                }
            };
            dropdowninfo._OnChangeTheme = OnThemeChange;

            if (positionInCanvas != null)
            {
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.pivot = positionInCanvas.pivot;
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            }
            if (callbackOnDropdown != null)
                callbackOnDropdown(dropdowninfo);

            return dropdownGO;
        }
        #endregion

        #region INPUT FIELDS

        /// <summary>
        /// Parents first, then themes. setdefaultcolors true keeps the prefab's colour block, but
        /// text, placeholder and navigation are still themed, and the theme delegate applies theme
        /// colours whenever it runs. A non-empty placeholderid replaces placeholderText with a
        /// registered translation.
        /// </summary>
        public GameObject CreateInputfieldItem(GameObject inputfieldPrefab, Transform parent, string placeholderText = "", UnityAction<string> textAction = null, RectTransform positionInCanvas = null, Action<InputFieldInfo> callbackOnInputfield = null, string placeholderid = "", bool setdefaultcolors = false, bool checkForInvalidChars = true)
        {
            GameObject inputGO = UnityEngine.Object.Instantiate(inputfieldPrefab);

            inputGO.transform.SetParent(parent, false);
            InputFieldInfo inputFieldinfo = inputGO.GetComponent<InputFieldInfo>();
            ColorBlock colorBlock = AppManager.Instance._ThemeManager._CurrentTheme._InputfieldColors;
            colorBlock.colorMultiplier = 1;
            if (!setdefaultcolors)
                inputFieldinfo._InputField.colors = colorBlock;
            inputFieldinfo._InputField.textComponent.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            inputFieldinfo._InputField.textComponent.fontSize = AppManager.Instance._UIData._InputFieldFontSize;
            inputFieldinfo._PlaceHolderText.text = placeholderText;
            inputFieldinfo._PlaceHolderText.fontSize = AppManager.Instance._UIData._InputFieldFontSize;
            inputFieldinfo._PlaceHolderText.color = AppManager.Instance._ThemeManager._CurrentTheme._PlaceholderColor;
            inputFieldinfo._InputField.navigation = AppManager.Instance._ThemeManager._CurrentTheme._InputfieldNavigation;

            if (placeholderid != "")
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = inputFieldinfo._PlaceHolderText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = placeholderid;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                inputFieldinfo._PlaceHolderText.text = LanguagesController.Instance.ReturnTranslationofId(placeholderid, LanguagesController.Instance._SelectedLanguage);
            }

            // With checkForInvalidChars on, trailing characters from the UI data's invalid set are
            // stripped using SetTextWithoutNotify, which does not raise this listener again. Only
            // the end is trimmed: if the set held '#', "ab#" becomes "ab" but "a#b" is left as it
            // is. textAction receives the event's value, which is the text before trimming.
            inputFieldinfo._InputField.onValueChanged.AddListener(delegate (string text) {
                if(checkForInvalidChars)
                    inputFieldinfo._InputField.SetTextWithoutNotify(inputFieldinfo._InputField.text.TrimEnd(AppManager.Instance._UIData._InvalidChars));
                textAction?.Invoke(text);
            });
            // In VR an OpenKeyboard component is added to the input field's object; otherwise
            // nothing is added.
            if(AppManager.Instance._IsVR)
                inputFieldinfo._InputField.gameObject.AddComponent<OpenKeyboard>();

            RectTransform rect = inputGO.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.pivot = positionInCanvas.pivot;
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            }
            UpdateFontForText(inputFieldinfo._PlaceHolderText);
            Action OnThemeChange = () => {
                ColorBlock HomeColors = AppManager.Instance._ThemeManager._CurrentTheme._InputfieldColors;
                HomeColors.colorMultiplier = 1;
                inputFieldinfo._InputField.colors = HomeColors;
                inputFieldinfo._InputField.textComponent.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                inputFieldinfo._PlaceHolderText.color = AppManager.Instance._ThemeManager._CurrentTheme._PlaceholderColor;
            };
            inputFieldinfo._OnChangeTheme = OnThemeChange;
            
            if (callbackOnInputfield != null)
                callbackOnInputfield(inputFieldinfo);

            return inputGO;
        }

        #endregion
        #region IMAGES

        /// <summary>
        /// An empty icon id keeps the prefab sprite. The initial tint is defaultColor or, if none
        /// is given, the font colour; the theme delegate sets the panel default colour instead,
        /// whichever was used at creation.
        /// </summary>
        public GameObject CreateImageItem(GameObject imagePrefab, Transform parent, string iconID, RectTransform positionInCanvas = null, Action<ItemImageInfo> callbackOnImage = null, Color? defaultColor = null)
        {
            GameObject imageGO = UnityEngine.Object.Instantiate(imagePrefab);

            imageGO.transform.SetParent(parent, false);
            ItemImageInfo itemImageInfo = imageGO.GetComponent<ItemImageInfo>();
            Image itemImage = itemImageInfo._ItemImage;
            itemImage.preserveAspect = true;
            if (iconID != "")
                itemImage.sprite = GetWhiteIcon(iconID);
            
            RectTransform rect = imageGO.GetComponent<RectTransform>();

            if (positionInCanvas != null)
            {
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.pivot = positionInCanvas.pivot;
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            }
            itemImage.color = defaultColor == null ? AppManager.Instance._ThemeManager._CurrentTheme._FontColor : defaultColor.Value;

            Action OnThemeChange = () => {
                itemImage.color = AppManager.Instance._ThemeManager._CurrentTheme._PanelDefaultColor;
            };
            imageGO.GetComponent<ItemImageInfo>()._OnChangeTheme = OnThemeChange;

            if (callbackOnImage != null)
                callbackOnImage(itemImageInfo);

            return imageGO;
        }
        #endregion

        #region DIVIDER
        /// <summary>
        /// Instantiates the divider from the UI data. On phones the rotation is reset and width and
        /// height are swapped, with the first child matched, so 2 by 300 becomes 300 by 2. A
        /// reference rect is applied after the swap, so its size wins. No theme delegate or
        /// callback is attached.
        /// </summary>
        public GameObject CreateMenuDivider(Transform parent, float offset = 0f, RectTransform positionInCanvas = null)
        {
            GameObject dividerGO = UnityEngine.Object.Instantiate(AppManager.Instance._UIData._MenuDivider);
            dividerGO.transform.SetParent(parent, false);

            RectTransform menuDivideRect = dividerGO.GetComponent<RectTransform>();
            if (AppManager.Instance._IsPhone)
            {
                dividerGO.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                Vector2 sizeHolder = menuDivideRect.sizeDelta;
                menuDivideRect.sizeDelta = new Vector2(sizeHolder.y, sizeHolder.x);
                dividerGO.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = menuDivideRect.sizeDelta;
            }

            // The line offset is applied before any reference layout.
            dividerGO.GetComponent<MenuDivider>().SetLineOffset(offset);
            if (positionInCanvas != null)
            {
                menuDivideRect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                menuDivideRect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                menuDivideRect.pivot = positionInCanvas.pivot;
                menuDivideRect.anchoredPosition = positionInCanvas.anchoredPosition;
                menuDivideRect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            }
            return dividerGO;
        }
        #endregion
        #region DESCRIPTION

        /// <summary>
        /// The colour is the secondary-language colour or the font colour, chosen again by the same
        /// flag in the theme delegate. An empty or null label gives empty text with nothing
        /// registered for translation. The font update runs after the text and layout are set.
        /// </summary>
        public GameObject CreateDescriptionText(GameObject descriptiontextprefab, Transform parent, LabelData textSettings, RectTransform positionInCanvas = null, string label = "", Action<DescriptionTextInfo> callbackontext = null, bool secondarylang = false)
        {

            GameObject textGO = UnityEngine.Object.Instantiate(descriptiontextprefab);
            textGO.SetActive(true);
            textGO.transform.SetParent(parent, false);
            DescriptionTextInfo descriptiontextinfo = textGO.GetComponent<DescriptionTextInfo>();

            if (secondarylang)
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SecondaryLanguageColor;
            else
                descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            descriptiontextinfo._LabelText.fontSize = textSettings._FontSize;
            descriptiontextinfo._LabelText.fontStyle = textSettings._FontStyle;
            descriptiontextinfo._LabelText.alignment = textSettings._Alignment;

            if (!string.IsNullOrEmpty(label))
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = descriptiontextinfo._LabelText;
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                descriptiontextinfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
            }
            else
                descriptiontextinfo._LabelText.text = "";

            if (positionInCanvas != null)
            {
                // The info component and the RectTransform live on the same root object, so this
                // is the root's RectTransform.
                RectTransform rect = textGO.GetComponent<DescriptionTextInfo>().GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.pivot = positionInCanvas.pivot;
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                rect.sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
            }

            Action OnThemeChange = () => {
                if (secondarylang)
                    descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._SecondaryLanguageColor;
                else
                    descriptiontextinfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            };
            UpdateFontForText(descriptiontextinfo._LabelText);
            descriptiontextinfo._OnChangeTheme = OnThemeChange;

            if (callbackontext != null)
                callbackontext(descriptiontextinfo);
            return textGO;
        }
        #endregion
        #region PART TOOLS
        /// <summary>
        /// Builds a part tool toggle from the UI data's prefab. After setup and the optional
        /// reference layout, the background is always stretched to fill the root with zero offsets,
        /// so its final size follows the root; the sizeDelta assigned from the reference is
        /// superseded by that stretch, while the checkmark keeps the reference size.
        /// </summary>
        public GameObject CreatePartToolPrefab(Transform parent, UnityAction<bool> togglecall, string iconid, string label = "", RectTransform positionInCanvas = null, string secondaryiconid = "", Color? defaultToggleColor = null, Action<PartToggleInfo> callbackonparttoggle = null)
        {
            GameObject itemToggleGO = UnityEngine.Object.Instantiate(AppManager.Instance._UIData._PartTogglePrefab);

            SetupPartToggle(parent, label, togglecall, iconid, callbackonparttoggle, defaultToggleColor, itemToggleGO, secondaryiconid);

            PartToggleInfo itemToggleInfo = itemToggleGO.GetComponent<PartToggleInfo>();

            if (positionInCanvas != null)
            {
                RectTransform rect = itemToggleInfo.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                itemToggleInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                itemToggleInfo._Checkmark.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                rect.pivot = positionInCanvas.pivot;
                rect.sizeDelta = positionInCanvas.sizeDelta;
            }

            itemToggleInfo._Background.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            itemToggleInfo._Background.GetComponent<RectTransform>().anchorMax = Vector2.one;
            itemToggleInfo._Background.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            itemToggleInfo._Background.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            return itemToggleGO;
        }

        /// <summary>
        /// The label is first set as given and then, when non-empty, replaced by its translation
        /// and registered. The icon Image is added at runtime to the image slot, so the slot object
        /// must not already carry a Graphic; it ignores raycasts so clicks reach the toggle. A
        /// secondary id sets two-icon padding before the second Image is added.
        /// </summary>
        void SetupPartToggle(Transform parent, string label, UnityAction<bool> toggleCall, string iconid, Action<PartToggleInfo> callbackOnToggle, Color? defaultToggleColor, GameObject part, string secondaryid = "", bool changelabel = false)
        {

            part.SetActive(true);
            part.transform.SetParent(parent, false);
            PartToggleInfo itemToggleInfo = part.GetComponent<PartToggleInfo>();
                itemToggleInfo._Toggle.onValueChanged.AddListener(delegate (bool status) {
                    toggleCall?.Invoke(status);
                });
            Toggle toggle = itemToggleInfo._Toggle;
            toggle.colors = CreateColorBlock(defaultToggleColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, true);

            UnityEngine.UI.Navigation labelnavigation = new UnityEngine.UI.Navigation();
            labelnavigation.mode = UnityEngine.UI.Navigation.Mode.None;
            toggle.navigation = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonNavigation;
            itemToggleInfo._Checkmark.color = _SelectionColor;

            itemToggleInfo._LabelText.text = label;

            if (!string.IsNullOrEmpty(label))
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = itemToggleInfo._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemToggleInfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemToggleInfo._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            }

            itemToggleInfo._ImagePositionRect.gameObject.AddComponent<Image>().sprite = GetWhiteIcon(iconid);
            itemToggleInfo._ImagePositionRect.gameObject.GetComponent<Image>().raycastTarget = false;
            itemToggleInfo._ImagePositionRect.gameObject.SetActive(true);
            // All part tool labels use the font size from the UI data, replacing the prefab's
            // size.
            itemToggleInfo._LabelText.fontSize = AppManager.Instance._UIData._PartToolButtonFontSize;

            if(secondaryid != "")
            {
                itemToggleInfo.SetPaddingForTwoIcons();
                itemToggleInfo._SecondImagePositionRect.gameObject.AddComponent<Image>().sprite = GetWhiteIcon(secondaryid);
                itemToggleInfo._SecondImagePositionRect.gameObject.GetComponent<Image>().raycastTarget = false;
            }

            Action OnThemeChange = () => {
                itemToggleInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                itemToggleInfo._Toggle.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
            };

            UpdateFontForText(itemToggleInfo._LabelText);
            itemToggleInfo._OnChangeTheme = OnThemeChange;

            if (callbackOnToggle != null)
                callbackOnToggle(itemToggleInfo);
        }

        /// <summary>
        /// Button version with the same layout: the background is stretched to fill after the
        /// reference is applied. forceTwoIconPadding applies the two-icon padding even with a
        /// single icon; when a secondary id is also given, SetPaddingForTwoIcons runs twice.
        /// </summary>
        public GameObject CreatePartToolButton(Transform parent, UnityAction buttonCall, string iconid, string label = "", RectTransform positionInCanvas = null, string secondaryiconid = "", Color? defaultToggleColor = null, bool forceTwoIconPadding = false, Action<PartButtonInfo> callbackonparttoggle = null)
        {
            GameObject itemToggleGO = UnityEngine.Object.Instantiate(AppManager.Instance._UIData._PartButtonPrefab);

            SetupPartButton(parent, label, buttonCall, iconid, callbackonparttoggle, defaultToggleColor, itemToggleGO, secondaryiconid);

            PartButtonInfo itemButtonInfo = itemToggleGO.GetComponent<PartButtonInfo>();

            if (positionInCanvas != null)
            {
                RectTransform rect = itemButtonInfo.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                itemButtonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                rect.pivot = positionInCanvas.pivot;
                rect.sizeDelta = positionInCanvas.sizeDelta;
            }

            itemButtonInfo._Background.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            itemButtonInfo._Background.GetComponent<RectTransform>().anchorMax = Vector2.one;
            itemButtonInfo._Background.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            itemButtonInfo._Background.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            if (forceTwoIconPadding)
                itemButtonInfo.SetPaddingForTwoIcons();

            return itemToggleGO;
        }

        /// <summary>
        /// Same wiring as SetupPartToggle for a button, except that the image slot is not activated
        /// here, so its visibility stays as in the prefab.
        /// </summary>
        void SetupPartButton(Transform parent, string label, UnityAction buttonCall, string iconid, Action<PartButtonInfo> callbackOnToggle, Color? defaultToggleColor, GameObject part, string secondaryid = "", bool changelabel = false)
        {

            part.SetActive(true);
            part.transform.SetParent(parent, false);
            PartButtonInfo itemToggleInfo = part.GetComponent<PartButtonInfo>();
            itemToggleInfo._Button.onClick.AddListener(delegate() {
                buttonCall?.Invoke();
            });
            
            Button button = itemToggleInfo._Button;
            button.colors = CreateColorBlock(defaultToggleColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, true);

            UnityEngine.UI.Navigation labelnavigation = new UnityEngine.UI.Navigation();
            labelnavigation.mode = UnityEngine.UI.Navigation.Mode.None;
            button.navigation = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonNavigation;

            itemToggleInfo._LabelText.text = label;

            if (!string.IsNullOrEmpty(label))
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = itemToggleInfo._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                itemToggleInfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                itemToggleInfo._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            }

            itemToggleInfo._ImagePositionRect.gameObject.AddComponent<Image>().sprite = GetWhiteIcon(iconid);
            itemToggleInfo._ImagePositionRect.gameObject.GetComponent<Image>().raycastTarget = false;
            itemToggleInfo._LabelText.fontSize = AppManager.Instance._UIData._PartToolButtonFontSize;

            if (secondaryid != "")
            {
                itemToggleInfo.SetPaddingForTwoIcons();
                itemToggleInfo._SecondImagePositionRect.gameObject.AddComponent<Image>().sprite = GetWhiteIcon(secondaryid);
                itemToggleInfo._SecondImagePositionRect.gameObject.GetComponent<Image>().raycastTarget = false;
            }

            Action OnThemeChange = () => {
                itemToggleInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                itemToggleInfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
            };
            UpdateFontForText(itemToggleInfo._LabelText);
            itemToggleInfo._OnChangeTheme = OnThemeChange;

            if (callbackOnToggle != null)
                callbackOnToggle(itemToggleInfo);
        }

        /// <summary>
        /// Same construction and background stretch as CreatePartToolButton, using the exam-verse
        /// prefab from the UI data.
        /// </summary>
        public GameObject CreateExamVerseButton(Transform parent, UnityAction buttonCall, string iconid, string label = "", RectTransform positionInCanvas = null, string secondaryId = "", Color? defaultToggleColor = null, bool forceTwoIconPadding = false, Action<ExamVerseButtonInfo> callbackonbutton = null)
        {
            GameObject itemToggleGO = UnityEngine.Object.Instantiate(AppManager.Instance._UIData._ExamVerseButtonPrefab);

            SetUpExamVerseButton(parent, label, buttonCall, iconid, callbackonbutton, defaultToggleColor, itemToggleGO, secondaryId);

            ExamVerseButtonInfo itembuttonInfo = itemToggleGO.GetComponent<ExamVerseButtonInfo>();

            if (positionInCanvas != null)
            {
                RectTransform rect = itembuttonInfo.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(positionInCanvas.anchorMin.x, positionInCanvas.anchorMin.y);
                rect.anchorMax = new Vector2(positionInCanvas.anchorMax.x, positionInCanvas.anchorMax.y);
                rect.anchoredPosition = positionInCanvas.anchoredPosition;
                itembuttonInfo._Background.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(positionInCanvas.sizeDelta.x, positionInCanvas.sizeDelta.y);
                rect.pivot = positionInCanvas.pivot;
                rect.sizeDelta = positionInCanvas.sizeDelta;
            }
            itembuttonInfo._Background.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            itembuttonInfo._Background.GetComponent<RectTransform>().anchorMax = Vector2.one;
            itembuttonInfo._Background.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            itembuttonInfo._Background.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            return itemToggleGO;
        }
        /// <summary>
        /// Single-icon setup: one Image added to the image slot with raycasts off, the part tool
        /// font size, a translated label when non-empty, and a theme delegate that restores the
        /// label button colours and font colour.
        /// </summary>
        void SetUpExamVerseButton(Transform parent, string label, UnityAction buttonCall, string iconid, Action<ExamVerseButtonInfo> callbackOnToggle, Color? defaultToggleColor, GameObject part, string secondaryid = "", bool changelabel = false)
        {

            part.SetActive(true);
            part.transform.SetParent(parent, false);
            ExamVerseButtonInfo examVerseButtonInfo = part.GetComponent<ExamVerseButtonInfo>();
            examVerseButtonInfo._Button.onClick.AddListener(delegate () {
                buttonCall?.Invoke();
            });

            Button button = examVerseButtonInfo._Button;
            button.colors = CreateColorBlock(defaultToggleColor ?? AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors.normalColor, true);

            UnityEngine.UI.Navigation labelnavigation = new UnityEngine.UI.Navigation();
            labelnavigation.mode = UnityEngine.UI.Navigation.Mode.None;
            button.navigation = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonNavigation;

            examVerseButtonInfo._LabelText.text = label;

            if (!string.IsNullOrEmpty(label))
            {
                TranslatedText pair = new TranslatedText();
                pair._LabelText = examVerseButtonInfo._LabelText;
                UpdateFontForText(pair._LabelText);
                pair._TextId = label;
                LanguagesController.Instance._TextsToTranslate.Add(pair);
                examVerseButtonInfo._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(label, LanguagesController.Instance._SelectedLanguage);
                examVerseButtonInfo._LabelText.GetComponent<Text>().color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
            }

            examVerseButtonInfo._ImagePositionRect.gameObject.AddComponent<Image>().sprite = GetWhiteIcon(iconid);
            examVerseButtonInfo._ImagePositionRect.gameObject.GetComponent<Image>().raycastTarget = false;
            examVerseButtonInfo._LabelText.fontSize = AppManager.Instance._UIData._PartToolButtonFontSize;

            Action OnThemeChange = () => {
                examVerseButtonInfo._LabelText.color = AppManager.Instance._ThemeManager._CurrentTheme._FontColor;
                examVerseButtonInfo._Button.colors = AppManager.Instance._ThemeManager._CurrentTheme._LabelButtonColors;
            };
            UpdateFontForText(examVerseButtonInfo._LabelText);
            examVerseButtonInfo._OnChangeTheme = OnThemeChange;

            if (callbackOnToggle != null)
                callbackOnToggle(examVerseButtonInfo);
        }
        #endregion

        public void UpdateButtonVisuals(GameObject updateButton, bool favourite = false)
        {
        }

        public void PurchaseFunction(FunctionData purchasedFunction)
        {
        }

        /// <summary>
        /// Forces the toggle on without raising onValueChanged, so toggleCall and the colour and
        /// sprite listeners do not run. It then shows the secondary sprite directly, only when a
        /// MenuToggleInfo is present; the stored colour delegate is not called, so the background
        /// colour stays as it was.
        /// </summary>
        public void SetItemToggleIsOnWithouNotify(Toggle toggle, string secondarySpriteId)
        {
            toggle.SetIsOnWithoutNotify(true);
            MenuToggleInfo info = toggle.GetComponent<MenuToggleInfo>();
            if (info)
                info._Icon.sprite = GetWhiteIcon(secondarySpriteId);
        }

        /// <summary>
        /// Must complete before any widget is created: it fills the icon dictionary and captures
        /// the selection colour that setups apply to checkmarks. Sprites are requested for a single
        /// label, so handles[0] holds that label's results, each keyed by its asset name.
        /// _SelectionColor is read once here, and the theme delegates set checkmarks from the
        /// current theme rather than updating this field. The final yield waits one more frame.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {

            yield return LoadAddressablesRemote.LoadAssetsByLabels<Sprite>(new List<string>() { "whiteicons" }, (handles)=> {
                foreach (AsyncOperationHandle<Sprite> handle in handles[0])
                {
                    _whiteIcons.Add(handle.Result.name, handle.Result);
                }
            });

            _SelectionColor = AppManager.Instance._ThemeManager._CurrentTheme._SelectionColor;
            yield return null;
        }

        #endregion
    }
}
