/*
 * Transcodes one track to Ogg-wrapped FLAC through native libFLAC calls and passes the encoded
 * bytes on in blocks. The constructor builds a TranscodeStream from the source element, rejects
 * any sample rate other than 44.1 or 48 kHz, fills the metadata, then configures and initializes
 * the encoder and calls Start. WorkerMethod calls FeedEncoder over and over; each call reads up to
 * 4096 sample frames, scales them and hands them to the encoder, whose write callback copies each
 * output buffer into a managed block. After the loop it finishes and deletes the encoder, so the
 * encoder handle and the callback must stay alive until then.
 */
using System;
using Base;
using Zalsabex.Audio;

namespace Eldelin.Broker.Mobile
{
    internal class ETDPDownloadFlac : EncoderHelper
    {
        /// <summary>
        /// Source of decoded PCM; its Format sets the encoder's channels, bit depth and sample
        /// rate.
        /// </summary>
        private AudioStream audioStream;
        private bool audioStreamEOF = false;
        private const int bitsPerSample = 16;
        private const bool enforceBitsPerSample = false;
        /// <summary>
        /// Frames asked for per read; at 44.1 kHz, 4096 frames are about 93 ms of audio.
        /// </summary>
        private const int samplesPerBlock = 4096;
        private JList signalPath = new JList();
        /// <summary>
        /// Native encoder handle: zero until the constructor creates it, and zero again once
        /// WorkerMethod has deleted it.
        /// </summary>
        private IntPtr encoder = IntPtr.Zero;
        /// <summary>
        /// Kept in a field so the garbage collector cannot reclaim the delegate while native code
        /// still holds its function pointer.
        /// </summary>
        private FLAC__StreamEncoderWriteCallback writeCallback;

        public ETDPDownloadFlac(long trackId, string filePath_, JDictionary formatDetails, JDictionary sourceElement, Zalsabex.Http.HttpTransaction tx) : base(trackId, filePath_, formatDetails, Quality.CD, tx)
        {
            // The signal path starts with the source element, and the encoding entry is appended
            // after the rate check, so the order is source, then encoding.
            signalPath.Add(sourceElement);
            
            var env = new AudioEnv(null, null);
            
            audioStream = new TranscodeStream(env, filePath, signalPath, null, bitsPerSample, enforceBitsPerSample);
            
            // Only 44.1 kHz and 48 kHz pass, and the label below relies on that.
            if(audioStream.Format.SampleRate != 44100 && audioStream.Format.SampleRate != 48000)
            {
                SignalError(Zalsabex.Http.HttpStatusCode.InternalServerError, "TranscodeStream generated an unexpected sample rate");
                // Returning here skips encoder setup and Start.
                return;
            }
            
            // For 44100 the label is "44.1", otherwise "48", giving for example "FLAC 44.1kHz
            // 16bit 2ch".
            var q = audioStream.Format.SampleRate == 44100 ? "44.1" : "48";
            signalPath.Add(new JDictionary { ["type"] = "encoding", ["quality"] = "lossless", ["description"] = $"FLAC {q}kHz {audioStream.Format.BitsPerSample}bit 2ch"  });
            
            metadata["signal_path"] = signalPath;
            
            // The Ogg MIME type and extension match init_ogg_stream below, which wraps the FLAC
            // frames in Ogg pages.
            metadata["mime_type"] = "audio/ogg";
            metadata["file_extension"] = ".ogg";
            metadata["track_format"] = new JDictionary
            {
                ["format"]                  = "Flac",
                ["quality"]                 = "lossless",
                ["bit_rate"]                = 0,
                ["sample_rate"]             = audioStream.Format.SampleRate,
                ["bits_per_sample"]         = audioStream.Format.BitsPerSample,
                ["channels"]                = 2,
                ["mqa_original_sample_rate"]= 0,
                ["is_dts"]                  = false,
            };

            encoder = FLAC__stream_encoder_new();
            FLAC__stream_encoder_set_channels(encoder, audioStream.Format.Channels);
            FLAC__stream_encoder_set_bits_per_sample(encoder, audioStream.Format.BitsPerSample);
            FLAC__stream_encoder_set_sample_rate(encoder, audioStream.Format.SampleRate);
            // Level 6 on libFLAC's 0 to 8 scale, which trades encode speed against output size.
            FLAC__stream_encoder_set_compression_level(encoder, 6);
            // libFLAC calls this with each piece of encoded output; the bytes are copied because
            // the native buffer is only valid during the call.
            writeCallback = (IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data) =>
            {
                var managedBuffer = new byte[(int)bytes];
                System.Runtime.InteropServices.Marshal.Copy(buffer, managedBuffer, 0, (int)bytes);
                EnqueueBlock(managedBuffer);
                // A non-zero return is libFLAC's fatal write status, so a cancel or a signalled
                // error stops the encoder from inside the callback.
                var ret = cancelRequested || ErrorSignalled() ? 1 : 0;
                return ret;
            };
            // The read, seek, tell and metadata callbacks and the client data are all passed as
            // null; a non-zero init status throws, with the encoder state number in the message.
            if (FLAC__stream_encoder_init_ogg_stream(encoder, IntPtr.Zero, writeCallback, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {             
                throw new InvalidOperationException("flac encoder init failed:" + FLAC__stream_encoder_get_state(encoder));
            }
            
            Start();
        }
        
        /// <summary>
        /// Returns true only when the read yields no frames. An encode failure signals an error but
        /// still returns false, and the loop in WorkerMethod stops on ErrorSignalled instead.
        /// </summary>
        bool FeedEncoder(DspHelper dspHelper, AudioBuffer buf, int[] flacInputBuf)
        {
            //
            // This method writes one buffer full of FLAC data.
            //
            var eof = false;
            
            var decodedSamples = audioStream.Read(buf, samplesPerBlock);
            if (decodedSamples == 0)
            {
                eof = true;
            }
            else
            {
                dspHelper.EnsureDspBuf(ref flacInputBuf, decodedSamples);
                dspHelper.UnpackTo32(buf.ByteBuffer, 0, decodedSamples, flacInputBuf);
                var i = audioStream.Format.BitsPerSample;
                // The read counts frames per channel, so 4096 stereo frames are 8192 interleaved
                // values.
                for (int j = 0; j < decodedSamples * audioStream.Format.Channels; j++)
                {
                    // Shifting right by 32 minus the bit depth brings each value down to the depth
                    // the encoder was given: for 16-bit the shift is 16, so 0x12340000 becomes
                    // 0x1234, and the arithmetic shift keeps negative samples negative.
                    flacInputBuf[j] >>= (32 - i);
                }
                // The count passed is frames per channel, not total values; libFLAC returns 1 on
                // success.
                var encSuccess = FLAC__stream_encoder_process_interleaved(encoder, flacInputBuf, decodedSamples);
                if (encSuccess != 1)
                {
                    SignalError(Zalsabex.Http.HttpStatusCode.InternalServerError, $"FLAC__stream_encoder_process_interleaved failed: {encSuccess}");
                }
            }
            return eof;
        }
        
        protected override void WorkerMethod()
        {
            var start = DateTime.Now;
            
            var pcmAB = new AudioBuffer(audioStream.Env);
            var pcmSamplesBuf = Array.Empty<int>();
            
            var dspHelper = new DspHelper(audioStream.Format.BitsPerSample, audioStream.Format.Channels);
            var eof = false;
            
            // Stops at end of stream, on a signalled error or on cancel; in every case the encoder
            // is finished below.
            while (!eof && !ErrorSignalled() && !cancelRequested)
            {
                eof = FeedEncoder(dspHelper, pcmAB, pcmSamplesBuf);
            }
            // Finish flushes the remaining frames through the write callback.
            FLAC__stream_encoder_finish(encoder);
            // Enqueued after finish, so it comes after every block that the flush wrote.
            EnqueueBlock(null);

            // The encoder is deleted after finish has flushed it.
            FLAC__stream_encoder_delete(encoder);
            encoder = IntPtr.Zero;
            // Dropped only after delete, once the native side can no longer call it.
            writeCallback = null;
            
            var duration = DateTime.Now - start;
            var ellapsedSeconds = duration.TotalSeconds;
            
            Log.WriteInfo($"Flac transcoding complete; took {ellapsedSeconds:F3} seconds");
        }

        /// <summary>
        /// The encoder entry points below are all bound with the C calling convention.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_init_ogg_stream(IntPtr encoder, IntPtr read_callback,
                                                        FLAC__StreamEncoderWriteCallback write_cb,
                                                        IntPtr seek_callback, IntPtr tell_callback,
                                                        IntPtr metadata_callback, IntPtr client_data);
   
        /// <summary>
        /// Marshalled as a C function pointer; bytes is an IntPtr to match the native size_t width.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        delegate int FLAC__StreamEncoderWriteCallback(
            IntPtr encoder,
            IntPtr buffer,
            IntPtr bytes,
            int samples,
            int current_frame,
            IntPtr client_data);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern IntPtr FLAC__stream_encoder_new();
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, int[] buffer, int samples);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_finish(IntPtr encoder);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_get_state(IntPtr encoder);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_delete(IntPtr encoder);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, int channels);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, int channels);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, int channels);
        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, int channels);
    }
}
