/*
 * Installs or uninstalls a Windows service executable that sits beside this program by running the
 * .NET Framework InstallUtil tool. After a successful install path it asks the service controller
 * to start or continue the service. Main lowercases its arguments, picks the InstallUtil folder,
 * and builds the service path from GetWorkingDirectory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace Garderex.Update.Service.Install
{
    class Program
    {
        public static string GetWorkingDirectory()
        {
            var path = Assembly.GetAssembly(typeof(Program)).Location;
            var directory = Path.GetDirectoryName(path);
            if (String.IsNullOrEmpty(directory))
                throw new ArgumentException("Unable to get working directory.");
            return directory;
        }

        static void Main(string[] args)
        {
            var arguments = args.Select(l => l.ToLowerInvariant()).ToList();

            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The parent of the System folder is the Windows directory, for example
            // C:\Windows\System32 becomes C:\Windows.
            windowsDir = Directory.GetParent(windowsDir).FullName;
            var dotnetv2 = Path.Combine(windowsDir, @"Microsoft.NET\Framework\v2.0.50727");
            var dotnetv4 = Path.Combine(windowsDir, @"Microsoft.NET\Framework\v4.0.30319\");
            var installUtilPath = string.Empty;
            if (Directory.Exists(dotnetv2))
                installUtilPath = dotnetv2;
            // The v4 check runs second, so v4 wins when both folders exist; if neither exists, the
            // path stays empty and InstallUtil.exe is resolved relative to the current directory.
            if (Directory.Exists(dotnetv4))
                installUtilPath = dotnetv4;
            var installUtil = Path.Combine(installUtilPath, "InstallUtil.exe");
            var installLocation = Path.Combine(GetWorkingDirectory(), "Garderex.Update.Service.exe");
            // Arguments were lowercased, so "U" also selects uninstall; that process is not
            // awaited.
            if (arguments.Contains("u"))
                Process.Start(installUtil, "/U \"" + installLocation + "\"");
            else
            {
                Console.WriteLine("Installing service..");
                var installProcess = Process.Start(installUtil, "\"" + installLocation + "\"");
                // Waiting lets InstallUtil register the service before its status is queried
                // below.
                installProcess.WaitForExit();
                ServiceController serviceController = new ServiceController("GarderexUpdaterService");
                // Start is called only when the service is Paused, Stopped or StopPending, so an
                // already running or starting service is left alone. Start throws on a paused
                // service, which is continued instead, and on a stopping one, which is started once
                // it has stopped.
                if (serviceController.Status == ServiceControllerStatus.Paused)
                    serviceController.Continue();
                else if (!(serviceController.Status != ServiceControllerStatus.Paused && 
                    serviceController.Status != ServiceControllerStatus.Stopped) 
                    || serviceController.Status == ServiceControllerStatus.StopPending)
                {
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                    serviceController.Start();
                }
            }
        }
    }
}
