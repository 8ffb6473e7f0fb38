/*
 * Each builder writes a file at path and returns that same path, so callers can pass the result
 * straight on. The WAV and MP3 builders assemble headers with BinaryWriter, whose integers are
 * little-endian. The FLAC builder asserts Success at every encoder and tag-service step, so a
 * failure stops the test there.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Zalsabex.Audio;
using Zalsabex.Media;
using Xunit;

namespace Zalsabex.Tests.Music
{
    /// <summary>
    /// Tagged audio files made here, for the library to import: a WAV tone with a RIFF INFO list,
    /// an MP3 of silent frames behind an ID3v2.3 tag, both written byte by byte, and a FLAC made by
    /// the project's FLAC encoder and tagged by its UpdateTags.
    /// </summary>
    internal static class TaggedFiles
    {
        /// <summary>
        /// Sample rate for the WAV and the default for the FLAC.
        /// </summary>
        const int Rate = 44100;

        public static string Wav(string path, string title, string artist, string album, int track, int seconds = 2)
        {
            // An INFO subchunk is its id, a length that counts the text and its terminating zero,
            // then that text padded to an even size. For example, "Aria" gives length 5, padded to
            // 6 bytes.
            static byte[] Sub(string id, string v)
            {
                var b = Encoding.UTF8.GetBytes(v + "\0");
                var padded = b.Length % 2 == 0 ? b : b.Append((byte)0).ToArray();
                return Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(b.Length)).Concat(padded).ToArray();
            }
            // The LIST body begins with the "INFO" form type, followed by the subchunks.
            var info = Encoding.ASCII.GetBytes("INFO").Concat(Sub("INAM", title)).Concat(Sub("IART", artist))
                .Concat(Sub("IPRD", album)).Concat(Sub("ITRK", track.ToString())).ToArray();
            int frames = Rate * seconds;
            using var w = new BinaryWriter(File.Create(path));
            // The RIFF size counts everything after the size field: "WAVE" 4, the fmt chunk 24,
            // the LIST header 8 plus info, and the data header 8 plus frames × 4 sample bytes.
            w.Write("RIFF"u8.ToArray()); w.Write(4 + 24 + 8 + info.Length + 8 + frames * 4); w.Write("WAVE"u8.ToArray());
            // The fmt chunk has 16 bytes: PCM format 1 and 2 channels.
            w.Write("fmt "u8.ToArray()); w.Write(16); w.Write((short)1); w.Write((short)2);
            // Byte rate is Rate × 4 and block align is 4 bytes, since each frame holds two 16-bit
            // samples.
            w.Write(Rate); w.Write(Rate * 4); w.Write((short)4); w.Write((short)16);
            w.Write("LIST"u8.ToArray()); w.Write(info.Length); w.Write(info);
            w.Write("data"u8.ToArray()); w.Write(frames * 4);
            // The left channel is a 440 Hz sine at amplitude 8000 and the right channel is silent.
            for (int i = 0; i < frames; i++) { w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / Rate))); w.Write((short)0); }
            return path;
        }

        public static string Mp3(string path, string title, string artist, string album, int track, int frames = 80)
        {
            // A frame is a 4-character id, a 4-byte size, two zero flag bytes, then a body of
            // encoding byte 3 followed by UTF-8 text. The size counts that encoding byte.
            static byte[] Frame(string id, string v)
            {
                var b = new byte[] { 3 }.Concat(Encoding.UTF8.GetBytes(v)).ToArray();
                // BitConverter follows host byte order; reversing gives the most significant byte
                // first on a little-endian host.
                var size = BitConverter.GetBytes(b.Length); Array.Reverse(size);
                return Encoding.ASCII.GetBytes(id).Concat(size).Concat(new byte[2]).Concat(b).ToArray();
            }
            var body = Frame("TIT2", title).Concat(Frame("TPE1", artist)).Concat(Frame("TALB", album)).Concat(Frame("TRCK", track.ToString())).ToArray();
            int n = body.Length;
            using var w = new BinaryWriter(File.Create(path));
            // "ID3", version 3.0 and zero flags, then the tag size in four 7-bit groups, highest
            // first. For example, n = 300 is written as 0, 0, 2, 44.
            w.Write("ID3"u8.ToArray()); w.Write(new byte[] { 3, 0, 0, (byte)(n >> 21 & 127), (byte)(n >> 14 & 127), (byte)(n >> 7 & 127), (byte)(n & 127) });
            w.Write(body);
            // MPEG-1 layer III, 128 kbit/s, 44.1 kHz, joint stereo: 417 bytes a frame, all silence.
            for (int i = 0; i < frames; i++) { w.Write(new byte[] { 0xFF, 0xFB, 0x90, 0x64 }); w.Write(new byte[413]); }
            return path;
        }

        public static string Flac(string path, string title, string artist, string album, int track, int seconds = 2, string albumartist = null, byte[] cover = null, int rate = Rate)
        {
            // frames counts samples per channel.
            int frames = rate * seconds;
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.AudioCompressionService.CreateFileEncoder(path, EncodeFormat.Flac, new StreamFormat(2, 16, rate), frames, out var encoder));
            using (encoder)
            {
                // Interleaved buffer with two ints per frame, left then right.
                var buf = new int[frames * 2];
                for (int i = 0; i < frames; i++)
                    buf[i * 2] = (int)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)) << 16;
                Assert.Equal(Status.Success, encoder.Write(buf, frames));
                Assert.Equal(Status.Success, encoder.Finish());
            }
            // Tags are written after the encoder is disposed, onto the finished file.
            var tags = new Tags();
            tags.Add("title", title);
            tags.Add("artist", artist);
            tags.Add("album", album);
            tags.Add("tracknumber", track.ToString());
            if (albumartist != null)
                tags.Add("albumartist", albumartist);
            // The cover is wrapped only when one is given; otherwise null is passed.
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(path, tags, cover == null ? null : Base.ByteBuffer.Get(cover), false, null));
            return path;
        }
    }
}
