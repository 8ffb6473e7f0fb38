/*
 * Transcodes a finite audio stream into a series of Ogg FLAC files, one per HLS segment. The
 * constructor plans every segment up front from the stream's length: each is the rounded target
 * duration long, except a shorter last one. Encode then reads the stream in blocks, unpacks and
 * rescales the samples, and feeds them to a fresh native FLAC encoder for each segment. That
 * encoder's write callback streams bytes into the current segment's file. Segments are reported
 * ready one at a time as their files are finished, and all are reported failed if encoding throws.
 */
using Zalsabex.Audio;
using Zalsabex.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Eldelin.Broker.Mobile;


namespace Zalsabex.Broker.Mobile
{
    internal class HlsFlacSegmentizer : HlsSegmentizer, IDisposable
    {
        /// <summary>
        /// Bindings to the libFLAC stream encoder in the native media library. The Ogg init call
        /// delivers output only through the managed write callback; the read, seek, tell and
        /// metadata callbacks are passed as null.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_init_ogg_stream(IntPtr encoder, IntPtr read_callback, FLAC__StreamEncoderWriteCallback write_cb, IntPtr seek_callback, IntPtr tell_callback, IntPtr metadata_callback, IntPtr client_data);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr FLAC__stream_encoder_new();
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, int[] buffer, int samples);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_finish(IntPtr encoder);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_get_state(IntPtr encoder);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_delete(IntPtr encoder);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, int channels);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, int channels);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, int channels);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, int channels);

        private readonly AudioStream _stream;

        private readonly Logger Log;

        public double TargetDuration { get; }
        /// <summary>
        /// A playlist tag naming the segments' container and codec; each get builds a new array.
        /// </summary>
        public IList<string> ExtraHeaderLines { get { return new string[] { "#EXT-X-ZALSABEX-MEDIA-FORMAT:ogg/flac" }; } }
        /// <summary>
        /// Filled by the constructor; Encode indexes it by segment number and treats its count as
        /// the end of encoding.
        /// </summary>
        public IList<HlsSegment> Segments { get; } = new List<HlsSegment>();

        public HlsFlacSegmentizer(Logger log, AudioStream stream, string dir, double targetDuration)
        {
            Log = log;
            _stream = stream;

            // we expect the audio to have a fractional number of samples at the target rate, so round
            targetDuration = Math.Round(targetDuration * _stream.Format.SampleRate) / _stream.Format.SampleRate;
            TargetDuration = targetDuration;

            // Planning a finite segment list needs a known length, so a stream without one is
            // rejected before any segment exists.
            if (!_stream.DurationSamples.HasValue) throw new InvalidOperationException("can't transcode an endless stream");
            double remainingDuration = (double)_stream.DurationSamples.Value / (double)_stream.Format.SampleRate;
            // The last segment gets only the leftover, e.g. 25 s at a 10 s target gives 10, 10 and
            // 5. A remainder that rounds to no whole sample produces no segment.
            for (int i = 0; Math.Round(remainingDuration * _stream.Format.SampleRate) > 0; )
            {
                // Each file is named by its five-digit zero-padded index; for example, segment 7
                // is written to 00007.ogg under dir and listed by the bare name.
                Segments.Add(new HlsSegment(Log, i, Path.Combine(dir, $"{i:00000}.ogg"), $"{i:00000}.ogg", Math.Min(remainingDuration, targetDuration)));
                remainingDuration -= targetDuration;
                i++;
            }
        }

        public void Encode()
        {
            // Stays zero whenever no segment is open; InitSegment and FinalizeSegment check it to
            // keep their calls strictly paired.
            IntPtr flacEncoder = IntPtr.Zero;
            FileStream? segmentFileStream = null;
            try
            {
                var sw = Stopwatch.StartNew();
                int segmentIndex = 0;
                int segmentRemaining = 0;
                FLAC__StreamEncoderWriteCallback writeCallback;

                AudioBuffer buffer = new AudioBuffer(_stream.Env);
                DspHelper dsp = new DspHelper(_stream.Format.BitsPerSample, _stream.Format.Channels);
                int[] dspBuf = Array.Empty<int>();

                // Reused by every write callback and grown only when a write is larger than any
                // before it.
                byte[] fileWriteBuffer = Array.Empty<byte>();

                // Opens segment idx: sets its sample budget, creates or truncates its file, and
                // builds a new encoder configured with the stream's channel count, bit depth and
                // rate.
                void InitSegment(int idx)
                {
                    var seg = Segments[idx];
                    // Rounds to whole samples, as the product may fall just short of one.
                    segmentRemaining = (int)Math.Round(seg.Duration * _stream.Format.SampleRate);

                    if (flacEncoder != IntPtr.Zero) throw new InvalidOperationException("flacEncoder should not be null");
                    flacEncoder = FLAC__stream_encoder_new();

                    segmentFileStream = File.Open(seg.Path, FileMode.Create, FileAccess.Write);

                    FLAC__stream_encoder_set_channels(flacEncoder, _stream.Format.Channels);
                    FLAC__stream_encoder_set_bits_per_sample(flacEncoder, _stream.Format.BitsPerSample);
                    FLAC__stream_encoder_set_sample_rate(flacEncoder, _stream.Format.SampleRate);
                    FLAC__stream_encoder_set_compression_level(flacEncoder, 6);
                    int state;
                    // The lambda captures the segmentFileStream variable, not its current value,
                    // so it always writes to whichever file is open. Returning 0 reports success
                    // to libFLAC. A nonzero init status aborts, with the encoder state in the
                    // message.
                    if ((state = FLAC__stream_encoder_init_ogg_stream(flacEncoder, IntPtr.Zero, writeCallback = (IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data) =>
                        {
                            if (fileWriteBuffer.Length < (int)bytes) fileWriteBuffer = new byte[(int)bytes];
                            Marshal.Copy(buffer, fileWriteBuffer, 0, (int)bytes);
                            segmentFileStream.Write(fileWriteBuffer, 0, (int)bytes);
                            return 0;
                        }, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero)) != 0)
                    {
                        throw new InvalidOperationException("flac encoder init failed:" + FLAC__stream_encoder_get_state(flacEncoder));
                    }
                }

                // Finishing flushes the remaining frames through the write callback, so the file
                // is closed only after finish and delete. Clearing flacEncoder lets the next
                // InitSegment create a new encoder.
                void FinalizeSegment(int idx)
                {
                    var seg = Segments[idx];
                    if (flacEncoder == IntPtr.Zero) throw new InvalidOperationException("flacEncoder should be NULL");
                    FLAC__stream_encoder_finish(flacEncoder);
                    FLAC__stream_encoder_delete(flacEncoder);
                    flacEncoder = IntPtr.Zero;
                    Log.WriteTrace($"finished transcoding FLAC segment {idx} @ {sw.ElapsedMilliseconds}ms, duration={seg.Duration} length={segmentFileStream.Position}");
                    segmentFileStream.Close();
                    seg.NotifyReady();
                }

                InitSegment(segmentIndex);

                // Each pass reads up to 4096 samples per channel; the inner loop can cross into
                // the next segment within one read.
                while (segmentIndex != Segments.Count)
                {
                    int bufferOffset = 0;

                    int samples = _stream.Read(buffer, 4096);
                    if (samples == 0) break;
                    do
                    {
                        // Splits a read at a segment boundary. For example, with 1000 samples left
                        // in the segment and 4096 read, 1000 go here and the other 3096 start the
                        // next segment at the byte offset just past them.
                        int samplesThisTime = Math.Min(segmentRemaining, samples);
                        dsp.EnsureDspBuf(ref dspBuf, samplesThisTime);
                        dsp.UnpackTo32(buffer.ByteBuffer, bufferOffset, samplesThisTime, dspBuf, true);
                        // The arithmetic right shift by 32 minus BitsPerSample brings each 32-bit
                        // value down to the bit depth given to the encoder, keeping its sign;
                        // 16-bit audio shifts by 16.
                        for (int i = 0; i < samplesThisTime * _stream.Format.Channels; i++)
                            dspBuf[i] >>= (32 - _stream.Format.BitsPerSample);
                        // Advances by the bytes these samples occupy in the source buffer, which
                        // uses the stream's own packing rather than 32-bit ints.
                        bufferOffset += AudioStreamUtil.ComputeByteBufferSize(_stream.Format, samplesThisTime);
                        FLAC__stream_encoder_process_interleaved(flacEncoder, dspBuf, samplesThisTime);
                        segmentRemaining -= samplesThisTime;
                        samples -= samplesThisTime;
                        if (segmentRemaining == 0)
                        {
                            FinalizeSegment(segmentIndex);
                            // Once the last segment is finished, any samples left in this read are
                            // dropped and the outer loop ends too.
                            if (++segmentIndex == Segments.Count) break;
                            InitSegment(segmentIndex);
                        }
                    } while (samples > 0);
                }
                // A stream that ends short of its planned length ends the segment being encoded
                // there, and fails every later one.
                if (segmentIndex != Segments.Count) FinalizeSegment(segmentIndex++);
                if (segmentIndex != Segments.Count) throw new EndOfStreamException($"stream ended before segment {segmentIndex}");
            }
            catch (Exception e)
            {
                // Each segment not yet ready fails with the error, so no reader waits on it forever.
                foreach (var seg in Segments) seg.NotifyFailed(e);
                // Rethrown after the segments are notified, so the caller still sees the original
                // failure.
                throw;
            }
            finally
            {
                // The encoder is non-null here only if Encode failed mid-segment. It is deleted
                // without finishing, and the segment has failed above.
                if (flacEncoder != IntPtr.Zero)
                {
                    FLAC__stream_encoder_delete(flacEncoder);
                    segmentFileStream?.Close();
                }
            }
        }

        /// <summary>
        /// Nothing to release here, as Encode creates and frees its encoder and files itself.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Matches libFLAC's write callback with Cdecl; bytes is pointer-sized, hence the int casts
        /// in the callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FLAC__StreamEncoderWriteCallback(IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data);
    }
}
