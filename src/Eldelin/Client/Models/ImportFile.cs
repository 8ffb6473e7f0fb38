/*
 * Describes files queued for import: each ImportFile splits its path into directory and name,
 * tracks duplicate state, builds an ImportCandidate from its media file's signature, and can
 * delete itself afterwards; ImportFileGroup bundles such files with shared settings.
 */
using System.Collections.Generic;
using System.IO;
using Base.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;

namespace Eldelin.Client.Models;

public sealed class ImportFileGroup : List<ImportFile>
{
  public Location Location;
  public int CommonPrefixLen;
  public string MachineName;

  public ImportFileGroup(IEnumerable<ImportFile> files, Location location, int prefixlen, string machinename) : base(files)
  {
    Location = location;
    CommonPrefixLen = prefixlen;
    MachineName = machinename;
  }
}

public sealed class ImportFile {

  public ImportFile(string path, string originalpath = null, bool delete = false) {
    Path = path;
    Directory = LongPath.GetDirectoryName(path);
    FileName = LongPath.GetFileName(path);
    // Without an original path, the file's own path serves as its original.
    OriginalPath = originalpath ?? path;
    Delete = delete;
  }

  public string Directory { get; private set; }
  public string FileName { get; private set; }
  public string Path { get; private set; }
  public string OriginalPath { get; private set; }
  public bool Delete { get; private set; }
  public MediaFile MediaFile { get; set; }
  public bool IgnoreDuplicate { get; set; }
  public bool SuppressDuplicate { get; set; }
  public TrackLite DuplicateOf { get; set; }

  /// <summary>
  /// A match in DuplicateOf stops counting once IgnoreDuplicate is set.
  /// </summary>
  public bool IsDuplicate { get { return DuplicateOf != null && !IgnoreDuplicate; } }

  public ImportCandidate ToImportCandidate()
  {
    // MediaFile must be assigned first, or this throws.
    return new ImportCandidate { LocalFilePath = Path, FileSignature = MediaFile.Signature };
  }

  internal void DeleteIfNeeded() {
    if (Delete) {
      // Delete failures are swallowed, so cleanup never interrupts the caller.
      try { File.Delete(Path); } catch { }
    }
  }
}
