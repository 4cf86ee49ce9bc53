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
        private static readonly string NetBuild = Path.Combine("net10.0", "Teldetia.Client.Watcher.dll");

        private static string RunWatcher(string host, string build, params string[] args)
        {
            string configuration = AppDomain.CurrentDomain.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            string root = TestPlayer.RepositoryRoot;
            string watcher = Path.Combine(root, "Teldetia.Client.Watcher", "bin", configuration, build);
            ProcessStartInfo start = new ProcessStartInfo(host, "\"" + watcher + "\" " + string.Join(" ", args))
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
        public void StartsThePlayerWhenNoneRuns_StartsNoSecondCopy_RestartsAHungOne_AndLogsAMissingArgument()
        {
            string home = Path.Combine(Path.GetTempPath(), "teldetia-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "app"));
            File.Copy("/usr/bin/yes", Path.Combine(home, "app", "Teldetia.Client.exe"));
            Process player = null;
            try
            {
                string first = RunWatcher("dotnet", NetBuild, home);
                Match opened = Regex.Match(first, @"explorer\.exe: opened (\S+) as Teldetia\.Client \(process (\d+)\)");
                Assert.True(opened.Success, first);
                player = Process.GetProcessById(int.Parse(opened.Groups[2].Value));
                Assert.Equal(Path.Combine(home, "app", "Teldetia.Client.exe"), opened.Groups[1].Value);
                Assert.Contains("ProcessTeldetia.Clientstarted", first);

                string second = RunWatcher("dotnet", NetBuild, home);
                Assert.DoesNotContain("explorer.exe", second);
                Assert.False(player.HasExited);

                string none = RunWatcher("dotnet", NetBuild);
                Assert.Contains("IndexOutOfRangeException", none);
                Assert.DoesNotContain("explorer.exe", none);

                // Under Mono, Process.Responding is always false, so the running copy counts as
                // hung: it is killed and a new one is started. Mono drops the backslashes of the
                // path it hands to explorer.exe, so only the start is checked.
                string hung = RunWatcher("mono", Path.Combine("net48", "Teldetia.Client.Watcher.exe"), home);
                Assert.Contains("explorer.exe: opened", hung);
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
