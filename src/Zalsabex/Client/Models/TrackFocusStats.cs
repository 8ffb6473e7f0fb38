/*
 * Builds chart data for a track focus view by comparing library-wide track statistics with the
 * statistics of the current query. The library snapshot comes from the shared AllTrackFocusStats
 * instance, which this class loads in _Load, releases in _Unload and listens to, so that a library
 * change triggers a recompute. The focus snapshot is fetched through the broker using the stored
 * criteria and the current profile. _Compute rebuilds every histogram list and peak count from the
 * base fields _wholestats and _stats, so those lists hold data only after a compute has run.
 * Filter lookups for performers, production, composers, labels and tags query the focus stats on
 * demand and discard replies that a newer lookup of the same kind has superseded.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Zalsabex;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
   public class TrackFocusStats : FocusStats<TrackQueryInfo>
   {
      /// <summary>
      /// Import-date peaks are tracked separately for library and focus counts, because the two
      /// scales differ a lot. Both are reset to 1 on every compute, so a divisor built from them is
      /// never zero.
      /// </summary>
      private int _peak_added_library_count, _peak_added_focus_count;
      /// <summary>
      /// One item per day slot, with 366 slots for every year shown; see the layout built in
      /// _Compute.
      /// </summary>
      private List<HistogramItem> _added = new List<HistogramItem>();
      /// <summary>
      /// A single peak covers both the library and the focus counts of the loudness buckets.
      /// </summary>
      private int _peak_loudnessrange_count;
      /// <summary>
      /// Always 20 buckets, indexed 0 to 19 after a compute.
      /// </summary>
      private List<HistogramItem> _loudnessranges = new List<HistogramItem>();
      private int _peak_year_count;
      /// <summary>
      /// Contiguous run of years from min to max, so a bucket's position is its year minus the
      /// first year.
      /// </summary>
      private List<HistogramItem> _years = new List<HistogramItem>();
      /// <summary>
      /// Six cumulative rating buckets. No peak field is kept for them.
      /// </summary>
      private List<HistogramItem> _ratings = new List<HistogramItem>();
      private int _peak_genre_count;
      private List<HistogramItem> _genres = new List<HistogramItem>();
      /// <summary>
      /// For sample rate, bit depth, channel layout and file format, the peak is taken from library
      /// counts only, even though each list keeps only items that have focus counts.
      /// </summary>
      private int _peak_track_sample_rate_count;
      private List<HistogramItem> _track_sample_rates = new List<HistogramItem>();
      private int _peak_track_bits_per_sample_count;
      private List<HistogramItem> _track_bits_per_sample = new List<HistogramItem>();
      private int _peak_track_channel_layout_count;
      private List<HistogramItem> _track_channel_layout = new List<HistogramItem>();
      private int _peak_track_file_format_count;
      private List<HistogramItem> _track_file_formats = new List<HistogramItem>();
      /// <summary>
      /// Peak of the lossy bitrate buckets, which are built from the focus stats alone.
      /// </summary>
      private int _peak_bitrate_count;
      private List<HistogramItem> _bitrates = new List<HistogramItem>();
      private int _peak_composer_count;
      private List<HistogramItem> _composers = new List<HistogramItem>();
      private int _peak_performer_count;
      private List<HistogramItem> _performers = new List<HistogramItem>();
      private int _peak_production_count;
      private List<HistogramItem> _production = new List<HistogramItem>();
      /// <summary>
      /// Peak over the library counts of every library tag, including tags later dropped for having
      /// no focus count.
      /// </summary>
      private int _peak_tag_count;
      private List<HistogramItem> _tags = new List<HistogramItem>();
      private int _peak_label_count;
      private List<HistogramItem> _labels = new List<HistogramItem>();
      
      // Query sequence counters
      private static int _performerqueryseq, _productionqueryseq, _composerqueryseq, _labelqueryseq, _tagqueryseq;

      /// <summary>
      /// Stores the criteria and runs the base initialisation through Init.
      /// </summary>
      public TrackFocusStats(RootBase root, TrackQueryCriteria c) : base(root)
      {
         Init(c);
      }
      
      /// <summary>
      /// A null value makes HasCriteria report false.
      /// </summary>
      private TrackQueryCriteria _criteria;
      /// <summary>
      /// Boolean-flag items rebuilt on each compute. They stay null until the first compute.
      /// </summary>
      private HistogramItem _picks, _live, _mqa, _lyrics;
      
      public HistogramItem Lyrics { get { return _lyrics; } }
      public HistogramItem Picks { get { return _picks; } }
      public HistogramItem Live { get { return _live; } }
      public HistogramItem MQA { get { return _mqa; } }

      public int PeakAddedLibraryCount { get { return _peak_added_library_count; } }
      public int PeakAddedFocusCount { get { return _peak_added_focus_count; } }
      public List<HistogramItem> Added { get { return _added; } }
      public int PeakLoudnessRangeCount { get { return _peak_loudnessrange_count; } }
      public List<HistogramItem> LoudnessRanges { get { return _loudnessranges; } }
      public int PeakYearCount { get { return _peak_year_count; } }
      public List<HistogramItem> Years { get { return _years; } }
      public int PeakGenreCount { get { return _peak_genre_count; } }
      public List<HistogramItem> Genres { get { return _genres; } }
      public int PeakSampleRatesCount { get { return _peak_track_sample_rate_count; } }
      public List<HistogramItem> SampleRates { get { return _track_sample_rates; } }
      public int PeakBitsPerSampleCount { get { return _peak_track_bits_per_sample_count; } }
      public List<HistogramItem> BitsPerSample { get { return _track_bits_per_sample; } }
      public int PeakChannelLayoutCount { get { return _peak_track_channel_layout_count; } }
      public List<HistogramItem> ChannelLayout { get { return _track_channel_layout; } }
      public int PeakFileFormatsCount { get { return _peak_track_file_format_count; } }
      public List<HistogramItem> FileFormats { get { return _track_file_formats; } }
      public int PeakBitRateCount { get { return _peak_bitrate_count; } }
      public List<HistogramItem> BitRates { get { return _bitrates; } }
      public List<HistogramItem> Ratings { get { return _ratings; } }
      public int PeakComposerCount { get { return _peak_composer_count; } }
      public List<HistogramItem> Composers { get { return _composers; } }
      public int PeakPerformerCount { get { return _peak_performer_count; } }
      public List<HistogramItem> Performers { get { return _performers; } }
      public int PeakProductionCount { get { return _peak_production_count; } }
      public List<HistogramItem> Production { get { return _production; } }
      public int PeakLabelCount { get { return _peak_label_count; } }
      public List<HistogramItem> Labels { get { return _labels; } }
      public int PeakTagCount { get { return _peak_tag_count; } }
      public List<HistogramItem> Tags { get { return _tags; } }

      /// <summary>
      /// Returns null until focus stats have been received.
      /// </summary>
      public DataList<HistogramItem<Location>> Locations
      {
         get { return _stats == null ? null : _stats.Locations; }
      }
      
      /// <summary>
      /// Can be called again to point the object at new criteria. The field is set before _Init so
      /// that any HasCriteria or _Query call made afterwards reads the new value.
      /// </summary>
      public void Init(TrackQueryCriteria c)
      {
         this._criteria = c;
         _Init();
      }
      
      protected override TrackQueryInfo _GetWholeStats()
      {
         // The library-wide stats are shared by every instance through the AllTrackFocusStats
         // singleton.
         return AllTrackFocusStats.Instance.Stats;
      }
      protected override void _ConnectWholeLoaded(Action cb)
      {
         AllTrackFocusStats.Instance.Loaded += cb;
      }
      protected override void _DisconnectWholeLoaded(Action cb)
      {
         AllTrackFocusStats.Instance.Loaded -= cb;
      }

      protected override bool HasCriteria()
      {
         return this._criteria != null;
      }

      protected override void _Query(Base.ResultCallback<TrackQueryInfo> cb)
      {
         // Queries under the current account profile. The result reaches the base class through
         // cb.
         _root.Broker.Library.GetTrackQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _criteria, cb);
      }

      protected override void _Load()
      {
         // The subscription and the Load call are paired with the unsubscription and Unload in
         // _Unload, so the two calls must stay balanced.
         AllTrackFocusStats.Instance.Changed += ev_all_changed;
         AllTrackFocusStats.Instance.Load();
      }
      protected override void _Unload()
      {
         AllTrackFocusStats.Instance.Changed -= ev_all_changed;
         AllTrackFocusStats.Instance.Unload();
      }

      /// <summary>
      /// Any change to the library-wide stats recomputes this object's histograms against the new
      /// snapshot.
      /// </summary>
      private void ev_all_changed()
      {
         _ComputeStats();
      }

      protected override void _Compute(Action cb)
      {
         // A countdown of outstanding work. It starts at 1 and is released once at the end of the
         // method, so cb runs only after every histogram has been rebuilt.
         int queries = 1;
         Action cb_done_query = () => { if (--queries != 0) return; cb(); };

         _loudnessranges.Clear();
         // Twenty fixed buckets, valued 0 to 19.
         for (int i = 0; i <= 19; i++)
            _loudnessranges.Add(new HistogramItem { Value = i });
         // With no library loudness data, all buckets stay at zero and focus values are not
         // counted.
         if (_wholestats.LoudnessRange.Count == 0) _peak_loudnessrange_count = 1;
         else
         {
            _peak_loudnessrange_count = 1;
            foreach (var lri in _wholestats.LoudnessRange)
            {
               // Floors the value and clamps it into range. For example, 7.6 goes to bucket 7,
               // 25.0 to bucket 19, and -1.2 floors to -2 and lands in bucket 0.
               int n = Math.Max(0, Math.Min(19, (int)Math.Floor(lri.Value)));
               _loudnessranges[n].LibraryCount += lri.Count;
               // The peak is shared with the focus pass below, so both series draw on one scale.
               int c = _peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, _loudnessranges[n].LibraryCount);
            }

            foreach (var lri in _stats.LoudnessRange)
            {
               int n = Math.Max(0, Math.Min(19, (int)Math.Floor(lri.Value)));
               _loudnessranges[n].FocusCount += lri.Count;
               int c = _peak_loudnessrange_count = Math.Max(_peak_loudnessrange_count, _loudnessranges[n].FocusCount);
            }
         }

         // Sentinel values. They are only replaced once a year is seen.
         int min = int.MaxValue, max = int.MinValue;
         // No library years: the list is emptied and min and max are marked -1.
         if (_wholestats.Years.Count == 0) { _years.Clear(); min = -1; max = -1; _peak_year_count = 1; }
         else
         {
            _peak_year_count = 1;
            foreach (var yi in _wholestats.Years)
            {
               _peak_year_count = Math.Max(_peak_year_count, yi.Count);
               // Clamps the range to 1901 through next year. Values outside it can widen neither
               // end.
               min = Math.Max(1901, Math.Min(min, yi.Value));
               max = Math.Min(DateTime.Now.Year + 1, Math.Max(max, yi.Value));
            }

            foreach (var yi in _stats.Years)
            {
               _peak_year_count = Math.Max(_peak_year_count, yi.Count);
               min = Math.Max(1901, Math.Min(min, yi.Value));
               max = Math.Min(DateTime.Now.Year + 1, Math.Max(max, yi.Value));
            }

            // Covers spans of two or fewer years. It also covers the case where every year is
            // before 1901: min then stays at 1901 while max falls below it, so max - min is
            // negative.
            if (min == int.MaxValue || max == int.MinValue || max - min <= 1)
            {
               _years.Clear();
               _peak_year_count = 1;
            }
            else
            {
               _years.Clear();
               // Widens short ranges to 31 buckets. For example, with min 2005 and max 2020, the
               // span of 15 is under 30, so min becomes 1990 and buckets run from 1990 to 2020.
               if (max - min < 30)
                  min = max - 30;
               for (int i = min; i <= max; i++)
                  _years.Add(new HistogramItem { Value = i });
               // Counts are assigned, not added, so if a year appears twice the later entry wins.
               foreach (var yi in _wholestats.Years)
               {
                  if (yi.Value < 1901) continue;
                  if (yi.Value > (DateTime.Now.Year + 1)) continue;
                  // Guard for years at or beyond the last bucket. Years below 1901 are already
                  // skipped, and min is never above any remaining year, so the index cannot be
                  // negative.
                  if ((yi.Value - min) >= _years.Count) continue;
                  _years[yi.Value - min].LibraryCount = yi.Count;
               }

               foreach (var yi in _stats.Years)
               {
                  if (yi.Value < 1901) continue;
                  if (yi.Value > (DateTime.Now.Year + 1)) continue;
                  if ((yi.Value - min) >= _years.Count) continue;
                  _years[yi.Value - min].FocusCount = yi.Count;
               }
            }
         }

         // If the library has no import dates, the list stays empty and both peaks remain 1.
         _added.Clear(); _peak_added_library_count = 1; _peak_added_focus_count = 1;
         // Zero-based index of today within the current year, matching DayOfYear - 1 below.
         int doy = DateTime.Now.DayOfYear - 1;
         if (_wholestats.ImportDate.Count > 0)
         {
            int minyear = DateTime.Now.Year;
            foreach (var dri in _wholestats.ImportDate)
               minyear = Math.Min(dri.Value.ToDateTime().Year, minyear);
            // Keeps between two and four years on screen. If the earliest import is this year,
            // minyear becomes last year. If it is ten years ago, minyear becomes three years ago.
            minyear = Math.Max(DateTime.Now.Year - 3, Math.Min(minyear, DateTime.Now.Year - 1));
            for (int year = minyear; year <= DateTime.Now.Year; year++)
            {
               // Each year gets its real day count, plus one padding slot after the last day in
               // non-leap years, so every year takes exactly 366 slots.
               int c = (DateTime.IsLeapYear(year) ? 1 : 0) + 365;
               for (int i = 0; i < c; i++)
               {
                  var date = new DateTime(year, 1, 1);
                  date = date.AddDays(i);
                  // Days after today in the current year are empty date slots, so the axis extends
                  // to year end without dates.
                  if (year == DateTime.Now.Year && i > doy)
                     _added.Add(new HistogramItem { Value = new NullDate() });
                  else
                     _added.Add(new HistogramItem { Value = new NullDate(date) });
               }
               if (c == 365) _added.Add(new HistogramItem { Value = new NullDate() });
            }
            foreach (var dri in _wholestats.ImportDate)
            {
               var date = dri.Value.ToDateTime();
               // Fixed 366-slot stride. For example, the 40th day of the second year shown maps to
               // 366 + 39 = 405. In a non-leap year the last day is at slot 364 and the padding at
               // 365.
               int index = (date.Year - minyear)*366 + date.DayOfYear - 1;
               // Dates before minyear give a negative index and are skipped.
               if (index >= _added.Count || index < 0) continue;
               _added[index].LibraryCount += dri.Count;
               _peak_added_library_count = Math.Max(_peak_added_library_count, _added[index].LibraryCount);
            }
            foreach (var dri in _stats.ImportDate)
            {
               var date = dri.Value.ToDateTime();
               int index = (date.Year - minyear)*366 + date.DayOfYear - 1;
               if (index >= _added.Count || index < 0) continue;
               _added[index].FocusCount += dri.Count;
               _peak_added_focus_count = Math.Max(_peak_added_focus_count, _added[index].FocusCount);
            }
         }

         _ratings.Clear();
         // Rating buckets are valued 0 to 5.
         for (int i = 0; i < 6; i++)
            _ratings.Add(new HistogramItem { Value = i });
         // Focus ratings are counted only when the library has rating data.
         if (_wholestats.Ratings.Count > 0)
         {
            foreach (var ri in _wholestats.Ratings)
            {
               // A rating of 0 contributes to no bucket.
               if (ri.Value == 0) continue;

               // Adds the count to every bucket below n, so each bucket holds tracks rated at
               // least that level. For example, 7 gives n = 3 and fills buckets 0 to 2, while 2
               // gives n = 1 and fills bucket 0 only.
               int n = ri.Value < 4 ? 1 : ri.Value / 2;
               for (int index = n - 1; index >= 0; index--)
                  _ratings[index].LibraryCount += ri.Count;
            }
            foreach (var ri in _stats.Ratings)
            {
               if (ri.Value == 0) continue;

               int n = ri.Value < 4 ? 1 : ri.Value / 2;
               for (int index = n - 1; index >= 0; index--)
                  _ratings[index].FocusCount += ri.Count;
            }
         }
         
         // True only when criteria exist and the genre mode is Or. It is passed on to
         // BuildIntersection and also enables the fallback below.
         bool criteria_genre_only = this._criteria != null && this._criteria.GenresMode == CriteriaMode.Or;
         var genres_tl = _wholestats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();
         var genres_tlf = _stats.ToplevelGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();
         // In Or mode with no library top-level genres, the parentless entries of the focus
         // AllGenres list stand in for the library list.
         if (criteria_genre_only && !genres_tl.Any())
         {
            var genres_all = _stats.AllGenres ?? Enumerable.Empty<HistogramItem<GenreLite>>();
            if (genres_all.Any())
               genres_tl = genres_all.Where(x => x.Value != null && x.Value.Parent == null);
         }
         // Genres are matched by name.
         BuildIntersection(genres_tl, genres_tlf, ref _genres, ref _peak_genre_count,
            (GenreLite g) => { return g.Name; }, criteria_genre_only);
         
         _track_sample_rates.Clear();
         _peak_track_sample_rate_count = 1;
         
         // Add items matching the current focus.
         {
            // Starts with every library value. Each focus value is removed as it is handled, so
            // what remains are values found only in the library.
            var used = new HashSet<int>(_wholestats.SampleRate.Select(g => g.Value));
            // Visits focus items by ascending count. The list is re-sorted at the end, so this
            // order does not reach callers.
            foreach (HistogramItem<int> g in _stats.SampleRate.OrderBy(x => x.Count))
            {
               used.Remove(g.Value);
               var d = _wholestats.SampleRate.Where(x => x.Value == g.Value).FirstOrDefault();
               var hi = new HistogramItem { Value = g.Value, FocusCount = g.Count, LibraryCount = d == null ? 0 : d.Count };
               _track_sample_rates.Add(hi);
               // The peak follows library counts only, including library-only items that the final
               // filter drops.
               _peak_track_sample_rate_count = Math.Max(_peak_track_sample_rate_count, hi.LibraryCount);
            }
            // Library-only values are added with a focus count of 0.
            foreach (int g in used)
            {
               var d = _wholestats.SampleRate.Where(x => x.Value == g).FirstOrDefault();
               var hi = new HistogramItem { Value = g, FocusCount = 0, LibraryCount = d == null ? 0 : d.Count };
               _track_sample_rates.Add(hi);
               _peak_track_sample_rate_count = Math.Max(_peak_track_sample_rate_count, hi.LibraryCount);
            }
            // Keeps only items present in the focus. They are ordered by focus count descending,
            // then priority, then numeric value.
            _track_sample_rates = _track_sample_rates
               .Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount)
               .ThenByDescending(hi => hi.IsPriority)
               .ThenBy(x => (int)x.Value).ToList();
         }
         
         _track_bits_per_sample.Clear();
         _peak_track_bits_per_sample_count = 1;
         
         // Add items matching the current focus.
         {
            var used = new HashSet<int>(_wholestats.BitsPerSample.Select(g => g.Value));
            foreach (HistogramItem<int> g in _stats.BitsPerSample.OrderBy(x => x.Count))
            {
               used.Remove(g.Value);
               var d = _wholestats.BitsPerSample.Where(x => x.Value == g.Value).FirstOrDefault();
               var hi = new HistogramItem { Value = g.Value, FocusCount = g.Count, LibraryCount = d == null ? 0 : d.Count };
               _track_bits_per_sample.Add(hi);
               _peak_track_bits_per_sample_count = Math.Max(_peak_track_bits_per_sample_count, hi.LibraryCount);
            }
            foreach (int g in used)
            {
               var d = _wholestats.BitsPerSample.Where(x => x.Value == g).FirstOrDefault();
               var hi = new HistogramItem { Value = g, FocusCount = 0, LibraryCount = d == null ? 0 : d.Count };
               _track_bits_per_sample.Add(hi);
               _peak_track_bits_per_sample_count = Math.Max(_peak_track_bits_per_sample_count, hi.LibraryCount);
            }
            _track_bits_per_sample = _track_bits_per_sample
               .Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount)
               .ThenByDescending(hi => hi.IsPriority)
               .ThenBy(x => (int)x.Value).ToList();
         }
         
         _track_channel_layout.Clear();
         _peak_track_channel_layout_count = 1;
         
         // Add items matching the current focus.
         if (_wholestats.ChannelLayout != null)
         {
            var used = new HashSet<string>(_wholestats.ChannelLayout.Select(g => g.Value));
            foreach (var g in _stats.ChannelLayout.OrderBy(x => x.Count))
            {
               used.Remove(g.Value);
               var d = _wholestats.ChannelLayout.Where(x => x.Value == g.Value).FirstOrDefault();
               var hi = new HistogramItem { Value = g.Value, FocusCount = g.Count, LibraryCount = d == null ? 0 : d.Count };
               _track_channel_layout.Add(hi);
               _peak_track_channel_layout_count = Math.Max(_peak_track_channel_layout_count, hi.LibraryCount);
            }
            foreach (string g in used)
            {
               var d = _wholestats.ChannelLayout.Where(x => x.Value == g).FirstOrDefault();
               var hi = new HistogramItem { Value = g, FocusCount = 0, LibraryCount = d == null ? 0 : d.Count };
               _track_channel_layout.Add(hi);
               _peak_track_channel_layout_count = Math.Max(_peak_track_channel_layout_count, hi.LibraryCount);
            }
            _track_channel_layout = _track_channel_layout
               .Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount)
               .ThenByDescending(hi => hi.IsPriority)
               .ThenBy(x => (string)x.Value).ToList();
         }
         
         _track_file_formats.Clear();
         _peak_track_file_format_count = 1;
         
         // Add items matching the current focus.
         {
            var used = new HashSet<FileFormat>(_wholestats.FileFormat.Select(g => g.Value));
            foreach (HistogramItem<FileFormat> g in _stats.FileFormat.OrderBy(x => x.Count))
            {
               used.Remove(g.Value);
               var d = _wholestats.FileFormat.Where(x => x.Value == g.Value).FirstOrDefault();
               var hi = new HistogramItem { Value = g.Value, FocusCount = g.Count, LibraryCount = d == null ? 0 : d.Count };
               _track_file_formats.Add(hi);
               _peak_track_file_format_count = Math.Max(_peak_track_file_format_count, hi.LibraryCount);
            }
            foreach (FileFormat f in used)
            {
               var d = _wholestats.FileFormat.Where(x => x.Value == f).FirstOrDefault();
               var hi = new HistogramItem { Value = f, FocusCount = 0, LibraryCount = d == null ? 0 : d.Count };
               _track_file_formats.Add(hi);
               _peak_track_file_format_count = Math.Max(_peak_track_file_format_count, hi.LibraryCount);
            }
            _track_file_formats = _track_file_formats
               .Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount)
               .ThenByDescending(hi => hi.IsPriority)
               .ThenBy(x => (FileFormat)x.Value).ToList();
         }

         // Built only from focus lossy bitrates. The library stats are not read for this
         // histogram.
         int bmin = int.MaxValue, bmax = int.MinValue;
         if (_stats.LossyBitRate.Count == 0) { _bitrates.Clear(); bmin = -1; bmax = -1; _peak_bitrate_count = 1; }
         else
         {
            _peak_bitrate_count = 1;
            foreach (var yi in _stats.LossyBitRate)
            {
               _peak_bitrate_count = Math.Max(_peak_bitrate_count, yi.Count);
               bmin = Math.Min(bmin, yi.Value);
               bmax = Math.Max(bmax, yi.Value);
            }

            if (bmin == int.MaxValue || bmax == int.MinValue)
            {
               _bitrates.Clear();
               _peak_bitrate_count = 1;
            }
            else
            {
               _bitrates.Clear();
               // One bucket per integer from bmin to bmax. For example, values 128 and 320 give
               // 193 buckets, and 320 lands at index 192.
               for (int i = bmin; i <= bmax; i++)
                  _bitrates.Add(new HistogramItem { Value = i });
               foreach (var yi in _stats.LossyBitRate)
               {
                  // Focus counts are stored in LibraryCount, and FocusCount stays 0 for every
                  // bitrate bucket.
                  _bitrates[yi.Value - bmin].LibraryCount = yi.Count;
               }
            }
         }

         // Flag items always carry the value true and hold the library and focus counts of tracks
         // with that property.
         _picks = new HistogramItem { Value = true, LibraryCount = _wholestats.IsPickCount, FocusCount = _stats.IsPickCount };
         _live = new HistogramItem { Value = true, LibraryCount = _wholestats.IsLiveCount, FocusCount = _stats.IsLiveCount };
         _mqa = new HistogramItem { Value = true, LibraryCount = _wholestats.IsMQACount, FocusCount = _stats.IsMQACount };
         _lyrics = new HistogramItem { Value = true, LibraryCount = _wholestats.HasLyricsCount, FocusCount = _stats.HasLyricsCount };

         // Composers, performers and production are matched by name.
         BuildIntersection(_wholestats.Composers, _stats.Composers, ref _composers, ref _peak_composer_count, (PerformerLite p) => { return p.Name; }, false);
         BuildIntersection(_wholestats.Performers, _stats.Performers, ref _performers, ref _peak_performer_count, (PerformerLite p) => { return p.Name; }, false);
         BuildIntersection(_wholestats.Production, _stats.Production, ref _production, ref _peak_production_count, (PerformerLite p) => { return p.Name; }, false);
         // Labels are plain strings, so no key selector is passed.
         BuildIntersection<string>(_wholestats.Labels, _stats.Labels, ref _labels, ref _peak_label_count, null, false);

         _tags.Clear();
         _peak_tag_count = 1;
         {
            // Library tags drive the list, so a tag present only in the focus stats is not listed.
            foreach (var wi in _wholestats.Tags)
            {
               // Linear search per library tag, matching the focus tag by value.
               var ti = _stats.Tags.Where(x => x.Value == wi.Value).FirstOrDefault();
               HistogramItem hi;
               if (ti == null)
                  hi = new HistogramItem { Value = wi.Value, FocusCount = 0, LibraryCount = wi.Count };
               else
                  hi = new HistogramItem { Value = wi.Value, FocusCount = ti.Count, LibraryCount = wi.Count };
               _tags.Add(hi);
               _peak_tag_count = Math.Max(_peak_tag_count, hi.LibraryCount);
            }
            // Keeps tags with focus counts, ordered by focus count descending, then priority, then
            // tag name.
            _tags = _tags.Where(hi => hi.FocusCount > 0).OrderByDescending(hi => hi.FocusCount).ThenByDescending(hi => hi.IsPriority).ThenBy(hi => ((TagLite)hi.Value).Name).ToList();
            // Index records each tag's position after sorting, starting at 0.
            int index = 0;
            foreach (var hi in _tags)
            {
               hi.Index = index++;
            }
         }

         // Releases the single pending count, so the compute callback runs here, synchronously.
         cb_done_query();
      }

      /// <summary>
      /// Returns the focus count of the first genre with exactly this name. It returns 0 when no
      /// focus stats exist or no genre matches.
      /// </summary>
      public int GetGenreCount(string genre)
      {
         if (_stats == null) return 0;
         foreach (var gi in _stats.AllGenres)
            if (gi.Value.Name == genre) return gi.Count;
         return 0;
      }

      /// <summary>
      /// Results go to cb as a status string plus a list. The list is null when the lookup failed,
      /// was overridden or was disposed.
      /// </summary>
      public void GetPerformers(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
      {
         // The sequence counter is static, so a newer performer lookup from any instance overrides
         // this one.
         int seq = ++_performerqueryseq;
         Action search = () =>
         {
            _stats.GetPerformers(filter, res =>
            {
               // A reply that arrives after a newer lookup started is reported as "Overridden",
               // and its data is dropped.
               if (seq != _performerqueryseq) { cb("Overridden", null); return; }
               // Keeps entries with a count of at least 1, ordered by count descending, then
               // priority, then name.
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
            });
         };
         // The base DoGetWork is given both the search and an action that reports "Disposed" with
         // no list.
         DoGetWork(search, () => { cb("Disposed", null); } );
      }

      /// <summary>
      /// Same pattern as GetPerformers, using the production counter and query.
      /// </summary>
      public void GetProduction(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
      {
         int seq = ++_productionqueryseq;
         Action search = () =>
         {
            _stats.GetProduction(filter, res =>
            {
               if (seq != _productionqueryseq) { cb("Overridden", null); return; }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
            });
         };
         DoGetWork(search, () => { cb("Disposed", null); });
      }

      /// <summary>
      /// Same pattern as GetPerformers, using the composer counter and query.
      /// </summary>
      public void GetComposers(string filter, Action<string, IList<HistogramItem<PerformerLite>>> cb)
      {
         int seq = ++_composerqueryseq;
         Action search = () =>
         {
            _stats.GetComposers(filter, res =>
            {
               if (seq != _composerqueryseq) { cb("Overridden", null); return; }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
            });
         };
         DoGetWork(search, () => { cb("Disposed", null); });
      }

      /// <summary>
      /// Same pattern as GetPerformers for labels. Labels are plain strings, so the final sort uses
      /// the label itself.
      /// </summary>
      public void GetLabels(string filter, Action<string, IList<HistogramItem<string>>> cb)
      {
         int seq = ++_labelqueryseq;
         Action search = () =>
         {
            _stats.GetLabels(filter, res =>
            {
               if (seq != _labelqueryseq) { cb("Overridden", null); return; }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value).ToList() : null);
            });
         };
         DoGetWork(search, () => { cb("Disposed", null); });
      }

      /// <summary>
      /// Same pattern as GetPerformers for tags, with ties sorted by tag name.
      /// </summary>
      public void GetTags(string filter, Action<string, IList<HistogramItem<TagLite>>> cb)
      {
         int seq = ++_tagqueryseq;
         Action search = () =>
         {
            _stats.GetTags(filter, res =>
            {
               if (seq != _tagqueryseq) { cb("Overridden", null); return; }
               cb(res.Status, res.IsSuccess ? res.Value.Where( x => x.Count >= 1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);
            });
         };
         DoGetWork(search, () => { cb("Disposed", null); });
      }

      /// <summary>
      /// Null until focus stats exist. The helpers below receive this value as is.
      /// </summary>
      public IList<HistogramItem<GenreLite>> AllGenres
      {
         get { return _stats?.AllGenres; }
      }

      /// <summary>
      /// Delegates to FocusStatsUtils using the focus AllGenres list.
      /// </summary>
      public bool HasSubgenres(string genre)
      {
         return FocusStatsUtils.HasSubgenres(AllGenres, genre);
      }

      /// <summary>
      /// Delegates to FocusStatsUtils, passing the focus genres, the parent genre name and the sort
      /// method.
      /// </summary>
      public IList<HistogramItem<GenreLite>> GetSubgenres(string genre, string sortmethod)
      {
         return FocusStatsUtils.GetSubgenres(AllGenres, genre, sortmethod);
      }
      
      /// <summary>
      /// Delegates to FocusStatsUtils, passing the focus genres and the sort method.
      /// </summary>
      public IList<HistogramItem<GenreLite>> GetGenres(string sortmethod)
      {
         return FocusStatsUtils.GetGenres(AllGenres, sortmethod);
      }
   }
}
