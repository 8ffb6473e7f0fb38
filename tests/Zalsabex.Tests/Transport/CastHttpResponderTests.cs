using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;
using Zalsabex.Http;
using Xunit;

namespace Zalsabex.Tests.Transport
{
    public class CastHttpResponderTests
    {
        /// <summary>
        /// A Cast device's GET of the stream URL gets the stream FLAC-encoded: one second of 16-bit
        /// stereo noise, which FLAC cannot shrink much, gives far more than the FLAC header.
        /// </summary>
        [Fact]
        public async Task HandleHttpRequest_StreamOfOneSecond_ServesItsAudio()
        {
            var format = new StreamFormat(2, 16, 44100);
            var pcm = new AudioBuffer(new AudioEnv());
            pcm.Init(format, 44100);
            new Random(1).NextBytes(pcm.ByteBuffer);
            pcm.SampleCount = 44100;
            var stream = new LiteralStream(pcm.Env, pcm);

            var type = typeof(CastZonePlayer).GetNestedType("CastHttpResponder", BindingFlags.NonPublic);
            var responder = Activator.CreateInstance(type, stream, "/cast");
            var handle = type.GetMethod("HandleHttpRequest");
            using var server = new HttpServer(0, 100, IPAddress.Loopback);
            server.HandleRequest += tx => handle.Invoke(responder, new object[] { tx });
            server.Start();

            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            var body = await client.GetByteArrayAsync("http://127.0.0.1:" + server.BoundPort + "/cast");

            Assert.Equal("fLaC", System.Text.Encoding.ASCII.GetString(body, 0, 4));
            Assert.True(body.Length > 100000, "served " + body.Length + " bytes");
        }
    }
}
