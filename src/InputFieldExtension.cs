/*
 * Adds Clear to InputField, which selects the field and then empties its text.
 */
using UnityEngine.UI;
public static class InputFieldExtension
{
    public static void Clear(this InputField inputfield)
    {
        inputfield.Select();
        inputfield.text = "";
    }
}
