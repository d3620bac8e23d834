using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share the service's static state (info file path, singletons), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WormholeIndexService.Tests
{
    static class TestFiles
    {
        public static string NewFolder(string name = "")
        {
            string folder = Path.Combine(Path.GetTempPath(), "wormtest_" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the settings lines into a new folder and the info file naming them; returns the
        /// settings file's path.
        /// </summary>
        public static string WriteSettings(string infoFile, string settings, string folderName = "")
        {
            string settingsFile = Path.Combine(NewFolder(folderName), "settings.txt");
            File.WriteAllText(settingsFile, settings);
            File.WriteAllText(infoFile, settingsFile);
            return settingsFile;
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }
    }
}
