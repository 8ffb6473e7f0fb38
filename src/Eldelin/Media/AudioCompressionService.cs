/*
 * Creates a native encoder for a file or URL and wraps its handle in an Encoder, reporting the
 * result as a Status instead of throwing.
 */
using System;
using Zalsabex.Audio;

namespace Eldelin.Media
{
    public class AudioCompressionService : IAudioCompressionService
    {
        public Status CreateFileEncoder(
            string filename_or_url, EncodeFormat format,
            StreamFormat audioparams, long? framecount, out IEncoder encoder)
        {
            encoder = null;
            bool alloc_succeeded = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Native.raltadex_encoder_new(
                    format, audioparams.SampleRate, audioparams.BitsPerSample, audioparams.Channels,
                    framecount ?? -1, filename_or_url);
                if (ptr == IntPtr.Zero)
                {
                    return Status.UnsupportedFormat;
                }
                alloc_succeeded = true;
                encoder = new Encoder(ptr);
                return Status.Success;
            }
            catch (Exception ex)
            {
                Base.Log.WriteError("[encoder.trycreate] unexpected error: " + ex);
                return Status.UnknownFailure;
            }
            finally
            {
                // The handle is deleted here only when it was allocated but never handed to an
                // Encoder, so a failure while wrapping it does not leak the native object.
                if (!alloc_succeeded && ptr != IntPtr.Zero)
                {
                    Native.raltadex_encoder_delete(ptr);
                }
            }
        }
    }
}
