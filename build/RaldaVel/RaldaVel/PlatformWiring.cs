/*
 * Builds the dependency container for the migration tool. It registers thirteen concrete Windows
 * or desktop implementations, each built by a parameterless factory lambda, and maps thirteen
 * interfaces onto them, covering storage, app environment and network. The aliases start from
 * global::, so name lookup begins at the root namespace and a nested namespace named LevelDb or
 * Zalsabex cannot take their place. Nothing is held between calls to CreateContainer.
 */
using Zalsabex.Platform;
using BitsLevelDbFree = global::LevelDb.ILevelDbFree;
using BitsILevelDbStorageCheck = global::LevelDb.ILevelDbStorageCheck;
using BitsLevelDbCompression = global::LevelDb.ILevelDbCompression;
using BitsWindowsLevelDbFree = global::LevelDb.Platform.Windows.WindowsLevelDbFree;
using BitsWindowsLevelDbStorageCheck = global::LevelDb.Platform.Windows.WindowsLevelDbStorageCheck;
using BitsDefaultLevelDbCompression = global::LevelDb.Platform.Windows.DefaultLevelDbCompression;
using BitsILevelDbNative = global::LevelDb.ILevelDbNative;
using BitsLevelDbNative = global::LevelDb.Platform.Windows.LevelDbNative;
using BitsIMachineIdentity = global::Zalsabex.IMachineIdentity;
using BitsWindowsMachineIdentity = global::Zalsabex.AppEnvironmentPlatform.Windows.WindowsMachineIdentity;
using BitsINetworkPolicy = global::Zalsabex.INetworkPolicy;
using BitsDesktopNetworkPolicy = global::Zalsabex.Network.Platform.Windows.DesktopNetworkPolicy;
using BitsIAppEnvironment = global::Zalsabex.IAppEnvironment;
using BitsWindowsAppEnvironment = global::Zalsabex.AppEnvironmentPlatform.Windows.WindowsAppEnvironment;
using BitsIProcessExit = global::Zalsabex.IProcessExit;
using BitsWindowsProcessExit = global::Zalsabex.AppEnvironmentPlatform.Windows.WindowsProcessExit;
using BitsISystemInfo = global::Zalsabex.ISystemInfo;
using BitsWindowsSystemInfo = global::Zalsabex.AppEnvironmentPlatform.Windows.WindowsSystemInfo;
using BitsIUpdateInstaller = global::Zalsabex.IUpdateInstaller;
using BitsWindowsUpdateInstaller = global::Zalsabex.AppEnvironmentPlatform.Windows.WindowsUpdateInstaller;
using BitsIArpTable = global::Zalsabex.IArpTable;
using BitsWindowsArpTable = global::Zalsabex.Network.Platform.Windows.WindowsArpTable;
using BitsIMulticastInterface = global::Zalsabex.IMulticastInterface;
using BitsWindowsMulticastInterface = global::Zalsabex.Network.Platform.Windows.WindowsMulticastInterface;
using BitsINetworkReachability = global::Zalsabex.INetworkReachability;
using BitsWindowsNetworkReachability = global::Zalsabex.Network.Platform.Windows.WindowsNetworkReachability;

namespace RaldaVel;

/// <summary>
/// Migration tool platform wiring: registers the Windows implementations of the
/// storage, app-environment and network services as singletons.
/// </summary>
public sealed class PlatformWiring : IPlatformWiring
{
    /// <summary>
    /// Each call starts from a new builder and new factory lambdas, so two calls give two
    /// separately built containers rather than one shared instance.
    /// </summary>
    public IContainer CreateContainer()
    {
        // Every registration below is added to this local builder, which is used only within this
        // call.
        var builder = new ContainerBuilder();
        // Storage services come first: LevelDb compression, the native binding, the free routine
        // and the storage check. Each is registered as a concrete singleton, and the next line
        // binds its interface.
        builder.RegisterSingleton<BitsDefaultLevelDbCompression>(() => new BitsDefaultLevelDbCompression());
        // The interface is mapped to the concrete type registered on the line above, not to a
        // separate factory.
        builder.Register<BitsLevelDbCompression, BitsDefaultLevelDbCompression>();
        builder.RegisterSingleton<BitsLevelDbNative>(() => new BitsLevelDbNative());
        // The native interface resolves through the concrete LevelDbNative registration, like
        // every other interface in this method.
        builder.Register<BitsILevelDbNative, BitsLevelDbNative>();
        builder.RegisterSingleton<BitsWindowsLevelDbFree>(() => new BitsWindowsLevelDbFree());
        builder.Register<BitsLevelDbFree, BitsWindowsLevelDbFree>();
        builder.RegisterSingleton<BitsWindowsLevelDbStorageCheck>(() => new BitsWindowsLevelDbStorageCheck());
        builder.Register<BitsILevelDbStorageCheck, BitsWindowsLevelDbStorageCheck>();
        // App environment services follow: environment, machine identity, process exit, system
        // info and update installer.
        builder.RegisterSingleton<BitsWindowsAppEnvironment>(() => new BitsWindowsAppEnvironment());
        builder.Register<BitsIAppEnvironment, BitsWindowsAppEnvironment>();
        builder.RegisterSingleton<BitsWindowsMachineIdentity>(() => new BitsWindowsMachineIdentity());
        builder.Register<BitsIMachineIdentity, BitsWindowsMachineIdentity>();
        builder.RegisterSingleton<BitsWindowsProcessExit>(() => new BitsWindowsProcessExit());
        builder.Register<BitsIProcessExit, BitsWindowsProcessExit>();
        builder.RegisterSingleton<BitsWindowsSystemInfo>(() => new BitsWindowsSystemInfo());
        builder.Register<BitsISystemInfo, BitsWindowsSystemInfo>();
        builder.RegisterSingleton<BitsWindowsUpdateInstaller>(() => new BitsWindowsUpdateInstaller());
        builder.Register<BitsIUpdateInstaller, BitsWindowsUpdateInstaller>();
        // Network services close the list: the desktop network policy, ARP table, multicast
        // interface and reachability.
        builder.RegisterSingleton<BitsDesktopNetworkPolicy>(() => new BitsDesktopNetworkPolicy());
        builder.Register<BitsINetworkPolicy, BitsDesktopNetworkPolicy>();
        builder.RegisterSingleton<BitsWindowsArpTable>(() => new BitsWindowsArpTable());
        builder.Register<BitsIArpTable, BitsWindowsArpTable>();
        builder.RegisterSingleton<BitsWindowsMulticastInterface>(() => new BitsWindowsMulticastInterface());
        builder.Register<BitsIMulticastInterface, BitsWindowsMulticastInterface>();
        builder.RegisterSingleton<BitsWindowsNetworkReachability>(() => new BitsWindowsNetworkReachability());
        // This is the last of the thirteen concrete and interface pairs.
        builder.Register<BitsINetworkReachability, BitsWindowsNetworkReachability>();
        // Build runs only after all twenty-six registrations are added, and its container is
        // returned to the caller.
        return builder.Build();
    }
}
