/// <summary>
/// A question handed to the UI with its 1-based position in the quiz and the quiz's question count.
/// </summary>
public class QuestionElement<T>
{
    public T _Value;
    public int _Index;
    public int _Count;
}
