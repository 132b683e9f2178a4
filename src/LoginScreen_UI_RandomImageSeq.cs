/*
 * Runs a background image carousel and a colour fade on the login screen. TransitionImage
 * schedules CallNewImage to repeat, and each call starts a coroutine that steps Trg_Image through
 * the first three sprites in Images. updateColor and updateColorend blend Fade_Img between the two
 * serialised colours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoginScreen_UI_RandomImageSeq : MonoBehaviour
{
    public List<Sprite> Images = new List<Sprite>();
    [Tooltip("Color to fade to")]
    [SerializeField] Color EndColor = Color.white;
    [Tooltip("Color to fade from")]
    [SerializeField] Color StartColor = Color.clear;
    [Tooltip("Length of the fade")]
    [SerializeField] float FadeTimer = 1;
    [Tooltip("Delay until fades beghins")]
    [SerializeField] float FadeInDelay = 1;

    public Image Trg_Image, Fade_Img;

    private int selected = 0;

    public void TransitionImage()
    {
        // The first call comes after 3 s and then every 10 s. The method is found by its name
        // string, so renaming CallNewImage stops the carousel.
        InvokeRepeating("CallNewImage", 3, 10);
    }

    public void CallNewImage() { StartCoroutine(SetNewImage()); }

    public void updateColor(float val)
    {
        // Linear blend: with clear as the start and white as the end, val 0.25 gives (0.25, 0.25,
        // 0.25, 0.25); updateColorend runs the same blend in reverse.
        Fade_Img.color = (1 - val) * StartColor + val * EndColor;
    }

    public void updateColorend(float val)
    {
        Fade_Img.color = (1 - val) * EndColor + val * StartColor; ;
    }

    private IEnumerator SetNewImage()
    {

        // Needs at least three sprites. With FadeTimer 1, each sprite holds for 1.2 s, so a cycle
        // ends on Images[2], which stays until the next call.
        Trg_Image.sprite = Images[0];
        yield return new WaitForSeconds(FadeTimer + 0.2f);
        Trg_Image.sprite = Images[1];
        yield return new WaitForSeconds(FadeTimer + 0.2f);
        Trg_Image.sprite = Images[2];
        yield return new WaitForSeconds(FadeTimer + 0.2f);
    }

    public void SelectImage()
    {
        // Wraps around: with three images, selected goes 0, 1, 2, then back to 0.
        if (selected < Images.Count - 1)
        {
            selected = selected + 1;
        }
        else
        {
            selected = 0;
        }

        Trg_Image.sprite = Images[selected];

    }
}
