/*
 * Models one folder of a library location as a node in a folder tree, and exposes it to the API as
 * a folder item. The constructor resolves the parent folder through the library and sets the depth
 * from it. Once alive, the folder adds itself to its parent's item set, and it removes itself when
 * it dies. OnCompute then rebuilds size, track count, cover image and times from the items it
 * holds. Fields change only after WriteBarrier, while the API members read them through Read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music
{
  using Image = Zalsabex.Broker.Api.Image;
  using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
  public class LibraryFolder : LibraryObject<LibraryFolder>, global::Zalsabex.Broker.Api.Folder
  {
    private string _relativepath;
    private Guid _locationid;

    private int _trackcount;
    private long _filesize;
    private LibraryFolder _parent;
    private string _pathname;
    private Image _image;
    private DateTime? _added_time;
    private DateTime? _modification_time;
    private int _depth;
    private readonly HashSet<FolderItem> _items = new HashSet<FolderItem>();
    private LibraryProfileFavoriteBanData[] _profilefavoritebandata = Array.Empty<LibraryProfileFavoriteBanData>();

    public LibraryFolder(LibraryMutationEnv env, FolderKey key)
    {
      // The new folder is marked dirty with the Load flag before any field is set, so it gets
      // loaded and computed like any other changed object.
      env.Dirty(this, true, DirtyFlag.Load);
      _relativepath = key.RelativePath;
      _locationid = key.LocationId;
      // An empty relative path marks the top folder of a location, which takes the location's
      // display name, or "" if the location is unknown. Any other folder takes the last part of
      // its path.
      _pathname = string.IsNullOrEmpty(_relativepath) ? (env.Library.GetLocation(_locationid)?.DisplayName ?? "") : FolderUtils.GetFileName(_relativepath);

      if (_relativepath != "")
      {
        // The parent is looked up by its directory path in the same location, and its depth must
        // already be set. For example, a parent at depth 0 gives this folder depth 1.
        _parent = env.Library.GetFolder(new FolderKey { RelativePath = FolderUtils.GetDirectoryName(_relativepath), LocationId = _locationid });
        _depth = _parent._depth + 1;
      }
      else
      {
        _depth = 0;
      }

      LoadFavoriteBanData(env);
    }

    public override void Dirty(LibraryMutationEnv env)
    {
      env.Dirty(this, false, DirtyFlag.Load);
    }

    public void AddItem([NotNull] FolderItem item)
    {
      // WriteBarrier(false) is called before each change to the item set, as for every other field
      // mutation in this class.
      WriteBarrier(false);
      _items.Add(item);
    }

    public void RemoveItem([NotNull] FolderItem item)
    {
      WriteBarrier(false);
      _items.Remove(item);
    }

    protected override LibraryFolder Copy()
    {
      // MemberwiseClone is a shallow copy, so the clone refers to the same _items set and
      // favourite/ban array as this instance.
      return (LibraryFolder) MemberwiseClone();
    }

    public override void OnCompute(LibraryMutationEnv env)
    {
      WriteBarrier(false);
      // Items with no size or track count count as 0. Subfolders add their own totals, so the sums
      // cover the whole subtree.
      _filesize = _items.Sum(x => x.FileSize ?? 0);
      _trackcount = _items.Sum(x => x.TrackCount ?? 0);
      AlbumLite image_album = null;
      // The image is kept only when every track item refers to the same Album instance. Tracks of
      // albums A and A give A's image, while A and B give none. Non-track items are ignored.
      foreach (var item in _items)
      {
        if (item is TrackLite trackitem)
        {
          if (image_album == null) image_album = trackitem.Album;
          else if (!ReferenceEquals(trackitem.Album, image_album))
          {
            image_album = null;
            break;
          }

          image_album = trackitem.Album;
        }
      }

      _image = image_album?.Image;

      var withaddedtimeitems = _items.Where(x => x.AddedTime.HasValue).ToList();
      // The added time is the earliest one among the items, and the modification time is the
      // latest. Both are null when no item carries that value.
      _added_time = withaddedtimeitems.Count == 0 ? default : withaddedtimeitems.Min(x => x.AddedTime);
      var withmodificationtimeitems = _items.Where(x => x.ModificationTime.HasValue).ToList();
      _modification_time = withmodificationtimeitems.Count == 0 ? default : withmodificationtimeitems.Max(x => x.ModificationTime);
    }

    public void LoadFavoriteBanData(LibraryMutationEnv env)
    {
      WriteBarrier(false);
      env.Dirty(this, false, DirtyFlag.Load);
      // The favourite and ban rows are reloaded from the library for this location and path,
      // replacing the previous array.
      _profilefavoritebandata = env.Library.LoadFolderFavoriteBanData(_locationid, _relativepath);
    }

    public Guid LocationId => _locationid;

    public string RelativePath => _relativepath;

    public DateTime? ModificationTime => _modification_time;

    public DateTime? AddedTime => _added_time;

    public long FileSize => _filesize;

    public int TrackCount => _trackcount;

    public HashSet<FolderItem> Items => _items;

    public LibraryFolder Parent => _parent;

    // the folders from the top of the location down to this one, this one last.
    public IList<LibraryFolder> Path => GetAncestors(true).Reverse().ToList();

    // the folders above this one, nearest first; with include_self the folder itself leads.
    public IEnumerable<LibraryFolder> GetAncestors(bool include_self)
    {
      for (var folder = include_self ? this : _parent; folder != null; folder = folder._parent)
        yield return folder;
    }

    public override void OnAlive(LibraryMutationEnv env)
    {
      // A top folder has no parent, so it links to nothing. Otherwise the parent is marked dirty
      // so that its totals get recomputed, it is retained while this folder lives, and it gains
      // this folder as an item.
      if (_parent != null)
      {
        env.Dirty(_parent, false, DirtyFlag.Load);
        env.Retain(_parent);
        _parent.AddItem(this);
      }
    }

    public override void OnDead(LibraryMutationEnv env)
    {
      if (_parent != null)
      {
        // This undoes OnAlive in the same order: the parent is marked dirty, released, and loses
        // this folder from its items.
        env.Dirty(_parent, false, DirtyFlag.Load);
        env.Release(_parent);
        _parent.RemoveItem(this);
      }
    }

    internal bool GetIsFavorite(Guid profileid)
    {
      // This is true if any row for the profile is a favourite, so duplicate rows for a profile do
      // no harm.
      return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsFavorite);
    }

    internal bool GetIsFavoriteAnyProfile()
    {
      return _profilefavoritebandata.Any(x => x.IsFavorite);
    }


    internal bool GetIsBanned(Guid profileid)
    {
      return _profilefavoritebandata.Any(x => x.ProfileId == profileid && x.IsBanned);
    }

    public string SortKey => KeyNameHelper.DefaultSortKey(_pathname, false);

    internal int Depth => _depth;

    public override string ToString()
    {
      return $"LibraryFolder[{_locationid}::{_relativepath}]";
    }

    Broker.Api.Broker FolderBase.Broker => Modules.Core.Api;
    MediaSource FolderBase.Source => MediaSource.Local;

    Folder Api.Folder.Parent => Read(self => self.Parent);

    /// <summary>
    /// These interface members read through Read and wrap or copy the current values for the API.
    /// </summary>
    ProfileData<bool> Api.Folder.IsFavorite => Read(self => new IsFavoriteProfileData(_profilefavoritebandata));
    ProfileData<bool> Api.Folder.IsBanned => Read(self => new IsBannedProfileData(_profilefavoritebandata));
    Image Api.Folder.Image => Read(self => self._image);

    string FolderItem.PathName => Read(self => self._pathname);
    long? FolderItem.FileSize => Read(self => self.FileSize);
    int? FolderItem.TrackCount => Read(self => self.TrackCount);
    DateTime? FolderItem.ModificationTime => Read(self => self.ModificationTime);
    DateTime? FolderItem.AddedTime => Read(self => self.AddedTime);
    ContentLocation FolderItem.ContentLocation => Read(self => new ContentLocation(self.LocationId, self.RelativePath));

    private static readonly Event<Action<Folder>> ChangedEvent = new Event<Action<Folder>>();

    public override void OnChanged()
    {
      // Every handler registered through Changed is called with this folder.
      FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<Folder> Changed
    {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
    }
  }
}
