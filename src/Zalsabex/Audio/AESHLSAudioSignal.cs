/*
 * Turns an AES HLS URL into an IAudioSignal of PCM frames. The constructor opens AESHLSStream and
 * takes its container format, then opens a streaming decoder over a FailureRecordingStream wrapper
 * and reads the PCM format from that decoder. Read pulls 32-bit samples from the decoder and
 * repacks them with DspHelper into the caller's byte buffer. Seek replaces the decoder with a
 * fresh one. _pos is advanced only by the frame count of each Read.
 */
using System;
using System.IO;

using Base;

using Zalsabex.Media;
using Status = Zalsabex.Media.Status;

namespace Zalsabex.Audio {
    /// <summary>
    /// Decodes an HLS playlist whose segments may be AES-128 encrypted (AESHLSStream fetches the
    /// playlist, the key and the segments and decrypts them). The playlist's durations give the
    /// length, so it can be seeked: the stream restarts at the segment holding the target and the
    /// frames before the target are decoded and dropped.
    /// </summary>
    public class AESHLSAudioSignal : IAudioSignal, IDisposable {
        long _pos;
        StreamFormat _format;
        DspHelper _helper;
        AESHLSStream _stream;
        /// <summary>
        /// _OpenDecoder creates this wrapper anew each time, so the Failure it reports belongs to
        /// the current decoder.
        /// </summary>
        FailureRecordingStream _decoderstream;
        IDecoder _decoder;
        FileFormat _streamformat;
        int[] _buf;

        public AESHLSAudioSignal(string url) {
            try {
                _stream = new AESHLSStream(new Uri(url));
                if (!_stream.Format.HasValue) {
                    throw new Exception("couldn't determine stream format; bailing out");
                }
                _streamformat = _stream.Format.Value;
                _OpenDecoder();
                var raw = _decoder.AudioFileInfo;
                _format = new StreamFormat(raw.Channels, raw.BitsPerSample, raw.SampleRate, StreamChannelLayout.Unknown, false);
                _helper = new DspHelper(_format.BitsPerSample, _format.Channels);
                // The PCM format is only known once the decoder is open, so it is handed to the
                // stream after the decoder, never before.
                _stream.SetStreamFormat(_format);
            } catch {
                // Releases whatever was opened before the failure, then rethrows the original
                // exception.
                Dispose();
                throw;
            }
        }

        void _OpenDecoder() {
            Status ok = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateStreamingDecoder(_streamformat, _decoderstream = new FailureRecordingStream(_stream), 0, out _decoder);
            if (ok == Status.NotSupported || ok == Status.CorruptFile) {
                throw new CorruptMediaException();
            } else if (ok != Status.Success) {
                throw new Exception("Decoder init failure: " + ok);
            }
        }

        public FileFormat StreamFormat { get { return _streamformat; } }

        public event IAudioSignal_InfoDelegate Info = null;

        public bool CanSeek { get { return true; } }
        public long FramePosition { get { return _pos; } }
        public long? FrameCount {
            get {
                long len = _stream.Length;
                // For example, 1,764,000 bytes at 4 bytes per frame gives 441,000 frames. A length
                // of 0 or less gives null.
                return len > 0 ? len / _format.BytesPerFrame : (long?)null;
            }
        }
        public StreamFormat Format { get { return _format; } }

        public void Seek(long whichframe) {
            // For example, take 16-bit stereo (4 bytes per frame) and a target of 100,000 frames,
            // with the stream restarting at byte 352,800. Then start is 88,200, and the loop below
            // decodes and drops 4096, 4096 and then 3608 frames.
            long start = _stream.Seek(whichframe * _format.BytesPerFrame, SeekOrigin.Begin) / _format.BytesPerFrame;
            _decoder.Dispose();
            _decoder = null;
            _OpenDecoder();
            _pos = start;
            var skip = new byte[4096 * _format.BytesPerFrame];
            while (_pos < whichframe) {
                // Stops early at end of stream, which leaves _pos short of the target.
                if (Read(skip, 0, (int)Math.Min(4096, whichframe - _pos)) == 0)
                    break;
            }
        }

        public int Read(byte[] buffer, int offset, int frames) {
            if (frames == 0) return 0;
            _helper.EnsureDspBuf(ref _buf, frames);
            try {
                int br = _decoder.AverageBitRate;
                // Bit rate reporting is best effort. Any exception from the decoder property or
                // from a handler is swallowed, so it cannot stop the read.
                if (br != 0 && Info != null) Info(this, "abr", br.ToString());
            } catch { }
            Status ok = _decoder.Read(_buf, frames, out int frames_read);

            // A failure recorded on the wrapper takes precedence over the decoder's status, so the
            // caller sees the underlying I/O cause rather than a decode error.
            if (ok != Status.Success || frames_read == 0) {
                Exception f = _decoderstream != null ? _decoderstream.Failure : null;
                if (f != null) throw new IOException("AES HLS stream failed: " + f.Message, f);
            }

            // Success with zero frames read means end of stream, and Read returns 0.
            if (ok == Status.Success) {
                _helper.RepackFrom32(_buf, buffer, offset, frames_read);
            } else {
                if ((ok == Status.NotSupported) || (ok == Status.CorruptFile)) {
                    throw new CorruptMediaException();
                }
                throw new IOException("Read failure: " + ok);
            }

            _pos += frames_read;
            return frames_read;
        }

        public void Dispose() {
            if (_decoder != null) {
                try {
                    _decoder.Dispose();
                    _decoder = null;
                } catch { }
            }
            if (_stream != null) {
                try {
                    _stream.Dispose();
                    _stream = null;
                } catch { }
            }
        }
    }
}
