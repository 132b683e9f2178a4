/// <summary>
/// Serializable wrapper whose data array holds the questions of one response.
/// </summary>
[System.Serializable]
public class QuestionsFromRequest {
    public QuestionData[] data;
}
