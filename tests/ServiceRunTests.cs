/*
 * Drives the service the way OnStart begins it. Start writes the settings and the info file, loads
 * the paths, sets drive C's update time and calls InitIndex. Each test then polls the data folder
 * for the index and status files the run writes. WORM_DRIVE_C points the indexer at a folder of
 * three files, so a full rebuild of C yields three rows. The last two tests use
 * HelperDirectoryWatch directly: one checks that a file change sets a drive's time until its
 * watcher is removed, the other that concurrent writes to the time table are not lost.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using WormholeIndexService.Core;
using WormholeIndexService.Util;

namespace WormholeIndexService.Tests
{
    /// <summary>
    /// The service run as OnStart begins it, with WormIndexer.exe's stand-in beside the service's
    /// assembly and WORM_DRIVE_C at a folder of three files.
    /// </summary>
    public class ServiceRunTests : IDisposable
    {
        /// <summary>
        /// The info file sits beside the test assembly, where the service and the indexer look for
        /// it; Dispose deletes it.
        /// </summary>
        readonly string infoFile = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WormholeIndexEngine.info");
        string root;

        public ServiceRunTests()
        {
            string files = TestFiles.NewFolder("files");
            Directory.CreateDirectory(Path.Combine(files, "sub"));
            foreach (string name in new[] { "a.txt", "b.txt", Path.Combine("sub", "c.txt") })
            {
                File.WriteAllText(Path.Combine(files, name), name);
            }
            // This is process-wide, so the indexer that the service launches inherits it and lists
            // this folder in place of C:\.
            Environment.SetEnvironmentVariable("WORM_DRIVE_C", files);
        }

        public void Dispose()
        {
            File.Delete(infoFile);
        }

        string DataFile(string name)
        {
            return Path.Combine(root, "data\\" + name);
        }

        void Start(string settings, long driveCUpdateTime)
        {
            // root is the settings file's folder, which the indexer also takes as its data root.
            root = Path.GetDirectoryName(TestFiles.WriteSettings(infoFile, settings));
            ServiceWH.LoadPath();
            // The update time is set before InitIndex, so the first pass already sees drive C as
            // changed (non-zero) or unchanged (zero).
            HelperDirectoryWatch.Instance.SetDiskUpdateTime("C", driveCUpdateTime);
            HelperIndexControl.Instance.InitIndex(ServiceWH.indexRootDir);
        }

        static int CountRows(string indexFile)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source =" + indexFile + ";"))
            {
                connection.Open();
                return Convert.ToInt32(new SQLiteCommand("select count(*) from filelist;", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void RunIndexesTheChangedDriveAndWritesTheStatus()
        {
            Start("1\n0\nC\n1\n0", UtilString.getNowTimeStamp());
            // The status file appears once the run finishes. Its third line holds the file count,
            // 3 here, and drive C's update time is reset to 0 after indexing.
            Assert.True(TestFiles.WaitFor(() => File.Exists(DataFile("wormholeIndexEngine.status")), 30));
            Assert.Equal(3, CountRows(DataFile("wormholeC.index")));
            Assert.Equal("3", File.ReadAllLines(DataFile("wormholeIndexEngine.status"))[2]);
            Assert.Equal(0, HelperDirectoryWatch.Instance.GetDiskUpdateTime("C"));
        }

        [Fact]
        public void DisabledSettingsBuildNoIndex()
        {
            Start("0\n0\nC\n1\n0", UtilString.getNowTimeStamp());
            // Disabled settings leave nothing to wait for, so the test sleeps a fixed seven
            // seconds and then checks that nothing was written.
            Thread.Sleep(7000);
            Assert.False(File.Exists(DataFile("wormholeC.index")));
            Assert.False(File.Exists(DataFile("wormholeIndexEngine.status")));
        }

        [Fact]
        public void UnchangedDriveIsCountedButNotRebuilt()
        {
            // Update time 0 means drive C is not rebuilt.
            Start("1\n0\nC\n1\n0", 0);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source =" + DataFile("wormholeC.index") + ";"))
            {
                connection.Open();
                // The index is created by hand with one row ahead of the run. That row survives,
                // and the status counts it as 1.
                new SQLiteCommand("create table filelist (name text, path text); insert into filelist values ('old', 'old');", connection).ExecuteNonQuery();
            }
            Assert.True(TestFiles.WaitFor(() => File.Exists(DataFile("wormholeIndexEngine.status")), 30));
            Assert.Equal("1", File.ReadAllLines(DataFile("wormholeIndexEngine.status"))[2]);
            Assert.Equal(1, CountRows(DataFile("wormholeC.index")));
        }

        [Fact]
        public void WatcherMarksItsDriveChangedUntilRemoved()
        {
            string folder = TestFiles.NewFolder();
            HelperDirectoryWatch.Instance.set("W", folder);
            // Zeroing the time first means any non-zero value afterwards comes from the watcher
            // seeing new.txt.
            HelperDirectoryWatch.Instance.SetDiskUpdateTime("W", 0);
            File.WriteAllText(Path.Combine(folder, "new.txt"), "new");
            Assert.True(TestFiles.WaitFor(() => HelperDirectoryWatch.Instance.GetDiskUpdateTime("W") != 0, 10));

            // After remove, a new file must leave the time at 0; the two-second sleep gives any
            // stray event time to arrive.
            HelperDirectoryWatch.Instance.remove("W");
            HelperDirectoryWatch.Instance.SetDiskUpdateTime("W", 0);
            File.WriteAllText(Path.Combine(folder, "later.txt"), "later");
            Thread.Sleep(2000);
            Assert.Equal(0, HelperDirectoryWatch.Instance.GetDiskUpdateTime("W"));
        }

        [Fact]
        public void ConcurrentWatcherEventsKeepEveryDriveTime()
        {
            // A fresh run prefix keeps these keys apart from keys that earlier tests left in the
            // shared singleton.
            string run = Guid.NewGuid().ToString("N");
            // Eight threads each write 2000 distinct keys while also reading a key, so the table
            // is read and grown at the same time. Afterwards every key must still hold its own
            // value; for example, key <run>3_17 holds 17.
            Parallel.For(0, 8, watcher =>
            {
                for (int i = 1; i <= 2000; i++)
                {
                    HelperDirectoryWatch.Instance.SetDiskUpdateTime(run + watcher + "_" + i, i);
                    HelperDirectoryWatch.Instance.GetDiskUpdateTime(run + "C");
                }
            });
            for (int watcher = 0; watcher < 8; watcher++)
            {
                Assert.Equal(2000, Enumerable.Range(1, 2000).Count(i => HelperDirectoryWatch.Instance.GetDiskUpdateTime(run + watcher + "_" + i) == i));
            }
        }
    }
}
