/*
 * Builds the dependency container for the Windows build, giving each platform interface a Windows
 * implementation. For each of nine services it registers a singleton factory for the concrete
 * class, then maps the interface to that class. Build turns these registrations into the returned
 * container.
 */
using Zalsabex;
using Zalsabex.Platform;
using Zalsabex.AppEnvironmentPlatform.Windows;
using Zalsabex.Network.Platform.Windows;

namespace torrorel;

/// <summary>
/// Registers Windows-native platform primitives.
/// </summary>
public sealed class PlatformWiring : IPlatformWiring
{
    /// <summary>
    /// Each call starts a fresh builder, so every call returns a separate container.
    /// </summary>
    public IContainer CreateContainer()
    {
        var builder = new ContainerBuilder();

        // AppEnvironment.Platform.Windows
        builder.RegisterSingleton(() => new WindowsAppEnvironment());
        // The concrete class is registered before the interface is mapped to it, and each of the
        // nine pairs below follows the same order.
        builder.Register<IAppEnvironment, WindowsAppEnvironment>();

        builder.RegisterSingleton(() => new WindowsMachineIdentity());
        builder.Register<IMachineIdentity, WindowsMachineIdentity>();

        builder.RegisterSingleton(() => new WindowsProcessExit());
        builder.Register<IProcessExit, WindowsProcessExit>();

        builder.RegisterSingleton(() => new WindowsSystemInfo());
        builder.Register<ISystemInfo, WindowsSystemInfo>();

        builder.RegisterSingleton(() => new WindowsUpdateInstaller());
        builder.Register<IUpdateInstaller, WindowsUpdateInstaller>();

        // Network.Platform.Windows
        builder.RegisterSingleton(() => new DesktopNetworkPolicy());
        // DesktopNetworkPolicy is the one implementation here without a Windows prefix.
        builder.Register<INetworkPolicy, DesktopNetworkPolicy>();

        builder.RegisterSingleton(() => new WindowsArpTable());
        builder.Register<IArpTable, WindowsArpTable>();

        builder.RegisterSingleton(() => new WindowsMulticastInterface());
        builder.Register<IMulticastInterface, WindowsMulticastInterface>();

        builder.RegisterSingleton(() => new WindowsNetworkReachability());
        builder.Register<INetworkReachability, WindowsNetworkReachability>();

        return builder.Build();
    }
}
