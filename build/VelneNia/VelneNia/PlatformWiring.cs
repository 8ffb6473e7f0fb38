/*
 * Builds the dependency container for the Windows build by binding each platform-service interface
 * from the LevelDb and Zalsabex namespaces to a concrete class from a Windows-specific namespace.
 * The using aliases at the top name every interface and its chosen class, so CreateContainer
 * refers only to short names, and changing an alias target changes which class is registered
 * without touching the method. Each binding takes two calls: RegisterSingleton with a factory
 * lambda for the concrete class, then Register, which pairs the interface with that same class.
 * All registrations go to one builder, and Build is called once at the end to produce the returned
 * container.
 */
using ILevelDbCompression = LevelDb.ILevelDbCompression;

using DefaultLevelDbCompression = LevelDb.Platform.Windows.DefaultLevelDbCompression;

using ILevelDbNative = LevelDb.ILevelDbNative;

using LevelDbNative = LevelDb.Platform.Windows.LevelDbNative;

using ILevelDbFree = LevelDb.ILevelDbFree;

using WindowsLevelDbFree = LevelDb.Platform.Windows.WindowsLevelDbFree;

using ILevelDbStorageCheck = LevelDb.ILevelDbStorageCheck;

using WindowsLevelDbStorageCheck = LevelDb.Platform.Windows.WindowsLevelDbStorageCheck;

using ISupportProcessRunner = Zalsabex.ISupportProcessRunner;

using ProcessExecute = PlatformTools.Platform.Windows.ProcessExecute;

using ILaunchServices = Zalsabex.ILaunchServices;

using UnsupportedLaunchServices = PlatformTools.Platform.Windows.UnsupportedLaunchServices;

using IUpdateLockProbe = Zalsabex.IUpdateLockProbe;

using UnsupportedUpdateLockProbe = PlatformTools.Platform.Windows.UnsupportedUpdateLockProbe;

using IAppLaunchedPlatform = Zalsabex.IAppLaunchedPlatform;

using WindowsAppLaunched = PlatformTools.Platform.Windows.WindowsAppLaunched;

using IAppLock = Zalsabex.IAppLock;

using WindowsAppLock = PlatformTools.Platform.Windows.WindowsAppLock;

using IClientAnalyticsPlatform = Zalsabex.IClientAnalyticsPlatform;

using WindowsClientAnalyticsPlatform = PlatformTools.Platform.Windows.WindowsClientAnalyticsPlatform;

using IClientSupportPlatform = Zalsabex.IClientSupportPlatform;

using WindowsClientSupportPlatform = PlatformTools.Platform.Windows.WindowsClientSupportPlatform;

using IDeviceMapPlatform = Zalsabex.IDeviceMapPlatform;

using WindowsDeviceMapPlatform = PlatformTools.Platform.Windows.WindowsDeviceMapPlatform;

using IIpc = Zalsabex.IIpc;

using WindowsIpc = PlatformTools.Platform.Windows.WindowsIpc;

using IMachineInfo = Zalsabex.IMachineInfo;

using WindowsMachineInfo = PlatformTools.Platform.Windows.WindowsMachineInfo;

using IProcessPushCommands = Zalsabex.IProcessPushCommands;

using WindowsPushCommands = PlatformTools.Platform.Windows.WindowsPushCommands;

using IRestart = Zalsabex.IRestart;

using WindowsRestart = PlatformTools.Platform.Windows.WindowsRestart;

using IVelneNiaRunner = Zalsabex.IVelneNiaRunner;

using WindowsVelneNiaRunner = PlatformTools.Platform.Windows.WindowsVelneNiaRunner;

using ISystemNotification = Zalsabex.ISystemNotification;

using WindowsSystemNotification = PlatformTools.Platform.Windows.WindowsSystemNotification;

using IUnhandledExceptionPlatform = Zalsabex.IUnhandledExceptionPlatform;

using WindowsUnhandledExceptionPlatform = PlatformTools.Platform.Windows.WindowsUnhandledExceptionPlatform;

using IAppEnvironment = Zalsabex.IAppEnvironment;

using WindowsAppEnvironment = Zalsabex.AppEnvironmentPlatform.Windows.WindowsAppEnvironment;

using IMachineIdentity = Zalsabex.IMachineIdentity;

using WindowsMachineIdentity = Zalsabex.AppEnvironmentPlatform.Windows.WindowsMachineIdentity;

using IProcessExit = Zalsabex.IProcessExit;

using WindowsProcessExit = Zalsabex.AppEnvironmentPlatform.Windows.WindowsProcessExit;

using ISystemInfo = Zalsabex.ISystemInfo;

using WindowsSystemInfo = Zalsabex.AppEnvironmentPlatform.Windows.WindowsSystemInfo;

using IUpdateInstaller = Zalsabex.IUpdateInstaller;

using WindowsUpdateInstaller = Zalsabex.AppEnvironmentPlatform.Windows.WindowsUpdateInstaller;

using INetworkPolicy = Zalsabex.INetworkPolicy;

using DesktopNetworkPolicy = Zalsabex.Network.Platform.Windows.DesktopNetworkPolicy;

using IArpTable = Zalsabex.IArpTable;

using WindowsArpTable = Zalsabex.Network.Platform.Windows.WindowsArpTable;

using IMulticastInterface = Zalsabex.IMulticastInterface;

using WindowsMulticastInterface = Zalsabex.Network.Platform.Windows.WindowsMulticastInterface;

using INetworkReachability = Zalsabex.INetworkReachability;

using WindowsNetworkReachability = Zalsabex.Network.Platform.Windows.WindowsNetworkReachability;

using IITunes = Zalsabex.IITunes;

using WindowsITunes = CalriRio.Platform.Windows.WindowsITunes;

using IPowerState = Zalsabex.IPowerState;

using WindowsPowerState = CalriRio.Platform.Windows.WindowsPowerState;

namespace VelneNia
{
    /// <summary>
    /// Implements IPlatformWiring through its single method, which is the only place in this class
    /// where Windows implementation types are tied to their interfaces.
    /// </summary>
    public sealed class PlatformWiring : Zalsabex.Platform.IPlatformWiring
    {
        /// <summary>
        /// Each call creates and builds a fresh builder. The class has no fields, so nothing from
        /// an earlier call is cached or reused.
        /// </summary>
        public Zalsabex.Platform.IContainer CreateContainer()
        {
            // The builder is local to this method. No registrations can be added to it from
            // outside before Build runs.
            Zalsabex.Platform.ContainerBuilder builder = new Zalsabex.Platform.ContainerBuilder();

            // The concrete class is registered first, with a lambda that calls its parameterless
            // constructor. The Register line after it names the interface and the same class, and
            // keeping the two halves of each pair in step is what ties an interface to its
            // implementation. If the class is changed in one line but not the other, the interface
            // would name a class that has no factory registered here.
            builder.RegisterSingleton(() => new DefaultLevelDbCompression());
            builder.Register<ILevelDbCompression, DefaultLevelDbCompression>();

            builder.RegisterSingleton(() => new LevelDbNative());
            builder.Register<ILevelDbNative, LevelDbNative>();

            builder.RegisterSingleton(() => new WindowsLevelDbFree());
            builder.Register<ILevelDbFree, WindowsLevelDbFree>();

            builder.RegisterSingleton(() => new WindowsLevelDbStorageCheck());
            builder.Register<ILevelDbStorageCheck, WindowsLevelDbStorageCheck>();

            // ISupportProcessRunner is bound to ProcessExecute, whose alias comes from the
            // PlatformTools Windows namespace. Unlike most classes in this list, its name does not
            // carry the Windows prefix.
            builder.RegisterSingleton(() => new ProcessExecute());
            builder.Register<ISupportProcessRunner, ProcessExecute>();

            // This binding and the next use classes whose names begin with Unsupported, from the
            // same PlatformTools Windows namespace as the neighbouring bindings. They are
            // registered exactly like every other pair.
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

            // From here through the update installer, the implementations come from the
            // Zalsabex.AppEnvironmentPlatform.Windows namespace, as set by the aliases above.
            builder.RegisterSingleton(() => new WindowsAppEnvironment());
            builder.Register<IAppEnvironment, WindowsAppEnvironment>();

            builder.RegisterSingleton(() => new WindowsMachineIdentity());
            builder.Register<IMachineIdentity, WindowsMachineIdentity>();

            builder.RegisterSingleton(() => new WindowsProcessExit());
            builder.Register<IProcessExit, WindowsProcessExit>();

            builder.RegisterSingleton(() => new WindowsSystemInfo());
            builder.Register<ISystemInfo, WindowsSystemInfo>();

            builder.RegisterSingleton(() => new WindowsUpdateInstaller());
            builder.Register<IUpdateInstaller, WindowsUpdateInstaller>();

            // INetworkPolicy is bound to DesktopNetworkPolicy, the one class in this list named
            // with Desktop instead of Windows. Like the three bindings after it, its alias points
            // into Zalsabex.Network.Platform.Windows.
            builder.RegisterSingleton(() => new DesktopNetworkPolicy());
            builder.Register<INetworkPolicy, DesktopNetworkPolicy>();

            builder.RegisterSingleton(() => new WindowsArpTable());
            builder.Register<IArpTable, WindowsArpTable>();

            builder.RegisterSingleton(() => new WindowsMulticastInterface());
            builder.Register<IMulticastInterface, WindowsMulticastInterface>();

            builder.RegisterSingleton(() => new WindowsNetworkReachability());
            builder.Register<INetworkReachability, WindowsNetworkReachability>();

            // The last two bindings take their classes from CalriRio.Platform.Windows, while their
            // interfaces come from Zalsabex.
            builder.RegisterSingleton(() => new WindowsITunes());
            builder.Register<IITunes, WindowsITunes>();

            builder.RegisterSingleton(() => new WindowsPowerState());
            builder.Register<IPowerState, WindowsPowerState>();

            // Build runs only after all the registrations above. Any binding added to this method
            // must be placed before this line to be part of the returned container.
            return builder.Build();
        }
    }
}
