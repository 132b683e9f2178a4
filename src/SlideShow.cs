/*
 * Keeps an ordered sequence of slide elements in a linked list, with a cursor on the current
 * slide. Editor callbacks report additions, removals and an emptied sequence. Player callbacks
 * receive an "index/count" label, plus signals when the current slide is the first or the last.
 * StartSlideShow must run before NextSlide or PreviousSlide, because both move from the current
 * node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SlideShow<T>
{
    private LinkedList<SlideShowElement<T>> _sequence;
    private LinkedListNode<SlideShowElement<T>> _currentSlide;

    private Action<string> ActionOnSequenceIndex;
    private Action CurrentElementIsFirst;
    private Action CurrentElementIsLast;
    private Action<SlideShowElement<T>> OnAddedElement;
    private Action<SlideShowElement<T>> OnRemovedElement;
    private Action OnSequenceEmpty;

    public SlideShow()
    {
        _sequence = new LinkedList<SlideShowElement<T>>();
        _currentSlide = null;
    }

    public void SetPlayerActions(Action<string> actionOnSequenceIndex, Action currentElementIsFirst, Action currentElementIsLast)
    {
        ActionOnSequenceIndex = actionOnSequenceIndex;
        CurrentElementIsFirst = currentElementIsFirst;
        CurrentElementIsLast = currentElementIsLast;
    }

    public void SetEditorActions(Action<SlideShowElement<T>> onAddedElement, Action<SlideShowElement<T>> onRemovedElement, Action onSequenceEmpty)
    {
        OnAddedElement = onAddedElement;
        OnRemovedElement = onRemovedElement;
        OnSequenceEmpty = onSequenceEmpty;
    }

    public void AddElementToSlideShow(SlideShowElement<T> element)
    {
        _sequence.AddLast(element);
        OnAddedElement?.Invoke(element);


    }

    public void RemoveElementFromSlideShow(SlideShowElement<T> element)
    {
        // LinkedList.Remove drops the first matching element and does nothing when the element is
        // absent, but the removal callback fires in both cases.
        _sequence.Remove(element);
        OnRemovedElement?.Invoke(element);

        if (_sequence.Count == 0)
        {
            OnSequenceEmpty?.Invoke();
        }
    }

    public void MoveElementPrevious(SlideShowElement<T> element)
    {
        var foundElement = _sequence.Find(element);

        // Moves the node ahead of its predecessor; removing it first detaches it, so the same node
        // can be inserted again. A first element stays where it is.
        if (foundElement != null && foundElement.Previous != null)
        {
            var nodeBefore = foundElement.Previous;
            _sequence.Remove(foundElement);
            _sequence.AddBefore(nodeBefore, foundElement);
            foundElement.Value.OnMovedToPrevious?.Invoke();
        }
    }

    public void MoveElementNext(SlideShowElement<T> element)
    {
        var foundElement = _sequence.Find(element);

        // Mirror of MoveElementPrevious: swaps the node with its successor and leaves a last
        // element where it is.
        if (foundElement != null && foundElement.Next != null)
        {
            var nodeAfter = foundElement.Next;
            _sequence.Remove(foundElement);
            _sequence.AddAfter(nodeAfter, foundElement);
            foundElement.Value.OnMovedToNext?.Invoke();
        }
    }

    private void PlayCurrentSlide()
    {
        _currentSlide.Value.Play?.Invoke(_currentSlide.Value.Element);
        // The label is one-based; for example, the second of five slides shows "2/5".
        ActionOnSequenceIndex?.Invoke($"{IndexOf(_currentSlide.Value) + 1}/{_sequence.Count}");       

        // With a single slide, both the first and the last callbacks fire.
        if (_currentSlide == _sequence.First)
        {
            CurrentElementIsFirst?.Invoke();
        }

       if(_currentSlide == _sequence.Last)
        {
            CurrentElementIsLast?.Invoke();
        }

    }

    public void StartSlideShow()
    {
        // An empty sequence leaves _currentSlide null, and playing it then throws.
        _currentSlide = _sequence.First;
        PlayCurrentSlide();
    }

    public void NextSlide()
    {
        if(_currentSlide.Next != null)
        {
            _currentSlide = _currentSlide.Next;
            PlayCurrentSlide();
        }

    }

    public void PreviousSlide()
    {
        if (_currentSlide.Previous != null)
        {
            _currentSlide = _currentSlide.Previous;
            PlayCurrentSlide();
        }
    }

    /// <summary>
    /// Linear scan using Equals that returns -1 when the item is not found.
    /// </summary>
    private int IndexOf(SlideShowElement<T> item)
    {       
        var current = _sequence.First;
        int index = 0;
        while (current != null)
        {
            if (item.Equals(current.Value))
                return index;
            current = current.Next;
            ++index;
        }
        return -1;
    }  

    /// <summary>
    /// Yields only the payloads, in sequence order, as a non-generic enumerable.
    /// </summary>
    public IEnumerable EnumerateSequenceElements()
    {
        foreach(var element in _sequence)
        {
            yield return element.Element;
        }
    }


}

public class SlideShowElement<T>
{
    public T Element;
    public Action <T>Play;
    public Action OnMovedToPrevious;
    public Action OnMovedToNext;
}
