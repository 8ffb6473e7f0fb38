/*
 * Checks that ChildProcess hands a started child to the process reaper only when
 * StartInfo.EnableProcessReaper is set, and that disposing the process releases that registration.
 * A recording reaper replaces the static ChildProcess.ProcessReaper for the test and is put back
 * in finally. The ProcessReaper collection stops other tests that touch the same static from
 * running in parallel with this one.
 */
using System;
using System.Collections.Generic;
using Base;
using Xunit;

namespace Zalsabex.Tests.Process
{
    [Collection("ProcessReaper")]
    public class ChildProcessTests
    {
        sealed class RecordingReaper : IProcessReaper
        {
            /// <summary>
            /// Each registration is stored as a (parent pid, child pid) pair. Released counts how
            /// many of the returned handles have been disposed.
            /// </summary>
            public readonly List<(int Parent, int Child)> Reaped = new List<(int, int)>();
            public int Released;

            public IDisposable ReapProcess(int parentpid, int childpid)
            {
                Reaped.Add((parentpid, childpid));
                return new Release(this);
            }

            sealed class Release : IDisposable
            {
                readonly RecordingReaper _r;
                public Release(RecordingReaper r) { _r = r; }
                public void Dispose() { _r.Released++; }
            }
        }

        [Fact]
        public void Start_HandsOnlyReapedChildrenToTheReaperUntilDisposed()
        {
            var old = ChildProcess.ProcessReaper;
            var reaper = new RecordingReaper();
            ChildProcess.ProcessReaper = reaper;
            try
            {
                var reaped = new ChildProcess();
                reaped.StartInfo.FileName = "/bin/sh";
                reaped.StartInfo.Arguments = "-c \"exit 3\"";
                reaped.StartInfo.EnableProcessReaper = true;
                reaped.Start();
                reaped.WaitForExit();

                var plain = new ChildProcess();
                plain.StartInfo.FileName = "/bin/sh";
                plain.StartInfo.Arguments = "-c \"exit 0\"";
                plain.Start();
                plain.WaitForExit();

                Assert.Equal(3, reaped.ExitCode);
                // Only the reaped child is recorded, with this test process as its parent. The
                // plain child never reaches the reaper.
                Assert.Equal(new[] { (Environment.ProcessId, reaped.Id) }, reaper.Reaped);
                // Exiting does not release the registration; only disposing the ChildProcess does.
                Assert.Equal(0, reaper.Released);
                reaped.Dispose();
                plain.Dispose();
                Assert.Equal(1, reaper.Released);
            }
            finally
            {
                // Restored even when an assertion fails, so later tests see the original reaper.
                ChildProcess.ProcessReaper = old;
            }
        }
    }
}
