/*
 * Kinds of storage problem: failing, unmountable, unrepairable or read-only drives, low internal
 * space and unsupported formats.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum StorageIssueKind
    {
        DriveFailing,
        DriveMountFailed,
        DriveRepairFailed,
        DriveRepairNeedsDecision,
        DriveReadOnly,
        InternalStorageLow,
        DriveUnsupportedFormat,
    }
}
