/*
 * Drives one shared modal dialogue panel. InitializeFeature builds its title, description, input
 * field and four buttons through AppUIManager and registers them for theming. Each Open method
 * then shows the parts that one dialogue shape needs, sets translated texts and attaches click
 * listeners. ResetDialogue is the common teardown: it closes the panel, removes every button
 * listener, blanks texts, restores default labels and destroys the selection entries kept in
 * tempList. Answer handlers run ResetDialogue before the caller's callback. InitializeFeature has
 * to finish before any Open call, because the Open methods use the title, description, input and
 * button objects it assigns.
 */
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using Languages;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives as a single Instance. The IFeature coroutines InitializeFeature and DestroyFeature add it
/// to, and clear, the theme manager's "Dialogue" panel list.
/// </summary>
public class DialogueUIManager : PanelBase, IFeature
{
    // Description 
    [SerializeField] private RectTransform _descriptionRect;
    /// <summary>
    /// Replaced in InitializeFeature by the created description label, whose DescriptionTextInfo
    /// text each Open method sets and ResetDialogue blanks.
    /// </summary>
    [SerializeField] private GameObject _descriptionText;

    // Buttons
    [SerializeField] private GameObject _button0;
    /// <summary>
    /// The button fields are overwritten by the buttons InitializeFeature creates. _button0 and
    /// _button1 act as the pair of answer buttons, _button2 as the single confirm or back button,
    /// and _button3 as the fourth answer in OpenMultipleAnswerDialogue.
    /// </summary>
    [SerializeField] private GameObject _button1;
    [SerializeField] private GameObject _button2;
    [SerializeField] private GameObject _button3;

    /// <summary>
    /// Each rect gives the layout, and its sizeDelta.y the height, of a created button.
    /// _buttonRect1 sizes the button stored in _button2, and _buttonRect2 sizes the one stored in
    /// _button1.
    /// </summary>
    [SerializeField] private RectTransform _buttonRect0;
    [SerializeField] private RectTransform _buttonRect1;
    [SerializeField] private RectTransform _buttonRect2;
    [SerializeField] private RectTransform _ButtonRect3;

    // User Input
    [SerializeField] private InputField _userInput;
    /// <summary>
    /// _userInput and _userInputPrompt are reassigned from the input field built with this rect,
    /// and ResetDialogue blanks both texts.
    /// </summary>
    [SerializeField] private RectTransform _userInputRect;
    [SerializeField] private Text _userInputPrompt;

    // Title
    [SerializeField] private GameObject _header;
    /// <summary>
    /// Replaced by the header label created in InitializeFeature; it stays hidden unless an Open
    /// call passes a titleText.
    /// </summary>
    [SerializeField] private GameObject _title;
    [SerializeField] private RectTransform _titleRect;

    // Panel
    [SerializeField] private GameObject _dialogueButtonHolder;
    /// <summary>
    /// Parent of the created input field, and the Image recoloured with the panel colour in
    /// IntializeUITheme.
    /// </summary>
    [SerializeField] private GameObject _dialoguePanel;

    // Selection
    [SerializeField] private GameObject _selectionScrollView;
    [SerializeField] private GameObject _selectionButtonPrefab;
    [SerializeField] private GameObject _selectionTogglePrefab;
    /// <summary>
    /// Parents both the instantiated selection buttons and the multiselection toggles, which are
    /// shown through _selectionScrollView.
    /// </summary>
    [SerializeField] private Transform _selectionHolder;
    [SerializeField] private Image _availableTagsScrollbarHandle;
    [SerializeField] private RectTransform _chooseTagsTitleRect;

    /// <summary>
    /// Set by the first Awake; later instances leave it unchanged.
    /// </summary>
    public static DialogueUIManager Instance { get; private set; }
    /// <summary>
    /// Holds this same component, which InitializeFeature registers with the theme manager.
    /// </summary>
    private DialogueUIManager _dialogueUIManager;

    [SerializeField] private CanvasGroup _canvasGroup;
    /// <summary>
    /// Each created widget's info object is added here by its creation callback, and SetUiTheme
    /// calls _OnChangeTheme on every entry.
    /// </summary>
    public List<UIInfoBase> _ColoredElements = new List<UIInfoBase>();
    /// <summary>
    /// Objects created for one list dialogue; ResetDialogue destroys them all and empties the list.
    /// </summary>
    List<GameObject> tempList = new List<GameObject>();

    public override void Awake()
    {
        base.Awake();
        // Singleton Setup

        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject, and Instance keeps
            // pointing at the first one.
            Destroy(this);
        }
    }

    /// <summary>
    /// Builds the widgets in order: title, description, input field, buttons, tag title, fourth
    /// button. It then resets the dialogue into its hidden default state and applies the current
    /// theme.
    /// </summary>
    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _dialogueUIManager = this;
        // Registers this panel under the "Dialogue" key; DestroyFeature clears that list.
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Dialogue"].Add(_dialogueUIManager);
        // The header is created with empty text and stored as _title, and the Open methods later
        // fill and show it.
        GameObject header = AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _header.transform, "", AppManager.Instance._UIData._HeaderTextSettings, _titleRect, null, UIInfo => _ColoredElements.Add(UIInfo));
        _title = header;
            // The description is centred at size 20. Its ContentSizeFitter sets the text's height
            // to its preferred height, so the label grows with the message length.
            GameObject text = AppUIManager.Instance.CreateDescriptionText(AppManager.Instance._UIData._DescriptionPrefab, _descriptionRect.gameObject.transform, AppManager.Instance._UIData._BodyTextSettings, _descriptionRect, "Enter Scene Name", textinfo =>
            {
                textinfo._LabelText.alignment = TextAnchor.MiddleCenter;
                textinfo._LabelText.fontSize = 20;
                textinfo._LabelText.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                _ColoredElements.Add(textinfo);
            });
        // Phones override that size with 40 after creation.
        if (AppManager.Instance._IsPhone){
            text.GetComponent<UnityEngine.UI.Text>().fontSize= 40;
        }
        _descriptionText = text;
        // The creation callback copies the new InputField and its placeholder Text into _userInput
        // and _userInputPrompt, which the Open methods and ResetDialogue use.
        AppUIManager.Instance.CreateInputfieldItem(AppManager.Instance._UIData._InputfieldPrefab, _dialoguePanel.transform, "Enter Scene Name", null, _userInputRect, inputfieldInfo =>
        {
            _userInput = inputfieldInfo._InputField;
            _userInputPrompt = inputfieldInfo._PlaceHolderText;
            _ColoredElements.Add(inputfieldInfo);
        });

        // Buttons
        GameObject button0 = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _dialogueButtonHolder.transform, "MM084", () => { }, _buttonRect0.sizeDelta.y, _buttonRect0, labelbuttoninfo => _ColoredElements.Add(labelbuttoninfo));
        // Button font sizes: VR gets 25, phones take _DialogueFontSize from UIData, and other
        // platforms keep the prefab size. The empty click handlers do nothing; each Open method
        // adds the real listeners.
        if (AppManager.Instance._IsVR)
        {
            button0.GetComponentInChildren<Text>().fontSize = 25;
        }
        else if(AppManager.Instance._IsPhone)
        {
            button0.GetComponentInChildren<Text>().fontSize = AppManager.Instance._UIData._DialogueFontSize;
        }
        
        _button0 = button0;

        GameObject button2 = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _dialogueButtonHolder.transform, "MM084", () => { }, _buttonRect2.sizeDelta.y, _buttonRect2, labelbuttoninfo => _ColoredElements.Add(labelbuttoninfo));
        if (AppManager.Instance._IsVR)
        {
            button2.GetComponentInChildren<Text>().fontSize = 25;
        }
        else if (AppManager.Instance._IsPhone)
        {
            button2.GetComponentInChildren<Text>().fontSize = AppManager.Instance._UIData._DialogueFontSize;
        }
        // Creation order under _dialogueButtonHolder is _button0, _button1, _button2, _button3.
        // The local button2 is stored as _button1, and the local button1 as _button2.
        _button1 = button2;
        GameObject button1 = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _dialogueButtonHolder.transform, "MM084", () => { }, _buttonRect1.sizeDelta.y, _buttonRect1, labelbuttoninfo => _ColoredElements.Add(labelbuttoninfo));
        if (AppManager.Instance._IsVR)
        {
            button1.GetComponentInChildren<Text>().fontSize = 25;
        }
        else if (AppManager.Instance._IsPhone)
        {
            button1.GetComponentInChildren<Text>().fontSize = AppManager.Instance._UIData._DialogueFontSize;
        }
        _button2 = button1;

        //Multiselection - choose tags
        AppUIManager.Instance.CreateTextLabel(AppManager.Instance._UIData._LabelPrefab, _chooseTagsTitleRect.parent, "Choose Tag(s)", AppManager.Instance._UIData._HeaderTextSettings, _chooseTagsTitleRect, "Choose Tag(s)", labelInfo => _ColoredElements.Add(labelInfo));

        // The fourth button starts with an empty label, and its label object is switched on
        // explicitly so a text set later by OpenMultipleAnswerDialogue is visible.
        GameObject button3 = AppUIManager.Instance.CreateLabelButton(AppManager.Instance._UIData._ItemButtonPrefab, _dialogueButtonHolder.transform, "", () => { }, _ButtonRect3.sizeDelta.y, _ButtonRect3, labelbuttoninfo => {
        labelbuttoninfo._Label.SetActive(true);
        _ColoredElements.Add(labelbuttoninfo);
        });
        _button3 = button3;
        if (AppManager.Instance._IsVR)
        {
            _button3.GetComponentInChildren<Text>().fontSize = 25;
        }
        else if (AppManager.Instance._IsPhone)
        {
            button3.GetComponentInChildren<Text>().fontSize = AppManager.Instance._UIData._DialogueFontSize;
        }

        // ResetDialogue needs every widget above to exist. It hides the answer buttons, input and
        // list, closes the panel and writes the default labels.
        ResetDialogue();
        // Applies panel colours from the theme current at start-up.
        IntializeUITheme(AppManager.Instance._ThemeManager._CurrentTheme);
        yield return null;
    }

    /// <summary>
    /// Opens dialogue panel with ok button
    /// </summary>
    /// <param name="message"></param>
    /// <param name="onOkClicked"></param>
    /// <param name="okButtonText"></param>
    /// <param name="titleText"></param>
    /// <param name="replacedString"></param>
    /// <param name="replaceStringWith"></param>
    public void OpenOkDialogue(string message, Action onOkClicked = null, string okButtonText = null, string titleText = null, string replacedString = null, string replaceStringWith = null)
    {
        // Resetting first drops listeners left by an earlier dialogue, so only the ones added
        // below fire.
        ResetDialogue();
        OpenPanel();

        _button0.SetActive(false);
        _button1.SetActive(false);
        _button3.SetActive(false);
        // ResetDialogue does not change _button2's active state, so every Open method sets it
        // explicitly; here it is the only visible button.
        _button2.SetActive(true);
        _userInput.gameObject.SetActive(false);

        // The substitution runs on the translated text. For example, if the translation reads
        // "Delete {0}?", passing "{0}" and "File" gives "Delete File?"; a null replaceStringWith
        // removes the matches.
        string localeMessage = replacedString == null ?
            LanguagesController.Instance.ReturnTranslationofId(message) :
            LanguagesController.Instance.ReturnTranslationofId(message).Replace(replacedString, replaceStringWith);

        _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = localeMessage;
        // The title text is always written, but the title is only shown when titleText is
        // non-null.
        _title.GetComponent<ItemTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(titleText);
        _title.SetActive(titleText != null);

        // Only the OK label is supplied, and a null okButtonText makes it read "Ok". Nulls for the
        // others reapply the default labels and clear the input placeholder.
        SetButtonTexts(null, null, okButtonText, null, null);

        _button2.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            // ResetDialogue runs first, so a dialogue opened from inside onOkClicked stays open.
            ResetDialogue();
            onOkClicked?.Invoke();
        } );
    }

    /// <summary>
    /// Opens dialogue panel with yes no buttons
    /// </summary>
    /// <param name="message"></param>
    /// <param name="onButton0Clicked">Action for yes button</param>
    /// <param name="OnButton1Clicked">Action for no button</param>
    /// <param name="onButton0Text"></param>
    /// <param name="onButton1Text"></param>
    /// <param name="titleText"></param>
    /// <param name="replacedString"></param>
    /// <param name="replaceStringWith"></param>
    public void OpenYesNoDialogue(string message, Action onButton0Clicked, Action OnButton1Clicked = null,
        string onButton0Text = null, string onButton1Text = null, string titleText = null,
        string replacedString = null, string replaceStringWith = null)
    {
        // Same layout as OpenOkDialogue, but with _button0 and _button1 visible and _button2
        // hidden.
        ResetDialogue();
        OpenPanel();

        _button0.SetActive(true);
        _button1.SetActive(true);
        _button2.SetActive(false);
        _button3.SetActive(false);
        _userInput.gameObject.SetActive(false);

        string localeMessage = replacedString == null ?
            LanguagesController.Instance.ReturnTranslationofId(message) :
            LanguagesController.Instance.ReturnTranslationofId(message).Replace(replacedString, replaceStringWith);

        _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = localeMessage;
        _title.GetComponent<ItemTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(titleText);
        _title.SetActive(titleText != null);

        // Null texts fall back to the translation ids "MM0176" for _button0 and "MM0177" for
        // _button1.
        SetButtonTexts(onButton0Text, onButton1Text, null, null, null);

        _button0.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            // The reset runs before the callback, so a dialogue opened from it stays open.
            ResetDialogue();
            onButton0Clicked?.Invoke();
        } );

        _button1.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            // The second button follows the same reset-then-callback order as the first.
            ResetDialogue();
            OnButton1Clicked?.Invoke();
        });
    }

    /// <summary>
    /// Open dialogue panel with Input field and 2 answer buttons.
    /// </summary>
    /// <param name="displayMessage"></param>
    /// <param name="onSuccessfullValidation"></param>
    /// <param name="onButton0Text"></param>
    /// <param name="onButton1Text"></param>
    /// <param name="onButton2Text"></param>
    /// <param name="checkValidYesAction">Check user input for validation, by default all inputs are valid</param>
    /// <param name="validationErrorMessage"></param>
    /// <param name="onNoClicked"></param>
    /// <param name="userInputPrompt"></param>
    /// <param name="titleText"></param>
    public void OpenUserInputDialogue(string displayMessage, Action<string> onSuccessfullValidation, string onButton0Text = null, string onButton1Text = null, string onButton2Text = null, Func<string, bool> checkValidYesAction = null, string validationErrorMessage = null, Action onNoClicked = null, string userInputPrompt = null, string titleText = null)
    {
        // Shows the two answer buttons and the input field. _button2 stays hidden until validation
        // fails and then acts as a back button.
        OpenPanel();

        _button0.SetActive(true);
        _button1.SetActive(true);
        _button2.SetActive(false);
        _button3.SetActive(false);
        _userInput.gameObject.SetActive(true);

        _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(displayMessage);
        _title.GetComponent<ItemTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(titleText);
        _title.SetActive(titleText != null);

        SetButtonTexts(onButton0Text, onButton1Text, onButton2Text, userInputPrompt, null);

        // A null checkValidYesAction accepts any text, including an empty one; otherwise the
        // delegate decides.
        _button0.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            //if there is no check action, or has a check action and the check is correct, 
            if (checkValidYesAction == null)
            {
                // The text is copied before ResetDialogue, which sets _userInput.text to empty, so
                // the callback receives what the user typed.
                string tempText = string.Copy(_userInput.text);
                ResetDialogue();
                onSuccessfullValidation?.Invoke(tempText);
            }
            else if (checkValidYesAction.Invoke(_userInput.text))
            {
                string tempText = string.Copy(_userInput.text);
                ResetDialogue();
                onSuccessfullValidation?.Invoke(tempText);
            }
            else
            {
                //change description and button
                _button0.gameObject.SetActive(false);
                _button1.gameObject.SetActive(false);
                _button2.gameObject.SetActive(true);

                // On failure the panel stays open with its listeners intact. The input is hidden
                // but not cleared, so the back button can bring it back with the typed text.
                _userInput.gameObject.SetActive(false);
                // Without a custom message, the translation id "ERROR" is shown.
                if (validationErrorMessage != null)
                {
                    _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(validationErrorMessage);
                }
                else
                {
                    _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("ERROR");
                }
            }
        } );

        // create back button
        _button2.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            //hide buttons, change description
            _button0.SetActive(true);
            _button1.SetActive(true);
            _button2.SetActive(false);

            // Back restores the original prompt view, and _userInput still holds the rejected text
            // for editing.
            _userInput.gameObject.SetActive(true);
            _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(displayMessage);
        } );


        // The second button cancels: reset, then onNoClicked.
        _button1.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            onNoClicked?.Invoke();
        } );
    }

    /// <summary>
    /// Opens dialogue panel with up to 4 buttons.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="onButton0Clicked"></param>
    /// <param name="onButton1Clicked"></param>
    /// <param name="onButton2Clicked"></param>
    /// <param name="onButton3Clicked"></param>
    /// <param name="button0Text"></param>
    /// <param name="button1Text"></param>
    /// <param name="button2Text"></param>
    /// <param name="button3Text"></param>
    /// <param name="titleText"></param>
    /// <param name="replacedString"></param>
    /// <param name="replaceStringWith"></param>
    public void OpenMultipleAnswerDialogue(string message, Action onButton0Clicked, Action onButton1Clicked = null, Action onButton2Clicked = null, Action onButton3Clicked = null,
        string button0Text = null, string button1Text = null, string button2Text = null, string button3Text = null, string titleText = null,
        string replacedString = null, string replaceStringWith = null)
    {
        // Shows all four buttons and the message. The fourth button keeps whatever label it last
        // had unless button3Text is given, because neither SetButtonTexts nor ResetDialogue
        // changes _button3's text on null.
        OpenPanel();

        _button0.SetActive(true);
        _button1.SetActive(true);
        _button2.SetActive(true);
        _button3.SetActive(true);
        _userInput.gameObject.SetActive(false);

        // Placeholder substitution works on the translated text, as in OpenOkDialogue.
        string localeMessage = replacedString == null ?
            LanguagesController.Instance.ReturnTranslationofId(message) :
            LanguagesController.Instance.ReturnTranslationofId(message).Replace(replacedString, replaceStringWith);

        _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = localeMessage;

        _title.GetComponent<ItemTextInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(titleText);
        _title.SetActive(titleText != null);

        SetButtonTexts(button0Text, button1Text, button2Text, button3Text, null);

        // Every answer button resets first and then runs its callback, so a dialogue opened from a
        // callback stays open.
        _button0.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            onButton0Clicked?.Invoke();
        } );
        _button2.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            onButton2Clicked?.Invoke();
        } );
        _button1.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            onButton1Clicked?.Invoke();
        } );
        _button3.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            onButton3Clicked?.Invoke();
        } );
    }

    /// <summary>
    /// Opens a dialogue panel with multiple buttons in a scrollable view.
    /// </summary>
    /// <param name="selections"></param>
    /// <param name="onSelection"></param>
    /// <param name="onDefaultSelection"></param>
    /// <param name="okButtonText"></param>
    public void OpenSelectionList(List<string> selections, Action<string> onSelection, Action<string> onDefaultSelection = null, string okButtonText = null)
    {
        // Shows the scroll list plus _button2 as a close button; picking an entry or pressing that
        // button resets the dialogue.
        ResetDialogue();
        OpenPanel();

        _selectionScrollView.SetActive(true);
        _button2.SetActive(true);
        SetButtonTexts(null, null, okButtonText, null, null);

        _button2.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            // The close button only resets the dialogue; no selection callback runs.
            ResetDialogue();
        });

        foreach (string selection in selections)
        {
            // Each entry is instantiated into _selectionHolder and tracked in tempList, so
            // ResetDialogue destroys it, even when the click comes from that entry itself.
            GameObject button = Instantiate(_selectionButtonPrefab, _selectionHolder);
            tempList.Add(button);
            button.SetActive(true);
            // temp is both this entry's label and the string its listener hands to onSelection.
            string temp = selection;
            button.GetComponentInChildren<UnityEngine.UI.Text>().text = temp;
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                ResetDialogue();
                onSelection?.Invoke(temp);
            } );
        }
    }

    /// <summary>
    /// Open a panel to select multiple options with a confirm button. 
    /// </summary>
    /// <param name="selections"></param>
    /// <param name="selected"></param>
    /// <param name="onButton0Clicked"></param>
    /// <param name="onDefaultSelection"></param>
    /// <param name="onSelection"></param>
    /// <param name="onButton1Clicked"></param>
    /// <param name="yesButtonText"></param>
    /// <param name="noButtonText"></param>
    public void OpenMultiselectionList(List<string> selections,List<string> selected, Action<List<string>> onButton0Clicked, Action onDefaultSelection = null, Action<string> onSelection = null, Action onButton1Clicked = null, string yesButtonText = null, string noButtonText = null)
    {
        // choises is local to this call and shared by the toggle and confirm closures, so each
        // opening starts from the entries in selected only.
        ResetDialogue();
        OpenPanel();

        _button0.SetActive(true);
        _button1.SetActive(true);
        _button2.SetActive(false); //disable ok button, not used
        
        _selectionScrollView.SetActive(true);
        SetButtonTexts(yesButtonText, noButtonText,null,null,null);
        List<string> choises = new List<string>();

        _button0.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            ResetDialogue();
            // Confirm passes the collected list when it has items, and otherwise calls
            // onDefaultSelection. Example: with A, B and C offered and B preselected, turning on C
            // gives [B, C]; turning B off as well leaves [C]; turning everything off leads to
            // onDefaultSelection.
            if(choises.Count > 0)
            {
                onButton0Clicked?.Invoke(choises);
            }
            else
            {
                onDefaultSelection?.Invoke();
            }
           
        } );

        _button1.GetComponent<ItemButtonInfo>()._Button.onClick.AddListener(() =>
        {
            // Cancel resets, then runs onButton1Clicked, with no list passed.
            ResetDialogue();
            onButton1Clicked?.Invoke();
        } );

        foreach (string selection in selections)
        {
            string temp = selection;
            // create toggle
            GameObject tag = AppUIManager.Instance.CreateLabelToggle(
                AppManager.Instance._UIData._ItemTogglePrefab,
                _selectionHolder,
                temp,
                toggleState =>
                {
                    // The toggle adds its string only if it is absent and removes it only if
                    // present, so repeated events never leave two copies from toggling.
                    if (toggleState)
                    {
                        if (!choises.Contains(selection))
                        {
                            choises.Add(temp);
                        }
                    }
                    else
                    {
                        if (choises.Contains(selection))
                        {
                            choises.Remove(temp);
                        }
                    }
                } ,
                30f,
                null,
                toggleInfo => _ColoredElements.Add(toggleInfo));
            // Toggles are tracked for destruction on reset and are also added to _ColoredElements
            // through the creation callback.
            tempList.Add(tag);

            // highlight toggle if it was already selected
            foreach(string selectedItem in selected)
            {
                // Preselected entries go into choises directly, and the toggle is turned on with
                // SetIsOnWithoutNotify, so the toggle callback above does not run for them.
                if(selectedItem == selection)
                {
                    choises.Add(selectedItem);
                    tag.GetComponent<ItemToggleInfo>().SetIsOnWithoutNotify(true);
                }
            }
        }
    }

    /// <summary>
    /// Null texts fall back to defaults: "MM0176" and "MM0177" for the first two buttons and the
    /// literal "Ok" for _button2. A null button3Text leaves _button3 unchanged, and a null prompt
    /// clears the placeholder.
    /// </summary>
    private void SetButtonTexts(string button0Text = null, string button1Text = null,string button2Text = null, string button3Text = null, string userInputPrompt = null)
    {
        if(button0Text != null)
        {
            _button0.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(button0Text);
        }
        else
        {
            _button0.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0176");
        }

        if (button1Text != null)
        {
            _button1.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(button1Text);
        }
        else
        {
            _button1.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0177");
        }

        if (button2Text != null)
        {
            _button2.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(button2Text);
        }
        else
        {
            _button2.GetComponent<ItemButtonInfo>()._LabelText.text = "Ok";
        }

        if(button3Text != null)
        {
            _button3.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId(button3Text);
        }

        if (userInputPrompt != null)
        {
            _userInputPrompt.text = LanguagesController.Instance.ReturnTranslationofId(userInputPrompt);
        }
        else
        {
            _userInputPrompt.text = "";
        }

    }

    /// <summary>
    /// Common teardown for every dialogue. It closes the panel, hides everything except _button2,
    /// strips listeners, restores default texts and destroys the list entries.
    /// </summary>
    private void ResetDialogue()
    {
        ClosePanel();
        _button0.SetActive(false);
        _button1.SetActive(false);
        _button3.SetActive(false);
        _userInput.gameObject.SetActive(false);
        _selectionScrollView.SetActive(false);

        // All four buttons lose their listeners, so the next Open method starts with only the
        // handlers it adds.
        _button3.GetComponent<ItemButtonInfo>()._Button.onClick.RemoveAllListeners();
        _button2.GetComponent<ItemButtonInfo>()._Button.onClick.RemoveAllListeners();
        _button0.GetComponent<ItemButtonInfo>()._Button.onClick.RemoveAllListeners();
        _button1.GetComponent<ItemButtonInfo>()._Button.onClick.RemoveAllListeners();

        _descriptionText.GetComponent<DescriptionTextInfo>()._LabelText.text = "";
        _userInput.text = "";

        // These defaults match the fallbacks in SetButtonTexts.
        _button0.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0176");
        _button1.GetComponent<ItemButtonInfo>()._LabelText.text = LanguagesController.Instance.ReturnTranslationofId("MM0177");
        _button2.GetComponent<ItemButtonInfo>()._LabelText.text = "Ok";
        _userInputPrompt.text = "";
        _title.GetComponent<ItemTextInfo>()._LabelText.text = "";
        _title.SetActive(false);

        // Destroys selection buttons and toggles from the last list dialogue. Clearing the list
        // stops a later reset from destroying them a second time.
        foreach (GameObject button in tempList)
        {
            Destroy(button);
        }
        tempList.Clear();
    }

    // Settings Methods 
    public override void IntializeUITheme(UITheme theme)
    {
        // The root Image takes its colour from the theme manager's current theme, while the inner
        // panel and scrollbar handle take theirs from the theme passed in.
        gameObject.GetComponent<Image>().color = AppManager.Instance._ThemeManager._CurrentTheme._PanelDefaultColor;
        _dialoguePanel.GetComponent<Image>().color = theme._PanelDefaultColor;
        _availableTagsScrollbarHandle.color = theme._SelectionColor;
    }

    /// <summary>
    /// Besides the panel colours, recolours the header and asks every registered widget to restyle
    /// itself.
    /// </summary>
    public override void SetUiTheme(UITheme theme)
    {
        IntializeUITheme(theme);
        _header.GetComponent<Image>().color = theme._HeaderColor;
        // Entries that compare equal to null, and elements with no _OnChangeTheme handler, are
        // skipped.
        foreach (UIInfoBase item in _ColoredElements)
        {
            if (item != null)
                item._OnChangeTheme?.Invoke();
        }
    }

    public override void OpenPanel(bool OpenGameObject = false)
    {
        base.OpenPanel(OpenGameObject);
    }

    public override void ClosePanel(bool CloseGameObject = false)
    {
        base.ClosePanel(CloseGameObject);
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Clear empties the whole "Dialogue" list, removing every panel registered there, not only
        // this one.
        AppManager.Instance._ThemeManager._ModulePanelsReferencies["Dialogue"].Clear();
        yield return null;
    }
}
