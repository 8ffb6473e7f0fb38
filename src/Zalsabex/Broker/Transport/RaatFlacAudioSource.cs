/*
 * Encodes RAAT PCM frames to FLAC with the native libFLAC encoder and sends the compressed blocks
 * through an inner TCP source as codec data. `SendFrames` creates the encoder lazily and recreates
 * it when the stream format changes. It unpacks each buffer to 32-bit samples, feeds them to the
 * encoder, and forwards whatever the write callback produced. Stream positions are rebuilt from
 * the first stream sample seen since initialisation plus the samples emitted so far. All encoder
 * access holds `_lock`, and `Flush` or `Dispose` tear the encoder down so the next send starts
 * over.
 */
using System;
using System.Net;
using Base;
using Zalsabex.Http;
using Zalsabex.Audio;
using Zalsabex;
using Zalsabex.ServiceProxies;

namespace Zalsabex.Broker.Transport {
    /// <summary>
    /// Bitrate, port, block size and sequence numbers all come straight from `_inner`.
    /// </summary>
    public class RaatFlacAudioSource : RaatAudioSource, IDisposable {
        private readonly RaatTcpAudioSource _inner;

        /// <summary>
        /// The native libFLAC encoder handle. IntPtr.Zero means no encoder yet, or one that was
        /// torn down.
        /// </summary>
        private IntPtr           _encoder;
        /// <summary>
        /// Held in a field so the delegate is not collected while native code keeps a pointer to
        /// it.
        /// </summary>
        private FLAC__StreamEncoderWriteCallback _writeCallback;
        
        private StreamFormat _format;
        private DspHelper    _dsphelper;
        private int[]        _dspbuf;

        /// <summary>
        /// Fixed encoder block size. libFLAC buffers input and calls the write callback only as
        /// whole blocks are completed.
        /// </summary>
        private const int FLAC_BLOCKSIZE = 4096;
        /// <summary>
        /// Samples the write callback reported during the current `SendFrames` call; reset before
        /// each encode.
        /// </summary>
        private int  _encodedSamples;
        private long _totalEmitted;
        /// <summary>
        /// The stream sample matching the first sample given to the current encoder.
        /// `_totalEmitted` counts from there.
        /// </summary>
        private long _startStreamsample;
        private bool _needStartSample;

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern IntPtr FLAC__stream_encoder_new();

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, uint value);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, uint value);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, uint value);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, uint value);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_init_stream(IntPtr encoder, FLAC__StreamEncoderWriteCallback write_cb, IntPtr seek_callback, IntPtr tell_callback, IntPtr metadata_callback, IntPtr client_data);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, int[] buffer, uint samples);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_finish(IntPtr encoder);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_delete(IntPtr encoder);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_get_state(IntPtr encoder);

        [System.Runtime.InteropServices.DllImport("roonmedia", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_blocksize(IntPtr encoder, uint value);


        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate int FLAC__StreamEncoderWriteCallback(IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data);

        private readonly object _lock = new object ();
        /// <summary>
        /// Collects the encoder output of one `SendFrames` call. It is emptied before each encode.
        /// </summary>
        private System.IO.MemoryStream _encodedStream = new System.IO.MemoryStream ();

        public RaatFlacAudioSource(bool supports_chmap) {
            _inner = new RaatTcpAudioSource (supports_chmap);
        }

        /// <summary>
        /// Tears down any previous encoder first. The format, DSP helper, emitted count and
        /// start-sample flag are reset so positions restart with the new encoder.
        /// </summary>
        private void _InitEncoder(StreamFormat format)
        {
            _DestroyEncoder ();
            _format      = format;
            _dsphelper   = new DspHelper (format.BitsPerSample, format.Channels);
            _totalEmitted = 0;
            _needStartSample = true;
            _encoder = FLAC__stream_encoder_new ();
            if (_encoder == IntPtr.Zero)
                throw new InvalidOperationException ("failed to create flac encoder");

            // libFLAC calls this from inside `process_interleaved` (and from initialisation), so
            // it runs under the caller's `_lock`. Returning 0 tells the encoder the write
            // succeeded.
            _writeCallback = delegate (IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data) {
                var buf = new byte[(int)bytes];
                System.Runtime.InteropServices.Marshal.Copy(buffer, buf, 0, (int)bytes);
                _encodedStream.Write(buf, 0, buf.Length);
                _encodedSamples += samples;
                return 0;
            };

            FLAC__stream_encoder_set_channels(_encoder, (uint)format.Channels);
            FLAC__stream_encoder_set_bits_per_sample(_encoder, (uint)format.BitsPerSample);
            FLAC__stream_encoder_set_sample_rate(_encoder, (uint)format.SampleRate);
            // Settings must be applied before `init_stream`, which fixes them for the rest of the
            // encoder's life.
            FLAC__stream_encoder_set_compression_level(_encoder, 6);
            FLAC__stream_encoder_set_blocksize(_encoder, (uint)FLAC_BLOCKSIZE);

            // No seek, tell or metadata callbacks are given, so the output is a plain forward-only
            // stream. A non-zero state destroys the half-built encoder before throwing.
            var state = FLAC__stream_encoder_init_stream(_encoder, _writeCallback, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (state != 0) {
                _DestroyEncoder ();
                throw new InvalidOperationException ($"flac encoder init failed: state={state}");
            }
        }

        private void _DestroyEncoder()
        {
            if (_encoder != IntPtr.Zero) {
                // `finish` is wrapped so that a failure there still lets `delete` run and the
                // handle be cleared.
                try { FLAC__stream_encoder_finish (_encoder); } catch {}
                FLAC__stream_encoder_delete (_encoder);
                _encoder = IntPtr.Zero;
            }
        }

        public void SendFrames(IPEndPoint ep, int stream_id, long streamsample, double buffersize, StreamFormat format, double gain, double peak, byte[] buf, int nsamples) {
            lock (_lock) {
                // Any format change, or a missing encoder after `Flush` or a failed init, rebuilds
                // the encoder from this call's format.
                if (_encoder == IntPtr.Zero || !format.Equals(_format))
                    _InitEncoder(format);

                // Only the first call after initialisation sets the base position; later calls are
                // placed by counting emitted samples.
                if (_needStartSample) {
                    _startStreamsample = streamsample;
                    _needStartSample = false;
                }

                // Unpacks `nsamples` interleaved frames to 32-bit integers. `nsamples` is handed
                // to libFLAC as a per-channel count.
                _dsphelper.EnsureDspBuf (ref _dspbuf, nsamples);
                _dsphelper.UnpackTo32(buf, 0, nsamples, _dspbuf, false);

                // encode in blocks of blocksize, collecting output
                _encodedSamples = 0;
                _encodedStream.SetLength (0);

                // Input that does not fill a 4096-sample block stays buffered inside the encoder,
                // and no callback fires for it.
                FLAC__stream_encoder_process_interleaved(_encoder, _dspbuf, (uint)nsamples);

                var encoded = _encodedStream.ToArray ();
                // Sends only when whole blocks came out. Example: start 1000, then 3000 samples
                // emit nothing; another 3000 emit one 4096-sample block at position 1000, and the
                // next block lands at 5096.
                if (_encodedSamples > 0) {
                    var pos = _startStreamsample + _totalEmitted;
                    _totalEmitted += _encodedSamples;
                    _inner.SendFramesRaw(ep, stream_id, pos, buffersize, format, gain, peak,
                                         encoded, encoded.Length, _encodedSamples, RaatTcpAudioSource.COMMAND_CODEC_DATA);
                }
            }
        }

        public void SetStreamBitrate(int br) {
            _inner.SetStreamBitrate(br);
        }

        /// <summary>
        /// With the encoder destroyed, the next `SendFrames` builds a new one and takes its
        /// `streamsample` as the new base.
        /// </summary>
        public void Flush()
        {
            lock (_lock) {
                _DestroyEncoder ();
                _inner.Flush();
            }
        }

        public int LocalPort => _inner.LocalPort;
        public int BlockSize => _inner.BlockSize;

        public int NextSequenceNumber => _inner.NextSequenceNumber;

        /// <summary>
        /// Releases the encoder under the lock so no encode can be running against a deleted
        /// handle.
        /// </summary>
        public void Dispose() {
            lock (_lock) {
                _DestroyEncoder ();
                _inner.Dispose ();
            }
        }
    }
}
