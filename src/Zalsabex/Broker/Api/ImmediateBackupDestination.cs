/*
 * A BackupDestination whose target is given by a FileSystemEntry, Location.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface ImmediateBackupDestination : BackupDestination {
        FileSystemEntry   Location             { get; }
    }
}
