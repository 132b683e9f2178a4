/*
 * Gives a scene object serialized links to the ExamVerse main panel and question panel.
 */
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using UnityEngine.UI;

public class ExamVerseReferencies : MonoBehaviour
{
    public ExamVerseMainPanel _ExamVerseMainPanel = null;
    public ExamVersePanel _ExamVersePanel = null;
}
