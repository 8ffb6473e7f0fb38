using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Sqlite.Canary
{
    // One run of the canary as its options say: the steps run in a child of ChildPath (which
    // prints one JSON line) or, with InProcess, here on a pool thread. A run past TimeLimit reads
    // "timed_out" (the child is killed). The outcome is reported and returned.
    public sealed class CanaryRun
    {
        readonly CanaryRunOptions _options;

        public CanaryRun(CanaryRunOptions options)
        {
            _options = options;
        }

        public CanaryOutcome Run()
        {
            var o = _options;
            var outcome = new CanaryOutcome { InProcess = o.InProcess, Fault = o.Fault };
            var breadcrumb = o.Breadcrumb?.Invoke();
            // Left as "running" if the run takes this process down with it.
            breadcrumb?.TrySetString("running", out _);
            var sw = Stopwatch.StartNew();

            try
            {
                Directory.CreateDirectory(o.ScratchDirectory);
                outcome.FreeBytes = FreeBytes(o.ScratchDirectory);
                outcome.MigrationGate = Gate(o.MigrationGate);

                if (o.InProcess)
                    RunInProcess(outcome);
                else
                    RunChild(outcome);
            }
            catch (Exception e)
            {
                outcome.Result = "fail";
                outcome.ErrorText = e.Message;
            }

            if (outcome.ElapsedMs == 0)
                outcome.ElapsedMs = sw.ElapsedMilliseconds;
            breadcrumb?.TrySetString(outcome.Result, out _);
            o.Reporter?.Report(o.Product, outcome);
            return outcome;
        }

        void RunInProcess(CanaryOutcome outcome)
        {
            var steps = Task.Run(() => _options.Steps(_options.ScratchDirectory, _options.Fault));
            try
            {
                if (!steps.Wait(_options.TimeLimit))
                {
                    outcome.Result = "timed_out";
                    return;
                }
            }
            catch (AggregateException e)
            {
                outcome.Result = "fail";
                outcome.FailedStep = CanaryNames.InProcessStep;
                outcome.ErrorText = e.InnerException?.Message ?? e.Message;
                return;
            }
            Copy(steps.Result, outcome);
        }

        void RunChild(CanaryOutcome outcome)
        {
            var start = new ProcessStartInfo(_options.ChildPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            start.ArgumentList.Add(CanaryChild.ArgumentPrefix + _options.ScratchDirectory);
            if (_options.Fault != CanaryFault.None)
                start.ArgumentList.Add(CanaryChild.FaultPrefix + _options.Fault.Wire());

            Process child;
            try
            {
                child = Process.Start(start) ?? throw new InvalidOperationException("no process started");
            }
            catch (Exception e)
            {
                outcome.Result = "fail";
                outcome.FailedStep = CanaryNames.ChildStartStep;
                outcome.ErrorText = e.Message;
                return;
            }

            using (child)
            {
                var stdout = child.StandardOutput.ReadToEndAsync();
                if (!child.WaitForExit(_options.TimeLimit))
                {
                    try { child.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
                    outcome.Result = "timed_out";
                    return;
                }
                child.WaitForExit();
                outcome.ChildExitCode = child.ExitCode;

                // The child prints one line; a crashed child prints none, or part of one.
                CanaryResult result = null;
                foreach (var line in stdout.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    result = CanaryResult.TryParse(line) ?? result;

                if (result == null)
                {
                    outcome.Result = "fail";
                    outcome.ErrorText = "child exited with code " + child.ExitCode + " and no result";
                    return;
                }
                Copy(result, outcome);
            }
        }

        static void Copy(CanaryResult result, CanaryOutcome outcome)
        {
            outcome.CanaryVersion = result.CanaryVersion;
            outcome.Result = result.Result;
            outcome.FailedStep = result.FailedStep;
            outcome.ErrorCode = result.ErrorCode;
            outcome.ErrorText = result.ErrorText;
            outcome.SqliteVersion = result.SqliteVersion;
            outcome.Zipvfs = result.Zipvfs;
            outcome.ElapsedMs = result.ElapsedMs;
        }

        static CanaryMigrationGate Gate(Func<CanaryMigrationGate> gate)
        {
            if (gate == null)
                return null;
            try
            {
                return gate();
            }
            catch (Exception e)
            {
                Base.Log.WriteWarning("[sqlite_canary] migration gate failed: {0}", e);
                return new CanaryMigrationGate { Verdict = CanaryMigrationGate.Error };
            }
        }

        static long FreeBytes(string directory)
        {
            try
            {
                return new DriveInfo(Path.GetFullPath(directory)).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
