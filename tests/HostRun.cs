using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Program.Tests
{
    // Runs the program from its start (host/) in a process of its own, as a user does: the commands go to its
    // standard input, its output (the log and what `ui` shows) comes back. Each run has a clean process, so the
    // project's static singletons start fresh. With services, the local web services run in this process on free
    // ports; without them, the web hosts are unreachable and the program takes its offline path.
    public sealed class HostRun : IAsyncDisposable
    {
        public readonly string DataDir;
        private Servers.StandInServers _services;
        public Servers.StandInServers Services => _services; // the local services the run's web hosts point at

        private HostRun(string dataDir)
        {
            DataDir = dataDir;
        }

        public static async Task<HostRun> Create(bool services)
        {
            HostRun run = new HostRun(Path.Combine(Path.GetTempPath(), "program-host", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(run.DataDir);
            if (services)
            {
                run._services = await Servers.StandInServers.StartAsync(0, AssetsDir, Path.Combine(run.DataDir, "store"));
            }
            return run;
        }

        public static string AssetsDir
        {
            get
            {
                for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Scenes")))
                    {
                        return Path.Combine(d.FullName, "Assets");
                    }
                }
                throw new DirectoryNotFoundException("Assets/");
            }
        }

        // Runs one start of the program with these commands and returns everything it printed. The data folder
        // (PlayerPrefs, user files) is kept between runs of the same HostRun, as between two starts.
        public string Start(params string[] commands)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = DataDir,
            };
            info.Environment["PROGRAM_DATA_DIR"] = DataDir;
            info.Environment["PROGRAM_ASSETS_DIR"] = AssetsDir;
            info.Environment["PROGRAM_HOSTS"] = _services != null ? _services.Hosts : "none.example=127.0.0.1:9";
            // The user's pictures folder (screenshots are written there) is DataDir/Pictures, not the real one.
            info.Environment["XDG_PICTURES_DIR"] = Directory.CreateDirectory(Path.Combine(DataDir, "Pictures")).FullName;
            using Process p = Process.Start(info);
            StringBuilder output = new StringBuilder();
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            foreach (string command in commands.Append("quit"))
            {
                p.StandardInput.WriteLine(command);
            }
            p.StandardInput.Close();
            if (!p.WaitForExit(180000))
            {
                p.Kill(true);
                throw new TimeoutException("the program did not quit:\n" + output);
            }
            p.WaitForExit();
            lock (output) return output.ToString();
        }

        // What the `ui` command number index printed (counting from 0; -1 is the last).
        public static string Screen(string output, int index = -1)
        {
            string[] parts = output.Split("> ui\n");
            int i = index < 0 ? parts.Length + index : index + 1;
            string screen = parts[i];
            int next = screen.IndexOf("\n> ", StringComparison.Ordinal);
            return next < 0 ? screen : screen.Substring(0, next + 1);
        }

        // Stops the services: the next Start finds the web hosts unreachable, as when the network goes away.
        public async Task StopServices()
        {
            await _services.DisposeAsync();
            _services = null;
        }

        public async ValueTask DisposeAsync()
        {
            if (_services != null)
            {
                await _services.DisposeAsync();
            }
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
