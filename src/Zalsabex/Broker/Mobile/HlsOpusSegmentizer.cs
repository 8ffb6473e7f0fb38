/*
 * Transcodes a finite 48 kHz, 24-bit stream into Ogg Opus files, one per HLS segment, using a
 * single native encoder that is switched to a new output stream at each segment boundary. The
 * constructor plans the segments, each a whole number of 2880-sample blocks except the last, and
 * creates and configures the encoder. Encode converts each block to float and writes it to the
 * encoder. The encoder returns bytes and end-of-stream events through WriteCallback and
 * CloseCallback, which find the segment's file in _files by the index passed as user data.
 * CloseCallback reports a segment ready, and Dispose releases the encoder.
 */
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    internal class HlsOpusSegmentizer : HlsSegmentizer, IDisposable
    {
        private readonly Stopwatch _sw = new Stopwatch();
        private readonly Zalsabex.Audio.AudioStream _stream;
        private readonly Logger Log;
        private readonly int _bitrate;
        /// <summary>
        /// Kept in fields so the delegates handed to native code stay reachable, and are not
        /// garbage collected, while the encoder can still call them.
        /// </summary>
        private ope_write_func _writeCallback;
        private ope_close_func _closeCallback;
        /// <summary>
        /// Created in the constructor and taken by Dispose, which destroys it at most once.
        /// </summary>
        private IntPtr _enc;
        /// <summary>
        /// Open segment files keyed by segment index: InitSegment adds, CloseCallback removes, and
        /// WriteCallback drops bytes for an index with no entry.
        /// </summary>
        private Dictionary<int, FileStream> _files = new Dictionary<int, FileStream>();
        [StructLayout(LayoutKind.Sequential)]
        public struct OpusEncCallbacks
        {
            public ope_write_func write;
            public ope_close_func close;
        }
        /// <summary>
        /// Native callback signatures; a nonzero return reports an error to the encoder.
        /// </summary>
        public delegate int ope_write_func(IntPtr user_data, IntPtr buf, int len);
        public delegate int ope_close_func(IntPtr user_data);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr ope_encoder_create_callbacks(ref OpusEncCallbacks callbacks, IntPtr user_data, IntPtr comments, int rate, int channels, int family, out int error);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr ope_comments_create();
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern void ope_comments_destroy(IntPtr comments);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int ope_encoder_continue_new_callbacks(IntPtr enc, IntPtr user_data, IntPtr comments);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int ope_encoder_write(IntPtr enc, byte[] pcm, int samples_per_channel);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int ope_encoder_write_float(IntPtr enc, float[] pcm, int samples_per_channel);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int ope_encoder_drain(IntPtr enc);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int ope_encoder_music_setup(IntPtr enc, int bitrate);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern void ope_encoder_destroy(IntPtr enc);

        private const int SampleRate = 48000;
        /// <summary>
        /// Segment lengths and read sizes are both multiples of this block, which is 60 ms at 48
        /// kHz.
        /// </summary>
        private const int SamplesPerBlock = 2880;
        public double TargetDuration { get; }
        public IList<string> ExtraHeaderLines { get { return new string[] { $"#EXT-X-ZALSABEX-MEDIA-FORMAT:ogg/opus" }; } }
        public IList<HlsSegment> Segments { get; } = new List<HlsSegment>();

        public HlsOpusSegmentizer(Logger log, Zalsabex.Audio.AudioStream stream, string dir, double targetDuration, int bitrate)
        {
            Log = log;
            _stream = stream;

            Log.WriteInfo("create segmentizer");

            // resampling here would open our dependencies up to gpl
            if (_stream.Format.SampleRate != SampleRate) throw new InvalidOperationException("opusenc requires 48kHz input");
            // 32bit input also appears to work, but unclear if it actually makes a higher quality ouput
            if (_stream.Format.BitsPerSample != 24) throw new InvalidOperationException("opusenc requires 24bit input");
            // round our segment duration to the nearest block
            int samplesPerTargetDuration = (int)Math.Round(targetDuration * _stream.Format.SampleRate);
            // Truncates down to whole blocks: a 10 s target is 480000 samples, 480000 % 2880 =
            // 1920, so segments are 478080 samples, 9.96 s.
            int roundedSamplesPerTargetDuration = samplesPerTargetDuration - samplesPerTargetDuration % SamplesPerBlock;
            targetDuration = (double)roundedSamplesPerTargetDuration / (double)_stream.Format.SampleRate;
            TargetDuration = targetDuration;

            if (!_stream.DurationSamples.HasValue) throw new InvalidOperationException("can't transcode an endless stream");
            double remainingDuration = (double)_stream.DurationSamples.Value / (double)_stream.Format.SampleRate;
            // Each segment gets the rounded target and the last only the leftover; a leftover
            // under half a sample makes none.
            for (int i = 0; Math.Round(remainingDuration * _stream.Format.SampleRate) > 0; )
            {
                // Named by five-digit zero-padded index, e.g. segment 3 is 00003.opus.
                Segments.Add(new HlsSegment(Log, i, Path.Combine(dir, $"{i:00000}.opus"), $"{i:00000}.opus", Math.Min(remainingDuration, targetDuration)));
                remainingDuration -= targetDuration;
                i++;
            }

            _bitrate = bitrate;

            // Each delegate is stored in its field as it goes into the struct passed to native
            // code.
            OpusEncCallbacks callbacks = new OpusEncCallbacks
            {
                write = _writeCallback = WriteCallback,
                close = _closeCallback = CloseCallback
            };

            var comments = ope_comments_create();
            // The first output stream gets null user data, which both callbacks read as segment
            // index 0.
            _enc = ope_encoder_create_callbacks(ref callbacks, IntPtr.Zero, comments, SampleRate, _stream.Format.Channels, 0, out int error);
            ope_comments_destroy(comments);

            // A null handle or a nonzero error code counts as failure.
            if (_enc == IntPtr.Zero || error != 0)
            {
                throw new Exception($"ope_encoder_create_callbacks failed, err={error}");
            }

            // A failure here throws with the encoder already in _enc, where Dispose can still
            // destroy it.
            error = ope_encoder_music_setup(_enc, bitrate);
            if (error != 0)
            {
                throw new Exception($"ope_encoder_music_setup failed, err={error}");
            }

            Log.WriteInfo($"create segmentizer done with {Segments.Count} segments");
        }

        /// <summary>
        /// Copies len bytes from the native buffer into a new managed array and appends them to the
        /// file of the segment whose index arrives as user_data. Exceptions are logged and returned
        /// as 1 so they do not propagate into native code.
        /// </summary>
        private int WriteCallback(IntPtr user_data, IntPtr buf, int len)
        {
            try
            {
                int index = user_data.ToInt32();
                if (_files.TryGetValue(index, out FileStream stream))
                {
                    byte[] bytes = new byte[len];
                    Marshal.Copy(buf, bytes, 0, len);
                    stream.Write(bytes, 0, len);
                    return 0;
                }
                else
                {
                    Log.WriteWarning($"tried to write non-existant opus file with segmentIndex={index}");
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("while writing to opus file", ex);
                return 1; // error code
            }
        }

        /// <summary>
        /// Runs when the encoder ends one segment's output stream: it logs, closes and forgets that
        /// file, then reports the segment ready. Segments[index] is read first, so an index outside
        /// the list throws and returns 1 through the catch.
        /// </summary>
        private int CloseCallback(IntPtr user_data)
        {
            try
            {
                int index = user_data.ToInt32();
                var seg = Segments[index];
                if (_files.TryGetValue(index, out FileStream stream))
                {
                    Log.WriteTrace($"finished transcoding Opus [{_bitrate / 1000}k]  segment {index} @ {_sw.ElapsedMilliseconds}ms, duration={seg.Duration} length={stream.Position}");
                    stream.Close();
                    _files.Remove(index);
                    seg.NotifyReady();
                    return 0;
                }
                else
                {
                    Log.WriteWarning($"tried to close non-existant opus file with segmentIndex={index}");
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("while closing opus file", ex);
                return 1; // error code
            }
        }

        /// <summary>
        /// Pushes the whole stream through the single encoder, moving to the next segment's output
        /// once the current one has its planned sample count. It then drains the encoder so the
        /// final stream is closed.
        /// </summary>
        public void Encode()
        {
            _sw.Start();

            // Set by InitSegment to the current segment's length in samples.
            int segmentSamplesRemaining = -1;

            void InitSegment(int idx)
            {
                var seg = Segments[idx];
                segmentSamplesRemaining = (int)Math.Round(seg.Duration * _stream.Format.SampleRate);
                _files[idx] = File.Open(seg.Path, FileMode.Create, FileAccess.Write);
            }

            int segmentIndex = 0;
            Zalsabex.Audio.AudioBuffer buffer = new Zalsabex.Audio.AudioBuffer(_stream.Env);
            int error;
            // Holds one block of interleaved floats, the largest a single read can return.
            float[] floatBuffer = new float[SamplesPerBlock * _stream.Format.Channels];
            InitSegment(segmentIndex);
            while (true)
            {
                int samples = _stream.Read(buffer, SamplesPerBlock);
                if (samples == 0) break;
                // Each sample is three little-endian bytes placed in the top 24 bits of an int,
                // then divided by int.MaxValue to land near -1 to 1; for example, bytes 00 00 40
                // give 0x40000000, about 0.5.
                for (int i = 0; i < samples * _stream.Format.Channels; i++)
                {
                    floatBuffer[i] = (float)(((buffer.ByteBuffer[i * 3] << 8) | (buffer.ByteBuffer[i * 3 + 1] << 16) | (buffer.ByteBuffer[i * 3 + 2] << 24)) / 2147483647.0);
                }
                error = ope_encoder_write_float(_enc, floatBuffer, samples);
                if (error != 0)
                {
                    throw new Exception($"ope_encoder_write failed: {error}");
                }
                // Reads ask for one block and every segment but the last spans whole blocks, so
                // with full reads the count lands exactly on zero at each boundary.
                segmentSamplesRemaining -= samples;
                if (segmentSamplesRemaining == 0)
                {
                    segmentIndex++;
                    // After the last segment the loop ends and no more audio is read.
                    if (segmentIndex == Segments.Count) break;

                    // The file is registered before the switch because WriteCallback drops any
                    // bytes sent to an index without a file.
                    InitSegment(segmentIndex);
                    var comments = ope_comments_create();
                    // Ends the current output stream, which runs CloseCallback for it, and starts
                    // a new one whose callbacks receive segmentIndex as user data.
                    error = ope_encoder_continue_new_callbacks(_enc, new IntPtr(segmentIndex), comments);
                    ope_comments_destroy(comments);
                    if (error != 0)
                    {
                        throw new Exception($"ope_encoder_continue_new_callbacks failed: {error}");
                    }
                    if (segmentIndex >= Segments.Count) break;
                }

            }
            error = ope_encoder_drain(_enc); // this seems to flush. det close callnback for the last file
            if (error != 0)
            {
                throw new Exception($"ope_encoder_drain failed: {error}");
            }
            // CloseCallback removes each file it closes, so any entry left here belongs to a
            // segment whose stream was never closed.
            if (_files.Count > 0) throw new Exception("files left open after opus encode");
            Log.WriteInfo($"done encode...");
        }


        public void Dispose()
        {
            // Takes the handle and zeroes the field in one atomic step, so repeated or concurrent
            // calls destroy the encoder only once.
            var enc = Interlocked.Exchange(ref _enc, IntPtr.Zero);
            if (enc != IntPtr.Zero)
                ope_encoder_destroy(enc);
            // A segment that Encode left unfinished (it threw, or the stream ended early) fails,
            // so no reader waits on it forever.
            foreach (var seg in Segments) seg.NotifyFailed(new InvalidOperationException($"opus segment {seg.SegmentIndex} was not encoded"));
        }
    }
}
