/*
 * Reads audio files through the native library by opening or receiving a MediaFile, detecting its
 * format from the lowercased path and the open file, building a native decoder for it and
 * converting native status codes into Status values. GetFileFormat reads only the stream
 * parameters and frees its decoder at once. The CreateFileDecoder and CreateStreamingDecoder
 * methods hand decoder creation to Decoder.TryCreate. Analyze runs one native pass that fills
 * length, loudness, peaks, a waveform and optionally a spectrogram. Native decoder handles are
 * freed in the method that made them, and a MediaFile is disposed only by the overload that opened
 * it.
 */
namespace Zalsabex.Media;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Zalsabex.Audio;

#nullable enable

public class AudioExtractionService : IAudioExtractionService
{
    public void ForceMissingCodecs()
    {
    }

    public bool IsMissingCodecs => false;

    /// <summary>
    /// Static, so one value is shared by every instance; reading and writing both go straight to
    /// MediaFile.Cache.
    /// </summary>
    public static IStreamingMediaCache? Cache
    {
        get => MediaFile.Cache;
        set => MediaFile.Cache = value;
    }

    /// <summary>
    /// Default waveform length for Analyze, one byte per step, so a call with the default fills a
    /// 2000-byte waveform array.
    /// </summary>
    public const int WAVEFORM_STEPS = 2000;

    /// <summary>
    /// Opens the file itself and disposes it when the other overload returns, on success or
    /// failure. If opening fails, that status is returned unchanged and audioparams stays null.
    /// </summary>
    public Status GetFileFormat(string filename_or_url, out AudioFileInfo? audioparams)
    {
        Base.Log.WriteDebug(
            "GetFileFormat start, no mediafile arg, filename: "
                + Base.LogRedaction.UrlForLog(filename_or_url)
        );
        audioparams = null;
        // Open the media file
        var s = MediaFile.TryCreate(filename_or_url, out var mediafile, null);
        if (s != Status.Success)
        {
            return s;
        }
        using (mediafile)
        {
            return GetFileFormat(filename_or_url, mediafile, out audioparams);
        }
    }

    /// <summary>
    /// The caller keeps ownership of mediafile: this overload may move its position to 0 but never
    /// disposes it. Any failing step returns at once and leaves audioparams null.
    /// </summary>
    public Status GetFileFormat(
        string filename_or_url,
        MediaFile mediafile,
        out AudioFileInfo? audioparams
    )
    {
        Base.Log.WriteDebug(
            "GetFileFormat start, filename: " + Base.LogRedaction.UrlForLog(filename_or_url)
        );
        audioparams = null;
        // Ensure the media file is at the beginning
        try
        {
            // Detection and decoding start from byte 0, so a file that has already been read must
            // be rewound. A non-seekable file that is not at 0 fails with the seek-required
            // decoder error, and any exception from reading or setting Position becomes IoFailure.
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

        var iostat = Native.raltadex_mediaformat_detect(
            filename_or_url,
            mediafile,
            out FileFormat format
        );
        // The format is checked before iostat, so a file that cannot be identified reports
        // UnsupportedFormat even if detection also returned an I/O error.
        if (format == FileFormat.Unknown)
        {
            return Status.UnsupportedFormat;
        }

        Base.Log.WriteDebug(
            $"GetFileFormat after mediaformat_detect, filename: {Base.LogRedaction.UrlForLog(filename_or_url)}, iostatus: {iostat}"
        );

        if (iostat != IoStatus.Ok)
        {
            return Native.ConvertIoStatus(iostat);
        }

        // Seek offset 0 opens the decoder at the start; here the decoder is needed only for its
        // stream parameters.
        var decoder = Native.raltadex_decoder_new(format, mediafile, 0);
        if (decoder == IntPtr.Zero)
        {
            return Status.UnknownFailure;
        }

        var decstatus = Native.raltadex_decoder_get_params(
            decoder,
            out int samplerate,
            out int bitspersample,
            out int channels,
            out int is_float,
            out var layout,
            out long frame_count
        );

        // Freed before the status is checked, so the handle is released on both the success path
        // and the failure path.
        Native.raltadex_decoder_delete(decoder);

        Base.Log.WriteDebug(
            $"GetFileFormat after decoder_get_params, filename: {Base.LogRedaction.UrlForLog(filename_or_url)}, decstatus: {decstatus}"
        );

        if (decstatus != DecoderStatus.Success)
        {
            return Native.ConvertDecoderStatus(decstatus);
        }

        // is_float arrives as a native int and any nonzero value counts as floating point; for
        // example, 1 gives IsFloat true and 0 gives false.
        audioparams = new(
            format,
            samplerate,
            bitspersample,
            channels,
            layout,
            frame_count
        )
        {
            IsFloat = is_float != 0,
        };
        return Status.Success;
    }

    /// <summary>
    /// Decoder.TryCreate does the work, and its concrete Decoder result is copied into the
    /// interface-typed out parameter together with the returned status.
    /// </summary>
    public Status CreateFileDecoder(
        string filename_or_url,
        int initial_seek_ms,
        out IDecoder? decoder,
        CacheHints? cachehints = null
    )
    {
        var s = Decoder.TryCreate(filename_or_url, initial_seek_ms, out Decoder? created, cachehints);
        decoder = created;
        return s;
    }

    public Status CreateFileDecoder(
        string filename_or_url,
        MediaFile mediafile,
        int initial_seek_ms,
        out IDecoder? decoder,
        CacheHints? cachehints = null
    )
    {
        var s = Decoder.TryCreate(
            filename_or_url,
            mediafile,
            initial_seek_ms,
            out Decoder? created
        );
        decoder = created;
        return s;
    }

    /// <summary>
    /// A raw stream has no path to detect a format from, so the caller supplies the format.
    /// </summary>
    public Status CreateStreamingDecoder(
        FileFormat format,
        System.IO.Stream stream,
        int initial_seek_ms,
        out IDecoder? decoder
    )
    {
        var s = Decoder.TryCreate(format, stream, initial_seek_ms, out Decoder? created);
        decoder = created;
        return s;
    }

    public Status GetBitrate(string filename_or_url, out int? bitrate)
    {
        bitrate = null;
        // Not supported in this implementation
        return Status.NotSupported;
    }

    /// <summary>
    /// Null is allowed; otherwise the length must equal waveform_steps. For example, 2000 steps
    /// with a 1000-byte treble array throws ArgumentException. Analyze calls this first, so a bad
    /// argument fails before any file is opened.
    /// </summary>
    internal static void CheckTrebleLength(byte[]? waveform_treble, int waveform_steps)
    {
        if (waveform_treble != null && waveform_treble.Length != waveform_steps)
        {
            throw new ArgumentException(
                "waveform_treble must hold waveform_steps values",
                nameof(waveform_treble)
            );
        }
    }

    public unsafe Status Analyze(
        string filename_or_url,
        bool slow,
        Func<bool> check_cancel,
        out int lengthms,
        out int noisestartms,
        out int noiseendms,
        out bool isdts,
        out double loudness,
        out double loudness_range,
        out double[] true_peak,
        out double[] sample_peak,
        out byte[] waveform,
        out int mqa_orfs,
        out long frame_count,
        out int spectrogram_n_slices,
        out int spectrogram_n_mels,
        out double[] spectrogram_array,
        bool want_spectrogram = true,
        int waveform_steps = WAVEFORM_STEPS,
        byte[]? waveform_treble = null
    )
    {
        CheckTrebleLength(waveform_treble, waveform_steps);
        MediaFile? mediafile = null;
        IntPtr decoder = IntPtr.Zero;
        IntPtr spectrogram = IntPtr.Zero;
        // Every out parameter gets a value up front because C# requires them to be assigned on
        // every return, including the early failure returns below. The arrays use null! and are
        // replaced only once a decoder exists.
        lengthms =
            noisestartms =
            noiseendms =
            0;
        isdts = false;
        loudness = 0.0;
        loudness_range = 0.0;
        true_peak = sample_peak = null!;
        mqa_orfs = 0;
        waveform = null!;
        frame_count = 0L;
        spectrogram_n_slices = 0;
        spectrogram_n_mels = 0;
        spectrogram_array = null!;
        // Open the media file
        var s = MediaFile.TryCreate(filename_or_url, out mediafile, null);
        // This returns before the try block, so the finally block does not run for a file that
        // failed to open.
        if (s != Status.Success)
        {
            return s;
        }
        try
        {
            IoStatus iostat = Native.raltadex_mediaformat_detect(
                filename_or_url,
                mediafile,
                out FileFormat format
            );
            // As in GetFileFormat, an unidentified format wins over an I/O status from detection.
            if (format == FileFormat.Unknown)
            {
                return Status.UnsupportedFormat;
            }
            if (iostat != IoStatus.Ok)
            {
                return Native.ConvertIoStatus(iostat);
            }
            // create decoder
            decoder = Native.raltadex_decoder_new(format, mediafile, 0);
            if (decoder == IntPtr.Zero)
            {
                return Status.UnknownFailure;
            }
            // Buffers are allocated only after the decoder exists. The peak arrays get 32 slots
            // because the channel count is known only after the native call reports it.
            waveform = new byte[waveform_steps];
            true_peak = new double[32];
            sample_peak = new double[32];
            int channels = 0;
            // Adapts the caller's Func<bool> to the native callback signature and ignores
            // userdata, which is passed as zero below. A Canceled result from the native call maps
            // to Status.Canceled.
            Native.CheckCancelDelegate check_cancel_nat = (userdata) => check_cancel();
            // A spectrogram is requested by passing the address of the local spectrogram variable,
            // which the native side can fill with a buffer pointer; zero asks for none. The local
            // stays zero unless written, and finally passes it to the free call.
            var spectrogram_ptr = want_spectrogram ? (IntPtr)(&spectrogram) : IntPtr.Zero;
            var decstatus = Native.raltadex_analyze(
                decoder,
                slow,
                waveform_steps,
                check_cancel_nat,
                IntPtr.Zero,
                out lengthms,
                out noisestartms,
                out noiseendms,
                out isdts,
                out loudness,
                out loudness_range,
                true_peak,
                sample_peak,
                out channels,
                waveform,
                out mqa_orfs,
                out frame_count,
                out spectrogram_n_slices,
                out spectrogram_n_mels,
                spectrogram_ptr,
                waveform_treble!
            );
            // Outputs are post-processed only on success. On any other status, waveform and the
            // peak arrays keep their allocated sizes and spectrogram_array stays null.
            if (decstatus == DecoderStatus.Success)
            {
                // This exception is caught below, logged, and returned as UnknownFailure.
                if (channels == 0)
                {
                    throw new InvalidOperationException("channels cannot be 0 here");
                }
                // Trims the 32-slot peak arrays to the reported channel count; for example, 2
                // channels yields two-element true_peak and sample_peak arrays.
                true_peak = true_peak.Take(channels).ToArray();
                sample_peak = sample_peak.Take(channels).ToArray();
                if (want_spectrogram)
                {
                    // Copies slices × mels doubles out of the native buffer; for example, 100
                    // slices of 64 mels copies 6400 values. The native buffer itself is released
                    // in finally.
                    spectrogram_array = new double[spectrogram_n_slices * spectrogram_n_mels];
                    Marshal.Copy(
                        spectrogram,
                        spectrogram_array,
                        0,
                        spectrogram_n_slices * spectrogram_n_mels
                    );
                }
                else
                {
                    // When no spectrogram was requested, the counts are reset to 0 and an empty
                    // array is returned, whatever the native call wrote into them.
                    spectrogram_n_slices = 0;
                    spectrogram_n_mels = 0;
                    spectrogram_array = Array.Empty<double>();
                }
            }
            return Native.ConvertDecoderStatus(decstatus);
        }
        catch (Exception e)
        {
            Base.Log.WriteError("[analyze] unexpected error: " + e?.ToString());
            return Status.UnknownFailure;
        }
        finally
        {
            // Runs on every return inside try, including the UnsupportedFormat, failure and cancel
            // paths. The decoder is freed first, then the MediaFile it reads from, then the
            // spectrogram buffer.
            if (decoder != IntPtr.Zero)
            {
                Native.raltadex_decoder_delete(decoder);
            }
            mediafile?.Dispose();
            Native.raltadex_analyze_free_spectrogram(spectrogram);
        }
    }
}
