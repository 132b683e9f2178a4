namespace LanteMex.Networking
{
    // Network codes of message packages, passed as int.
    public static class DefinedPackages
    {
        public const int ShadersOperation = 8900;
    }
}
