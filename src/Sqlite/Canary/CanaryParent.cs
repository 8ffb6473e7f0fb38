using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Zalsabex;
using Zalsabex.BitsManagement;
using Eldelin;

namespace Sqlite.Canary
{
    // Wires the canary into the products.
    //
    // The bit is zalsabex.sqlite.canary_enabled.prod. Until it reads true, nothing runs:
    // no database is opened, no child is spawned. The channel is called
    // sqlite_canary.
    public static class CanaryParent
    {
        const string FaultOption = "sqlitecanaryfault";
        public const string BitName = "zalsabex.sqlite.canary_enabled.prod";
        public const string BitPrefix = "zalsabex.sqlite.";

        // Asks for every bit under the prefix with the next fetch.
        public static void RequestBits()
            => Zalsabex.BitsManagement.Bits.AddRequestPrefix(BitPrefix);

        // Arms a one-shot timer on the given thread; the run itself goes to the
        // thread pool.
        public static void Schedule(CanaryProduct product, CallingThread thread, bool inProcess = false,
            Func<CanaryMigrationGate> migrationGate = null, CanaryV2Sender v2Sender = null)
        {
            try
            {
                // An unknown fault name is logged and treated as none.
                var fault = ParseFault(CommandLine.Get(FaultOption));
                // A given delay always wins, even for a faulted run.
                var each = ScheduleDelay(CommandLine.GetInt("sqlitecanarydelay"), fault != CanaryFault.None);
                // One-shot: each Schedule call yields at most one run.
                thread.AddOneShotTimer((long)each.TotalMilliseconds, () =>
                {
                    // The scratch database is disk I/O: it must not run on the
                    // calling thread.
                    Task.Run(() => RunScheduled(product, fault, inProcess, migrationGate, v2Sender));
                }, "sqlite_canary");
            }
            catch (Exception e)
            {
                // Scheduling errors never reach the caller.
                Base.Log.WriteWarning("[sqlite_canary] not scheduled: {0}", e);
            }
        }

        // Five minutes after launch. -sqlitecanarydelay=<seconds> moves it, so a run
        // can be made to trip without waiting. With no delay given, an unfaulted run
        // keeps the five minutes and a faulted one starts at once.
        public static TimeSpan ScheduleDelay(int? commandLineSeconds, bool faulted)
            => commandLineSeconds.HasValue
                ? TimeSpan.FromSeconds(commandLineSeconds.Value)
                : faulted ? TimeSpan.Zero : DefaultDelay;

        public static CanaryFault ParseFault(string text)
        {
            if (string.IsNullOrEmpty(text))
                return CanaryFault.None;
            if (CanaryNames.TryParseFault(text, out var fault))
                return fault;
            Base.Log.WriteWarning("[sqlite_canary] ignoring unknown fault '{0}'", text);
            return CanaryFault.None;
        }

        static void RunScheduled(CanaryProduct product, CanaryFault fault, bool inProcess,
            Func<CanaryMigrationGate> migrationGate, CanaryV2Sender v2Sender)
        {
            try
            {
                // A failed or slow fetch is ignored; whatever bits are already held are read.
                try { Bits.TryUpdate().Wait(BitsFetchLimit); } catch { }

                RunIfEnabled(
                    // An unset bit defaults false.
                    enabled: () => Bits.Get(BitName).GetBool(false),
                    options: () => new CanaryRunOptions
                    {
                        Product = product,
                        Breadcrumb = () => EldelinRegistry.Get(product.ToString(), "sqlite_canary"),
                        // A directory nothing else writes.
                        ScratchDirectory = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Database",
                            "sqlite-canary-" + product.ToString().ToLowerInvariant()),
                        ChildPath = Environment.ProcessPath,
                        Fault = fault,
                        InProcess = inProcess,
                        TimeLimit = TimeLimit,
                        Reporter = new AnalyticsCanaryReporter(v2Sender, null),
                        MigrationGate = migrationGate,
                    },
                    fault: fault);
            }
            catch (Exception e)
            {
                // Nothing from a scheduled run escapes the pool thread.
                Base.Log.WriteWarning("[sqlite_canary] failed: {0}", e);
            }
        }

        // Runs only when enabled() reads true; options() is not asked for otherwise.
        public static CanaryOutcome RunIfEnabled(Func<bool> enabled, Func<CanaryRunOptions> options, CanaryFault fault = CanaryFault.None)
        {
            // enabled is read once, and the logged value is the one acted on.
            bool on = enabled();
            Base.Log.WriteInfo("[sqlite_canary] {0}={1} from_command_line={2} requested={3} fault={4}",
                BitName, on, Bits.IsFromCommandLine(BitName), Bits.HasRequestPrefix(BitPrefix),
                fault == CanaryFault.None ? "none" : fault.Wire());
            // Null means no run took place.
            return on ? new CanaryRun(options()).Run() : null;
        }

        // How long after launch an unfaulted run starts.
        static readonly TimeSpan DefaultDelay = TimeSpan.FromMinutes(5);

        // How long the scheduled run waits for a fresh fetch of the bits before
        // reading them.
        static readonly TimeSpan BitsFetchLimit = TimeSpan.FromSeconds(30);

        // How long a run may take.
        static readonly TimeSpan TimeLimit = TimeSpan.FromSeconds(60);
    }

    public sealed class CanaryRunOptions
    {
        public CanaryProduct Product { get; set; }
        public Func<EldelinRegistry> Breadcrumb { get; set; }
        public string ScratchDirectory { get; set; }
        /// <summary>
        /// The child is this same executable, started again with the canary arguments.
        /// </summary>
        public string ChildPath { get; set; }
        // The work a run does; tests substitute their own.
        public Func<string, CanaryFault, CanaryResult> Steps { get; set; } = CanaryRunner.Run;
        public CanaryFault Fault { get; set; }
        // Run the shared runner in this process instead of in a child process.
        public bool InProcess { get; set; }
        public TimeSpan TimeLimit { get; set; }
        public ICanaryReporter Reporter { get; set; }
        public Func<CanaryMigrationGate> MigrationGate { get; set; }

    }
}
