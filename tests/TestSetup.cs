using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
}
