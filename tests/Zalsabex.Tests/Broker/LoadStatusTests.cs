/*
 * Checks that LoadStatus stays in startup when a backup ends before the library reports itself
 * loaded. The test swaps in a context that runs posts inline and holds a MiscThread mutation
 * around the status's calls, and restores both in finally even when the assert fails.
 */
using System.Threading;
using Zalsabex.Broker;
using Zalsabex.Concurrency;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class LoadStatusTests
    {
        // Runs each post at once, so the status's notifications land before the asserts.
        sealed class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        [Fact]
        public void LoadStatus_BackupEndsWhileLibraryStillLoading_KeepsStartup()
        {
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            SharedState<MiscThread>.BeginMutation();
            try
            {
                var status = new LoadStatus(null);
                status.NotifyIsTransportLoading(false);
                status.NotifyIsBackupInProgress(true);
                // Only the transport and backup flags change; nothing here reports the library
                // done, so startup must hold after the backup ends.
                status.NotifyIsBackupInProgress(false);

                Assert.True(status.IsStartup);
            }
            finally
            {
                SharedState<MiscThread>.EndMutation();
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }
    }
}
