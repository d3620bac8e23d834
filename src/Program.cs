/*
 * Entry point that either controls the Windows service through HelperIndexServiceCtrl or runs as
 * the service itself. LoadPath runs first so logging and configInfoFullPath have their paths.
 * "ServiceInstall <path>" writes the decoded path into the info file, installs the service if it
 * is absent, waits three seconds and starts it. "ServiceUnInstall", "ServiceStart" and
 * "ServiceStop" act only when the running state calls for it and set exit code 1 on failure. Any
 * other arguments hand control to ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using WormholeIndexService.Util;
using WormholeIndexService.Helpers;

namespace WormholeIndexService
{
    static class Program
    {
        /// <summary>
        /// install windows service via "serviceInstall path/appInfoFile" where appInfoFile is set from index.exe
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            ServiceWH.LoadPath();
            ServiceWH.LogFile("appRoot", ServiceWH.appRoot);

            //install service
            if (args.Length == 2 && args[0] == "ServiceInstall")
            {
                // The path arrives URI-encoded, so a path containing spaces can be passed as one
                // argument, for example with %20.
                string appInfoFile = UtilString.DecodeURI(args[1]);
                ServiceWH.LogFile("ServiceInstall_configPath", appInfoFile);
                ServiceWH.LogFile("ServiceInstall_appInfoFile", ServiceWH.configInfoFullPath);
                // The info file then holds the config file path, which LoadPath and IndexConfig
                // read to find the config.
                UtilString.WriteTxt(appInfoFile, ServiceWH.configInfoFullPath);
                ServiceWH.LogFile("ServiceInstall", "");
                ServiceWH.LogFile("appInfoFile", ServiceWH.configInfoFullPath);
                if (!HelperIndexServiceCtrl.IsServiceExisted(""))
                {
                    HelperIndexServiceCtrl.InstallService();
                }
                Thread.Sleep(3 * 1000);//waiting for the service operation complete
                if (!HelperIndexServiceCtrl.IsServiceRunning())
                {
                    HelperIndexServiceCtrl.ServiceStart();
                }
            }
            //uninstall
            else if (args.Length == 1 && args[0] == "ServiceUnInstall")
            {
                ServiceWH.LogFile("ServiceUnInstall", "");
                try
                {
                    // A running service is stopped before it is uninstalled.
                    if (HelperIndexServiceCtrl.IsServiceRunning())
                    {
                        HelperIndexServiceCtrl.ServiceStop();
                    }
                    HelperIndexServiceCtrl.UninstallService();
                }
                catch (Exception ex)
                {
                    ServiceWH.LogFile("ServiceUnInstall_err", ex.ToString());
                    Environment.ExitCode = 1;
                }
            }
            else if (args.Length == 1 && args[0] == "ServiceStart")
            {
                ServiceWH.LogFile("ServiceStart", "");
                try
                {
                    if (!HelperIndexServiceCtrl.IsServiceRunning())
                    {
                        HelperIndexServiceCtrl.ServiceStart();
                    }

                }
                catch (Exception ex)
                {
                    ServiceWH.LogFile("ServiceStart_err", ex.ToString());
                    Environment.ExitCode = 1;
                }
            }
            else if (args.Length == 1 && args[0] == "ServiceStop")
            {
                ServiceWH.LogFile("ServiceStop", "");
                try
                {
                    if (HelperIndexServiceCtrl.IsServiceRunning())
                    {
                        HelperIndexServiceCtrl.ServiceStop();
                    }

                }
                catch (Exception ex)
                {
                    ServiceWH.LogFile("ServiceStop_err", ex.ToString());
                    Environment.ExitCode = 1;
                }
            }
            else
            {
                // Hands the process to the service controller, which calls OnStart and OnStop. The
                // call blocks until the service stops.
                ServiceBase.Run(new ServiceWH()); 
            }
        }
    }
}
