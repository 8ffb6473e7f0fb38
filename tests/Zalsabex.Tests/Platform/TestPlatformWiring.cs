using CalriRio.Platform.Shared;
using PlatformTools.Platform.Windows;
using Zalsabex.Platform;

// Under the test host the entry assembly is the runner, so the test assembly declares the one
// wiring that the facades compose from in this process.
[assembly: PlatformWiring(typeof(Zalsabex.Tests.Platform.TestPlatformWiring))]

namespace Zalsabex.Tests.Platform
{
    public sealed class TestPlatformWiring : IPlatformWiring
    {
        public IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterSingleton(() => new TestITunes());
            builder.Register<IITunes, TestITunes>();
            builder.RegisterSingleton(() => new TestPowerState());
            builder.Register<IPowerState, TestPowerState>();

            // The LevelDB code runs on the native library Debian's package installs.
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.DefaultLevelDbCompression());
            builder.Register<LevelDb.ILevelDbCompression, LevelDb.Platform.Windows.DefaultLevelDbCompression>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.LevelDbNative());
            builder.Register<LevelDb.ILevelDbNative, LevelDb.Platform.Windows.LevelDbNative>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.WindowsLevelDbFree());
            builder.Register<LevelDb.ILevelDbFree, LevelDb.Platform.Windows.WindowsLevelDbFree>();
            builder.RegisterSingleton(() => new LevelDb.Platform.Windows.WindowsLevelDbStorageCheck());
            builder.Register<LevelDb.ILevelDbStorageCheck, LevelDb.Platform.Windows.WindowsLevelDbStorageCheck>();

            // The platform tools as the programs wire them.
            builder.RegisterSingleton(() => new ProcessExecute());
            builder.Register<ISupportProcessRunner, ProcessExecute>();
            builder.RegisterSingleton(() => new UnsupportedLaunchServices());
            builder.Register<ILaunchServices, UnsupportedLaunchServices>();
            builder.RegisterSingleton(() => new UnsupportedUpdateLockProbe());
            builder.Register<IUpdateLockProbe, UnsupportedUpdateLockProbe>();
            builder.RegisterSingleton(() => new WindowsAppLaunched());
            builder.Register<IAppLaunchedPlatform, WindowsAppLaunched>();
            builder.RegisterSingleton(() => new WindowsAppLock());
            builder.Register<IAppLock, WindowsAppLock>();
            builder.RegisterSingleton(() => new WindowsClientAnalyticsPlatform());
            builder.Register<IClientAnalyticsPlatform, WindowsClientAnalyticsPlatform>();
            builder.RegisterSingleton(() => new WindowsClientSupportPlatform());
            builder.Register<IClientSupportPlatform, WindowsClientSupportPlatform>();
            builder.RegisterSingleton(() => new WindowsDeviceMapPlatform());
            builder.Register<IDeviceMapPlatform, WindowsDeviceMapPlatform>();
            builder.RegisterSingleton(() => new WindowsIpc());
            builder.Register<IIpc, WindowsIpc>();
            builder.RegisterSingleton(() => new WindowsMachineInfo());
            builder.Register<IMachineInfo, WindowsMachineInfo>();
            builder.RegisterSingleton(() => new WindowsPushCommands());
            builder.Register<IProcessPushCommands, WindowsPushCommands>();
            builder.RegisterSingleton(() => new WindowsRestart());
            builder.Register<IRestart, WindowsRestart>();
            builder.RegisterSingleton(() => new WindowsVelneNiaRunner());
            builder.Register<IVelneNiaRunner, WindowsVelneNiaRunner>();
            builder.RegisterSingleton(() => new WindowsSystemNotification());
            builder.Register<ISystemNotification, WindowsSystemNotification>();
            builder.RegisterSingleton(() => new WindowsUnhandledExceptionPlatform());
            builder.Register<IUnhandledExceptionPlatform, WindowsUnhandledExceptionPlatform>();
            return builder.Build();
        }
    }

    public sealed class TestITunes : NoITunesBase
    {
    }

    public sealed class TestPowerState : IPowerState
    {
        public void Watch(IPowerStateReport report)
        {
            report.IsPluggedIn = true;
        }

        public void PreventIdleSleep(bool prevent, string reason)
        {
        }
    }
}
