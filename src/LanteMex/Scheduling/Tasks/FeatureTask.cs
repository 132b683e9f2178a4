using System;

namespace LanteMex.Scheduling.Tasks
{
    /// <summary>
    /// Work for TaskInvoker: Task runs on the thread pool, then OnComplete runs, even if Task threw.
    /// </summary>
    public class FeatureTask
    {
        public Action Task;
        public Action OnComplete;
    }
}
