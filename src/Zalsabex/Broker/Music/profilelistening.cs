/*
 * Computes a profile's listening time over a window that starts on the Monday three weeks before
 * the current week and ends with today. The totals are bucketed per day and per four weeks, in
 * minutes. `Compute` runs from the constructor, `AddReference` and `EndMutation`. It skips work
 * when the history state token is unchanged or when no references are held, and otherwise raises
 * `Changed`. `GetDetails` scans the same newest-first history for a sub-range of days. It builds
 * performer, album and genre histograms and posts the result to the client context. Owners are
 * reference-counted through `ConnectionScopedRefs`.
 */
namespace Zalsabex.Broker.Music
{
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using A = Zalsabex.Broker.Api;

using System;
using System.Collections.Generic;
using System.Linq;

using DT = System.DateTime;
using DO = System.DayOfWeek;
using TS = System.TimeSpan;

public class ProfileListening : SharedObject<ProfileListening, MediaThread>, A.ProfileListening, IConnectionScopedShared
{
	static Event<System.Action<A.ProfileListening>> ChangedEvent = new Event<System.Action<A.ProfileListening>>();

	readonly    Library                         _library;
	readonly    A.Profile                       _profile;

	readonly    SharedList<int, MediaThread>    _dailyplaytimeminutes   = new SharedList<int, MediaThread>();
	readonly    SharedList<int, MediaThread>    _weeklyplaytimeminutes  = new SharedList<int, MediaThread>();
	readonly    LibraryProfileHistory           _history;
	readonly    SharedList<DT , MediaThread>    _dates                  = new SharedList<DT, MediaThread>();

	System.Nullable<long>                       _last_statetoken;
	/// <summary>
	/// Offset between the caller's `now` and UTC, added to each play time so plays compare against
	/// `_today` on the same clock.
	/// </summary>
	readonly    TS                              _timeadj;
	DT                                          _today;

	readonly    ConnectionScopedRefs<MediaThread>    _refs;
	int         _totalplaytimeminutes;
	int         _maxdailyplaytimeminutes;
	int         _maxweeklyplaytimeminutes;

	/// <summary>
	/// The debug switch shrinks "today" to the five minutes after construction.
	/// </summary>
	bool        _debug = CommandLine.Get("debugprofilelistening") != null;

	public ProfileListening(Library library, LibraryProfileHistory history, A.Profile profile, DT now, object owner)
	{
		_library                        = library;
		_history                        = history;
		_profile                        = profile;
		_today                          = _debug ? DT.Now : DayStart(now);
		_timeadj                        = now - DT.UtcNow;
		_refs                           = new ConnectionScopedRefs<MediaThread>(Post, () => "ProfileListening");
		_refs.Retain(owner);
		Compute();
	}

	/// <summary>
	/// Drops the time of day.
	/// </summary>
	DT	DayStart(DT dt)
	{
		return new DT(dt.Year,dt.Month,dt.Day);
	}

	/// <summary>
	/// Day indices count from the window's first day and run from 0 to `entirenumdays`. Example:
	/// today is Wednesday, so basedow = (3+6)%7+1 = 3 and entirenumdays = 24. Index 0 is the Monday
	/// 23 days before today.
	/// </summary>
	public void GetDetails(int firstdayidx, int lastdayidx,
		Base.ResultCallback<A.ProfileListeningDetails> cb_result)
	{
		Post(clientcx =>
		{
			DT todaystart								= _today + TS.FromDays(1);
			int basedow		                            = (((int)_today.DayOfWeek)+6)%7+1;

			int entirenumdays                           = 21+basedow;
			DT groupweekfirstday                        = todaystart - TS.FromDays(entirenumdays-firstdayidx);
			// The upper bound is the start of the `lastdayidx` day, so indices 5..6 cover exactly
			// day 5; that span of 1 is labelled `"dayof"`.
			DT groupweeklastday                         = groupweekfirstday + TS.FromDays(lastdayidx-firstdayidx);

			if(lastdayidx > entirenumdays)
				lastdayidx = entirenumdays;

			string type;
			if(firstdayidx == 0 && lastdayidx == entirenumdays) type = "since";
			else if(lastdayidx - firstdayidx == 1)				type = "dayof";
			else												type = "weekof";

			var performers	    = new Dictionary<A.PerformerLite, int>();
			var albums			= new Dictionary<A.AlbumLite, int>();
			var genres			= new Dictionary<string, int>();

			foreach(LibraryPlay prev in _history.GetAllPlaysInDescendingDateOrderSyncOrFail())
			{
				// Plays come newest first, so the first one too old ends the scan. A play without
				// a track is skipped.
				if(prev.Track == null) continue;
				if(prev.Time + _timeadj       < groupweekfirstday) break;
				if(prev.Time + _timeadj        > groupweeklastday) continue;

				// Prefers the library's copy of the album and falls back to the track's own album.
				A.AlbumLite trackalbum  = _library.GetAlbumById(prev.Track.Album.AlbumId, shallow: true) ?? prev.Track.Album;

				var libraryalbum        = trackalbum as LibraryAlbum;
				// A library album without references contributes nothing to any histogram;
				// non-library albums always count.
				if(libraryalbum == null || libraryalbum.HasReferences)
				{
					Inc(albums, trackalbum, prev.SecondsPlayed);

                    // The `"Pop/Rock"` genre itself is not counted. Other genres count only if
                    // they are top-level or direct children of `"Pop/Rock"`.
                    LibraryGenre popgenre = _library.GetGenre("Pop/Rock");

                    foreach (var gnm in trackalbum.Genres)
					{
						var g = _library.GetGenre(gnm);

						if(g != popgenre)
						{
                            if (g.Parent == null || g.Parent == popgenre)
                            {
                                Inc(genres, gnm, prev.SecondsPlayed);
                            }
                        }
					}

					// A set, so a performer found both in the album's main performers and in the
					// track credits is counted once per play under its equality.
					var tarpers			= new HashSet<A.PerformerLite>();
					foreach(var perf in trackalbum.MainPerformers) 
                        tarpers.Add(_library.GetPerformerById(perf.PerformerId, shallow: true) ?? perf);
					
                    // For classical albums, ensemble credits count as well as main performers.
                    bool isclassical    = trackalbum.Genres.Any(x => x == "Classical");

                    foreach (var c in prev.Track.Credits)
					{
						if(c.Type == A.CreditType.MainPerformer || (isclassical && (
                               c.Type == A.CreditType.Ensemble 
                            || c.Type == A.CreditType.Ensemble)))
						{
							tarpers.Add(_library.GetPerformerById(c.Performer.PerformerId, shallow: true) ?? c.Performer);
						}
					}

					foreach(var perf in tarpers)
					{
						// Name-only performers never appear in the histogram.
						if(!perf.IsNameOnly)
							Inc(performers, perf, prev.SecondsPlayed);
					}
				}
			}

			var b                   = new A.GetGenreParameters();
            // A genre whose name has no match in this list yields a histogram item with a null
            // genre.
            var genrelibgenres      = LibraryGenreUtils.ComputeBrowserGenreList(_library, b, genres.Select(x => _library.GetGenre(x.Key)), 
				g => new LibraryBrowserGenre(_library, b, g));

			var genrehis            = new List<A.HistogramItem<A.BrowserGenre>>();

			foreach(var g in genres.OrderByDescending(x => x.Value))
				genrehis.Add(new A.HistogramItem<A.BrowserGenre>(genrelibgenres.Where(x => x.Name == g.Key).FirstOrDefault(), g.Value/60));

			var ret = new A.ProfileListeningDetails()
			{
				FirstDay                    = groupweekfirstday,
				LastDay                     = groupweeklastday,
				TimeSpanType			    = type,
				TopPerformers			    = performers.OrderByDescending(x => x.Value)                .Select(x => new A.HistogramItem<A.PerformerLite>(x.Key, x.Value/60))       .Take(50).ToDataList(),
				MaxPerformerPlayTimeMinutes	= performers.Count == 0 ? 0 : performers.Values.Max() / 60,
				TopAlbums				    = albums.OrderByDescending(x => x.Value)                    .Select(x => new A.HistogramItem<A.AlbumLite>(x.Key, x.Value/60))           .Take(50).ToDataList(),
				MaxAlbumPlayTimeMinutes		= albums.Count == 0 ? 0 : albums.Values.Max() / 60,
				Genres					    = genrehis.ToDataList(),
			};

			clientcx.Post(() => cb_result(ret));
		});
	}

	/// <summary>
	/// `_last_statetoken` starts null and maps to -1, so the first call with a reference always
	/// computes.
	/// </summary>
	void Compute()
    {	
		if((_last_statetoken ?? -1) == _history.StateToken || _refs.Total == 0)
			return;

		WriteBarrier();

		// Window end is the start of tomorrow, or five minutes past `_today` in debug mode.
		DT todaystart					= _today + (_debug ? TS.FromMinutes(5) : TS.FromDays(1));
		int basedow		     			= (((int)_today.DayOfWeek)+6)%7+1;
		int numdays						= 21+basedow;

		DT oldestday      				= todaystart - TS.FromDays(numdays);

		var daysecondsplayed 			= new int[numdays];
		var weeksecondsplayed 			= new int[4];
		int totalsecondsplayed 			= 0;
		_dates.Clear();
		// One date per day, oldest first, matching the indices in `daysecondsplayed`.
		for(int i = 0; i < numdays; i++)	_dates.Add(oldestday + TS.FromDays(i));

		Log.WriteTrace("computing profile stats");
		if(_debug) Log.WriteDebug($"Profile listening dayend: {todaystart}");

		foreach(LibraryPlay prev in _history.GetAllPlaysInDescendingDateOrderSyncOrFail())
		{
			DT t        = prev.Time + _timeadj;

			if(_debug)  Log.WriteDebug($"Got play time for track history: {t}");
			// Descending order lets the lower bound stop the loop; plays past the upper bound are
			// skipped.
			if(t        < oldestday) break;
			if(t        > todaystart) continue;

			// Whole days between the play's day and the window start. Example: window starts on a
			// Monday and the play is on Wednesday of the current week, so idx = 23 and the week
			// bucket is 23/7 = 3.
			int idx     = (int) Math.Round((DayStart(t) - oldestday).TotalDays);

            daysecondsplayed    [idx    ] += prev.SecondsPlayed;
            weeksecondsplayed   [idx / 7] += prev.SecondsPlayed;
			totalsecondsplayed  += prev.SecondsPlayed;
		}

		_dailyplaytimeminutes.Replace(daysecondsplayed  .Select(x => x / 60));
		_weeklyplaytimeminutes.Replace(weeksecondsplayed.Select(x => x / 60));
		_totalplaytimeminutes       = totalsecondsplayed  / 60;
		// Both arrays are never empty (at least 22 days and 4 weeks), so `Max` always has input.
		_maxweeklyplaytimeminutes   = weeksecondsplayed.Max() / 60;
		_maxdailyplaytimeminutes    = daysecondsplayed .Max() / 60;

		Log.WriteTrace("done computing profile stats");

		OnChanged();

		// The token is stored only after listeners were notified, so a repeat call with no history
		// change returns early.
		_last_statetoken    = _history.StateToken;
	}
	
	public void EndMutation()
	{
		Compute();
	}

    public bool IsCurrent(DT dt)
    {
        // True when `dt` falls on the same calendar day as `_today`; in debug mode, when `dt` is
        // before the five-minute window ends.
        return _debug ? dt < _today + TS.FromMinutes(5) : _today.Equals(DayStart(dt));
    }

    public A.DataList<int> DailyPlayTimeMinutes 		=> this._dailyplaytimeminutes;
	public A.DataList<DT > Dates 						=> this._dates;
	public A.DataList<int> WeeklyPlayTimeMinutes 		=> this._weeklyplaytimeminutes;
	/// <summary>
	/// Scalar totals are read through `Read`, while the lists are exposed as the shared lists
	/// themselves.
	/// </summary>
	public int TotalPlayTimeMinutes				        => Read(self => self._totalplaytimeminutes);
	public int MaxDailyPlayTimeMinutes		            => Read(self => self._maxdailyplaytimeminutes);
	public int MaxWeeklyPlayTimeMinutes		            => Read(self => self._maxweeklyplaytimeminutes);

    public void AddReference(object owner)
    {
        _refs.Retain(owner);

        Compute();
    }

	public void	Discard()
    {
        this._refs.ReleaseForCurrentOwner();
    }

    public void ReleaseAllForOwner(object owner)
    {
        this._refs.ReleaseAllForOwner(owner);
    }

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }
    
    public event System.Action<A.ProfileListening> Changed
    {
        add     { AddHandler(ChangedEvent, value); }
        remove  { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// A missing key starts from 0, so the first call stores `amount`.
    /// </summary>
    static internal void Inc<T>(Dictionary<T, int> dict, T item, int amount)
    {
        dict.TryGetValue(item, out var a);
        dict[item] = a + amount;
    }
}
}
