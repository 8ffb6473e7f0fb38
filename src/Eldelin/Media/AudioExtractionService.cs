/*
 * Reads audio files through native decoder calls: it finds the format and stream parameters, runs
 * a full analysis, and creates decoder objects. The constructor looks for an external decoding
 * tool on PATH and passes it to the native layer. A shared flag records whether that tool was
 * found, and ForceMissingCodecs can clear it later. The file-based methods open a MediaFile,
 * detect its format, create a native decoder over it, and then free the decoder and file on every
 * exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Base;
using Zalsabex.Audio;

namespace Eldelin.Media
{
    public class AudioExtractionService : IAudioExtractionService
    {
        public void ForceMissingCodecs()
        {
            // The flag is cleared and the native tool path is reset to null together, so the two
            // reported properties stay in line with what the native layer was given.
            _is_decoder_available = false;
            Native.raltadex_oop_decoder_set_tool_path(null);
        }

        public AudioExtractionService()
        {
            // look for ffmpeg
            string tool = Resolve("ffmpeg") ?? Resolve("avconv");
            if (tool != null)
            {
                Base.Log.WriteInfo("[media] resolved oop decoder to {0}", tool);
                Native.raltadex_oop_decoder_set_tool_path(tool);
                _is_decoder_available = true;
            }
            else
            {
                Base.Log.WriteInfo("[media] failed to resolve oop decoder");
            }
        }

        /// <summary>
        /// Returns the full path of the first match or null. A name that exists relative to the
        /// current directory wins before any PATH lookup.
        /// </summary>
        string Resolve(string filename)
        {
            // just blithely return if given path includes a directory
            FileInfo fi = new(filename);
            if (fi.Exists) return fi.FullName;

            List<string> path = new();

            // get PATH
            var p = Environment.GetEnvironmentVariable("PATH");
            if (p != null)
            {
                // PATH is split on ':' and empty entries are dropped, so "/usr/bin::/bin" yields
                // two directories, searched in that order.
                foreach (var dir in p.Split(':', StringSplitOptions.RemoveEmptyEntries))
                {
                    path.Add(dir);
                }
            }

            foreach (var dir in path)
            {
                fi = new(Path.Combine(dir, filename));
                if (fi.Exists) return fi.FullName;
            }
            return null;
        }

        public bool IsOutOfProcessDecoderAvailable => _is_decoder_available;

        /// <summary>
        /// Always the negation of IsOutOfProcessDecoderAvailable, since both read the same field.
        /// </summary>
        public bool IsMissingCodecs => !_is_decoder_available;

        /// <summary>
        /// Static, so setting it through any instance changes the cache that MediaFile uses
        /// everywhere.
        /// </summary>
        public static IStreamingMediaCache Cache
        {
            get => MediaFile.Cache;
            set => MediaFile.Cache = value;
        }

        public Status GetFileFormat(
            string filename_or_url, out AudioFileInfo audioparams)
        {
			Log.WriteDebug("GetFileFormat start, no mediafile arg, filename: " + filename_or_url);
            audioparams = null;

            // open the file
            Status status = MediaFile.TryCreate(filename_or_url, out MediaFile mediafile);
            if (status != Status.Success) return status;
            // The file opened by this overload is disposed once the shared overload returns,
            // whatever status it gives.
            using (mediafile)
            {
                return GetFileFormat(filename_or_url, mediafile, out audioparams);
            }
        }

        public Status GetFileFormat(
            string filename_or_url, MediaFile mediafile, out AudioFileInfo audioparams)
        {
			Log.WriteDebug("GetFileFormat start, filename: " + filename_or_url);
            audioparams = null;

            // seek
            try
            {
                // A file that is already at position 0 is accepted even if it cannot seek; only a
                // non-zero position needs a rewind. An exception from Position or the rewind is
                // reported as IoFailure.
                if (mediafile.Position != 0)
                {
                    if (!mediafile.CanSeek)
                    {
                        return Native.ConvertDecoderStatus(DecoderStatus.ErrorSeekRequired);
                    }
                    mediafile.Position = 0;
                }
            }
            catch
            {
                return Status.IoFailure;
            }

            // detect format
            IoStatus iostatus = Native.raltadex_mediaformat_detect(
                filename_or_url, mediafile, out FileFormat format);
            // The format is checked before the I/O status, so an undetected format reports
            // UnsupportedFormat even when the read also failed.
            if (format == FileFormat.Invalid)
            {
                return Status.UnsupportedFormat;
            }
			Log.WriteDebug($"GetFileFormat after mediaformat_detect, filename: {filename_or_url}, iostatus: {iostatus}");
            if (iostatus != IoStatus.Ok)
            {
                return Native.ConvertIoStatus(iostatus);
            }

            // create decoder
            IntPtr decoder = Native.raltadex_decoder_new(format, mediafile, 0);
            if (decoder == IntPtr.Zero)
            {
                return Status.UnknownFailure;
            }

            // read parameters
            DecoderStatus decstatus = Native.raltadex_decoder_get_params(
                    decoder, out int samplerate, out int bitspersample,
                    out int channels, out int is_float, out StreamChannelLayout layout,
                    out long framecount);
            // The decoder is used only to read parameters, so it is deleted before decstatus is
            // checked and is freed on both the success and the failure path.
            Native.raltadex_decoder_delete(decoder);
			Log.WriteDebug($"GetFileFormat after decoder_get_params, filename: {filename_or_url}, decstatus: {decstatus}");
            if (decstatus != DecoderStatus.Success)
            {
                return Native.ConvertDecoderStatus(decstatus);
            }

            // parameters read successfully, return
            audioparams = new(format, samplerate, bitspersample, channels, layout, framecount)
            {
                IsFloat = is_float != 0
            };
            return Status.Success;
        }

        public Status CreateFileDecoder(
            string filename_or_url, int initial_seek_ms, out IDecoder decoder,
            CacheHints cachehints = null)
        {
            Status s = Decoder.TryCreate(
                filename_or_url, initial_seek_ms, out Decoder dec, cachehints);
            decoder = dec;
            return s;
        }

        public Status CreateFileDecoder(
            string filename_or_url, MediaFile mediafile,
            int initial_seek_ms, out IDecoder decoder, CacheHints cachehints = null)
        {
            Status s = Decoder.TryCreate(filename_or_url, mediafile, initial_seek_ms, out Decoder dec);
            decoder = dec;
            return s;
        }

        public Status CreateStreamingDecoder(
            FileFormat format, Stream stream,
            int initial_seek_ms, out IDecoder decoder)
        {
            // Reads from a caller-supplied stream with a known format, so no file detection is
            // done.
            Status s = Decoder.TryCreate(format, stream, initial_seek_ms, out Decoder dec);
            decoder = dec;
            return s;
        }

        public Status GetBitrate(
            string filename_or_url, out int? bitrate)
        {
            // Bitrate lookup is not implemented here: the result is always null with NotSupported.
            bitrate = null;
            return Status.NotSupported;
        }

        public Status Analyze(
            string filename_or_url, bool slow, Func<bool> check_cancel,
            out int lengthms, out int noisestartms, out int noiseendms, out bool isdts,
            out double loudness, out double loudness_range,
            out double[] true_peak, out double[] sample_peak,
            out byte[] waveform, out int mqa_orfs, out long frame_count,
            out int spectrogram_n_slices, out int spectrogram_n_mels, out double[] spectrogram_array)
        {
            MediaFile mediafile = null;
            IntPtr decoder = IntPtr.Zero, spectrogram_ptr = IntPtr.Zero;
            // Every out value is set before the first return, so callers get zeros and nulls on
            // any failure path.
            lengthms = noisestartms = noiseendms = 0;
            isdts = false;
            loudness = loudness_range = 0.0;
            true_peak = sample_peak = null;
            mqa_orfs = 0;
            waveform = null;
            frame_count = 0;
            spectrogram_n_slices = 0;
            spectrogram_n_mels = 0;
            spectrogram_array = null;

            // open the file
            Status status = MediaFile.TryCreate(
                filename_or_url, out mediafile);
            if (status != Status.Success)
            {
                return status;
            }

            try
            {
                // detect format
                IoStatus iostatus = Native.raltadex_mediaformat_detect(
                    filename_or_url, mediafile, out FileFormat format);
                if (format == FileFormat.Invalid)
                {
                    return Status.UnsupportedFormat;
                }
                if (iostatus != IoStatus.Ok)
                {
                    return Native.ConvertIoStatus(iostatus);
                }

                // create decoder
                decoder = Native.raltadex_decoder_new(format, mediafile, 0);
                if (decoder == IntPtr.Zero)
                {
                    return Status.UnknownFailure;
                }

                // analyze
                waveform = new byte[WAVEFORM_STEPS];
                // The native call fills fixed 32-slot buffers; after success they are cut down to
                // the reported channel count, so stereo gives two-element arrays.
                true_peak = new double[32];
                sample_peak = new double[32];
                int channels = 0;
                // Adapts the caller's parameterless cancel check to the native callback signature
                // and ignores the callback's argument.
                Native.CheckCancelDelegate cancel = (_) => check_cancel();
                DecoderStatus decstatus = Native.raltadex_analyze(
                    decoder, slow, WAVEFORM_STEPS, cancel, IntPtr.Zero,
                    out lengthms, out noisestartms, out noiseendms,
                    out isdts, out loudness, out loudness_range, true_peak,
                    sample_peak, out channels,
                    waveform, out mqa_orfs, out frame_count,
                    out spectrogram_n_slices, out spectrogram_n_mels,
                    out spectrogram_ptr);
                if (decstatus == DecoderStatus.Success)
                {
                    if (channels == 0)
                    {
                        // This exception is caught below, so a zero channel count on success
                        // reaches the caller as UnknownFailure after being logged.
                        throw new InvalidOperationException("channels cannot be 0 here");
                    }
                    true_peak = true_peak.Take(channels).ToArray();
                    sample_peak = sample_peak.Take(channels).ToArray();
                    // The native spectrogram is a flat buffer of slices times mels doubles. For
                    // example, 100 slices and 64 mels copy 6400 values into a managed array.
                    spectrogram_array = new double[spectrogram_n_slices * spectrogram_n_mels];
                    Marshal.Copy(spectrogram_ptr, spectrogram_array, 0, spectrogram_n_slices * spectrogram_n_mels);
                }

                return Native.ConvertDecoderStatus(decstatus);
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[analyze] unexpected error: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                // The decoder is deleted before the MediaFile it reads from is disposed, and then
                // the native spectrogram buffer is released.
                if (decoder != IntPtr.Zero) Native.raltadex_decoder_delete(decoder);
                if (mediafile != null) mediafile.Dispose();
                Native.raltadex_analyze_free_spectrogram(spectrogram_ptr);
            }
        }

                private bool _is_decoder_available;
        private static Logger Log = new(
            null, null, "zalsabex.broker.media.audioextractionservice_debug",
            new[] { "media", "audioextractionservice" },
            new[] { "audioextractionservicedebug", "mediaservicedebug" },
            null, false);
        /// <summary>
        /// Sets both the waveform buffer length and the step count passed to the analysis, so each
        /// waveform byte stands for one of 2000 steps.
        /// </summary>
        private const int WAVEFORM_STEPS = 2000;
    }
}
