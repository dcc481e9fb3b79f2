using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in this collection change process-wide state (PATH, the explorer log, the WMI stand-in's
    /// root), so they do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Dialogs and machine identifiers", DisableParallelization = true)]
    public class DialogsAndMachineCollection
    {
    }

    /// <summary>
    /// Puts stubs/explorer on PATH and returns the arguments the explorer stand-in got.
    /// </summary>
    internal static class ExplorerStandIn
    {
        public static string[] ArgumentsOf(Action start)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "stubs", "explorer", "explorer")))
                directory = Path.GetDirectoryName(directory.TrimEnd('/'));
            string stubs = Path.Combine(directory, "stubs", "explorer");
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.StartsWith(stubs + ":"))
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);

            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("EXPLORER_STANDIN_LOG", log);
            try
            {
                start();
                var clock = Stopwatch.StartNew();
                string text = File.ReadAllText(log);
                while (!text.EndsWith("\n\n") && clock.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(50);
                    text = File.ReadAllText(log);
                }
                Assert.True(text.EndsWith("\n\n"), "explorer stand-in was not started");
                return text.TrimEnd('\n').Split('\n');
            }
            finally
            {
                Environment.SetEnvironmentVariable("EXPLORER_STANDIN_LOG", null);
                File.Delete(log);
            }
        }
    }
}
