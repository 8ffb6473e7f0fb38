/*
 * Creates a native audio encoder for a target path from a format, stream parameters and an
 * optional frame count (null is passed as -1), and wraps the handle in an Encoder. A zero handle
 * gives UnsupportedFormat, and exceptions are logged and become UnknownFailure.
 */
using System;
using Zalsabex.Audio;

namespace Zalsabex.Media;

using System;

using Zalsabex.Audio;

public class AudioCompressionService : IAudioCompressionService
{
    public Status CreateFileEncoder(
        string filename_or_url,
        EncodeFormat format,
        StreamFormat audioparams,
        long? framecount,
        out IEncoder? encoder
    )
    {
        encoder = null;
        var succeeded = false;
        IntPtr nat = IntPtr.Zero;
        try
        {
            nat = Native.raltadex_encoder_new(
                format,
                audioparams.SampleRate,
                audioparams.BitsPerSample,
                audioparams.Channels,
                framecount ?? -1L,
                filename_or_url
            );
            if (nat == IntPtr.Zero)
            {
                return Status.UnsupportedFormat;
            }
            // succeeded is set before the Encoder is built, so the finally block leaves the handle
            // to the Encoder; only a path that never reaches this line deletes a non-zero handle
            // there.
            succeeded = true;
            encoder = new Encoder(nat);
            return Status.Success;
        }
        catch (Exception e)
        {
            Base.Log.WriteError("[encoder.trycreate] unexpected error: " + e?.ToString());
            return Status.UnknownFailure;
        }
        finally
        {
            if (!succeeded && nat != IntPtr.Zero)
            {
                Native.raltadex_encoder_delete(nat);
            }
        }
    }
}
