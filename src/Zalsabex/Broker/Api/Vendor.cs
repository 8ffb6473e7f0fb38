/*
 * Vendor details for display: name, friendly name, website and image.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface Vendor {
    string Name { get; }
    string FriendlyName { get; }
    string WebsiteUrl { get; }
    Image Image { get; }
}
}
