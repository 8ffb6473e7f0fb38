/*
 * Represents one queue entry with an ordered array of tracks, a current-track position, and flags
 * and analytics properties restored from a TransportItemRecord. The item links each track back to
 * itself and marks as current only the track at TrackIndex. Each change goes through Dirty or
 * WriteBarrier before fields are touched. Track lists are replaced with new arrays rather than
 * edited in place, because Copy is a shallow MemberwiseClone that shares the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Transport;

public class TransportItem : SharedObject<TransportItem, TransportThread>, Zalsabex.Broker.Api.TransportItem
{
    static Event<Action<Zalsabex.Broker.Api.TransportItem>> ChangedEvent = new();

    readonly DateTime _dateadded;
    TransportTrack[] _tracks;
    readonly long _itemid;
    int _index;
    int _shuffleindex;
    bool _iscurrent;
    bool _isfromswim;
    bool _isfrommix;
    object _owner; // owner is Queue or null
    int _trackindex;
    bool _isthumbsup;
    TransportAutoSwimMode? _autoswimmode;
    Dictionary<string, string> _analyticsprops;

    /// <summary>
    /// Drops every track whose key matches one in keys. Keys compare by track id only, so every
    /// track with a deleted id is removed; when none match, nothing changes, not even the dirty
    /// state.
    /// </summary>
    internal void NotifyTracksDeleted(HashSet<TransportTrackKey> keys)
    {
        if (_tracks.Length > 0 && _tracks.Any(x => keys.Contains(new TransportTrackKey(x))))
        {
            Dirty();
            _tracks = _tracks.Where(x => !keys.Contains(new TransportTrackKey(x))).ToArray();
        }
    }

    /// <summary>
    /// Builds a new item with the given id from this item's record and from copies of its tracks,
    /// so the copies are relinked to the new item while the originals keep pointing here.
    /// </summary>
    public TransportItem WithItemId(long itemid)
    {
        return new TransportItem(itemid, ToTransportItemRecord(), _tracks.Select(x => new TransportTrack(x)).ToArray(), _analyticsprops);
    }

    internal bool IsDirty = true;

    public TransportItem(long itemid, TransportItemRecord rec, TransportTrack[] tracks, Dictionary<string, string> analyticsprops = null)
    {
        _dateadded = rec.DateAdded;
        _tracks = tracks;
        _itemid = itemid;
        _index = rec.Index;
        _shuffleindex = rec.ShuffleIndex;
        _isfromswim = rec.IsFromSwim || TransportUtil.IsFromSwim(analyticsprops);
        _isfrommix = rec.IsFromMix || TransportUtil.IsFromMix(analyticsprops);
        _analyticsprops = analyticsprops;
        // Clamped only from above: a saved index of 5 with 3 tracks gives 2, and with no tracks
        // the result is -1, so no track is marked current.
        _trackindex = Math.Min(rec.TrackIndex, _tracks.Length - 1);
        _isthumbsup = rec.IsThumbsUp;
        _autoswimmode = rec.AutoSwimMode;

        // Record properties are loaded first and the passed ones overwrite matching keys; for
        // example, record {src: a} plus passed {src: b} gives b. When the record has a dictionary,
        // that same instance is the one updated.
        _analyticsprops = rec.AnalyticsProps ?? [];
        if (analyticsprops != null)
        {
            foreach (var prop in analyticsprops)
                _analyticsprops[prop.Key] = prop.Value;
        }

        var idx = 0;
        foreach (var tr in _tracks)
        {
            tr._item = this;
            tr.SetIsCurrent(idx == _trackindex);
            idx++;
        }
    }

    public TransportItemRecord ToTransportItemRecord()
    {
        return new TransportItemRecord(_tracks.Select(x => x.ToTransportTrackRecord()).ToArray(),
            _dateadded, _isfromswim, _isfrommix, _index, _shuffleindex, _trackindex, _isthumbsup, _autoswimmode,
            _analyticsprops);
    }

    internal void RemoveTrack(TransportTrack track)
    {
        WriteBarrier(false);
        IsDirty = true;
        track._item = null;
        _tracks = _tracks.Where(x => x != track).ToArray();
    }

    /// <summary>
    /// IsDirty starts true, so Dirty does nothing until something else clears the flag; only the
    /// first call after that runs the write barrier.
    /// </summary>
    internal void Dirty()
    {
        if (IsDirty)
            return;
        IsDirty = true;
        WriteBarrier(false);
    }

    internal void NotifyTrackUpdated()
    {
        Dirty();
        (_owner as Queue)?.NotifyTrackUpdated();
    }

    public void Disown()
    {
        Dirty();
        _owner = null;
        // -1 is the same no-position value that TransportItemRecordOld uses as its default.
        _index = -1;
        _shuffleindex = -1;
    }

    public void SetOwner(object owner)
    {
        if (owner == _owner)
            return;

        Dirty();
        _owner = owner;
    }

    internal TransportTrack CurrentTrack
    {
        // Needs at least one track: with an empty array the index is -1 or 0, and the indexer
        // throws.
        get { return Tracks[TrackIndex]; }
    }

    internal TransportTrack NextTrack
    {
        // Null past the last track: with 3 tracks and index 2, there is no next track.
        get { return TrackIndex + 1 >= Tracks.Count ? null : Tracks[TrackIndex + 1]; }
    }

    internal TransportTrack PreviousTrack
    {
        get { return TrackIndex - 1 < 0 ? null : Tracks[TrackIndex - 1]; }
    }

    public void SetIsCurrent(bool iscurrent)
    {
        if (_iscurrent == iscurrent)
            return;
        Dirty();
        _iscurrent = iscurrent;
    }

    protected override TransportItem Copy()
    {
        return (TransportItem)MemberwiseClone();
    }

    public IList<TransportTrack> Tracks
    {
        get { return _tracks; }
    }

    public long TransportItemId
    {
        get { return _itemid; }
    }

    public event Action<Zalsabex.Broker.Api.TransportItem> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    public long ItemId
    {
        get { return _itemid; }
    }

    public bool IsCurrent
    {
        get { return _iscurrent; }
    }

    internal object Owner
    {
        get { return _owner; }
    }

    internal Dictionary<string, string> AnalyticsProps
    {
        get { return _analyticsprops; }
    }

    public bool IsFromSwim
    {
        get { return _isfromswim; }
        internal set
        {
            if (_isfromswim == value)
                return;
            Dirty();
            _isfromswim = value;
        }
    }

    public bool IsFromMix
    {
        get { return _isfrommix; }
        internal set
        {
            if (_isfrommix == value)
                return;
            Dirty();
            _isfrommix = value;
        }
    }

    public int Index
    {
        get { return _index; }
        internal set
        {
            Dirty();
            _index = value;
        }
    }

    public int ShuffleIndex
    {
        get { return _shuffleindex; }
        internal set
        {
            Dirty();
            _shuffleindex = value;
        }
    }

    public bool IsThumbsUp
    {
        get { return _isthumbsup; }
        internal set
        {
            Dirty();
            _isthumbsup = value;
        }
    }

    public TransportAutoSwimMode? AutoSwimMode
    {
        get { return _autoswimmode; }
    }

    public int TrackIndex
    {
        get { return _trackindex; }
        internal set
        {
            Dirty();
            // Clamped to the valid range: with 3 tracks, 7 becomes 2 and -4 becomes 0, and with no
            // tracks any value becomes 0. Dirty runs even when the value doesn't change.
            _trackindex = Math.Max(0, Math.Min(value, _tracks.Length - 1));

            // Keep the IsCurrent value in the tracks itself updated as well
            for (var idx = 0; idx < Tracks.Count; idx++)
                Tracks[idx].SetIsCurrent(_trackindex == idx);
        }
    }

    public void Reset()
    {
        Dirty();
        TrackIndex = 0;
        foreach (var tr in Tracks)
            tr.Reset();
    }

    DataList<Zalsabex.Broker.Api.TransportTrack> Zalsabex.Broker.Api.TransportItem.Tracks { get { return Tracks.Select(x => (Zalsabex.Broker.Api.TransportTrack)x).ToDataList(); } }
    bool Zalsabex.Broker.Api.TransportItem.IsCurrent { get { return Read(self => self._iscurrent); } }

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }
}
