using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    public enum SyncStatus
    {

        //
        // Summary:
        //     Service has not been synced yet.
        None = 1,
        //
        // Summary:
        //     Last sync succeeded.
        Success = 2,
        //
        // Summary:
        //     Sync is in progress.
        InProgress = 3,
        //
        // Summary:
        //     Last sync failed with an unknown error.
        UnknownError = 4,
        //
        // Summary:
        //     Last sync failed due to "too few matches".
        MatchingError = 5,
    }
}
