/// <summary>
/// desc:Warper Shell32.dll Operation
/// WormUsage : system integrate , operate file as windows and un indexed files
/// 1. file operation
/// 2. get file properties
/// 3. execute file
/// </summary>

using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;


namespace WormholeIndexService
{
    public sealed class HelperShell
    {
        /// <summary>
        /// Used by ShowFileProperties to open the shell's Properties dialog for a file.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// SHFILEOPSTRUCT is a class, so it is marshaled by reference, which matches the pointer
        /// the native function takes.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SHFileOperation([In] SHFILEOPSTRUCT lpFileOp);


        /// <summary>
        /// Field order and types must match the native SHELLEXECUTEINFO layout, because the shell
        /// reads the struct by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        private const int SW_SHOW = 5;
        /// <summary>
        /// The "properties" verb is served through the item's context menu, which this mask
        /// enables.
        /// </summary>
        private const uint SEE_MASK_INVOKEIDLIST = 12;

        public static bool ShowFileProperties(string Filename)
        {
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            // The shell checks cbSize against the struct it expects, so it is taken from the
            // marshaled size.
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "properties";
            info.lpFile = Filename;
            info.nShow = SW_SHOW;
            info.fMask = SEE_MASK_INVOKEIDLIST;
            return ShellExecuteEx(ref info);
        }


        // file operation struct
        const string FILE_SPLITER = "\0";
        private const int FO_MOVE = 0x1;
        private const int FO_COPY = 0x2;
        private const int FO_DELETE = 0x3;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        /// <summary>
        /// With this flag, deletes go to the Recycle Bin instead of removing the files outright.
        /// </summary>
        private const ushort FOF_ALLOWUNDO = 0x40;
        /// <summary>
        /// The layout follows the native SHFILEOPSTRUCT. Unicode matches the CharSet of the
        /// SHFileOperation import.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class SHFILEOPSTRUCT
        {
            public IntPtr hwnd = new IntPtr(0);
            public uint wFunc = 0;
            public String pFrom = null;
            public String pTo = null;
            public ushort fFlags = 0;
            public int fAnyOperationsAborted = 0;
            public IntPtr hNameMappings = new IntPtr();
            public String lpszProgressTitle = null;
        }



        /// <summary>
        /// Single shared instance built by the static constructor. The private constructor stops
        /// other instances.
        /// </summary>
        static readonly HelperShell instance;

        static HelperShell()
        {
            instance = new HelperShell();
        }

        HelperShell()
        {
        }

        public static HelperShell Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Any failure, such as a locked file, is swallowed, so callers that need certainty check
        /// for the file again afterwards.
        /// </summary>
        public void deleteIfExist(String filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Ends every running process named WormContext.
        /// </summary>
        public void wormAppHide()
        {
            kill("WormContext");
        }

        /// <summary>
        /// The name is matched exactly and case-sensitively against ProcessName, which has no
        /// ".exe". Every matching process is killed, not only the first.
        /// </summary>
        public void kill(string processName)
        {
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                if (processName.Equals(p.ProcessName))
                    p.Kill();                    
            }
        }

        public Boolean processExists(string processName)
        {
            // Stops at the first exact, case-sensitive name match.
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                if (processName.Equals(p.ProcessName))
                    return true;
            }
            return false;
        }

        #region 外壳程序

        #region other for wormhole mode

        /// <summary>
        /// navigate the route to the path
        /// for wormhole only
        /// </summary>
        /// <param name="path"></param>
        public void appShowContext(string path ,int x =-1,int y=-1)
        {
            // Any running WormContext is ended first, so only the newly started one remains.
            wormAppHide();
            wormAppRun("WormContext.exe", path);
        }

        /// <summary>
        /// file op in wormhole
        /// operate with the folder filterd
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="pathsFrom"></param>
        /// <param name="pathTo"></param>
        public void appOP(String opCode, String[] pathsFrom, String pathTo = "")
        {
            // Target paths are built only when pathTo is given, because copy and move need them.
            // Delete runs either way. For example, C:\a\x.txt with pathTo D:\b gives D:\b\x.txt.
            if (pathTo.Length > 0)
            {
                String[] pathsTo = new String[pathsFrom.Length];
                for (int i = 0; i < pathsFrom.Length; i++)
                {
                    string fileName = Path.GetFileName(pathsFrom[i]);
                    pathsTo[i] = Path.Combine(pathTo, fileName);
                }

                if (opCode.Equals("copy"))
                {
                    // Each source path is paired with the target at the same index in pathsTo.
                    ShellFileOperation.Copy(pathsFrom, pathsTo);
                }
                if (opCode.Equals("move"))
                {
                    ShellFileOperation.Move(pathsFrom, pathsTo);
                }
            }

            if (opCode.Equals("delete"))
            {
                ShellFileOperation.Delete(pathsFrom);
            }

        }

        public void wormAppRun(string app, string path)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = app;
                // The path is quoted, so one containing spaces reaches the app as one argument.
                // Trailing backslashes are doubled so a root such as "C:\" does not escape the quote.
                p.StartInfo.Arguments = "\"" + path + new String('\\', path.Length - path.TrimEnd('\\').Length) + "\"";
                // Leaving the using block releases the Process object, but the started application
                // keeps running.
                p.Start();
            }
        }

        #endregion


        #region windows op
        void op(String opCode, String pathsFrom, String pathsTo)
        {
            // An empty source string skips the call entirely.
            if (pathsFrom.Length > 0)
            {
                // If opCode matches none of the three names, wFunc stays 0 and the struct is still
                // passed to the shell.
                SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
                if (opCode.Equals("delete"))
                {
                    fileop.wFunc = FO_DELETE;
                    fileop.pFrom = pathsFrom;
                }

                if (opCode.Equals("copy"))
                {
                    fileop.wFunc = FO_COPY;
                    fileop.pFrom = pathsFrom;
                    fileop.pTo = pathsTo;
                }

                if (opCode.Equals("move"))
                {
                    fileop.wFunc = FO_MOVE;
                    fileop.pFrom = pathsFrom;
                    fileop.pTo = pathsTo;
                }
                fileop.fFlags = FOF_ALLOWUNDO;
                // The return value is ignored, so the caller gets no report of failure.
                SHFileOperation(fileop);
            }
        }
        #endregion

        #endregion

    }
}
