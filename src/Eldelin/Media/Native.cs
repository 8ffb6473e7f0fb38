/*
 * Declares the Cdecl entry points of one native media library for encoding, decoding, media-file
 * I/O (including caller-supplied callbacks), audio analysis, and tag and cover access. The
 * allocator-taking imports and the byte-based format detection are private, and public overloads
 * of the same names call them: they pass IntPtr.Zero as the allocator, cast the encode format to
 * int, and turn the file name into lowercase NUL-terminated UTF-8. Handles come back as raw IntPtr
 * values, and the library's own delete, close and free functions are the ones that release them.
 * Four converters fold the native status enums into the shared Status type.
 */
using System;
using System.Runtime.InteropServices;
using Zalsabex.Audio;

namespace Eldelin.Media
{
    /// <summary>
    /// P/Invoke bindings to the native media library, plus wrappers that supply the allocator
    /// argument, marshal file names and map native status codes to Status.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// Every import below names this library, and the runtime's native library probing resolves
        /// it to the platform's file name.
        /// </summary>
        const string DLL = "roonmedia";

        // encoder functions
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern EncoderStatus raltadex_encoder_write_frames(
            IntPtr encoder, int[] buf, int nframes);
        /// <summary>
        /// Its EncoderStatus result can be mapped to Status with ConvertEncoderStatus, which is
        /// further down.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern EncoderStatus raltadex_encoder_finish(
            IntPtr encoder);

        // oop decoder controls
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern void raltadex_oop_decoder_set_tool_path(
            [MarshalAs(UnmanagedType.LPStr)] string s);

        // internals
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr raltadex_encoder_new(
            IntPtr alloc, int format, int samplerate, int bitspersample, int channels,
            long length_estimate, [MarshalAs(UnmanagedType.LPStr)] string filename);
        /// <summary>
        /// Takes the handle returned by raltadex_encoder_new.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr raltadex_encoder_delete(IntPtr encoder);
        /// <summary>
        /// The name arrives as raw bytes, not a string, so the runtime does no string marshalling
        /// here. The public overloads build those bytes with _MarshalFilename.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        private static extern IoStatus raltadex_mediaformat_detect(
            byte[] filename_or_url, IntPtr mediafile, out FileFormat format);
        /// <summary>
        /// The handle is returned through the out parameter. Success or failure is reported only by
        /// the IoStatus result, which ConvertIoStatus maps.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_open(
            string mediapath, out IntPtr mediafile);
        /// <summary>
        /// CharSet.Ansi makes the path marshal in the system's ANSI code page rather than as UTF-8
        /// or UTF-16.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl,
                    CharSet=CharSet.Ansi)]
        public static extern IoStatus raltadex_mediafile_open_local(
            string mediapath, out IntPtr mediafile);
        /// <summary>
        /// The first argument is a C FILE pointer carried as IntPtr.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_open_stdio(
            IntPtr stdio_file_star, out IntPtr mediafile);
        /// <summary>
        /// Wraps an existing media file handle in a new handle that buffers buffersize bytes.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_open_buffered(
            IntPtr inner_mediafile, out IntPtr mediafile, int buffersize);
        /// <summary>
        /// Opens a media file over a block of memory given by pointer and byte length. The close
        /// callback receives only userdata.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_open_ptr(
            IntPtr ptr, long length,
            MediaFileCloseDelegate close, IntPtr userdata, out IntPtr mediafile);
        /// <summary>
        /// These delegates are invoked from native code. Callers must keep the delegate instances
        /// alive for as long as the native media file can call them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileSeekDelegate(
            IntPtr userdata, long absolute_byte_offset);
        /// <summary>
        /// count and out_bytesread are IntPtr so that they match a pointer-sized native size type.
        /// buf is unmanaged memory that the callback fills.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileReadDelegate(
            IntPtr userdata, IntPtr buf, IntPtr count,
            out IntPtr out_bytesread);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileTellDelegate(
            IntPtr userdata, out long out_position);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileLengthDelegate(
            IntPtr userdata, out long out_length);
        /// <summary>
        /// U1 marshals iseof as a single byte, matching a one-byte C bool rather than the four-byte
        /// default for bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileEofDelegate(
            IntPtr userdata, [MarshalAs(UnmanagedType.U1)] out bool iseof);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IoStatus MediaFileCloseDelegate(IntPtr userdata);
        /// <summary>
        /// Assembles a media file entirely from the callbacks above, with userdata passed back to
        /// each of them. is_seekable also uses one-byte marshalling.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_open_custom(
            [MarshalAs(UnmanagedType.U1)] bool is_seekable,
            MediaFileSeekDelegate seek, MediaFileReadDelegate read,
            MediaFileTellDelegate tell, MediaFileLengthDelegate length,
            MediaFileEofDelegate eof, MediaFileCloseDelegate close,
            IntPtr userdata, out IntPtr mediafile);
        /// <summary>
        /// The return value is marshalled as one byte, like the other bool flags in this class.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool raltadex_mediafile_is_seekable(IntPtr mediafile);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern int raltadex_mediafile_get_total_bytes_read(IntPtr mediafile);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_seek(
            IntPtr mediafile, long absolute_byte_offset);
        /// <summary>
        /// Managed-array overload. [Out] makes the bytes the native side writes come back into buf.
        /// buflen is pointer-sized.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_read(
            IntPtr mediafile, [Out] byte[] buf, IntPtr buflen,
            out IntPtr out_bytesread);
        /// <summary>
        /// Same entry point, but for a caller-owned unmanaged buffer, so no array is copied or
        /// pinned.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_read(
            IntPtr mediafile, IntPtr buf, IntPtr buflen,
            out IntPtr out_bytesread);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_close(IntPtr mediafile);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_tell(
            IntPtr mediafile, out long out_position);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IoStatus raltadex_mediafile_length(
            IntPtr mediafile, out long out_length);
        /// <summary>
        /// Private. The public overload of the same name supplies a zero allocator and unwraps a
        /// MediaFile.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr raltadex_decoder_new(
            IntPtr alloc, FileFormat format, IntPtr file, int seek_ms);
        /// <summary>
        /// is_float comes back as an int, not a bool. The frame count is 64-bit.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern DecoderStatus raltadex_decoder_get_params(
            IntPtr decoder, out int samplerate,
            out int bitspersample, out int channels,
            out int is_float, out StreamChannelLayout layout, out long framecount);
        /// <summary>
        /// The int array is blittable, so it is pinned for the call and filled in place. The int
        /// result is returned as is.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern int raltadex_decoder_read_frames(
            IntPtr decoder, int[] buf, int nframes);
        /// <summary>
        /// Same pattern as read_frames, but with a byte buffer for DSD data.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern int raltadex_decoder_read_dsd_frames(
            IntPtr decoder, byte[] buf, int nframes);
        /// <summary>
        /// Same pattern again, with a double buffer.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern int raltadex_decoder_read_double_frames(
            IntPtr decoder, double[] buf, int nframes);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr raltadex_decoder_delete(IntPtr decoder);

        // Stats functions for debugging
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr raltadex_stats_print();

        // Analysis
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern void raltadex_analyze_free_spectrogram(IntPtr spectrogram);
        /// <summary>
        /// Called by the native analysis. The return value is presumably used by the native side to
        /// decide whether to cancel.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool CheckCancelDelegate(IntPtr userdata);
        /// <summary>
        /// true_peak, sample_peak and waveform are arrays that the caller allocates and the native
        /// code fills. The spectrogram comes back as a pointer that
        /// raltadex_analyze_free_spectrogram releases. out_isdts uses one-byte bool marshalling.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern DecoderStatus raltadex_analyze(
            IntPtr decoder, [MarshalAs(UnmanagedType.U1)] bool slow, int waveform_steps,
            CheckCancelDelegate check_cancel, IntPtr userdata,
            out int out_lengthms, out int out_noisestartms, out int out_noiseendms,
            [MarshalAs(UnmanagedType.U1)] out bool out_isdts,
            out double out_loudness, out double out_loudness_range,
            double[] true_peak, double[] sample_peak, out int out_channels,
            byte[] waveform, out int out_mqa_orfs, out long frame_count,
            out int out_spec_n_slices, out int out_spec_n_mels,
            out IntPtr out_spectrogram);

        // tag/cover functions
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern TagStatus raltadex_dump_tags(
            IntPtr mediafile, FileFormat format, out IntPtr taglist);
        /// <summary>
        /// The cover comes back as a pointer that raltadex_free_cover releases. Tags from
        /// raltadex_dump_tags are released with raltadex_free_tags.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern TagStatus raltadex_dump_cover(
            IntPtr mediafile, FileFormat format, out IntPtr cover);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern void raltadex_free_tags(IntPtr taglist);
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl)]
        public static extern void raltadex_free_cover(IntPtr taglist);
        /// <summary>
        /// The tag list and cover structs are passed by ref. CharSet.Ansi applies to both
        /// media_file_path and tempDir, and atomic is a one-byte bool.
        /// </summary>
        [DllImport(DLL, CallingConvention=CallingConvention.Cdecl,
                   CharSet=CharSet.Ansi)]
        public static extern TagStatus raltadex_update_tags(IntPtr mediafile,
            FileFormat format, string media_file_path,
            ref RaltadexTagList tags, ref RaltadexCover cover,
            [MarshalAs(UnmanagedType.U1)] bool atomic, string tempDir);

        /// <summary>
        /// Builds a NUL-terminated UTF-8 string by hand, because the native detect entry point
        /// takes raw bytes. The extra byte is left zero as the terminator. For example, "a.mp3"
        /// becomes 5 bytes plus 1.
        /// </summary>
        static byte[] _MarshalFilename(string filename_or_url)
        {
            // GetByteCount gives the exact UTF-8 length, which can exceed the character count.
            // "café.flac" has 9 characters but takes 10 bytes, so the buffer is 11 bytes.
            byte[] buf = new byte[System.Text.Encoding.UTF8.GetByteCount(filename_or_url) + 1];
            // Encodes every character into the first bytes of buf. New arrays start zeroed, so the
            // last byte stays 0 and acts as the terminator.
            System.Text.Encoding.UTF8.GetBytes(filename_or_url, 0,
                                               filename_or_url.Length, buf, 0);
            // The native side receives a pointer to this array for the duration of the call.
            return buf;
        }
        /// <summary>
        /// Unwraps the MediaFile to its Handle for the private import.
        /// </summary>
        public static IntPtr raltadex_decoder_new(
            FileFormat format, MediaFile file, int seek_ms)
        {
            // Always passes a zero allocator pointer.
            return raltadex_decoder_new(IntPtr.Zero, format, file.Handle, seek_ms);
        }
        public static IntPtr raltadex_encoder_new(
            EncodeFormat format, int samplerate, int bitspersample, int channels,
            long length_estimate, string filename)
        {
            // The private import takes the format as a plain int, so the enum is cast.
            return raltadex_encoder_new(IntPtr.Zero, (int)format,
                samplerate, bitspersample, channels, length_estimate, filename);
        }
        /// <summary>
        /// Lowercasing happens before UTF-8 encoding. A null name throws on ToLowerInvariant before
        /// any native call is made.
        /// </summary>
        public static IoStatus raltadex_mediaformat_detect(
            string filename_or_url, MediaFile file, out FileFormat format)
        {
            // The name is lowercased before detection, so any extension matching done by the
            // native side is case-insensitive.
            return raltadex_mediaformat_detect(
                _MarshalFilename(filename_or_url.ToLowerInvariant()), file.Handle, out format);
        }
        /// <summary>
        /// Overload for callers that hold a raw media file handle instead of a MediaFile.
        /// </summary>
        public static IoStatus raltadex_mediaformat_detect(
            string filename_or_url, IntPtr file, out FileFormat format)
        {
            return raltadex_mediaformat_detect(
                _MarshalFilename(filename_or_url.ToLowerInvariant()), file, out format);
        }
        public static Status ConvertEncoderStatus(EncoderStatus encstatus)
        {
            switch (encstatus)
            {
                case EncoderStatus.Success: return Status.Success;
                case EncoderStatus.ErrorIo: return Status.IoFailure;
                case EncoderStatus.ErrorUnsupported: return Status.UnsupportedFormat;
                // Every encoder status other than these three becomes UnknownFailure.
                default: return Status.UnknownFailure;
            }
        }
        public static Status ConvertDecoderStatus(DecoderStatus decstatus)
        {
            switch (decstatus)
            {
                case DecoderStatus.Success: return Status.Success;
                case DecoderStatus.ErrorCorrupt: return Status.CorruptFile;
                case DecoderStatus.ErrorIo: return Status.IoFailure;
                case DecoderStatus.ErrorUnsupported: return Status.UnsupportedFormat;
                case DecoderStatus.Canceled: return Status.Canceled;
                case DecoderStatus.ErrorExternalProcFailed: return Status.ExternalProcFailed;
                case DecoderStatus.ErrorExternalProcMissing: return Status.ExternalProcMissing;
            }
            // Any decoder status the switch does not list reaches this line.
            return Status.UnknownFailure;
        }
        public static Status ConvertIoStatus(IoStatus iostatus)
        {
            switch (iostatus)
            {
                // FileNotFound keeps its own Status, so callers can tell a missing file apart from
                // a general I/O error.
                case IoStatus.Ok: return Status.Success;
                case IoStatus.FileNotFound: return Status.FileNotFound;
                case IoStatus.UnknownFailure: return Status.UnknownFailure;
                // Invalid is folded into UnknownFailure. Any IoStatus not listed here falls
                // through to IoFailure.
                case IoStatus.Invalid: return Status.UnknownFailure;  // this should not Happen
            }
            return Status.IoFailure;
        }
        public static Status ConvertTagStatus(TagStatus ret)
        {
            switch (ret)
            {
                case TagStatus.Ok: return Status.Success;
                case TagStatus.InternalFailure: return Status.UnknownFailure;
                case TagStatus.IoFailure: return Status.IoFailure;
                case TagStatus.Unsupported: return Status.UnsupportedFormat;
                // A tag operation that needs seeking on a non-seekable file is reported as
                // NotSupported.
                case TagStatus.SeekRequired: return Status.NotSupported;
                // AllocFailed and InternalFailure both become UnknownFailure, so the Status value
                // alone cannot tell them apart.
                case TagStatus.AllocFailed: return Status.UnknownFailure;
                // InvalidFile is reported as a corrupt file.
                case TagStatus.InvalidFile: return Status.CorruptFile;
            }
            // Any tag status not listed above becomes UnknownFailure.
            return Status.UnknownFailure;
        }
    }
}
