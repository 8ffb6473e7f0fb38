using System;
using System.Collections.Generic;

namespace Sqlite.Canary
{
    // Hands one analytics event, by name with its fields, to the product's analytics; false when
    // it was not taken.
    public delegate bool CanaryV2Sender(string eventName, IReadOnlyDictionary<string, object> fields);

    // Where a run's outcome goes once the run is over.
    public interface ICanaryReporter
    {
        void Report(CanaryProduct product, CanaryOutcome outcome);
    }

    // Reports an outcome as one sqlite_canary analytics event, and always logs it.
    public sealed class AnalyticsCanaryReporter : ICanaryReporter
    {
        public const string EventName = "sqlite_canary";

        readonly CanaryV2Sender _v2Sender;
        readonly Action<string> _log;

        // Without a sender the outcome is only logged; without a log it goes to Base.Log.
        public AnalyticsCanaryReporter(CanaryV2Sender v2Sender, Action<string> log)
        {
            _v2Sender = v2Sender;
            _log = log ?? (line => Base.Log.WriteInfo("[sqlite_canary] {0}", line));
        }

        public void Report(CanaryProduct product, CanaryOutcome outcome)
        {
            var fields = Fields(product, outcome);
            _log(string.Join(" ", EnumerateFields(fields)));
            if (_v2Sender != null && !_v2Sender(EventName, fields))
                _log("analytics did not take the event");
        }

        static IEnumerable<string> EnumerateFields(IReadOnlyDictionary<string, object> fields)
        {
            foreach (var kv in fields)
                yield return kv.Key + "=" + kv.Value;
        }

        public static IReadOnlyDictionary<string, object> Fields(CanaryProduct product, CanaryOutcome outcome)
        {
            var fields = new Dictionary<string, object>
            {
                ["product"] = product.ToString(),
                ["canary_version"] = outcome.CanaryVersion,
                ["result"] = outcome.Result,
                ["failed_step"] = outcome.FailedStep,
                ["error_code"] = outcome.ErrorCode,
                ["error_text"] = outcome.ErrorText,
                ["sqlite_version"] = outcome.SqliteVersion,
                ["zipvfs"] = outcome.Zipvfs,
                ["elapsed_ms"] = outcome.ElapsedMs,
                ["in_process"] = outcome.InProcess,
                ["fault"] = outcome.Fault.Wire(),
                ["free_bytes"] = outcome.FreeBytes,
                ["child_exit_code"] = outcome.ChildExitCode,
                ["in_container"] = outcome.InContainer,
                ["dotnet_version"] = outcome.DotnetVersion,
            };
            if (outcome.MigrationGate != null)
            {
                fields["gate_verdict"] = outcome.MigrationGate.Verdict;
                fields["gate_leveldb_bytes"] = outcome.MigrationGate.LevelDbBytes;
                fields["gate_required_bytes"] = outcome.MigrationGate.RequiredBytes;
                fields["gate_available_bytes"] = outcome.MigrationGate.AvailableBytes;
            }
            return fields;
        }
    }
}
