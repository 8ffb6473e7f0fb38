/*
 * Turns one track's source audio into a FLAC-in-Ogg download stream on a background worker. The
 * constructor opens a TranscodeStream from the source element and rejects rates other than 44.1
 * and 48 kHz. It then records the signal path and track format in the inherited metadata,
 * configures and initialises a native libFLAC encoder, and starts the worker. WorkerMethod calls
 * FeedEncoder repeatedly: each call reads one PCM block, rescales it to its native sample width
 * and hands it to the encoder, whose write callback enqueues every encoded chunk. When reading
 * stops, the worker finishes the encoder, enqueues a null end marker and frees the native handle.
 */
using Eldelin.Broker.Mobile;
namespace Zalsabex.Broker.Mobile
{
    using System;
    using System.Runtime.InteropServices;
    using Base;
    using Zalsabex.Audio;
    using Zalsabex.Http;

    /// <summary>
    /// Encodes to FLAC inside Ogg at the source rate, which must be 44.1 or 48 kHz, requesting 16
    /// bits per sample without enforcing it.
    /// </summary>
    internal class ETDPDownloadFlac : EncoderHelper
    {
        /// <summary>
        /// Holds the source element first and, once the rate passes the check, the encoding
        /// element. The same list object is given to TranscodeStream and later stored as
        /// metadata["signal_path"], so both see the appended entry.
        /// </summary>
        private JList signalPath = new JList();
        /// <summary>
        /// Source of decoded PCM. Its Format drives the sample rate check, the metadata and every
        /// encoder setting.
        /// </summary>
        private TranscodeStream audioStream;
        /// <summary>
        /// Native encoder handle. It stays zero until the constructor creates it; after that the
        /// worker owns it, deletes it and sets it back to zero.
        /// </summary>
        private nint encoder = IntPtr.Zero;
        private bool audioStreamEOF;
        private const int bitsPerSample = 16;   // make download bitrate the same as the commercially encoded file
        /// <summary>
        /// With enforcement off, TranscodeStream may deliver a width other than 16 bits. That is
        /// why the metadata and the encoder settings read Format.BitsPerSample instead of the
        /// constant above.
        /// </summary>
        private const bool enforceBitsPerSample = false;
        /// <summary>
        /// Maximum number of frames requested per Read. One read yields at most 4096 frames, for
        /// example 8192 interleaved ints for stereo.
        /// </summary>
        private const int samplesPerBlock = 4096;
        private FLAC__StreamEncoderWriteCallback writeCallback;

        /// <summary>
        /// Everything the worker needs is set up here, and Start is called only as the last step,
        /// so the worker never runs against a half-configured encoder.
        /// </summary>
        public ETDPDownloadFlac(
            long trackId,
            string filePath_,
            JDictionary formatDetails,
            JDictionary sourceElement,
            HttpTransaction tx) : base(trackId, filePath_, formatDetails, Quality.CD, tx)
        {
            this.signalPath.Add(sourceElement);
            AudioEnv audioEnv = new AudioEnv(null, null);
            this.audioStream = new TranscodeStream(
                audioEnv,
                this.filePath,
                this.signalPath,
                null,
                ETDPDownloadFlac.bitsPerSample,
                ETDPDownloadFlac.enforceBitsPerSample);
            // Only these two rates are accepted because the description below only knows how to
            // label "44.1" and "48".
            if ((this.audioStream.Format.SampleRate != 44_100) && (this.audioStream.Format.SampleRate != 48_000))
            {
                // Returning here leaves the encoder handle at zero and the worker unstarted, so no
                // audio is produced for this request.
                SignalError(
                    HttpStatusCode.InternalServerError,
                    "TranscodeStream generated an unexpected sample rate");
                return;
            }

            // For 44100 this yields "44.1", which gives a description such as "FLAC 44.1kHz 16bit
            // 2ch" when the stream delivers 16-bit samples.
            string rate = this.audioStream.Format.SampleRate == 44_100 ? "44.1" : "48";
            this.signalPath.Add(
                new JDictionary()
                {
                    {"type", "encoding"},
                    {"quality", "lossless"},
                    {"description", $"FLAC {rate}kHz {this.audioStream.Format.BitsPerSample}bit 2ch" },
                });

            this.metadata["signal_path"] = this.signalPath;
            this.metadata["mime_type"] = "audio/ogg";
            this.metadata["file_extension"] = ".ogg";
            // bit_rate stays 0, while the rate and the width are copied from the stream format
            // actually in use.
            JDictionary fmt = new JDictionary()
            {
                {"format", "Flac"},
                {"quality", "lossless"},
                {"bit_rate", 0},
                {"sample_rate", audioStream.Format.SampleRate},
                {"bits_per_sample", audioStream.Format.BitsPerSample},
                {"channels", 2},
                {"mqa_original_sample_rate", 0},
                {"is_dts", false},
            };
            this.metadata["track_format"] = fmt;

            // libFLAC accepts these setter calls only before initialisation, so all of them must
            // stay ahead of FLAC__stream_encoder_init_ogg_stream.
            this.encoder = ETDPDownloadFlac.FLAC__stream_encoder_new();
            ETDPDownloadFlac.FLAC__stream_encoder_set_channels(this.encoder, audioStream.Format.Channels);
            ETDPDownloadFlac.FLAC__stream_encoder_set_bits_per_sample(this.encoder, audioStream.Format.BitsPerSample);
            ETDPDownloadFlac.FLAC__stream_encoder_set_sample_rate(this.encoder, audioStream.Format.SampleRate);
            ETDPDownloadFlac.FLAC__stream_encoder_set_compression_level(this.encoder, 6 /* default, not user-controllable */);
            // The callback delegate is stored in writeCallback so it stays alive for as long as
            // the native encoder can call it.
            if (FLAC__stream_encoder_init_ogg_stream(
                    this.encoder,
                    IntPtr.Zero,
                    this.writeCallback =
                        ((nint encoder_, nint buffer, nint bytes, int samples, int current_frame, nint client_data) =>
                        {
                            // The native buffer belongs to the encoder, so its bytes are copied
                            // into a fresh managed array before being queued. The bytes argument
                            // is the chunk length.
                            byte[] bytebuf = new byte[(int)bytes];
                            Marshal.Copy(buffer, bytebuf, 0, (int)bytes);
                            this.EnqueueBlock(bytebuf);
                            // Returning the fatal status makes libFLAC abort encoding once
                            // cancellation or an error has been signalled.
                            return this.cancelRequested || this.ErrorSignalled() ? (int)FlacStreamEncoderWriteStatus.FLAC__STREAM_ENCODER_WRITE_STATUS_FATAL_ERROR : (int)FlacStreamEncoderWriteStatus.FLAC__STREAM_ENCODER_WRITE_STATUS_OK;
                        }),
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero
                    ) != (int)FlacStreamEncoderInitStatus.FLAC__STREAM_ENCODER_INIT_STATUS_OK)
            {
                // If init fails, the constructor throws and the worker thread is never started.
                throw new InvalidOperationException("flac encoder init failed:" + ETDPDownloadFlac.FLAC__stream_encoder_get_state(
                    this.encoder));
            }
            this.Start();
        }

        /// <summary>
        /// Encodes at most one block per call and returns true only once the source is exhausted.
        /// Encoder failures are reported through SignalError, not through the return value, and the
        /// caller's loop stops when ErrorSignalled becomes true.
        /// </summary>
        private bool FeedEncoder(DspHelper dspHelper, AudioBuffer buf, int[] flacInputBuf)
        {
            bool audioStreamEOF = false;
            // Read returns a count of frames, not of individual samples. Zero marks the end of the
            // source, and the caller treats it as the signal to stop.
            int nsamps = audioStream.Read(buf, ETDPDownloadFlac.samplesPerBlock);
            if (nsamps == 0)
            {
                audioStreamEOF = true;
            }
            else
            {
                // The buffer passed by ref is replaced only in this local variable, so the
                // caller's array may be reallocated again on every call.
                dspHelper.EnsureDspBuf(ref flacInputBuf, nsamps);
                dspHelper.UnpackTo32(buf.ByteBuffer, 0, nsamps, flacInputBuf, true);
                int bitsPerSampleShift = audioStream.Format.BitsPerSample;
                // The loop covers every interleaved value, frames times channels; for example 4096
                // × 2 gives 8192 values.
                for (int i = 0; i < nsamps * audioStream.Format.Channels; i++)
                {
                    // UnpackTo32 leaves samples left-justified in 32 bits; an arithmetic right
                    // shift brings them back to their native width, e.g. 16-bit samples are
                    // shifted by 16.
                    flacInputBuf[i] >>= (32 - bitsPerSampleShift);
                }

                int pr = ETDPDownloadFlac.FLAC__stream_encoder_process_interleaved(this.encoder, flacInputBuf, nsamps);
                // The process call returns 1 on success and any other value counts as a failure.
                if (1 != pr && !this.cancelRequested)
                {
                    // A failed process call during cancellation is not reported as an error. In
                    // that state the write callback itself returns the fatal status, which makes
                    // the call fail.
                    SignalError(
                        HttpStatusCode.InternalServerError,
                        $"FLAC__stream_encoder_process_interleaved failed: {pr}");
                }
            }

            return audioStreamEOF;
        }

        /// <summary>
        /// Runs on the thread started by the constructor. The loop ends at end of stream, on a
        /// signalled error or on cancellation. Exceptions are reported through
        /// SignalTranscodeFailure and skip the timing log, but the finally block runs on every
        /// path.
        /// </summary>
        protected override void WorkerMethod()
        {
            DateTime encodeStartTime = DateTime.Now;
            bool audioStreamEOF = false;
            try
            {
                AudioBuffer buf = new AudioBuffer(audioStream.Env);
                DspHelper dspHelper = new DspHelper(audioStream.Format.BitsPerSample, audioStream.Format.Channels);
                // Starting with an empty array lets the first EnsureDspBuf call size it to the
                // first block.
                int[] flacInputBuf = Array.Empty<int>();  // for flac encoder only

                while (!audioStreamEOF && !this.ErrorSignalled() && !this.cancelRequested)
                {
                    audioStreamEOF = this.FeedEncoder(dspHelper, buf, flacInputBuf);
                }
            }
            catch (Exception e)
            {
                this.SignalTranscodeFailure(e);
                return;
            }
            finally
            {
                // Finish flushes the last frames through the write callback, so it must run before
                // the null end marker is enqueued. Delete must come after both.
                ETDPDownloadFlac.FLAC__stream_encoder_finish(this.encoder);
                this.EnqueueBlock(null);  // EOF
                ETDPDownloadFlac.FLAC__stream_encoder_delete(this.encoder);
                // The handle is zeroed and the delegate dropped only after delete, once the native
                // encoder can no longer call back.
                this.encoder = IntPtr.Zero;
                this.writeCallback = null;
            }

            // Wall-clock time since the worker started, so it covers reading and conversion as
            // well as encoding.
            TimeSpan transcodeTimeSpan = DateTime.Now - encodeStartTime;
            double secs = transcodeTimeSpan.TotalSeconds;
            Log.WriteInfo($"Flac transcoding complete; took {secs:F3} seconds");
        }

        /// <summary>
        /// Cdecl matches libFLAC's C callback convention, and nint carries the size_t byte count at
        /// native width. The int return is one of the write status codes below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FLAC__StreamEncoderWriteCallback(
            nint encoder, nint buffer, nint bytes, int samples, int current_frame, nint client_data);

        // libFLAC's status codes, as its C API numbers them.
        private enum FlacStreamEncoderWriteStatus
        {
            FLAC__STREAM_ENCODER_WRITE_STATUS_OK = 0,
            FLAC__STREAM_ENCODER_WRITE_STATUS_FATAL_ERROR = 1,
        }

        private enum FlacStreamEncoderInitStatus
        {
            /// <summary>
            /// Initialisation counts as successful only with this value; any other status makes the
            /// constructor throw.
            /// </summary>
            FLAC__STREAM_ENCODER_INIT_STATUS_OK = 0,
        }

        /// <summary>
        /// Only the write callback is supplied. Read, seek, tell, metadata and client data are
        /// passed as null pointers, and the lambda reaches the instance through this instead of
        /// through client data.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_init_ogg_stream(
            nint encoder,
            nint read_callback, FLAC__StreamEncoderWriteCallback write_cb, nint seek_callback, nint tell_callback,
            nint metadata_callback, nint client_data);

        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint FLAC__stream_encoder_new();

        /// <summary>
        /// The samples argument is the count per channel; the array holds that many values for each
        /// channel, interleaved.
        /// </summary>
        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_process_interleaved(
            nint encoder, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)]
            int[] buffer, int samples);

        /// <summary>
        /// Flushes buffered audio through the write callback, which is why the worker calls it
        /// before enqueuing the end marker.
        /// </summary>
        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_finish(nint encoder);

        /// <summary>
        /// Used only to put the numeric encoder state into the init failure message.
        /// </summary>
        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_get_state(nint encoder);

        /// <summary>
        /// Frees the encoder, after which the handle must not be passed to any call here.
        /// </summary>
        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_delete(nint encoder);

        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_set_channels(
            nint encoder,
            [MarshalAs(UnmanagedType.I4)] int channels);

        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_set_bits_per_sample(nint encoder,
            [MarshalAs(UnmanagedType.I4)]
            int channels);

        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_set_sample_rate(nint encoder,
            [MarshalAs(UnmanagedType.I4)] int channels);

        [DllImport("roonmedia", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FLAC__stream_encoder_set_compression_level(nint encoder,
            [MarshalAs(UnmanagedType.I4)] int channels);
    }
}
