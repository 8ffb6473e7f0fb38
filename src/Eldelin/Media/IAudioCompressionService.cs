using Zalsabex.Audio;

namespace Eldelin.Media
{
    /// <summary>
    /// Creates file encoders. Detailed errors are read from Recent.Status.
    /// </summary>
    public interface IAudioCompressionService
    {
        // Filename:
        //    output file name

        // Encodeformat:
        //    output format

        // Audioparams:
        //    this specifies the input and output sample format.

        // Framecount:
        //    total input frame count; can be null if unknown in advance

        // Encoder:
        //    output the encoder object.

        // Return value:
        //  You can query the detailed error type in the Recent.Status property.

        Status CreateFileEncoder(string filename, EncodeFormat format, StreamFormat audioparams, long? framecount, out IEncoder encoder);
    }

    public enum EncodeFormat
    {
        /// <summary>
        /// These enum values are numbered explicitly, so renumbering them changes their stored or
        /// passed values.
        /// </summary>
        Flac        = 0,
        AacHigh     = 1,
        AacMedium   = 2,
    }
}
