/*
 * Builds performer histograms that set stats for the current criteria (the focus) against stats
 * for the whole library. The focused stats come from a broker query for the current profile. The
 * whole-library stats come from the shared AllPerformerFocusStats instance, which this class
 * subscribes to on load and unsubscribes from on unload. _Compute pairs each focused category with
 * its library counterpart and fills the lists and peak counts exposed at the bottom of the class.
 * Filtered lookups for places, countries and tags run through DoGetWork, and static sequence
 * counters drop replies that a newer request has overtaken.
 */
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
	public class PerformerFocusStats : FocusStats<PerformerQueryInfo>
	{
		private PerformerQueryCriteria _criteria;
		/// <summary>
		/// These counters are static, so they are shared by every instance. A newer request of the
		/// same kind from any instance makes the replies to older requests report "Overridden".
		/// </summary>
		private static int _deathplacequeryseq = 0;
		private static int _birthplacequeryseq = 0;
		private static int _countryqueryseq = 0;
		private static int _tagqueryseq = 0;

		public PerformerFocusStats(RootBase root, PerformerQueryCriteria c) : base(root)
		{
			Init(c);
		}

		/// <summary>
		/// Replaces the criteria and reruns _Init, so one object can be pointed at new criteria
		/// without being rebuilt.
		/// </summary>
		public void Init(PerformerQueryCriteria c)
		{
			_criteria = c;
			_Init();
		}

		protected override PerformerQueryInfo _GetWholeStats()
		{
			return AllPerformerFocusStats.Instance.Stats;
		}

		protected override void _ConnectWholeLoaded(Action cb)
		{
			AllPerformerFocusStats.Instance.Loaded += cb;
		}

		protected override void _DisconnectWholeLoaded(Action cb)
		{
			AllPerformerFocusStats.Instance.Loaded -= cb;
		}

		protected override bool HasCriteria()
		{
			// A null criteria object counts as having no criteria.
			return _criteria != null;
		}

		protected override void _Query(ResultCallback<PerformerQueryInfo> cb)
		{
			// The focus query always runs against the profile that is current at call time,
			// together with the stored criteria.
			_root.Broker.Library.GetPerformerQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _criteria, cb);
		}

		#region Stats Tracking
		protected override void _Load()
		{
			// Changes to the shared whole-library stats recompute this object's histograms through
			// ev_all_changed. _Unload reverses both the subscription and the load.
			AllPerformerFocusStats.Instance.Changed += ev_all_changed;
			AllPerformerFocusStats.Instance.Load();
		}

		protected override void _Unload()
		{
			AllPerformerFocusStats.Instance.Changed -= ev_all_changed;
			AllPerformerFocusStats.Instance.Unload();
		}

		void ev_all_changed()
		{
			_ComputeStats();
		}

		protected override void _Compute(Action cb)
		{
			// Pending-work counter. With one unit of work, the single nxt() call at the end drops
			// it to 0 and fires cb exactly once.
			int queries = 1;
			Action nxt = () => { if (--queries != 0) return; cb(); };

			// Genre grouping applies only when criteria exist and their genres are combined in Or
			// mode.
			bool generegroup = _criteria != null && _criteria.GenresMode == CriteriaMode.Or;

			IEnumerable<HistogramItem<GenreLite>> wholer = _wholestats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();

			// In Or mode, an empty library top-level list is replaced by the focused genres that
			// have no parent. The focused list then serves as its own reference.
			if (generegroup && !wholer.Any() && (_stats.AllGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>()).Any())
				wholer = (_stats.AllGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>()).Where(x => x.Value != null && x.Value.Parent == null);

			BuildIntersection(wholer,
				_stats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>(),
				ref _genres,
				ref _peak_genre_count,
				g => g.Name,
				generegroup);

			// The minimum and maximum start at the opposite extremes, so the first album count
			// seen sets both. An empty input leaves -1/-1 and an empty list.
			int minalume = int.MaxValue;
			int maxalume = int.MinValue;
			if (_stats.AlbumCount.Count == 0)
			{
				_albumcounts.Clear(); minalume = -1; maxalume = -1; _peak_albumcount_count = 1;
			}
			else
			{
				_peak_albumcount_count = 1;
				foreach (var count in _stats.AlbumCount)
				{
					_peak_albumcount_count = Math.Max(_peak_albumcount_count, count.Count);
					minalume = Math.Min(minalume, count.Value);
					maxalume = Math.Max(maxalume, count.Value);
				}

				if (minalume == int.MaxValue || maxalume == int.MinValue)
				{
					_albumcounts.Clear();
					_peak_albumcount_count = 1;
				}
				else
				{
					_albumcounts.Clear();
					// Builds a dense range so that values with no performers still get a bar. For
					// example, values {2, 5} give items 2, 3, 4 and 5, and value 5 lands at index
					// 5 - 2 = 3. Values 3 and 4 keep the default LibraryCount.
					for (int i = minalume; i <= maxalume; ++i)
						_albumcounts.Add(new HistogramItem() { Value = i });

					foreach (var item in _stats.AlbumCount)
						_albumcounts[item.Value - minalume].LibraryCount = item.Count;
				}
			}

			_performer_types.Clear();
			_peak_performer_type_count = 1;
			int idx = 0;
			// FirstOrDefault yields null when no Individual entry exists, and the counts then fall
			// back to 0.
			var focus_performer = _stats.Types.Where(x => x.Value == PerformerType.Individual).FirstOrDefault();
			var ws_performer = _wholestats.Types.Where(x => x.Value == PerformerType.Individual).FirstOrDefault();

			// Group and Unknown are always considered, even when the whole library lists neither.
			// Any type still in this set after the loop gets an entry with FocusCount 0.
			HashSet<PerformerType> missing = new HashSet<PerformerType>();
			missing.Add(PerformerType.Group);
			missing.Add(PerformerType.Unknown);

			// The Individual entry is built on its own and appended after sorting, so it always
			// comes last and survives the FocusCount > 0 filter.
			HistogramItem performers = new HistogramItem() { Value = focus_performer == null ? PerformerType.Individual : focus_performer.Value, FocusCount = focus_performer == null ? 0 : focus_performer.Count, LibraryCount = ws_performer == null ? 0 : ws_performer.Count };

			// Walks the library types so that each non-Individual type takes its focus count from
			// the matching focused entry, or 0 if there is none.
			foreach (var item in _wholestats.Types.OrderBy(x => x.Count))
				if (item.Value != PerformerType.Individual)
				{
					missing.Remove(item.Value);

					var f = _stats.Types.Where(x => x.Value == item.Value).FirstOrDefault();

					HistogramItem i = new HistogramItem() { Value = item.Value, FocusCount = f == null ? 0 : f.Count, LibraryCount = item.Count };

					_performer_types.Add(i);
					_peak_performer_type_count = Math.Max(_peak_performer_type_count, i.FocusCount);
				}

			foreach (var item in missing)
			{
				var w = _wholestats.Types.Where(x => x.Value == item).FirstOrDefault();

				HistogramItem i = new HistogramItem() { Value = item, FocusCount = 0, LibraryCount = w == null ? 0 : w.Count };

				_performer_types.Add(i);
				_peak_performer_type_count = Math.Max(_peak_performer_type_count, i.FocusCount);
			}

			// Keeps only types with focus hits. They are sorted by focus count descending, then
			// priority first, then by value. The peak was taken before this filter and excludes
			// Individual.
			_performer_types = _performer_types
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(x => x.Value).ToList();

			_performer_types.Add(performers);

			// Places and countries are intersected with no name selector and no grouping, unlike
			// genres.
			BuildIntersection(
				_wholestats.DeathPlaces,
				_stats.DeathPlaces,
				ref _deathplaces,
				ref _peak_deathplace_count,
				null,
				false);
			BuildIntersection(
				_wholestats.BirthPlaces,
				_stats.BirthPlaces,
				ref _birthplaces,
				ref _peak_birthplace_count,
				null,
				false);
			BuildIntersection(
				_wholestats.Countries,
				_stats.Countries,
				ref _countries,
				ref _peak_country_count,
				null,
				false);

			_performertags.Clear();
			_peak_performertag_count = 1;
			idx = 0;
			// Each library tag is looked up in the focused list by linear search. A tag absent
			// from the focus gets FocusCount 0 and is dropped by the filter below.
			foreach (var tag in _wholestats.PerformerTags) //need for stable sort
			{
				var f = _stats.PerformerTags.Where(x => x.Value == tag.Value).FirstOrDefault();
				HistogramItem hi2;
				if (f == null)
				{
					hi2 = new HistogramItem();
					hi2.Value = tag.Value;
					hi2.FocusCount = 0; //out of subject
					hi2.LibraryCount = tag.Count; //in collection
				}
				else
				{
					hi2 = new HistogramItem();
					hi2.Value = tag.Value;
					hi2.FocusCount = f.Count; //in subject
					hi2.LibraryCount = tag.Count; //in collection
				}
				_performertags.Add(hi2);
				_peak_performertag_count = Math.Max(_peak_performertag_count, hi2.FocusCount);
			}
			// The final tag name sort breaks ties between tags with equal focus count and
			// priority.
			_performertags = _performertags
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => ((TagLite)hi.Value).Name).ToList();
			// Index is the 0-based position in the filtered, sorted list, and is reassigned on
			// every compute.
			idx = 0;
			foreach (var item in _performertags)
				item.Index = idx++;

			// Composer tags go through the same pairing, filtering, sorting and indexing as
			// performer tags.
			_composertags.Clear();
			_peak_composertag_count = 1;
			idx = 0;
			foreach (var tag in _wholestats.ComposerTags) //need for stable sort
			{
				var f = _stats.ComposerTags.Where(x => x.Value == tag.Value).FirstOrDefault();
				HistogramItem hi2;
				if (f == null)
				{
					hi2 = new HistogramItem();
					hi2.Value = tag.Value;
					hi2.FocusCount = 0; //out of subject
					hi2.LibraryCount = tag.Count; //in collection
				}
				else
				{
					hi2 = new HistogramItem();
					hi2.Value = tag.Value;
					hi2.FocusCount = f.Count; //in subject
					hi2.LibraryCount = tag.Count; //in collection
				}
				_composertags.Add(hi2);
				_peak_composertag_count = Math.Max(_peak_composertag_count, hi2.FocusCount);
			}
			_composertags = _composertags
				.Where(hi => hi.FocusCount > 0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => ((TagLite)hi.Value).Name).ToList();
			idx = 0;
			foreach (var item in _composertags)
				item.Index = idx++;

			// Releases the single pending unit, which invokes the completion callback
			// synchronously here.
			nxt();
		}
		#endregion

		#region Library stats

		/// <summary>
		/// Matches on the exact genre name across all focused genres, including subgenres. It
		/// returns 0 before any stats exist or when no genre matches.
		/// </summary>
		public int GetGenreCount(string genre)
		{
			if (_stats == null)
				return 0;

			foreach (var g in _stats.AllGenres)
				if (g.Value.Name == genre)
					return g.Count;

			return 0;
		}

		public void GetDeathPlaces(string filter, Action<string, IList<HistogramItem<string>>> cb)
		{
			// Captures this request's sequence number. If call A gets 1 and call B then gets 2,
			// A's reply sees 1 != 2 and reports "Overridden" instead of results.
			int seq = ++_deathplacequeryseq;
			Action work = () =>
			{
				_stats.GetDeathPlaces(filter, res =>
				{
					if (seq != _deathplacequeryseq)
					{
						cb("Overridden", null);
						return;
					} 

					// On success, entries with Count below 1 are dropped and the rest are sorted
					// like the histograms. On failure the status is passed on with a null list.
					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1)
						.OrderByDescending(x => x.Count)
						.ThenByDescending(x => x.IsPriority)
						.ThenBy(x => x.Value).ToList() : null);
				});
			};

			// The second action reports "Disposed" with a null list when DoGetWork takes that path
			// instead of running the work.
			DoGetWork(work, () =>
			{
				cb("Disposed", null);
			});
		}

		public void GetBirthPlaces(string filter, Action<string, IList<HistogramItem<string>>> cb)
		{
			int seq = ++_birthplacequeryseq;
			Action work = () =>
			{
				_stats.GetBirthPlaces(filter, res =>
				{
					if (seq != _birthplacequeryseq)
					{
						cb("Overridden", null);
						return;
					} 

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1)
						.OrderByDescending(x => x.Count)
						.ThenByDescending(x => x.IsPriority)
						.ThenBy(x => x.Value).ToList() : null);
				});
			};

			DoGetWork(work, () =>
			{
				cb("Disposed", null);
			});
		}

		public void GetCountries(string filter, Action<string, IList<HistogramItem<string>>> cb)
		{
			// Same overtaken-reply check as the place lookups, using the country counter.
			int seq = ++_countryqueryseq;
			Action work = () =>
			{
				_stats.GetCountries(filter, res =>
				{
					if (seq != _countryqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1)
						.OrderByDescending(x => x.Count)
						.ThenByDescending(x => x.IsPriority)
						.ThenBy(x => x.Value).ToList() : null);
				});
			};

			DoGetWork(work, () =>
			{
				cb("Disposed", null);
			});
		}

		/// <summary>
		/// Queries performer tags only. The final tie-break is the tag name rather than the tag
		/// object.
		/// </summary>
		public void GetTags(string filter, Action<string, IList<HistogramItem<TagLite>>> cb)
		{
			int seq = ++_tagqueryseq;
			Action work = () =>
			{
				_stats.GetPerformerTags(filter, res =>
				{
					if (seq != _tagqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1)
						.OrderByDescending(x => x.Count)
						.ThenByDescending(x => x.IsPriority)
						.ThenBy(x => x.Value.Name).ToList() : null);
				});
			};

			DoGetWork(work, () =>
			{
				cb("Disposed", null);
			});
		}

		#endregion

		#region stats

		/// <summary>
		/// Every peak field stays 0 until the first compute. After that, the album, type and tag
		/// peaks are at least 1 because they reset to 1 and only rise.
		/// </summary>
		private int _peak_genre_count = 0;
		public int PeakGenreCount
		{
			get { return _peak_genre_count; }
		}

		private List<HistogramItem> _genres = new List<HistogramItem>();
		public List<HistogramItem> Genres
		{
			get { return _genres; }
		}

		private int _peak_albumcount_count = 0;
		public int PeakAlbumCount
		{
			get { return _peak_albumcount_count; }
		}

		private List<HistogramItem> _albumcounts = new List<HistogramItem>();
		public List<HistogramItem> AlbumCounts
		{
			get { return _albumcounts; }
		}

		private int _peak_performer_type_count = 0;
		public int PeakPerformerTypeCount
		{
			get { return _peak_performer_type_count; }
		}

		private List<HistogramItem> _performer_types = new List<HistogramItem>();
		public List<HistogramItem> PerformerTypes
		{
			get { return _performer_types; }
		}

		private int _peak_composertag_count = 0;
		public int PeakComposerTagCount
		{
			get { return _peak_composertag_count; }
		}

		private List<HistogramItem> _composertags = new List<HistogramItem>();
		public List<HistogramItem> ComposerTags
		{
			get { return _composertags; }
		}

		private int _peak_performertag_count = 0;
		public int PeakPerformerTagCount
		{
			get { return _peak_performertag_count; }
		}

		private List<HistogramItem> _performertags = new List<HistogramItem>();
		public List<HistogramItem> PerformerTags
		{
			get { return _performertags; }
		}

		private int _peak_birthplace_count = 0;
		public int PeakBirthPlaceCount
		{
			get { return _peak_birthplace_count; }
		}

		private List<HistogramItem> _birthplaces = new List<HistogramItem>();
		public List<HistogramItem> BirthPlaces
		{
			get { return _birthplaces; }
		}

		private int _peak_deathplace_count = 0;
		public int PeakDeathPlaceCount
		{
			get { return _peak_deathplace_count; }
		}

		private List<HistogramItem> _deathplaces = new List<HistogramItem>();
		public List<HistogramItem> DeathPlaces
		{
			get { return _deathplaces; }
		}

		private int _peak_country_count = 0;
		public int PeakCountryCount
		{
			get { return _peak_country_count; }
		}

		private List<HistogramItem> _countries = new List<HistogramItem>();
		public List<HistogramItem> Countries
		{
			get { return _countries; }
		}

		/// <summary>
		/// Returns null until the focused stats have loaded.
		/// </summary>
		public DataList<HistogramItem<Location>> Locations
		{
			get
			{
				if (_stats == null)
					return null;
				return _stats.Locations;
			}
		}

		public IList<HistogramItem<GenreLite>> AllGenres
		{
			// Null while no focused stats are loaded.
			get { return _stats?.AllGenres; }
		}

		public bool HasSubgenres(string genre)
		{
			// The genre helpers all read AllGenres, so they see null until the focused stats
			// arrive.
			return FocusStatsUtils.HasSubgenres(AllGenres, genre);
		}

		public IList<HistogramItem<GenreLite>> GetSubgenres(string genre, string sortmethod)
		{
			return FocusStatsUtils.GetSubgenres(AllGenres, genre, sortmethod);
		}

		public IList<HistogramItem<GenreLite>> GetGenres(string sortmethod)
		{
			return FocusStatsUtils.GetGenres(AllGenres, sortmethod);
		}
		#endregion
	}
}
