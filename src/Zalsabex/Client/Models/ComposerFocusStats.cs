/*
 * Builds composer histograms for one focus by merging a query filtered by criteria with
 * whole-library statistics held in the shared AllComposerFocusStats singleton. The overrides plug
 * into FocusStats. Init stores the criteria, _Load subscribes to and loads the singleton, _Query
 * fetches the focused data for the current profile, and _Compute merges both into sorted lists and
 * peak counts that the properties expose. Filtered lookups such as GetDeathPlaces go through
 * DoGetWork and use static sequence counters to discard stale replies. A Changed event from the
 * singleton triggers a recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Base;

namespace Zalsabex.Client.Models
{
   public class ComposerFocusStats : FocusStats<PerformerQueryInfo>
   {
      /// <summary>
      /// Calls Init at once, so the criteria are stored before the instance is used.
      /// </summary>
      public ComposerFocusStats(RootBase root, PerformerQueryCriteria c) : base(root)
      {
         this.Init(c);
      }

      /// <summary>
      /// Init can be called again with new criteria. It replaces _criteria before calling the
      /// inherited _Init, so any work started there sees the new value.
      /// </summary>
      public void Init(PerformerQueryCriteria c)
      {
         _criteria = c;
         _Init();
      }

      override protected PerformerQueryInfo _GetWholeStats()
      {
         // Every instance reads the same singleton, so whole-library stats are shared and never
         // re-queried per focus.
         return AllComposerFocusStats.Instance.Stats; 
      }
      override protected void _ConnectWholeLoaded(Action cb)
      {
         AllComposerFocusStats.Instance.Loaded += cb;
      }
      override protected void _DisconnectWholeLoaded(Action cb)
      {
         AllComposerFocusStats.Instance.Loaded -= cb;
      }

      /// <summary>
      /// A null criteria object counts as having no criteria.
      /// </summary>
      override protected bool HasCriteria()
      {
         return (_criteria != null);
      }

      override protected void _Query(ResultCallback<PerformerQueryInfo> cb)
      {
         // Scopes the query to the current profile's id and passes the caller's callback straight
         // through.
         _root.Broker.Library.GetPerformerQueryInfo(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _criteria, cb);
      }

      override protected void _Load()
      {
         // Subscribing before Load means a Changed event raised during Load still reaches
         // ev_all_changed.
         AllComposerFocusStats.Instance.Changed += ev_all_changed;
         AllComposerFocusStats.Instance.Load();
      }

      override protected void _Unload()
      {
         // Mirrors _Load in reverse order, so each _Load should be balanced by one _Unload.
         AllComposerFocusStats.Instance.Changed -= ev_all_changed;
         AllComposerFocusStats.Instance.Unload();
      }

      private void ev_all_changed()
      {
         _ComputeStats();
      }

      override protected void _Compute(Action cb)
      {
         // Counts the work still pending. It starts at 1 for the synchronous pass, and ev_done
         // calls cb only when the count drops to 0, so cb runs exactly once.
         int queries = 1;
         Action ev_done = () =>
         {
            if (--queries != 0)
            {
               return;
            }
            cb();
         };

         // Genres (only top-level genres are kept)
         _genres.Clear();
         // The peak starts at 1 and is taken over every item before zero counts are filtered out.
         // Focus counts 0,0 give a peak of 1, and 4,2 give 4, so the peak is never 0 after a
         // compute.
         _peak_genre_count = 1;
         int idx = 0;
         foreach( HistogramItem<GenreLite> wg in _wholestats.ToplevelGenres)
         {
            // The object casts make this a reference comparison, so a genre counts only if the
            // focused stats hold the same instance. Otherwise it gets FocusCount 0.
            HistogramItem<GenreLite> ag = _stats.ToplevelGenres.Where( x => (object)x.Value == (object)wg.Value ).FirstOrDefault();
            HistogramItem hi;
            if (ag == null)
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = 0, LibraryCount = wg.Count, IsPriority = (ag?.IsPriority==true||wg?.IsPriority==true) };
            }
            else
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = ag.Count, LibraryCount = wg.Count, IsPriority = (ag?.IsPriority==true||wg?.IsPriority==true) };
            }
            _genres.Add(hi);
            _peak_genre_count = Math.Max(_peak_genre_count, hi.FocusCount);
         }
         // Drops zero-count genres, then sorts by focus count, then priority items first, then by
         // name. For example, counts 5, 3 (priority), 3 and 0 become 5, then 3 (priority), then 3.
         _genres = _genres.Where(hi => hi.FocusCount>0).OrderByDescending(hi => hi.FocusCount).ThenByDescending( hi => hi.IsPriority ).ThenBy( hi => ((GenreLite)hi.Value).Name ).ToList();
         idx = 0;
         foreach (HistogramItem hi in _genres)
         {
             // Index records the position after sorting.
             hi.Index = idx++;
         }

         // Periods
         _periods.Clear();
         _peak_period_count = 1;
         idx = 0;
         foreach( HistogramItem<string> wg in _wholestats.Periods)
         {
            // Periods are strings, so this match is by value, not by reference.
            HistogramItem<string> ag = _stats.Periods.Where( x => x.Value == wg.Value ).FirstOrDefault();
            HistogramItem hi;
            if (ag == null)
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = 0, LibraryCount = wg.Count, IsPriority = (ag?.IsPriority==true||wg?.IsPriority==true) };
            }
            else
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = ag.Count, LibraryCount = wg.Count, IsPriority = (ag?.IsPriority==true||wg?.IsPriority==true) };
            }
            _periods.Add(hi);
            _peak_period_count = Math.Max(_peak_period_count, hi.FocusCount);
         }
         // Ties in count and priority are broken by the period string itself.
         _periods = _periods.Where(hi => hi.FocusCount>0).OrderByDescending(hi => hi.FocusCount).ThenByDescending( hi => hi.IsPriority ).ThenBy( x => x.Value ).ToList();
         idx = 0;
         foreach (HistogramItem hi in _periods)
         {
             hi.Index = idx++;
         }

         // DeathPlaces
         BuildIntersection<string>(_wholestats.DeathPlaces, _stats.DeathPlaces, ref _deathplaces, ref _peak_deathplace_count);
         // BirthPlaces
         BuildIntersection<string>(_wholestats.BirthPlaces, _stats.BirthPlaces, ref _birthplaces, ref _peak_birthplace_count);

         // Countries
         BuildIntersection<string>(_wholestats.Countries, _stats.Countries, ref _countries, ref _peak_country_count);

         // PerformerTags
         _performertags.Clear();
         _peak_performertag_count = 1;
         idx = 0;
         foreach( HistogramItem<TagLite> wg in _wholestats.PerformerTags)
         {
            HistogramItem<TagLite> ag = _stats.PerformerTags.Where( x => (object)x.Value == (object)wg.Value ).FirstOrDefault();
            HistogramItem hi;
            if (ag == null)
            {
               // Tag items set no IsPriority here, so the priority sort key takes whatever
               // HistogramItem holds by default.
               hi = new HistogramItem { Value = wg.Value, FocusCount = 0, LibraryCount = wg.Count };
            }
            else
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = ag.Count, LibraryCount = wg.Count };
            }
            _performertags.Add(hi);
            _peak_performertag_count = Math.Max(_peak_performertag_count, hi.FocusCount);
         }
         _performertags = _performertags.Where(hi => hi.FocusCount>0).OrderByDescending(hi => hi.FocusCount).ThenByDescending( hi => hi.IsPriority ).ThenBy( hi => ((TagLite)hi.Value).Name ).ToList();
         idx = 0;
         foreach (HistogramItem hi in _performertags)
         {
             hi.Index = idx++;
         }

         // ComposerTags
         _composertags.Clear();
         _peak_composertag_count = 1;
         idx = 0;
         foreach( HistogramItem<TagLite> wg in _wholestats.ComposerTags)
         {
            // Composer tags follow the same reference-matching and sorting steps as performer
            // tags.
            HistogramItem<TagLite> ag = _stats.ComposerTags.Where( x => (object)x.Value == (object)wg.Value ).FirstOrDefault();
            HistogramItem hi;
            if (ag == null)
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = 0, LibraryCount = wg.Count };
            }
            else
            {
               hi = new HistogramItem { Value = wg.Value, FocusCount = ag.Count, LibraryCount = wg.Count };
            }
            _composertags.Add(hi);
            _peak_composertag_count = Math.Max(_peak_composertag_count, hi.FocusCount);
         }
         _composertags = _composertags.Where(hi => hi.FocusCount>0).OrderByDescending(hi => hi.FocusCount).ThenByDescending( hi => hi.IsPriority ).ThenBy( hi => ((TagLite)hi.Value).Name ).ToList();
         idx = 0;
         foreach (HistogramItem add in _composertags)
         {
             add.Index = idx++;
         }

         // ev_done runs synchronously at the end, so cb fires before _Compute returns.
         ev_done();
      }

      /// <summary>
      /// Searches AllGenres, not only the top-level genres, and returns the count of the first name
      /// match. It returns 0 when no stats have loaded or no genre matches.
      /// </summary>
      public int GetGenreCount(string genre)
      {
         if (_stats==null)
         {
            return 0;
         }
         foreach (HistogramItem<GenreLite> g in _stats.AllGenres)
         {
            if (g.Value.Name == genre)
            {
                return g.Count;
            }
         }
         return 0;
      }
      
      public void GetDeathPlaces(string filter, Action<string, IList<HistogramItem<string>>> cb)
      {
         // The counter is static, so a later GetDeathPlaces call on any instance makes this reply
         // stale.
         int seq = ++_deathplacequeryseq;
         Action ev_do = () =>
         {
            _stats.GetDeathPlaces(filter, (res) =>
            {
               if (seq != _deathplacequeryseq)
               {
                  // A stale reply reports "Overridden" with a null list instead of the results.
                  cb("Overridden", null);
                  return;
               }
               // On success, keeps items with a count of at least 1, sorted by count, then
               // priority, then place name. On failure, passes the status with a null list.
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count>=1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value).ToList() : null);
            });
         };

         // If DoGetWork does not run ev_do, the fallback reports "Disposed" with a null list.
         DoGetWork(ev_do, () =>
         {
            cb("Disposed", null);
         });
      }

      public void GetBirthPlaces(string filter, Action<string, IList<HistogramItem<string>>> cb)
      {
         int seq = ++_birthplacequeryseq;
         Action ev_do = () =>
         {
            _stats.GetBirthPlaces(filter, (res) =>
            {
               if (seq != _birthplacequeryseq)
               {
                  cb("Overridden", null);
                  return;
               }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count>=1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value).ToList() : null);
            });
         };

         DoGetWork(ev_do, () =>
         {
            cb("Disposed", null);
         });
      }

      public void GetCountries(string filter, Action<string, IList<HistogramItem<string>>> cb)
      {
         int seq = ++_countryqueryseq;
         Action ev_do = () =>
         {
            _stats.GetCountries(filter, (res) =>
            {
               if (seq != _countryqueryseq)
               {
                  cb("Overridden", null);
                  return;
               }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count>=1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value).ToList() : null);
            });
         };

         DoGetWork(ev_do, () =>
         {
            cb("Disposed", null);
         });
      }

      public void GetTags(string filter, Action<string, IList<HistogramItem<TagLite>>> cb)
      {
         int seq = ++_tagqueryseq;
         Action ev_do = () =>
         {
            // Queries composer tags and breaks sort ties by tag name rather than by the tag
            // object.
            _stats.GetComposerTags(filter, (res) =>
            {
               if (seq != _tagqueryseq)
               {
                  cb("Overridden", null);
                  return;
               }
               cb(res.Status, res.IsSuccess ? res.Value.Where(x => x.Count>=1).OrderByDescending(x => x.Count).ThenByDescending(x => x.IsPriority).ThenBy(x => x.Value.Name).ToList() : null);   
            });
         };

         DoGetWork(ev_do, () =>
         {
            cb("Disposed", null);
         });
      }

      public int PeakPeriodCount { get { return _peak_period_count; } }
      /// <summary>
      /// Each _Compute assigns a new list to these fields, so a reference read earlier does not
      /// show later results.
      /// </summary>
      public List<HistogramItem> Periods { get { return _periods; } }
      public int PeakComposerTagCount { get { return _peak_composertag_count; } }
      public List<HistogramItem> ComposerTags { get { return _composertags; } }
      public int PeakPerformerTagCount { get { return _peak_performertag_count; } }
      public List<HistogramItem> PerformerTags { get { return _performertags; } }
      public int PeakBirthPlaceCount { get { return _peak_birthplace_count; } }
      public List<HistogramItem> BirthPlaces { get { return _birthplaces; } }
      public int PeakDeathPlaceCount { get { return _peak_deathplace_count; } }
      public List<HistogramItem> DeathPlaces { get { return _deathplaces; } }
      public int PeakCountryCount { get { return _peak_country_count; } }
      public List<HistogramItem> Countries { get { return _countries; } }
      public int PeakGenreCount { get { return _peak_genre_count; } }
      public List<HistogramItem> Genres { get { return _genres; } }

      /// <summary>
      /// Returns null until stats exist. The genre helpers below receive that null unchanged.
      /// </summary>
      public IList<HistogramItem<Broker.Api.GenreLite>> AllGenres { get { return _stats?.AllGenres; }}
      public bool HasSubgenres(string genre) { return FocusStatsUtils.HasSubgenres(AllGenres, genre); }
      public IList<HistogramItem<Broker.Api.GenreLite>> GetSubgenres(string genre, string sortmethod) { return FocusStatsUtils.GetSubgenres( AllGenres, genre, sortmethod ); }
      public IList<HistogramItem<Broker.Api.GenreLite>> GetGenres(string sortmethod) { return FocusStatsUtils.GetGenres( AllGenres, sortmethod ); }
      /// <summary>
      /// Returns null before any focused stats have loaded.
      /// </summary>
      public DataList<HistogramItem<Location>> Locations{ get
      {
         if (_stats==null)
         {
            return null;
         }
         return _stats.Locations;
      }}
      
      PerformerQueryCriteria _criteria;
      /// <summary>
      /// These sequence counters are shared by all instances, one per lookup kind.
      /// </summary>
      static int _deathplacequeryseq = 0;
      static int _birthplacequeryseq = 0;
      static int _countryqueryseq = 0;
      static int _tagqueryseq = 0;
      /// <summary>
      /// Peaks stay 0 and lists stay empty until the first _Compute.
      /// </summary>
      int _peak_period_count = 0;
      List<HistogramItem> _periods = new List<HistogramItem>();
      int _peak_composertag_count = 0;
      List<HistogramItem> _composertags = new List<HistogramItem>();
      int _peak_performertag_count = 0;
      List<HistogramItem> _performertags = new List<HistogramItem>();
      int _peak_birthplace_count = 0;
      List<HistogramItem> _birthplaces = new List<HistogramItem>();
      int _peak_deathplace_count = 0;
      List<HistogramItem> _deathplaces = new List<HistogramItem>();
      int _peak_country_count = 0;
      List<HistogramItem> _countries = new List<HistogramItem>();
      int _peak_genre_count = 0;
      List<HistogramItem> _genres = new List<HistogramItem>();
   }
}
