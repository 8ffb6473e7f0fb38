/*
 * Streams one audio track to an HTTP client as a sequence of framed packets: first one metadata
 * packet, then data packets, then one end packet. ETDPDownloadManager holds the shared state
 * machine and packet framing, and each subclass supplies the data packets through GetDataPacket.
 * ETDPDownloadOriginal reads the file directly in 1 MB chunks. EncoderHelper runs a worker thread
 * that fills a locked queue, which the consumer drains. ETDPDownloadOpus uses that queue to
 * transcode the track to 48 kHz Opus through native encoder callbacks. Callers pull packets with
 * GetPacket until it returns null, then check DownloadComplete or ErrorSignalled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using Base;
using Base.IO;
using Zalsabex.Http;
using Zalsabex.Audio;

namespace Eldelin.Broker.Mobile
{
    internal abstract class ETDPDownloadManager
    {
        /// <summary>
        /// States run in declaration order Metadata, TrackData, End, Done; Error can be entered
        /// from any of them through SignalError and is never left.
        /// </summary>
        protected enum State
        {
            Metadata,
            TrackData,
            End,
            Done,
            Error,
        }

        /// <summary>
        /// Volatile because the Opus worker thread can call SignalError while the consumer thread
        /// reads the state in GetPacket or GetDataPacket.
        /// </summary>
        protected volatile State state;
        protected string filePath;
        protected JDictionary metadata;
        protected Quality quality;
        /// <summary>
        /// Set by RequestCancel from any thread; the encoder loops and the blocking dequeue loop
        /// poll it to stop early.
        /// </summary>
        protected volatile bool m_cancelRequested;

        /// <summary>
        /// Returns one framed packet, or null when nothing is available; an implementation sets
        /// state to End once the source is exhausted, which makes GetPacket emit the end packet.
        /// </summary>
        protected abstract byte[] GetDataPacket();

        /// <summary>
        /// Writes the 8-byte header: the first four chars of type as single bytes, then size as a
        /// 4-byte big-endian integer, e.g. "data" with 1048576 gives 64 61 74 61 00 10 00 00; type
        /// must have at least four chars.
        /// </summary>
        private static void WritePacketHeader(MemoryStream memoryStream, string type, uint size)
        {
            var header = new byte[4];
            header[0] = (byte) type[0];
            header[1] = (byte) type[1];
            header[2] = (byte) type[2];
            header[3] = (byte) type[3];
            memoryStream.Write(header, 0, header.Length);

            byte[] metaSizeBytes = BitConverter.GetBytes(size);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(metaSizeBytes);
            memoryStream.Write(metaSizeBytes, 0, metaSizeBytes.Length);
        }

        /// <summary>
        /// Serializes the metadata dictionary as UTF-8 text behind a "meta" header whose size is
        /// the byte count, not the char count.
        /// </summary>
        private static byte[] GenerateMetadataPacket(JDictionary dictionary)
        {
            using (var memoryStream = new MemoryStream())
            {
                string meta = dictionary.ToString();
                var payload = Encoding.UTF8.GetBytes(meta);
                WritePacketHeader(memoryStream, "meta", (uint) payload.Length);
                memoryStream.Write(payload, 0, payload.Length);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        protected static byte[] GenerateDataPacket(byte[] payload)
        {
            using (var memoryStream = new MemoryStream())
            {
                WritePacketHeader(memoryStream, "data", (uint) payload.Length);
                memoryStream.Write(payload, 0, payload.Length);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Frames an 8-byte big-endian offset followed by optional data under a "data" header;
        /// offset 4096 with 100 bytes yields size 108, and a null payload yields size 8.
        /// </summary>
        protected static byte[] GenerateSeekPacket(ulong offset, byte[] payload)
        {
            using (var memoryStream = new MemoryStream())
            {
                // payload is [ offset ][ data ...]
                WritePacketHeader(memoryStream, "data", (uint) (8 + (payload == null ? 0 : payload.Length)));
                byte[] offsetBytes = BitConverter.GetBytes(offset);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(offsetBytes);
                memoryStream.Write(offsetBytes, 0, offsetBytes.Length);
                if (payload != null)
                    memoryStream.Write(payload, 0, payload.Length);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// The type is padded with a space to four bytes, and the size is 0, so the packet is just
        /// the 8-byte header.
        /// </summary>
        private static byte[] GenerateEndPacket()
        {
            using (var memoryStream = new MemoryStream())
            {
                WritePacketHeader(memoryStream, "end ", 0);
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Matches the lower-cased extension; a null path, a missing extension or any extension not
        /// listed returns null, and ".alac" and ".w64" share their MIME type with ".m4a" and
        /// ".wav".
        /// </summary>
        public static string GetMimeFromPath([AllowNull] string filePath)
        {
            string mimeType = null;
            switch (LongPath.GetExtension(filePath)?.ToLowerInvariant())
            {
            case ".mp3":
                mimeType = "audio/mp3";
                break;
            case ".dsf":
                mimeType = "audio/dsf";
                break;
            case ".dff":
                mimeType = "audio/dff";
                break;
            case ".m4a":
                mimeType = "audio/m4a";
                break;
            case ".alac":
                mimeType = "audio/m4a";
                break;
            case ".flac":
                mimeType = "audio/flac";
                break;
            case ".wav":
                mimeType = "audio/wav";
                break;
            case ".w64":
                mimeType = "audio/wav";
                break;
            case ".aiff":
                mimeType = "audio/aiff";
                break;
            case ".aif":
                mimeType = "audio/aiff";
                break;
            }

            return mimeType;
        }

        /// <summary>
        /// After this GetPacket returns null on every call, so the caller must check ErrorSignalled
        /// and GetErrorCode to report the failure.
        /// </summary>
        protected void SignalError(HttpStatusCode errorCode_, string msg)
        {
            Log.WriteError(msg);
            state = State.Error;
            errorCode = errorCode_;
        }

        protected HttpStatusCode errorCode = HttpStatusCode.OK;

        /// <summary>
        /// Builds the metadata that the first packet will carry; track_format and
        /// track_format_original both start as formatDetails, and a subclass may overwrite
        /// track_format.
        /// </summary>
        public ETDPDownloadManager(long trackId, string filePath_, JDictionary formatDetails, Quality quality_, HttpTransaction tx)
        {
            filePath = filePath_;
            quality = quality_;

            string mimeType = GetMimeFromPath(filePath);

            metadata = new JDictionary
            {
                { "track_id", trackId },
                { "quality", quality.ToString() },
                { "mime_type", mimeType },
                { "file_extension", LongPath.GetExtension(filePath)?.ToLowerInvariant() },
                { "track_format", formatDetails },
                { "track_format_original", formatDetails },
            };

            state = State.Metadata;

            // Set here, before any packet is produced, so the response type is fixed whatever the
            // subclass does later.
            tx.Response.SetHeader("Content-Type", "zalsabex/etdp");
        }

        /// <summary>
        /// Advances the state machine by one packet per call, in the order metadata, data packets,
        /// end, and then null for ever after.
        /// </summary>
        public byte[] GetPacket()
        {
            byte[] result = null;
            switch (state)
            {
            case State.Metadata:
                result = GenerateMetadataPacket(metadata);
                state = State.TrackData;
                break;
            case State.TrackData:
                result = GetDataPacket();
                // A null data packet together with a switch to End means the source ended with
                // nothing left to send, so the recursive call returns the end packet in this same
                // call instead of a null.
                if (result == null && state == State.End)
                    result = GetPacket();
                break;
            case State.End:
                result = GenerateEndPacket();
                state = State.Done;
                break;
            // Done and Error both yield null; only the state tells them apart.
            case State.Done:
                break;
            case State.Error:
                break;
            default:
                break;
            }

            return result;
        }

        public void RequestCancel()
        {
            m_cancelRequested = true;
        }

        public bool CancelRequested()
        {
            return m_cancelRequested;
        }

        public bool DownloadComplete()
        {
            return state == State.Done;
        }

        public bool ErrorSignalled()
        {
            return state == State.Error;
        }

        public HttpStatusCode GetErrorCode()
        {
            return errorCode;
        }
    }

    /// <summary>
    /// Sends the file's bytes unchanged, so the metadata keeps the original format and MIME type.
    /// </summary>
    internal class ETDPDownloadOriginal : ETDPDownloadManager
    {
        private FileStream fileStream;

        public ETDPDownloadOriginal(long trackId, string filePath_, JDictionary formatDetails, HttpTransaction tx)
            : base(trackId, filePath_, formatDetails, Quality.Original, tx)
        {
            try
            {
                // Sharing ReadWrite and Delete lets other processes keep writing, renaming or
                // deleting the file while it streams.
                fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (FileNotFoundException)
            {
                // On any open failure fileStream stays null, but the Error state keeps GetPacket
                // from ever calling GetDataPacket.
                SignalError(HttpStatusCode.NotFound, "file not found: " + filePath);
            }
            catch (Exception)
            {
                SignalError(HttpStatusCode.InternalServerError, "exception opening " + filePath);
            }
        }

        /// <summary>
        /// Reads min(remaining, maxBlockSize) bytes from the current position, so a 2.5 MB file
        /// gives 1 MB, 1 MB, then 0.5 MB; an empty remainder gives a data packet with an empty
        /// payload.
        /// </summary>
        private static byte[] GenerateDataPacket(FileStream fs, int maxBlockSize)
        {
            try
            {
                long bytesAvailable = fs.Length - fs.Position;
                int bytesRequested = bytesAvailable > maxBlockSize ? maxBlockSize : (int) bytesAvailable;
                var buffer = new byte[bytesRequested];
                // A short read or any exception gives null rather than a partial packet.
                if (fs.Read(buffer, 0, bytesRequested) != bytesRequested)
                    return null;
                return GenerateDataPacket(buffer);
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        protected override byte[] GetDataPacket()
        {
            byte[] result = GenerateDataPacket(fileStream, 1024*1024);

            try
            {
                // Reaching the end closes the stream and moves to End, so the next GetPacket
                // returns the end packet; for an empty file that follows one empty data packet.
                if (fileStream.Position == fileStream.Length)
                {
                    fileStream.Close();
                    state = State.End;
                }
            }
            catch (Exception)
            {
                // A failure here, such as reading Position on a closed stream, discards even a
                // packet that was already built.
                return null;
            }

            return result;
        }
    }

    /// <summary>
    /// Producer and consumer handoff: the worker thread enqueues encoded blocks and a final null
    /// marker, and GetDataPacket on the consumer thread dequeues and frames them.
    /// </summary>
    internal abstract class EncoderHelper : ETDPDownloadManager
    {
        Thread workerThread;
        /// <summary>
        /// Set only inside DequeueBlock when the null end marker is taken, so it is written and
        /// read on the consumer thread.
        /// </summary>
        protected bool encodingComplete;
        protected bool cancelRequested => m_cancelRequested; // when true, feeder shuts down quickly, abandoning data in queue
        /// <summary>
        /// Guards the queue and is also the Monitor used to wake a consumer blocked in
        /// DequeueBlock.
        /// </summary>
        readonly object queueLock = new object();
        readonly Queue<byte[]> queue = new Queue<byte[]>();

        public EncoderHelper(long trackId, string filePath_, JDictionary formatDetails, Quality quality_, HttpTransaction tx)
            : base(trackId, filePath_, formatDetails, quality_, tx)
        {
            // The thread is only created here; a subclass calls Start once its encoder is ready,
            // because WorkerMethod uses that state.
            workerThread = new Thread(WorkerMethod);
        }

        public void Start()
        {
            workerThread.Start();
        }

        protected abstract void WorkerMethod();

        public void EnqueueBlock(byte[] block)
        {
            lock (queueLock)
            {
                queue.Enqueue(block);
                // Pulse wakes at most one waiter, which matches the single consumer that
                // DequeueBlock expects.
                Monitor.Pulse(queueLock); // wake up the consumer, if it exists
            }
        }

        /// <summary>
        /// Waits up to the timeout for a block, then merges the following queued blocks into it
        /// without passing 1048576 bytes in total; returns null on timeout or when the end marker
        /// is reached.
        /// </summary>
        public byte[] DequeueBlock(Int32 timeoutMilliseconds)
        {
            byte[] resultBlock;
            lock (queueLock)
            {
                if (queue.Count == 0)
                {
                    // A negative timeout means do not wait at all, rather than waiting without
                    // limit as Monitor.Wait would.
                    if (timeoutMilliseconds < 0)
                    {
                        return null;
                    }

                    // wait for enqueue or timeout
                    if (!Monitor.Wait(queueLock, timeoutMilliseconds))
                    {
                        return null;
                    }
                }

                resultBlock = queue.Dequeue();

                // The null end marker is consumed here, so later calls find an empty queue.
                if (resultBlock is null)
                {
                    encodingComplete = true;
                    return null;
                }

                // maximum message size we support is 1MB + some overhead,
                // so we make an effort to bundle blocks into the largest
                // size we can.
                //
                for (;;)
                {
                    if (queue.Count == 0)
                        break; // queue is empty

                    byte[] nextBlock = queue.Peek();

                    if (nextBlock is null)
                        break; // next block is the end-of-queue marker

                    // Example: queued blocks of 600 KB, 300 KB and 200 KB give 900 KB now and
                    // leave the 200 KB block for the next call; one block already larger than 1 MB
                    // is still returned alone.
                    if (resultBlock.Length + nextBlock.Length > 1048576)
                        break; // combined block would be too large

                    resultBlock = resultBlock.Concat(nextBlock).ToArray();

                    var dequeuedBlock = queue.Dequeue();
                    System.Diagnostics.Debug.Assert(dequeuedBlock == nextBlock);
                }
            }

            return resultBlock;
        }

        /// <summary>
        /// Polls in 500 ms slices so that a cancel, an error state or the end of encoding is
        /// noticed while no block arrives.
        /// </summary>
        protected override byte[] GetDataPacket()
        {
            byte[] block = null;
            while (block == null && state == State.TrackData && !cancelRequested && !encodingComplete)
            {
                // block here till we get a block from the subclass or we notice the transcode is complete
                block = DequeueBlock(500);
            }

            // Reaching End with a null block lets GetPacket recurse into the end packet; after a
            // cancel the state stays TrackData and this returns null.
            if (encodingComplete)
            {
                state = State.End;
            }

            if (block == null)
            {
                return null;
            }

            return GenerateDataPacket(block);
        }
    }

    /// <summary>
    /// Transcodes the source to 48 kHz PCM, feeds it to a native Opus encoder on the worker thread,
    /// and queues each page the encoder writes back.
    /// </summary>
    internal class ETDPDownloadOpus : EncoderHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct OpusEncCallbacks
        {
            public ope_write_func write;
            public ope_close_func close;
        };

        public delegate Int32 ope_write_func(IntPtr user_data, IntPtr buf, int len);
        public delegate Int32 ope_close_func(IntPtr user_data);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ope_encoder_create_callbacks(ref OpusEncCallbacks callbacks,
                                                     IntPtr user_data,
                                                     IntPtr comments,
                                                     int rate,
                                                     int channels,
                                                     int family,
                                                     out int error);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ope_encoder_get_page(IntPtr enc, out IntPtr page_ptr, out Int32 len, Int32 flush);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ope_comments_create();

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern void ope_comments_destroy(IntPtr comments);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ope_encoder_write_float(IntPtr enc, float[] pcm, Int32 samples_per_channel);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ope_encoder_drain(IntPtr enc);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ope_encoder_music_setup(IntPtr enc, Int32 bitrate);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern void ope_encoder_destroy(IntPtr enc);

        AudioStream audioStream;
        readonly JList signalPath = new JList();

        /// <summary>
        /// The delegates are held in fields so the garbage collector keeps them alive while native
        /// code holds their function pointers.
        /// </summary>
        ope_write_func _writeCallback;
        ope_close_func _closeCallback;

        IntPtr encoder = IntPtr.Zero;
        bool audioStreamEOF;

        const int sampleRate    = 48000;
        const int bitsPerSample = 24;
        const bool enforceBitsPerSample = true;
        /// <summary>
        /// 2880 samples per channel is 60 ms at 48000 Hz, the largest PCM chunk passed to the
        /// encoder per call.
        /// </summary>
        const int samplesPerBlock = 2880;

        public ETDPDownloadOpus(long trackId, string filePath_, JDictionary formatDetails, Quality quality_, JDictionary sourceElement, HttpTransaction tx)
            : base(trackId, filePath_, formatDetails, quality_, tx)
        {
            if (quality != Quality.LossyHigh && quality != Quality.Lossy)
            {
                throw new InvalidOperationException($"invalid quality for opus encoder: {quality}");
            }

            signalPath.Add(sourceElement);

            var env = new AudioEnv(null, null);

            audioStream = new TranscodeStream(env, filePath, signalPath,
                sampleRate: sampleRate,
                bitsPerSample: bitsPerSample,
                forcePcm: true);

            if (audioStream.Format.SampleRate != sampleRate)
            {
                SignalError(HttpStatusCode.InternalServerError,
                            "TranscodeStream generated an unexpected sample rate");
                return;
            }

            // Lossy gives 96000 bps and LossyHigh gives 256000 bps, and the description then reads
            // "Opus 48kHz 2ch 96kbps" or "Opus 48kHz 2ch 256kbps".
            int bitrate = quality == Quality.Lossy ? 96 * 1000 : 256 * 1000;

            signalPath.Add(new JDictionary
            {
                { "type",        "encoding" },
                { "quality",     "low" },
                { "description", $"Opus {sampleRate/1000}kHz 2ch {(bitrate/1000).ToString()}kbps" }
            });

            // These overwrite the source-file values from the base constructor so the client sees
            // the Opus output format.
            metadata["signal_path"] = signalPath;
            metadata["mime_type"] = "audio/opus";
            metadata["file_extension"] = ".opus";

            var trackFormat = new JDictionary
            {
                { "format", "Opus" },
                { "quality", "low" },
                { "bit_rate", bitrate },
                { "sample_rate", sampleRate },
                { "bits_per_sample", bitsPerSample },
                { "channels", 2 },
                { "mqa_original_sample_rate", 0 },
                { "is_dts", false }
            };
            metadata["track_format"] = trackFormat;

            _writeCallback = WriteCallback;
            _closeCallback = CloseCallback;

            var opusEncCallbacks = new OpusEncCallbacks()
            {
                write = _writeCallback,
                close = _closeCallback
            };

            IntPtr comments = ope_comments_create();
            encoder = ope_encoder_create_callbacks(ref opusEncCallbacks, IntPtr.Zero, comments, sampleRate, audioStream.Format.Channels, 0, out int err);
            // The comments object is needed only for the create call and is released right after
            // it.
            ope_comments_destroy(comments);

            // Each early return skips Start, so no worker runs and the Error state makes GetPacket
            // return null.
            if (encoder == IntPtr.Zero)
            {
                SignalError(HttpStatusCode.InternalServerError, $"ope_comments_create failed, err={err}");
                return;
            }

            int rc = ope_encoder_music_setup(encoder, bitrate);
            if (rc != 0)
            {
                SignalError(HttpStatusCode.InternalServerError, $"ope_encoder_music_setup failed, err={rc}");
                return;
            }

            // Started last, so the worker sees a fully set-up encoder.
            Start();
        }

        /// <summary>
        /// Copies len bytes of the native page into a managed block; a nonzero return, sent once
        /// cancel or error is seen, tells the encoder the write failed.
        /// </summary>
        private Int32 WriteCallback(IntPtr user_data, IntPtr buf, Int32 len)
        {
            var block = new byte[len];
            Marshal.Copy(buf, block, 0, len);
            EnqueueBlock(block);
            return cancelRequested || ErrorSignalled() ? 1 : 0;
        }

        private Int32 CloseCallback(IntPtr user_data)
        {
            // The null block becomes encodingComplete in DequeueBlock, which moves the download to
            // End.
            EnqueueBlock(null); // mark the end of the output stream
            return 0;
        }

        /// <summary>
        /// Reads up to 2880 samples per channel; returns true once the source yields none, after
        /// asking the encoder to drain its remaining output.
        /// </summary>
        bool FeedEncoder(AudioBuffer buf, float[] floatbuf)
        {
            bool done = false;

            Int32 samples = audioStream.Read(buf, samplesPerBlock);
            if (samples == 0)
            {
                done = true;

                int err_code = ope_encoder_drain(encoder);
                if (err_code != 0)
                {
                    SignalError(HttpStatusCode.InternalServerError, $"ope_encoder_drain failed: {err_code}");
                }
            }
            else
            {
                // Each 24-bit little-endian sample is placed in the top three bytes of a 32-bit
                // value, read as signed and divided by Int32.MaxValue; bytes 00 00 40 give
                // 0x40000000, about 0.5.
                for (int k = 0; k < samples * audioStream.Format.Channels; ++k)
                {
                    UInt32 sample = (UInt32)(buf.ByteBuffer[k * 3 + 0] << 8 | buf.ByteBuffer[k * 3 + 1] << 16 | buf.ByteBuffer[k * 3 + 2] << bitsPerSample);
                    floatbuf[k] = (float) ((Int32) sample / (double) Int32.MaxValue);
                }

                int err_code = ope_encoder_write_float(encoder, floatbuf, samples);
                if (err_code != 0)
                {
                    SignalError(HttpStatusCode.InternalServerError, $"ope_encoder_write failed: {err_code}");
                }
            }
            return done;
        }

        /// <summary>
        /// Feeds blocks until end of input, an error or a cancel, then destroys the encoder on this
        /// same thread and logs how long the transcode took.
        /// </summary>
        protected override void WorkerMethod()
        {
            DateTime opusStartTime = DateTime.Now;

            var buf = new AudioBuffer(audioStream.Env);
            var floatbuf = new float[samplesPerBlock * audioStream.Format.Channels];

            bool done = false;
            while (!done && !ErrorSignalled() && !cancelRequested)
                done = FeedEncoder(buf, floatbuf);

            // Zeroing the handle and dropping the delegates only after destroy keeps the callbacks
            // reachable for as long as the native encoder can call them.
            ope_encoder_destroy(encoder);
            encoder = IntPtr.Zero;
            _writeCallback = null;
            _closeCallback = null;

            TimeSpan tsTranscode = (DateTime.Now - opusStartTime);
            double durOpusTranscode = tsTranscode.TotalSeconds;

            Log.WriteInfo($"Opus transcoding complete; took {durOpusTranscode:F3} seconds");
        }
    }
}
