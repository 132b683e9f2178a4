/*
 * Base on-screen key: initialization finds its child label named "Text" and wires its Button so
 * each click raises OnKeyClicked with the label's current text, which means case or shift changes
 * alter what gets typed. Subclasses override CapsLock and ShiftKey, and teardown strips every
 * listener from the Button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

namespace VRKeyboard.Utils
{
    public class Key : MonoBehaviour, IFeature
    {
        public delegate void OnKeyClickedHandler(string key);
        public event OnKeyClickedHandler OnKeyClicked;

        public Text key;

        public virtual void Awake()
        {

        }

        public virtual void CapsLock(bool isUppercase)
        {

        }
        public virtual void ShiftKey()
        {

        }

        public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            key = transform.Find("Text").GetComponent<Text>();
            this.GetComponent<Button>().onClick.AddListener(() => OnKeyClicked.Invoke(key.text));

            yield return null;
        }

        public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
        {
            this.GetComponent<Button>().onClick.RemoveAllListeners();

            yield return null;
        }
    }
}
