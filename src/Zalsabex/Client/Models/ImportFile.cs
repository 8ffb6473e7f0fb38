/*
 * Holds one file picked for import: its path split into directory and name, its media data and
 * duplicate flags, and turns it into an import candidate.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Storage;
using Base;

namespace Zalsabex.Client.Models
{
    public sealed class ImportFile
    {
        public ImportFile(string path)
        {
            Path = path;
            Directory = Base.IO.LongPath.GetDirectoryName(path);
            FileName = Base.IO.LongPath.GetFileName(path);
        }

        public string Directory { get; private set; }
        public string FileName { get; private set; }
        public string Path { get; private set; }

        public MediaFile MediaFile { get; set; }
        public bool IgnoreDuplicate { get; set; }
        public bool SuppressDuplicate { get; set; }
        public TrackLite DuplicateOf { get; set; }
        /// <summary>
        /// A match in DuplicateOf counts only while IgnoreDuplicate is false.
        /// </summary>
        public bool IsDuplicate => DuplicateOf is not null && IgnoreDuplicate == false;

        /// <summary>
        /// MediaFile must be set first, because its Signature is read here.
        /// </summary>
        public ImportCandidate ToImportCandidate()
        {
            return new ImportCandidate
            {
                LocalFilePath = Path,
                FileSignature = MediaFile.Signature,
            };
        }
    }
}
