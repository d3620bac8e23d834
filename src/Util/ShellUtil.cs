using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WormholeIndexService.Util
{
    /// <summary>
    /// Drive lookup and program start for the index control.
    /// </summary>
    public static class ShellUtil
    {
        /// <summary>
        /// The ready, fixed drives formatted NTFS.
        /// </summary>
        public static IEnumerable<DriveInfo> GetAllFixedNtfsDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed && d.DriveFormat == "NTFS").ToList();
        }

        /// <summary>
        /// Starts exePath with the arguments, without a window unless showWindow, and waits for it
        /// to exit when wait is true.
        /// </summary>
        public static void RunExe(string exePath, string arguments, bool wait, bool showWindow)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = !showWindow;
            using (Process p = Process.Start(startInfo))
            {
                if (wait)
                {
                    p.WaitForExit();
                }
            }
        }
    }
}
