using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace WormholeIndexService.Helpers
{
    /// <summary>
    /// Installs, starts, stops and removes this service through the service control manager's sc
    /// command. Name, display name, description and start type come from ProjectInstaller.
    /// </summary>
    public static class HelperIndexServiceCtrl
    {
        static ServiceInstaller GetInstaller()
        {
            return new ProjectInstaller().Installers.OfType<ServiceInstaller>().First();
        }

        /// <summary>
        /// Runs sc without a window and returns its exit code; output holds what it printed.
        /// </summary>
        static int RunSc(string arguments, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("sc", arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            using (Process p = Process.Start(startInfo))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Throws when sc fails, so a failed start, stop or removal reaches the command's caller.
        /// </summary>
        static void RunSc(string verb)
        {
            string output;
            int exitCode = RunSc(verb + " " + GetInstaller().ServiceName, out output);
            if (exitCode != 0)
                throw new InvalidOperationException("sc " + verb + " exited " + exitCode + ": " + output);
        }

        /// <summary>
        /// "" means this service.
        /// </summary>
        public static bool IsServiceExisted(string serviceName)
        {
            string output;
            return RunSc("query " + (serviceName == "" ? GetInstaller().ServiceName : serviceName), out output) == 0;
        }

        public static bool IsServiceRunning()
        {
            string output;
            return RunSc("query " + GetInstaller().ServiceName, out output) == 0 && output.Contains("RUNNING");
        }

        public static void InstallService()
        {
            ServiceInstaller installer = GetInstaller();
            string startType = installer.StartType == ServiceStartMode.Automatic ? "auto" : "demand";
            string output;
            RunSc("create " + installer.ServiceName + " binPath= \"" + Assembly.GetExecutingAssembly().Location + "\" start= " + startType +
                  " DisplayName= \"" + installer.DisplayName + "\"", out output);
            RunSc("description " + installer.ServiceName + " \"" + installer.Description + "\"", out output);
        }

        public static void UninstallService()
        {
            RunSc("delete");
        }

        public static void ServiceStart()
        {
            RunSc("start");
        }

        public static void ServiceStop()
        {
            RunSc("stop");
        }
    }
}
