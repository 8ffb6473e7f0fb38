/*
 * Models one genre in a genre tree: its name-derived sort and filter keys, description, sample
 * performer ids, linked performers, albums and tags, and three reference counters. Add and Remove
 * calls for performers and albums change a counter through UpdateRefCnt, which passes one +1 or -1
 * to the parent only when a counter moves to or from zero, so every ancestor of a referenced genre
 * is counted as well. OnAlive links the genre into its parent's subgenre list and retains the
 * parent, and OnDead undoes both. Load and SetParent wrap their changes in OnDead and OnAlive
 * while HasReferences is true, so those links follow the current data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music;

using Image = Zalsabex.Broker.Api.Image;

#pragma clang diagnostic push
#pragma ide diagnostic ignored "OCUnusedGlobalDeclarationInspection"

public class LibraryGenre : LibraryObject<LibraryGenre>, GenreLite, ITextSearchNode<object>, IComparable<LibraryGenre>
{
    /// <summary>
    /// Case-insensitive, culture-invariant comparer for genre names; CompareTo below does not use
    /// it.
    /// </summary>
    public static readonly StringComparer NameComparer = StringComparer.InvariantCultureIgnoreCase;

    /// <summary>
    /// Static, so one event object is shared by every genre; OnChanged passes the genre that
    /// changed to the handlers.
    /// </summary>
    private static Event<Action<GenreLite>> ChangedEvent = new();

    private string _name, _filterkey, _sortkey;
    private HashSet<LibraryAlbum> _albums;
    private HashSet<LibraryPerformer> _performers;
    private LibraryGenre _parent;
    private string _description;

    private List<LibraryGenre> _subgenres;

    private bool _isdefault;
    /// <summary>
    /// Depth below the root: 0 for a top-level genre, 1 for its child, and so on; set by SetParent.
    /// </summary>
    private int _level;

    // local : number of library objects, like album tracks and works, that reference this genre
    // metadata : number of periodical and edited metadata references to this genre
    // edit : number of library table references to this genre
    private int _local_refcnt, _metadata_refcnt, _edit_refcnt;

    private CheapSet<LibraryTag> _tags;

    /// <summary>
    /// Ids converted by TinySooid.Get into longs; GetImage uses only the first one, as its last
    /// fallback.
    /// </summary>
    private long[] _sampleperformerids;

    /// <summary>
    /// Set by SetLastAssignedImage; when not null, GetImage returns it before looking at any
    /// performer.
    /// </summary>
    internal Image _lastassignedimage;

    public LibraryGenre(LibraryMutationEnv env, string name, Sooid[] sampleperformerids, string description, bool isdefault)
    {
        env.Dirty(this, true, DirtyFlag.Load); // temporaly creation of library genre during loading is not ready for forwarding gets/dirties
        _Load(env, name, sampleperformerids, description, isdefault);
    }

    public void Load(LibraryMutationEnv env, string name, Sooid[] sampleperformerids, string description, bool isdefault)
    {
        WriteBarrier();
        env.Dirty(this, false, DirtyFlag.Load);
        _Load(env, name, sampleperformerids, description, isdefault);
    }

    public override void Dirty(LibraryMutationEnv env)
    {
        // NOTE: this gets called when the genre is removed from a foreign library or merged into another genre
        // foreigns don't trigger load/alive-changing behaviour, but don't remove this Dirty()
        env.Dirty(this, false, DirtyFlag.Load);
    }

    /// <summary>
    /// Each counter holds the direct Add calls of that type on this genre minus the matching Remove
    /// calls, plus one for each direct subgenre whose counter of the same type is non-zero.
    /// </summary>
    public int GetRefCount()
    {
        return _local_refcnt + _metadata_refcnt + _edit_refcnt;
    }

    internal void SetLastAssignedImage(Image image)
    {
        WriteBarrier();
        _lastassignedimage = image;
    }

    public Image GetImage(Library library)
    {
        if (_lastassignedimage != null)
        {
            return _lastassignedimage;
        }

        // Falls back to a performer photo: main performers are ranked in a TopN of 50 by their
        // main album count, and the first ranked performer met with at least one photo supplies
        // the image.
        if (_performers != null)
        {
            var performers = new HashSet<LibraryPerformer>(_performers);
            var topperformers = new TopN<PerformerLite>(50);
            foreach (var performer in performers)
            {
                if (performer.IsMainPerformer)
                {
                    topperformers.Add((performer.MainAlbums?.Count ?? 0), performer);
                }
            }

            foreach (LibraryPerformer performer in topperformers)
            {
                if (performer.PhotoCount > 0)
                {
                    return performer.Photo;
                }
            }
        }

        // The loop returns on its first pass, so only the first sample performer id is used; with
        // no ids the method returns null.
        foreach (var sampleperformerid in _sampleperformerids)
        {
            return library.Images.GetMetadataPerformerPhoto(TinySooid.Get(sampleperformerid));
        }

        return null;
    }

    private void _Load(LibraryMutationEnv env, string name, Sooid[] sampleperformerids, string description, bool isdefault)
    {
        // While the genre is live, OnDead runs before the fields change and OnAlive after, so the
        // parent link is removed and re-added and the tags are dirtied around the change.
        if (HasReferences)
        {
            OnDead(env);
        }

        _name = name;
        _sortkey = KeyNameHelper.DefaultSortKey(_name, false);
        _filterkey = KeyNameHelper.DefaultFilterKey(_name, true);
        _description = LibraryUtils.ConvertText(env.Library, -1, description);
        // A null array is treated as empty, so _sampleperformerids is not null after loading.
        _sampleperformerids = (sampleperformerids ?? Array.Empty<Sooid>()).Select(x => TinySooid.Get(x)).ToArray();
        _isdefault = isdefault;

        if (HasReferences)
        {
            OnAlive(env);
        }
    }

    internal void SetParent(LibraryMutationEnv env, LibraryGenre parent)
    {
        WriteBarrier();
        if (HasReferences)
        {
            OnDead(env);
        }

        // For each non-zero counter the old parent loses the single reference this genre passed
        // up, and the new parent gains it below. Example: a genre with _local_refcnt 3 moved from
        // A to B gives A one fewer local reference and B one more.
        if (_parent != null)
        {
            if (_edit_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Edit, -1);
            }
            if (_metadata_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Metadata, -1);
            }
            if (_local_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Local, -1);
            }
        }
        _parent = parent;
        if (parent == null)
        {
            _level = 0;
        }
        else
        {
            // Counts the steps up the Parent chain; under a top-level parent the loop runs once
            // and _level becomes 1.
            _level = 0;
            for (var genre = this; genre.Parent != null; genre = genre.Parent)
            {
                _level += 1;
            }
        }
        if (_parent != null)
        {
            if (_edit_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Edit, +1);
            }
            if (_metadata_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Metadata, +1);
            }
            if (_local_refcnt > 0)
            {
                _parent.UpdateRefCnt(GenreAssociationType.Local, +1);
            }
        }

        if (HasReferences)
        {
            OnAlive(env);
        }
    }

    protected override LibraryGenre Copy()
    {
        return (LibraryGenre) MemberwiseClone();
    }

    public void AddPerformer(LibraryPerformer performer, GenreAssociationType assoc_type)
    {
        // NOTE: Various Artists should not associate with genres
        if (performer.IsVariousArtists)
        {
            return;
        }

        WriteBarrier();
        if (_performers == null)
        {
            _performers = new HashSet<LibraryPerformer>();
        }

        // Adding a performer already in the set still raises the counter, so the counter counts
        // calls rather than distinct performers.
        _performers.Add(performer);
        UpdateRefCnt(assoc_type, 1);
    }

    /// <summary>
    /// Each new_ variable holds the count before diff is applied. Moving from 0 to non-zero sends
    /// +1 to the parent, moving from non-zero to 0 sends -1, and the parent repeats the check up
    /// the chain. Example: a leaf at 0 under a root at 0 gets +1, so leaf 0→1 sends +1 and root 0→1
    /// stops there; a second +1 makes the leaf 2 and leaves the root at 1. Other assoc_type values
    /// are ignored.
    /// </summary>
    private void UpdateRefCnt(GenreAssociationType assoc_type, int diff)
    {
        WriteBarrier();
        switch (assoc_type)
        {
            case GenreAssociationType.Local:
                var new_local_refcnt = _local_refcnt;
                _local_refcnt += diff;
                if (new_local_refcnt == 0 && _local_refcnt != 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, +1);
                }
                if (new_local_refcnt != 0 && _local_refcnt == 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, -1);
                }
                break;

            case GenreAssociationType.Metadata:
                var new_metadata_refcnt = _metadata_refcnt;
                _metadata_refcnt += diff;
                if (new_metadata_refcnt == 0 && _metadata_refcnt != 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, +1);
                }
                if (new_metadata_refcnt != 0 && _metadata_refcnt == 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, -1);
                }
                break;

            case GenreAssociationType.Edit:
                var new_edit_refcnt = _edit_refcnt;
                _edit_refcnt += diff;
                if (new_edit_refcnt == 0 && _edit_refcnt != 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, +1);
                }
                if (new_edit_refcnt != 0 && _edit_refcnt == 0 && _parent != null)
                {
                    _parent.UpdateRefCnt(assoc_type, -1);
                }
                break;
        }
    }

    public void RemovePerformer(LibraryPerformer performer, GenreAssociationType assoc_type)
    {
        if (performer.IsVariousArtists)
        {
            return;
        }

        // With no performer set the call returns without touching the counter.
        if (_performers == null)
        {
            return;
        }

        WriteBarrier();
        _performers.Remove(performer);
        if (_performers.Count == 0)
        {
            // The empty set is dropped, so Performers falls back to an empty array and
            // HasPerformers reads false.
            _performers = null;
        }

        // The counter drops even when the performer was not in the set.
        UpdateRefCnt(assoc_type, -1);
    }

    public void AddAlbum(LibraryAlbum album, GenreAssociationType assoc_type)
    {
        WriteBarrier();
        if (_albums == null)
        {
            _albums = new HashSet<LibraryAlbum>();
        }

        // As with performers, a repeated album still increments the counter.
        _albums.Add(album);
        UpdateRefCnt(assoc_type, 1);
    }

    public void RemoveAlbum(LibraryAlbum album, GenreAssociationType assoc_type)
    {
        if (_albums == null)
        {
            return;
        }

        WriteBarrier();
        _albums.Remove(album);
        if (_albums.Count == 0)
        {
            _albums = null;
        }

        UpdateRefCnt(assoc_type, -1);
    }

    public override void OnCompute(LibraryMutationEnv env)
    {
    }

    /// <summary>
    /// True when the filter key equals "classical" or, checked recursively, any ancestor's does.
    /// </summary>
    public bool IsClassical => _filterkey == "classical" || _parent?.IsClassical == true;

    /// <summary>
    /// OnDead must later undo this exactly once, because RemoveSubgenre throws when the genre is
    /// not in the parent's list. Tags are dirtied with Compute both here and in OnDead.
    /// </summary>
    public override void OnAlive(LibraryMutationEnv env)
    {
        if (_parent != null)
        {
            env.Retain(_parent);
            _parent.AddSubgenre(this);
        }
        foreach (var tag in _tags)
        {
            env.Dirty(tag, false, DirtyFlag.Compute);
        }
    }

    public override void OnDead(LibraryMutationEnv env)
    {
        if (_parent != null)
        {
            _parent.RemoveSubgenre(this);
            env.Release(_parent);
        }

        foreach (var tag in _tags)
        {
            env.Dirty(tag, false, DirtyFlag.Compute);
        }
    }

    /// <summary>
    /// Depth-first, parent before children; a genre without references is itself skipped, but its
    /// subgenres are still visited.
    /// </summary>
    public IEnumerable<LibraryGenre> GetHierarchy()
    {
        if (HasReferences)
        {
            yield return this;
        }
        if (_subgenres != null)
        {
            foreach (var subgenre in _subgenres)
            {
                foreach (var node in subgenre.GetHierarchy())
                {
                    yield return node;
                }
            }
        }
    }

    internal void AddSubgenre(LibraryGenre subgenre)
    {
        WriteBarrier();
        if (_subgenres == null)
        {
            _subgenres = new List<LibraryGenre>();
        }
        _subgenres.Add(subgenre);
    }

    /// <summary>
    /// Throws when the list is missing or lacks the genre, which happens if OnDead runs without a
    /// matching OnAlive.
    /// </summary>
    internal void RemoveSubgenre(LibraryGenre subgenre)
    {
        WriteBarrier();
        if (_subgenres == null)
        {
            throw new InvalidOperationException("Invalid subgenre removal (empty)");
        }
        if (!_subgenres.Remove(subgenre))
        {
            throw new InvalidOperationException("Invalid subgenre removal (notfound)");
        }
    }

    internal bool HasAncestor(LibraryGenre anc)
    {
        // Every genre up to and including the root is compared.
        for (var genre = this; genre != null; genre = genre.Parent)
        {
            if (genre == anc)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns this genre or the ancestor whose level equals level, else null. Example: for a genre
    /// at level 2, level 0 steps through the level-1 parent to the root; level 3 returns null at
    /// once.
    /// </summary>
    internal LibraryGenre GetGenreAtLevel(int level)
    {
        if (level > _level)
        {
            return null;
        }

        if (_level == level)
        {
            return this;
        }

        if (_parent == null)
        {
            return null;
        }

        return _parent.GetGenreAtLevel(level);
    }

    /// <summary>
    /// An already associated tag is a no-op; otherwise DirtyAllGenres is called on the library
    /// index, not just for this genre.
    /// </summary>
    public void Associate(LibraryMutationEnv env, LibraryTag tag)
    {
        if (_tags.Contains(tag))
        {
            return;
        }
        WriteBarrier();
        _tags.Add(tag);
        env.Library.Index.DirtyAllGenres();
    }

    public void Disassociate(LibraryMutationEnv env, LibraryTag tag)
    {
        if (!_tags.Contains(tag))
        {
            return;
        }
        WriteBarrier();
        _tags.Remove(tag);
        env.Library.Index.DirtyAllGenres();
    }

    internal int Level => _level;

    internal string Name => _name;

    internal string FilterKey => _filterkey;

    internal string SortKey => _sortkey;

    /// <summary>
    /// When no set exists an empty array is returned; adding through it throws
    /// NotSupportedException, since arrays are fixed-size.
    /// </summary>
    internal ICollection<LibraryPerformer> Performers => _performers ?? (ICollection<LibraryPerformer>)Array.Empty<LibraryPerformer>();

    internal ICollection<LibraryAlbum> Albums => _albums ?? (ICollection<LibraryAlbum>)Array.Empty<LibraryAlbum>();

    internal LibraryGenre Parent => Read(self => self._parent);
    internal bool HasAlbums => Read(self => self._albums != null && self._albums.Count > 0);
    internal bool HasPerformers => Read(self => self._performers != null && self._performers.Count > 0);

    internal IList<LibraryGenre> Subgenres => _subgenres ?? (IList<LibraryGenre>)Array.Empty<LibraryGenre>();

    internal long[] SamplePerformerIds => _sampleperformerids;

    public bool IsDefaultGenre => Read(self => self._isdefault);

    public int SubgenreCount => Read(self => self._subgenres?.Count ?? 0);

    public bool IsToplevel => Read(self => self._parent == null);

    public string Description => Read(self => self._description);

    public bool IsAvailable => Read(self => self.HasReferences);

    public bool HasLocalReferences => Read(self => self._local_refcnt > 0);
    public bool HasMetadataReferences => Read(self => self._metadata_refcnt > 0);
    public bool HasEditReferences => Read(self => self._edit_refcnt > 0);

    string GenreLite.Name => Read(self => self._name);

    DataList<TagLite> GenreLite.Tags => Read(self => self._tags.Select(x => (TagLite) x).ToDataList());

    GenreLite GenreLite.Parent => Read(self => self._parent);

    int GenreLite.Level => Read(self => self._level);

    internal string GetLocalizedSortKey(string language)
    {
        // Default genres sort by their localized term from the "genre" dictionary for language;
        // other genres sort by their own name.
        return KeyNameHelper.DefaultSortKey(IsDefaultGenre ? LocalizationDict.Instance.LookupLocalizedTerm(language, "genre", Name, false) : Name);
    }

    /// <summary>
    /// Both scores match the query against SortKey.
    /// </summary>
    double ITextSearchNode<object>.Score(object cx, TextQuery query)    => query.Score(SortKey);

    double ITextSearchNode<object>.InstantScore(object cx, TextQuery query) => query.Score(SortKey);

    /// <summary>
    /// Builds the path from the root: a genre "Bebop" under "Jazz" prints Genre[Jazz &gt; Bebop,
    /// HasReferences=...].
    /// </summary>
    public override string ToString()
    {
        var name = _name;
        for (var genre = Parent; genre != null; genre = genre.Parent)
        {
            name = genre.Name + " > " + name;
        }
        return $"Genre[{name}, HasReferences={HasReferences}]";
    }

    /// <summary>
    /// Uses string.CompareTo, which is culture-sensitive and case-sensitive, not NameComparer.
    /// </summary>
    public int CompareTo(LibraryGenre other)
    {
        return _name.CompareTo(other._name);
    }

    public override void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<GenreLite> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }
}
