/*
 * Windows service class, plus the static paths and logging used across the program. LoadPath sets
 * appRoot to the application base folder. When the info file names an existing config file, that
 * file's folder becomes indexRootDir, and OnStart passes it to HelperIndexControl.InitIndex, so
 * index data and status live beside the config file. LogFile appends numbered, timestamped lines
 * to a log in appRoot.
 */
using System;
using System.IO;
using System.ServiceProcess;
using WormholeIndexService.Core;
using WormholeIndexService.Helpers;
using WormholeIndexService.Util;

/// <summary>
/// Windows Service for File Indexing
/// 配合检索DLL实现后台索引实时更新
/// </summary>
namespace WormholeIndexService
{
    public partial class ServiceWH : ServiceBase
    {
        public static String appRoot;

        /// <summary>
        /// from information to read config info 
        /// load and check path variables
        /// </summary>
        public static void LoadPath()
        {
            appRoot = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            configInfoFullPath = System.IO.Path.Combine(appRoot, "WormholeIndexEngine.info");
            if (File.Exists(configInfoFullPath))
            {
                // Trim removes the line break and spaces around the stored path.
                string configFilePath = UtilString.ReadTxt(configInfoFullPath).Trim();
                if (File.Exists(configFilePath))
                {
                    // When the info file is missing or names no existing file, indexRootDir stays
                    // empty.
                    indexRootDir = Path.GetDirectoryName(configFilePath);
                    LogFile("LoadPath_indexDataDir", indexRootDir);
                }
            }
        }
        public static string configInfoFullPath = "";
        public static string indexRootDir = "";
        public ServiceWH()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // With an empty indexRootDir, HelperIndexControl resolves its data paths relative to
            // the working directory.
            HelperIndexControl.Instance.InitIndex(indexRootDir);
        }

        protected override void OnStop()
        {
            // Only directory watching is shut down here.
            HelperDirectoryWatch.Instance.dispose();
        }
        public static int iLogIndex = 100;
        public static bool isLogEnable = true;
        /// <summary>
        /// log file for debug
        /// </summary>
        /// <param name="info"></param>
        public static void LogFile(string info, string detail = "")
        {
            if (isLogEnable == false)
            {
                return;
            }
            // The counter starts at 100, so the first line logged in a process is numbered 101.
            iLogIndex++;
            // A failed write is swallowed, so logging never breaks the timer thread.
            try
            {
                File.AppendAllText(Path.Combine(appRoot, "WormholeIndexEngine.log"),
                    iLogIndex + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + info + " " + detail + Environment.NewLine);
            }
            catch (Exception ex)
            {
            }
        }

    }
}
