/*
 * Internal result codes for decoding, encoding, stream I/O and tag access, separate from the
 * public Status enum.
 */
namespace Eldelin.Media
{
    internal enum DecoderStatus
    {
        /// <summary>
        /// Success is 0 and every failure is negative, so any negative value means the call failed.
        /// </summary>
        Success                     = 0,
        ErrorInternal               = -1,
        ErrorCorrupt                = -2,
        ErrorIo                     = -3,
        ErrorUnsupported            = -4,
        ErrorSeekRequired           = -5,
        ErrorAllocFailed            = -6,
        ErrorExternalProcFailed     = -7,
        ErrorExternalProcMissing    = -8,
        /// <summary>
        /// Canceled sits apart from the -1 to -8 error run.
        /// </summary>
        Canceled                    = -100,
    }

    /// <summary>
    /// Same convention as DecoderStatus: 0 for success, negatives for errors.
    /// </summary>
    internal enum EncoderStatus
    {
        Success             = 0,
        ErrorIo             = -1,
        ErrorUnsupported    = -2,
    }

    internal enum IoStatus
    {
        /// <summary>
        /// Unlike the other enums, 0 here is Invalid and success is Ok, so a zero check does not
        /// mean success.
        /// </summary>
        Invalid                     = 0,
        NetworkReadFailure          = 1,
        NetworkWriteFailure         = 2,
        NetworkConnectFailure       = 3,
        NetworkProtocolError        = 4,
        NetworkInternalError        = 5,
        NetworkProtocolNotSupported = 6,
        NetworkGetAddrInfoFailure   = 7,
        InvalidUrl                  = 8,
        FileReadFailure             = 9,
        InvalidMediaFile            = 10,
        FileNotFound                = 11,
        InvalidSeek                 = 12,
        UnknownFailure              = 13,
        Ok                          = 14,
        /// <summary>
        /// Eof is a value of its own, distinct from both Ok and the failure codes.
        /// </summary>
        Eof                         = 15,
    }

    internal enum TagStatus
    {
        Ok                  = 0,
        InternalFailure     = -1,
        IoFailure           = -2,
        Unsupported         = -3,
        SeekRequired        = -4,
        AllocFailed         = -5,
        InvalidFile         = -6,
    }
}
