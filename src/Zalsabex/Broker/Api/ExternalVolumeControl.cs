/*
 * Volume control provided by an extension, with the same identifying fields as
 * ExternalSourceControl.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ExternalVolumeControl
    {
        string UniqueId { get; }
        string DisplayName { get; }
        string ExtensionDisplayName { get; }
        string ExtensionPublisher { get; }
        event Action<ExternalVolumeControl> Changed;
    }
}
