// Stand-in for the Addressables package's AsyncOperationHandle, AsyncOperationHandle<T>, AsyncOperationStatus and DownloadStatus (UnityEngine.ResourceManagement):
// handles on operations that the player loop steps from the next frame on; WaitForCompletion finishes one at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
    }

    /// <summary>
    /// Unlike the Addressables untyped handle, this one has no Result, Completed, PercentComplete,
    /// OperationException, Task or WaitForCompletion, so it can only be checked for status,
    /// validity and download progress, or yielded on.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly ResourceOp Op;

        internal AsyncOperationHandle(ResourceOp op)
        {
            Op = op;
        }

        public AsyncOperationStatus Status => Valid.Status;
        public bool IsDone => Valid.IsDone;
        public bool IsValid() => Op != null && !Op.Released;
        public DownloadStatus GetDownloadStatus() => Valid.Download;

        ResourceOp Valid => IsValid() ? Op : throw new Exception("Attempting to use an invalid operation handle");

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => Op != null && !Op.IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly ResourceOp Op;

        internal AsyncOperationHandle(ResourceOp op)
        {
            Op = op;
        }

        public AsyncOperationStatus Status => Valid.Status;
        public TObject Result => Valid.Get<TObject>();
        public bool IsDone => Valid.IsDone;
        public float PercentComplete => Valid.Percent;
        public Exception OperationException => Valid.Error;
        public Task<TObject> Task => Valid.TaskOf<TObject>();
        public bool IsValid() => Op != null && !Op.Released;
        public DownloadStatus GetDownloadStatus() => Valid.Download;

        public TObject WaitForCompletion()
        {
            Valid.Wait();
            return Op.Get<TObject>();
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var handle = this;
                Valid.OnDone(value, () => value(handle));
            }
            remove => Op?.RemoveOnDone(value);
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.Op);

        ResourceOp Valid => IsValid() ? Op : throw new Exception("Attempting to use an invalid operation handle");

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => Op != null && !Op.IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    // One running operation. Its step runs at the start of each frame from the next one on until it calls Succeed or Fail;
    // WaitForCompletion steps it to the end at once (mustFinish: block on what it awaits instead of waiting for a frame).
    internal sealed class ResourceOp
    {
        static readonly List<ResourceOp> s_running = new List<ResourceOp>();
        static readonly List<Action> s_deferred = new List<Action>();
        static bool s_hooked;

        readonly Action<ResourceOp, bool> _step;
        readonly List<(Delegate key, Action call)> _onDone = new List<(Delegate, Action)>();
        object _task;

        internal volatile bool IsDone;
        internal AsyncOperationStatus Status;
        internal object Result;
        internal Exception Error;
        internal bool Released;
        internal bool AutoRelease;
        internal DownloadStatus Download;

        ResourceOp(Action<ResourceOp, bool> step)
        {
            _step = step;
        }

        internal static ResourceOp Start(Action<ResourceOp, bool> step, bool autoRelease = false)
        {
            var op = new ResourceOp(step) { AutoRelease = autoRelease };
            lock (s_running)
            {
                if (!s_hooked)
                {
                    s_hooked = true;
                    UnityPlayer.FrameStarted += Pump;
                    UnityPlayer.Resetting += Clear;
                }
                s_running.Add(op);
            }
            return op;
        }

        static void Pump()
        {
            Action[] deferred;
            ResourceOp[] ops;
            lock (s_running)
            {
                deferred = s_deferred.ToArray();
                s_deferred.Clear();
                ops = s_running.ToArray();
                s_running.Clear();
            }
            foreach (var call in deferred)
                Run(call);
            foreach (var op in ops)
            {
                op.Step(false);
                if (!op.IsDone)
                    lock (s_running) s_running.Add(op);
            }
        }

        static void Clear()
        {
            lock (s_running)
            {
                s_running.Clear();
                s_deferred.Clear();
            }
        }

        static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void Step(bool mustFinish)
        {
            if (IsDone)
                return;
            try
            {
                _step(this, mustFinish);
            }
            catch (Exception e)
            {
                if (!IsDone)
                    Fail(e);
                else
                    Debug.LogException(e);
            }
        }

        internal float Percent => IsDone ? 1f : Download.TotalBytes > 0 ? Download.Percent * 0.99f : 0f;

        internal T Get<T>() => Result is T t ? t : default;

        internal void Wait()
        {
            while (!IsDone)
                Step(true);
        }

        internal void Succeed(object result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
            Download.DownloadedBytes = Download.TotalBytes;
            Finish();
        }

        internal void Fail(Exception error, object result = null)
        {
            Result = result;
            Error = error;
            Status = AsyncOperationStatus.Failed;
            Debug.LogError(error.Message);
            Finish();
        }

        void Finish()
        {
            if (IsDone)
                return;
            IsDone = true;
            Download.IsDone = true;
            foreach (var entry in _onDone.ToArray())
                Run(entry.call);
            _onDone.Clear();
            if (AutoRelease)
                Released = true;
        }

        internal void OnDone(Delegate key, Action call)
        {
            if (!IsDone)
                _onDone.Add((key, call));
            else
                lock (s_running) s_deferred.Add(call);
        }

        internal void RemoveOnDone(Delegate key)
        {
            int i = _onDone.FindIndex(e => Equals(e.key, key));
            if (i >= 0)
                _onDone.RemoveAt(i);
        }

        internal Task<T> TaskOf<T>()
        {
            if (_task is Task<T> known)
                return known;
            var source = new TaskCompletionSource<T>();
            if (IsDone)
                source.SetResult(Get<T>());
            else
                _onDone.Add((null, () => source.TrySetResult(Get<T>())));
            _task = source.Task;
            return source.Task;
        }
    }
}
