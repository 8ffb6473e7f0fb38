/*
 * Deleted is 0, so a default-initialized DeleteStatus reads as success. The other nine values are
 * kinds of failure.
 */
namespace Zalsabex.Broker.Api
{
    public enum DeleteStatus : int
    {
        Deleted = 0,
        FailedPermissions = 1,
        FailedITunes = 2,
        FailedOther = 3,
        FailedNotAvailable = 4,
        FailedNotFound = 5,
        FailedInUse = 6,
        LibraryError = 7,
        StorageConflict = 8,
        CloudReadonly = 9,
    }
}
