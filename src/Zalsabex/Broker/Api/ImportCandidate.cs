using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Used for duplicate detection; a single file which might in the future be imported into a library
    /// </summary>
    [ByVal]
    public sealed class ImportCandidate
    {
        /// <summary>
        /// Local path of the candidate file; ImportCandidateStatus reports back with the same path
        /// so results can be matched to requests.
        /// </summary>
        public string LocalFilePath { get; set; }

        public byte[] FileSignature { get; set; }
    }

    /// <summary>
    /// Information about file as it plays a role in the import process
    /// </summary>
    [ByVal]
    public sealed class ImportCandidateStatus
    {
        public string LocalFilePath { get; set; }

        /// <summary>
        /// Null when the file is not a duplicate of a library track.
        /// </summary>
        public TrackLite DuplicateOf { get; set; }

        /// <summary>
        /// The candidate this status answers, and whether LocalLibrary.ImportTracks imported it.
        /// </summary>
        public ImportCandidate Candidate { get; set; }

        public bool Success { get; set; }
    }
}
