/*
 * Holds the full record of one canary run as the parent side sees it. It carries the fields a
 * child reports, plus process facts such as free space, the child's exit code, container detection
 * and the runtime version, and an optional migration gate verdict with its byte counts.
 */
using System;

namespace Sqlite.Canary
{
    public sealed class CanaryOutcome
    {
        public int CanaryVersion { get; set; } = CanaryResult.CurrentVersion;
        public string Result { get; set; } = "";
        public string FailedStep { get; set; } = "";
        public int ErrorCode { get; set; }
        public string ErrorText { get; set; } = "";
        public string SqliteVersion { get; set; } = "";
        public bool Zipvfs { get; set; }
        public long ElapsedMs { get; set; }
        public bool InProcess { get; set; }
        public CanaryFault Fault { get; set; }
        /// <summary>
        /// FreeBytes and ChildExitCode start at -1, so a value that was never filled in stays
        /// distinct from a real zero.
        /// </summary>
        public long FreeBytes { get; set; } = -1;
        public int ChildExitCode { get; set; } = -1;
        public bool InContainer { get; set; } = CanaryEnvironment.InContainer();
        public string DotnetVersion { get; set; } = Environment.Version.ToString();

        public bool TimedOut => Result == "timed_out";

        public CanaryMigrationGate MigrationGate { get; set; }
    }

    public sealed class CanaryMigrationGate
    {
        public const string Error = "error";

        public string Verdict { get; set; } = "";
        public long LevelDbBytes { get; set; } = -1;
        public long RequiredBytes { get; set; } = -1;
        public long AvailableBytes { get; set; } = -1;
    }
}
