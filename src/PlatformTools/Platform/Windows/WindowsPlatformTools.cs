using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using PlatformTools.Platform.Shared;
using Zalsabex;

namespace PlatformTools.Platform.Windows
{
    /// <summary>
    /// Machine properties come from DMI through the source, which the shared base reads.
    /// </summary>
    public sealed class WindowsAppLaunched : DmiAppLaunchedBase
    {
    }

    public sealed class WindowsClientAnalyticsPlatform : ClientAnalyticsPlatformBase
    {
    }

    public sealed class WindowsClientSupportPlatform : ClientSupportPlatformBase
    {
    }

    /// <summary>
    /// Push commands add nothing to the shared set on this platform.
    /// </summary>
    public sealed class WindowsPushCommands : NoOpPushCommandsBase
    {
    }

    /// <summary>
    /// Sleep, wake and clock changes are not reported on this platform.
    /// </summary>
    public sealed class WindowsSystemNotification : NoOpSystemNotificationBase
    {
    }

    /// <summary>
    /// No server install is looked for beside this app; the shared base reports none.
    /// </summary>
    public sealed class WindowsVelneNiaRunner : VelneNiaRunnerBase
    {
    }

    public sealed class WindowsDeviceMapPlatform : IDeviceMapPlatform
    {
        /// <summary>
        /// No GPU details are reported.
        /// </summary>
        public bool ReportsGpus => false;

        public void AddMachineInfo(JDictionary myinfo)
        {
            DeviceMapShared.AddDmi(myinfo);
        }

        public void AddUser(JDictionary myinfo)
        {
            myinfo["user_name"] = Environment.UserName;
        }
    }

    public sealed class WindowsMachineInfo : MachineInfoBase
    {
        public override long TotalRamBytes => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public override void AddCpuInfos(List<CpuInfo> list)
        {
            list.Add(new CpuInfo() {
                Description               = CpuModelName(),
                MaxClockSpeed             = null, // unknown
                NumberOfCores             = null, // unknown
                NumberOfLogicalProcessors = Environment.ProcessorCount,
                Is64Bit                   = Environment.Is64BitOperatingSystem
            });
        }

        /// <summary>
        /// The "model name" line of /proc/cpuinfo where the host has one, else null.
        /// </summary>
        static string CpuModelName()
        {
            try
            {
                foreach (var line in File.ReadLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("model name"))
                        return line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }

    /// <summary>
    /// The process to start is started when this process exits, so it comes up after shutdown.
    /// </summary>
    public sealed class WindowsRestart : IRestart
    {
        public void RestartAppAfterShutdown(bool forceKillOnTimeout, string[] args)
        {
            StartAfterShutdown(Environment.ProcessPath, args);
        }

        /// <summary>
        /// The first argument names the app to start; the rest are passed to it.
        /// </summary>
        public void StartSpecificAppAfterShutdown(string[] args)
        {
            StartAfterShutdown(args[0], args.Skip(1).ToArray());
        }

        static void StartAfterShutdown(string path, string[] args)
        {
            AppDomain.CurrentDomain.ProcessExit += delegate {
                var psi = new ProcessStartInfo(path) { UseShellExecute = false };
                foreach (var a in args)
                    psi.ArgumentList.Add(a);
                Process.Start(psi);
            };
        }
    }

    public sealed class WindowsUnhandledExceptionPlatform : UnhandledExceptionPlatformBase
    {
        public override void WatchRuntime(Action<Exception> handler)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => handler((Exception)e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (sender, e) => handler(e.Exception);
        }

        public override void AddUiThreadHook(Action<Exception> handler)
        {
            System.Windows.Forms.Application.ThreadException += (sender, e) => handler(e.Exception);
        }

        public override void AppendHardwareVersion(StringBuilder sb)
        {
            sb.Append("Hardware Version:      ");
            sb.AppendLine(Environment.OSVersion.VersionString);
        }
    }
}
