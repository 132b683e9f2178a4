/*
 * Declares empty serializable test data and a metadata subclass that passes its name, thumbnail
 * and data to the base constructor.
 */
namespace LanteMex
{
    #region Test Data

    [System.Serializable]
    public class TestData
    {
    }

    public class TestMedadata : MetaData<TestData>
    {
        public TestMedadata(string name, UnityEngine.Texture2D thumbnailTexture, TestData data) : base(name, thumbnailTexture, data) { }
    }

    #endregion Test Data
}
