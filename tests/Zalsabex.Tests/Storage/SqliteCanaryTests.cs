/*
 * Drives the SQLite canary through CanaryParent.RunIfEnabled and directly through CanaryRun. A
 * recording reporter collects every outcome that is reported. The first test runs the real
 * scratch-database step in process and expects a pass with a version and free space. The second
 * covers four cases, each with its own outcome: a disabled run, a step that overruns its time
 * limit, a step that throws, and a child program that cannot be started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Sqlite.Canary;
using Xunit;

namespace Zalsabex.Tests.Storage
{
    public class SqliteCanaryTests
    {
        /// <summary>
        /// Outcomes are kept in the order they were reported, so tests can check their count and
        /// identity.
        /// </summary>
        private sealed class RecordingReporter : ICanaryReporter
        {
            public readonly List<CanaryOutcome> Outcomes = new();
            public void Report(CanaryProduct product, CanaryOutcome outcome) => Outcomes.Add(outcome);
        }

        /// <summary>
        /// Each call picks a fresh scratch directory. ChildPath names a file that does not exist,
        /// and the unstartable out-of-process case depends on that.
        /// </summary>
        private static CanaryRunOptions Options(RecordingReporter reporter, Func<string, CanaryFault, CanaryResult> steps, bool inProcess = true) => new CanaryRunOptions
        {
            Product = CanaryProduct.ApplianceWindows,
            ScratchDirectory = Path.Combine(Path.GetTempPath(), "sqlite-canary-test-" + Guid.NewGuid().ToString("N")),
            ChildPath = Path.Combine(Path.GetTempPath(), "no-such-canary-child-" + Guid.NewGuid().ToString("N")),
            InProcess = inProcess,
            TimeLimit = TimeSpan.FromSeconds(30),
            Reporter = reporter,
            Steps = steps,
        };

        [Fact]
        public void EnabledRunWritesAndReadsAScratchDatabaseAndReportsThePass()
        {
            var reporter = new RecordingReporter();
            // Both the enabled check and the options are passed as delegates, so the options are
            // built only if the run is enabled.
            var outcome = CanaryParent.RunIfEnabled(() => true,
                () => Options(reporter, (dir, fault) => CanaryRunner.Run(dir, fault, CanaryEngine.Bundle)));

            Assert.Equal("pass", outcome.Result);
            Assert.NotEqual("", outcome.SqliteVersion);
            Assert.True(outcome.FreeBytes > 0);
            // The returned outcome must be the very object the reporter received, reported exactly
            // once.
            Assert.Same(outcome, Assert.Single(reporter.Outcomes));
        }

        [Fact]
        public void DisabledTimedOutThrowingAndUnstartableRunsEachGiveTheirOwnOutcome()
        {
            var reporter = new RecordingReporter();
            // When disabled, the run returns null without calling the options factory, and the
            // factory that throws proves it was never called.
            Assert.Null(CanaryParent.RunIfEnabled(() => false, () => throw new InvalidOperationException("options must not be read")));

            var slow = Options(reporter, (dir, fault) => { Thread.Sleep(2000); return new CanaryResult(); });
            // The limit is cut to 100 ms, below the step's 2 s sleep, so the run must end as timed
            // out.
            slow.TimeLimit = TimeSpan.FromMilliseconds(100);
            Assert.True(new CanaryRun(slow).Run().TimedOut);

            var throwing = new CanaryRun(Options(reporter, (dir, fault) => throw new IOException("disk gone"))).Run();
            // The exception's message becomes ErrorText, and the failure is put on the in-process
            // step.
            Assert.Equal(("fail", CanaryNames.InProcessStep, "disk gone"), (throwing.Result, throwing.FailedStep, throwing.ErrorText));

            // Steps is null here and the run is out of process, so everything depends on launching
            // the missing ChildPath, which fails at the child-start step.
            var unstartable = new CanaryRun(Options(reporter, null, inProcess: false)).Run();
            Assert.Equal(("fail", CanaryNames.ChildStartStep), (unstartable.Result, unstartable.FailedStep));
            // Each of the three runs that shared this reporter reported exactly once: the
            // timed-out run, the throwing run and the unstartable run.
            Assert.Equal(3, reporter.Outcomes.Count);
        }
    }
}
