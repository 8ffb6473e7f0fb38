/*
 * Declares the managed entry points into the native audio library for encoding, media-file I/O,
 * decoding, analysis and tag access, plus the callback delegate types that native code calls back
 * through. Private externs that take an allocator pointer or a pre-encoded byte path are wrapped
 * by public overloads. These overloads pass zero for the allocator, unwrap MediaFile.Handle, or
 * encode the path as NUL-terminated UTF-8. The Convert methods map native EncoderStatus,
 * DecoderStatus, IoStatus and TagStatus codes onto the shared Status enum, with unlisted codes
 * falling to a failure value. Handles returned here are paired with matching delete, close or free
 * functions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Zalsabex.Audio;

namespace Zalsabex.Media;

using System;
using System.Runtime.InteropServices;
using System.Text;
using Zalsabex.Audio;

/// <summary>
/// P/Invoke bindings for the roonmedia native library.
/// </summary>
internal static class Native
{
    /// <summary>
    /// One library name is used by every import in the class, so all of them bind to the same
    /// native module.
    /// </summary>
    private const string DLL = "roonmedia";

    // Encoder functions
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern EncoderStatus raltadex_encoder_write_frames(
        IntPtr encoder,
        int[] buf,
        int nframes
    );

    /// <summary>
    /// Returns an EncoderStatus, which ConvertEncoderStatus below maps to Status.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern EncoderStatus raltadex_encoder_finish(IntPtr encoder);

    /// <summary>
    /// CharSet.Unicode marshals filename as UTF-16. The only caller shown, the public wrapper
    /// below, passes zero for alloc.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private static extern IntPtr raltadex_encoder_new(
        IntPtr alloc,
        int format,
        int samplerate,
        int bitspersample,
        int channels,
        long length_estimate,
        string filename
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr raltadex_encoder_delete(IntPtr encoder);

    /// <summary>
    /// Public form of the encoder constructor: passes a zero allocator and casts the format enum to
    /// the int the native signature takes. length_estimate is passed through, and
    /// AudioCompressionService supplies -1 when no frame count is known.
    /// </summary>
    public static IntPtr raltadex_encoder_new(
        EncodeFormat format,
        int samplerate,
        int bitspersample,
        int channels,
        long length_estimate,
        string filename
    )
    {
        return raltadex_encoder_new(
            IntPtr.Zero,
            (int)format,
            samplerate,
            bitspersample,
            channels,
            length_estimate,
            filename
        );
    }

    // Media file functions
    private static byte[] _MarshalFilename(string filename_or_url)
    {
        // Allocates one byte more than the UTF-8 encoding needs and leaves that byte zero, giving
        // native code a NUL-terminated string. For example, "a.mp3" takes 5 bytes plus the
        // terminator, 6 in all, and a two-byte character like "é" adds 2 rather than 1.
        var bytes = new byte[Encoding.UTF8.GetByteCount(filename_or_url) + 1];
        Encoding.UTF8.GetBytes(filename_or_url, 0, filename_or_url.Length, bytes, 0);
        return bytes;
    }

    /// <summary>
    /// Takes the path already encoded by _MarshalFilename; [In] means the bytes are copied only
    /// toward native code.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern IoStatus raltadex_mediaformat_detect(
        [In] byte[] filename_or_url,
        IntPtr mediafile,
        out FileFormat format
    );

    /// <summary>
    /// No CharSet is set here, so the path marshals with the DllImport default (ANSI) rather than
    /// the UTF-16 used by raltadex_encoder_new.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open(
        string mediapath,
        out IntPtr mediafile
    );

    /// <summary>
    /// This overload marshals the path as ANSI, while raltadex_mediafile_open_local_wide takes an
    /// already-marshalled pointer.
    /// </summary>
    [DllImport(
        DLL,
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi,
        ExactSpelling = false
    )]
    public static extern IoStatus raltadex_mediafile_open_local(
        string mediapath,
        out IntPtr mediafile
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open_local_wide(
        IntPtr mediapath,
        out IntPtr mediafile
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open_stdio(
        IntPtr stdio_file_star,
        out IntPtr mediafile
    );

    /// <summary>
    /// Layers a buffer over another media handle; buffersize is passed through unchanged.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open_buffered(
        IntPtr inner_mediafile,
        out IntPtr mediafile,
        int buffersize
    );

    /// <summary>
    /// Builds a media handle over memory at ptr spanning length bytes. Any delegate handed to
    /// native code must stay referenced from managed code for as long as native code can still call
    /// it, because the garbage collector does not track native references.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open_ptr(
        IntPtr ptr,
        long length,
        MediaFileCloseDelegate close,
        IntPtr userdata,
        out IntPtr mediafile
    );

    /// <summary>
    /// Supplies all I/O through managed callbacks that share one userdata pointer, and passes
    /// is_seekable as given. As with raltadex_mediafile_open_ptr, every delegate passed here has to
    /// stay reachable for as long as native code may call it.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_open_custom(
        bool is_seekable,
        MediaFileSeekDelegate seek,
        MediaFileReadDelegate read,
        MediaFileTellDelegate tell,
        MediaFileLengthDelegate length,
        MediaFileEofDelegate eof,
        MediaFileCloseDelegate close,
        IntPtr userdata,
        out IntPtr mediafile
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool raltadex_mediafile_is_seekable(IntPtr mediafile);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int raltadex_mediafile_get_total_bytes_read(IntPtr mediafile);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_seek(IntPtr mediafile, long absolute_byte_offset);

    /// <summary>
    /// There are two read overloads. This one fills a managed array marked [Out], and the next
    /// writes to raw memory. Lengths and byte counts are pointer-sized IntPtr values in both.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_read(
        IntPtr mediafile,
        [Out] byte[] buf,
        IntPtr buflen,
        out IntPtr out_bytesread
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_read(
        IntPtr mediafile,
        IntPtr buf,
        IntPtr buflen,
        out IntPtr out_bytesread
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_close(IntPtr mediafile);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_tell(IntPtr mediafile, out long out_position);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IoStatus raltadex_mediafile_length(IntPtr mediafile, out long out_length);

    // Decoder functions
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr raltadex_decoder_new(
        IntPtr alloc,
        FileFormat format,
        IntPtr file,
        int seek_ms
    );

    /// <summary>
    /// The out values are raw native types; is_float is an int, and GetFileFormat treats any
    /// nonzero value as true.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern DecoderStatus raltadex_decoder_get_params(
        IntPtr decoder,
        out int samplerate,
        out int bitspersample,
        out int channels,
        out int is_float,
        out StreamChannelLayout layout,
        out long framecount
    );

    /// <summary>
    /// The three frame-read calls return an int rather than a status and differ only in buffer
    /// element type: int samples, byte data, or double samples.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int raltadex_decoder_read_frames(IntPtr decoder, int[] buf, int nframes);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int raltadex_decoder_read_dsd_frames(IntPtr decoder, byte[] buf, int nframes);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern int raltadex_decoder_read_double_frames(
        IntPtr decoder,
        double[] buf,
        int nframes
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr raltadex_decoder_delete(IntPtr decoder);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr raltadex_stats_print();

    // Analyze functions
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern void raltadex_analyze_free_spectrogram(IntPtr spectrogram);

    /// <summary>
    /// The peak arrays must have room for every channel the native side writes. out_spectrogram is
    /// either zero or the address of a pointer that receives a buffer, which must be released with
    /// raltadex_analyze_free_spectrogram.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern DecoderStatus raltadex_analyze(
        IntPtr decoder,
        bool slow,
        int waveform_steps,
        CheckCancelDelegate check_cancel,
        IntPtr userdata,
        out int out_lengthms,
        out int out_noisestartms,
        out int out_noiseendms,
        out bool out_isdts,
        out double out_loudness,
        out double out_loudness_range,
        [Out] double[] true_peak,
        [Out] double[] sample_peak,
        out int out_channels,
        [In, Out] byte[] waveform,
        out int out_mqa_orfs,
        out long frame_count,
        out int out_spec_n_slices,
        out int out_spec_n_mels,
        IntPtr out_spectrogram,
        [In] byte[] waveform_treble
    );

    // Tag functions
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern TagStatus raltadex_dump_tags(
        IntPtr mediafile,
        FileFormat format,
        out IntPtr taglist
    );

    /// <summary>
    /// Like raltadex_dump_tags, this returns its result as a native pointer through the out
    /// argument, and raltadex_free_cover is the matching release call.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern TagStatus raltadex_dump_cover(
        IntPtr mediafile,
        FileFormat format,
        out IntPtr cover
    );

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern void raltadex_free_tags(IntPtr taglist);

    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
    public static extern void raltadex_free_cover(IntPtr taglist);

    /// <summary>
    /// CharSet.Unicode marshals both strings as UTF-16, and either string may be null. tags and
    /// cover are passed by ref.
    /// </summary>
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern TagStatus raltadex_update_tags(
        IntPtr mediafile,
        FileFormat format,
        string? media_file_path,
        ref RaltadexTagList tags,
        ref RaltadexCover cover,
        bool atomic,
        string? tempDir
    );

    // Callback delegates
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool CheckCancelDelegate(IntPtr userdata);

    /// <summary>
    /// The media-file callback types use Cdecl to match the imports and return an IoStatus; further
    /// results come back through out parameters such as iseof and out_length.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileCloseDelegate(IntPtr userdata);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileEofDelegate(IntPtr userdata, out bool iseof);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileLengthDelegate(IntPtr userdata, out long out_length);

    /// <summary>
    /// count and out_bytesread are pointer-sized, matching raltadex_mediafile_read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileReadDelegate(
        IntPtr userdata,
        IntPtr buf,
        IntPtr count,
        out IntPtr out_bytesread
    );

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileSeekDelegate(IntPtr userdata, long absolute_byte_offset);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IoStatus MediaFileTellDelegate(IntPtr userdata, out long out_position);

    /// <summary>
    /// Unwraps MediaFile.Handle and passes a zero allocator. seek_ms is the start position, and
    /// both calls in AudioExtractionService pass 0.
    /// </summary>
    public static IntPtr raltadex_decoder_new(
        FileFormat format,
        MediaFile mediafile,
        int seek_ms
    )
    {
        return raltadex_decoder_new(IntPtr.Zero, format, mediafile.Handle, seek_ms);
    }

    /// <summary>
    /// Lowercases the path with the invariant culture before encoding, so "SONG.FLAC" reaches
    /// detection as "song.flac". The overload after it does the same for a raw handle.
    /// </summary>
    public static IoStatus raltadex_mediaformat_detect(
        string filename_or_url,
        MediaFile mediafile,
        out FileFormat format
    )
    {
        return raltadex_mediaformat_detect(
            _MarshalFilename(filename_or_url.ToLowerInvariant()),
            mediafile.Handle,
            out format
        );
    }

    public static IoStatus raltadex_mediaformat_detect(
        string filename_or_url,
        IntPtr mediafile,
        out FileFormat format
    )
    {
        return raltadex_mediaformat_detect(
            _MarshalFilename(filename_or_url.ToLowerInvariant()),
            mediafile,
            out format
        );
    }

    /// <summary>
    /// Both external-process errors and any unlisted code collapse to UnknownFailure, whereas
    /// ConvertDecoderStatus keeps the external-process cases distinct.
    /// </summary>
    public static Status ConvertEncoderStatus(EncoderStatus encstatus)
    {
        switch (encstatus)
        {
            case EncoderStatus.Success:
                return Status.Success;
            case EncoderStatus.ErrorIo:
                return Status.IoFailure;
            case EncoderStatus.ErrorUnsupported:
                return Status.UnsupportedFormat;
            case EncoderStatus.ErrorExternalProcMissing:
            case EncoderStatus.ErrorExternalProcFailed:
            default:
                return Status.UnknownFailure;
        }
    }

    /// <summary>
    /// Codes without a case here return UnknownFailure. Canceled has its own Status, so a cancelled
    /// Analyze is reported as Canceled rather than as a failure.
    /// </summary>
    public static Status ConvertDecoderStatus(DecoderStatus decstatus)
    {
        switch (decstatus)
        {
            case DecoderStatus.Success:
                return Status.Success;
            case DecoderStatus.ErrorCorrupt:
                return Status.CorruptFile;
            case DecoderStatus.ErrorIo:
                return Status.IoFailure;
            case DecoderStatus.ErrorUnsupported:
                return Status.UnsupportedFormat;
            case DecoderStatus.ErrorExternalProcMissing:
                return Status.ExternalProcMissing;
            case DecoderStatus.ErrorExternalProcFailed:
                return Status.ExternalProcFailed;
            case DecoderStatus.Canceled:
                return Status.Canceled;
            default:
                return Status.UnknownFailure;
        }
    }

    /// <summary>
    /// The fallback here is IoFailure, not UnknownFailure. Only UnknownFailure and Invalid map to
    /// UnknownFailure, and every other code besides Ok and FileNotFound is reported as an I/O
    /// failure.
    /// </summary>
    public static Status ConvertIoStatus(IoStatus iostatus)
    {
        switch (iostatus)
        {
            case IoStatus.Ok:
                return Status.Success;
            case IoStatus.FileNotFound:
                return Status.FileNotFound;
            case IoStatus.UnknownFailure:
            case IoStatus.Invalid:
                return Status.UnknownFailure;
            default:
                return Status.IoFailure;
        }
    }

    /// <summary>
    /// SeekRequired becomes NotSupported and InvalidFile becomes CorruptFile; InternalFailure,
    /// AllocFailed and any unlisted code map to UnknownFailure.
    /// </summary>
    public static Status ConvertTagStatus(TagStatus ret)
    {
        switch (ret)
        {
            case TagStatus.Ok:
                return Status.Success;
            case TagStatus.InternalFailure:
                return Status.UnknownFailure;
            case TagStatus.IoFailure:
                return Status.IoFailure;
            case TagStatus.Unsupported:
                return Status.UnsupportedFormat;
            case TagStatus.SeekRequired:
                return Status.NotSupported;
            case TagStatus.AllocFailed:
                return Status.UnknownFailure;
            case TagStatus.InvalidFile:
                return Status.CorruptFile;
            default:
                return Status.UnknownFailure;
        }
    }
}
