using UnityEngine;
using UnityEngine.UI;

public class UserInputCorrection : MonoBehaviour
{
    private char[] _invalidChars = {
        '.', '/', ':', '*', '?', '"', '<', '>', '|', '~', '\\' // (\) is written like this '\\' because '\' is used as character.
    };

    public void ValidateString(InputField userInput)
    {
        // TrimEnd removes these characters only from the end, so "a.b." becomes "a.b". The text is
        // set without firing onValueChanged, so this handler is not triggered again.
        userInput.SetTextWithoutNotify(userInput.text.TrimEnd(_invalidChars));
    }
}
