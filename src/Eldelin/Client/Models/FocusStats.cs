/*
 * Turns library statistics fetched from the broker into sorted histogram lists for focus views.
 * FocusStatsUtils filters genre histogram items and orders them by localized name, priority and
 * count. AllFocusStats<T> counts Load and Unload calls and starts an asynchronous _Query on the
 * first Load or on a forced reload. It keeps only the newest result as Stats and calls the
 * subclass _Compute whenever Stats is replaced or raises Changed. Three lazily created singletons
 * query work, track or album information for the current profile and expose bucketed counts plus a
 * peak count of at least 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;

using Zalsabex.Broker.Api;
using Eldelin.Client.Models;


namespace Eldelin.Client.Models
{
	public static class FocusStatsUtils
	{
		/// <summary>
		/// True when some item with a positive count has a parent whose name equals genre; a null
		/// list gives false.
		/// </summary>
		public static bool HasSubgenres(IList<HistogramItem<GenreLite>> AllGenres, string genre)
		{
			if (AllGenres == null)
				return false;
			return AllGenres.Where(g => g.Count > 0 && g.Value.Parent != null && g.Value.Parent.Name == genre).Any();
		}


		/// <summary>
		/// Uses the same filter as HasSubgenres, then sorts the new list from ToList with the
		/// comparer for sortmethod, so the input list keeps its order; a null input yields an empty
		/// list.
		/// </summary>
		public static IList<HistogramItem<GenreLite>> GetSubgenres(IList<HistogramItem<GenreLite>> AllGenres, string genre, string sortmethod)
		{
			if (AllGenres == null)
				return new List<HistogramItem<GenreLite>>();
			var result = AllGenres.Where(g => g.Count > 0 && g.Value.Parent != null && g.Value.Parent.Name == genre).ToList();
			var itemSort = GetGenreLiteItemComparer(sortmethod);
			result.Sort(itemSort);
			return result;
		}


		/// <summary>
		/// Top-level genres are items with no parent; unlike the subgenre filter, items with a
		/// count of zero are kept.
		/// </summary>
		public static IList<HistogramItem<GenreLite>> GetGenres(IList<HistogramItem<GenreLite>> AllGenres, string sortmethod)
		{
			if (AllGenres == null)
				return new List<HistogramItem<GenreLite>>();
			var result = AllGenres.Where(x => x.Value.Parent == null).ToList();
			var itemSort = GetGenreLiteItemComparer(sortmethod);
			result.Sort(itemSort);
			return result;
		}


		public static Comparer<HistogramItem<GenreLite>> GetGenreLiteItemComparer(string sortmethod)
		{
			// May be null when no current language is set; it is passed as is to the string
			// comparer and to the genre lookup.
			var lang = RootBase.Instance.Languages.CurrentLanguage?.Tag;
			var localDict = LocalizationDict.Instance;
			var stringCompare = Utils.GetLocalizedStringComparer(lang);

			// Default genres are compared by their name from the localization dictionary for the
			// current language, all others by their raw name.
			var itemLocalNameCompare = Comparer<HistogramItem<GenreLite>>.Create((a, b) =>
			{
				var aName = a.Value.IsDefaultGenre ? localDict.LookupLocalizedGenre(lang, a.Value.Name) : a.Value.Name;
				var bName = b.Value.IsDefaultGenre ? localDict.LookupLocalizedGenre(lang, b.Value.Name) : b.Value.Name;
				return stringCompare.Compare(aName, bName);
			});

			return Comparer<HistogramItem<GenreLite>>.Create((a, b) =>
			{
				// Alphabetical sorts by localized name, and on equal names the larger count comes
				// first, e.g. counts 5 and 3 give 3 - 5 = -2, placing the 5 ahead.
				if (sortmethod == "alphabetical")
				{
					var result = itemLocalNameCompare.Compare(a, b);
					if (result == 0)
						return b.Count - a.Count;
					else
						return result;
				}

				// Any other sortmethod, including null, puts priority items ahead of all others,
				// then sorts by descending count, then by localized name.
				if (a.IsPriority != b.IsPriority)
				{
					if (!a.IsPriority)
						return 1;
					else
						return -1;
				}

				var popComp = b.Count - a.Count;
				if (popComp == 0)
					return itemLocalNameCompare.Compare(a, b);
				else
					return popComp;
			});
		}
	}


	public abstract class AllFocusStats<T> where T : IDisposable, IChanged<T>
	{
		/// <summary>
		/// Set by Dispose so that late query callbacks drop their result; Unload clears it again
		/// when the count reaches zero.
		/// </summary>
		bool _disposed;
		/// <summary>
		/// Number of Load calls not yet matched by Unload; a query starts only when it reaches 1 or
		/// when a reload is forced.
		/// </summary>
		int _needsload;

		/// <summary>
		/// Incremented per query and on the final Unload; a callback whose captured number no
		/// longer matches is stale and disposes its result.
		/// </summary>
		int _queryseq;

		protected RootBase _root;

		public T Stats { get; private set; }


		public AllFocusStats(RootBase root)
		{
			_root = root;
			// A change to the show-hidden setting forces a reload while any Load is outstanding;
			// during construction the count is 0, so nothing is queried.
			root.ShowHiddenChanged += ev_show_hidden_changed;
			Init();
		}


		void ev_show_hidden_changed()
		{
			Init();
		}


		void Init()
		{
			if (_needsload > 0)
			{
				Load(true);
			}
		}


		protected abstract void _Query(ResultCallback<T> cb);
		protected abstract void _Compute();


		/// <summary>
		/// True while at least one Load is outstanding, even before the query has delivered Stats.
		/// </summary>
		public bool IsLoaded
		{
			get { return _needsload != 0; }
		}


		/// <summary>
		/// Only the first caller starts a query; later calls only add to the count.
		/// </summary>
		public void Load()
		{
			_needsload++;
			Load(false);
			RootBase.Instance.NotifyChanged(this);
		}


		void Load(bool force)
		{
			if (!(force || _needsload == 1))
				return;

			// Example: two forced reloads in a row capture 1 and 2; when the first answer arrives
			// _queryseq is 2, so that answer is disposed unused.
			var queryseq = ++_queryseq;
			_Query(res =>
			{
				if (_queryseq != queryseq)
				{
					if (res.IsSuccess)
					{
						((IDisposable) res.Value).Dispose();
					}
					return;
				}

				if (_disposed)
				{
					if (res.IsSuccess)
					{
						((IDisposable) res.Value).Dispose();
					}
					return;
				}

				// On error the loader disposes itself, which sets _disposed, so results of later
				// queries are discarded until Unload brings the count back to zero.
				if (!res.IsSuccess)
				{
					Debug.WriteError("allstatsfocus returned error: {0}", res.Status);
					Dispose();
					return;
				}

				// The previous Stats is disposed before the new one is stored and computed;
				// subscribing to Changed makes later changes in the result recompute the lists.
				CleanStats();
				if (res.IsSuccess)
				{
					Stats = res.Value;
					_ComputeStats();
					Stats.Changed += ev_changed;
					if (Loaded != null) Loaded();
				}
			});
		}


		/// <summary>
		/// When the last user unloads, bumping _queryseq makes any answer still in flight stale,
		/// Stats is disposed, and _disposed is cleared so a later Load can store results again.
		/// </summary>
		public void Unload()
		{
			_needsload--;
			if (_needsload == 0)
			{
				++_queryseq;
				Dispose();
				_disposed = false;
			}
			RootBase.Instance.NotifyChanged(this);
		}


		/// <summary>
		/// Releases Stats without changing the load count.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			CleanStats();
		}


		void CleanStats()
		{
			if (Stats != null)
			{
				Stats.Dispose();
				Stats = default(T);
			}
		}


		public event Action Loaded;


		void ev_changed(T qi)
		{
			_ComputeStats();
		}


		/// <summary>
		/// Does nothing while no Stats is present; otherwise the subclass rebuilds its lists before
		/// a new sequence number is taken and observers are notified.
		/// </summary>
		void _ComputeStats()
		{
			if (Stats == null)
				return;

			_Compute();

			_changeseq = ++__changeseq;
			RootBase.Instance.NotifyChanged(this);
			if (Changed != null)
				Changed();
		}


		public event Action Changed;
		/// <summary>
		/// Static in a generic class, so there is one counter for each T, shared by every instance
		/// of that closed type; Seq rises on every recompute.
		/// </summary>
		static int __changeseq;
		int _changeseq;
		public long Seq { get { return _changeseq; } }
		/// <summary>
		/// Forces a fresh query only while loaded; the current Stats stays in place until the new
		/// result arrives.
		/// </summary>
		public void Refresh()
		{
			if (_needsload > 0)
			{
				Load(true);
			}
		}
	}


	public class AllWorkFocusStats : AllFocusStats<WorkQueryInfo>
	{
		/// <summary>
		/// Created on first access of Instance and bound to RootBase.Instance.
		/// </summary>
		static AllWorkFocusStats __instance;
		public static AllWorkFocusStats Instance
		{
			get
			{
				if (__instance == null)
					__instance = new AllWorkFocusStats(RootBase.Instance);
				return __instance;
			}
		}

		private AllWorkFocusStats(RootBase root) : base(root)
		{
		}



		/// <summary>
		/// Asks for work statistics of the current profile, using the localization language
		/// preferences and the current UI language tag.
		/// </summary>
		protected override void _Query(ResultCallback<WorkQueryInfo> cb)
		{
			_root.Broker.Library.GetWorkQueryInfo(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				new WorkQueryCriteria { LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
				                        UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag },
				cb);
		}

		/// <summary>
		/// Replaced by a new list on each _Compute, so callers should read Periods again after
		/// Changed rather than keep an old reference.
		/// </summary>
		List<HistogramItem> _periods = new List<HistogramItem>();
		int _peak_period_count;

		protected override void _Compute()
		{
			_periods.Clear();
			// The peak starts at 1 and is taken over the library count of every period before
			// filtering, so it is never 0 and can exceed the count of any item still shown.
			_peak_period_count = 1;
			var idx = 0;
			foreach (var ri in Stats.Periods)
			{
				_periods.Add(new HistogramItem
				{
					Value = ri.Value,
					LibraryCount = ri.Count,
					IsPriority = ri.IsPriority,
				});
				_peak_period_count = Math.Max(_peak_period_count, ri.Count);
			}

			// Filtering out the empty items by default isn't the most
			// flexible choice, since we then can't show the priority tags
			// when we're displaying the whole library. But given that this
			// is an only slightly presentable hack to allow the rest of the
			// app to basically function, leaning of brevity.
			_periods = _periods
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => hi.Value)
				.ToList();

			// Index is set to the position after filtering and sorting, so the item with the
			// largest focus count gets 0.
			idx = 0;
			foreach(var hist in _periods)
			{
				hist.Index = idx++;
			}
		}



		public int PeakPeriodCount
		{
			get { return _peak_period_count; }
		}


		public List<HistogramItem> Periods
		{
			get { return _periods; }
		}
	}


	public class AllTrackFocusStats : AllFocusStats<TrackQueryInfo>
	{
		static AllTrackFocusStats __instance;
		public static AllTrackFocusStats Instance
		{
			get
			{
				if (__instance == null)
					__instance = new AllTrackFocusStats(RootBase.Instance);
				return __instance;
			}
		}


		private AllTrackFocusStats(RootBase root) : base(root)
		{
		}


		/// <summary>
		/// Passes the show-hidden setting as IncludeHidden, so the forced reload on
		/// ShowHiddenChanged changes this result.
		/// </summary>
		protected override void _Query(ResultCallback<TrackQueryInfo> cb)
		{
			_root.Broker.Library.GetTrackQueryInfo(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				new TrackQueryCriteria { IncludeHidden = RootBase.Instance.ShowHidden },
				cb);
		}


		/// <summary>
		/// The loudness and year lists are cleared and refilled in place, while the genre list is
		/// replaced by a new list on each compute.
		/// </summary>
		List<HistogramItem> _loudnessranges = new List<HistogramItem>();
		List<HistogramItem> _years = new List<HistogramItem>();
		List<HistogramItem> _genres = new List<HistogramItem>();
		int _peak_loudnessrange_count;
		int _peak_year_count;
		int _peak_genre_count;

		protected override void _Compute()
		{
			_loudnessranges.Clear();
			// There are always 20 loudness buckets, valued 0 to 19, whether or not any data
			// exists.
			for (var i = 0; i <= 19; i++)
			{
				_loudnessranges.Add(new HistogramItem
				                    {
										Value = i,
				                    });
			}
			if (Stats.LoudnessRange.Count == 0)
			{
				_peak_loudnessrange_count = 1;
			}
			else
			{
				_peak_loudnessrange_count = 1;
				foreach (var lr in Stats.LoudnessRange)
				{
					_peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, lr.Count);
					// The bucket index is the floored value clamped to 0..19, e.g. 7.6 goes to 7,
					// 25 to 19 and -3 to 0; the count is assigned, not added, so when two values
					// share a bucket the last one wins.
					_loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(lr.Value)))]
						.LibraryCount = lr.Count;
				}
			}


			var minyear = Int32.MaxValue;
			var maxyear = Int32.MinValue;
			if (Stats.Years.Count == 0)
			{
				_years.Clear();
				minyear = -1;
				maxyear = -1;
				_peak_year_count = 1;
			}
			else
			{
				_peak_year_count = 1;
				foreach (var y in Stats.Years)
				{
					_peak_year_count = Math.Max(_peak_year_count, y.Count);
					// The running range is clamped to 1901 through next year, e.g. data from 1850
					// and 2090 gives minyear 1901 and maxyear the current year plus 1.
					minyear = Math.Max(1901, Math.Min(minyear, y.Value));
					maxyear = Math.Min(DateTime.Now.Year + 1, Math.Max(maxyear, y.Value));
				}
				// A span of one year or less, which includes data lying only beyond next year,
				// leaves Years empty.
				if (minyear == Int32.MaxValue || maxyear == Int32.MinValue || maxyear - minyear <= 1)
				{
					_years.Clear();
					_peak_year_count = 1;
				}
				else
				{
					_years.Clear();
					// Example: data from 1995 to 2010 spans 15 years, so minyear becomes 1980 and
					// 31 buckets run from 1980 to 2010.
					if (maxyear - minyear < 30)
					{
						// lets guarantee a minimum of three decades, because they like this year business
						minyear = maxyear - 30;
					}
					for (var i = minyear; i <= maxyear; i++)
					{
						_years.Add(new HistogramItem { Value = i });
					}
					foreach (var y in Stats.Years)
					{
						// Only years inside the clamped range are counted, at their offset from
						// minyear; as with loudness, a repeated year overwrites the earlier count.
						if (y.Value >= 1901 && y.Value <= DateTime.Now.Year + 1)
							_years[y.Value - minyear].LibraryCount = y.Count;
					}
				}
			}


			_genres.Clear();
			_peak_genre_count = 1;
			// Follows the same pattern as the periods of AllWorkFocusStats: the peak is taken over
			// all top-level genres, then items without a focus count are dropped and the rest
			// sorted by focus count, priority and genre name, which needs each Value to be a
			// GenreLite.
			foreach (var g in Stats.ToplevelGenres)
			{
				_genres.Add(new HistogramItem
				{
					Value = g.Value,
					LibraryCount = g.Count,
					IsPriority = g.IsPriority,
				});
				_peak_genre_count = Math.Max(_peak_genre_count, g.Count);
			}

			// Filtering out the empty items by default isn't the most
			// flexible choice, since we then can't show the priority tags
			// when we're displaying the whole library. But given that this
			// is an only slightly presentable hack to allow the rest of the
			// app to basically function, leaning of brevity.
			_genres = _genres
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => ((GenreLite)hi.Value).Name)
				.ToList();

			// Index follows the sorted position.
			var idx = 0;
			foreach(var hist in _genres)
			{
				hist.Index = idx++;
			}
		}



		public int PeakLoudnessRangeCount
		{
			get { return _peak_loudnessrange_count; }
		}

		public List<HistogramItem> LoudnessRanges
		{
			get { return _loudnessranges; }
		}


		public int PeakYearCount
		{
			get { return _peak_year_count; }
		}

		public List<HistogramItem> Years
		{
			get { return _years; }
		}


		public int PeakGenreCount
		{
			get { return _peak_genre_count; }
		}

		public List<HistogramItem> Genres
		{
			get { return _genres; }
		}
	}



	public class AllAlbumFocusStats : AllFocusStats<AlbumQueryInfo>
	{
		static AllAlbumFocusStats __instance;
		public static AllAlbumFocusStats Instance
		{
			get
			{
				if (__instance == null)
					__instance = new AllAlbumFocusStats(RootBase.Instance);
				return __instance;
			}
		}


		private AllAlbumFocusStats(RootBase root) : base(root)
		{
		}


		/// <summary>
		/// Passes the show-hidden setting and the language preferences, but no UI language, unlike
		/// the work query.
		/// </summary>
		protected override void _Query(ResultCallback<AlbumQueryInfo> cb)
		{
			_root.Broker.Library.GetAlbumQueryInfo(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				new AlbumQueryCriteria { IncludeHidden = RootBase.Instance.ShowHidden, LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences},
				cb);
		}


		List<HistogramItem> _loudnessranges = new List<HistogramItem>();
		List<HistogramItem> _years = new List<HistogramItem>();
		List<HistogramItem> _genres = new List<HistogramItem>();
		int _peak_loudnessrange_count;
		int _peak_year_count;
		int _peak_genre_count;

		/// <summary>
		/// Same bucketing as AllTrackFocusStats._Compute: 20 clamped loudness buckets, a year range
		/// held to 1901 through next year and widened to at least 30 years, and a filtered, sorted
		/// genre list.
		/// </summary>
		protected override void _Compute()
		{
			_loudnessranges.Clear();
			for (var i = 0; i <= 19; i++)
			{
				_loudnessranges.Add(new HistogramItem
				                    {
										Value = i,
				                    });
			}
			if (Stats.LoudnessRange.Count == 0)
			{
				_peak_loudnessrange_count = 1;
			}
			else
			{
				_peak_loudnessrange_count = 1;
				foreach (var lr in Stats.LoudnessRange)
				{
					_peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, lr.Count);
					_loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(lr.Value)))]
						.LibraryCount = lr.Count;
				}
			}


			var minyear = Int32.MaxValue;
			var maxyear = Int32.MinValue;
			if (Stats.Years.Count == 0)
			{
				_years.Clear();
				minyear = -1;
				maxyear = -1;
				_peak_year_count = 1;
			}
			else
			{
				_peak_year_count = 1;
				foreach (var y in Stats.Years)
				{
					_peak_year_count = Math.Max(_peak_year_count, y.Count);
					minyear = Math.Max(1901, Math.Min(minyear, y.Value));
					maxyear = Math.Min(DateTime.Now.Year + 1, Math.Max(maxyear, y.Value));
				}
				if (minyear == Int32.MaxValue || maxyear == Int32.MinValue || maxyear - minyear <= 1)
				{
					_years.Clear();
					_peak_year_count = 1;
				}
				else
				{
					_years.Clear();
					if (maxyear - minyear < 30)
					{
						// lets guarantee a minimum of three decades, because they like this year business
						minyear = maxyear - 30;
					}
					for (var i = minyear; i <= maxyear; i++)
					{
						_years.Add(new HistogramItem { Value = i });
					}
					foreach (var y in Stats.Years)
					{
						if (y.Value >= 1901 && y.Value <= DateTime.Now.Year + 1)
							_years[y.Value - minyear].LibraryCount = y.Count;
					}
				}
			}


			_genres.Clear();
			_peak_genre_count = 1;
			foreach (var g in Stats.ToplevelGenres)
			{
				_genres.Add(new HistogramItem
				{
					Value = g.Value,
					LibraryCount = g.Count,
					IsPriority = g.IsPriority,
				});
				_peak_genre_count = Math.Max(_peak_genre_count, g.Count);
			}

			// Filtering out the empty items by default isn't the most
			// flexible choice, since we then can't show the priority tags
			// when we're displaying the whole library. But given that this
			// is an only slightly presentable hack to allow the rest of the
			// app to basically function, leaning of brevity.
			_genres = _genres
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => ((GenreLite)hi.Value).Name)
				.ToList();

			var idx = 0;
			foreach(var hist in _genres)
			{
				hist.Index = idx++;
			}
		}



		public int PeakLoudnessRangeCount
		{
			get { return _peak_loudnessrange_count; }
		}

		public List<HistogramItem> LoudnessRanges
		{
			get { return _loudnessranges; }
		}


		public int PeakYearCount
		{
			get { return _peak_year_count; }
		}

		public List<HistogramItem> Years
		{
			get { return _years; }
		}


		public int PeakGenreCount
		{
			get { return _peak_genre_count; }
		}

		public List<HistogramItem> Genres
		{
			get { return _genres; }
		}
	}
}
