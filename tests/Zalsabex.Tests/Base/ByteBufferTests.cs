/*
 * Checks ByteBuffer, whose references are taken with Retain and given back with Release, through
 * the things that produce it: an HTTP body result, ByteBufferStream, files and FileSignature. The
 * last test checks the census that counts live buffers. Each test releases the buffers it takes,
 * so the census test sees only its own buffers change the count.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Base;
using Xunit;

namespace Zalsabex.Tests.Foundation
{
    // The census counts every buffer in the process, so these tests run alone, after the others.
    [CollectionDefinition("ByteBuffer census", DisableParallelization = true)]
    public class ByteBufferCensusCollection { }

    [Collection("ByteBuffer census")]
    public class ByteBufferTests
    {
        [Fact]
        public async Task ResponseBody_ReadsIntoBufferOfItsLength()
        {
            // Random bytes from a fixed seed, so a failure repeats exactly.
            var body = new byte[100_000];
            new Random(7).NextBytes(body);
            var buf = await new BodyResult(body).GetByteBufferAsync();
            Assert.Equal(body.Length, buf.Length);
            Assert.Equal(body, buf.ToArray());
            using var s = buf.ToStream();
            // Asks for one byte more than the body; ReadBytes returns only what the stream holds,
            // so equality shows the stream ends at the buffer's Length.
            Assert.Equal(body, new BinaryReader(s).ReadBytes(body.Length + 1));
            buf.Release();
        }

        [Fact]
        public void StreamBuffer_HoldsOnlyWhatWasWrittenAndOutlivesTheStreamWhenRetained()
        {
            ByteBuffer kept;
            using (var s = new ByteBufferStream())
            {
                s.Append(new byte[] { 1, 2, 3 });
                s.Append(ByteBuffer.Get(new byte[] { 4, 5 }));
                Assert.Equal(5, s.Buffer.Length);
                // Data may be a larger backing array; Length, not Data.Length, is the count of
                // bytes written.
                Assert.True(s.Buffer.Data.Length >= 5);
                // The extra reference keeps the buffer alive after the stream is disposed; the
                // Release at the end balances it.
                kept = s.Buffer.Retain();
            }
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, kept.ToArray());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, kept.AsSpan().ToArray());
            kept.Release();
        }

        [Fact]
        public void File_WriteThenReadGivesSameBytes()
        {
            var path = Path.Combine(Path.GetTempPath(), "bytebuffer-" + Guid.NewGuid().ToString("N"));
            try
            {
                // A 3-byte buffer; the unset middle byte reads back as 0.
                var b = ByteBuffer.Get(3L);
                b.Data[0] = 9; b.Data[2] = 7;
                b.WriteToFile(path);
                var back = ByteBuffer.FromFile(path);
                Assert.Equal(new byte[] { 9, 0, 7 }, back.ToArray());
                // Asking for zero bytes gives a buffer of length 0.
                Assert.Equal(0, ByteBuffer.Get(0).Length);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(1000)]
        [InlineData(200_000)]
        public void FileSignature_IsTheSameFromBufferBytesAndFile(int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            var path = Path.Combine(Path.GetTempPath(), "signature-" + Guid.NewGuid().ToString("N"));
            try
            {
                File.WriteAllBytes(path, data);
                var fromBytes = global::Base.IO.FileSignature.Get(data);
                Assert.Equal(20, fromBytes.Length);
                // Signatures of the array, a buffer over it and the file written from it must all
                // match.
                Assert.Equal(fromBytes, global::Base.IO.FileSignature.Get(ByteBuffer.Get(data)));
                Assert.Equal(fromBytes, global::Base.IO.FileSignature.Get(path));
                // Flipping one bit in the middle must change the signature, for both the small and
                // the large input.
                data[size / 2] ^= 1;
                Assert.NotEqual(fromBytes, global::Base.IO.FileSignature.Get(data));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Census_CountsBuffersUntilTheirLastReleaseButNeverEmpty()
        {
            // The census is switched off again in finally, so a failing assert leaves it off.
            ByteBuffer.EnableCensus = true;
            try
            {
                var before = ByteBuffer.CensusOutstanding;
                var b = ByteBuffer.Get(16);
                // b now holds two references, and retaining Empty must not add to the count.
                b.Retain();
                ByteBuffer.Empty.Retain();
                // One buffer is counted once, however many references it holds.
                Assert.Equal(before + 1, ByteBuffer.CensusOutstanding);
                b.Release();
                // Still counted after one release, because a reference remains.
                Assert.Equal(before + 1, ByteBuffer.CensusOutstanding);
                b.Release();
                ByteBuffer.Empty.Release();
                Assert.Equal(before, ByteBuffer.CensusOutstanding);
            }
            finally
            {
                ByteBuffer.EnableCensus = false;
            }
        }
    }
}
