/*
 * Builds the dependency container that supplies the Windows implementations behind the
 * application's platform interfaces. CreateContainer fills a single ContainerBuilder with pairs of
 * calls: a singleton registration whose factory calls the concrete type's parameterless
 * constructor, then a binding from an interface to that concrete type. No factory takes arguments,
 * so no registration here is built from another one. The finished builder becomes the container in
 * one Build call at the end.
 */
using LevelDb;
using LevelDb.Platform.Windows;
using PlatformTools.Platform.Windows;
using Zalsabex;
using Zalsabex.AppEnvironmentPlatform.Windows;
using Zalsabex.FileSystem;
using Zalsabex.FileSystem.Platform.Windows;
using Zalsabex.LocalAudio.Platform.Windows;
using Zalsabex.Network.Platform.Windows;
using Zalsabex.Platform;
using CalriRio.Platform.Windows;

namespace TeldeVel;

/// <summary>
/// The Windows local <see cref="IPlatformWiring"/>. Builds the container from the Windows
/// platform registrations.
/// </summary>
public sealed class PlatformWiring : IPlatformWiring
{
    /// <summary>
    /// Each call starts from a fresh ContainerBuilder, so nothing registered during one call
    /// carries into the container returned by another.
    /// </summary>
    public IContainer CreateContainer()
    {
        // Every registration below goes onto this one builder, and the groups differ only in which
        // platform area their interfaces cover.
        var b = new ContainerBuilder();
        // LevelDB compression, native storage and space-probe ports.
        b.RegisterSingleton<DefaultLevelDbCompression>(() => new DefaultLevelDbCompression());
        // The interface is bound only after its concrete type has a singleton registration on the
        // line above. Every pair in this method keeps that order, so a new platform port fits in
        // the same way, as a concrete registration followed by its interface binding.
        b.Register<ILevelDbCompression, DefaultLevelDbCompression>();
        b.RegisterSingleton<LevelDbNative>(() => new LevelDbNative());
        b.Register<ILevelDbNative, LevelDbNative>();
        b.RegisterSingleton<WindowsLevelDbFree>(() => new WindowsLevelDbFree());
        b.Register<ILevelDbFree, WindowsLevelDbFree>();
        b.RegisterSingleton<WindowsLevelDbStorageCheck>(() => new WindowsLevelDbStorageCheck());
        b.Register<ILevelDbStorageCheck, WindowsLevelDbStorageCheck>();

        // Platform tools.
        b.RegisterSingleton<ProcessExecute>(() => new ProcessExecute());
        // The interface and concrete names need not match. ISupportProcessRunner is served by
        // ProcessExecute, because the binding comes only from the generic arguments.
        b.Register<ISupportProcessRunner, ProcessExecute>();
        b.RegisterSingleton<UnsupportedLaunchServices>(() => new UnsupportedLaunchServices());
        // Launch services and the update-lock probe are bound to types named Unsupported, so on
        // this platform those two interfaces resolve to them rather than to a Windows-prefixed
        // type.
        b.Register<ILaunchServices, UnsupportedLaunchServices>();
        b.RegisterSingleton<UnsupportedUpdateLockProbe>(() => new UnsupportedUpdateLockProbe());
        b.Register<IUpdateLockProbe, UnsupportedUpdateLockProbe>();
        b.RegisterSingleton<WindowsAppLaunched>(() => new WindowsAppLaunched());
        b.Register<IAppLaunchedPlatform, WindowsAppLaunched>();
        b.RegisterSingleton<WindowsAppLock>(() => new WindowsAppLock());
        b.Register<IAppLock, WindowsAppLock>();
        b.RegisterSingleton<WindowsClientAnalyticsPlatform>(() => new WindowsClientAnalyticsPlatform());
        b.Register<IClientAnalyticsPlatform, WindowsClientAnalyticsPlatform>();
        b.RegisterSingleton<WindowsClientSupportPlatform>(() => new WindowsClientSupportPlatform());
        b.Register<IClientSupportPlatform, WindowsClientSupportPlatform>();
        b.RegisterSingleton<WindowsDeviceMapPlatform>(() => new WindowsDeviceMapPlatform());
        b.Register<IDeviceMapPlatform, WindowsDeviceMapPlatform>();
        b.RegisterSingleton<WindowsIpc>(() => new WindowsIpc());
        b.Register<IIpc, WindowsIpc>();
        b.RegisterSingleton<WindowsMachineInfo>(() => new WindowsMachineInfo());
        b.Register<IMachineInfo, WindowsMachineInfo>();
        b.RegisterSingleton<WindowsPushCommands>(() => new WindowsPushCommands());
        b.Register<IProcessPushCommands, WindowsPushCommands>();
        b.RegisterSingleton<WindowsRestart>(() => new WindowsRestart());
        b.Register<IRestart, WindowsRestart>();
        b.RegisterSingleton<WindowsVelneNiaRunner>(() => new WindowsVelneNiaRunner());
        b.Register<IVelneNiaRunner, WindowsVelneNiaRunner>();
        b.RegisterSingleton<WindowsSystemNotification>(() => new WindowsSystemNotification());
        b.Register<ISystemNotification, WindowsSystemNotification>();
        b.RegisterSingleton<WindowsUnhandledExceptionPlatform>(() => new WindowsUnhandledExceptionPlatform());
        b.Register<IUnhandledExceptionPlatform, WindowsUnhandledExceptionPlatform>();

        // App environment.
        b.RegisterSingleton<WindowsAppEnvironment>(() => new WindowsAppEnvironment());
        b.Register<IAppEnvironment, WindowsAppEnvironment>();
        b.RegisterSingleton<WindowsMachineIdentity>(() => new WindowsMachineIdentity());
        b.Register<IMachineIdentity, WindowsMachineIdentity>();
        b.RegisterSingleton<WindowsProcessExit>(() => new WindowsProcessExit());
        b.Register<IProcessExit, WindowsProcessExit>();
        b.RegisterSingleton<WindowsSystemInfo>(() => new WindowsSystemInfo());
        b.Register<ISystemInfo, WindowsSystemInfo>();
        b.RegisterSingleton<WindowsUpdateInstaller>(() => new WindowsUpdateInstaller());
        b.Register<IUpdateInstaller, WindowsUpdateInstaller>();

        // File system.
        b.RegisterSingleton<HResultIoErrorClassifier>(() => new HResultIoErrorClassifier());
        // The error classifier and the network policy below are the ports here without a Windows
        // prefix, yet they use the same singleton-then-binding pair as the rest.
        b.Register<IIoErrorClassifier, HResultIoErrorClassifier>();
        b.RegisterSingleton<WindowsCIFSHost>(() => new WindowsCIFSHost());
        b.Register<ICIFSHost, WindowsCIFSHost>();
        b.RegisterSingleton<WindowsDirectoryScanner>(() => new WindowsDirectoryScanner());
        b.Register<IDirectoryScanner, WindowsDirectoryScanner>();
        b.RegisterSingleton<WindowsDirectoryWatcherFactory>(() => new WindowsDirectoryWatcherFactory());
        b.Register<IDirectoryWatcherFactory, WindowsDirectoryWatcherFactory>();
        b.RegisterSingleton<WindowsDiskSpace>(() => new WindowsDiskSpace());
        b.Register<IDiskSpace, WindowsDiskSpace>();
        b.RegisterSingleton<WindowsHostFileSystem>(() => new WindowsHostFileSystem());
        b.Register<IHostFileSystem, WindowsHostFileSystem>();
        b.RegisterSingleton<WindowsVolumeSource>(() => new WindowsVolumeSource());
        b.Register<IVolumeSource, WindowsVolumeSource>();

        // Local audio.
        b.RegisterSingleton<MediaFoundationLocalAudioDecoder>(() => new MediaFoundationLocalAudioDecoder());
        b.Register<ILocalAudioDecoder, MediaFoundationLocalAudioDecoder>();
        b.RegisterSingleton<WasapiLocalAudioOutput>(() => new WasapiLocalAudioOutput());
        b.Register<ILocalAudioOutput, WasapiLocalAudioOutput>();
        b.RegisterSingleton<WindowsSystemOutputReader>(() => new WindowsSystemOutputReader());
        b.Register<ISystemOutputReader, WindowsSystemOutputReader>();

        // Network.
        b.RegisterSingleton<DesktopNetworkPolicy>(() => new DesktopNetworkPolicy());
        b.Register<INetworkPolicy, DesktopNetworkPolicy>();
        b.RegisterSingleton<WindowsArpTable>(() => new WindowsArpTable());
        b.Register<IArpTable, WindowsArpTable>();
        b.RegisterSingleton<WindowsMulticastInterface>(() => new WindowsMulticastInterface());
        b.Register<IMulticastInterface, WindowsMulticastInterface>();
        b.RegisterSingleton<WindowsNetworkReachability>(() => new WindowsNetworkReachability());
        b.Register<INetworkReachability, WindowsNetworkReachability>();

        // App.
        b.RegisterSingleton<WindowsITunes>(() => new WindowsITunes());
        b.Register<IITunes, WindowsITunes>();
        b.RegisterSingleton<WindowsPowerState>(() => new WindowsPowerState());
        b.Register<IPowerState, WindowsPowerState>();
        // Build is the last step, taken only after every pair above has been added to the builder.
        return b.Build();
    }
}
