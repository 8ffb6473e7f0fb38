using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Eldelin.SOOD;
using Xunit;

namespace Zalsabex.Tests.Discovery
{
    // Servers that the programs start answer SOOD on its fixed port, so these run one at a time.
    [Collection("SOOD port")]
    public class SoodConnectionTests
    {
        /// <summary>
        /// A query sent to this host's SOOD port over loopback reaches the listeners decoded, its
        /// transaction id taken out, and a listener's answer goes back to the sender as a response
        /// packet carrying that transaction id.
        /// </summary>
        [Fact]
        public async Task Query_ReachesListeners_AndTheAnswerGoesBackToTheSender()
        {
            string id = Guid.NewGuid().ToString("N");
            var tid = Guid.NewGuid();
            var heard = new TaskCompletionSource<Dictionary<string, string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            Connection.MessageReceivedDelegate listener = (ip, p, respond) =>
            {
                if (p.TryGetValue("test_query", out var v) && v == id)
                {
                    heard.TrySetResult(new Dictionary<string, string>(p));
                    respond(new Dictionary<string, string> { { "name", "server" } });
                }
            };

            var conn = Connection.Instance;
            conn.MessageReceived += listener;
            try
            {
                conn.Init();
                using var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                byte[] query = Utils.Build(0x51, new Dictionary<string, string> {
                    { "test_query", id }, { "empty", "" }, { "_tid", tid.ToString() } });

                // The receive socket may come up on a pool thread after Init, so the query is
                // repeated until it is heard; repeats of one transaction reach the listeners once.
                for (int i = 0; i < 50 && !heard.Task.IsCompleted; i++)
                {
                    await sender.SendAsync(query, query.Length, new IPEndPoint(IPAddress.Loopback, 9003));
                    await Task.WhenAny(heard.Task, Task.Delay(200));
                }
                var p = await heard.Task.WaitAsync(TimeSpan.FromSeconds(1));

                Assert.Equal(id, p["test_query"]);
                Assert.Equal("", p["empty"]);
                Assert.False(p.ContainsKey("_tid"));

                var answer = await sender.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(Utils.Build(0x52, new Dictionary<string, string> { { "name", "server" }, { "_tid", tid.ToString() } }), answer.Buffer);
            }
            finally
            {
                conn.MessageReceived -= listener;
                conn.Dispose();
            }
        }
    }
}
