/*
 * Tracks quiz answers and walks through a list of questions. CurrentAnswerInfo records a chosen
 * answer id and whether it is correct. QuestionsController keeps the questions in a linked list
 * with a 1-based position, wraps around at both ends and reports each move through a callback.
 */
using QuizXml;
using System;
using System.Collections.Generic;
using UnityEngine.UI;


public class CurrentAnswerInfo
{
    public XmlQuestion _Question;

    public int _CurrentIndex;

    public string _AnswerId;

    public bool _AnswerIsCorrect;

    public string _AnswerText;

    /// <summary>
    /// Correctness is reset before checking, so a new wrong answer clears an earlier right one.
    /// DistractorCorrect may be a comma-separated list: with B,D the id D is correct. Entries are
    /// compared without trimming, so B, D would not match D.
    /// </summary>
    public void ApplyAnswer(string id)
    {
        _AnswerId = id;
        _AnswerIsCorrect = false;

        if (_Question.DistractorCorrect.Contains(','))
        {
            foreach (string item in _Question.DistractorCorrect.Split(','))
            {
                if(item == id)
                {
                    _AnswerIsCorrect = true;
                }
            }
        }
        else
        {
            if (_Question.DistractorCorrect == id)
            {
                _AnswerIsCorrect = true;
            }
        }
    }
}

public class QuestionsController<T>
{
    LinkedList<T> _questions;

    LinkedListNode<T> _currentQuestion;

    int _currentIndex;

    /// <summary>
    /// Built fresh on each read from the current node, its 1-based index and the question count.
    /// </summary>
    QuestionElement<T> Element => new QuestionElement<T> { _Value = _currentQuestion.Value, _Index = _currentIndex, _Count = _questions.Count };

    /// <summary>
    /// Needs at least one question, because Element reads the first node's value.
    /// </summary>
    public void CreateAndStart(IEnumerable<T> questions, Action<QuestionElement<T>> onSelectedQuestion)
    {
        _questions = new LinkedList<T>(questions);
        _currentQuestion = _questions.First;
        _currentIndex = 1;
        onSelectedQuestion?.Invoke(Element);
    }

    /// <summary>
    /// Past the last question it goes back to the first: with 3 questions, index 3 becomes 1.
    /// PreviousQuestion mirrors this and turns 1 into 3.
    /// </summary>
    public void NextQuestion(Action<QuestionElement<T>> onSelectedQuestion)
    {
        if (_currentQuestion.Next != null)
        {
            _currentQuestion = _currentQuestion.Next;
            _currentIndex += 1;
        }
        else
        {
            _currentQuestion = _questions.First;
            _currentIndex = 1;
        }

        onSelectedQuestion?.Invoke(Element);
    }

    public void PreviousQuestion(Action<QuestionElement<T>> onSelectedQuestion)
    {
        if (_currentQuestion.Previous != null)
        {
            _currentQuestion = _currentQuestion.Previous;
            _currentIndex -= 1;
        }
        else
        {
            _currentQuestion = _questions.Last;
            _currentIndex = _questions.Count;
        }

        onSelectedQuestion?.Invoke(Element);
    }

    public T GetCurrentQuestion()
    {
        return _currentQuestion.Value;
    }

    public void Submit()
    {
    }

    public IEnumerable<T> GetQuestions()
    {
        return _questions;
    }
}
