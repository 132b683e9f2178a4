/// <summary>
/// Quiz difficulty, in dropdown order. NONE means no filter.
/// </summary>
public enum QUIZDIFFICULTY
{
    NONE,
    RANDOM,
    EASY,
    MODERATE,
    HARD
}
