/*
 * Builds the rows of an album's track list and works out which credits they share. The constructor
 * stores the tracks and their disc numbers. ComputeTrackInfo then walks the tracks in order and
 * emits disc headers, plain tracks, and single-part and multi-part performance lines, each with a
 * ComputedTrackInfo built from its track's credits. ComputeAllTrackInfo moves credits common to
 * every line up to the album level, and credits common to a performance's parts up to that
 * performance's line, clearing them from the lines below. After that the new lines are published,
 * the cached disc runs and show-set flag are reset, and the root is notified. The disc ruler
 * members read the published lines lazily and cache their results until the next recompute.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zendazo.Runtime;
using System;
using QuameRio;
using Eldelin;


namespace Zalsabex.Client.Models
{
  /// <summary>
  /// Holds one album's tracks and the display lines derived from them. Nothing is displayable until
  /// ComputeTrackInfo has run, because the lines start as an empty list.
  /// </summary>
  public class TrackListing
  {
    /// <summary>
    /// Supplies ShowHidden for filtering tracks and receives NotifyChanged at the end of every
    /// ComputeTrackInfo.
    /// </summary>
    RootBase _root;
    /// <summary>
    /// May be null: the ruler mode and ruler mark check for that and return None or null.
    /// </summary>
    Album _album;

    /// <summary>
    /// Distinct MediaNumber values of every track passed in, hidden ones included, so the disc
    /// count ignores ShowHidden; tracks on media 1, 1, 2 give a count of 2.
    /// </summary>
    HashSet<int> _discnumbers = new HashSet<int>();
    /// <summary>
    /// Swapped for a new list by ComputeTrackInfo rather than edited in place, so a caller holding
    /// the old reference keeps seeing the old lines.
    /// </summary>
    ListDataSource<TrackLine> _tracklines = new ListDataSource<TrackLine>();
    /// <summary>
    /// Kept in the constructor's order; ComputeTrackInfo groups consecutive tracks into headers and
    /// performances, so this order decides the grouping.
    /// </summary>
    List<Track> _tracks = new List<Track>();
    /// <summary>
    /// Album-level shared credits; an empty instance until the first ComputeTrackInfo replaces it.
    /// </summary>
    ComputedTrackInfo _alltrackinfo = new ComputedTrackInfo();
    // (discNumber, startIndex, trackCount) runs over the display lines, in track order.
    // Computed once per track set and shared by the ruler and the disc jump. null = not computed yet.
    List<(int Disc, int StartIndex, int Count)> _discruns;
    /// <summary>
    /// Cached answer to whether any header line carries MediaTitleNumber 0; null until a ruler
    /// query computes it, and reset to null on each recompute.
    /// </summary>
    bool? _isshowset;

    /// <summary>
    /// Copies the tracks into a private list and records their disc numbers; it builds no lines,
    /// which is left to ComputeTrackInfo.
    /// </summary>
    public TrackListing(RootBase root, Album album, IEnumerable<Track> tracks)
    {
      _root = root;
      _album = album;
      foreach (Track t in tracks)
      {
        _tracks.Add(t);
        _discnumbers.Add(t.MediaNumber);
      }
    }

    /// <summary>
    /// Number of distinct disc numbers seen in the constructor, not the number of header lines
    /// shown.
    /// </summary>
    public int property_disc_count { get { return _discnumbers.Count; } }
    public ListDataSource<TrackLine> property_tracklines { get { return _tracklines; } }

    // Ruler mode for the disc ruler: None when box sets are off or there is no album,
    // otherwise decided from the disc runs, their years and whether this is a show set.
    DiscRulerMode _RulerMode()
    {
      // Without the box-set feature or an album there is no ruler, and no disc runs or years are
      // computed.
      if (!BoxSetsBit.Enabled || _album == null) return DiscRulerMode.None;
      // Evaluated once and then stored: only show headers get MediaTitleNumber 0 in
      // ComputeTrackInfo, so any such header marks the listing as a show set.
      bool showset = _isshowset ?? (_isshowset = _tracklines.Any(l => l.LineType == "MediaTitle" && l.MediaTitleNumber == 0)).Value;
      // Hands the disc number of each run, in display order, plus the album's per-disc years to
      // the ruler's mode rule.
      return DiscRuler.Mode(showset, _DiscRuns().Select(r => r.Disc),
                            _DiscYears());
    }

    public string property_ruler_mode {
      // The view receives an empty string for no ruler and the enum name otherwise.
      get { var m = _RulerMode(); return m == DiscRulerMode.None ? "" : m.ToString(); } }

    /// <summary>
    /// Recomputes the mode on every read; only the runs and show-set flag inside it are cached.
    /// </summary>
    public bool property_show_ruler { get { return _RulerMode() != DiscRulerMode.None; } }

    /// <summary>
    /// Maps each album disc's MediaNumber to its Year; a later disc with the same number overwrites
    /// an earlier one, and an album without discs gives an empty map.
    /// </summary>
    Dictionary<int, int?> _DiscYears()
    {
      var ys = new Dictionary<int, int?>();
      foreach (Disc d in _album.Discs ?? System.Linq.Enumerable.Empty<Disc>())
        ys[d.MediaNumber] = d.Year;
      return ys;
    }

    // Disc runs over the display lines, in track order. MediaTitle lines with a non-zero
    // MediaTitleNumber give that number; all other lines give their track's MediaNumber.
    List<(int Disc, int StartIndex, int Count)> _DiscRuns()
    {
      // Built lazily and cached in _discruns. Lines without a track and without a positive header
      // number map to null, as show headers and section lines without tracks do.
      return _discruns ?? (_discruns = DiscRuler.Runs(_tracklines.Select(l =>
        l.LineType == "MediaTitle" && l.MediaTitleNumber > 0 ? (int?)l.MediaTitleNumber
                                                             : l.Track?.MediaNumber)
        .ToList()));
    }

    /// <summary>
    /// Returns the sections for a sectioned list: an unlabeled filler of `leading` items, one
    /// section per disc run, then an unlabeled filler of `trailing` items. With leading 2, runs
    /// (1,0,5) and (2,5,3), and trailing 0, the item counts are 2, 5, 3.
    /// </summary>
    public System.IDataSource method_get_disc_sections(int leading, int trailing)
    {
      var ds = new ListDataSource<DynamicListSection>();
      if (leading > 0)
        ds.Add(new DynamicListSection { Label = "", ShortLabel = "", ItemCount = leading });

      // In Years mode a section is keyed by the disc's year, otherwise by its number.
      bool years = _RulerMode() == DiscRulerMode.Years;
      var ys = _DiscYears();
      foreach (var run in _DiscRuns())
      {
        // Leaves y null for a run whose disc is not among the album's discs; the section key then
        // becomes "" in Years mode.
        ys.TryGetValue(run.Disc, out int? y);
        ds.Add(new DynamicListSection
        {
          Label = run.Disc.ToString(),
          ShortLabel = "Disc " + run.Disc.ToString(),
          Section = years ? (y?.ToString() ?? "") : run.Disc.ToString(),
          ItemCount = run.Count
        });
      }

      if (trailing > 0)
        ds.Add(new DynamicListSection { Label = "", ShortLabel = "", ItemCount = trailing });

      return ds;
    }

    // The ruler mark for a disc label; null without an album or for a label that isn't a disc number.
    public DiscRulerMark method_ruler_mark(string label)
    {
      // The filler sections have label "", which fails to parse and so returns null here.
      if (_album == null || !int.TryParse(label, out int disc)) return null;
      var d = _album.Discs?.FirstOrDefault(x => x.MediaNumber == disc);
      // FirstOrDefault on a tuple list yields (0, 0, 0) when no run matches, so a zero Count is
      // what marks a missing run.
      var run = _DiscRuns().FirstOrDefault(r => r.Disc == disc);
      // A start index of -1 tells the mark that the disc has no lines in the list; the album disc
      // record d may also be null.
      return new DiscRulerMark(disc, d, _album, run.Count > 0 ? run.StartIndex : -1);
    }

    /// <summary>
    /// Album-level credits from the last ComputeTrackInfo; the same instance until the next run
    /// replaces it.
    /// </summary>
    public ComputedTrackInfo property_all_tracks_info
    {
      get
      {
        return _alltrackinfo;
      }
    }

    /// <summary>
    /// For every credit category it seeds a set from the first line with info and keeps that
    /// category's flag true only while each later line has the same count and no member outside the
    /// set. Flagged categories are cleared from the lines and returned as the album-level info. The
    /// same process then runs per performance over its parts. Line Info objects in `tls` are
    /// changed in place.
    /// </summary>
    private ComputedTrackInfo ComputeAllTrackInfo(bool isclassicalgenre, ListDataSource<TrackLine> tls)
    {
      HashSet<PerformerLite> composers = new HashSet<PerformerLite>();
      HashSet<PerformerLite> arrangers = new HashSet<PerformerLite>();
      HashSet<PerformerLite> librettists = new HashSet<PerformerLite>();
      HashSet<PerformerLite> lyricists = new HashSet<PerformerLite>();
      HashSet<PerformerLite> conductors = new HashSet<PerformerLite>();
      HashSet<PerformerLite> mainperformers = new HashSet<PerformerLite>();
      HashSet<PerformerLite> ensembles = new HashSet<PerformerLite>();
      HashSet<PerformerLite> allperformers = new HashSet<PerformerLite>();
      string location = null;
      string date = null;
      bool first = true;
      bool composersok = true, arrangersok = true, librettistsok = true, lyricistsok = true, conductorsok = true, performersok = true, ensemblesok = true, allperformersok = true, locationok = true, dateok = true;

      Dictionary<TrackLine, List<PerformerLite>> tracklineperformers = new Dictionary<TrackLine, List<PerformerLite>>();

      ComputedTrackInfo res;

      // With zero or one line nothing is compared, but the main-performer intersection further
      // down still runs, so a lone line's main performers are still moved to the album level.
      if (tls.Count <= 1)
      {
        // Nothing to merge when there's at most one line.
        composersok = arrangersok = librettistsok = lyricistsok = conductorsok = performersok = ensemblesok = allperformersok = locationok = dateok = false;
      }
      else
      {
        // The lines that carry info, taken before any of them are changed below.
        var tls_with_info = tls.Where(x => x.Info != null).ToList();

        // Compute each line's combined performers once
        foreach (var t in tls.Where(x => x.Info != null))
        {
          if (t.Info == null)
            tracklineperformers[t] = new List<PerformerLite>();
          else
            tracklineperformers[t] = t.Info.Ensembles.Concat(t.Info.MainPerformers).Distinct().ToList();
        }

        // Performance lines start with null Info, so they are not in this list and take no part in
        // the album-level comparison.
        foreach (var v in tls_with_info)
        {
          // The first line with info defines the reference sets; every later line is compared
          // against them.
          if (first)
          {
            first = false;
            location = v.Info.Location;
            date = v.Info.Date;
            composers.Replace(v.Info.Composers);
            arrangers.Replace(v.Info.Arrangers);
            librettists.Replace(v.Info.Librettists);
            lyricists.Replace(v.Info.Lyricists);
            conductors.Replace(v.Info.Conductors);
            mainperformers.Replace(v.Info.MainPerformers);
            ensembles.Replace(v.Info.Ensembles);
            allperformers.Replace(tracklineperformers[v]);
          }
          else
          {
            // A count mismatch clears the flag at once; the membership loops below run only while
            // a flag is still true, and equal count plus containment means the same set for lists
            // without duplicates.
            if (v.Info.Composers.Count != composers.Count)
              composersok = false;
            if (v.Info.Arrangers.Count != arrangers.Count)
              arrangersok = false;
            if (v.Info.Librettists.Count != librettists.Count)
              librettistsok = false;
            if (v.Info.Lyricists.Count != lyricists.Count)
              lyricistsok = false;
            if (v.Info.Conductors.Count != conductors.Count)
              conductorsok = false;
            if (v.Info.MainPerformers.Count != mainperformers.Count)
              performersok = false;
            if (v.Info.Ensembles.Count != ensembles.Count)
              ensemblesok = false;

            // Compares the combined lists, so a performer who is an ensemble on one line and a
            // main performer on another still counts as shared. For example, A has main X and
            // ensemble Y, and B has main Y and X: performersok fails (1 vs 2), but allperformersok
            // holds.
            if (tracklineperformers[v].Count != allperformers.Count)
              allperformersok = false;

            if (composersok)
              foreach (var composer in v.Info.Composers)
                if (!composers.Contains(composer))
                {
                  composersok = false;
                  break;
                }
            if (arrangersok)
              foreach (var arranger in v.Info.Arrangers)
                if (!arrangers.Contains(arranger))
                {
                  arrangersok = false;
                  break;
                }
            if (librettistsok)
              foreach (var librettist in v.Info.Librettists)
                if (!librettists.Contains(librettist))
                {
                  librettistsok = false;
                  break;
                }
            if (lyricistsok)
              foreach (var lyricist in v.Info.Lyricists)
                if (!lyricists.Contains(lyricist))
                {
                  lyricistsok = false;
                  break;
                }
            if (conductorsok)
              foreach (var conductor in v.Info.Conductors)
                if (!conductors.Contains(conductor))
                {
                  conductorsok = false;
                  break;
                }
            if (performersok)
              foreach (var performer in v.Info.MainPerformers)
                if (!mainperformers.Contains(performer))
                {
                  performersok = false;
                  break;
                }
            if (ensemblesok)
              foreach (var ensemble in v.Info.Ensembles)
                if (!ensembles.Contains(ensemble))
                {
                  ensemblesok = false;
                  break;
                }
            if (allperformersok)
              foreach (var p in tracklineperformers[v])
                if (!allperformers.Contains(p))
                {
                  allperformersok = false;
                  break;
                }

            // String comparison, so two null locations or two null dates count as equal and stay
            // shared.
            if (locationok && v.Info.Location != location)
              locationok = false;
            if (dateok && v.Info.Date != date)
              dateok = false;
          }
        }

        // Clear out all things on tracks where they've been merged to the album level.
        foreach (var v in tls_with_info)
        {
          // Each category found shared on all lines is cleared from every line's own info, so it
          // is shown once at album level.
          if (composersok)
            v.Info.Composers.Clear();
          if (arrangersok)
            v.Info.Arrangers.Clear();
          if (librettistsok)
            v.Info.Librettists.Clear();
          if (lyricistsok)
            v.Info.Lyricists.Clear();
          if (conductorsok)
            v.Info.Conductors.Clear();
          if (performersok)
            v.Info.MainPerformers.Clear();
          if (ensemblesok)
            v.Info.Ensembles.Clear();
          // A shared combined list clears both per-line lists, even when main performers and
          // ensembles differed when taken separately.
          if (allperformersok)
          {
            v.Info.MainPerformers.Clear();
            v.Info.Ensembles.Clear();
          }
          if (locationok)
            v.Info.Location = null;
          if (dateok)
            v.Info.Date = null;
        }
        // The combined set becomes the album's main performers with no ensembles. performersok is
        // forced true so the result copies it, while ensembles keep their own flag.
        if (allperformersok)
        {
          mainperformers.Replace(allperformers);
          ensembles.Clear();
          performersok = true;
        }

        // Merge the info shared by a performance's parts up to the performance line
        foreach (var performanceTrackLine in tls.Where(x => x.LineType == "Performance"))
        {
          HashSet<PerformerLite> performance_composers = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_arrangers = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_librettists = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_lyricists = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_conductors = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_mainperformers = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_ensembles = new HashSet<PerformerLite>();
          HashSet<PerformerLite> performance_allperformers = new HashSet<PerformerLite>();
          string performance_location = null;
          string performance_date = null;
          bool performance_first = true;
          bool performance_composersok = true, performance_arrangersok = true, performance_librettistsok = true, performance_lyricistsok = true, performance_conductorsok = true, performance_performersok = true, performance_ensemblesok = true, performance_allperformersok = true, performance_locationok = true, performance_dateok = true;
          Dictionary<TrackLine, List<PerformerLite>> performance_tracklineperformers = new Dictionary<TrackLine, List<PerformerLite>>();
          // Becomes true as soon as one part with info is not live; parts without info leave it
          // unchanged.
          bool performance_hasNonLiveParts = false;

          // Compute each part's combined performers once
          foreach (var t in performanceTrackLine.Parts)
          {
            if (t.Info == null)
              performance_tracklineperformers[t] = new List<PerformerLite>();
            else
              performance_tracklineperformers[t] = t.Info.Ensembles.Concat(t.Info.MainPerformers).Distinct().ToList();
          }

          // The first part seeds the performance's reference sets and each later part is compared
          // against them, as at the album level.
          foreach (var p in performanceTrackLine.Parts)
          {
            if (p.Info != null)
              performance_hasNonLiveParts |= !p.Info.IsLive;

            if (performance_first)
            {
              performance_first = false;
              performance_location = p.Info.Location;
              performance_date = p.Info.Date;
              performance_composers.Replace(p.Info.Composers);
              performance_arrangers.Replace(p.Info.Arrangers);
              performance_librettists.Replace(p.Info.Librettists);
              performance_lyricists.Replace(p.Info.Lyricists);
              performance_conductors.Replace(p.Info.Conductors);
              performance_mainperformers.Replace(p.Info.MainPerformers);
              performance_ensembles.Replace(p.Info.Ensembles);
              performance_allperformers.Replace(performance_tracklineperformers[p]);
            }
            else
            {
              if (p.Info.Composers.Count != performance_composers.Count)
                performance_composersok = false;
              if (p.Info.Arrangers.Count != performance_arrangers.Count)
                performance_arrangersok = false;
              if (p.Info.Librettists.Count != performance_librettists.Count)
                performance_librettistsok = false;
              if (p.Info.Lyricists.Count != performance_lyricists.Count)
                performance_lyricistsok = false;
              if (p.Info.Conductors.Count != performance_conductors.Count)
                performance_conductorsok = false;
              if (p.Info.MainPerformers.Count != performance_mainperformers.Count)
                performance_performersok = false;
              if (p.Info.Ensembles.Count != performance_ensembles.Count)
                performance_ensemblesok = false;
              if (performance_tracklineperformers[p].Count != performance_allperformers.Count)
                performance_allperformersok = false;

              if (performance_composersok)
                foreach (var composer in p.Info.Composers)
                  if (!performance_composers.Contains(composer))
                  {
                    performance_composersok = false;
                    break;
                  }
              if (performance_arrangersok)
                foreach (var arranger in p.Info.Arrangers)
                  if (!performance_arrangers.Contains(arranger))
                  {
                    performance_arrangersok = false;
                    break;
                  }
              if (performance_librettistsok)
                foreach (var librettist in p.Info.Librettists)
                  if (!performance_librettists.Contains(librettist))
                  {
                    performance_librettistsok = false;
                    break;
                  }
              if (performance_lyricistsok)
                foreach (var lyricist in p.Info.Lyricists)
                  if (!performance_lyricists.Contains(lyricist))
                  {
                    performance_lyricistsok = false;
                    break;
                  }
              if (performance_conductorsok)
                foreach (var conductor in p.Info.Conductors)
                  if (!performance_conductors.Contains(conductor))
                  {
                    performance_conductorsok = false;
                    break;
                  }
              if (performance_performersok)
                foreach (var performer in p.Info.MainPerformers)
                  if (!performance_mainperformers.Contains(performer))
                  {
                    performance_performersok = false;
                    break;
                  }
              if (performance_ensemblesok)
                foreach (var ensemble in p.Info.Ensembles)
                  if (!performance_ensembles.Contains(ensemble))
                  {
                    performance_ensemblesok = false;
                    break;
                  }
              if (performance_allperformersok)
                foreach (var perf in performance_tracklineperformers[p])
                  if (!performance_allperformers.Contains(perf))
                  {
                    performance_allperformersok = false;
                    break;
                  }
              if (performance_locationok && p.Info.Location != performance_location)
                performance_locationok = false;
              if (performance_dateok && p.Info.Date != performance_date)
                performance_dateok = false;
            }
          }

          // CompositionDate is cleared on every part, whatever the flags, because the performance
          // line takes the composition date below.
          foreach (var p in performanceTrackLine.Parts)
          {
            if (performance_composersok)
              p.Info.Composers.Clear();
            if (performance_arrangersok)
              p.Info.Arrangers.Clear();
            if (performance_librettistsok)
              p.Info.Librettists.Clear();
            if (performance_lyricistsok)
              p.Info.Lyricists.Clear();
            if (performance_conductorsok)
              p.Info.Conductors.Clear();
            if (performance_performersok)
              p.Info.MainPerformers.Clear();
            if (performance_ensemblesok)
              p.Info.Ensembles.Clear();
            if (performance_allperformersok)
            {
              p.Info.MainPerformers.Clear();
              p.Info.Ensembles.Clear();
            }
            if (performance_locationok)
              p.Info.Location = null;
            if (performance_dateok)
              p.Info.Date = null;
            p.Info.CompositionDate = null;
          }
          // As at the album level, a shared combined performer list is kept as main performers
          // only.
          if (performance_allperformersok)
          {
            performance_mainperformers.Replace(performance_allperformers);
            performance_ensembles.Clear();
            performance_performersok = true;
          }

          // A fresh info object, so the performance line shows only the categories its parts
          // share.
          performanceTrackLine.Info = new ComputedTrackInfo();
          if (performance_composersok)
            performanceTrackLine.Info.Composers.Replace(performance_composers);
          if (performance_arrangersok)
            performanceTrackLine.Info.Arrangers.Replace(performance_arrangers);
          if (performance_librettistsok)
            performanceTrackLine.Info.Librettists.Replace(performance_librettists);
          if (performance_lyricistsok)
            performanceTrackLine.Info.Lyricists.Replace(performance_lyricists);
          if (performance_conductorsok)
            performanceTrackLine.Info.Conductors.Replace(performance_conductors);
          if (performance_performersok)
            performanceTrackLine.Info.MainPerformers.Replace(performance_mainperformers);
          if (performance_ensemblesok)
            performanceTrackLine.Info.Ensembles.Replace(performance_ensembles);
          if (performance_locationok)
            performanceTrackLine.Info.Location = performance_location;
          if (performance_dateok)
            performanceTrackLine.Info.Date = performance_date;

          // When all parts with info are live, the live mark moves to the performance line and is
          // removed from the parts, so it is shown once.
          if (!performance_hasNonLiveParts)
          {
            performanceTrackLine.Info.IsLive = true;
            // Clear IsLive flags on the parts that have info
            foreach (var part in performanceTrackLine.Parts.Where(x => x.Info != null))
              part.Info.IsLive = false;
          }

          // Get performance composition date (even if there are no composers)
          if (performanceTrackLine.Parts.Count > 0)
          {
            // Parts come from consecutive tracks that share the same Performance in
            // ComputeTrackInfo, so the first part's track stands for the whole performance.
            var track = performanceTrackLine.Parts.First().Track;

            if (track.Performance == null)
              continue;
            // The work's composition date goes on the performance line when any work composer is
            // classical or the genre is classical, even if no composers are shown.
            if (track.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre)
              performanceTrackLine.Info.CompositionDate = brooexposure_BROKERWorkLite.property_get_date(track.Performance.Work);
          }
        }
      }

      // When main performers differ between lines, it still lifts those present on every line with
      // info. Lines with {X,Y} and {X,Z} lift X and leave Y and Z, each line marked
      // AlsoMainPerformers.
      if (!performersok)
      {
        mainperformers.Clear();
        var tls_with_info = tls.Where(x => x.Info != null).ToList();
        var main_performers = tls_with_info.SelectMany(x => x.Info.MainPerformers).Distinct();
        // Maps each candidate to the lines with info that list it and keeps those listed by all of
        // them; the query is deferred.
        var intersect_pair = main_performers.ToDictionary(x => x, x => tls.Where(y => y.Info != null && y.Info.MainPerformers.Contains(x)).ToList())
                                            .Where(x => x.Value.Count == tls_with_info.Count)
                                            .Select(x => x.Key);
        // Count() and the foreach each evaluate the deferred query; ToDictionary builds the whole
        // map before the first performer is yielded, so the removals inside the loop do not change
        // the current pass.
        if (intersect_pair.Count() > 0)
        {
          performersok = true;
          foreach (var p in intersect_pair)
          {
            mainperformers.Add(p);
            foreach (var tl in tls_with_info)
            {
              tl.Info.MainPerformers.Remove(p);
              // Marks a line whose own performer list lost entries to the album level.
              tl.Info.AlsoMainPerformers = true;
            }
          }
        }
      }

      // Only categories whose flag survived are copied; the others stay empty at album level.
      res = new ComputedTrackInfo();

      if (composersok)
        res.Composers.Replace(composers);
      if (arrangersok)
        res.Arrangers.Replace(arrangers);
      if (librettistsok)
        res.Librettists.Replace(librettists);
      if (lyricistsok)
        res.Lyricists.Replace(lyricists);
      if (conductorsok)
        res.Conductors.Replace(conductors);
      if (performersok)
        res.MainPerformers.Replace(mainperformers);
      if (ensemblesok)
        res.Ensembles.Replace(ensembles);
      if (locationok)
        res.Location = location;
      if (dateok)
        res.Date = date;

      if (res.Location == null && res.Date == null)
      {
        // With no location or date to show, leave out the performers already credited on the album
        var len = res.MainPerformers.Except(_album.MainPerformers).ToList();
        // Only when at least one performer was already credited on the album is the list replaced
        // and AlsoMainPerformers set; otherwise the result is left as it was.
        if (len.Count != res.MainPerformers.Count)
        {
          res.MainPerformers = len;
          res.AlsoMainPerformers = true;
        }
      }

      return res;
    }

    /// <summary>
    /// Rebuilds all display lines and their credit info from the stored tracks. `showperformances`
    /// chooses between one plain line per track and grouping tracks by performance.
    /// </summary>
    public void ComputeTrackInfo(bool showperformances)
    {
      // Genres are read from the first track's album only; an empty track list turns both genre
      // checks off.
      bool iscomposerreleventgenre = _tracks.Count > 0 && _tracks[0].Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");
      bool isclassicalgenre = _tracks.Count > 0 && _tracks[0].Album.Genres.Any(x => x == "Classical");
      // A show means every track is on a live album or carries a show performance date.
      bool isshow = _tracks.Count > 0 && _tracks.All(x => x.Album.Type == AlbumType.Live || x.Album.ShowPerformanceDate != null);

      // The album's discs by media number.
      Dictionary<int, Disc> discByNumber = new Dictionary<int, Disc>();
      // Empty when there is no album or it lists no discs; track media numbers then still decide
      // disc grouping below.
      foreach (Disc d in _album?.Discs ?? System.Linq.Enumerable.Empty<Disc>())
        discByNumber[d.MediaNumber] = d;

      // Disc headers are drawn for a show, or, with box sets enabled, as soon as any disc has a
      // title or the album has more than one disc.
      bool distinctdisclayout = discByNumber.Values.Any(x => !string.IsNullOrEmpty(x.Title))
                             || discByNumber.Count > 1
                             || _tracks.Select(x => x.MediaNumber).Distinct().Skip(1).Any();
      // Tracks that span two media numbers also count as multi-disc, even when the album lists
      // fewer discs.
      bool usedisclayout = isshow || (BoxSetsBit.Enabled && distinctdisclayout);

      ListDataSource<TrackLine> tls = new ListDataSource<TrackLine>();
      Track last_t = null;
      TrackLine mediatitletrackline = null;
      TrackLine performancetrackline = null;
      // Outside a show, a disc-header group is the disc, tracked on the track's MediaNumber.
      int lastmediatitlenumber = int.MinValue;

      foreach (Track t in _tracks)
      {
        // Hidden tracks are skipped before last_t is updated, so they add no header totals and do
        // not split a performance that continues after them.
        if (t.IsTrackHidden && !_root.ShowHidden) continue;

        // int.MinValue in lastmediatitlenumber guarantees that the first visible track opens a
        // header outside a show.
        if (usedisclayout)
        {
          // A show starts a new header whenever the MediaTitle changes between consecutive visible
          // tracks; otherwise a header starts whenever the MediaNumber changes.
          if (isshow ? (last_t == null || last_t.MediaTitle != t.MediaTitle) : (t.MediaNumber != lastmediatitlenumber))
          {
            lastmediatitlenumber = t.MediaNumber;
            string title = t.MediaTitle;
            Zalsabex.Broker.Api.Image titleimage = null;
            long? titlememberalbumid = null;
            NullDate titledate = null;
            // Outside a show, the header's title, image, member album and date come from the
            // album's disc record for that number, and a missing disc gives nulls. With no release
            // date but a Year of 1998, the date becomes NullDate(1998, 0, 0).
            if (!isshow)
            {
              discByNumber.TryGetValue(t.MediaNumber, out Disc d);
              title = d?.Title;
              titleimage = d?.Image;
              titlememberalbumid = d?.MemberAlbumId;
              titledate = d?.ReleaseDate ?? (d?.Year != null ? new NullDate(d.Year.Value, 0, 0) : null);
            }
            tls.Add(new TrackLine {
              LineType = "MediaTitle",
              MediaTitle = title,
              MediaTitleImage = titleimage,
              MediaTitleMemberAlbumId = titlememberalbumid,
              MediaTitleTotalSeconds = 0,
              MediaTitleTotalTracksCount = 0,
              MediaTitleNumber = isshow ? 0 : t.MediaNumber,
              MediaTitleDate = titledate
            });
            // Kept so each following visible track can add its length and count to this header.
            mediatitletrackline = tls[tls.Count - 1];
          }
          if (mediatitletrackline != null)
          {
            // Totals cover the visible tracks under the header, whatever line type each of them
            // becomes.
            mediatitletrackline.MediaTitleTotalSeconds += t.LengthSeconds;
            mediatitletrackline.MediaTitleTotalTracksCount++;
          }
        }

        // Tracks without a performance always become plain Track lines, whichever mode is chosen.
        if (!showperformances || t.Performance == null)
        {
          TrackLine trackline = new TrackLine { LineType = "Track", Track = t, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, t) };
          tls.Add(trackline);
          last_t = t;
        }
        else if (t.PerformanceDetails.Tracks.Where(x => _root.ShowHidden || !x.IsTrackHidden).Count() <= 1)
        {
          TrackLine trackline = new TrackLine { LineType = "SinglePart", Track = t, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, t) };
          tls.Add(trackline);
          // The SinglePart line lists itself as its only part.
          tls[tls.Count - 1].Parts.Add(trackline);
        }
        else
        {
          // A new performance starts when the previous visible track belonged to a different
          // performance or there was none.
          if (last_t == null || last_t.Performance != t.Performance)
          {
            performancetrackline = new TrackLine { LineType = "Performance", Track = t, Info = null };
            tls.Add(performancetrackline);
            // A section line follows the performance header when its first track has a section
            // name.
            if (t.SectionName != null)
            {
              TrackLine sectionline = new TrackLine { LineType = "Section", Track = t, Info = null };
              tls.Add(sectionline);
            }
            TrackLine trackline = new TrackLine { LineType = "MultiPart", Track = t, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, t) };
            tls.Add(trackline);
            performancetrackline.Parts.Add(trackline);
          }
          else
          {
            // Within a running performance, a section line is added only when the section name
            // changes from the previous track.
            if (t.SectionName != null && last_t?.SectionName != t.SectionName)
            {
              TrackLine sectionline = new TrackLine { LineType = "Section", Track = t, Info = null };
              tls.Add(sectionline);
            }
            TrackLine trackline = new TrackLine { LineType = "MultiPart", Track = t, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, t) };
            tls.Add(trackline);
            performancetrackline.Parts.Add(trackline);
          }
        }
        // Set for every visible track, so the grouping tests above always compare neighboring
        // visible tracks.
        last_t = t;
      }

      // Changes the Info of lines in `tls` in place and returns the album-level summary.
      _alltrackinfo = ComputeAllTrackInfo(isclassicalgenre, tls);

      // Any album main performer, or any performer lifted to the album level, that every line with
      // info still lists is removed from all lines and marked as also shown above.
      foreach (var p in _album.MainPerformers.Concat(_alltrackinfo.MainPerformers).Distinct())
        if (tls.Where(x => x.Info != null).All(x => x.Info.MainPerformers.Contains(p)))
          foreach (var tl in tls)
          {
            tl.Info.MainPerformers.Remove(p);
            tl.Info.AlsoMainPerformers = true;
          }
      // The new list is published only after all changes are done; the ruler caches are then
      // cleared because the runs depend on these lines.
      _tracklines = tls;
      _discruns = null;
      _isshowset = null;
      // Tells the root that this listing's lines and info have changed.
      _root.NotifyChanged(this);
    }


    /// <summary>
    /// Credit summary for one line, a performance line or the whole album; its public lists are
    /// edited directly by ComputeAllTrackInfo.
    /// </summary>
    public class ComputedTrackInfo
    {
      /// <summary>
      /// Null when the track had no qualifying credits; otherwise built from the credits gathered
      /// in the constructor.
      /// </summary>
      public Credits AllCredits;
      public List<PerformerLite> Librettists = new List<PerformerLite>();
      public List<PerformerLite> Lyricists = new List<PerformerLite>();
      public List<PerformerLite> Arrangers = new List<PerformerLite>();
      public List<PerformerLite> Composers = new List<PerformerLite>();
      public List<PerformerLite> Conductors = new List<PerformerLite>();
      public List<PerformerLite> MainPerformers = new List<PerformerLite>();
      public List<PerformerLite> Ensembles = new List<PerformerLite>();
      public string Location;
      public string Date;
      public string CompositionDate;
      /// <summary>
      /// Set when some of this entry's performers are shown at a higher level instead of here.
      /// </summary>
      public bool AlsoMainPerformers;
      public bool IsLive;

      /// <summary>
      /// Empty summary, used for the album level and for performance lines that are filled by
      /// merging.
      /// </summary>
      public ComputedTrackInfo()
      {
      }

      /// <summary>
      /// Role names treated as arranging; composer credits with one of these exact, case-sensitive
      /// roles are split out as arrangers.
      /// </summary>
      static HashSet<string> _arranger_roles = new HashSet<string>
      {
        "Arranger",
        "Associate Arranger",
        "Re-Arranger",
        "Remix Arranger",
        "Accordion Arrangement",
        "Acoustic Guitar Arrangement",
        "Alto (Tenor) Horn Arrangement",
        "Alto Saxophone Arrangement",
        "Alto Vocals Arrangement",
        "Background Vocals Arrangement",
        "Baglama Arrangement",
        "Bandoneón Arrangement",
        "Banjo Arrangement",
        "Baritone Saxophone Arrangement",
        "Bass Arrangement",
        "Bass Drum Arrangement",
        "Bass Flute Arrangement",
        "Bass Guitar Arrangement",
        "Bass Saxophone Arrangement",
        "Bass Synthesizer Arrangement",
        "Bass Viol Arrangement",
        "Bassoon Arrangement",
        "Bayan Arrangement",
        "Bell Arrangement",
        "Bouzouki Arrangement",
        "Bowed String Instrument Arrangement",
        "Brass Arrangement",
        "Castanets Arrangement",
        "Celesta Arrangement",
        "Cello Arrangement",
        "Celtic Harp Arrangement",
        "Chamberlin Arrangement",
        "Choir Arrangement",
        "Clarinet Arrangement",
        "Clavichord Arrangement",
        "Concertina Arrangement",
        "Congas Arrangement",
        "Cor Anglais Arrangement",
        "Cornet Arrangement",
        "Countertenor Arrangement",
        "Crumhorn Arrangement",
        "Cymbals Arrangement",
        "Dialogue Arrangement",
        "Double Bass Arrangement",
        "Double Reed Arrangement",
        "Drum Arrangement",
        "Drum Machine Arrangement",
        "Dulcimer Arrangement",
        "E-bow Arrangement",
        "Effects Arrangement",
        "Electric Bass Guitar Arrangement",
        "Electric Guitar Arrangement",
        "Electric Piano Arrangement",
        "Electric Upright Bass Arrangement",
        "Electric Viola Arrangement",
        "Electric Violin Arrangement",
        "Electronic Arrangement",
        "Electronic Drums Arrangement",
        "Electronic Instruments Arrangement",
        "Electronic Organ Arrangement",
        "Ensemble Arrangement",
        "Erhu Arrangement",
        "Euphonium Arrangement",
        "Fiddle Arrangement",
        "Fife Arrangement",
        "Flugelhorn Arrangement",
        "Flute Arrangement",
        "Fortepiano Arrangement",
        "French Horn Arrangement",
        "Gamelan Arrangement",
        "Glass Harmonica Arrangement",
        "Glockenspiel Arrangement",
        "Grand Piano Arrangement",
        "Guitar Arrangement",
        "Guitaret Arrangement",
        "Guqin Arrangement",
        "Guzheng Arrangement",
        "Hammond Organ Arrangement",
        "Handbells Arrangement",
        "Harmonic Arrangement",
        "Harmonica Arrangement",
        "Harmonium Arrangement",
        "Harp Arrangement",
        "Harpsichord Arrangement",
        "Horn Arrangement",
        "Hurdy-gurdy Arrangement",
        "Instrument Arrangement",
        "Kantele Arrangement",
        "Keyboard Arrangement",
        "Koto Arrangement",
        "Lap Steel Guitar Arrangement",
        "Lead Vocals Arrangement",
        "Lute Arrangement",
        "Lyre Arrangement",
        "Mambo Arrangement",
        "Mandolin Arrangement",
        "Mariachi Arrangement",
        "Marimba Arrangement",
        "Marxophone Arrangement",
        "Mellotron Arrangement",
        "Melodica Arrangement",
        "Melody Arrangement",
        "Metallophone Arrangement",
        "Mezzo-Soprano Arrangement",
        "MIDI Arrangement",
        "Mini Moog Arrangement",
        "Moog Arrangement",
        "Musical Box Arrangement",
        "Musical Saw Arrangement",
        "Oboe Arrangement",
        "Orchestral Arrangement",
        "Organ Arrangement",
        "Other Instruments Arrangement",
        "Other Vocals Arrangement",
        "Overdub Arrangement",
        "Pedal Piano Arrangement",
        "Percussion Arrangement",
        "Piano Arrangement",
        "Piccolo Arrangement",
        "Pipa Arrangement",
        "Pipe Organ Arrangement",
        "Psaltery Arrangement",
        "Recorder Arrangement",
        "Reeds Arrangement",
        "Remix Vocals Arrangement",
        "Rhodes Piano Arrangement",
        "Rhythm Arrangement",
        "Rhythm Stick Arrangement",
        "Sample Arrangement",
        "Saxophone Arrangement",
        "Sequencing Arrangement",
        "Shofar Arrangement",
        "Sitar Arrangement",
        "Slit Drum Arrangement",
        "Soprano Arrangement",
        "Soprano Saxophone Arrangement",
        "Spoken Vocals Arrangement",
        "Steel Drums Arrangement",
        "Steel Pan Arrangement",
        "String Quartet Arrangement",
        "Strings Arrangement",
        "Struck Idiophone Arrangement",
        "Symphonic Arrangement",
        "Synthesizer Arrangement",
        "Synthesizer Strings Arrangement",
        "Tabla Arrangement",
        "Tambourine Arrangement",
        "Tenor Saxophone Arrangement",
        "Theorbo Lute Arrangement",
        "Theremin Arrangement",
        "Trombone Arrangement",
        "Trumpet Arrangement",
        "Tuba Arrangement",
        "Turntable Arrangement",
        "Ukulele Arrangement",
        "Vacuum Cleaner Arrangement",
        "Valved Brass Instruments Arrangement",
        "Vibraphone Arrangement",
        "Vihuela Arrangement",
        "Viola Arrangement",
        "Viola da Gamba Arrangement",
        "Violin Arrangement",
        "Virginal Arrangement",
        "Vocal Arrangement",
        "Vuvuzela Arrangement",
        "Whistle Arrangement",
        "Wind Arrangement",
        "Woodwind Arrangement",
        "Wurlitzer Electric Piano Arrangement",
        "Xiao Arrangement",
        "Yangqin Arrangement",
        "Crumar Orchestration",
        "Electronic Orchestration",
        "Orchestration",
        "Original Orchestration",
        "Re-Orchestration",
        "Score Orchestration",
        "Song Orchestration",
        "Strings Orchestration",
        "Supervising Orchestrator",
        "Synthesizer Orchestration",
      };

      /// <summary>
      /// Derives one track's credits, dates and live flag. The composer list is split into
      /// arrangers, librettists and lyricists, main performers equal to the album's are dropped,
      /// and each list is then cut to limits set by ComposerVerbosity.
      /// </summary>
      public ComputedTrackInfo(bool isclassicalgenre, bool iscomposerreleventgenre, Album album, Track t)
      {
        // Tracks without a performance, or whose work is not of interest, use only their own
        // credits.
        if (t.Performance == null || !DetailsUtil.IsWorkInteresting(t.Performance.Work))
        {
          if (t.Credits.Count > 0)
            AllCredits = new Credits(t.Credits);
          else
            AllCredits = null;

          // This value is replaced in the performance branch further down, whenever the track has
          // a performance.
          MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.Performer).Select(x => x.Performer).Distinct());
          // The unknown-composer entry is excluded, and composers are kept only for Classical,
          // Vocal or Jazz albums or at All verbosity.
          var pcomposers = t.Credits.Where(x => x.Type == CreditType.Composer && !x.Performer.IsUnknownComposer).Select(x => x.Performer).Distinct().ToList();
          if (iscomposerreleventgenre || (Zalsabex.Client.RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All))
            Composers.Replace(pcomposers);
        }
        else
        {
          // PerformanceDetails.Credits often don't include composers, so add them to the "Composer" role if there aren't any other composers listed
          var work_credits = t.Credits
                              .Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", CreditType.Composer)))
                              .Concat(t.PerformanceDetails.Credits)
                              .Where(x => !x.Performer.IsUnknownComposer && !x.Performer.IsVariousArtists)
                              .Distinct()
                              .ToArray();

          // Null when the merged credits are empty after the unknown-composer and various-artists
          // filters.
          if (work_credits.Length > 0)
            AllCredits = new Credits(work_credits);
          else
            AllCredits = null;

          // Composer performers from three sources; here the unknown-composer filter applies only
          // to the work's own composers.
          var falsecomposers = t.Credits
                                .Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", CreditType.Composer)).Where(x => !x.Performer.IsUnknownComposer))
                                .Concat(t.PerformanceDetails.Credits)
                                .Where(x => x.Type == CreditType.Composer)
                                .Select(x => x.Performer)
                                .Distinct()
                                .ToList();

          // At More verbosity, outside the relevant genres, only composers who are not album main
          // performers are kept. If the album's performer X composes with Y, Composers becomes
          // {Y}; if X is the only composer, it stays empty.
          if (iscomposerreleventgenre || (Zalsabex.Client.RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All))
            Composers.Replace(falsecomposers);
          else if (Zalsabex.Client.RootBase.Instance.ComposerVerbosity == ComposerVerbosity.More)
          {
            if (falsecomposers.Where(x => !album.MainPerformers.Contains(x)).Any())
              Composers.Replace(falsecomposers.Where(x => !album.MainPerformers.Contains(x)));
          }
        }

        // Arrangers: composer credits in an arranger role, split out of the composers
        var arrangers = t.Credits.Where(x => x.Type == CreditType.Composer && _arranger_roles.Contains(x.Role))
                         .Select(x => x.Performer)
                         .Where(x => Composers.Contains(x))
                         .Distinct()
                         .ToList();
        // Only people already in Composers can become arrangers. Composers is then rebuilt from
        // this track's own non-arranging composer credits, so composers that came only from the
        // work or the performance details drop out, and someone with both roles stays in both
        // lists.
        if (arrangers.Count > 0)
        {
          var composers = t.Credits.Where(x => x.Type == CreditType.Composer && !_arranger_roles.Contains(x.Role))
                           .Select(x => x.Performer)
                           .Where(x => Composers.Contains(x))
                           .Distinct()
                           .ToList();
          Composers.Replace(composers);
          Arrangers.Replace(arrangers);
        }

        // Librettists: credits with the role "Librettist", split out of the composers
        var librettists = t.Credits.Where(x => x.Role == "Librettist")
                           .Select(x => x.Performer)
                           .Where(x => Composers.Contains(x))
                           .Distinct()
                           .ToList();
        // The composer rebuild here keeps credits of any type whose role is not Librettist, as
        // long as the person is already a composer.
        if (librettists.Count > 0)
        {
          var composers = t.Credits.Where(x => x.Role != "Librettist")
                           .Select(x => x.Performer)
                           .Where(x => Composers.Contains(x))
                           .Distinct()
                           .ToList();
          Composers.Replace(composers);
          Librettists.Replace(librettists);
        }

        // Lyricists: credits with the role "Lyricist", split out of the composers
        var lyricists = t.Credits.Where(x => x.Role == "Lyricist")
                         .Select(x => x.Performer)
                         .Where(x => Composers.Contains(x))
                         .Distinct()
                         .ToList();
        // The same split for lyricists; the check that follows clears Lyricists when it holds
        // exactly the composers, which includes both being empty.
        if (lyricists.Count > 0)
        {
          var composers = t.Credits.Where(x => x.Role != "Lyricist")
                           .Select(x => x.Performer)
                           .Where(x => Composers.Contains(x))
                           .Distinct()
                           .ToList();
          Composers.Replace(composers);
          Lyricists.Replace(lyricists);
        }

        // Lyricist removed if the list is equal to the composers
        if (Composers.OrderBy(x => x.PerformerId).SequenceEqual(Lyricists.OrderBy(x => x.PerformerId)))
          Lyricists.Clear();

        // Date / Location
        Date = brooexposure_BROKERTrackLite.property_get_date(t);
        Location = t.PerformanceLocation;
        // A live track on a show is not marked live here.
        IsLive = t.IsLive && !brooexposure_BROKERTrackLite.property_get_is_show(t);

        // Performance tracks replace the main performers chosen earlier. Classical albums split
        // conductors, ensembles and performers, with conductors removed from the other two and
        // ensembles from performers. Other genres fold performer and ensemble credits together;
        // Ensembles and Conductors are still empty there, so the Except calls remove nothing.
        if (t.Performance != null)
        {
          if (isclassicalgenre)
          {
            Conductors.Replace(t.Credits.Where(x => x.Type == CreditType.Conductor).Select(x => x.Performer).Distinct());
            Ensembles.Replace(t.Credits.Where(x => x.Type == CreditType.Ensemble).Select(x => x.Performer).Distinct().Except(Conductors));
            MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.Performer).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
          }
          else
          {
            MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Ensemble).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
          }

          // Gives the work's composition date when any work composer is classical or the album is
          // classical.
          if (t.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre)
            CompositionDate = brooexposure_BROKERWorkLite.property_get_date(t.Performance.Work);
        }

        // Main performers identical to the album's, compared by count and membership and with no
        // ensembles, are dropped because the album already shows them. Album {X,Y} and track {Y,X}
        // clear the list.
        if (Ensembles.Count == 0 && MainPerformers.Count == t.Album.MainPerformers.Count)
        {
          bool len = true;
          foreach (PerformerLite p in MainPerformers)
            if (!t.Album.MainPerformers.Contains(p))
            {
              len = false;
              break;
            }
          if (len)
            MainPerformers.Clear();
        }

        // Default limits, kept for any verbosity other than More or All.
        var popular_threshold = 2;   // How many composers to show
        var less_popular_threshold = 1; // How many arrangers, lyricists and librettists to show

        switch (Zalsabex.Client.RootBase.Instance.ComposerVerbosity)
        {
          case ComposerVerbosity.More:
            popular_threshold = 4;
            less_popular_threshold = 4;
            break;
          case ComposerVerbosity.All:
            popular_threshold = less_popular_threshold = int.MaxValue;
            break;
        }
        // Ranks by composer popularity, with null as 0; OrderByDescending is stable, so ties keep
        // their credit order.
        Composers = Composers.OrderByDescending(x => x.ComposerPopularity ?? 0).Take(popular_threshold).ToList();
        Arrangers = Arrangers.OrderByDescending(x => x.ComposerPopularity ?? 0).Take(less_popular_threshold).ToList();
        Lyricists = Lyricists.OrderByDescending(x => x.ComposerPopularity ?? 0).Take(less_popular_threshold).ToList();
        Librettists = Librettists.OrderByDescending(x => x.ComposerPopularity ?? 0).Take(less_popular_threshold).ToList();
        // Album main performers are ranked at 1.0 rather than by their own popularity. Only the
        // top conductor and the top six main performers are kept.
        Conductors = Conductors.OrderByDescending(p => !album.MainPerformers.Contains(p) ? p.PerformerPopularity ?? 0 : 1.0).Take(1).ToList();
        MainPerformers = MainPerformers.OrderByDescending(p => !album.MainPerformers.Contains(p) ? p.PerformerPopularity ?? 0 : 1.0).Take(6).ToList();
      }

      public Credits property_all_credits
      {
        get
        {
          return AllCredits;
        }
      }

      public List<PerformerLite> property_composers
      {
        get
        {
          return Composers;
        }
      }

      public List<PerformerLite> property_arrangers
      {
        get
        {
          return Arrangers;
        }
      }

      public List<PerformerLite> property_librettists
      {
        get
        {
          return Librettists;
        }
      }

      public List<PerformerLite> property_lyricists
      {
        get
        {
          return Lyricists;
        }
      }

      public List<PerformerLite> property_conductors
      {
        get
        {
          return Conductors;
        }
      }

      public List<PerformerLite> property_main_performers
      {
        get
        {
          return MainPerformers;
        }
      }

      public List<PerformerLite> property_ensembles
      {
        get
        {
          return Ensembles;
        }
      }

      public string property_location
      {
        get
        {
          return Location;
        }
      }

      public string property_date
      {
        get
        {
          return Date;
        }
      }

      public string property_composition_date
      {
        get
        {
          return CompositionDate;
        }
      }

      public bool property_also_main_performers
      {
        get
        {
          return AlsoMainPerformers;
        }
      }

      public bool property_is_live
      {
        get
        {
          return IsLive;
        }
      }
    }

    /// <summary>
    /// One display row. LineType is MediaTitle, Track, SinglePart, Performance, Section or
    /// MultiPart, as set in ComputeTrackInfo.
    /// </summary>
    public class TrackLine : TypedValue
    {
      public string LineType { get; set; }
      public Track Track { get; set; }
      public ComputedTrackInfo Info { get; set; }
      /// <summary>
      /// For a Performance line, its MultiPart lines in order; for a SinglePart line, the line
      /// itself; empty otherwise.
      /// </summary>
      public List<TrackLine> Parts { get; set; }
      public string MediaTitle { get; set; }
      public Zalsabex.Broker.Api.Image MediaTitleImage { get; set; }
      public long? MediaTitleMemberAlbumId { get; set; }
      public int MediaTitleTotalSeconds { get; set; }
      public int MediaTitleTotalTracksCount { get; set; }
      public int MediaTitleNumber { get; set; }
      public NullDate MediaTitleDate { get; set; }

      public TrackLine()
      {
        Parts = new List<TrackLine>();
      }

      /// <summary>
      /// The view template is chosen from the line type together with the header number.
      /// </summary>
      string TypedValue.Type { get { return TrackLineTemplate.For(LineType, MediaTitleNumber); } }
      object TypedValue.Value { get { return this; } }
      string TypedValue.Section { get { return null; } }

      public string property_line_type {
        get {
          return LineType;
        }
      }

      public Zalsabex.Broker.Api.Track property_track {
        get {
          return Track;
        }
      }

      public ComputedTrackInfo property_info {
        get {
          return Info;
        }
      }

      public List<TrackLine> property_parts {
        get {
          return Parts;
        }
      }

      public string property_media_title {
        get {
          return MediaTitle;
        }
      }

      public QuameRio.ImageSpec property_media_title_image {
        get {
          // A 128-size image spec for header images; null when the header has no image.
          return MediaTitleImage != null ? Zalsabex.Client.RootBase.Instance.ImageHelper.GetImageSpec(MediaTitleImage, 128, null) : null;
        }
      }

      public Zalsabex.Broker.Api.Image property_media_title_imageobj {
        get {
          return MediaTitleImage;
        }
      }

      public bool property_has_media_title_image {
        get {
          return (MediaTitleImage != null);
        }
      }

      public long property_media_title_member_album_id {
        get {
          // 0 stands in for "no member album", so check property_has_media_title_member_album
          // first.
          return MediaTitleMemberAlbumId ?? 0;
        }
      }

      public bool property_has_media_title_member_album {
        get {
          return (MediaTitleMemberAlbumId != null);
        }
      }

      public int property_media_title_total_seconds {
        get {
          return MediaTitleTotalSeconds;
        }
      }

      public int property_media_title_total_tracks_count {
        get {
          return MediaTitleTotalTracksCount;
        }
      }

      public int property_media_title_number {
        get {
          return MediaTitleNumber;
        }
      }

      public NullDate property_media_title_date {
        get {
          return MediaTitleDate;
        }
      }

      public bool property_has_media_title {
        get {
          // Null and the empty string both count as having no title.
          return MediaTitle != null && MediaTitle != "";
        }
      }

      // True when this header's title is only a disc number.
      public bool property_media_title_is_disc_number_only {
        get {
          // The decision is left to DiscTitleHelper, applied to the raw header title.
          return Eldelin.DiscTitleHelper.IsDiscNumberOnly(MediaTitle);
        }
      }

      public int property_total_performance_count { get; set; }
      public int property_library_performance_count { get; set; }

      /// <summary>
      /// Two lines that both have tracks are equal when the tracks are equal; otherwise all header
      /// fields are compared, with the date through object.Equals and the image by ImageId.
      /// </summary>
      public override bool Equals(object t)
      {
        if (!(t is TrackLine)) return false;
        if (Track != null && ((TrackLine)t).Track != null) return Track.Equals(((TrackLine)t).Track);
        var a = (TrackLine)t;
        return MediaTitle == a.MediaTitle &&
               MediaTitleImage?.ImageId == a.MediaTitleImage?.ImageId &&
               MediaTitleMemberAlbumId == a.MediaTitleMemberAlbumId &&
               MediaTitleTotalSeconds == a.MediaTitleTotalSeconds &&
               MediaTitleTotalTracksCount == a.MediaTitleTotalTracksCount &&
               MediaTitleNumber == a.MediaTitleNumber &&
               object.Equals(MediaTitleDate, a.MediaTitleDate);
      }

      /// <summary>
      /// Track lines hash by TrackId; other lines hash an XOR of title, image id, member album and
      /// totals, leaving out the number and the date.
      /// </summary>
      public override int GetHashCode() {
        if (Track == null)
          return
            (MediaTitle?.GetHashCode() ?? 0) ^
            (MediaTitleImage?.ImageId?.GetHashCode() ?? 0) ^
            (MediaTitleMemberAlbumId?.GetHashCode() ?? 0) ^
            (MediaTitleTotalSeconds.GetHashCode()) ^
            (MediaTitleTotalTracksCount.GetHashCode());
        return Track.TrackId.GetHashCode();
      }

      public override string ToString() { return $"TrackLine[LineType={LineType}, Track={Track}, Info={Info}, Parts={Parts}]"; }
    }

    /// <summary>
    /// Pairs a performer P with an integer Flags value.
    /// </summary>
    public class Perf
    {
      public PerformerLite P { get; set; }
      public int Flags { get; set; }

      public Perf()
      {
      }
    }
  }
}
