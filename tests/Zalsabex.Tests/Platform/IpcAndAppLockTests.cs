using System;
using System.Threading.Tasks;
using Xunit;

namespace Zalsabex.Tests.Platform
{
    public class IpcTests
    {
        [Fact]
        public async Task Server_ReceivesWhatTheClientSends()
        {
            string id = "ZalsabexTest" + Guid.NewGuid().ToString("N");
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (IPC.CreateServer(id, m => received.TrySetResult(m)))
            {
                Assert.True(IPC.SendMessage(id, "PING#42"));
                Assert.Equal("PING#42", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void Send_WithNoServer_ReportsNotDelivered()
        {
            Assert.False(IPC.SendMessage("ZalsabexTest" + Guid.NewGuid().ToString("N"), "PING#1"));
        }
    }

    public class AppLockTests
    {
        [Fact]
        public void SecondHolder_IsRefusedUntilTheFirstCloses()
        {
            var first = AppLock.GetAppLock(AppLock.AppLockType.VelneNia);
            Assert.True(first.IsSuccess);
            try
            {
                var second = AppLock.GetAppLock(AppLock.AppLockType.VelneNia);
                Assert.False(second.IsSuccess);
                Assert.Equal(global::Base.Status.QuotaExceeded, second.Status);
                // Another lock type is a lock of its own.
                Assert.True(AppLock.TestAppLock(AppLock.AppLockType.TeldeVel));
            }
            finally
            {
                first.Value.Close();
            }
            Assert.True(AppLock.TestAppLock(AppLock.AppLockType.VelneNia));
        }
    }
}
