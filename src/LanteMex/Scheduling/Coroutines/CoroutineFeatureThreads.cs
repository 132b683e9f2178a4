namespace LanteMex.Scheduling.Coroutines
{
    // CoroutineInvoker thread numbers used by features.
    public static class CoroutineFeatureThreads
    {
        public const int EXPLODE = 0;
    }
}
