/*
 * Checks a request and answer between two IPC servers with unique names, a send that no server
 * receives, and an app lock that refuses a second holder of its type until the first is closed.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Zalsabex.Tests.Platform
{
    public class IpcTests
    {
        /// <summary>
        /// The goer's ping and the server's answer, as the programs exchange them: the server's
        /// handler answers on the goer's own channel, from inside the handler.
        /// </summary>
        [Fact]
        public async Task Server_AnswersWhatTheClientSends()
        {
            string id = "ZalsabexTest" + Guid.NewGuid().ToString("N");
            string goer = id + "Goer";
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the
            // handler's thread when the result is set.
            var answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (IPC.CreateServer(goer, m => answered.TrySetResult(m)))
            using (IPC.CreateServer(id, m => IPC.SendMessage(goer, "OK" + m.Substring(m.IndexOf('#')))))
            {
                // The id server sends "OK" plus the text from '#' onward to the goer server, so
                // "GOER-PING#42" comes back as "OK#42".
                Assert.True(IPC.SendMessage(id, "GOER-PING#42"));
                Assert.Equal("OK#42", await answered.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void Send_WithNoServer_ReportsNotDelivered()
        {
            // No server listens on a newly made GUID name, so SendMessage returns false.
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
                // The final TestAppLock check depends on this Close having released the first
                // lock.
                first.Value.Close();
            }
            Assert.True(AppLock.TestAppLock(AppLock.AppLockType.VelneNia));
        }
    }
}
