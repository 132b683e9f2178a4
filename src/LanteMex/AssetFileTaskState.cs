/*
 * Outcome of an asset or cache file save, read from _State.
 */
namespace LanteMex
{
    public enum AssetFileTaskState
    {
        Success,
        FileTypeError,
        NameExistsError,
        GenericError
    }
}
