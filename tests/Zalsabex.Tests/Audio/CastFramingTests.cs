/*
 * Runs CastClient against FakeDevice, a TLS server on a loopback port that plays the device's side
 * of the framing: a 4-byte big-endian length, then a protobuf CastMessage. The client is created
 * on a one-thread FIFOThreadPool and connected while the device accepts. The first test checks the
 * opening CONNECT frame, then checks that a PING written by the device is answered with PONG. The
 * second test checks that a frame whose declared length exceeds the limit makes the client raise
 * DisconnectedEvent.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.JSONExtensions;
using Google.Protobuf;
using Xunit;
using Zalsabex;
using Zalsabex.Audio.Cast;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Tests.Audio
{
    // The Cast channel as CastClient runs it against a device: TLS on loopback, each CastMessage a
    // protobuf body after a 4-byte big-endian length. The test plays the device's side.
    public class CastFramingTests
    {
        /// <summary>
        /// Accepts a single client. Stream stays null until AcceptAsync has finished the TLS
        /// handshake, so reads and writes must come after it.
        /// </summary>
        sealed class FakeDevice : IDisposable
        {
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            TcpClient _conn;
            public SslStream Stream;

            public FakeDevice() { _listener.Start(); }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public async Task AcceptAsync()
            {
                using var rsa = RSA.Create(2048);
                var req = new CertificateRequest("CN=cast-test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The certificate is valid from a day before now to a day after, so small clock
                // differences do not make it expired or not yet valid.
                using var ephemeral = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                // The certificate is exported and loaded back as PKCS#12, so it comes with its
                // private key in a form SslStream can use as a server certificate.
                var cert = X509CertificateLoader.LoadPkcs12(ephemeral.Export(X509ContentType.Pkcs12), null);
                _conn = await _listener.AcceptTcpClientAsync();
                Stream = new SslStream(_conn.GetStream());
                // Only TLS 1.2 is allowed; no client certificate is requested and no revocation
                // check is made.
                await Stream.AuthenticateAsServerAsync(cert, false, System.Security.Authentication.SslProtocols.Tls12, false);
            }

            public async Task<CastMessage> ReadAsync()
            {
                var len = new byte[4];
                await Stream.ReadExactlyAsync(len);
                // The body buffer is sized from the declared length; ReadExactlyAsync throws if
                // the stream ends before the buffer is full.
                var body = new byte[BinaryPrimitives.ReadInt32BigEndian(len)];
                await Stream.ReadExactlyAsync(body);
                return CastMessage.Parser.ParseFrom(body);
            }

            // Reads frames until one of the namespace with the given payload type arrives.
            public async Task<CastMessage> ReadUntilAsync(string ns, string type)
            {
                while (true)
                {
                    var msg = await ReadAsync();
                    if (msg.Namespace == ns && JSON.JsonDecode(msg.PayloadUtf8) is JDictionary json && json.GetOptString("type") == type)
                        return msg;
                }
            }

            /// <summary>
            /// The declared length is written separately from the body, so a test can announce a
            /// length that differs from what it actually sends.
            /// </summary>
            public async Task WriteFrameAsync(byte[] body, int declaredLength)
            {
                var len = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(len, declaredLength);
                await Stream.WriteAsync(len);
                await Stream.WriteAsync(body);
                await Stream.FlushAsync();
            }

            public Task WriteAsync(CastMessage msg)
            {
                var body = msg.ToByteArray();
                return WriteFrameAsync(body, body.Length);
            }

            public void Dispose()
            {
                Stream?.Dispose();
                _conn?.Dispose();
                _listener.Stop();
            }
        }

        // The client runs on the thread it was made on, as on the server's transport thread: here a
        // one-thread FIFOThreadPool, so its sends go out one frame after another.
        static CastClient NewClient(FIFOThreadPool thread)
        {
            var made = new TaskCompletionSource<CastClient>();
            // The client is created on the pool's thread, not the test's, and the test thread
            // blocks until it is made.
            thread.Enqueue(() => made.SetResult(new CastClient(new CastDeviceData(new MdnsDiscoveryData("cast-test")), TimeProvider.System, false)));
            return made.Task.GetAwaiter().GetResult();
        }

        static async Task<T> Within<T>(Task<T> task)
        {
            var done = await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(20)));
            Assert.True(done == task, "the Cast exchange did not finish in time");
            return await task;
        }

        static async Task Connect(CastClient client, FakeDevice device)
        {
            var connected = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Accepting starts before the client connects, so the device is already waiting when
            // the handshake begins.
            var accept = device.AcceptAsync();
            client.Connect(IPAddress.Loopback, device.Port, r => connected.TrySetResult(r));
            // ContinueWith turns the plain task into a Task<bool> for Within and rethrows any
            // failure of the accept.
            await Within(accept.ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
            Assert.Equal(Status.Success, (await Within(connected.Task)).Status);
        }

        [Fact]
        public async Task FramesTravelBothWaysThroughTheChannels()
        {
            using var thread = new FIFOThreadPool(1);
            using var device = new FakeDevice();
            using var client = NewClient(thread);
            await Connect(client, device);

            // The client opens its virtual connection first.
            var connect = await Within(device.ReadAsync());
            Assert.Equal("urn:x-cast:com.google.cast.tp.connection", connect.Namespace);
            Assert.Equal("sender-0", connect.SourceId);
            Assert.Equal("receiver-0", connect.DestinationId);
            Assert.Equal(CastMessage.Types.PayloadType.String, connect.PayloadType);
            Assert.Equal("CONNECT", ((JDictionary)JSON.JsonDecode(connect.PayloadUtf8)).GetOptString("type"));

            // A PING framed by the device reaches the heartbeat channel, which answers PONG.
            await device.WriteAsync(new CastMessage
            {
                ProtocolVersion = CastMessage.Types.ProtocolVersion.Castv210,
                SourceId = "receiver-0",
                DestinationId = "sender-0",
                Namespace = "urn:x-cast:com.google.cast.tp.heartbeat",
                PayloadType = CastMessage.Types.PayloadType.String,
                PayloadUtf8 = "{\"type\":\"PING\"}",
            });
            // Any frame before the PONG is skipped, so the test does not depend on what else the
            // client sends in the meantime.
            var pong = await Within(device.ReadUntilAsync("urn:x-cast:com.google.cast.tp.heartbeat", "PONG"));
            Assert.Equal("sender-0", pong.SourceId);
            Assert.Equal("receiver-0", pong.DestinationId);
        }

        [Fact]
        public async Task AFrameLargerThanTheLimitEndsTheConnection()
        {
            using var thread = new FIFOThreadPool(1);
            using var device = new FakeDevice();
            using var client = NewClient(thread);
            var disconnected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is attached before connecting, so a disconnect cannot be missed.
            client.DisconnectedEvent += () => disconnected.TrySetResult(true);
            await Connect(client, device);

            // 1 MiB is the largest message the client takes; the length alone decides.
            await device.WriteFrameAsync(new byte[16], (1 << 20) + 1);
            Assert.True(await Within(disconnected.Task));
        }
    }
}
