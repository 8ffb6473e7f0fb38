/*
 * Source control provided by an extension, identified by UniqueId and labeled with its own name
 * and the extension's name and publisher.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ExternalSourceControl
    {
        string UniqueId { get; }
        string DisplayName { get; }
        string ExtensionDisplayName { get; }
        string ExtensionPublisher { get; }
        event Action<ExternalSourceControl> Changed;
    }
}
