/*
 * Holds the lobby's UI roots and moves the app from the lobby into one of its modules. Awake
 * publishes the component through the static Instance, and InitializeFeature binds
 * LobbyUIManager.Instance and runs its initialization. Each Open method records an analytics entry
 * and enlists steps with CoroutineInvoker in a fixed order. That order is a 0.5 second screen-off
 * transition (skipped for DICOM), teardown of the lobby UI, teardown of this component, then
 * creation of the chosen module. DestroyFeature clears both references and destroys the lobby's
 * GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;

/// <summary>
/// Manages lobby UI transitions and other actions
/// </summary>
public class LobbyManager : MonoBehaviour, IFeature
{
    /// <summary>
    /// Set in Awake and cleared in DestroyFeature, so it is null once the lobby has been torn down.
    /// </summary>
    public static LobbyManager Instance;
    [SerializeField] public GameObject _LobbyUiVr;
    [SerializeField] public GameObject LobbyUiPc;
    [SerializeField] public GameObject _LobbyUIMobile;
    /// <summary>
    /// Null until InitializeFeature runs; the Open methods call through it, so InitializeFeature
    /// must have run first.
    /// </summary>
    private LobbyUIManager _LobbyUIManager;

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _LobbyUIManager = null;
        Instance = null;
        Destroy(gameObject);
        yield return null;
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        _LobbyUIManager = LobbyUIManager.Instance;

        // Hands the lobby UI's initialization enumerator up to whatever runs this coroutine.
        yield return _LobbyUIManager.InitializeFeature();
    }

    void Awake()
    {
        Instance = this;
    }

    public void OpenAnatomy()
    {
        AnalyticsManager.RegisterEntry("Anatomy");
        // Each call here only creates the enumerator; its body runs when CoroutineInvoker iterates
        // it, while _LobbyUIManager is read now, when the steps are enlisted.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOffEnumerator(0.5f)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LobbyUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstatiateAnatomyModule()));
        Tester.PrintString($"Load anatomy", "white");
    }

    public void OpenDICOM()
    {
        AnalyticsManager.RegisterEntry("Dicom");
        // Unlike the other Open methods, no screen-off transition is enlisted before the DICOM
        // module loads.
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LobbyUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstatiateDICOMModule()));
        Tester.PrintString($"Load dicom", "white");
    }

    public void OpenUltrasound()
    {
        AnalyticsManager.RegisterEntry("Ultrasound");
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOffEnumerator(0.5f)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LobbyUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstantiateUSModule()));
        Tester.PrintString($"Load ultrasound", "white");
    }

    public void OpenQuiz()
    {
        AnalyticsManager.RegisterEntry("Quiz");
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOffEnumerator(0.5f)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LobbyUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstantiateQuizModule()));
        Tester.PrintString($"Load quiz", "white");
    }
    
    public void OpenExamVerse()
    {
        AnalyticsManager.RegisterEntry("ExamVerse");
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(ScreenTransitionUIManager.Instance.TurnScreenOffEnumerator(0.5f)));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(_LobbyUIManager.DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(DestroyFeature()));
        CoroutineInvoker.Instance.EnlistSequenceFeature(new Feature(AppManager.Instance.InstantiateExamVerseModule()));
        Tester.PrintString($"Load ExamVerse", "white");
    }
}
