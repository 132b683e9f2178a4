using System;
using System.Globalization;

/// <summary>
/// Keeps the quiz results in the XML list "QuizHistory" in the user folder, one entry per finished quiz.
/// </summary>
[Serializable]
public class SaveQuizHistoryXml
{
    public void SaveResulttoHistoryXml(string score)
    {
        // The list reads the file when built, so the new entry is appended to the saved ones.
        new LanteMex.Utilities.Files.SimpleXmlList<QuizHistoryEntry>("QuizHistory").AddElement(new QuizHistoryEntry
        {
            _Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            _Score = score
        });
    }

    public class QuizHistoryEntry
    {
        public string _Date;
        public string _Score;
    }
}
