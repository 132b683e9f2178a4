using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Program.Tests.CollectionsByName", "Tests")]

namespace Program.Tests
{
    // Every test runs on the one player loop of the stand-in: it starts from an empty scene and
    // a data folder of its own.
    public abstract class PlayerTest : IDisposable
    {
        protected readonly string DataDir;

        protected PlayerTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("PROGRAM_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("PROGRAM_ASSETS_DIR", HostRun.AssetsDir); // not tests/Assets, found first walking up
            UnityEngine.UnityPlayer.Reset();
        }

        public virtual void Dispose()
        {
            UnityEngine.UnityPlayer.Reset();
        }
    }

    // The tests that load the main scene in this process (UserCloudFilesTests, DicomToolsSceneTests) share the project's
    // static singletons, which keep what the first load gave them: the classes run in name order, the same every time.
    public sealed class CollectionsByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName, System.StringComparer.Ordinal);
    }
}
