/*
 * Models one node of a playlist folder tree in memory: its name, type, parent, child folders,
 * directly held playlists, a cached total playlist count and a modification timestamp. Every
 * mutator calls WriteBarrier and then Dirty, which raises both _dirty and NeedsSave. EndMutation
 * later recomputes the recursive playlist count, clears _dirty and fires Changed. Timestamps can
 * be pushed up through the parent chain. ToDataMessage flattens the node into a MusicDb record
 * that refers to its parent by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Concurrency;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music;

public class PlaylistFolder :
    SharedObject<PlaylistFolder, MediaThread>,
    Broker.Api.PlaylistFolder
{
    Sooid _playlistfolderid;
    string _name;
    PlaylistFolderType _foldertype;
    PlaylistFolder? _parent;
    SharedList<Broker.Api.PlaylistFolder> _children = [];
    SharedList<Broker.Api.Playlist> _playlists = [];
    /// <summary>
    /// Holds the playlists in this folder plus those in all descendant folders; it is only
    /// recomputed by UpdatePlaylistCount while _dirty is set.
    /// </summary>
    int _totalplaylistcount;
    long _timestamp;

    /// <summary>
    /// _dirty is cleared by EndMutation, but NeedsSave is never cleared in this class, so the two
    /// flags can diverge.
    /// </summary>
    bool _dirty;
    bool _isdeleted;
    internal bool NeedsSave;

    public PlaylistFolder(Sooid folderid, string name, PlaylistFolder? parent, PlaylistFolderType foldertype)
    {
        _playlistfolderid = folderid;
        _name = name;
        _parent = parent;
        // Registering with the parent and stamping it here also stamps every ancestor, because
        // SetTimestamp propagates by default.
        if (parent != null)
        {
            parent.AddChild(this);
            parent.SetTimestamp();
        }
        _foldertype = foldertype;
        _timestamp = Eldelin.Broker.TimestampUtil.Get();
    }

    /// <summary>
    /// Rebuilds a stored folder without a parent link; LoadParent attaches it afterwards, and the
    /// stored timestamp is kept instead of reading the clock.
    /// </summary>
    public PlaylistFolder(LoadPlaylistFolder folder)
    {
        _playlistfolderid = folder.PlaylistFolderId;
        _foldertype = folder.FolderType;
        _name = folder.Name;
        _timestamp = folder.Timestamp;
    }

    internal MusicDb.PlaylistFolder ToDataMessage()
    {
        return new MusicDb.PlaylistFolder
        {
            PlaylistFolderId = _playlistfolderid,
            PlaylistFolderType = Base.Utils.Parse<MusicDb.PlaylistFolderType>(_foldertype),
            Name = _name,
            ParentId = _parent?.PlaylistFolderId,
            ModificationTime = _timestamp,
        };
    }

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, (h) => h(this));
    }

    private static Event<Action<Broker.Api.PlaylistFolder>> ChangedEvent = new Event<Action<Broker.Api.PlaylistFolder>>();

    event Action<Broker.Api.PlaylistFolder> Broker.Api.PlaylistFolder.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    public Sooid PlaylistFolderId => Read((self) => self._playlistfolderid);
    public string Name => Read((self) => self._name);
    public PlaylistFolderType FolderType => Read((self) => self._foldertype);
    public Broker.Api.PlaylistFolder? Parent => Read((self) => self._parent);
    public DataList<Broker.Api.PlaylistFolder> Children => Read((self) => self._children);
    public DataList<Broker.Api.Playlist> Playlists => Read((self) => self._playlists);
    public int TotalPlaylistCount => Read((self) => self._totalplaylistcount);
    public bool IsDeleted => Read((self) => self._isdeleted);
    public long Timestamp => Read((self) => self._timestamp);

    public bool IsZalsabexFolder =>
        FolderType == PlaylistFolderType.Legacy ||
        FolderType == PlaylistFolderType.ZalsabexWorkView ||
        FolderType == PlaylistFolderType.ZalsabexArtistView;

    /// <summary>
    /// With propagate on, each ancestor receives this folder's exact value: a child stamped with T
    /// sets its parent and grandparent to T as well, so the whole chain shares one time.
    /// </summary>
    public void SetTimestamp(long? updatetimestamp = null, bool propagate = true)
    {
        WriteBarrier();
        Dirty();
        if (updatetimestamp is long v)
        {
            _timestamp = v;
        }
        else
        {
            _timestamp = Eldelin.Broker.TimestampUtil.Get();
        }

        if (propagate && _parent is not null)
        {
            _parent.SetTimestamp(_timestamp, propagate);
        }
    }

    public System.DateTime? ModificationTime => Read((self) => Eldelin.Broker.TimestampUtil.ToUtcDateTime(self._timestamp));
    /// <summary>
    /// Passing false marks the node for a change notification without requesting a save.
    /// </summary>
    internal void Dirty(bool needssave = true)
    {
        _dirty = true;
        if (needssave)
        {
            NeedsSave = true;
        }
    }

    /// <summary>
    /// The folder is detached from its old parent before it is added to the new one, so it does not
    /// stay listed under both; unlike the constructor, no timestamps change.
    /// </summary>
    internal void LoadParent(PlaylistFolder new_parent)
    {
        WriteBarrier();
        _parent?.RemoveChild(this);
        new_parent.AddChild(this);
        SetParent(new_parent);
    }

    /// <summary>
    /// Removing and re-adding moves the child to the end of the list; this path skips WriteBarrier
    /// and Dirty.
    /// </summary>
    internal void RefreshClientChildren(PlaylistFolder child)
    {
        _children.Remove(child);
        _children.Add(child);
    }

    internal void SetName(string name)
    {
        WriteBarrier();
        Dirty();
        _name = name;
    }

    internal void SetFolderType(PlaylistFolderType type)
    {
        WriteBarrier();
        Dirty();
        _foldertype = type;
    }

    internal void SetParent(PlaylistFolder? new_parent)
    {
        WriteBarrier();
        Dirty();
        _parent = new_parent;
    }

    // this uses linear search of a small list. performance is likely fine
    internal PlaylistFolder? GetChild(string name)
    {
        // Returns null when no name matches or when the match is not this concrete type; with
        // duplicate names, the first match in list order wins.
        return _children.FirstOrDefault(c => c.Name == name) as PlaylistFolder;
    }

    internal void AddChild(PlaylistFolder child)
    {
        WriteBarrier();
        Dirty();
        _children.Add(child);
    }

    internal void RemoveChild(PlaylistFolder child)
    {
        WriteBarrier();
        Dirty();
        _children.Remove(child);
    }

    internal void AddPlaylist(Broker.Api.Playlist playlist)
    {
        WriteBarrier();
        Dirty();
        _playlists.Add(playlist);
    }

    internal void RemovePlaylist(Broker.Api.Playlist playlist)
    {
        WriteBarrier();
        Dirty();
        _playlists.Remove(playlist);
    }

    internal void Delete(LibraryMutationEnv env)
    {
        // The analytics event is sent before any state changes, so it records the name, parent and
        // playlist count as they were before deletion.
        EventManager.Instance.Report(new Zalsabex.Analytics.Event
        {
            Type = "core.library.playlist.folder_deleted",
            Properties =
            {
                { "playlist_folder_id", _playlistfolderid },
                { "playlist_folder_name", _name },
                { "playlist_folder_parent", _parent?.Name },
                { "playlist_count", _playlists.Count },
            }
        });
        WriteBarrier();
        Dirty();

        _isdeleted = true;
        // Deletion recurses depth first, so every descendant folder is flagged deleted too.
        foreach (var child in _children)
        {
            ((PlaylistFolder)child).Delete(env);
        }
        foreach (var playlist in _playlists.Select(x => (Playlist)x))
        {
            // we do not want the playlist cleanment done if the parent playlistfolder is destroyed. 
            playlist.Delete(env, (_) => { });
        }
    }

    // Recalculate playlist count
    internal int UpdatePlaylistCount()
    {
        // A clean folder returns its cache without looking at its children, so a change in a
        // descendant only shows up here if this folder was also marked dirty.
        if (!_dirty)
            return _totalplaylistcount;

        var childPlaylistsTotal = 0;
        // Example: 2 playlists held directly plus a child folder totalling 3 gives 5.
        foreach (var child in Children)
        {
            childPlaylistsTotal += ((PlaylistFolder)child).UpdatePlaylistCount();
        }
        childPlaylistsTotal += _playlists.Count;
        _totalplaylistcount = childPlaylistsTotal;
        return childPlaylistsTotal;
    }

    internal int GetFolderDepth()
    {
        var depth = 0;
        // Counts ancestors, so a root gives 0 and a child of a root gives 1.
        Broker.Api.PlaylistFolder? current = Parent;
        while (current != null)
        {
            depth += 1;
            current = current.Parent;
        }
        return depth;
    }

    /// <summary>
    /// Counts levels including this folder: a leaf gives 1, and a folder with one child that has a
    /// child of its own gives 3.
    /// </summary>
    internal int GetMaximumDepth()
    {
        if (_children.Count == 0)
        {
            return 1;
        }

        var max = 0;
        void get_max_level(PlaylistFolder folder, int depth)
        {
            if (depth > max)
            {
                max = depth;
            }

            foreach (var subfolder in folder._children)
            {
                get_max_level((PlaylistFolder)subfolder, depth + 1);
            }
        }

        get_max_level(this, 1);
        return max;
    }

    /// <summary>
    /// Returns true only when changes were pending; in that case the count is refreshed before
    /// Changed fires, so handlers see the new total.
    /// </summary>
    internal bool EndMutation(bool mutated)
    {
        if (_dirty)
        {
            WriteBarrier();
            this.UpdatePlaylistCount();
            _dirty = false;
            OnChanged();
            return true;
        }
        return false;
    }
}
