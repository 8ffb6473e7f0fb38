/*
 * Keeps one profile's plays in memory, newest first, loaded lazily from the profile database and
 * kept in step as plays are recorded, updated and deleted. While the list is unloaded, the two
 * enumerators stream plays straight from the database. Other readers await EnsurePlaysLoaded,
 * which routes the load through a retry brake, and then read the cached list. Plays whose tracks
 * throw while being read are skipped and counted in a tally, and a load where more than half are
 * skipped is abandoned. LibraryPlay wraps one play, and only its track and seconds can change,
 * each raising its Changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music;

public class LibraryProfileHistory
{
    private readonly Guid _profileid;

    private readonly Library _library;

    /// <summary>
    /// Stays null until a full load or a rebuild succeeds. Once set it is sorted newest first, and
    /// both enumerators serve it instead of the database.
    /// </summary>
    private List<LibraryPlay>? _plays;

    /// <summary>
    /// The counter is static, so every history draws from one sequence and no two instances hand
    /// out the same token. A StateToken that differs from one read earlier means this history was
    /// notified or reloaded since then.
    /// </summary>
    private static long __tokengen;
    private long _statetoken;

    public QueryManager QueryManager => _querymanager;

    private readonly QueryManager _querymanager = new(false, false);

    private static readonly TimeSpan LoadRetryDelay = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Every call to EnsurePlaysLoaded goes through this brake. It is built with the 15-second
    /// delay and the monotonic clock.
    /// </summary>
    private readonly LoadRetryBrake _loadbrake = new(LoadRetryDelay,
        () => Zalsabex.Broker.Transport.Monotonic.Now);

    public LibraryProfileHistory(Library library, Guid profileid)
    {
        _library = library;
        _profileid = profileid;
        _statetoken = ++__tokengen;
    }

    /// <summary>
    /// A class rather than a struct, so the counts made inside TryGetPlaySkippingUnreadable reach
    /// the caller. Warned limits the per-play warning to one for each tally.
    /// </summary>
    private sealed class SkipTally
    {
        public int Skipped;
        public bool Warned;
    }

    /// <summary>
    /// Turns an exception from TryGetPlay into a false result and counts it. A plain false from
    /// TryGetPlay is returned as is and is not counted as skipped.
    /// </summary>
    private bool TryGetPlaySkippingUnreadable(Play play,
        out LibraryPlay libraryplay, SkipTally tally,
        Dictionary<long, TrackLite>? cache = null)
    {
        try
        {
            return _library.TryGetPlay(play, out libraryplay, cache);
        }
        catch (Exception ex)
        {
            libraryplay = null;
            tally.Skipped++;
            if (!tally.Warned)
            {
                tally.Warned = true;
                Base.Log.WriteWarning($"[library/history] skipping play {play.PlayId} for {_profileid}, its track will not read back: {ex.Message}");
            }
            return false;
        }
    }

    /// <summary>
    /// Before loading, this reads the database sorted by time and stops once the count passes 1000.
    /// The check runs after the yield, so up to 1001 plays come back.
    /// </summary>
    public IEnumerable<LibraryPlay> GetPlaysInDescendingDateOrderSync()
    {
        if (_plays is not null)
        {
            foreach (var libraryplay in _plays)
                yield return libraryplay;
            yield break;
        }

        var sw = System.Diagnostics.Stopwatch.StartNew();
        var count = 0;
        var tally = new SkipTally();
        try
        {
            foreach (var play in _library.ProfileDb.LoadPlays(_profileid)
                         .OrderByDescending(x => x.Time))
            {
                if (!play.Deleted && TryGetPlaySkippingUnreadable(play, out var libraryplay, tally))
                {
                    yield return libraryplay;
                    if (++count > 1000)
                    {
                        Base.Log.WriteWarning("[library/history] tried to GetPlaysInDescendingDateOrderSync for >1000 plays. Use the async variant.");
                        break;
                    }
                }
            }
        }
        finally
        {
            // Runs even when the caller stops enumerating early, so a partial read still reports
            // its skips.
            if (tally.Skipped > 0)
                Base.Log.WriteWarning($"[library/history] {tally.Skipped} plays for {_profileid} were skipped while enumerating, their tracks will not read back");
        }
    }

    /// <summary>
    /// Has no cap. It hands control back with Task.Yield after each 150 ms of work, and that check
    /// also runs for plays that failed to read.
    /// </summary>
    public async IAsyncEnumerable<LibraryPlay> GetPlaysInDescendingDateOrder()
    {
        if (_plays is not null)
        {
            foreach (var libraryplay in _plays)
                yield return libraryplay;
            yield break;
        }

        var yieldsw = System.Diagnostics.Stopwatch.StartNew();
        var tally = new SkipTally();
        try
        {
            foreach (var play in _library.ProfileDb.LoadPlays(_profileid)
                         .OrderByDescending(x => x.Time))
            {
                if (play.Deleted)
                    continue;

                if (TryGetPlaySkippingUnreadable(play, out var libraryplay, tally))
                    yield return libraryplay;

                if (yieldsw.ElapsedMilliseconds > 150)
                {
                    await Task.Yield();
                    yieldsw.Restart();
                }
            }
        }
        finally
        {
            if (tally.Skipped > 0)
                Base.Log.WriteWarning($"[library/history] {tally.Skipped} plays for {_profileid} were skipped while enumerating, their tracks will not read back");
        }
    }

    public async Task<IEnumerable<LibraryPlay>> GetAllPlaysInDescendingDateOrder()
    {
        await EnsurePlaysLoaded();
        return _plays!;
    }

    /// <summary>
    /// Callers must have awaited EnsurePlaysLoaded first. This never starts a load.
    /// </summary>
    public IEnumerable<LibraryPlay> GetAllPlaysInDescendingDateOrderSyncOrFail()
    {
        if (_plays is null)
            throw new InvalidOperationException("plays are not loaded, read the docs");
        return _plays;
    }

    public Task EnsurePlaysLoaded(Dictionary<long, TrackLite>? cache = null)
        => _loadbrake.Get(loaded: _plays is not null, start: () => EnsurePlaysLoadedInternal(cache));

    /// <summary>
    /// Abandons only when more than half of the counted plays failed. For example, 6 of 10 gives 12
    /// &gt; 10 and abandons, while 5 of 10 gives 10 &gt; 10 and does not. Zero skipped never
    /// abandons, even when count is zero.
    /// </summary>
    internal static bool ShouldAbandonLoad(int skipped, int count)
        => skipped > 0 && skipped * 2 > count;

    /// <summary>
    /// The second null check covers a load that finished while this one was waiting. The plays are
    /// collected in database order and sorted once at the end. The track cache is shared across
    /// every TryGetPlay call in this load.
    /// </summary>
    private async Task EnsurePlaysLoadedInternal(Dictionary<long, TrackLite>? cache = null)
    {
        if (_plays is not null)
            return;

        if (_profileid != Guid.Empty)
            Eldelin.Debug.WriteDebug("[history] loading history for " + _profileid.ToString());

        var sw = System.Diagnostics.Stopwatch.StartNew();

        Base.Log.WriteTrace("[history] Loading plays");

        var count = 0;
        var okcount = 0;
        var libcount = 0;
        var nonlibcount = 0;
        var tally = new SkipTally();
        cache = cache ?? new Dictionary<long, TrackLite>();
        var plays = new List<LibraryPlay>();

        var yieldsw = System.Diagnostics.Stopwatch.StartNew();
        foreach (var play in _library.ProfileDb.LoadPlays(_profileid))
        {
            if (play.Deleted)
                continue;

            if (TryGetPlaySkippingUnreadable(play, out var libraryplay, tally, cache))
            {
                plays.Add(libraryplay);
                // A play without a track is still kept in the list. It is just left out of the
                // track counts.
                if (libraryplay.Track is not null)
                {
                    okcount++;
                    if (libraryplay.Track is LibraryTrack)
                        libcount++;
                    else
                        nonlibcount++;
                }
            }

            // count covers only plays that are not deleted, so it is the same base that
            // ShouldAbandonLoad compares against.
            if (++count % 10000 == 0)
            {
                Base.Log.WriteTrace($"[history]    loaded {count} plays, {okcount} have tracks, {libcount} lib plays, {nonlibcount} non-lib plays");
            }
            if (yieldsw.ElapsedMilliseconds > 150)
            {
                await Task.Yield();
                yieldsw.Restart();
            }
        }
        var skipped = tally.Skipped;
        Base.Log.WriteTrace($"[history]    loaded {count} plays, {okcount} have tracks, {libcount} lib plays, {nonlibcount} non-lib plays, {skipped} skipped as unreadable");
        if (skipped > 0)
            Base.Log.WriteWarning($"[library/history] {skipped} of {count} plays for {_profileid} were skipped, their tracks will not read back");
        // The throw comes before _plays is assigned, so the list stays null and a later
        // EnsurePlaysLoaded can try again through the brake.
        if (ShouldAbandonLoad(skipped, count))
            throw new InvalidOperationException($"abandoning the history load for {_profileid}: {skipped} of {count} plays could not be read");
        plays.Sort((x, y) => y.Time.CompareTo(x.Time));
        _plays = plays;

        Eldelin.Debug.WriteTrace($"[history] history loaded in {sw.ElapsedMilliseconds}ms");

        _statetoken = ++__tokengen;
    }

    public Guid ProfileId
        => _profileid;

    /// <summary>
    /// Ignores deleted plays and plays of other profiles. The token still changes when the play
    /// cannot be read.
    /// </summary>
    internal void NotifyPlayRecorded(Play play)
    {
        if (play.Deleted)
            return;
        if (play.ProfileId != _profileid)
            return;

        if (TryGetPlaySkippingUnreadable(play, out var libraryplay, new SkipTally()))
        {
            // if play has never been loaded, we don't need to update it
            if (_plays is not null)
            {
                // Putting the play at index 0 keeps the list newest first only when the new play
                // is the latest one.
                _plays.Insert(0, libraryplay);
            }

            // notify query manager, which might end up re-enumerating the plays later
            if (_plays is not null)
                _querymanager.NotifyBeginUpdate(libraryplay);
        }

        _statetoken = ++__tokengen;
    }

    /// <summary>
    /// A play is matched on both its history play id and its broker id, and only its seconds are
    /// changed, in place.
    /// </summary>
    internal void NotifyPlayUpdated(Play play)
    {
        if (play.Deleted)
            return;
        if (play.ProfileId != _profileid)
            return;

        if (_plays is not null)
        {
            // if the play we updated has never been loaded into the plays list, we don't need to update it
            var libraryplay = _plays.FirstOrDefault(p => p.HistoryPlayId == play.PlayId && p.BrokerId == play.BrokerId);
            if (libraryplay is not null)
            {
                libraryplay.UpdateSeconds(play.Seconds);
                _querymanager.NotifyBeginUpdate(libraryplay);
            }
            else
            {
                Eldelin.Debug.WriteDebug($"[history] NotifyPlayUpdated: play not found in cache, playId={play.PlayId}");
            }
        }

        _statetoken = ++__tokengen;
    }

    /// <summary>
    /// Closes the batch that was opened by the NotifyBeginUpdate calls in the Notify methods.
    /// </summary>
    internal void EndMutation()
    {
        _querymanager.NotifyEndUpdates();
    }

    /// <summary>
    /// Rebuilds the whole list synchronously instead of removing single entries. Unlike a full
    /// load, it keeps whatever it reads, however many plays are skipped.
    /// </summary>
    internal void NotifyPlaysDeleted()
    {
        if (_plays is null)
            return;

        {
            // build a map of track id -> track, so we can re-use the same track objects
            var oldplays = _plays.Select(x => x.Track).Where(x => x is not null).ToDictionaryDupsOk(x => x!.TrackId);

            _plays = null;

            if (_profileid != Guid.Empty)
                Eldelin.Debug.WriteDebug("[history] re-loading history after delete for " + _profileid.ToString());

            var tally = new SkipTally();
            List<LibraryPlay> plays = new();
            foreach (var play in _library.ProfileDb.LoadPlays(_profileid))
            {
                // The old tracks, keyed by track id, serve as the lookup cache, so surviving plays
                // share the same track objects as before.
                if (!play.Deleted && TryGetPlaySkippingUnreadable(play, out var libraryplay, tally, oldplays))
                    plays.Add(libraryplay);
            }

            if (tally.Skipped > 0)
                Base.Log.WriteWarning($"[library/history] {tally.Skipped} plays for {_profileid} were skipped while rebuilding after a delete, their tracks will not read back; the result is published and will not be retried");

            plays.Sort((x, y) => y.Time.CompareTo(x.Time));

            _plays = plays;

            // Invalidate is called before NotifyEndUpdates, so the update the query manager ends
            // already marks the whole result stale.
            _querymanager.Invalidate();
            _querymanager.NotifyEndUpdates();

            _statetoken = ++__tokengen;
        }
    }

    public long StateToken => _statetoken;
}

public class LibraryPlay : Zalsabex.Concurrency.SharedObject<LibraryPlay, MediaThread>, Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase
{
    private readonly DateTime _time;
    private int _secondsplayed;
    private readonly long _playid;
    private readonly Guid _brokerid;
    private readonly Guid _profileid;
    private readonly bool? _isfromswim;
    private readonly bool? _isfrommix;
    private TrackLite? _track;

    public LibraryPlay(Guid brokerid, Guid profileid, long playid,
                       TrackLite? track,
                       DateTime time,
                       int secondsplayed,
                       bool? isfromswim, bool? isfrommix)
    {
        _brokerid = brokerid;
        _playid = playid;
        _track = track;
        _time = time;
        _secondsplayed = secondsplayed;
        _profileid = profileid;
        _isfromswim = isfromswim;
        _isfrommix = isfrommix;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the same track object.
    /// </summary>
    protected override LibraryPlay Copy()
    {
        return (LibraryPlay)MemberwiseClone();
    }

    /// <summary>
    /// A new TrackLink is created on every access.
    /// </summary>
    public TrackBase TrackBase => new TrackLink(_track);
    internal LibraryTrack? LibraryTrack => _track as LibraryTrack;

    internal Metadata.MetadataTrackLite? MetadataTrack => _track as Metadata.MetadataTrackLite;

    public Zalsabex.Broker.Api.Broker Broker => Zalsabex.Broker.Modules.Core.Api;

    public long HistoryPlayId => _playid;

    public Guid BrokerId => _brokerid;

    public Guid ProfileId => _profileid;

    public TrackLite? Track => _track;

    public int SecondsPlayed => _secondsplayed;

    public DateTime Time => _time;

    public bool? IsFromSwim => _isfromswim;

    public bool? IsFromMix => _isfrommix;

    /// <summary>
    /// The explicit interface members turn a null flag into false.
    /// </summary>
    bool HistoryPlay.IsFromSwim => IsFromSwim == true;

    bool HistoryPlay.IsFromMix => IsFromMix == true;

    /// <summary>
    /// The write barrier comes before the field is assigned, and OnChanged fires the Changed event
    /// after it.
    /// </summary>
    internal void UpdateTrack(TrackLite track)
    {
        WriteBarrier(false);
        Eldelin.Debug.WriteDebug("[history] updating libraryplay track from {0} to {1}", _track, track);
        _track = track;
        OnChanged();
    }

    internal void UpdateSeconds(int seconds)
    {
        WriteBarrier(false);
        _secondsplayed = seconds;
        OnChanged();
    }

    public override string ToString()
    {
        return String.Format("LibraryPlay[Time={0}, Track={1}]", Time, Track);
    }

    private void OnChanged()
    {
        WriteBarrier(false);
        FireEvent(ChangedEvent, h => h((HistoryPlay)this));
    }

    static Zalsabex.Concurrency.Event<Action<HistoryPlay>> ChangedEvent = new();

    public event Action<HistoryPlay> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
}
