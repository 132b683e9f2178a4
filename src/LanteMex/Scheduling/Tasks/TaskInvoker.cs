using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanteMex.Scheduling.Tasks {
    /// <summary>
    /// Fire-and-forget wrappers. Every method is async void, so callers cannot await them, and an
    /// exception from a task escapes to the synchronization context, not to the caller.
    /// </summary>
    public static class TaskInvoker
    {
        /// <summary>
        /// onComplete runs only if the task finishes without throwing.
        /// </summary>
        public static async void RunTask(Task task, Action onComplete = null) {
            await task;
            onComplete?.Invoke();
        }
        /// <summary>
        /// Runs the task and waits the finished execution (can avoid race condition like coroutines)
        /// </summary>
        public static async void RunAsTask(Action asTask, Action onComplete = null) {
            // The action runs on the thread pool. The await resumes on the captured context, so
            // when called from Unity's main thread, onComplete runs there too.
            Task task = new Task(asTask);
            task.Start(); // Same as Task.Run();
            await task;
            task.Dispose();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Runs the task and waits the finished execution (can avoid race condition like coroutines), will return a value
        /// </summary>
        public static async void RunAsTask<T>(Func<T> asTask, Action<T> onComplete = null) {
            // Reading Result below does not block, because the await has already finished.
            Task<T> task = Task.Run<T>(asTask);
            await task;
            onComplete?.Invoke(task.Result);
            task.Dispose();
        }

        /// <summary>
        /// Runs the task asynchrously and waits the finished execution for every task (can avoid race condition like coroutines)
        /// </summary>
        public static async void RunAsConcurrentTasks(IEnumerable<Action> asTasks, Action onComplete = null) {
            // All actions start before any is awaited. onComplete runs once after every action
            // finishes, and not at all if any throws. With an empty list it runs immediately.
            List<Task> tasks = new List<Task>();
            foreach(Action action in asTasks) {
                tasks.Add(Task.Run(action));
            }
            await Task.WhenAll(tasks);
            foreach(Task t in tasks) {
                t.Dispose();
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Runs the task asynchrously but waits for the task to be finished before sending to the next task (can avoid race condition like coroutines)
        /// </summary>
        public static async void RunAsSequencialTasks(IEnumerable<Action> asTasks, Action onComplete = null) {
            // Each action starts only after the previous one finishes. A throw stops the remaining
            // actions and skips onComplete.
            foreach(Action action in asTasks) {
                await Task.Run(action);
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Unlike RunAsSequencialTasks, a failing task is logged and the sequence continues. Its
        /// OnComplete still runs.
        /// </summary>
        public static async void RunAsSequencialFeatureTasks(IEnumerable<FeatureTask> asTasks, Action onComplete = null) {
            foreach(FeatureTask action in asTasks) {
                try {
                    await Task.Run(action.Task);
                }
                catch(Exception e) {
                    Tester.Error(e.Message, "red");
                }
                action.OnComplete?.Invoke();
            }
            onComplete?.Invoke();
        }
    }

}
