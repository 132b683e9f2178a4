/*
 * Generic serializable record of a name, a PNG-encoded thumbnail and typed data, which can rebuild
 * the thumbnail as a sprite on demand.
 */
namespace LanteMex
{
    #region Base Meta Data

    [System.Serializable]
    public class MetaData<T>
    {
        public string _Name;
        public byte[] _Thumbnail;
        public T _Data;

        public MetaData() { }

        public MetaData(string name, UnityEngine.Texture2D thumbnailTexture, T data)
        {
            _Name = name;
            // Encoding to PNG produces a byte array that serializes along with the other fields.
            _Thumbnail = thumbnailTexture.EncodeToPNG();
            _Data = data;
        }

        public UnityEngine.Sprite GetSprite()
        {
            // LoadImage replaces the 64x64 starting size with the PNG's own dimensions, so the
            // sprite rect covers the whole image, and the pivot sits at the centre.
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D(64, 64);
            texture.LoadImage(_Thumbnail);
            return UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, texture.width, texture.height), UnityEngine.Vector2.one / 2);
        }
    }

    #endregion Base Meta Data
}
