/*
 * Runs the quiz for a feature built on a static singleton that InitializeFeature must prepare
 * before any other call. Selected body systems and a difficulty filter the loaded XML questions
 * into a pool. CreateQuiz draws a random, numbered subset from that pool into a linked list.
 * StartQuiz, NextQuestion, PreviousQuestion and ShowQuizResults then walk that list, spawn each
 * question's regional model and raise OnQuestionSelected once the model is ready. StartQuiz and
 * ShowQuizResults swap which UI handler is attached to that callback. Parts hidden with Hide are
 * stacked in _cachedParts so that Back can restore them one at a time.
 */
using LanteMex.Anatomy;
using LanteMex.Scheduling.Coroutines;
using QuizXml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuizController : IFeature<QuizController>
{
    private static QuizController _instance;

    /// <summary>
    /// Ids of parts hidden through Hide, in hiding order, so Back can restore the most recent one;
    /// it is emptied whenever a new regional model finishes spawning.
    /// </summary>
    private List<string> _cachedParts = new List<string>();

    /// <summary>
    /// Pool of questions that pass the current system and difficulty filters; FilterQuestions
    /// rebuilds it with fresh CurrentAnswerInfo wrappers each time, so answers applied to older
    /// wrappers are not carried over.
    /// </summary>
    private List<CurrentAnswerInfo> _availableQuestions;
    private LinkedList<CurrentAnswerInfo> _questions;
    private LinkedListNode<CurrentAnswerInfo> _currentQuestion;

    private List<string> _selectedSystems;

    public LinkedList<CurrentAnswerInfo> _Questions
    { get { return _questions; } }

    public QUIZDIFFICULTY _SelectedDifficulty { get; private set; }

    public string[] _DifficultyOptions { get; private set; }

    public List<string> _SelectedSystems { get { return _selectedSystems; } }
    #region Callbacks
    /// <summary>
    /// Receives the size of the filtered pool after every filter pass, including 0 when no system
    /// is selected.
    /// </summary>
    public Action<int> OnSelectedSystemsUpdated;
    /// <summary>
    /// Raised with the current question after its regional model has spawned; StartQuiz attaches
    /// the question UI handler and ShowQuizResults attaches the answer UI handler instead.
    /// </summary>
    public Action<CurrentAnswerInfo> OnQuestionSelected;
    public Action<List<String>> ShowQuizResultsOnModel;
    #endregion
    public static QuizController Instance
    {
        get
        {
            if (_instance == null)
                _instance = new QuizController();
            return _instance;
        }
    }

    private QuizController() { }

    /// <summary>
    /// A question is added at most once, through the break, even when several of its body systems
    /// are selected.
    /// </summary>
    private void FilterQuestions()
    {
        _availableQuestions.Clear();

        if (_selectedSystems.Count > 0)
        {
            foreach (var xmlQuestion in QuizModuleManager.Instance._quiz.Questions)
            {
                if (!FilterQuestionByDifficulty(xmlQuestion))
                    continue;

                foreach (var bs in xmlQuestion.BodySystemIDs)
                    if (_selectedSystems.Contains(bs))
                    {
                        CurrentAnswerInfo question = new CurrentAnswerInfo();
                        question._Question = xmlQuestion;

                        _availableQuestions.Add(question);
                        break;
                    }
            }
        }

        OnSelectedSystemsUpdated?.Invoke(_availableQuestions.Count);
    }

    private bool FilterQuestionByDifficulty(XmlQuestion question)
    {
        // NONE disables difficulty filtering.
        if (_SelectedDifficulty == QUIZDIFFICULTY.NONE)
            return true;

        return _SelectedDifficulty == GetQuestionDifficulty(question.Difficulty);
    }

    private QUIZDIFFICULTY GetQuestionDifficulty(string difficulty)
    {
        // Example: "2" maps to MODERATE, "3" to "5" map to HARD, while "7" or any non-numeric text
        // maps to RANDOM.
        if (int.TryParse(difficulty, out int difficultyInt))
        {
            switch (difficultyInt)
            {
                case 1:
                    return QUIZDIFFICULTY.EASY;
                case 2:
                    return QUIZDIFFICULTY.MODERATE;
                case 3:
                    return QUIZDIFFICULTY.HARD;
                case 4:
                    return QUIZDIFFICULTY.HARD;
                case 5:
                    return QUIZDIFFICULTY.HARD;
                default:
                    return QUIZDIFFICULTY.RANDOM;
            }
        }

        return QUIZDIFFICULTY.RANDOM;
    }

    /// <summary>
    /// The index refers to _DifficultyOptions, which holds the enum names in declaration order; if
    /// parsing fails, outLevel is the enum's default value.
    /// </summary>
    public void SetDifficultyLevel(int index)
    {
        Enum.TryParse(_DifficultyOptions[index], out QUIZDIFFICULTY outLevel);
        _SelectedDifficulty = outLevel;

        FilterQuestions();
    }

    public void CreateQuiz(int numOfQuestions)
    {
        // The list is cleared first, so a request larger than the pool leaves the quiz empty.
        // Without the early return the loop below could never collect enough distinct indices.
        _questions.Clear();

        if (_availableQuestions.Count < numOfQuestions)
        {
            Tester.Error("Boom", "red");
            return;
        }

        int randindx;
        HashSet<int> indexx = new HashSet<int>();
        // Draws until the requested number of distinct indices is collected; duplicates are simply
        // redrawn. Example: 10 available and 3 requested gives three different indices in 0 to 9.
        while (indexx.Count < numOfQuestions)
        {
            randindx = UnityEngine.Random.Range(0, _availableQuestions.Count);
            if (!indexx.Contains(randindx))
            {
                indexx.Add(randindx);
            }
        }
        // Questions are numbered from 1 in the order the set is enumerated.
        var currentitem = 1;
        foreach (int index in indexx)
        {
            _availableQuestions[index]._CurrentIndex = currentitem;
            _questions.AddLast(_availableQuestions[index]);
            currentitem++;
        }
    }

    /// <summary>
    /// Requires a non-empty quiz, because _questions.First is dereferenced.
    /// </summary>
    public void StartQuiz()
    {
        OnQuestionSelected -= QuizModuleManager.Instance._quizUIController.UpdateCurrentAnswerUI;
        OnQuestionSelected += QuizModuleManager.Instance._quizUIController.UpdateCurrentQuestionUI;

        _currentQuestion = _questions.First;
        QuizModuleManager.Instance.SpawnRegional(_currentQuestion.Value._Question.RegionalID, () =>
        {
            OnQuestionSelected?.Invoke(_currentQuestion.Value);

            _cachedParts.Clear();

        });
    }

    public void NextQuestion()
    {         
        // Navigation wraps, so moving past the last question returns to the first.
        _currentQuestion = _currentQuestion.Next ?? _questions.First;

        ResetSelection();

        QuizModuleManager.Instance.SpawnRegional(_currentQuestion.Value._Question.RegionalID, () =>
        {
            OnQuestionSelected?.Invoke(_currentQuestion.Value);

            _cachedParts.Clear();
        });
    }

    public void PreviousQuestion()
    {
        // Moving back from the first question wraps to the last.
        _currentQuestion = _currentQuestion.Previous ?? _questions.Last;

        ResetSelection();

        QuizModuleManager.Instance.SpawnRegional(_currentQuestion.Value._Question.RegionalID, () =>
        {
            OnQuestionSelected?.Invoke(_currentQuestion.Value);
            _cachedParts.Clear();
        });
    }

    /// <summary>
    /// An answer is recorded only when a part is selected, but the confirmation message starts in
    /// either case.
    /// </summary>
    public void ApplyAnswer()
    {
        if (QuizSelectablePart.S_SelectedPart != null)
        _currentQuestion.Value.ApplyAnswer(QuizSelectablePart.S_SelectedPart._Id);

        CoroutineInvoker.Instance.StartCoroutine(QuizModuleManager.Instance._quizUIController.EnableConfirmedMessage());
    }

    /// <summary>
    /// Expects a CurrentAnswerInfo that sits in _questions; Search returns null otherwise and the
    /// dereference that follows fails. oncomplete runs from the spawn callback, not when this
    /// coroutine ends.
    /// </summary>
    public IEnumerator ShowQuizResults(CurrentAnswerInfo currentanswerinfo,Action oncomplete)
    {
        OnQuestionSelected -= QuizModuleManager.Instance._quizUIController.UpdateCurrentQuestionUI;
        OnQuestionSelected += QuizModuleManager.Instance._quizUIController.UpdateCurrentAnswerUI;
    
         _currentQuestion = Search(currentanswerinfo);
        QuizModuleManager.Instance.SpawnRegional(_currentQuestion.Value._Question.RegionalID, () =>
        {
            OnQuestionSelected?.Invoke(currentanswerinfo);
            oncomplete?.Invoke();
        });
        yield return null;
    }

    /// <summary>
    /// More than one id turns on multi-selection so that all of them stay selected and unfaded. Ids
    /// without a spawned part are skipped.
    /// </summary>
    public void ShowQuizResultsOnRegional(List<string> selectionids)
    {
        ResetSelection();
        QuizModuleManager.Instance._QuizSelectionController.DeselectSelectedParts();
        if (selectionids.Count > 1)
        {
            QuizSelectionController._isMultiSelectionEnabled = true;
        }
        else
        {
            QuizSelectionController._isMultiSelectionEnabled = false;
        }

        foreach (string id in selectionids)
        {
            if (QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(id))
                QuizModuleManager.Instance._QuizSelectionController.SelectPart(id);
        }
        CoroutineInvoker.Instance.StartCoroutine(QuizModuleManager._QuizFadeController.FadeOther());
    }

    /// <summary>
    /// Matches by reference, so an equal but different CurrentAnswerInfo instance is not found.
    /// </summary>
    LinkedListNode<CurrentAnswerInfo> Search(CurrentAnswerInfo value)
    {
        for (LinkedListNode<CurrentAnswerInfo> node = _questions.First; node != null; node = node.Next)
        {
            if (object.ReferenceEquals(node.Value, value))
            {
                return node;
            }
        }
        return null;
    }
    /// <summary>
    /// List.Add keeps duplicates, so adding a system twice needs two RemoveSystem calls to drop it.
    /// </summary>
    public void AddSystem(string systemId)
    {       
        _selectedSystems.Add(TranslateSystemId(systemId));
        FilterQuestions();
    }

    public void RemoveSystem(string systemId)
    {
        _selectedSystems.Remove(TranslateSystemId(systemId));
        FilterQuestions();
    }
    /// <summary>
    /// Keeps only characters 1 and 2 of the input: "X12abc" becomes "N12000000". The input needs at
    /// least three characters.
    /// </summary>
    public string TranslateSystemId(string systemId)
    {
        Tester.PrintString(("N"+systemId[1] + systemId[2] +"000000"), "white"); 
        return "N" + systemId[1] + systemId[2] + "000000";
    }
    /// <summary>
    /// Clears selection, the question pool and systems, and the timer, but leaves _questions as it
    /// is.
    /// </summary>
    public void ReturnToMainPanel()
    {
        QuizModuleManager.Instance._QuizSelectionController.DeselectSelectedParts();
        ResetSelection();
        _availableQuestions.Clear();
        _selectedSystems.Clear();

        ResetTimer();
    }

    /// <summary>
    /// True hides the selected part and records its id; false shows it again and removes the first
    /// matching record.
    /// </summary>
    public void Hide(bool status)
    {
        if (QuizSelectablePart.S_SelectedPart != null && !string.IsNullOrEmpty(QuizSelectablePart.S_SelectedPart._Id))
        {
            string id = QuizSelectablePart.S_SelectedPart._Id;
            if (status)
            {
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[id]._PartGameObject.SetActive(false);
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[id]._PartStateData._IsHidden = true;
                _cachedParts.Add(id);
            }
            else
            {
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[id]._PartGameObject.SetActive(true);
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[id]._PartStateData._IsHidden = false;
                _cachedParts.Remove(id);
            }
        }
    }

    public void Back()
    {
        // Restores only the most recently hidden part per call; Remove by value drops the first
        // entry equal to that id.
        if (_cachedParts.Count > 0)
        {
            int IndexOfLastStoredObject = _cachedParts.Count - 1;
            if (!string.IsNullOrEmpty(_cachedParts[IndexOfLastStoredObject]))
            {
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[_cachedParts[IndexOfLastStoredObject]]._PartGameObject.SetActive(true);
                QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[_cachedParts[IndexOfLastStoredObject]]._PartStateData._IsHidden = false;
                _cachedParts.Remove(_cachedParts[IndexOfLastStoredObject]);  //Sets the last active game object
            }

        }
    }
    /// <summary>
    /// Deselects the current part, then resets the transform of every non-null spawned part.
    /// </summary>
    private void ResetSelection()
    {
        if (QuizSelectablePart.S_SelectedPart != null && QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.ContainsKey(QuizSelectablePart.S_SelectedPart._Id))
            QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts[QuizSelectablePart.S_SelectedPart._Id]._PartGameObject.GetComponent<ISelectable>().OnDeselect(true);

        foreach (var spawnedpart in QuizModuleManager.Instance._AnatomyDataManager._SpawnedParts.Values)
        {
            if (spawnedpart != null)
                spawnedpart._PartGameObject.GetComponent<QuizSelectablePart>().ResetPartTransfrom();
        }
    }
    public float timer;
    public float _maxtimervalue = 120f;
    public float _SelectedTime;
    public string timerinminutestext = "";
    public string timerinminutesandseconds = "";
    /// <summary>
    /// Zeros the running and selected times; _maxtimervalue keeps its value.
    /// </summary>
    private void ResetTimer()
    {
        timer = 0;  
        _SelectedTime = 0;    
    }
    #region coroutines
    /// <summary>
    /// Creates the collections that every other member relies on and wires ShowQuizResultsOnModel
    /// to ShowQuizResultsOnRegional.
    /// </summary>
    public IEnumerator InitializeFeature(Action<QuizController> actionOnSelf = null, Action onComplete = null, Action onSuccess = null, Action onError = null, object[] parameters = null)
    {
        _questions = new LinkedList<CurrentAnswerInfo>();
        _availableQuestions = new List<CurrentAnswerInfo>();
        _selectedSystems = new List<string>();
        _DifficultyOptions = Enum.GetNames(typeof(QUIZDIFFICULTY));
        ShowQuizResultsOnModel = ShowQuizResultsOnRegional; 
        yield return null;
    }

    public IEnumerator DestroyFeature(Action onComplete = null, Action onSuccess = null, Action onError = null)
    {
        // Clearing the singleton makes the next Instance access build a new controller, which
        // needs InitializeFeature again.
        _instance = null;

        OnSelectedSystemsUpdated = null;
        OnQuestionSelected = null;
        ShowQuizResultsOnModel = null;

        _availableQuestions.Clear();
        _selectedSystems.Clear();

        _questions.Clear();
        _cachedParts.Clear();

        yield return null;
    }
    #endregion
}
