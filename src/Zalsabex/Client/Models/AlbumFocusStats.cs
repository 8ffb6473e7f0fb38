/*
 * Builds paired histograms for an album query: each bucket holds a LibraryCount taken from
 * whole-library stats and a FocusCount taken from stats for the current criteria. The
 * whole-library figures come from the shared AllAlbumFocusStats instance. That instance is loaded
 * and unloaded along with this object, and its Changed event reruns _ComputeStats. The focus
 * figures come from a broker query for the current profile and criteria. _Compute reads both
 * _wholestats and _stats, rebuilds the list and peak fields that the properties expose, and then
 * signals its callback. The Get* methods fetch filtered lists through _stats and drop replies that
 * a newer call of the same kind has superseded.
 */
using Base;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Holds the histogram lists and peak values computed by the last _Compute run until the next
	/// run replaces them.
	/// </summary>
	public class AlbumFocusStats : FocusStats<AlbumQueryInfo>
	{
		/// <summary>
		/// A null value means no criteria. HasCriteria reports this, and _Compute treats null as a
		/// genre mode other than And.
		/// </summary>
		private AlbumQueryCriteria _criteria;

		/// <summary>
		/// Single-bucket flag counts. Each _Compute run replaces them with new objects rather than
		/// updating them.
		/// </summary>
		private HistogramItem _picks;
		private HistogramItem _live;
		private HistogramItem _mqa;
		private HistogramItem _bootleg;
		private HistogramItem _compilation;

		/// <summary>
		/// Peak counts, one per histogram. Most are reset to 1 before each build, so they stay at
		/// least 1 even with no data. The added histogram keeps separate library and focus peaks,
		/// while the loudness and year peaks span both sources.
		/// </summary>
		private int _peak_added_library_count;
		private int _peak_added_focus_count;
		private int _peak_loudnessrange_count;
		private int _peak_year_count;
		private int _peak_album_type_count;
		private int _peak_album_main_image_size_count;
		private int _peak_trackcount_count;
		private int _peak_mediacount_count;
		private int _peak_bitrate_count;
		private int _peak_composer_count;
		private int _peak_performer_count;
		private int _peak_production_count;
		private int _peak_tag_count;
		private int _peak_label_count;
		private int _peak_album_sample_rate_count;
		private int _peak_album_bits_per_sample_count;
		private int _peak_album_channel_layout_count;
		private int _peak_album_file_format_count;
		private int _peak_genre_count;

		/// <summary>
		/// Focus counts by genre name, rebuilt from _stats.AllGenres and read by GetGenreCount.
		/// </summary>
		private Dictionary<string, int> _genrecounts = new Dictionary<string, int>();

		/// <summary>
		/// Several of these lists are reassigned to new sorted lists rather than cleared, so a
		/// caller still holding an earlier list reference keeps the old contents.
		/// </summary>
		private List<HistogramItem> _added = new List<HistogramItem>();
		private List<HistogramItem> _loudnessranges = new List<HistogramItem>();
		private List<HistogramItem> _years = new List<HistogramItem>();
		private List<HistogramItem> _ratings = new List<HistogramItem>();
		private List<HistogramItem> _album_types = new List<HistogramItem>();
		private List<HistogramItem> _album_main_image_sizes = new List<HistogramItem>();
		private List<HistogramItem> _trackcounts = new List<HistogramItem>();
		private List<HistogramItem> _mediacounts = new List<HistogramItem>();
		private List<HistogramItem> _bitrates = new List<HistogramItem>();
		private List<HistogramItem> _composers = new List<HistogramItem>();
		private List<HistogramItem> _performers = new List<HistogramItem>();
		private List<HistogramItem> _production = new List<HistogramItem>();
		private List<HistogramItem> _tags = new List<HistogramItem>();
		private List<HistogramItem> _labels = new List<HistogramItem>();
		private List<HistogramItem> _album_sample_rates = new List<HistogramItem>();
		private List<HistogramItem> _album_bits_per_sample = new List<HistogramItem>();
		private List<HistogramItem> _album_channel_layout = new List<HistogramItem>();
		private List<HistogramItem> _album_file_formats = new List<HistogramItem>();
		private List<HistogramItem> _genres = new List<HistogramItem>();

		/// <summary>
		/// Stores the criteria through Init, which also runs the base _Init.
		/// </summary>
		public AlbumFocusStats(RootBase root, AlbumQueryCriteria c) : base(root)
		{
			Init(c);
		}

		/// <summary>
		/// Can be called again to replace the criteria. The field is set before _Init is called.
		/// </summary>
		public void Init(AlbumQueryCriteria c)
		{
			_criteria = c;
			_Init();
		}

		/// <summary>
		/// Supplies the whole-library stats from the shared AllAlbumFocusStats instance, which
		/// every AlbumFocusStats reads.
		/// </summary>
		protected override AlbumQueryInfo _GetWholeStats()
		{
			return AllAlbumFocusStats.Instance.Stats;
		}

		/// <summary>
		/// A callback is attached to the shared instance's Loaded event. The same delegate must
		/// reach _DisconnectWholeLoaded for the removal to take effect.
		/// </summary>
		protected override void _ConnectWholeLoaded(Action cb)
		{
			AllAlbumFocusStats.Instance.Loaded += cb;
		}

		protected override void _DisconnectWholeLoaded(Action cb)
		{
			AllAlbumFocusStats.Instance.Loaded -= cb;
		}

		protected override bool HasCriteria()
		{
			return _criteria != null;
		}

		/// <summary>
		/// Asks the broker for album query info scoped to the current profile's id and _criteria;
		/// the result arrives through cb.
		/// </summary>
		protected override void _Query(ResultCallback<AlbumQueryInfo> cb)
		{
			_root.Broker.Library.GetAlbumQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _criteria, cb);
		}

		/// <summary>
		/// Changed is subscribed before Load is called, so a Changed raised during loading still
		/// reaches ev_all_changed. _Unload reverses both steps on the shared instance.
		/// </summary>
		protected override void _Load()
		{
			AllAlbumFocusStats.Instance.Changed += ev_all_changed;
			AllAlbumFocusStats.Instance.Load();
		}

		protected override void _Unload()
		{
			AllAlbumFocusStats.Instance.Changed -= ev_all_changed;
			AllAlbumFocusStats.Instance.Unload();
		}

		/// <summary>
		/// Recomputes whenever the whole-library stats change, since the library side of most
		/// histograms comes from them.
		/// </summary>
		private void ev_all_changed()
		{
			_ComputeStats();
		}

		/// <summary>
		/// Rebuilds the histograms from _wholestats and _stats in one synchronous pass, then
		/// signals cb through done.
		/// </summary>
		protected override void _Compute(Action cb)
		{
			// done counts down from queries and calls cb only when the count reaches zero. With
			// the count at one, the single call at the end fires it.
			int queries = 1;
			Action done = () => { queries--; if (queries != 0) return; cb(); };

			// Loudness uses twenty fixed buckets, 0 through 19, rebuilt on every run.
			_loudnessranges.Clear();
			_peak_loudnessrange_count = 1;

			for (int i = 0; i <= 19; i++)
				_loudnessranges.Add(new HistogramItem { Value = i });

			// When the library has no loudness data, the focus data is not read either, and all
			// twenty buckets stay at zero.
			if (_wholestats.LoudnessRange.Count == 0)
			{
				_peak_loudnessrange_count = 1;
			}
			else
			{
				foreach (var item in _wholestats.LoudnessRange)
				{
					// Values are floored and clamped into 0..19. For example, 7.8 goes to bucket
					// 7, 25 to bucket 19, and -1 to bucket 0; values in one bucket add up.
					var li = _loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(item.Value)))];
					li.LibraryCount += item.Count;
					// A single peak is taken over both the library and focus bucket totals.
					_peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, li.LibraryCount);
				}

				foreach (var item in _stats.LoudnessRange)
				{
					var li = _loudnessranges[Math.Max(0, Math.Min(19, (int)Math.Floor(item.Value)))];
					li.FocusCount += item.Count;
					_peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, li.FocusCount);
				}
			}

			// The bounds start inverted so that the first item sets both ends.
			int minyear = int.MaxValue;
			int maxyear = int.MinValue;
			_peak_year_count = 1;

			if (_wholestats.Years.Count == 0)
			{
				_years.Clear();
				minyear = -1;
				maxyear = -1;
				_peak_year_count = 1;
			}
			else
			{
				foreach (var item in _wholestats.Years)
				{
					_peak_year_count = Math.Max(_peak_year_count, item.Count);
					// Each step clamps the running bounds: the minimum never drops below 1901 and
					// the maximum never exceeds next year. For example, items 1850, 1975 and 2010
					// give minyear 1901 and maxyear 2010.
					minyear = Math.Max(1901, Math.Min(minyear, item.Value));
					maxyear = Math.Min(DateTime.Now.Year + 1, Math.Max(maxyear, item.Value));
				}

				foreach (var item in _stats.Years)
				{
					// The peak is the largest raw count from either source, including years that
					// are later skipped as out of range.
					_peak_year_count = Math.Max(_peak_year_count, item.Count);
					minyear = Math.Max(1901, Math.Min(minyear, item.Value));
					maxyear = Math.Min(DateTime.Now.Year + 1, Math.Max(maxyear, item.Value));
				}

				// A span of one year or less, such as two adjacent years only, leaves the year
				// histogram empty.
				if (minyear == int.MaxValue || maxyear == int.MinValue || maxyear - minyear <= 1)
				{
					_years.Clear();
					_peak_year_count = 1;
				}
				else
				{
					_years.Clear();

					// Narrow spans are widened backward to 31 buckets. For example, min 2000 and
					// max 2010 become buckets 1980 through 2010.
					if (maxyear - minyear < 30)
						minyear = maxyear - 30;

					for (int i = minyear; i <= maxyear; i++)
						_years.Add(new HistogramItem { Value = i });

					foreach (var item in _wholestats.Years)
					{
						// Values outside 1901 to next year, or past the last bucket, are skipped;
						// the rest land at index value minus minyear. Counts are assigned rather
						// than added, so a repeated year keeps its last count.
						if (item.Value < 1901 || item.Value > DateTime.Now.Year + 1 || item.Value - minyear >= _years.Count)
							continue;

						_years[item.Value - minyear].LibraryCount = item.Count;
					}

					foreach (var item in _stats.Years)
					{
						if (item.Value < 1901 || item.Value > DateTime.Now.Year + 1 || item.Value - minyear >= _years.Count)
							continue;

						_years[item.Value - minyear].FocusCount = item.Count;
					}
				}
			}

			_added.Clear();
			_peak_added_library_count = 1;
			_peak_added_focus_count = 1;

			// Zero-based day of year for today; current-year slots after it get an empty NullDate.
			int doy = DateTime.Now.DayOfYear - 1;

			if (_wholestats.ImportDate.Count > 0)
			{
				// Starts at the current year and drops to the earliest import year found.
				int fyear = DateTime.Now.Year;

				foreach (var item in _wholestats.ImportDate)
				{
					var itemdt = item.Value.ToDateTime();
					fyear = Math.Min(itemdt.Year, fyear);
				}

				// The first year is clamped to between three years back and last year, so the
				// histogram spans two to four years. An earliest import ten years back gives the
				// current year minus 3, and one from this year gives last year.
				fyear = Math.Max(DateTime.Now.Year - 3, Math.Min(fyear, DateTime.Now.Year - 1));

				for (int year = fyear; year <= DateTime.Now.Year; year++)
				{
					// Each year gets 366 slots: a leap year's 366 days, or 365 days plus a
					// trailing empty slot. Every year therefore starts at a multiple of 366 from
					// fyear.
					int numdays = (DateTime.IsLeapYear(year) ? 1 : 0) + 365;

					for (int i = 0; i < numdays; i++)
					{
						DateTime dt = new DateTime(year, 1, 1);
						dt = dt.AddDays(i);

						if (year == DateTime.Now.Year && i > doy)
						{
							_added.Add(new HistogramItem() { Value = new NullDate() });
						}
						else
						{
							_added.Add(new HistogramItem() { Value = new NullDate(dt) });
						}
					}

					if (numdays == 365)
						_added.Add(new HistogramItem() { Value = new NullDate() });
				}

				foreach (var item in _wholestats.ImportDate)
				{
					DateTime dt = item.Value.ToDateTime();
					// The index is (year - fyear) * 366 + day of year - 1. With fyear two years
					// back, day 10 of last year maps to 366 + 9 = 375. Imports before fyear give a
					// negative index and are skipped.
					int dd = (dt.Year - fyear) * 366 + dt.DayOfYear - 1;

					if (dd >= _added.Count || dd < 0)
						continue;

					_added[dd].LibraryCount += item.Count;
					_peak_added_library_count = Math.Max(_peak_added_library_count, _added[dd].LibraryCount);
				}

				foreach (var item in _stats.ImportDate)
				{
					DateTime dt = item.Value.ToDateTime();
					int dd = (dt.Year - fyear) * 366 + dt.DayOfYear - 1;

					if (dd >= _added.Count || dd < 0)
						continue;

					_added[dd].FocusCount += item.Count;
					_peak_added_focus_count = Math.Max(_peak_added_focus_count, _added[dd].FocusCount);
				}
			}

			// Six rating buckets with values 0 to 5 are rebuilt each time and hold cumulative
			// counts.
			_ratings.Clear();

			for (int i = 0; i < 6; i++)
				_ratings.Add(new HistogramItem { Value = i });

			if (_wholestats.Ratings.Count != 0)
			{
				foreach (var item in _wholestats.Ratings)
				{
					// Rating 0 is skipped. Otherwise the item counts toward bucket i and every
					// bucket below it. Rating 7 gives i = 7 / 2 - 1 = 2 and adds to buckets 2, 1
					// and 0, while ratings 1 to 3 add to bucket 0 only.
					if (item.Value == 0)
						continue;

					int i = (item.Value < 4 ? 1 : (item.Value / 2)) - 1;

					while (i >= 0)
						_ratings[i--].LibraryCount += item.Count;
				}

				// Focus ratings are bucketed the same way, and only when the library rating list
				// is non-empty.
				foreach (var item in _stats.Ratings)
				{
					if (item.Value == 0)
						continue;

					int i = (item.Value < 4 ? 1 : (item.Value / 2)) - 1;

					while (i >= 0)
						_ratings[i--].FocusCount += item.Count;
				}
			}

			// Genre intersection applies only when criteria exist and their genre mode is And.
			// Null top-level lists become empty sequences.
			bool intersectgenres = (_criteria != null && _criteria.GenresMode == CriteriaMode.And);
			var wholegenres = _wholestats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();
			var localgenres = _stats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();

			// In And mode with no library top-level genres, the focus stats' top-level genres
			// (those with no parent) stand in as the library side.
			if (intersectgenres && !wholegenres.Any())
			{
				IEnumerable<HistogramItem<GenreLite>> all = _stats.AllGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();

				if (all.Any())
					wholegenres = all.Where(x => x.Value != null && x.Value.Parent == null);
			}

			// Fills _genres and its peak through ref. The selector returns the genre name, and the
			// last argument carries the And-mode flag.
			BuildIntersection(wholegenres, localgenres, ref _genres, ref _peak_genre_count, g => g.Name, intersectgenres);

			// Album types: each focus type is joined with the library count for the same type,
			// while Main is handled separately.
			_album_types.Clear();
			_peak_album_type_count = 1;

			{
				// The Main type is kept aside and appended last, whatever its count.
				var nulltypel = _stats.Types.Where(x => x.Value == AlbumType.Main).FirstOrDefault();
				var nulltypew = _wholestats.Types.Where(x => x.Value == AlbumType.Main).FirstOrDefault();
				// Default types not seen in the focus data are added with FocusCount 0, and the
				// FocusCount filter below then removes them again.
				var types = new HashSet<AlbumType> { AlbumType.Single, AlbumType.ExtendedPlay, AlbumType.Live, AlbumType.Other };
				// When neither source has Main, this still yields a Main entry with zero counts.
				var newval = new HistogramItem { Value = nulltypel != null ? nulltypel.Value : AlbumType.Main, FocusCount = nulltypel != null ? nulltypel.Count : 0, LibraryCount = nulltypew != null ? nulltypew.Count : 0 };

				foreach (var focusitem in _stats.Types.OrderBy(x => x.Count))
				{
					if (focusitem.Value == AlbumType.Main)
						continue;

					types.Remove(focusitem.Value);

					// Looks up the library count for each focus type by linear search; a type
					// missing from the library gets 0.
					var wholeitem = _wholestats.Types.Where(x => x.Value == focusitem.Value).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = focusitem.Value,
						FocusCount = focusitem.Count,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_types.Add(newitem);

					// Only focus counts feed this peak.
					_peak_album_type_count = Math.Max(_peak_album_type_count, newitem.FocusCount);
				}

				foreach (var type in types)
				{
					var wholeitem = _wholestats.Types.Where(x => x.Value == type).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = type,
						FocusCount = 0,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_types.Add(newitem);

					_peak_album_type_count = Math.Max(_peak_album_type_count, newitem.FocusCount);
				}

				// Keeps only types with focus albums, sorted by focus count descending, then
				// priority, then value. Main is appended after the sort, so it ends up last.
				_album_types = _album_types.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(x => x.Value).ToList();

				_album_types.Add(newval);

				// Image sizes, sample rates, bit depths, channel layouts and file formats repeat
				// the album-type pattern without a special entry. Focus items are joined to
				// library counts by value and the rest are added at zero; the list is then
				// filtered to FocusCount above zero and sorted.
				_album_main_image_sizes.Clear();
				_peak_album_main_image_size_count = 1;

				var sizes = new HashSet<ImageSize>(_wholestats.MainImageSizes.Select(g => g.Value));

				foreach (var item in _stats.MainImageSizes.OrderBy(x => x.Count))
				{
					sizes.Remove(item.Value);

					var llitem = _wholestats.MainImageSizes.Where(x => x.Value == item.Value).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = item.Value,
						FocusCount = item.Count,
						LibraryCount = llitem != null ? llitem.Count : 0,
					};

					_album_main_image_sizes.Add(newitem);

					_peak_album_main_image_size_count = Math.Max(_peak_album_main_image_size_count, newitem.FocusCount);
				}

				foreach (var type in sizes)
				{
					var wholeitem = _wholestats.MainImageSizes.Where(x => x.Value == type).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = type,
						FocusCount = 0,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_main_image_sizes.Add(newitem);

					_peak_album_main_image_size_count = Math.Max(_peak_album_main_image_size_count, newitem.FocusCount);
				}

				_album_main_image_sizes = _album_main_image_sizes
					.Where(hi => hi.FocusCount > 0)
					.OrderByDescending(hi => hi.FocusCount)
					.ThenByDescending(hi => hi.IsPriority)
					.ThenBy(x => x.Value)
					.ToList();
			}

			{
				_album_sample_rates.Clear();
				_peak_album_sample_rate_count = 1;

				var rates = new HashSet<int>(_wholestats.SampleRate.Select(g => g.Value));

				foreach (var item in _stats.SampleRate.OrderBy(x => x.Count))
				{
					rates.Remove(item.Value);

					var llitem = _wholestats.SampleRate.Where(x => x.Value == item.Value).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = item.Value,
						FocusCount = item.Count,
						LibraryCount = llitem != null ? llitem.Count : 0,
					};

					_album_sample_rates.Add(newitem);

					_peak_album_sample_rate_count = Math.Max(_peak_album_sample_rate_count, newitem.FocusCount);
				}

				foreach (var type in rates)
				{
					var wholeitem = _wholestats.SampleRate.Where(x => x.Value == type).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = type,
						FocusCount = 0,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_sample_rates.Add(newitem);

					_peak_album_sample_rate_count = Math.Max(_peak_album_sample_rate_count, newitem.FocusCount);
				}

				_album_sample_rates = _album_sample_rates
					.Where(hi => hi.FocusCount > 0)
					.OrderByDescending(hi => hi.FocusCount)
					.ThenByDescending(hi => hi.IsPriority)
					.ThenBy(x => x.Value)
					.ToList();
			}

			{
				_album_bits_per_sample.Clear();
				_peak_album_bits_per_sample_count = 1;

				var binfo = new HashSet<int>(_wholestats.BitsPerSample.Select(g => g.Value));

				foreach (var item in _stats.BitsPerSample.OrderBy(x => x.Count))
				{
					binfo.Remove(item.Value);

					var llitem = _wholestats.BitsPerSample.Where(x => x.Value == item.Value).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = item.Value,
						FocusCount = item.Count,
						LibraryCount = llitem != null ? llitem.Count : 0,
					};

					_album_bits_per_sample.Add(newitem);

					_peak_album_bits_per_sample_count = Math.Max(_peak_album_bits_per_sample_count, newitem.FocusCount);
				}

				foreach (var type in binfo)
				{
					var wholeitem = _wholestats.BitsPerSample.Where(x => x.Value == type).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = type,
						FocusCount = 0,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_bits_per_sample.Add(newitem);

					_peak_album_bits_per_sample_count = Math.Max(_peak_album_bits_per_sample_count, newitem.FocusCount);
				}

				_album_bits_per_sample = _album_bits_per_sample
					.Where(hi => hi.FocusCount > 0)
					.OrderByDescending(hi => hi.FocusCount)
					.ThenByDescending(hi => hi.IsPriority)
					.ThenBy(x => x.Value)
					.ToList();
			}

			{
				_album_channel_layout.Clear();
				_peak_album_channel_layout_count = 1;

				// A null library channel-layout list leaves this histogram empty without reading
				// the focus list.
				if (_wholestats.ChannelLayout != null)
				{
					var layouts = new HashSet<string>(_wholestats.ChannelLayout.Select(g => g.Value));

					foreach (var item in _stats.ChannelLayout.OrderBy(x => x.Count))
					{
						layouts.Remove(item.Value);

						var llitem = _wholestats.ChannelLayout.Where(x => x.Value == item.Value).FirstOrDefault();

						HistogramItem newitem = new HistogramItem
						{
							Value = item.Value,
							FocusCount = item.Count,
							LibraryCount = llitem != null ? llitem.Count : 0,
						};

						_album_channel_layout.Add(newitem);

						_peak_album_channel_layout_count = Math.Max(_peak_album_channel_layout_count, newitem.FocusCount);
					}

					foreach (var type in layouts)
					{
						var wholeitem = _wholestats.ChannelLayout.Where(x => x.Value == type).FirstOrDefault();

						HistogramItem newitem = new HistogramItem
						{
							Value = type,
							FocusCount = 0,
							LibraryCount = wholeitem != null ? wholeitem.Count : 0,
						};

						_album_channel_layout.Add(newitem);

						_peak_album_channel_layout_count = Math.Max(_peak_album_channel_layout_count, newitem.FocusCount);
					}

					_album_channel_layout = _album_channel_layout
						.Where(hi => hi.FocusCount > 0)
						.OrderByDescending(hi => hi.FocusCount)
						.ThenByDescending(hi => hi.IsPriority)
						.ThenBy(x => x.Value)
						.ToList();
				}
			}

			{
				_album_file_formats.Clear();
				_peak_album_file_format_count = 1;

				var formats = new HashSet<FileFormat>(_wholestats.FileFormat.Select(g => g.Value));

				foreach (var item in _stats.FileFormat.OrderBy(x => x.Count))
				{
					formats.Remove(item.Value);

					var llitem = _wholestats.FileFormat.Where(x => x.Value == item.Value).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = item.Value,
						FocusCount = item.Count,
						LibraryCount = llitem != null ? llitem.Count : 0,
					};

					_album_file_formats.Add(newitem);

					_peak_album_file_format_count = Math.Max(_peak_album_file_format_count, newitem.FocusCount);
				}

				foreach (var type in formats)
				{
					var wholeitem = _wholestats.FileFormat.Where(x => x.Value == type).FirstOrDefault();

					HistogramItem newitem = new HistogramItem
					{
						Value = type,
						FocusCount = 0,
						LibraryCount = wholeitem != null ? wholeitem.Count : 0,
					};

					_album_file_formats.Add(newitem);

					_peak_album_file_format_count = Math.Max(_peak_album_file_format_count, newitem.FocusCount);
				}

				_album_file_formats = _album_file_formats
					.Where(hi => hi.FocusCount > 0)
					.OrderByDescending(hi => hi.FocusCount)
					.ThenByDescending(hi => hi.IsPriority)
					.ThenBy(x => x.Value)
					.ToList();
			}

			// Each flag becomes a single item with Value true, pairing the library total with the
			// focus total.
			_picks = new HistogramItem() { Value = true, LibraryCount = _wholestats.IsPickCount, FocusCount = _stats.IsPickCount };
			_live = new HistogramItem() { Value = true, LibraryCount = _wholestats.IsLiveCount, FocusCount = _stats.IsLiveCount };
			_mqa = new HistogramItem() { Value = true, LibraryCount = _wholestats.IsMQACount, FocusCount = _stats.IsMQACount };
			_bootleg = new HistogramItem() { Value = true, LibraryCount = _wholestats.IsBootlegCount, FocusCount = _stats.IsBootlegCount };
			_compilation = new HistogramItem() { Value = true, LibraryCount = _wholestats.IsCompilationCount, FocusCount = _stats.IsCompilationCount };

			// Track counts, media counts and lossy bit rates are read from the focus stats only.
			// Each value from min to max gets a bucket, and the count is stored in LibraryCount
			// while FocusCount is not set.
			int mintrackcount = int.MaxValue;
			_peak_trackcount_count = 1;
			int maxtrackcount = int.MinValue;

			if (_stats.TrackCount.Count == 0)
			{
				_trackcounts.Clear();
				mintrackcount = -1;
				maxtrackcount = -1;
				_peak_trackcount_count = 1;
			}
			else
			{
				foreach (var item in _stats.TrackCount)
				{
					_peak_trackcount_count = Math.Max(_peak_trackcount_count, item.Count);
					mintrackcount = Math.Min(mintrackcount, item.Value);
					maxtrackcount = Math.Max(maxtrackcount, item.Value);
				}

				if (mintrackcount == int.MaxValue || maxtrackcount == int.MinValue)
				{
					_trackcounts.Clear();
					_peak_trackcount_count = 1;
				}
				else
				{
					_trackcounts.Clear();

					// With focus values 8, 10 and 12, buckets 8 through 12 are created and buckets
					// 9 and 11 stay empty; the index is value minus min.
					for (int i = mintrackcount; i <= maxtrackcount; i++)
						_trackcounts.Add(new HistogramItem { Value = i });

					foreach (var item in _stats.TrackCount)
					{
						// Counts are assigned, so a repeated value keeps its last count.
						_trackcounts[item.Value - mintrackcount].LibraryCount = item.Count;
					}
				}
			}

			int minmediacount = int.MaxValue;
			_peak_mediacount_count = 1;
			int maxmediacount = int.MinValue;

			if (_stats.MediaCount.Count == 0)
			{
				_mediacounts.Clear();
				minmediacount = -1;
				maxmediacount = -1;
				_peak_mediacount_count = 1;
			}
			else
			{
				foreach (var item in _stats.MediaCount)
				{
					_peak_mediacount_count = Math.Max(_peak_mediacount_count, item.Count);
					minmediacount = Math.Min(minmediacount, item.Value);
					maxmediacount = Math.Max(maxmediacount, item.Value);
				}

				if (minmediacount == int.MaxValue || maxmediacount == int.MinValue)
				{
					_mediacounts.Clear();
					_peak_mediacount_count = 1;
				}
				else
				{
					_mediacounts.Clear();

					for (int i = minmediacount; i <= maxmediacount; i++)
						_mediacounts.Add(new HistogramItem { Value = i });

					foreach (var item in _stats.MediaCount)
					{
						_mediacounts[item.Value - minmediacount].LibraryCount = item.Count;
					}
				}
			}

			int minbitrate = int.MaxValue;
			_peak_bitrate_count = 1;
			int maxbitrate = int.MinValue;

			if (_stats.LossyBitRate.Count == 0)
			{
				_bitrates.Clear();
				minbitrate = -1;
				maxbitrate = -1;
				_peak_bitrate_count = 1;
			}
			else
			{
				foreach (var item in _stats.LossyBitRate)
				{
					_peak_bitrate_count = Math.Max(_peak_bitrate_count, item.Count);
					minbitrate = Math.Min(minbitrate, item.Value);
					maxbitrate = Math.Max(maxbitrate, item.Value);
				}

				if (minbitrate == int.MaxValue || maxbitrate == int.MinValue)
				{
					_bitrates.Clear();
					_peak_bitrate_count = 1;
				}
				else
				{
					_bitrates.Clear();

					for (int i = minbitrate; i <= maxbitrate; i++)
						_bitrates.Add(new HistogramItem { Value = i });

					foreach (var item in _stats.LossyBitRate)
					{
						_bitrates[item.Value - minbitrate].LibraryCount = item.Count;
					}
				}
			}

			// People and labels go through BuildIntersection with the And-mode flag off. Labels
			// pass no selector.
			BuildIntersection(_wholestats.Composers, _stats.Composers, ref _composers, ref _peak_composer_count, p => p.Name, false);
			BuildIntersection(_wholestats.Performers, _stats.Performers, ref _performers, ref _peak_performer_count, p => p.Name, false);
			BuildIntersection(_wholestats.Production, _stats.Production, ref _production, ref _peak_production_count, p => p.Name, false);
			BuildIntersection(_wholestats.Labels, _stats.Labels, ref _labels, ref _peak_label_count, null, false);

			_tags.Clear();
			_peak_tag_count = 1;

			int tagindex = 0;

			// Tags follow the library list, so a tag found only in the focus stats is not
			// included. Each focus count is found by linear search.
			foreach (var item in _wholestats.Tags)
			{
				var localitem = _stats.Tags.Where(x => x.Value == item.Value).FirstOrDefault();

				HistogramItem newitem;

				if (localitem == null)
					newitem = new HistogramItem { Value = item.Value, FocusCount = 0, LibraryCount = item.Count };
				else
					newitem = new HistogramItem { Value = item.Value, FocusCount = localitem.Count, LibraryCount = item.Count };

				_tags.Add(newitem);

				_peak_tag_count = Math.Max(_peak_tag_count, newitem.FocusCount);
			}

			// Sorted by focus count descending, then priority, then tag name. The cast requires
			// every Value to be a TagLite.
			_tags = _tags
					.Where(hi => hi.FocusCount > 0)
					.OrderByDescending(hi => hi.FocusCount)
					.ThenByDescending(hi => hi.IsPriority)
					.ThenBy(x => ((TagLite)x.Value).Name)
					.ToList();

			// Index records each tag's position in the sorted list.
			tagindex = 0;

			foreach (var item in _tags)
				item.Index = tagindex++;

			// Entries are cleared first, so genres missing from the new data report no count.
			_genrecounts.Clear();
			// item.Value is dereferenced for its name. A repeated name keeps the last count.
			foreach (var item in _stats.AllGenres)
			{
				_genrecounts[item.Value.Name] = item.Count;
			}

			// This single call brings the counter from one to zero and so runs cb.
			done();
		}

		/// <summary>
		/// Returns the focus count for a genre name from the last _Compute run, or 0 for a null or
		/// unknown name.
		/// </summary>
		public int GetGenreCount(string genre)
		{
			if (_genrecounts == null)
				return 0;

			if (genre == null || !_genrecounts.TryGetValue(genre, out int count))
				return 0;

			return count;
		}

		/// <summary>
		/// The counter is static and shared by every AlbumFocusStats, so a newer GetPerformers call
		/// on any instance supersedes older ones.
		/// </summary>
		private static int _performerqueryseq;

		/// <summary>
		/// Each call takes a new sequence number. If a later call happened before this reply
		/// arrives, cb gets "Overridden" with null. Successful results drop entries with a count
		/// below one and are sorted by count descending, then priority, then name; failures pass
		/// the status with null.
		/// </summary>
		public void GetPerformers(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
		{
			int seq = ++_performerqueryseq;

			Action getwork = () =>
			{
				_stats.GetPerformers(filter, res =>
				{
					if (seq != _performerqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
				});
			};

			// getwork runs through DoGetWork, whose second action reports "Disposed" with null to
			// the caller.
			DoGetWork(getwork, () => cb("Disposed", null));
		}

		/// <summary>
		/// Production has its own counter, so production and performer requests do not supersede
		/// each other.
		/// </summary>
		private static int _productionqueryseq;

		/// <summary>
		/// Same sequencing, filtering and ordering as GetPerformers, applied to production entries.
		/// </summary>
		public void GetProduction(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
		{
			int seq = ++_productionqueryseq;

			Action getwork = () =>
			{
				_stats.GetProduction(filter, res =>
				{
					if (seq != _productionqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
				});
			};

			DoGetWork(getwork, () => cb("Disposed", null));
		}

		/// <summary>
		/// Composer requests use their own static counter.
		/// </summary>
		private static int _composerqueryseq;

		public void GetComposers(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
		{
			int seq = ++_composerqueryseq;

			Action getwork = () =>
			{
				_stats.GetComposers(filter, res =>
				{
					if (seq != _composerqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
				});
			};

			DoGetWork(getwork, () => cb("Disposed", null));
		}

		/// <summary>
		/// Label requests use their own static counter.
		/// </summary>
		private static int _labelqueryseq;

		/// <summary>
		/// Same as GetPerformers, except that labels are plain strings and ties sort by the string
		/// itself.
		/// </summary>
		public void GetLabels(string filter, Action<string, IList<HistogramItem<string>>> cb)
		{
			int seq = ++_labelqueryseq;

			Action getwork = () =>
			{
				_stats.GetLabels(filter, res =>
				{
					if (seq != _labelqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value).ToList() : null);
				});
			};

			DoGetWork(getwork, () => cb("Disposed", null));
		}

		/// <summary>
		/// Tag requests use their own static counter.
		/// </summary>
		private static int _tagqueryseq;

		public void GetTags(string filter, Action<string, IList<HistogramItem<TagLite>>> cb)
		{
			int seq = ++_tagqueryseq;

			Action getwork = () =>
			{
				_stats.GetTags(filter, res =>
				{
					if (seq != _tagqueryseq)
					{
						cb("Overridden", null);
						return;
					}

					cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
				});
			};

			DoGetWork(getwork, () => cb("Disposed", null));
		}

		public int PeakGenreCount
		{
			get { return _peak_genre_count; }
		}

		public List<HistogramItem> Genres
		{
			get { return _genres; }
		}

		public HistogramItem Picks
		{
			get { return _picks; }
		}

		public HistogramItem Live
		{
			get { return _live; }
		}

		public HistogramItem MQA
		{
			get { return _mqa; }
		}

		public HistogramItem Bootleg
		{
			get { return _bootleg; }
		}

		public HistogramItem Compilation
		{
			get { return _compilation; }
		}

		public int PeakAddedLibraryCount
		{
			get { return _peak_added_library_count; }
		}

		public int PeakAddedFocusCount
		{
			get { return _peak_added_focus_count; }
		}

		public List<HistogramItem> Added
		{
			get { return _added; }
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

		public int PeakAlbumTypeCount
		{
			get { return _peak_album_type_count; }
		}

		/// <summary>
		/// Returns the list built by the last _Compute run; each run assigns a new list object
		/// here.
		/// </summary>
		public List<HistogramItem> AlbumTypes
		{
			get { return _album_types; }
		}

		public int PeakAlbumMainImageSizeCount
		{
			get { return _peak_album_main_image_size_count; }
		}

		public List<HistogramItem> AlbumMainImageSizes
		{
			get { return _album_main_image_sizes; }
		}

		public int PeakSampleRatesCount
		{
			get { return _peak_album_sample_rate_count; }
		}

		public List<HistogramItem> SampleRates
		{
			get { return _album_sample_rates; }
		}

		public int PeakBitsPerSampleCount
		{
			get { return _peak_album_bits_per_sample_count; }
		}

		public List<HistogramItem> BitsPerSample
		{
			get { return _album_bits_per_sample; }
		}

		public int PeakChannelLayoutCount
		{
			get { return _peak_album_channel_layout_count; }
		}

		public List<HistogramItem> ChannelLayout
		{
			get { return _album_channel_layout; }
		}

		public int PeakFileFormatsCount
		{
			get { return _peak_album_file_format_count; }
		}

		public List<HistogramItem> FileFormats
		{
			get { return _album_file_formats; }
		}

		public int PeakTrackCount
		{
			get { return _peak_trackcount_count; }
		}

		public List<HistogramItem> TrackCounts
		{
			get { return _trackcounts; }
		}

		public int PeakBitRateCount
		{
			get { return _peak_bitrate_count; }
		}

		public List<HistogramItem> BitRates
		{
			get { return _bitrates; }
		}

		public int PeakMediaCount
		{
			get { return _peak_mediacount_count; }
		}

		public List<HistogramItem> MediaCounts
		{
			get { return _mediacounts; }
		}

		/// <summary>
		/// Cumulative: bucket i counts albums whose rating maps to i or higher.
		/// </summary>
		public List<HistogramItem> Ratings
		{
			get { return _ratings; }
		}

		public int PeakComposerCount
		{
			get { return _peak_composer_count; }
		}

		public List<HistogramItem> Composers
		{
			get { return _composers; }
		}

		public int PeakPerformerCount
		{
			get { return _peak_performer_count; }
		}

		public List<HistogramItem> Performers
		{
			get { return _performers; }
		}

		public int PeakProductionCount
		{
			get { return _peak_production_count; }
		}

		public List<HistogramItem> Production
		{
			get { return _production; }
		}

		public int PeakLabelCount
		{
			get { return _peak_label_count; }
		}

		public List<HistogramItem> Labels
		{
			get { return _labels; }
		}

		public int PeakTagCount
		{
			get { return _peak_tag_count; }
		}

		public List<HistogramItem> Tags
		{
			get { return _tags; }
		}

		/// <summary>
		/// Null until focus stats exist; otherwise returns the focus stats' location list.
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

		/// <summary>
		/// The focus AllGenres list, or null when there are no focus stats. The genre helpers below
		/// receive it as is.
		/// </summary>
		public IList<HistogramItem<GenreLite>> AllGenres => _stats?.AllGenres;

		public bool HasSubgenres(string genre) => FocusStatsUtils.HasSubgenres(AllGenres, genre);

		public IList<HistogramItem<GenreLite>> GetSubgenres(string genre, string sortmethod) => FocusStatsUtils.GetSubgenres(AllGenres, genre, sortmethod);

		public IList<HistogramItem<GenreLite>> GetGenres(string sortmethod) => FocusStatsUtils.GetGenres(AllGenres, sortmethod);
	}
}
