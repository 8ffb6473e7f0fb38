using Zalsabex;
using Zalsabex.Platform;
using Zalsabex.Network.Platform.Windows;

namespace ZalsabexHelper;

/// <summary>
/// The helper's platform wiring: the network services that SOOD discovery resolves, the Windows
/// ones as the other programs register them.
/// </summary>
public sealed class PlatformWiring : IPlatformWiring
{
    public IContainer CreateContainer()
    {
        var builder = new ContainerBuilder();

        builder.RegisterSingleton(() => new DesktopNetworkPolicy());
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
