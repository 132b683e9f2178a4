/*
 * Drives a virtual keyboard: every Key under keys reports clicks to GenerateInput, which builds
 * text in inputText, and Update copies that text each frame into whichever legacy or TextMeshPro
 * field is targeted. Control buttons call Backspace, Clear, CapsLock, Shift and CloseKeyboard.
 * InitializeFeature must run before typing works, because it subscribes the keys and starts their
 * own initialization; DestroyFeature undoes both. Theme methods recolor the panel, keys and
 * control buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRKeyboard.Utils;

namespace VRKeyboard.Utils
{
    public class KeyboardManager : PanelBase, IFeature<KeyboardManager>
    {
        [Header("User defined")]
        [Tooltip("If the character is uppercase at the initialization")] public bool isUppercase;
        public int maxInputLength;

        [Header("UI Elements")]
        public Text inputText;
        //this is for legacy iNPUTFIELD
        [Header("UI Elements")]
        public InputField TargetinputText;
        //this is for TM_InputField
        public TMP_InputField TargetinputTextTMP;


        [Header("Essentials")]
        public Transform keys;


        public Image _PanelBackground;
        public Button _BackspaceButton;
        public Button _ClearAllButton;

        public Button _ShiftButton;
        public Button _CapsLockButton;
        public Button _CloseButton;




        /// <summary>
        /// Shorthand for the displayed text, which is the source Update mirrors into the target
        /// fields.
        /// </summary>
        string Input { get => inputText.text; set => inputText.text = value; }
        public static KeyboardManager instance;
        Key[] keyList;
        /// <summary>
        /// Case handed to letter keys on the next CapsLock call; once CapsLock has run it holds the
        /// opposite of the case shown.
        /// </summary>
        bool capslockFlag;


        public override void Awake()
        {
            instance = this;
            keyList = keys.GetComponentsInChildren<Key>();
        }

        void Start()
        {
        }

        public void Backspace()
        {
            if (Input.Length > 0)
            {
                Input = Input.Remove(Input.Length - 1);
                // Only the legacy field's onValueChanged listeners are notified; the TextMeshPro
                // field gets the text through Update.
                if (TargetinputText != null)
                {
                    TargetinputText.onValueChanged.Invoke(Input);
                }
            }
            else //No more backspaces :( 
            {
                return;
            }
        }


        public void Clear()
        {
            Input = "";
            if (TargetinputText != null)
            {
                TargetinputText.onValueChanged.Invoke(Input);
            }
        }

        public void CapsLock()
        {
            // Applies the current flag to letter keys only, then flips it. Example: with the flag
            // false, letters go lower case and the flag becomes true, so the next call makes them
            // upper case.
            foreach (Key item in keyList)
            {
                if (item is Alphabet)
                {
                    item.CapsLock(capslockFlag);
                }
            }

            capslockFlag = !capslockFlag;
        }

        public void Shift()
        {
            foreach (Key item in keyList)
            {
                if (item is Shift)
                {
                    item.ShiftKey();
                }
            }
        }


        void Update()
        {

            // A camera name that differs from the parent's name means the keyboard is not yet
            // under the main camera, so it is reparented there at a fixed local offset with no
            // rotation and then hidden.
            if (Camera.main && Camera.main.name != transform.parent.name)
            {
                transform.SetParent(Camera.main.transform, false);
                GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0.03f, -0.08f, 0.7f);
                transform.localRotation = Quaternion.identity;
                gameObject.SetActive(false);
            }


            // Pushed every frame while active, so the target field always shows the keyboard text
            // and direct edits in the field are overwritten.
            if (TargetinputText)
            {

                TargetinputText.text = inputText.text;
            }

            if (TargetinputTextTMP)
            {
                TargetinputTextTMP.text = inputText.text;
            }

            // Escape only hides the panel; unlike CloseKeyboard it leaves the target fields
            // focused.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                gameObject.SetActive(false);
            }
        }

        public void SetTargetInputfield(InputField newInput)
        {
            // A different field hides the keyboard; the typed text is kept and reaches the new
            // field through Update.
            if (this.TargetinputText != newInput)
            {
                gameObject.SetActive(false);
            }
            this.TargetinputText = newInput;
        }

        public void GenerateInput(string s)
        {
            // The limit is checked before appending, so text at exactly maxInputLength still
            // accepts input: with 10, a ten-character text takes an eleventh character and only
            // then stops. A multi-character s is appended whole.
            if (Input.Length > maxInputLength)
            {
                return;
            }
            Input += s;

            if (TargetinputText != null)
            {
                TargetinputText.onValueChanged.Invoke(Input);
            }
        }

        public void CloseKeyboard()
        {
            if (TargetinputText)
            {
                TargetinputText.DeactivateInputField();
            }
            if (TargetinputTextTMP)
            {
                TargetinputTextTMP.DeactivateInputField();
            }
            this.gameObject.SetActive(false);
        }

        public override void IntializeUITheme(UITheme theme)
        {
            _PanelBackground.color = theme._VRKeyboardBackground;


            // ColorBlock is a struct, so these are copies; setting colorMultiplier to 1 affects
            // only what is applied below, not the theme.
            var themeButtonColor = theme._ButtonColors;
            themeButtonColor.colorMultiplier = 1;
            var themeBackSpacebuttonColor = theme._BackspaceColors;
            themeBackSpacebuttonColor.colorMultiplier = 1;
            var themeClearbuttonColor = theme._ClearAllColors;
            themeClearbuttonColor.colorMultiplier = 1;

            foreach (Key item in keyList)
            {
                item.GetComponent<Button>().colors = themeButtonColor;
                item.key.color = theme._FontColor;
                // Shift keys tint their second label with the theme's selected color so it stands
                // apart from the main label.
                if (item.TryGetComponent<Shift>(out Shift shiftComponent))
                {
                    shiftComponent.subscript.color = theme._ButtonColors.selectedColor;
                }

            }

            _ShiftButton.colors = themeButtonColor;
            _ShiftButton.transform.GetChild(0).GetComponent<Text>().color = theme._FontColor;

            _CapsLockButton.colors = themeButtonColor;
            _CapsLockButton.transform.GetChild(0).GetComponent<Text>().color = theme._FontColor;

            _CloseButton.colors = themeButtonColor;
            _CloseButton.transform.GetChild(0).GetComponent<Text>().color = theme._FontColor;

            //Backspace colour differs from the other keys
            _BackspaceButton.colors = themeBackSpacebuttonColor;
            _BackspaceButton.transform.GetChild(0).GetComponent<Text>().color = theme._FontColor;

            // Clear button differs from the other keys
            _ClearAllButton.colors = themeClearbuttonColor;
            _ClearAllButton.transform.GetChild(0).GetComponent<Text>().color = theme._FontColor;


            inputText.color = theme._FontColor;
        }

        public override void SetUiTheme(UITheme theme)
        {
            IntializeUITheme(theme);
        }

        public IEnumerator InitializeFeature(Action<KeyboardManager> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
        {
            //Force set instance here, this feature should exist only once in the scene
            //Current issue : instance is initialized by default within editor instance to the prefab it seems, so a fix as this is made
            if (instance != this)
            {
                instance = this;
            }

            // The list is gathered again when Awake found no keys.
            if (keyList.Length == 0)
            {
                keyList = keys.GetComponentsInChildren<Key>();
            }

            foreach (Key item in keyList)
            {
                item.OnKeyClicked += GenerateInput;

                CoroutineInvoker.Instance.StartCoroutine(item.InitializeFeature());
            }

            // Seeding the flag with isUppercase makes this CapsLock call apply the configured
            // initial case and leaves the flag ready to toggle on the first button press.
            capslockFlag = isUppercase;
            CapsLock();



            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            // Mirrors InitializeFeature: unsubscribes GenerateInput and starts each key's
            // teardown, which removes its Button listeners; keyList and instance are left as they
            // are.
            foreach (Key item in keyList)
            {
                item.OnKeyClicked -= GenerateInput;
                CoroutineInvoker.Instance.StartCoroutine(item.DestroyFeature());
            }



            yield return null;
        }
    }
}
