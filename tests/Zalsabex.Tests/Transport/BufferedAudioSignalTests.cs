using System;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;
using Xunit;

namespace Zalsabex.Tests.Transport
{
    public class BufferedAudioSignalTests
    {
        /// <summary>
        /// Mono 32-bit at 1000 Hz, so 1 ms is one frame; each frame holds its own index.
        /// </summary>
        sealed class CountingSignal : IAudioSignal
        {
            readonly long _length;
            long _pos;
            public Exception FailAt500;

            public CountingSignal(long length) { _length = length; }

            public StreamFormat Format { get; } = new StreamFormat(1, 32, 1000);
            public bool CanSeek => true;
            public long FramePosition => _pos;
            public long? FrameCount => _length;
            public event IAudioSignal_InfoDelegate Info { add { } remove { } }
            public void Seek(long whichframe) { _pos = whichframe; }
            public void Dispose() { }

            public int Read(byte[] buffer, int offset, int frames)
            {
                if (FailAt500 != null && _pos >= 500)
                    throw FailAt500;
                int n = (int)Math.Min(frames, (FailAt500 != null ? 500 : _length) - _pos);
                for (int i = 0; i < n; i++)
                    BitConverter.GetBytes((int)(_pos + i)).CopyTo(buffer, offset + i * 4);
                _pos += n;
                return n;
            }
        }

        static void Within10s(Action body)
        {
            Assert.True(Task.Run(body).Wait(TimeSpan.FromSeconds(10)), "read blocked");
        }

        static void ReadExpecting(IAudioSignal signal, int from, int to)
        {
            var buf = new byte[7 * 4];
            int next = from;
            while (next < to)
            {
                int n = signal.Read(buf, 0, Math.Min(7, to - next));
                Assert.True(n > 0);
                for (int i = 0; i < n; i++)
                    Assert.Equal(next++, BitConverter.ToInt32(buf, i * 4));
            }
        }

        /// <summary>
        /// The buffer holds 100 frames and refills below 50: a 1000-frame backing read through it
        /// in small reads comes out whole and in order across the refills, then ends with 0.
        /// </summary>
        [Fact]
        public void Reads_ReturnTheBackingFramesInOrder_AcrossRefills()
        {
            Within10s(() =>
            {
                using var signal = new SeekableBufferedAudioSignal("t", new CountingSignal(1000), 100, 0.5, true);
                ReadExpecting(signal, 0, 1000);
                Assert.Equal(0, signal.Read(new byte[4], 0, 1));
                Assert.Equal(1000, signal.FramePosition);
            });
        }

        /// <summary>
        /// A seek drops what was buffered: the next frames are the target's, not the old ones.
        /// </summary>
        [Fact]
        public void Seek_ContinuesFromTheTarget()
        {
            Within10s(() =>
            {
                using var signal = new SeekableBufferedAudioSignal("t", new CountingSignal(1000), 100, 0.5, true);
                ReadExpecting(signal, 0, 30);
                signal.Seek(700);
                Assert.Equal(700, signal.FramePosition);
                ReadExpecting(signal, 700, 760);
            });
        }

        /// <summary>
        /// A failure of the backing comes out after the frames read before it, wrapped so the
        /// zone can tell a missing codec from other errors.
        /// </summary>
        [Fact]
        public void BackingFailure_IsRaisedAfterTheBufferedFrames_AsBufferedReadException()
        {
            Within10s(() =>
            {
                var backing = new CountingSignal(1000) { FailAt500 = new MissingCodecException() };
                using var signal = new SeekableBufferedAudioSignal("t", backing, 100, 0.5, true);
                ReadExpecting(signal, 0, 500);
                var x = Assert.Throws<BufferedReadException>(() => signal.Read(new byte[4], 0, 1));
                Assert.IsType<MissingCodecException>(x.InnerException);
            });
        }

        /// <summary>
        /// Grouped endpoints are grouped by their SRC plan: two plans without a conversion (no
        /// filter type set) hash and compare as one key.
        /// </summary>
        [Fact]
        public void SrcPlansWithoutConversion_GroupAsOneKey()
        {
            var format = new StreamFormat(2, 16, 44100);
            var plans = new[] { new SRCPlan { OriginalFormat = format, InitialSRCFormat = format }, new SRCPlan { OriginalFormat = format, InitialSRCFormat = format } };
            Assert.Single(plans.ToLookup(x => x));
        }
    }
}
