/*
 * Pairs an empty serializable data class with a metadata subclass that passes its name, thumbnail
 * and data to the generic base.
 */
namespace LanteMex
{
    [System.Serializable]
    public class AnatomyQuestionDataExamVerse
    {
        public AnatomyQuestionDataExamVerse()
        {
        }
    }

    public class AnatomyQuestionMetaData : MetaData<AnatomyQuestionDataExamVerse>
    {
        public AnatomyQuestionMetaData(string name, UnityEngine.Texture2D thumbnailTexture, AnatomyQuestionDataExamVerse data) : base(name, thumbnailTexture, data) { }
    }
}
