/*
 * Scrolls a UI Text sideways inside a mask when the text is wider than the mask, then returns it
 * to its start. Initialize measures the text and the mask, sets the start position and picks a
 * trigger. On phones scrolling starts at once and repeats through ScrollTextLoop. Elsewhere it
 * starts on HoverEnter of the HoverScrollingHandler on _TargetEventTrigger and stops on HoverExit.
 * StopAnimation stops every coroutine on this component and puts the text back at _initialPos,
 * which ConfigureTextRectTransform records.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LanteMex;

[RequireComponent(typeof(Text))]
public class ScrollingText_Legacy : MonoBehaviour
{
    private Text textComponent;
    public float scrollSpeed = 50f;
    public float pauseDuration;
    private RectTransform maskRectTransform;
    //This is the Target UI element that when hovered by camera will triger the scrolling animation
    public GameObject _TargetEventTrigger;
    public GameObject _MaskObject;
    public float maskWidth;
    public float _Textwidthsizedelta;
    public float _Textwidth;
    private Vector2 _initialPos;
    public bool ForceCentered;
    /// <summary>
    /// CHangepos is active when it is not needed to add the text size delta to the anchord pos
    /// </summary>
    public bool changepos;
    public bool _SetInitialPos;






    /// <summary>
    /// Must run before the other methods, since textComponent and maskRectTransform are set only
    /// here; on phones it plays only while the text object is active in the hierarchy, because a
    /// coroutine cannot start on an inactive object.
    /// </summary>
    public void Initialize()
    {
        textComponent = GetComponent<Text>();
        maskRectTransform = _MaskObject.GetComponent<RectTransform>();
        AdjustMaskRect();


        // A fitter is added only when the object has none, so repeated Initialize calls do not
        // stack fitters.
        if (textComponent.gameObject.GetComponent<ContentSizeFitter>() is null)
        {
            textComponent.gameObject.AddComponent<ContentSizeFitter>();
        }
        ConfigureTextRectTransform();

        if (AppManager.Instance._IsPhone)
        {
            if (_Textwidth > maskWidth && textComponent.gameObject.activeInHierarchy)
            {
                PlayAnimation();
                return;
            }
        }
        else
        {
            SetupEventTrigger(_TargetEventTrigger);
        }

    }

    /// <summary>
    /// If this runs before Initialize, both widths are still 0, so 0 &gt; 0 is false and nothing
    /// plays.
    /// </summary>
    public void OnEnable()
    {
        if(AppManager.Instance._IsPhone)
        {
            if(_Textwidth > maskWidth)
            {
                PlayAnimation();
            }
        }
    }



    public void AdjustMaskRect()
    {
    }

    public void ConfigureTextRectTransform()
    {
        // Layouts are rebuilt first so that the rect widths and sizeDelta read below reflect the
        // current text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(textComponent.rectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(maskRectTransform);


        var textRectTransform = textComponent.rectTransform;

        maskWidth = maskRectTransform.rect.width;
        _Textwidthsizedelta = textComponent.rectTransform.sizeDelta.x;
        _Textwidth = textComponent.preferredWidth;

        // this can be improved, preferredWidth isn't 100% perfect, so it needs to be a bit longer than you think - better option is comparing by Text.text characters count
        if (_Textwidth > maskRectTransform.rect.width)
        {
            // These branches pick the start x. Example with sizeDelta.x 300 and a current x of 20:
            // changepos gives 150 + 20 = 170, _SetInitialPos gives 0, and neither gives 150.
            if (changepos)
            {

                // The transform's RectTransform is the same one as textComponent.rectTransform,
                // since the Text is taken from this GameObject.
                var xpos = transform.GetComponent<RectTransform>().anchoredPosition.x;
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_Textwidthsizedelta / 2 + xpos, transform.GetComponent<RectTransform>().anchoredPosition.y);
            }
            else
           if (_SetInitialPos)
            {
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, transform.GetComponent<RectTransform>().anchoredPosition.y);
            }
            else
            {
                transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_Textwidthsizedelta / 2, transform.GetComponent<RectTransform>().anchoredPosition.y);

            }

            _initialPos = transform.GetComponent<RectTransform>().anchoredPosition;

        }
        else
        {
            // Text that fits keeps its current position when changepos is set; otherwise it snaps
            // to the origin.
            if (changepos)
            {
                _initialPos = transform.GetComponent<RectTransform>().anchoredPosition;
            }
            else
            {
                transform.GetComponent<RectTransform>().anchoredPosition = _initialPos = Vector2.zero;

            }
        }
    }



    /// <summary>
    /// Called only off-phone, which is why OnDestroy unsubscribes only off-phone.
    /// </summary>
    private void SetupEventTrigger( GameObject targetEventTrigger)
    {
       var eventTrigger = targetEventTrigger.GetComponent<HoverScrollingHandler>();

        eventTrigger.HoverEnter += OnPointerEnter;
        eventTrigger.HoverExit += StopAnimation;

    }

    private void OnPointerEnter()
    {
        if (_Textwidth > maskWidth)
        {
            PlayAnimation();
        }
    }

    /// <summary>
    /// Any running scroll is stopped and reset first, so repeated hovers restart from _initialPos
    /// instead of stacking coroutines.
    /// </summary>
    public void PlayAnimation()
    {
        StopAnimation();

        if (AppManager.Instance._IsPhone)
        {
            StartCoroutine(ScrollTextLoop());

        }
        else
        {
            StartCoroutine(ScrollText());
        }
    }

    public void StopAnimation()
    {
        StopAllCoroutines();
        if (textComponent)
        {
            textComponent.rectTransform.anchoredPosition = _initialPos;
        }
    }

    /// <summary>
    /// Stops scrolling and removes the hover handlers; OnDestroy removes the same handlers again.
    /// </summary>
    public void DisableScrollingText()
    {
        StopAnimation();
       var eventTrigger = _TargetEventTrigger.GetComponent<HoverScrollingHandler>();
        eventTrigger.HoverEnter -= OnPointerEnter;
        eventTrigger.HoverExit -= StopAnimation;
    }

    private void OnDestroy()
    {
        StopAnimation();
        if (!AppManager.Instance._IsPhone)
        {
            var eventTrigger = _TargetEventTrigger.GetComponent<HoverScrollingHandler>();

            eventTrigger.HoverEnter -= OnPointerEnter;
            eventTrigger.HoverExit -= StopAnimation;
        }

    }

    /// <summary>
    /// Moves the text left by scrollSpeed units per second, pauses, then snaps it back. Example
    /// without changepos: sizeDelta.x 300 gives a target of -150, and the loop runs while x / 2
    /// &gt; -150, so it stops once x reaches -300. Starting from 150 that is 450 units, about 9
    /// seconds at speed 50.
    /// </summary>
    private IEnumerator ScrollText()
    {
        float targetXPosition = 0;
        if (changepos)
        {
            if (!AppManager.Instance._IsPhone)
            {
                // With changepos the target is a tenth of the width; at sizeDelta.x 300 the loop
                // stops once x / 2 reaches -30, that is at x = -60.
                targetXPosition = -textComponent.rectTransform.sizeDelta.x / 10;
                while (textComponent.rectTransform.anchoredPosition.x / 2 > targetXPosition)
                {
                    textComponent.rectTransform.anchoredPosition += new Vector2(-scrollSpeed * Time.deltaTime, 0);
                    yield return null;
                }
            }
            else
            {

                targetXPosition = -textComponent.rectTransform.sizeDelta.x / 10;
                // This branch loops while x is below sizeDelta.x / 10, and it also leaves as soon
                // as the absolute value of x passes that same amount.
                while (-textComponent.rectTransform.anchoredPosition.x > targetXPosition)
                {
                    textComponent.rectTransform.anchoredPosition += new Vector2(-scrollSpeed * Time.deltaTime, 0);
                    if (Mathf.Abs(textComponent.rectTransform.anchoredPosition.x) > Mathf.Abs(targetXPosition))
                    {
                        break;
                    }
                    yield return null;
                }
            }
        }
        else
        {
            targetXPosition = -textComponent.rectTransform.sizeDelta.x / 2;
            while (textComponent.rectTransform.anchoredPosition.x / 2 > targetXPosition)
            {
                textComponent.rectTransform.anchoredPosition += new Vector2(-scrollSpeed * Time.deltaTime, 0);
                yield return null;
            }
        }


        //Wait for pause then return to initial pos
        yield return new WaitForSeconds(pauseDuration);
        textComponent.rectTransform.anchoredPosition = _initialPos;


    }

    /// <summary>
    /// Runs until StopAnimation stops it; each round waits 2 seconds, then does one full scroll,
    /// including its pause and reset.
    /// </summary>
    private IEnumerator ScrollTextLoop()
    {

        while (true)
        {
            if (textComponent)
            {
                yield return new WaitForSeconds(2);

                yield return ScrollText();
            }
        }
    }

    /// <summary>
    /// Editor context-menu action; maskRectTransform is set in Initialize, so it works only after
    /// that.
    /// </summary>
    [ContextMenu("Show Mask Size")]
    public void ShowWidth()
    {
        Tester.Log(maskRectTransform.rect.width, "white");

    }
}
