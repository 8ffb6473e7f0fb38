/*
 * Represents one track inside a transport item, pairing its saved record with the resolved track
 * and carrying play history and play-logging state. Mutators run a write barrier before changing
 * fields and then fire the Changed event. The play-state mutators also notify the parent item,
 * which marks itself dirty and passes the update on to its queue. ToTransportTrackRecord writes
 * back only the saved fields; the current flag is set by the item and the length comes from the
 * media.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport;

public class TransportTrack : SharedObject<TransportTrack, TransportThread>, Zalsabex.Broker.Api.TransportTrack, IPlayableTrack
{
    static Event<Action<Zalsabex.Broker.Api.TransportTrack>> ChangedEvent = new();

    readonly Sooid _profileid;
    readonly long _trackid;
    readonly TrackLite _track;
    readonly long? _playlistitemid;
    readonly byte[] _extradata;
    /// <summary>
    /// Set by TransportItem's constructor and cleared by its RemoveTrack; when it is null the track
    /// belongs to no item, and the ?. calls skip the notification.
    /// </summary>
    internal TransportItem _item;
    DateTime? _lastplayed;
    int _secondsplayed;
    bool _iscurrent;
    int? _lengthseconds;
    bool _playLogged;
    bool _lastFmScrobbled;
    bool _listenBrainzScrobbled;
    long _playId;
    int _accountingSeconds;
    /// <summary>
    /// Raised only by Reset and ResetPlayState and never stored in the record, so it starts again
    /// at zero for a track rebuilt from a record or copied.
    /// </summary>
    int _playGeneration;

    internal bool IsDirty = true;

    /// <summary>
    /// Copies the saved state only: the copy starts with no item, not current and with a zero play
    /// generation, and it takes its length from the shared track.
    /// </summary>
    public TransportTrack(TransportTrack track)
    {
        _profileid = track._profileid;
        _trackid = track._trackid;
        _extradata = track._extradata;
        _track = track._track;
        _playlistitemid = track._playlistitemid;
        _lastplayed = track._lastplayed;
        _secondsplayed = track._secondsplayed;
        _lengthseconds = track._track.LengthSeconds;
        _playLogged = track._playLogged;
        _lastFmScrobbled = track._lastFmScrobbled;
        _listenBrainzScrobbled = track._listenBrainzScrobbled;
        _playId = track._playId;
        _accountingSeconds = track._accountingSeconds;
    }

    public TransportTrack(TransportTrackRecord rec, TrackMedia media)
    {
        _profileid = rec.ProfileId;
        _trackid = rec.TrackId;
        _extradata = rec.ExtraData;
        _track = media.Track;
        _playlistitemid = media.PlaylistItemId;
        _lastplayed = rec.LastPlayed;
        _secondsplayed = rec.SecondsPlayed;
        _lengthseconds = media.Track.LengthSeconds;
        _playLogged = rec.PlayLogged;
        _lastFmScrobbled = rec.LastFmScrobbled;
        _listenBrainzScrobbled = rec.ListenBrainzScrobbled;
        _playId = rec.PlayId;
        _accountingSeconds = rec.AccountingSeconds;
    }

    Guid IPlayable.LocationId { get { return _track.ContentLocation.LocationId; } }

    /// <summary>
    /// Casts the track to TrackBase to read its id, so the track must be one.
    /// </summary>
    long IPlayable.MediaId { get { return ((Zalsabex.Broker.Api.TrackBase)_track).TrackId; } }

    protected override TransportTrack Copy()
    {
        return (TransportTrack)MemberwiseClone();
    }

    internal TransportItem Item
    {
        get { return _item; }
    }

    internal void SetIsCurrent(bool iscurrent)
    {
        if (_iscurrent == iscurrent)
            return;
        Dirty();
        _iscurrent = iscurrent;
    }

    internal void Dirty()
    {
        if (IsDirty)
            return;
        IsDirty = true;
        WriteBarrier(false);
    }

    /// <summary>
    /// Clears play history as well as play-logging state; unlike ResetPlayState, it does not notify
    /// the item and returns nothing.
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
        _playGeneration++;
        OnChanged();
    }

    /// <summary>
    /// Like Reset, this changes only the track itself and doesn't call the item's
    /// NotifyTrackUpdated.
    /// </summary>
    public void RecordPlay(DateTime when, int secondsplayed)
    {
        WriteBarrier(false);
        _lastplayed = when;
        _secondsplayed = secondsplayed;
        OnChanged();
    }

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
    /// Leaves LastPlayed and SecondsPlayed as they were and returns whether a play had been logged
    /// before the reset; for example, it returns true once SetPlayLogged has run since the last
    /// reset.
    /// </summary>
    internal bool ResetPlayState()
    {
        WriteBarrier(false);
        var was = _playLogged;
        _playLogged = false;
        _lastFmScrobbled = false;
        _listenBrainzScrobbled = false;
        _playId = 0;
        _accountingSeconds = 0;
        _playGeneration++;
        _item?.NotifyTrackUpdated();
        OnChanged();
        return was;
    }

    internal void SetListenBrainzScrobbled()
    {
        WriteBarrier(false);
        _listenBrainzScrobbled = true;
        _item?.NotifyTrackUpdated();
        OnChanged();
    }

    internal bool PlayLogged { get { return _playLogged; } }

    internal bool LastFmScrobbled { get { return _lastFmScrobbled; } }

    internal bool ListenBrainzScrobbled { get { return _listenBrainzScrobbled; } }

    internal int PlayGeneration { get { return _playGeneration; } }

    internal long PlayId { get { return _playId; } }

    internal int AccountingSeconds { get { return _accountingSeconds; } }

    public event Action<Zalsabex.Broker.Api.TransportTrack> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// The current flag, play generation and length are left out; the item sets the current flag
    /// again when it is rebuilt.
    /// </summary>
    public TransportTrackRecord ToTransportTrackRecord()
    {
        return new TransportTrackRecord(_profileid, _trackid, _playlistitemid, _extradata, _lastplayed, _secondsplayed, _playLogged, _lastFmScrobbled, _listenBrainzScrobbled, _playId, _accountingSeconds);
    }

    public Sooid ProfileId { get { return _profileid; } }
    public TrackLite Track { get { return _track; } }
    public bool IsCurrent { get { return _iscurrent; } }
    int? IPlayableTrack.LengthSeconds { get { return _lengthseconds; } }

    TrackLite Zalsabex.Broker.Api.TransportTrack.Track { get { return _track; } }
    long? Zalsabex.Broker.Api.TransportTrack.PlaylistItemId { get { return _playlistitemid; } }
    bool Zalsabex.Broker.Api.TransportTrack.IsCurrent { get { return Read(self => self._iscurrent); } }
    DateTime? Zalsabex.Broker.Api.TransportTrack.LastPlayed { get { return Read(self => self._lastplayed); } }
    int Zalsabex.Broker.Api.TransportTrack.SecondsPlayed { get { return Read(self => self._secondsplayed); } }

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }
}
