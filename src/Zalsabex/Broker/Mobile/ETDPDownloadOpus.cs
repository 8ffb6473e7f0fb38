/*
 * Transcodes one track to Opus on a background worker. The constructor checks the quality, opens a
 * 48 kHz 24-bit TranscodeStream over the source and records format metadata. It then creates a
 * native Opus encoder whose write and close callbacks push pages into the base class queue.
 * WorkerMethod calls FeedEncoder repeatedly; each call reads a block of PCM, converts it to floats
 * and hands it to the encoder. This goes on until the stream ends, an error is signalled or the
 * download is cancelled. The encoder is destroyed on the worker once that loop stops.
 */
using Eldelin.Broker.Mobile;
namespace Zalsabex.Broker.Mobile
{
    using System;
    using System.Runtime.InteropServices;
    using Base;
    using Zalsabex.Audio;
    using Zalsabex.Http;

    internal class ETDPDownloadOpus : EncoderHelper
    {
        /// <summary>
        /// Holds the source element followed by the encoding step; it is published as the
        /// signal_path metadata.
        /// </summary>
        private JList signalPath = new JList();
        private TranscodeStream audioStream;
        /// <summary>
        /// Native encoder handle: zero until the constructor creates it, and set back to zero after
        /// the worker destroys it.
        /// </summary>
        private nint encoder = IntPtr.Zero;
        /// <summary>
        /// The delegates passed to native code are also kept in these fields, so the garbage
        /// collector cannot reclaim them while the encoder may still call back through their
        /// function pointers.
        /// </summary>
        private ope_write_func _writeCallback;
        private ope_close_func _closeCallback;
        private bool audioStreamEOF;

        private const int sampleRate = 48000;
        private const int bitsPerSample = 24;
        private const bool enforceBitsPerSample = true;
        /// <summary>
        /// 60 ms at 48 kHz gives 48000 / 1000 * 60 = 2880 samples per channel per read, the largest
        /// Opus frame.
        /// </summary>
        private const int samplesPerBlock = 48000 / 1000 * 60;  // opus frames are <=60ms

        public ETDPDownloadOpus(
            long trackId,
            string filePath_,
            JDictionary formatDetails,
            Quality quality_,
            JDictionary sourceElement,
            HttpTransaction tx) : base(trackId, filePath_, formatDetails, quality_, tx)
        {
            // Only the two lossy qualities are accepted; any other quality throws before anything
            // is opened.
            if (this.quality != Quality.LossyHigh && this.quality != Quality.Lossy)
            {
                throw new InvalidOperationException($"invalid quality for opus encoder: {this.quality}");
            }

            this.signalPath.Add(sourceElement);
            AudioEnv audioEnv = new AudioEnv(null, null);
            this.audioStream = new TranscodeStream(
                audioEnv,
                this.filePath,
                this.signalPath,
                ETDPDownloadOpus.sampleRate,
                ETDPDownloadOpus.bitsPerSample,
                ETDPDownloadOpus.enforceBitsPerSample);
            // The encoder is created at a fixed 48 kHz, so any other rate is rejected. Returning
            // early here leaves the worker thread unstarted.
            if (this.audioStream.Format.SampleRate != ETDPDownloadOpus.sampleRate)
            {
                SignalError(
                    HttpStatusCode.InternalServerError,
                    "TranscodeStream generated an unexpected sample rate");
                return;
            }

            // Lossy maps to 96 kbps and LossyHigh to 256 kbps; the description then reads, for
            // example, "Opus 48kHz 2ch 96kbps".
            int targetBitRate = this.quality == Quality.Lossy ? 96_000 : 256_000;
            this.signalPath.Add(
                new JDictionary()
                {
                    {"type", "encoding"},
                    {"quality", "low"},
                    {"description", $"Opus 48kHz 2ch {targetBitRate / 1000}kbps" },
                });

            this.metadata["signal_path"] = this.signalPath;
            this.metadata["mime_type"] = "audio/opus";
            this.metadata["file_extension"] = ".opus";
            JDictionary fmt = new JDictionary()
            {
                {"format", "Opus"},
                {"quality", "low"},
                {"bit_rate", targetBitRate},
                {"sample_rate", ETDPDownloadOpus.sampleRate},
                {"bits_per_sample", ETDPDownloadOpus.bitsPerSample},
                {"channels", 2},
                {"mqa_original_sample_rate", 0},
                {"is_dts", false},
            };
            this.metadata["track_format"] = fmt;

            OpusEncCallbacks callbacks = default;
            // The chained assignment stores each delegate both in a field and in the struct handed
            // to native code.
            callbacks.write = this._writeCallback = this.WriteCallback;
            callbacks.close = this._closeCallback = this.CloseCallback;

            // The comment set is only needed while the encoder is created and is freed right
            // after. A failed create shows as a zero handle, with err holding the native code.
            nint comments = ope_comments_create();
            this.encoder = ope_encoder_create_callbacks(
                ref callbacks, IntPtr.Zero, comments, ETDPDownloadOpus.sampleRate, audioStream.Format.Channels, 0, out int err);
            ope_comments_destroy(comments);
            if (this.encoder == IntPtr.Zero)
            {
                SignalError(
                    HttpStatusCode.InternalServerError,
                    $"ope_comments_create failed, err={err}");
                return;
            }

            err = ope_encoder_music_setup(this.encoder, targetBitRate);
            if (err != 0)
            {
                SignalError(
                    HttpStatusCode.InternalServerError,
                    $"ope_encoder_music_setup failed, err={err}");
                return;
            }

            // Start runs only when every setup step succeeded; each early return above has already
            // signalled its error.
            this.Start();
        }

        public struct OpusEncCallbacks
        {
            public ope_write_func write;
            public ope_close_func close;
        }

        public delegate int ope_write_func(nint user_data, nint buf, int len);
        public delegate int ope_close_func(nint user_data);


        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint ope_encoder_create_callbacks(
            ref OpusEncCallbacks callbacks,
            nint user_data,
            nint comments,
            int rate,
            int channels,
            int family,
            out int error);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ope_encoder_get_page(nint enc, out nint pagePtr, out int len, int flush);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint ope_comments_create();

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ope_comments_destroy(nint comments);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ope_encoder_write_float(nint enc, float[] pcm, int samples_per_channel);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ope_encoder_drain(nint enc);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ope_encoder_music_setup(nint enc, int bitrate);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ope_encoder_destroy(nint enc);

        /// <summary>
        /// The native encoder calls this for each finished page, on whatever thread is writing or
        /// draining. The bytes are copied into a managed array so the queued block does not depend
        /// on native memory. A nonzero return asks the encoder to stop once cancellation or an
        /// error is pending.
        /// </summary>
        private int WriteCallback(nint user_data, nint buf, int len)
        {
            byte[] bytebuf = new byte[len];
            Marshal.Copy(buf, bytebuf, 0, len);
            this.EnqueueBlock(bytebuf);
            return this.cancelRequested || this.ErrorSignalled() ? 1 : 0;
        }

        /// <summary>
        /// Queues the null marker that DequeueBlock treats as end of stream.
        /// </summary>
        private int CloseCallback(nint user_data)
        {
            this.EnqueueBlock(null);
            return 0;
        }

        /// <summary>
        /// Returns true once a read yields no samples; that read triggers the drain, which flushes
        /// the remaining pages through WriteCallback. Failures during cancellation are not
        /// reported.
        /// </summary>
        private bool FeedEncoder(AudioBuffer buf, float[] floatbuf)
        {
            bool audioStreamEOF = false;
            // Read returns samples per channel, up to 2880; the buffer holds them interleaved as
            // 3-byte little-endian values.
            int nsamps = audioStream.Read(buf, ETDPDownloadOpus.samplesPerBlock);
            if (nsamps == 0)
            {
                audioStreamEOF = true;
                int err = ope_encoder_drain(this.encoder);
                if (err != 0 && !this.cancelRequested)
                {
                    SignalError(
                        HttpStatusCode.InternalServerError,
                        $"ope_encoder_drain failed: {err}");
                }
            }
            else
            {
                for (int i = 0; i < nsamps * audioStream.Format.Channels; i++)
                {
                    // Each 24-bit sample goes into the top three bytes of a 32-bit word, so its
                    // sign bit becomes bit 31. Dividing the signed value by int.MaxValue scales it
                    // to about -1..1; for example, bytes 00 00 40 give 0x40000000, about 0.5.
                    uint bits = (uint)buf.ByteBuffer[(i * 3)] << 8
                              | (uint)buf.ByteBuffer[(i * 3) + 1] << 16
                              | (uint)buf.ByteBuffer[(i * 3) + 2] << ETDPDownloadOpus.bitsPerSample;
                    floatbuf[i] = (float)((int)bits / (double)int.MaxValue);
                }

                // The encoder is passed nsamps per channel, not the interleaved count, so stale
                // floatbuf entries left after a short final read are ignored.
                int err = ope_encoder_write_float(this.encoder, floatbuf, nsamps);
                if (err != 0 && !this.cancelRequested)
                {
                    SignalError(
                        HttpStatusCode.InternalServerError,
                        $"ope_encoder_write failed: {err}");
                }
            }

            return audioStreamEOF;
        }

        protected override void WorkerMethod()
        {
            // Wall-clock start time, used only for the completion log.
            DateTime encodeStartTime = DateTime.Now;

            bool audioStreamEOF = false;
            try
            {
                AudioBuffer buf = new AudioBuffer(audioStream.Env);
                float[] floatbuf = new float[ETDPDownloadOpus.samplesPerBlock * audioStream.Format.Channels];

                // Errors and cancellation are rechecked before each block, so a failure raised in
                // FeedEncoder or the write callback ends the loop.
                while (!audioStreamEOF && !this.ErrorSignalled() && !this.cancelRequested)
                {
                    audioStreamEOF = this.FeedEncoder(buf, floatbuf);
                }
            }
            catch (Exception e)
            {
                // Returns early so a failed run does not log completion; the finally block still
                // destroys the encoder.
                this.SignalTranscodeFailure(e);
                return;
            }
            finally
            {
                // Once the encoder is destroyed the native side can no longer call back, so the
                // delegate fields can then be released.
                ope_encoder_destroy(this.encoder);
                this.encoder = IntPtr.Zero;
                this._writeCallback = null;
                this._closeCallback = null;
            }

            TimeSpan transcodeTimeSpan = DateTime.Now - encodeStartTime;
            double secs = transcodeTimeSpan.TotalSeconds;
            Log.WriteInfo($"Opus transcoding complete; took {secs:F3} seconds");
        }
    }
}
