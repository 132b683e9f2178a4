/*
 * Ties a UI InputField on the same GameObject to a shared on-screen keyboard reached through
 * KeyboardManager.instance. While the field has focus, Update shows the keyboard, points the
 * manager at this field and makes CanvasGroups on other canvases non-interactable. On the first
 * frame after focus is lost, it makes those CanvasGroups interactable again. KeyOpened carries
 * that state from one branch to the other between frames.
 */
using UnityEngine;
using UnityEngine.UI;

using VRKeyboard.Utils;
using VRKeyboard;

public class OpenKeyboard : MonoBehaviour
{

    public GameObject Keyboard;

    public Canvas[] CanvasObjs;

    public bool KeyOpened;

    private void Start()
    {
        // Reads the keyboard from the singleton, so KeyboardManager.instance must be set before
        // this component's Start runs.
        Keyboard = KeyboardManager.instance.gameObject;
        KeyOpened = false;
    }

    public void OnEnable()
    {
    }

     void OnDisable()
    {
    }

    public void LOGIT(string test)
    {
        Tester.Log(test, "white");
    }

    // Update is called once per frame
    void Update()
    {
        if (GetComponent<InputField>() && GetComponent<InputField>().isFocused)
        {
            Keyboard.SetActive(true);

            // This branch runs on every frame the field stays focused, so the canvas list and the
            // copied text are refreshed each time.
            CanvasObjs = FindObjectsOfType<Canvas>();

            KeyOpened = false;

            KeyboardManager.instance.TargetinputText = transform.GetComponent<InputField>();

            KeyboardManager.instance.inputText.text = transform.GetComponent<InputField>().text;

            // For Pin fields, the keyboard manager's content is cleared through Clear.
            if (transform.GetComponent<InputField>().contentType == InputField.ContentType.Pin)
            {
                KeyboardManager.instance.Clear();
            }

            for (int i = 0; i < CanvasObjs.Length; i++)
            {
                // Canvases are told apart from the keyboard by GameObject name, so any canvas with
                // the keyboard's name is skipped too.
                if (CanvasObjs[i].gameObject.name != Keyboard.gameObject.name)
                {

                    if (CanvasObjs[i].gameObject.GetComponent<CanvasGroup>())
                    {
                        CanvasObjs[i].gameObject.GetComponent<CanvasGroup>().interactable = false;
                    }
                }
            }

            // Set last so that the unfocused branch below runs on the first frame after focus is
            // lost.
            KeyOpened = true;
        }

        if (GetComponent<InputField>() && !GetComponent<InputField>().isFocused && KeyOpened)
        {
            CanvasObjs = FindObjectsOfType<Canvas>();

            // If the manager's target is no longer this field, it is pointed back here and the
            // field's text is copied again.
            if (KeyboardManager.instance.TargetinputText != transform.GetComponent<InputField>())
            {
                
                    KeyOpened = false;

                    KeyboardManager.instance.TargetinputText = transform.GetComponent<InputField>();

                    KeyboardManager.instance.inputText.text = transform.GetComponent<InputField>().text;

            }

            if (transform.GetComponent<InputField>().contentType == InputField.ContentType.Pin)
            {
                KeyboardManager.instance.Clear();
            }

            for (int i = 0; i < CanvasObjs.Length; i++)
            {
                if (CanvasObjs[i].gameObject.name != Keyboard.gameObject.name)
                {

                    if (CanvasObjs[i].gameObject.GetComponent<CanvasGroup>())
                    {
                        CanvasObjs[i].gameObject.GetComponent<CanvasGroup>().interactable = true;
                    }
                }
            }

            // Cleared so the restore runs only once per loss of focus.
            KeyOpened = false;
        }
    }
}
