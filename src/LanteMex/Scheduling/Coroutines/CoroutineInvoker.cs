/*
 * Runs Unity coroutines through one MonoBehaviour singleton in three ways. The first is a global
 * first-in-first-out sequence, where each Feature starts only after the one before it finishes.
 * The second is numbered groups ("threads") whose features run at the same time and fire a
 * callback once the whole group is done. The third is ad hoc concurrent batches that wait on a
 * completion counter. Feature wraps an IEnumerator and starts it on CoroutineInvoker.Instance, so
 * an invoker must have run Awake before any Feature is initialized. Results come back only through
 * completion callbacks, which dequeue sequence items, shrink thread groups and count finished
 * batch members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace LanteMex.Scheduling.Coroutines {
    public class CoroutineInvoker : MonoBehaviour
    {

        /// <summary>
        /// Only the first invoker to run Awake is stored here, and every Feature starts its
        /// coroutine on that instance.
        /// </summary>
        public static CoroutineInvoker Instance { get; private set; }

        /// <summary>
        /// Queue for EnlistSequenceFeature; its head is the feature currently running, and it is
        /// removed only when that feature's completion callback fires.
        /// </summary>
        private LinkedList<Feature> _featuresSequenceList;
        private bool _sequenceIsRunning;

        /// <summary>
        /// Kept index-aligned with _coroutineFeatureThreadsCollectionToModify; both lists receive
        /// the same features and lose the same group at the same index.
        /// </summary>
        private List<List<Feature>> _coroutineFeatureThreads; // List of lists that save each feature added forcefully to a thread
        /// <summary>
        /// Each inner list shrinks as its features complete, so an empty inner list means the whole
        /// group has finished.
        /// </summary>
        private List<List<Feature>> _coroutineFeatureThreadsCollectionToModify; // List of lists that save each feature added forcefully to a thread


        private void Awake() {
            _featuresSequenceList = new LinkedList<Feature>();
            _coroutineFeatureThreads = new List<List<Feature>>();
            _coroutineFeatureThreadsCollectionToModify = new List<List<Feature>>();
            // A second invoker still builds its own lists but does not replace Instance.
            if(Instance == null) {
                Instance = this;
            }
        }
        public void EnlistSequenceFeature(Feature feature) {
            _featuresSequenceList.AddLast(feature);
            // A new driver coroutine starts only when the queue was empty before this add; later
            // adds are picked up by the running loop.
            if(_featuresSequenceList.Count == 1 && !_sequenceIsRunning) {
                _sequenceIsRunning = true;
                StartCoroutine(TriggerSequencialCoroutines());
            }
        }

        private IEnumerator TriggerSequencialCoroutines() {
            while(_featuresSequenceList.Count > 0) {
                // The callback pops the finished head before the while condition is checked again,
                // so the loop moves to the next feature or stops when the queue is empty.
                yield return StartCoroutine(_featuresSequenceList.First.Value.InitializeFeature(() => {
                    if(_featuresSequenceList.Count != 0) {
                        _featuresSequenceList.RemoveFirst();
                    }

                    if(_featuresSequenceList.Count == 0) {
                        _sequenceIsRunning = false;
                    }
                }));
            }
        }

        public void AddCoroutineFeatureToThread(int threadNumber, Feature feature, Action onEndExecution = null) {
            // Any index at or past the current count does not create that exact index: with
            // threads 0 and 1, asking for thread 5 appends thread 2.
            if(threadNumber < _coroutineFeatureThreads.Count) {
                _coroutineFeatureThreads[threadNumber].Add(feature);
                _coroutineFeatureThreadsCollectionToModify[threadNumber].Add(feature);
            }
            else {
                threadNumber = _coroutineFeatureThreads.Count;
                _coroutineFeatureThreads.Add(new List<Feature>() { feature });
                _coroutineFeatureThreadsCollectionToModify.Add(new List<Feature>() { feature });
            }
            // A reference to the group list is captured because its index can change before the
            // feature finishes.
            List<Feature> runningFeatures = _coroutineFeatureThreadsCollectionToModify[threadNumber];

            StartCoroutine(
                feature.InitializeFeature(() => {
                    runningFeatures.Remove(feature);
                    // The index is looked up again because removing other groups shifts later ones
                    // down. A result of -1 means the group was already removed, for example by
                    // StopCoroutineFeatureThread. Only the call whose feature empties the group
                    // fires its own onEndExecution.
                    int currentThread = _coroutineFeatureThreadsCollectionToModify.IndexOf(runningFeatures);
                    if(runningFeatures.Count == 0 && currentThread >= 0){
                        _coroutineFeatureThreads[currentThread].Clear();
                        _coroutineFeatureThreadsCollectionToModify.RemoveAt(currentThread);
                        _coroutineFeatureThreads.RemoveAt(currentThread);
                        onEndExecution?.Invoke();
                    }
                })
            );
        }

        /// <summary>
        /// Stops every feature in the group and removes the group, which shifts each later thread
        /// number down by one.
        /// </summary>
        public void StopCoroutineFeatureThread(int threadNumber) {
            if(threadNumber < _coroutineFeatureThreads.Count) {
                foreach(Feature feature in _coroutineFeatureThreads[threadNumber]) {
                    feature.StopFeature();
                }
                _coroutineFeatureThreads[threadNumber].Clear();
                _coroutineFeatureThreadsCollectionToModify[threadNumber].Clear();
                _coroutineFeatureThreads.RemoveAt(threadNumber);
                _coroutineFeatureThreadsCollectionToModify.RemoveAt(threadNumber);
            }
        }

        /// <summary>
        /// Each enumerator is wrapped in a Feature whose own completion increments the counter. The
        /// loop also counts the enumerators, so an empty input completes at once because 0 equals
        /// 0.
        /// </summary>
        public IEnumerator WaitConcurrentCoroutines(IEnumerable<IEnumerator> enumerators, Action onComplete = null) {
            int numOfTasks = 0;
            int completedTasks = 0;

            List<Feature> features = new List<Feature>();

            foreach(IEnumerator enumerator in enumerators) {
                features.Add(new Feature(enumerator, () => {
                    completedTasks++;
                }));
                numOfTasks++;
            }

            foreach(Feature feature in features) {
                StartCoroutine(feature.InitializeFeature());
            }

            yield return new WaitUntil(() => {
                return completedTasks == numOfTasks;
            });

            onComplete?.Invoke();
        }

        public void RunConcurrentCoroutines(IEnumerable<IEnumerator> enumerators, Action onComplete = null) {
            StartCoroutine(WaitConcurrentCoroutines(enumerators, onComplete));
        }
        /// <summary>
        /// Same counting as WaitConcurrentCoroutines, but it counts through the onComplete
        /// parameter, so each feature's own callback still fires. It polls once per frame.
        /// </summary>
        public IEnumerator WaitConcurrentFeatures(IEnumerable<Feature> features) {
            int numOfTasks = 0;
            int completedTasks = 0;
            foreach(Feature feature in features) {
                StartCoroutine(feature.InitializeFeature(() => {
                    completedTasks++;
                }));
                numOfTasks++;
            }
            while(completedTasks != numOfTasks) {
                yield return null;
            }
        }

        public void RunFeature(Feature feature, Action onComplete = null) {
            StartCoroutine(feature.InitializeFeature(onComplete));
        }

        /// <summary>
        /// Runs the task asynchrously and waits the finished execution (can avoid race condition like coroutines)
        /// </summary>
        [Obsolete("Moved to TaskInvoker.cs")]
        public async void RunAsTask(Action asTask, Action onComplete = null) {
            Task task = new Task(asTask);
            task.Start(); // Same as Task.Run();
            await task;
            task.Dispose();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Runs the task asynchrously and waits for the task to be finished before sending to the next task (can avoid race condition like coroutines)
        /// </summary>
        [Obsolete("Moved to TaskInvoker.cs")]
        public async void RunAsSequencialTasks(IEnumerable<Action> asTasks, Action onComplete = null) {
            foreach(Action action in asTasks) {
                await Task.Run(action);
            }
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Holds one IEnumerator, so a Feature can be run once; running it again would resume the
    /// already finished enumerator.
    /// </summary>
    public class Feature {
        private IEnumerator _coroutine;
        private Action _onFeatureComplete; //Every feature has an OnComplete Action (Used as an alterntive to subscribe to InitializeFeature action param)
        public Feature(IEnumerator coroutine) {
            _coroutine = coroutine;
        }

        public Feature(IEnumerator coroutine, Action onFeatureComplete) {
            _coroutine = coroutine;
            _onFeatureComplete = onFeatureComplete;
        }

        /// <summary>
        /// The nested coroutine must finish first; then the caller's onComplete runs, and only
        /// after that the callback given to the constructor.
        /// </summary>
        public IEnumerator InitializeFeature(Action onComplete) {
            yield return CoroutineInvoker.Instance.StartCoroutine(_coroutine);
            onComplete?.Invoke();
            _onFeatureComplete?.Invoke();
        }

        public IEnumerator InitializeFeature() {
            yield return CoroutineInvoker.Instance.StartCoroutine(_coroutine);
            _onFeatureComplete?.Invoke();
        }

        /// <summary>
        /// Stops only the inner enumerator that was started on Instance.
        /// </summary>
        public void StopFeature() {
            CoroutineInvoker.Instance.StopCoroutine(_coroutine);
        }
    }

    /// <summary>
    /// Same flow as Feature, except both completion callbacks receive the value field.
    /// </summary>
    public class Feature<T>{
        private T value;
        private IEnumerator _coroutine;
        private Action<T> _onFeatureComplete; //Every feature has an OnComplete Action (Used as an alterntive to subscribe to InitializeFeature action param)
        public Feature(IEnumerator coroutine) {
            _coroutine = coroutine;
        }

        public Feature(IEnumerator coroutine, Action<T> onComplete) {
            _coroutine = coroutine;
            _onFeatureComplete = onComplete;
        }

        public IEnumerator InitializeFeature(Action<T> onComplete) {
            yield return CoroutineInvoker.Instance.StartCoroutine(_coroutine);
            onComplete?.Invoke(value);
            _onFeatureComplete?.Invoke(value);
        }

        public IEnumerator InitializeFeature() {
            yield return CoroutineInvoker.Instance.StartCoroutine(_coroutine);
            _onFeatureComplete?.Invoke(value);
        }
    }
}
