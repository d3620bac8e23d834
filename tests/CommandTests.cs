/*
 * Runs the built service exe under mono, the way a user types its commands. The folder of stubs/sc
 * is put first on PATH, so the service's sc calls reach that script, and each step is checked
 * through sc query output. Every test instance gets a fresh state folder, passed as SC_STATE_DIR.
 * Dispose stops the service and deletes the info file that the install writes beside the binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WormholeIndexService.Tests
{
    /// <summary>
    /// The typed commands as a user runs them: the built exe under mono, with stubs/ first on PATH
    /// for the sc stand-in.
    /// </summary>
    public class CommandTests : IDisposable
    {
        readonly string bin = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        readonly string stateDir = TestFiles.NewFolder();
        /// <summary>
        /// The script sits four levels up from the test output folder, under stubs; its folder is
        /// the one prepended to PATH below.
        /// </summary>
        readonly string sc = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "..", "..", "..", "..", "stubs", "sc"));

        public void Dispose()
        {
            Run(sc, "stop WormholeIndexEngine");
            File.Delete(Path.Combine(bin, "WormholeIndexEngine.info"));
        }

        int Run(string program, string arguments, string expectedOutput = null)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            // The ':' separator is the Unix PATH form, matching the mono run.
            startInfo.EnvironmentVariables["PATH"] = Path.GetDirectoryName(sc) + ":" + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["SC_STATE_DIR"] = stateDir;
            using (Process p = Process.Start(startInfo))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // When expectedOutput is given, a missing substring fails the test; the exit code
                // is returned either way.
                if (expectedOutput != null)
                {
                    Assert.Contains(expectedOutput, output);
                }
                return p.ExitCode;
            }
        }

        void Command(string arguments)
        {
            Assert.Equal(0, Run("mono", Path.Combine(bin, "WormholeIndexService.exe") + " " + arguments));
        }

        [Fact]
        public void CommandsInstallStopStartAndRemoveTheService()
        {
            // The settings lines are: enabled 0, frequency 0, drive C, priority 1, first run 0.
            // They go into a folder named "my settings", whose space is why the path is
            // URI-escaped into a single argument.
            string settingsFile = TestFiles.WriteSettings(Path.GetTempFileName(), "0\n0\nC\n1\n0", "my settings");
            Command("ServiceInstall " + Uri.EscapeDataString(settingsFile));
            // The info file holds the decoded settings path, so ServiceInstall unescapes its
            // argument.
            Assert.Equal(settingsFile, File.ReadAllText(Path.Combine(bin, "WormholeIndexEngine.info")));
            // The service is RUNNING right after install, with no separate start command.
            Run(sc, "query WormholeIndexEngine", "RUNNING");

            Command("ServiceStop");
            Run(sc, "query WormholeIndexEngine", "STOPPED");
            Command("ServiceStart");
            Run(sc, "query WormholeIndexEngine", "RUNNING");
            Command("ServiceUnInstall");
            // sc exits 1060 for an unknown service; a shell passes on its low byte.
            Assert.Equal(1060 & 0xFF, Run(sc, "query WormholeIndexEngine", "does not exist"));
        }
    }
}
