/*
 * Step waits a given number of frames and Wait a number of seconds, and each logs its start and
 * end. The log therefore shows whether CoroutineInvoker began any enlisted Feature before the
 * previous one, including its completion callback, had finished.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex.Scheduling.Coroutines;
using UnityEngine;
using Xunit;

namespace Program.Tests.Scheduling
{
    public class CoroutineInvokerTests : PlayerTest
    {
        private static IEnumerator Step(List<string> log, string name, int frames)
        {
            log.Add(name + " start");
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            log.Add(name + " end");
        }

        private static IEnumerator Wait(List<string> log, string name, float seconds)
        {
            log.Add(name + " start");
            yield return new WaitForSeconds(seconds);
            log.Add(name + " end");
        }

        [Fact]
        public void EnlistedFeaturesRunOneAfterAnotherInOrder()
        {
            CoroutineInvoker invoker = new GameObject("CoroutineInvoker").AddComponent<CoroutineInvoker>();
            List<string> log = new List<string>();
            // The callback passed with a Feature runs after its coroutine ends and before the next
            // Feature starts.
            invoker.EnlistSequenceFeature(new Feature(Step(log, "a", 3), () => log.Add("a done")));
            invoker.EnlistSequenceFeature(new Feature(Step(log, "b", 1)));
            invoker.EnlistSequenceFeature(new Feature(Wait(log, "c", 0.5f)));

            UnityPlayer.RunFrames(60);

            // Any overlap between Features would put a start before the previous end in the log.
            Assert.Equal(new[] { "a start", "a end", "a done", "b start", "b end", "c start", "c end" }, log);
        }
    }
}
