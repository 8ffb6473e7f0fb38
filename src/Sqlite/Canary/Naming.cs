using System;

namespace Sqlite.Canary
{
    // The engine that runs the canary.
    public enum CanaryEngine
    {
        /// <summary>
        /// Only this engine gets the VFS registration check and the on-disk ZIPVFS header check.
        /// </summary>
        Own,

        /// <summary>
        /// Opens the bare path, sets plain WAL, and skips every ZIPVFS check.
        /// </summary>
        Bundle,
    }

    // A fault a run is asked to inject at a named step; None runs clean.
    public enum CanaryFault
    {
        None,
        EngineLoad,
        Crash,
        Zipvfs,
        ZipvfsUnregistered,
        DiskWrite,
        ReadMismatch,
        WalUnavailable,
        Hang,
        NativeCrash,
        Unrecognized,
    }

    // The product a canary run reports for.
    public enum CanaryProduct
    {
        Desktop,
        ApplianceWindows,
    }

    // Where a canary run got to.
    public enum CanaryStep
    {
        LoadEngine,
        ZipvfsRegistered,
        Open,
        JournalMode,
        CreateSchema,
        Write,
        ReadCompare,
        IntegrityCheck,
        ReadDuringWrite,
        Close,
        ZipvfsEngaged,
        NativeCrashAttempt,
    }

    public static class CanaryNames
    {
        public const string ChildStartStep = "child_start";
        public const string InProcessStep = "in_process";

        // What a named step is called on the wire.
        public static string Wire(this CanaryStep step)
        {
            // These names are what failed_step carries in the JSON line, so renaming one changes
            // the wire output.
            switch (step)
            {
                case CanaryStep.LoadEngine: return "load_engine";
                case CanaryStep.ZipvfsRegistered: return "zipvfs_registered";
                case CanaryStep.Open: return "open";
                case CanaryStep.JournalMode: return "journal_mode";
                case CanaryStep.CreateSchema: return "create_schema";
                case CanaryStep.Write: return "write";
                case CanaryStep.ReadCompare: return "read_compare";
                case CanaryStep.IntegrityCheck: return "integrity_check";
                case CanaryStep.ReadDuringWrite: return "read_during_write";
                case CanaryStep.Close: return "close";
                case CanaryStep.ZipvfsEngaged: return "zipvfs_engaged";
                case CanaryStep.NativeCrashAttempt: return "native_crash_attempt";
                default: throw new ArgumentOutOfRangeException(nameof(step));
            }
        }

        public static string Wire(this CanaryFault fault)
        {
            switch (fault)
            {
                // The empty string matches FailedStep's default, so None never reads as a named
                // fault.
                case CanaryFault.None: return "";
                case CanaryFault.EngineLoad: return "engine_load";
                case CanaryFault.Crash: return "crash";
                case CanaryFault.Zipvfs: return "zipvfs";
                case CanaryFault.ZipvfsUnregistered: return "zipvfs_unregistered";
                case CanaryFault.DiskWrite: return "disk_write";
                case CanaryFault.ReadMismatch: return "read_mismatch";
                case CanaryFault.WalUnavailable: return "wal_unavailable";
                case CanaryFault.Hang: return "hang";
                case CanaryFault.NativeCrash: return "native_crash";
                // "unknown" goes out on the wire, but TryParseFault never accepts it back.
                case CanaryFault.Unrecognized: return "unknown";
                default: throw new ArgumentOutOfRangeException(nameof(fault));
            }
        }

        // Declines None and Unrecognized: the first so that an absent fault is the
        // argument's absence and not a name, and the second so that a "faulted" run
        // is always a named test of a named step.
        public static bool TryParseFault(string text, out CanaryFault fault)
        {
            // Matching is exact, ordinal and case-sensitive against the wire names.
            foreach (CanaryFault candidate in Enum.GetValues<CanaryFault>())
            {
                if (candidate == CanaryFault.None || candidate == CanaryFault.Unrecognized)
                    continue;
                if (candidate.Wire() == text)
                {
                    fault = candidate;
                    return true;
                }
            }

            // On a miss the out value is None, so callers can ignore the return and still get no
            // fault.
            fault = CanaryFault.None;
            return false;
        }
    }
}
