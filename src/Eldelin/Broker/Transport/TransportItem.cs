/*
 * Models queue items and their tracks as shared objects bound to TransportThread, plus a lighter
 * channel wrapper and a key for matching tracks. A TransportItem holds an array of TransportTrack
 * objects, and each attached track points back to it through _item. When a track's play state
 * changes, it calls NotifyTrackUpdated on its item, which marks itself dirty and passes the notice
 * on when its owner is a Queue. Both classes are built from stored records and converted back to
 * records. The current-track flag is not stored; it is recomputed from the item's track index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Concurrency;
using Base;
using Eldelin.Broker.Api;
using System.Collections.Concurrent;
using api = Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport;

/// <summary>
/// A track inside a queue item: identity and media fields are readonly, while play history and the
/// logged and scrobbled flags change through the methods below.
/// </summary>
public class TransportTrack : SharedObject<TransportTrack,TransportThread>, api.TransportTrack, IPlayableTrack, IPlayable
{
    private readonly Sooid _profileid;
    private readonly long _trackid;
    private readonly TrackLite _track;
    private readonly long? _playlistitemid;
    private readonly byte[] _extradata;
    internal TransportItem _item;
    private DateTime? _lastplayed;
    private int _secondsplayed;
    private bool _iscurrent;
    private int? _lengthseconds;
    private bool _playLogged;
    private bool _lastFmScrobbled;
    private bool _listenBrainzScrobbled;
    private long _playId;
    private int  _accountingSeconds;

    /// <summary>
    /// Copies record state from another track but not _item or _iscurrent, so the copy starts
    /// detached and not current until a TransportItem constructor attaches it, as WithItemId does.
    /// </summary>
    public TransportTrack(TransportTrack track)
    {
        _profileid       = track._profileid;
        _trackid         = track._trackid;
        _extradata       = track._extradata;
        _track           = track._track;
        _playlistitemid  = track._playlistitemid;
        _lastplayed      = track._lastplayed;
        _secondsplayed   = track._secondsplayed;
        _lengthseconds   = track._track.LengthSeconds;
        _playLogged      = track._playLogged;
        _lastFmScrobbled = track._lastFmScrobbled;
        _listenBrainzScrobbled = track._listenBrainzScrobbled;
        _playId = track._playId;
        _accountingSeconds = track._accountingSeconds;
    }

    /// <summary>
    /// Identity and play state come from the stored record, while the track, playlist item and
    /// length come from the resolved media.
    /// </summary>
    public TransportTrack(TransportTrackRecord rec, TrackMedia media)
    {
        _profileid		= rec.ProfileId;
        _trackid         = rec.TrackId;
        _extradata       = rec.ExtraData;
        _track            = media.Track;
        _playlistitemid  = media.PlaylistItemId;
        _lastplayed      = rec.LastPlayed;
        _secondsplayed   = rec.SecondsPlayed;
        _lengthseconds   = media.Track.LengthSeconds;
        _playLogged      = rec.PlayLogged;
        _lastFmScrobbled = rec.LastFmScrobbled;
        _listenBrainzScrobbled = rec.ListenBrainzScrobbled;
        _playId = rec.PlayId;
        _accountingSeconds = rec.AccountingSeconds;
    }

    Guid IPlayable.LocationId => _track.ContentLocation.LocationId;
    long IPlayable.MediaId    => _track.TrackId;

    #region Copy,changed
    private static Event<Action<api.TransportTrack>> ChangedEvent = new Event<Action<api.TransportTrack>>();

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares _extradata, _track and _item with the
    /// original.
    /// </summary>
    protected override TransportTrack Copy()
    {
        return (TransportTrack) MemberwiseClone();
    }
    internal TransportItem Item
    {
        get { return _item; }
    }

    /// <summary>
    /// Only a real change marks the track dirty, so repeated calls with the same value do nothing.
    /// </summary>
    internal void SetIsCurrent(bool iscurrent)
    {
        if (_iscurrent != iscurrent) {
            Dirty();
            _iscurrent = iscurrent;
        }
    }

    /// <summary>
    /// Starts true so a new track counts as changed; Dirty calls WriteBarrier only on the
    /// transition from clean to dirty.
    /// </summary>
    internal bool IsDirty = true;
    internal void Dirty()
    {
        if (!IsDirty) {
            IsDirty = true;
            WriteBarrier(false);
        }
    }


    /// <summary>
    /// Clears play history and all logged, scrobbled and accounting state; unlike the internal
    /// setters, it does not notify the owning item.
    /// </summary>
    public void Reset()
    {
        WriteBarrier(false);

        _lastplayed = null;
        _secondsplayed = 0;
        _playLogged = false;
        _lastFmScrobbled = false;
        _listenBrainzScrobbled = false;
        _playId = 0;
        _accountingSeconds = 0;

        OnChanged();
    }

    public void RecordPlay(DateTime when, int secondsplayed)
    {
        WriteBarrier(false);

        _lastplayed = when;
        _secondsplayed = secondsplayed;

        OnChanged();
    }
    
    /// <summary>
    /// For a track that belongs to no item, _item?. skips the notification, but the Changed event
    /// still fires.
    /// </summary>
    internal void SetPlayLogged(long playId)
    {
        WriteBarrier(false);

        _playLogged = true;
        _playId = playId;
        _item?.NotifyTrackUpdated();

        OnChanged();
    }

    internal void SetLastFmScrobbled()
    {
        WriteBarrier(false);

        _lastFmScrobbled = true;
        _item?.NotifyTrackUpdated();

        OnChanged();
    }

    internal void UpdateAccountingSeconds(int seconds)
    {
        WriteBarrier(false);

        _accountingSeconds = seconds;
        _item?.NotifyTrackUpdated();

        OnChanged();
    }

    /// <summary>
    /// Unlike Reset, keeps _lastplayed and _secondsplayed and clears only the logging, scrobbling
    /// and accounting state.
    /// </summary>
    internal void ResetPlayState()
    {
        WriteBarrier(false);

        _playLogged = false;
        _lastFmScrobbled = false;
        _listenBrainzScrobbled = false;
        _playId = 0;
        _accountingSeconds = 0;
        _item?.NotifyTrackUpdated();

        OnChanged();
    }

    internal void SetListenBrainzScrobbled()
    {
        WriteBarrier(false);

        _listenBrainzScrobbled = true;
        _item?.NotifyTrackUpdated();

        OnChanged();
    }

    internal bool PlayLogged       { get { return _playLogged; } }
    internal bool LastFmScrobbled  { get { return _lastFmScrobbled; } }
    internal bool ListenBrainzScrobbled { get { return _listenBrainzScrobbled; } }
    internal long PlayId           { get { return _playId; } }
    internal int  AccountingSeconds { get { return _accountingSeconds; } }

    /// <summary>
    /// _iscurrent and _lengthseconds are not stored; they are rebuilt from the item's track index
    /// and from the media when the track is loaded again.
    /// </summary>
    public TransportTrackRecord ToTransportTrackRecord()
    {
        return new TransportTrackRecord(_profileid, _trackid, _playlistitemid, _extradata, _lastplayed, _secondsplayed,
                                        _playLogged, _lastFmScrobbled, _listenBrainzScrobbled, _playId, _accountingSeconds);
    }

    #endregion

    // from records, some dynamic
    public Sooid ProfileId  { get { return _profileid; } }
    public TrackLite Track          { get { return _track; } } 
    public bool IsCurrent   { get { return _iscurrent; } }

    int? IPlayableTrack.LengthSeconds { get { return _lengthseconds; } }


    // from API

    TrackLite api.TransportTrack.Track { get { return _track; } }

    long? api.TransportTrack.PlaylistItemId  { get { return _playlistitemid; } }
    /// <summary>
    /// Mutable fields are read through Read(...), while immutable ones are returned directly.
    /// </summary>
    bool  api.TransportTrack.IsCurrent       { get { return Read(self => self._iscurrent); } }
    DateTime?  api.TransportTrack.LastPlayed      { get { return Read(self => self._lastplayed); } }
    int  api.TransportTrack.SecondsPlayed  { get { return Read(self => self._secondsplayed); } }

    #region API Events

    /// <summary>
    /// ChangedEvent is a static field shared by all tracks, and each handler is passed this track
    /// as its argument.
    /// </summary>
    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h((api.TransportTrack) this));
    }

    public event Action<api.TransportTrack> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    #endregion
}

/// <summary>
/// A queue entry holding its tracks, the index of the current track, queue and shuffle positions,
/// and flags recording where the entry came from.
/// </summary>
public class TransportItem : SharedObject<TransportItem,TransportThread>, api.TransportItem
{
    /// <summary>
    /// Builds a copy under another id: every track is cloned, so the new item's tracks point to the
    /// new item while this item's tracks stay attached to this one.
    /// </summary>
    public TransportItem WithItemId(long itemid) => new TransportItem(itemid, ToTransportItemRecord(), _tracks.Select(x => new TransportTrack(x)).ToArray(), _analyticsprops);

    private static Event<Action<api.TransportItem>> ChangedEvent = new Event<Action<api.TransportItem>>();
    internal bool IsDirty = true;

    private readonly DateTime _dateadded;
    private TransportTrack[] _tracks;
    private readonly long _itemid;
    private int _index;
    private int _shuffleindex;
    private bool _iscurrent;
    private bool _isfromswim;
    private bool _isfrommix;
    private object _owner;
    private int _trackindex;
    private bool _isthumbsup;
    private TransportAutoSwimMode? _autoswimmode;
    private Dictionary<string,string> _analyticsprops;

    /// <summary>
    /// Tracks are matched by TrackId through TransportTrackKey, and the Any check keeps the item
    /// clean when nothing matches. Example: keys {5} with tracks whose ids are 3, 5 and 5 leave
    /// only the track with id 3.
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
    /// IsFromSwim and IsFromMix are true if either the record or the analytics props say so. The
    /// record's props dictionary is the base, and the argument's pairs are written into it, so the
    /// argument wins on a shared key. Each track is then attached to this item, and only the one at
    /// _trackindex is marked current.
    /// </summary>
    public TransportItem(long itemid, TransportItemRecord rec, TransportTrack[] tracks, Dictionary<string,string> analyticsprops=null)
    {
        _dateadded = rec.DateAdded;
        _tracks = tracks;
        _itemid = itemid;
        _index = rec.Index;
        _shuffleindex = rec.ShuffleIndex;
        _isfromswim = rec.IsFromSwim || TransportUtil.IsFromSwim(analyticsprops);
        _isfrommix = rec.IsFromMix || TransportUtil.IsFromMix(analyticsprops);
        _analyticsprops = analyticsprops;
        // Clamped only from above here: a record index of 4 with 3 tracks becomes 2.
        _trackindex = Math.Min(rec.TrackIndex, _tracks.Length-1);
        _isthumbsup = rec.IsThumbsUp;
        _autoswimmode = rec.AutoSwimMode;
        _analyticsprops = rec.AnalyticsProps ?? new Dictionary<string,string>();
        if (analyticsprops != null)
            foreach (var pair in analyticsprops)
                _analyticsprops[pair.Key] = pair.Value;


        var i=0;
        foreach (var track in _tracks)
        {
            track._item = this;
            track.SetIsCurrent(i == _trackindex);
            i++;
        }
    }

    public TransportItemRecord ToTransportItemRecord()
    {
        return new TransportItemRecord(_tracks.Select(x => x.ToTransportTrackRecord()).ToArray(), _dateadded, _isfromswim, _isfrommix, _index, _shuffleindex, _trackindex, _isthumbsup, _autoswimmode, _analyticsprops);
    }

    #region Copy,changed,move,insert/remove

    /// <summary>
    /// Exposes the array itself, which is fixed-size and rejects Add and Remove, so tracks are
    /// removed through RemoveTrack or NotifyTracksDeleted.
    /// </summary>
    public IList<TransportTrack> Tracks => _tracks;


    /// <summary>
    /// Detaches the track by clearing its _item, then rebuilds the array without it, matching by
    /// reference.
    /// </summary>
    internal void RemoveTrack(TransportTrack track)
    {
        WriteBarrier(false);

        IsDirty = true;

        track._item = null;

        _tracks = _tracks.Where(x => x != track).ToArray();
    }

    internal void Dirty()
    {
        if (!IsDirty) {
            IsDirty = true;
            WriteBarrier(false);
        }
    }

    /// <summary>
    /// Called by tracks after their play state changes; the notice goes beyond this item only when
    /// the owner is a Queue.
    /// </summary>
    internal void NotifyTrackUpdated()
    {
        Dirty();
        (_owner as Queue)?.NotifyTrackUpdated();
    }

    /// <summary>
    /// Index and ShuffleIndex go back to -1, the same default TransportItemRecordOld uses.
    /// </summary>
    public void Disown()
    {
        Dirty();

        _owner = null;
        _index = -1;
        _shuffleindex = -1;
    }

    /// <summary>
    /// The owner is compared by reference, and only a different owner marks the item dirty.
    /// </summary>
    public void SetOwner(object owner)
    {
        if (owner != _owner) {
            Dirty();
            _owner = owner;
        }
    }

    internal TransportTrack CurrentTrack => Tracks[TrackIndex];
    /// <summary>
    /// These return null at the ends: with 3 tracks and TrackIndex 2, NextTrack is null; with
    /// TrackIndex 0, PreviousTrack is null.
    /// </summary>
    internal TransportTrack NextTrack    => (TrackIndex + 1 >= Tracks.Count) ? null : Tracks[TrackIndex + 1];
    internal TransportTrack PreviousTrack => (TrackIndex - 1 < 0) ? null : Tracks[TrackIndex - 1];

    public void SetIsCurrent(bool iscurrent)
    {
        if (_iscurrent != iscurrent) {
            Dirty();
            _iscurrent = iscurrent;
        }
    }

    protected override TransportItem Copy()
    {
        return (TransportItem) MemberwiseClone();
    }

    #endregion

    // from records, some dynamic
    public long TransportItemId => _itemid;
    public long ItemId          => _itemid;
    public bool IsCurrent       => _iscurrent;

    internal object Owner                            => _owner;
    internal Dictionary<String,String> AnalyticsProps   => _analyticsprops;

    /// <summary>
    /// IsFromSwim and IsFromMix mark the item dirty only when the value changes, while Index,
    /// ShuffleIndex and IsThumbsUp mark it dirty on every set.
    /// </summary>
    public bool IsFromSwim
    {
        get { return _isfromswim; }
        internal set {
            if (_isfromswim != value) {
                Dirty();
                _isfromswim = value;
            }
        }
    }

    public bool IsFromMix
    {
        get { return _isfrommix; }
        internal set {
            if (_isfrommix != value) {
                Dirty();
                _isfrommix = value;
            }
        }
    }

    public int Index
    {
        get { return _index; }
        internal set {
            Dirty();
            _index = value;
        }
    }

    public int ShuffleIndex
    {
        get { return _shuffleindex; }
        internal set {
            Dirty();
            _shuffleindex = value;
        }
    }

    public bool IsThumbsUp
    {
        get { return _isthumbsup; }
        internal set {
            Dirty();
            _isthumbsup = value;
        }
    }

    public TransportAutoSwimMode? AutoSwimMode => _autoswimmode;

    #region affect index of current track

    /// <summary>
    /// The setter clamps the value into 0..Length-1 and moves the current flag: with 3 tracks, 7
    /// becomes 2 and -4 becomes 0, and only that track is then current.
    /// </summary>
    public int TrackIndex
    {
        get { return _trackindex; }
        internal set {
            Dirty();
            _trackindex = Math.Max(0, Math.Min(value, _tracks.Length-1));
            for (var i = 0; i < Tracks.Count; i++)
                Tracks[i].SetIsCurrent(_trackindex == i);
        }
    }

    /// <summary>
    /// Rewinds to the first track and clears the play history of every track through
    /// TransportTrack.Reset.
    /// </summary>
    public void Reset()
    {
        Dirty();

        TrackIndex = 0;

        foreach (var track in Tracks)
            track.Reset();
    }

    #endregion

    // API implementation

    DataList<api.TransportTrack> api.TransportItem.Tracks => Tracks.Select(x => (api.TransportTrack) x).ToDataList();
    bool api.TransportItem.IsCurrent => Read(self => self._iscurrent);

    #region API Events

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h((api.TransportItem)this));
    }

    public event Action<api.TransportItem> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    #endregion
}

/// <summary>
/// Channel counterpart of TransportItem without the shared-object machinery. Its setters write
/// straight into the wrapped ChannelRecord, which ToChannelRecord returns by reference, and set a
/// dirty flag that stays set until ClearDirty is called.
/// </summary>
public class TransportChannel
{
    private readonly ChannelRecord _rec;
    private readonly ChannelMedia _channel;
    private bool _dirty;

    public TransportChannel(ChannelRecord rec, ChannelMedia channel)
    {
        _rec     = rec;
        _channel = channel;
    }

    public ChannelRecord ToChannelRecord()
    {
        return _rec;
    }

    public Sooid ProfileId       { get { return _rec.ProfileId; } }
    public ChannelMedia Channel  { get { return _channel; } }
    public string NowPlayingSubtitle { get { return _rec.NowPlayingSubtitle; } }
    public bool PlayLogged       { get { return _rec.PlayLogged; } }
    public long PlayId           { get { return _rec.PlayId; } }
    public bool LastFmScrobbled  { get { return _rec.LastFmScrobbled; } }
    public bool ListenBrainzScrobbled { get { return _rec.ListenBrainzScrobbled; } }
    public int AccountingSeconds { get { return _rec.AccountingSeconds; } }

    public bool IsDirty => _dirty;

    public void SetPlayLogged(long playId, string subtitle)
    {
        _rec.PlayLogged = true;
        _rec.PlayId = playId;
        _rec.NowPlayingSubtitle = subtitle;
        _dirty = true;
    }

    public void SetLastFmScrobbled()
    {
        _rec.LastFmScrobbled = true;
        _dirty = true;
    }

    public void SetListenBrainzScrobbled()
    {
        _rec.ListenBrainzScrobbled = true;
        _dirty = true;
    }

    public void UpdateAccountingSeconds(int seconds)
    {
        _rec.AccountingSeconds = seconds;
        _dirty = true;
    }

    /// <summary>
    /// The subtitle becomes null here, but ChannelRecord.WriteTo writes it as an empty string.
    /// </summary>
    public void ResetPlayState()
    {
        _rec.NowPlayingSubtitle = null;
        _rec.PlayLogged = false;
        _rec.PlayId = 0;
        _rec.LastFmScrobbled = false;
        _rec.ListenBrainzScrobbled = false;
        _rec.AccountingSeconds = 0;
        _dirty = true;
    }

    public void ClearDirty()
    {
        _dirty = false;
    }
}

/// <summary>
/// Identifies a track by TrackId alone, so two tracks with the same id are equal keys in HashSet
/// lookups such as NotifyTracksDeleted.
/// </summary>
public struct TransportTrackKey
{
    public long TrackId;

    public TransportTrackKey(TrackLite track)
    {
        TrackId = track.TrackId;
    }

    public TransportTrackKey(TransportTrack track) : this(track.Track) {}

    public override int GetHashCode()
    {
        return TrackId.GetHashCode();
    }

    /// <summary>
    /// Any object that is not a TransportTrackKey, null included, is unequal.
    /// </summary>
    public override bool Equals(object other)
    {
        return other is TransportTrackKey &&
               ((TransportTrackKey)other).TrackId == TrackId;
    }
}
