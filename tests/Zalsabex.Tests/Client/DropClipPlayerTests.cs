/*
 * Tests DropClipPlayer with a fake decoder and a fake output that only records what it is asked to
 * play. The clip is fetched from a local loopback HTTP service. Load takes a generation number
 * that comes back in the Loaded or Failed event, and the tests wait on that event with a
 * ten-second limit.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using Zalsabex.Client;
using Zalsabex.Tests.Proxies;

namespace Zalsabex.Tests.Client
{
    public class DropClipPlayerTests
    {
        sealed class Decoder : ILocalAudioDecoder
        {
            public bool IsSupported => true;
            public float[] Decode(byte[] data, out LocalAudioFormat format)
            {
                // An empty body counts as undecodable, which the second test uses to reach the
                // Failed path.
                if (data.Length == 0)
                    throw new InvalidOperationException("empty");
                // Any other data decodes to 3000 silent mono frames at 48 kHz, which is 62.5 ms of
                // audio.
                format = new LocalAudioFormat(48000, 1);
                return new float[3000];
            }
        }

        sealed class Output : ILocalAudioOutput
        {
            public bool IsSupported => true;
            public float Volume { get; set; }
            public long PlayedFrames { get; set; }
            public float[] Intro, Loop;
            public event Action<string> Failed;
            public event Action FirstAudio;
            public event Action<LocalAudioSuspension> Suspended;
            public event Action<bool> SuspensionEnded;
            /// <summary>
            /// Play only stores the two sample arrays, so the test can check how the clip was
            /// split.
            /// </summary>
            public void Play(LocalAudioFormat format, float[] introSamples, float[] loopSamples) { Intro = introSamples; Loop = loopSamples; }
            public void Pause() { }
            public void Resume() { }
            public void Stop() { }
        }

        [Fact]
        public async Task Load_FetchesDecodesAndPlaysTheIntroAndLoop()
        {
            using var service = new LoopbackService(200, "audio/mp4", new byte[] { 1, 2, 3 });
            var output = new Output();
            var player = new DropClipPlayer(output, new Decoder());
            var loaded = new TaskCompletionSource<int>();
            player.Loaded += g => loaded.TrySetResult(g);
            player.Load(7, service.BaseUrl + "clip.m4a");
            Assert.Equal(7, await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // 3000 frames at 48 kHz: the 50 ms fade is capped at a third of the clip.
            Assert.Equal(1000, output.Intro.Length);
            Assert.Equal(2000, output.Loop.Length);
            // 4800 frames at 48 kHz is 100 ms heard; the first TakeHeardMs reports it, and the
            // next call reports 0.
            output.PlayedFrames = 4800;
            Assert.Equal(100, player.TakeHeardMs());
            Assert.Equal(0, player.TakeHeardMs());
        }

        [Fact]
        public async Task Load_ReportsAFailedDecodeForItsGeneration()
        {
            using var service = new LoopbackService(200, "audio/mp4", Array.Empty<byte>());
            var output = new Output();
            var player = new DropClipPlayer(output, new Decoder());
            var failed = new TaskCompletionSource<int>();
            player.Failed += (g, why) => failed.TrySetResult(g);
            player.Load(3, service.BaseUrl + "clip.m4a");
            Assert.Equal(3, await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // The output is never asked to play when decoding fails.
            Assert.Null(output.Intro);
        }
    }
}
