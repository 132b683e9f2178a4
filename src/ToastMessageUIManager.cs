/*
 * Shows a short message that fades in, stays for a given time and fades out, through a single
 * scene-wide instance. Awake hides the object and sets alpha to zero. Each Show call reactivates
 * the object first, since coroutines cannot start on an inactive object. Calls are not queued, so
 * overlapping calls run their fades together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ToastMessageUIManager : MonoBehaviour
{
    public static ToastMessageUIManager Instance { get; private set; }

    [SerializeField]
    private Text _textMessage;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    private void Awake()
    {


        if (Instance == null)
        {
            Instance = this;
        }
        else
        {

            // Only the component is removed; the lines below still hide this object.
            Destroy(this);
        }

        gameObject.SetActive(false);
        _canvasGroup.alpha = 0;
    }

    public void ShowToastMessage(string message, float timeOnScreen =1)
    {
        gameObject.SetActive(true);

        StartCoroutine(AnimateToastMessage(message, timeOnScreen));
    }

    public void ShowToastTranslatedMessage(string id, float timeOnScreen = 1)
    {
        gameObject.SetActive(true);

       var t = Languages.LanguagesController.Instance.ReturnTranslationofId(id);

        StartCoroutine(AnimateToastMessage(t, timeOnScreen));
    }

    /// <summary>
    /// With the default timeOnScreen of 1, the toast lasts about 3 seconds: 1 to fade in, 1 shown
    /// and 1 to fade out.
    /// </summary>
    IEnumerator AnimateToastMessage(string message,float timeOnScreen)
    {
        _textMessage.text = message;
        gameObject.SetActive(true);
        yield return LerpFunctions.LerpFloat(0, 1, 1, (float value) => { _canvasGroup.alpha = value; });
        yield return new WaitForSeconds(timeOnScreen);
        yield return LerpFunctions.LerpFloat(1,0, 1, (float value) => { _canvasGroup.alpha = value; });
        gameObject.SetActive(false);


    }
}
