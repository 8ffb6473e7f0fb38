/*
 * Wraps a ChannelRecord together with its ChannelMedia and changes the record's play-tracking
 * fields through methods that also mark the channel dirty. The record is held by reference, and
 * ToChannelRecord hands back that same instance, so whatever persists that record sees the
 * setters' changes. IsDirty stays true until ClearDirty is called. The play generation and the two
 * submitting flags live only on this object and are not part of the record's binary form.
 */
using ChannelMedia = Eldelin.Broker.ChannelMedia;

namespace Zalsabex.Broker.Transport;

public class TransportChannel
{
    readonly ChannelRecord _rec;
    readonly ChannelMedia _channel;
    bool _dirty;
    /// <summary>
    /// Goes up by one on each ResetPlayState, so a generation read before a reset no longer equals
    /// the value after it.
    /// </summary>
    int _playGeneration;
    bool _lastFmSubmitting;
    bool _listenBrainzSubmitting;

    public TransportChannel(ChannelRecord rec, ChannelMedia channel)
    {
        _rec = rec;
        _channel = channel;
    }

    public ChannelRecord ToChannelRecord()
    {
        return _rec;
    }

    public Sooid ProfileId { get { return _rec.ProfileId; } }
    public ChannelMedia Channel { get { return _channel; } }
    public string NowPlayingSubtitle { get { return _rec.NowPlayingSubtitle; } }
    public bool PlayLogged { get { return _rec.PlayLogged; } }
    public long PlayId { get { return _rec.PlayId; } }
    public bool LastFmScrobbled { get { return _rec.LastFmScrobbled; } }
    public bool ListenBrainzScrobbled { get { return _rec.ListenBrainzScrobbled; } }
    public int AccountingSeconds { get { return _rec.AccountingSeconds; } }

    public bool IsDirty { get { return _dirty; } }

    public int PlayGeneration { get { return _playGeneration; } }

    public bool LastFmSubmitting { get { return _lastFmSubmitting; } }

    public bool ListenBrainzSubmitting { get { return _listenBrainzSubmitting; } }

    public void SetLastFmSubmitting(bool submitting)
    {
        _lastFmSubmitting = submitting;
    }

    public void SetListenBrainzSubmitting(bool submitting)
    {
        _listenBrainzSubmitting = submitting;
    }

    public void SetPlayLogged(long playId, string subtitle)
    {
        _rec.PlayLogged = true;
        _rec.PlayId = playId;
        _rec.NowPlayingSubtitle = subtitle;
        _dirty = true;
    }

    public void SetNowPlayingSubtitle(string subtitle)
    {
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
    /// Returns every saved play field to its empty value and also clears both submitting flags, so
    /// flags set before the reset read false after it.
    /// </summary>
    public void ResetPlayState()
    {
        _rec.NowPlayingSubtitle = null;
        _rec.PlayLogged = false;
        _rec.PlayId = 0;
        _rec.LastFmScrobbled = false;
        _rec.ListenBrainzScrobbled = false;
        _rec.AccountingSeconds = 0;
        _playGeneration++;
        _lastFmSubmitting = false;
        _listenBrainzSubmitting = false;
        _dirty = true;
    }

    public void ClearDirty()
    {
        _dirty = false;
    }
}
