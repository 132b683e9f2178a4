using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnatomyButtonInfo : UIInfoBase
{
    public Image _Background;
    public Button _Button;
    public GameObject _Label;
    public Text _LabelText;
    public Action _RefreshOnChangeTheme;
    int _num;

    public void OnEnable()
    {
        // Each enable hides the button again, so it stays invisible until StartLerp fades it in.
        GetComponent<CanvasGroup>().alpha = 0;
    }
    /// <summary>
    /// Fades the button from 0 to 1 over one second, after a delay set by its position in the list.
    /// </summary>
    public void StartLerp(int num)
    {
        _num = num;
        StartCoroutine(AnotomyButtonCanvasGroupLerp(GetComponent<CanvasGroup>()));
    }
    IEnumerator AnotomyButtonCanvasGroupLerp(CanvasGroup go)
    {
        //to avoid division by zero, I suggest a minimum duration of like 0.001f.
        float elapsedTime = 0;
        float duration = 1f;


        // Staggers the buttons: num 3 waits 0.3 s, so buttons appear one after another.
        yield return new WaitForSeconds(_num * .1f);

        while (elapsedTime < duration)
        {
            //calculate a value between 0 and 1;
            var t = elapsedTime / duration;
            //optional: apply an "ease in and out" function on that value between 0 and 1;
            var smoothT = t * t * (3f - 2f * t);
            //apply that value to a lerp function
            var easedValue = Mathf.Lerp(0, 1, smoothT);

            //do something with the eased value
            go.alpha = easedValue;
            elapsedTime += Time.deltaTime;

            yield return null;
        }

        // make sure the final value is right after the loop
        go.alpha = 1;
    }
}
