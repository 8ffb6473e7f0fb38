/*
 * Declares the zalsabex.broker.media group with two logging switches for inspecting files at
 * import time: one for tag reading and one for audio format probing. Both are off by default.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.media")]
public interface IMediaLogBits : ITypedBitGroup
{
    /// <summary>
    /// At up to four lines per file, a full scan of 10,000 tracks can add up to 40,000 log lines.
    /// </summary>
    [Bit("[INFERRED] Log tag reading for each media file that import examines: the start, the result of format detection, the number of tags read, and the successful end. That is up to four lines per file, so a full library scan writes several lines per track. The tag values themselves are not logged.")]
    public bool TagextractionserviceDebug => false;

    [Bit("[INFERRED] Log audio format probing of a file or URL during import, directory scans and audio analysis: the start, the status of format detection, and the status the decoder returned when asked for the stream parameters. A file in an unknown format stops before the format line. Playback is not logged here.")]
    public bool AudioextractionserviceDebug => false;
}
