/*
 * Keeps per-drive SQLite index files up to date under the data folder of an application root.
 * InitIndex fixes the paths, deletes leftover build and tag files, makes sure the build database
 * exists, deletes the status file, starts a five-second timer and registers each fixed NTFS drive
 * with HelperDirectoryWatch. On each tick, Tick_Rebuild reads IndexConfig and the last completion
 * time from the status file. When indexing is enabled and enough time has passed, RunIndexCmd runs
 * WormIndexer.exe once for each configured drive letter whose update time is nonzero, then renames
 * the built database to wormhole<drive>.index. The status file then holds the finish timestamp,
 * the elapsed milliseconds and the summed row count of the drive indexes.
 */
using System;
using System.IO;
using System.Threading;
using System.Data.SQLite;
using Microsoft.VisualBasic;
using System.Diagnostics;

using WormholeIndexService.Core;
using WormholeIndexService.Util;
namespace WormholeIndexService
{
    /// <summary>
    /// Single shared instance built by the static constructor. Before InitIndex, appRoot is empty,
    /// so every path here resolves relative to the working directory.
    /// </summary>
    public sealed class HelperIndexControl
    {
        static readonly HelperIndexControl instance;
        static HelperIndexControl()
        {
            instance = new HelperIndexControl();
        }
        string appRoot = "";
        string filePath_db = "";
        string filePath_building = "";
        string tagFile_doing = "";
        string tagFile_done = "";
        int iMinuteInterval = 3;//每n分钟扫描一次


        /// <summary>
        /// Kept in a field so the timer stays referenced for the life of the instance. Its
        /// callbacks run on thread-pool threads.
        /// </summary>
        System.Threading.Timer timerIndexRebuild = null;
        /// <summary>
        /// Relative to appRoot. Holds the three lines written by Status_Save, and only the first of
        /// them is read back.
        /// </summary>
        string fileStatus = "data\\wormholeIndexEngine.status";

        //索引工作线程正在执行
        bool IsIndexWorking = false;
        HelperIndexControl()
        {
        }
        public static HelperIndexControl Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// combile keywords,escape "'"
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private string formatKeyword(string keyword)
        {
            // Doubling single quotes keeps a keyword inside a quoted SQL string literal, so O'Neil
            // becomes O''Neil.
            keyword = keyword.Replace("'", "''");
            // Asterisk wildcards become the SQL LIKE wildcard, so a*b turns into a%b.
            keyword = keyword.Replace("*", "%");
            return keyword;
        }
        /// <summary>
        /// 初始化
        /// 检测数据库文件
        /// 检测完整文件
        /// 删除索引临时工作文件
        /// </summary>
        public void InitIndex(string _appRoot)
        {
            ServiceWH.LogFile("InitIndex", _appRoot);
            appRoot = _appRoot;
            // All four paths sit under appRoot\data. The build database wormhole_index.db is later
            // renamed to a per-drive wormhole<drive>.index file.
            filePath_db = Path.Combine(appRoot, "data\\wormhole.db");
            filePath_building = Path.Combine(appRoot, "data\\wormhole_index.db");
            tagFile_doing = Path.Combine(appRoot, "data\\wormhole_index.doing");
            tagFile_done = Path.Combine(appRoot, "data\\wormhole_index.done");

            //init Index status
            ServiceWH.LogFile("indexFile_clear", "");
            // Runs before CheckDBFile because it deletes the build database, which CheckDBFile
            // then recreates empty.
            indexFile_clear();//清除未完工的工作文件
            ServiceWH.LogFile("CheckDBFile", "");
            CheckDBFile();//创建数据库文件
            ServiceWH.LogFile("Status_Clear", "");
            // With the status file gone, Status_GetLastDoneTime returns 0, so the first enabled
            // tick is not held back by an earlier run's time.
            Status_Clear();


            ServiceWH.LogFile("Starting_timerIndexRebuild", "");
            // First tick after 5000 ms and then every 5000 ms. A tick that fires while a run is
            // active returns early at the IsIndexWorking check.
            timerIndexRebuild = new System.Threading.Timer(Tick_Rebuild, "", 5000, 5000);

            //init default Drives infomation
            foreach (DriveInfo d in ShellUtil.GetAllFixedNtfsDrives())
            {
                // The drive name such as "c:\" is reduced to its upper-cased letter "C", and
                // drivePath becomes "C:\".
                string drive = d.Name[0].ToString().ToUpper();
                string drivePath = drive + ":\\";
                HelperDirectoryWatch.Instance.set(drive, drivePath);
                // A nonzero update time marks the drive as changed. The first RunIndexCmd
                // therefore indexes it instead of only counting it, because drives with time 0 are
                // skipped.
                HelperDirectoryWatch.Instance.SetDiskUpdateTime(drive, Util.UtilString.getNowTimeStamp());
                // Reads the row count of any index already present for the drive. Here it is only
                // logged.
                int iCount = CheckTotalCount(drive);
                ServiceWH.LogFile("Init_DriveStatus" + drive + "_" + iCount);
            }
        }

        /// <summary>
        /// Check whether the file is existed,if not create a index file
        /// </summary>
        public void CheckDBFile()
        {
            //check whether the file is existed ,if not create a new one
            string filePath = Path.Combine(appRoot, "data\\wormhole_index.db");
            // The data folder is created first so CreateFile has a folder to write into.
            if (!Directory.Exists(Path.Combine(appRoot, "data")))
            {
                Directory.CreateDirectory(Path.Combine(appRoot, "data"));
            }
            if (!File.Exists(filePath))
            {
                SQLiteConnection.CreateFile(filePath);
            }
        }

        /// <summary>
        /// An empty drive gives the name data\wormhole.index.
        /// </summary>
        void indexFile_replace(string drive = "")
        {//索引更新
            try
            {
                ServiceWH.LogFile("indexFile_replace" + drive, "");
                // Replacement happens only when both the done tag file and the build database
                // exist. Otherwise the current index stays as it is and the miss is logged.
                if (exists_done() && exists_dbRebuild())
                {
                    String indexFile = Path.Combine(appRoot, "data\\wormhole" + drive + ".index");
                    if (File.Exists(indexFile))
                    {
                        File.Delete(indexFile);
                    }
                    // Checked again so the rename is attempted only once the old index is gone,
                    // since Rename fails when the target exists.
                    if (File.Exists(indexFile))
                    {
                        ServiceWH.LogFile("indexFile_replace" + drive + "_Error", "");
                    }
                    else
                    {
                        ServiceWH.LogFile("indexFile_replace" + drive, indexFile);
                        // After the rename the build database no longer exists, so a later call
                        // logs _NotExist until a new build produces one.
                        Microsoft.VisualBasic.FileSystem.Rename(filePath_building, indexFile);
                    }
                }
                else
                {
                    ServiceWH.LogFile("indexFile_replace" + drive + "_NotExist", "");
                }
            }
            catch (Exception e)
            {
                ServiceWH.LogFile("indexFile_replace_err" + drive, e.ToString());
            }
        }


        void indexFile_clear()
        {
            // deleteIfExist swallows failures, so a file can survive this call.
            HelperShell.Instance.deleteIfExist(filePath_building);
            HelperShell.Instance.deleteIfExist(tagFile_doing);
            HelperShell.Instance.deleteIfExist(tagFile_done);
        }

        /// <summary>
        /// These checks rebuild the same paths that InitIndex stores in the fields, taking them
        /// straight from appRoot.
        /// </summary>
        bool exists_doing()
        {
            return File.Exists(Path.Combine(appRoot, "data\\wormhole_index.doing"));
        }
        bool exists_done()
        {
            return File.Exists(Path.Combine(appRoot, "data\\wormhole_index.done"));
        }

        bool exists_db()
        {
            return File.Exists(Path.Combine(appRoot, "data\\wormhole.db"));
        }

        bool exists_dbRebuild()
        {
            return File.Exists(Path.Combine(appRoot, "data\\wormhole_index.db"));
        }

        void Tick_Rebuild(System.Object data)
        {
            // Any exception ends the tick silently, and the next tick five seconds later tries
            // again.
            try
            {
                if (exists_doing())
                {
                    //a iteration is processing ,waiting for complete
                    return;
                }
                // Stops a second tick in this process from starting RunIndexCmd while one is still
                // running.
                if (IsIndexWorking)
                {
                    return;
                }
                // The config is read again on every tick, so changes to the config file take
                // effect without a restart.
                IndexConfig ic = new IndexConfig();
                if (ic.Enabled == false)
                {
                    return;
                }
                long lastRunTime = Status_GetLastDoneTime();

                // Compares the current timestamp with the first line of the status file. For
                // example, a frequency of 1 needs a gap of at least 300,000.
                if (!ic.CheckFrequenceEnable(lastRunTime))
                {
                    return;
                }
                RunIndexCmd(ic.Drives, ic.priority);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// indexDrives is a string of drive letters, one character per drive, so "CD" indexes C and
        /// then D.
        /// </summary>
        void RunIndexCmd(string indexDrives = "", int priority = 50)
        {
            int iTotalCount = 0;
            Stopwatch stw = new Stopwatch();
            try
            {
                IsIndexWorking = true;
                ServiceWH.LogFile("RunIndexCmd", indexDrives);
                stw.Start();
                for (int iDrive = 0; iDrive < indexDrives.Length; iDrive++)
                {
                    string drive = indexDrives[iDrive].ToString().ToUpper();
                    // An update time of 0 means no change has been recorded since the last index
                    // of this drive, so its existing count is only added to the total.
                    if (HelperDirectoryWatch.Instance.GetDiskUpdateTime(drive) == 0)
                    {
                        ServiceWH.LogFile("HelperDirectoryWatch_DiskNoChange_" + drive + "_" + HelperDirectoryWatch.Instance.GetDiskUpdateTime(drive));
                        iTotalCount += CheckTotalCount(drive);
                        continue;
                    }

                    string indexAction = "1";
                    // Arguments are the fixed token, the drive letter, action 1 and the priority.
                    // For drive C at normal priority this gives "<token> C 1 300".
                    string runArgs = "ea7830ae-dbdd-47fe-93d8-df837426e488 " + drive + " " + indexAction + " " + priority;
                    ServiceWH.LogFile("RunIndexCmd_" + drive, runArgs);
                    ShellUtil.RunExe(Path.Combine(ServiceWH.appRoot, "WormIndexer.exe"), runArgs, true, false);

                    //一次索引后等待一秒而不是检测等待次数
                    Thread.Sleep(1000);
                    // The built database is moved into place right after the indexer returns,
                    // before the next drive can reuse the build path.
                    indexFile_replace(drive);
                    // Resets the drive to unchanged, so later ticks skip it until
                    // HelperDirectoryWatch records a new update time.
                    HelperDirectoryWatch.Instance.SetDiskUpdateTime(drive, 0);
                    iTotalCount += CheckTotalCount(drive);
                }
            }
            catch (Exception ex)
            {
                ServiceWH.LogFile("RunIndexCmd_err", ex.ToString());
            }
            finally
            {
                // Runs even after a failure. It saves the elapsed time and the count summed so
                // far, and it clears the flag so later ticks can start again.
                Status_Save(stw.ElapsedMilliseconds, iTotalCount);
                IsIndexWorking = false;
            }
        }

        /// <summary>
        /// Returns false when any of the three files survives indexFile_clear, for example because
        /// deleting it failed. Returns true when all of them are gone.
        /// </summary>
        bool initTag()
        {
            indexFile_clear();
            if (File.Exists(filePath_building))
            {//ommit the step
                return false;
            }
            if (File.Exists(tagFile_done))
            {//ommit the step
                return false;
            }
            if (File.Exists(tagFile_doing))
            {//ommit the step
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the index file, the filelist table or the query is missing or fails.
        /// </summary>
        int CheckTotalCount(string drive)
        {
            // Stays 0 when the index file is missing or when opening or querying it throws.
            int iTotalCount = 0;
            string indexFile = Path.Combine(appRoot, "data\\wormhole" + drive + ".index");
            if (File.Exists(indexFile))
            {
                SQLiteConnection dbConnection = null;
                SQLiteCommand commandQuery = null;
                SQLiteDataReader reader = null;
                try
                {
                    dbConnection = new SQLiteConnection("Data Source =" + indexFile + ";");
                    dbConnection.Open();
                    // The alias cc names the count column so the reader can fetch it by name.
                    commandQuery = new SQLiteCommand("select count(*) cc from filelist;", dbConnection);
                    reader = commandQuery.ExecuteReader();
                    // Only the first row is read. For example, an index with 42,000 files gives
                    // 42000.
                    while (reader.Read())
                    {
                        iTotalCount = Convert.ToInt32(reader["cc"].ToString());
                        break;
                    }
                }
                catch (Exception e) { }
                finally
                {
                    // Released in reverse order of creation: reader, then command, then
                    // connection.
                    if (reader != null) reader.Close();
                    if (commandQuery != null) commandQuery.Dispose();
                    if (dbConnection != null) dbConnection.Dispose();
                }
            }
            return iTotalCount;
        }

        /// <summary>
        /// Settings come in two steps: the info file holds the path of a config file, whose lines
        /// are the enabled flag, frequency, drive letters, priority code and first-run flag.
        /// </summary>
        public class IndexConfig
        {
            public Boolean Enabled = false;
            public bool IsFirstRun = false;
            public int iFrequency = 1;
            public string Drives = "";
            public string config = "";
            public int priority = 50;
            public IndexConfig()
            {
                string configInfoFullPath = ServiceWH.configInfoFullPath;
                if (File.Exists(configInfoFullPath))
                {
                    string configFile = Util.UtilString.ReadTxt(configInfoFullPath);
                    if (File.Exists(configFile))
                    {
                        try
                        {
                            config = Util.UtilString.ReadTxt(configFile);
                            string[] configs = config.Split('\n');
                            // With fewer than five lines, every field keeps its default, so
                            // indexing stays disabled.
                            if (configs.Length >= 5)
                            {
                                Enabled = configs[0] == "1";
                                // A non-numeric value throws and is logged. Fields assigned before
                                // the failing line keep their new values, and the rest keep their
                                // defaults.
                                iFrequency = Convert.ToInt16(configs[1]);
                                Drives = configs[2];
                                // Maps the priority code on line four to the number passed to the
                                // indexer. For example, code "1" gives 300, and any unlisted code
                                // gives 30.
                                switch (configs[3])
                                {
                                    case "0":
                                        priority = 99999999;//high
                                        break;
                                    case "1":
                                        priority = 300;//Normal
                                        break;
                                    case "2":
                                        priority = 100;//not very high
                                        break;
                                    default:
                                        priority = 30;//low
                                        break;
                                }
                                IsFirstRun = Convert.ToInt32(configs[4]) == 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceWH.LogFile("IndexConfig_Error", ex.ToString());
                        }
                    }
                    else
                    {
                        ServiceWH.LogFile("IndexConfig_NotExist", configFile);
                        return;
                    }
                }
                else
                {
                    ServiceWH.LogFile("IndexConfigInfo_NotExist", configInfoFullPath);
                }
            }

            /// <summary>
            /// Minimum gap since the last run, by iFrequency: 0 gives 60 000, 1 gives 300 000 and 2
            /// gives 900 000, which the inline comments read as milliseconds. Any other value never
            /// runs. A last run time of 0 passes.
            /// </summary>
            public bool CheckFrequenceEnable(Int64 iLastRunTime)
            {
                if (iFrequency == 0)
                {
                    if ((Util.UtilString.getNowTimeStamp() - iLastRunTime) < 1000 * 60)
                    {
                        return false;//60s
                    }
                }
                else if (iFrequency == 1)
                {//普通时间检查
                    // For example, a last run at 1,000,000 and a current time of 1,200,000 leave a
                    // gap of 200,000, which is below 300,000, so the check returns false.
                    if ((Util.UtilString.getNowTimeStamp() - iLastRunTime) < 1000 * 60 * 5)
                    {
                        return false;//300s
                    }
                }
                else if (iFrequency == 2)
                {//低优先级检查
                    if ((Util.UtilString.getNowTimeStamp() - iLastRunTime) < 1000 * 60 * 15)
                    {
                        return false;//900s
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
        }


        #region statusControl
        long Status_GetLastDoneTime()
        {
            string statusFile = Path.Combine(appRoot, fileStatus);
            if (File.Exists(statusFile) == false)
            {
                return 0;
            }
            // Only the first line, the finish timestamp written by Status_Save, is used.
            string[] statuses = Util.UtilString.ReadTxt(statusFile).Split('\n');
            long iLastUpdateTime = 0;
            if (statuses.Length >= 1)
            {
                try
                {
                    // A first line that cannot be parsed yields 0, which lets the next frequency
                    // check pass.
                    iLastUpdateTime = Convert.ToInt64(statuses[0]);
                }
                catch (Exception ex)
                {
                    iLastUpdateTime = 0;
                }
            }
            else
            {
                return 0;
            }
            return iLastUpdateTime;
        }

        void Status_Save(long etime, int iTotalCount)
        {
            string statusFile = Path.Combine(appRoot, fileStatus);
            ServiceWH.LogFile("statusFile_Save", statusFile);
            // Written as three lines: current timestamp, elapsed milliseconds and total count. For
            // example, a run of 5321 ms over 42 files writes "<now>\n5321\n42\n".
            Util.UtilString.WriteTxt(Util.UtilString.getNowTimeStamp().ToString() + "\n" +
                                etime.ToString() + "\n" +
                                iTotalCount.ToString() + "\n", statusFile);
        }

        /// <summary>
        /// clear the statu of index ,not necessary for all the services are stop
        /// </summary>
        void Status_Clear()
        {
            // Deleting the file resets the last done time to 0 for Status_GetLastDoneTime.
            string statusFile = Path.Combine(appRoot, fileStatus);
            if (File.Exists(statusFile))
            {
                File.Delete(statusFile);
            }
        }
        #endregion
    }
}
