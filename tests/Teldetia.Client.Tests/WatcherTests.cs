using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Teldetia.Client.Tests
{
    /// <summary>
    /// Runs the Watcher's net10.0 build as the README starts it, with the explorer.exe stand-in on
    /// PATH, on a home folder whose app\Teldetia.Client.exe is a long-running program.
    /// </summary>
    public class WatcherTests
    {
        private static string RunWatcher(params string[] args)
        {
            string configuration = AppDomain.CurrentDomain.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            string root = TestPlayer.RepositoryRoot;
            string watcher = Path.Combine(root, "002_TeldetiaClientWatcher", "bin", configuration, "net10.0", "Teldetia.Client.Watcher.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + watcher + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(root, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void StartsThePlayerWhenNoneRuns_StartsNoSecondCopy_AndLogsAMissingArgument()
        {
            string home = Path.Combine(Path.GetTempPath(), "teldetia-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "app"));
            File.Copy("/usr/bin/yes", Path.Combine(home, "app", "Teldetia.Client.exe"));
            Process player = null;
            try
            {
                string first = RunWatcher(home);
                Match opened = Regex.Match(first, @"explorer\.exe: opened (\S+) as Teldetia\.Client \(process (\d+)\)");
                Assert.True(opened.Success, first);
                player = Process.GetProcessById(int.Parse(opened.Groups[2].Value));
                Assert.Equal(Path.Combine(home, "app", "Teldetia.Client.exe"), opened.Groups[1].Value);
                Assert.Contains("ProcessTeldetia.Clientstarted", first);

                string second = RunWatcher(home);
                Assert.DoesNotContain("explorer.exe", second);
                Assert.False(player.HasExited);

                string none = RunWatcher();
                Assert.Contains("IndexOutOfRangeException", none);
                Assert.DoesNotContain("explorer.exe", none);
            }
            finally
            {
                if (player != null && !player.HasExited)
                    player.Kill();
                Directory.Delete(home, true);
            }
        }
    }
}
