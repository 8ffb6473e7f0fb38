/*
 * Represents a file that storage marked as skipped, shown as an item in the folder that contains
 * it. The constructor copies location, reason, size and times from the MediaFile, turning sentinel
 * values into null. It then calls Attach, which gets the parent folder from the library and adds
 * itself to it. Detach reverses that link.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Music
{
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
  public class SkippedFile : SkippedFileFolderItem, FolderItem
  {
    private LibraryFolder _folder;

    internal SkippedFile(LibraryMutationEnv env, MusicStorageBackend backend, MediaFile file)
    {
      ContentLocation = new ContentLocation(backend.UniqueId, file.ClumpingPath);

      // A file with no "skipped_reason" tag gets the reason "unexpected_error".
      Reason = file.Tags.TryGetValue("skipped_reason", out var reason) ? reason : "unexpected_error";

      // A size of -1 becomes null. Times are read as UTC ticks, and any value of 0 or less becomes
      // null.
      FileSize = file.Size != -1 ? file.Size : (long?) default;
      AddedTime = file.CreationTime > 0 ? new DateTime(file.CreationTime, DateTimeKind.Utc) : (DateTime?) default;
      ModificationTime = file.ModificationTime > 0 ? new DateTime(file.ModificationTime, DateTimeKind.Utc) : (DateTime?) default;
      PathName = FolderUtils.GetFileName(ContentLocation.RelativePath);
      Attach(env);
    }

    /// <summary>
    /// The track count is always 0, so skipped files add nothing to a folder's track total, though
    /// their size still counts.
    /// </summary>
    public int? TrackCount => 0;
    public string Reason { get; private set; }
    public string PathName { get; private set; }
    public long? FileSize { get; private set; }
    public DateTime? ModificationTime { get; private set; }
    public DateTime? AddedTime { get; private set; }
    public ContentLocation ContentLocation { get; private set; }

    internal void Detach(LibraryMutationEnv env)
    {
      // Detach does nothing when no folder is attached, so calling it twice is harmless.
      if (_folder != null)
      {
        Base.Log.WriteInfo($"Detach skipped file {this} from folder {_folder}");
        _folder.RemoveItem(this);
        _folder = null;
      }
    }

    internal void Attach(LibraryMutationEnv env)
    {
      // The folder is found from the directory part of this file's relative path, in the same
      // location.
      _folder = env.Library.GetFolder(new FolderKey { LocationId = ContentLocation.LocationId, RelativePath = FolderUtils.GetDirectoryName(ContentLocation.RelativePath) });
      Base.Log.WriteInfo($"Attach skipped file {this} to folder {_folder}");
      _folder.AddItem(this);
    }

    public global::Zalsabex.Broker.Api.SkippedFile ToApiSkippedFile()
    {
      return new global::Zalsabex.Broker.Api.SkippedFile
      {
        ContentLocation = ContentLocation,
        Reason = Reason,
        FileSize = FileSize,
        CreationTime = AddedTime,
        ModificationTime = ModificationTime,
      };
    }

    public override string ToString()
    {
      return $"SkippedFile[{ContentLocation.LocationId}::{ContentLocation.RelativePath}, Reason={Reason}]";
    }
  }
}
