/*
 * Registers the quiz's four themed panels under the "Quiz" key of the theme manager's panel
 * collection and enlarges the canvas scale on tablets and phones; DestroyFeature clears that whole
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class QuizReferencies : MonoBehaviour,IFeature
{
    public QuizMainPanelReferencies _MainQuizPanel;

    public QuestionReferencies _QuestionsPanel;

    public QuizResultsPanel _QuizResultsPanel;

    public QuizAnalyticsPanel _QuizAnalyticsPanel;

    
    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Clears everything stored under the "Quiz" key, including entries that were not added by
        // this component.
        LanteMex.AppManager.Instance._ThemeManager._ModulePanelsReferencies["Quiz"].Clear();
        yield return null;
    }

    public IEnumerator InitializeFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        LanteMex.AppManager.Instance._ThemeManager._ModulePanelsReferencies["Quiz"].Add(_MainQuizPanel);
        LanteMex.AppManager.Instance._ThemeManager._ModulePanelsReferencies["Quiz"].Add(_QuestionsPanel);
        LanteMex.AppManager.Instance._ThemeManager._ModulePanelsReferencies["Quiz"].Add(_QuizResultsPanel);
        LanteMex.AppManager.Instance._ThemeManager._ModulePanelsReferencies["Quiz"].Add(_QuizAnalyticsPanel);
        // The scale becomes 1.5 on tablets and 1.3 on phones, and only if this object has a
        // CanvasScaler. Other platforms keep the scaler's existing factor.
        if (LanteMex.AppManager.Instance._IsTablet)
        {
            if(TryGetComponent(out CanvasScaler canvasScaler))
            {
                canvasScaler.scaleFactor = 1.5f;
            }
        }
        else
        {
            if (LanteMex.AppManager.Instance._IsPhone && TryGetComponent(out CanvasScaler _canvasScaler))
            {
                _canvasScaler.scaleFactor = 1.3f;
            }
        }
        yield return null;
    }
}
