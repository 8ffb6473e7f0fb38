/*
 * Turns the tracks of one disc into display lines and works out which credits to show once for the
 * disc or for a performance instead of on every line. Callers first pass tracks to Add, then call
 * ComputeTrackInfo. That method groups the tracks into Track, SinglePart, or
 * Performance/Section/MultiPart lines and builds a ComputedTrackInfo from each track's credits. It
 * then passes the lines to ComputeAllTrackInfo, which moves fields that are equal on every line up
 * to a disc-level info and clears them on the lines. Within each performance it does the same for
 * the parts, moving their shared fields onto the performance line. Line infos are changed in
 * place, so they must be built before the hoisting runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    /// <summary>
    /// Holds one disc of an album; tracks come in through Add, and the computed lines and
    /// disc-level info stay empty until ComputeTrackInfo runs.
    /// </summary>
    public class Disc
    {
        /// <summary>
        /// Gives the ShowHidden setting that decides which tracks count, and receives the change
        /// notification once the lines are rebuilt.
        /// </summary>
        private RootBase _root;

        /// <summary>
        /// The media number may be null; it is stored as given and exposed through MediaNumber and
        /// property_media_number.
        /// </summary>
        public Disc(RootBase root, Album album, int? medianumber)
        {
            _root = root;
            _medianumber = medianumber;
            _album = album;
        }

        private int? _medianumber;

        /// <summary>
        /// Starts empty and is replaced as a whole list at the end of each ComputeTrackInfo call,
        /// never edited item by item.
        /// </summary>
        private List<TrackLine> _tracklines = new List<TrackLine>();

        public List<TrackLine> property_tracklines { get { return _tracklines; } }

        private Album      _album;
        /// <summary>
        /// Kept in the order Add was called; that order decides where performances start, where
        /// section headers appear, and which track is _tracks[0].
        /// </summary>
        private List<Track> _tracks = new List<Track>();

        /// <summary>
        /// Only appends; no lines are built until ComputeTrackInfo is called.
        /// </summary>
        public void Add(Track t) 
        { 
            _tracks.Add(t);
        }

        /// <summary>
        /// Holds the disc-level credits from the last ComputeAllTrackInfo call; before the first
        /// call it is an empty info with no credits.
        /// </summary>
        private ComputedTrackInfo _alltrackinfo = new ComputedTrackInfo();

        /// <summary>
        /// The nullable number is boxed as object, so a disc with no media number yields null here.
        /// </summary>
        public object property_media_number { get { return _medianumber; } }
        public ComputedTrackInfo property_all_tracks_info { get { return _alltrackinfo; } }

        public int? MediaNumber { get { return _medianumber; } }

        /// <summary>
        /// Hoists shared credits out of the lines and returns them as the disc-level info, changing
        /// each line's Info in place along the way. With two or more lines it seeds sets from the
        /// first line that has Info and compares every later line against them. A field that
        /// matches on every line is cleared from the lines and copied into the result. Each
        /// Performance line gets the same treatment across its own Parts. Main performers common to
        /// all lines, or already named on the album, are then split off.
        /// </summary>
        private ComputedTrackInfo ComputeAllTrackInfo(bool isclassicalgenre, IList<TrackLine> tls)
        {
            // Each set holds the first line's values for one field and serves as the reference
            // that every later line is compared against.
            var composers      = new HashSet<PerformerLite>();
            var arrangers      = new HashSet<PerformerLite>();
            var librettists    = new HashSet<PerformerLite>();
            var lyricists      = new HashSet<PerformerLite>();
            var conductors     = new HashSet<PerformerLite>();
            var mainperformers = new HashSet<PerformerLite>();
            var ensembles      = new HashSet<PerformerLite>();
            var allperformers  = new HashSet<PerformerLite>();
            String location = null;
            String date = null;
            // True until the first line with Info has seeded the reference sets; lines without
            // Info, such as Performance and Section headers, never clear it.
            bool first = true;
            // Each flag starts true and is and-ed with every comparison, so a single differing
            // line turns it false for the rest of the pass.
            bool samecomposers = true;
            bool samearrangers = true;
            bool samelibrettists = true;
            bool samelyricists = true;
            bool sameconductors = true;
            bool samemainperformers = true;
            bool sameensembles = true;
            bool sameallperformers = true;
            bool samelocation = true;
            bool samedate = true;
            // Keyed by TrackLine, whose equality and hash come from its Track. Only lines with
            // Info are added here, so Performance and Section headers, whose Info is null at this
            // point, never collide with the part line for the same track.
            var performersbyline = new Dictionary<TrackLine, List<PerformerLite>>();

            // With zero or one line, nothing counts as shared, so every flag is false. The later
            // common-performer step still runs, though: for a single line all its main performers
            // are common, so they move to the disc level.
            if (tls.Count <= 1)
            {
                samecomposers = false;
                samearrangers = false;
                samelibrettists = false;
                samelyricists = false;
                sameconductors = false;
                samemainperformers = false;
                sameensembles = false;
                sameallperformers = false;
                samelocation = false;
                samedate = false;
            }
            else
            {
                // Header lines have null Info and are skipped here, so only Track, SinglePart and
                // MultiPart lines take part in the disc-wide comparison.
                foreach (var line in tls.Where(x => x.Info != null))
                {
                    // Joins ensembles and main performers into one distinct list. This lets two
                    // lines count as having the same performers even when the same people are
                    // split differently between the two fields.
                    performersbyline[line] = line.Info.Ensembles.Concat(line.Info.MainPerformers).Distinct().ToList();

                    if (first)
                    {
                        first = false;
                        location = line.Info.Location;
                        date = line.Info.Date;
                        composers.Replace(line.Info.Composers);
                        arrangers.Replace(line.Info.Arrangers);
                        librettists.Replace(line.Info.Librettists);
                        lyricists.Replace(line.Info.Lyricists);
                        conductors.Replace(line.Info.Conductors);
                        mainperformers.Replace(line.Info.MainPerformers);
                        ensembles.Replace(line.Info.Ensembles);
                        allperformers.Replace(performersbyline[line]);
                    }
                    else
                    {
                        // Two lists match when the counts are equal and every member is in the
                        // reference set, so order is ignored. For example, reference {A,B} matches
                        // [B,A], but [A] fails on count and the flag stays false.
                        samecomposers      = samecomposers      && line.Info.Composers.Count      == composers.Count      && line.Info.Composers.All(x => composers.Contains(x));
                        samearrangers      = samearrangers      && line.Info.Arrangers.Count      == arrangers.Count      && line.Info.Arrangers.All(x => arrangers.Contains(x));
                        samelibrettists    = samelibrettists    && line.Info.Librettists.Count    == librettists.Count    && line.Info.Librettists.All(x => librettists.Contains(x));
                        samelyricists      = samelyricists      && line.Info.Lyricists.Count      == lyricists.Count      && line.Info.Lyricists.All(x => lyricists.Contains(x));
                        sameconductors     = sameconductors     && line.Info.Conductors.Count     == conductors.Count     && line.Info.Conductors.All(x => conductors.Contains(x));
                        samemainperformers = samemainperformers && line.Info.MainPerformers.Count == mainperformers.Count && line.Info.MainPerformers.All(x => mainperformers.Contains(x));
                        sameensembles      = sameensembles      && line.Info.Ensembles.Count      == ensembles.Count      && line.Info.Ensembles.All(x => ensembles.Contains(x));
                        sameallperformers  = sameallperformers  && performersbyline[line].Count   == allperformers.Count  && performersbyline[line].All(x => allperformers.Contains(x));
                        // Compared with string ==, so two null locations or dates count as equal,
                        // and a disc with no dates at all still counts as sharing its date.
                        samelocation       = samelocation       && line.Info.Location == location;
                        samedate           = samedate           && line.Info.Date == date;
                    }
                }

                // Every field found equal on all lines is cleared from each line, so it is shown
                // once in the disc-level info instead.
                foreach (var line in tls.Where(x => x.Info != null))
                {
                    if (samecomposers)      { line.Info.Composers.Clear(); }
                    if (samearrangers)      { line.Info.Arrangers.Clear(); }
                    if (samelibrettists)    { line.Info.Librettists.Clear(); }
                    if (samelyricists)      { line.Info.Lyricists.Clear(); }
                    if (sameconductors)     { line.Info.Conductors.Clear(); }
                    if (samemainperformers) { line.Info.MainPerformers.Clear(); }
                    if (sameensembles)      { line.Info.Ensembles.Clear(); }
                    if (sameallperformers)
                    {
                        line.Info.MainPerformers.Clear();
                        line.Info.Ensembles.Clear();
                    }
                    if (samelocation)       { line.Info.Location = null; }
                    if (samedate)           { line.Info.Date = null; }
                }

                // The combined set becomes the disc's main performers with no ensembles. Forcing
                // samemainperformers true makes it reach the result even if the per-field
                // comparison had failed.
                if (sameallperformers)
                {
                    mainperformers.Replace(allperformers);
                    ensembles.Clear();
                    samemainperformers = true;
                }

                // Repeats the seed, compare and clear pattern within each Performance line's
                // Parts, and collects the shared values into a new Info for the performance line
                // itself.
                foreach (var performance in tls.Where(x => x.LineType == "Performance"))
                {
                    var partcomposers      = new HashSet<PerformerLite>();
                    var partarrangers      = new HashSet<PerformerLite>();
                    var partlibrettists    = new HashSet<PerformerLite>();
                    var partlyricists      = new HashSet<PerformerLite>();
                    var partconductors     = new HashSet<PerformerLite>();
                    var partmainperformers = new HashSet<PerformerLite>();
                    var partensembles      = new HashSet<PerformerLite>();
                    var partallperformers  = new HashSet<PerformerLite>();
                    String partlocation = null;
                    String partdate = null;
                    bool firstpart = true;
                    bool samepartcomposers = true;
                    bool samepartarrangers = true;
                    bool samepartlibrettists = true;
                    bool samepartlyricists = true;
                    bool samepartconductors = true;
                    bool samepartmainperformers = true;
                    bool samepartensembles = true;
                    bool samepartallperformers = true;
                    bool samepartlocation = true;
                    bool samepartdate = true;
                    var performersbypart = new Dictionary<TrackLine, List<PerformerLite>>();
                    // Ends up true only if some part with Info is not live. Parts without Info do
                    // not affect it.
                    bool anynotlive = false;

                    // Like the disc-level pass, but the first part seeds the sets whether or not
                    // it has Info.
                    foreach (var part in performance.Parts)
                    {
                        if (part.Info == null)
                        {
                            performersbypart[part] = new List<PerformerLite>();
                        }
                        else
                        {
                            performersbypart[part] = part.Info.Ensembles.Concat(part.Info.MainPerformers).Distinct().ToList();
                        }

                        // Only checked when the part has Info.
                        if (part.Info != null)
                        {
                            anynotlive = anynotlive || !part.Info.IsLive;
                        }

                        if (firstpart)
                        {
                            firstpart = false;
                            partlocation = part.Info.Location;
                            partdate = part.Info.Date;
                            partcomposers.Replace(part.Info.Composers);
                            partarrangers.Replace(part.Info.Arrangers);
                            partlibrettists.Replace(part.Info.Librettists);
                            partlyricists.Replace(part.Info.Lyricists);
                            partconductors.Replace(part.Info.Conductors);
                            partmainperformers.Replace(part.Info.MainPerformers);
                            partensembles.Replace(part.Info.Ensembles);
                            partallperformers.Replace(performersbypart[part]);
                        }
                        else
                        {
                            samepartcomposers      = samepartcomposers      && part.Info.Composers.Count      == partcomposers.Count      && part.Info.Composers.All(x => partcomposers.Contains(x));
                            samepartarrangers      = samepartarrangers      && part.Info.Arrangers.Count      == partarrangers.Count      && part.Info.Arrangers.All(x => partarrangers.Contains(x));
                            samepartlibrettists    = samepartlibrettists    && part.Info.Librettists.Count    == partlibrettists.Count    && part.Info.Librettists.All(x => partlibrettists.Contains(x));
                            samepartlyricists      = samepartlyricists      && part.Info.Lyricists.Count      == partlyricists.Count      && part.Info.Lyricists.All(x => partlyricists.Contains(x));
                            samepartconductors     = samepartconductors     && part.Info.Conductors.Count     == partconductors.Count     && part.Info.Conductors.All(x => partconductors.Contains(x));
                            samepartmainperformers = samepartmainperformers && part.Info.MainPerformers.Count == partmainperformers.Count && part.Info.MainPerformers.All(x => partmainperformers.Contains(x));
                            samepartensembles      = samepartensembles      && part.Info.Ensembles.Count      == partensembles.Count      && part.Info.Ensembles.All(x => partensembles.Contains(x));
                            samepartallperformers  = samepartallperformers  && performersbypart[part].Count   == partallperformers.Count  && performersbypart[part].All(x => partallperformers.Contains(x));
                            samepartlocation       = samepartlocation       && part.Info.Location == partlocation;
                            samepartdate           = samepartdate           && part.Info.Date == partdate;
                        }
                    }

                    // Clears the fields shared by all parts from each part. Composition date is
                    // always cleared here, because it is set once on the performance line below.
                    foreach (var part in performance.Parts)
                    {
                        if (samepartcomposers)      { part.Info.Composers.Clear(); }
                        if (samepartarrangers)      { part.Info.Arrangers.Clear(); }
                        if (samepartlibrettists)    { part.Info.Librettists.Clear(); }
                        if (samepartlyricists)      { part.Info.Lyricists.Clear(); }
                        if (samepartconductors)     { part.Info.Conductors.Clear(); }
                        if (samepartmainperformers) { part.Info.MainPerformers.Clear(); }
                        if (samepartensembles)      { part.Info.Ensembles.Clear(); }
                        if (samepartallperformers)
                        {
                            part.Info.MainPerformers.Clear();
                            part.Info.Ensembles.Clear();
                        }
                        if (samepartlocation)       { part.Info.Location = null; }
                        if (samepartdate)           { part.Info.Date = null; }
                        part.Info.CompositionDate = null;
                    }

                    // Same merge as the disc level: combined performers become the performance's
                    // main performers and its ensembles are emptied.
                    if (samepartallperformers)
                    {
                        partmainperformers.Replace(partallperformers);
                        partensembles.Clear();
                        samepartmainperformers = true;
                    }

                    // The performance line gets a fresh Info holding only the fields shared by all
                    // its parts. From here on it has non-null Info, so the common-performer step
                    // and ComputeTrackInfo's final loop both include it.
                    performance.Info = new ComputedTrackInfo();
                    if (samepartcomposers)      { performance.Info.Composers.Replace(partcomposers); }
                    if (samepartarrangers)      { performance.Info.Arrangers.Replace(partarrangers); }
                    if (samepartlibrettists)    { performance.Info.Librettists.Replace(partlibrettists); }
                    if (samepartlyricists)      { performance.Info.Lyricists.Replace(partlyricists); }
                    if (samepartconductors)     { performance.Info.Conductors.Replace(partconductors); }
                    if (samepartmainperformers) { performance.Info.MainPerformers.Replace(partmainperformers); }
                    if (samepartensembles)      { performance.Info.Ensembles.Replace(partensembles); }
                    if (samepartlocation)       { performance.Info.Location = partlocation; }
                    if (samepartdate)           { performance.Info.Date = partdate; }

                    // When no part is marked not-live, the live mark moves to the performance line
                    // and is cleared on its parts, so it is shown once.
                    if (!anynotlive)
                    {
                        performance.Info.IsLive = true;
                        foreach (var part in performance.Parts.Where(x => x.Info != null))
                        {
                            part.Info.IsLive = false;
                        }
                    }

                    // The composition date comes from the work of the first part's track. It is
                    // set only when that work has a classical composer or the disc's genre is
                    // Classical.
                    if (performance.Parts.Count > 0)
                    {
                        var firsttrack = performance.Parts.First().Track;
                        if (firsttrack.Performance != null)
                        {
                            if (firsttrack.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre)
                            {
                                performance.Info.CompositionDate = brooexposure_BROKERWorkLite.property_get_date(firsttrack.Performance.Work);
                            }
                        }
                    }
                }
            }

            // Fallback when the disc-level main performers did not match everywhere: any performer
            // found on every line that has Info is moved to the disc level and removed from each
            // line. That includes performance lines, which now have Info.
            if (!samemainperformers)
            {
                mainperformers.Clear();
                // Includes lines whose MainPerformers were already cleared above. A line left with
                // an empty list makes the common set empty, so nothing moves.
                var tls_with_info = tls.Where(x => x.Info != null).ToList();
                // Maps each distinct main performer to the lines that list it and keeps those
                // listed on all lines. For example, with three lines listing [A,B], [A] and [A,C],
                // only A is common.
                var common = tls_with_info.SelectMany(x => x.Info.MainPerformers).Distinct()
                    .ToDictionary(x => x, x => tls.Where(y => y.Info != null && y.Info.MainPerformers.Contains(x)).ToList())
                    .Where(x => x.Value.Count == tls_with_info.Count)
                    .Select(x => x.Key)
                    .ToList();
                // Each line is flagged AlsoMainPerformers once something common has been removed
                // from it.
                if (common.Count > 0)
                {
                    samemainperformers = true;
                    foreach (var mp in common)
                    {
                        if (!mainperformers.Contains(mp))
                        {
                            mainperformers.Add(mp);
                        }
                        foreach (var line in tls_with_info)
                        {
                            line.Info.MainPerformers.Remove(mp);
                            line.Info.AlsoMainPerformers = true;
                        }
                    }
                }
            }

            // Builds the returned disc info with only the fields judged shared; every other field
            // stays empty or null.
            var info = new ComputedTrackInfo();
            if (samecomposers)      { info.Composers.Replace(composers); }
            if (samearrangers)      { info.Arrangers.Replace(arrangers); }
            if (samelibrettists)    { info.Librettists.Replace(librettists); }
            if (samelyricists)      { info.Lyricists.Replace(lyricists); }
            if (sameconductors)     { info.Conductors.Replace(conductors); }
            if (samemainperformers) { info.MainPerformers.Replace(mainperformers); }
            if (sameensembles)      { info.Ensembles.Replace(ensembles); }
            if (samelocation)       { info.Location = location; }
            if (samedate)           { info.Date = date; }

            // When the disc has no shared location or date, main performers already named on the
            // album are dropped from the disc info and AlsoMainPerformers is set. For example,
            // album [A] and disc [A,B] leave [B].
            if (info.Location == null && info.Date == null)
            {
                // Except also removes duplicates, so the count check compares the remaining
                // distinct performers with the original list.
                var others = info.MainPerformers.Except(_album.MainPerformers).ToList();
                if (others.Count != info.MainPerformers.Count)
                {
                    info.MainPerformers = others;
                    info.AlsoMainPerformers = true;
                }
            }

            return info;
        }

        /// <summary>
        /// Rebuilds this disc's lines and disc-level info from the added tracks, then notifies the
        /// root. It needs at least one added track, because it reads _tracks[0].
        /// </summary>
        public void ComputeTrackInfo(bool showperformances)
        {
            // Genres are read only from the first track's album and apply to every line.
            // Classical, Vocal or Jazz makes composers always shown; Classical alone also enables
            // conductors, ensembles and composition dates.
            bool iscomposerreleventgenre = _tracks[0].Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");
            bool isclassicalgenre = _tracks[0].Album.Genres.Any(x => x == "Classical");

            var tracklines = new List<TrackLine>();
            // Set only for tracks that are not skipped, so hidden tracks do not break a run of
            // parts from the same performance.
            Track previous = null;
            TrackLine performanceline = null;

            foreach (var track in _tracks)
            {
                // Hidden tracks are left out entirely unless the root is set to show them.
                if (track.IsTrackHidden && !_root.ShowHidden)
                {
                    continue;
                }

                // With performances turned off, or for a track with no performance, each track
                // becomes a plain Track line.
                if (!showperformances || track.Performance == null)
                {
                    var line = new TrackLine { LineType = "Track", Track = track, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, track) };
                    tracklines.Add(line);
                }
                else if (track.PerformanceDetails.Tracks.Count(x => _root.ShowHidden || !x.IsTrackHidden) <= 1)
                {
                    // A performance with at most one visible track becomes a SinglePart line. It
                    // lists itself as its only part, so the performance pass treats it as a
                    // one-part group.
                    var line = new TrackLine { LineType = "SinglePart", Track = track, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, track) };
                    tracklines.Add(line);
                    tracklines[tracklines.Count - 1].Parts.Add(line);
                }
                else if (tracklines.Count == 0 || previous.Performance != track.Performance)
                {
                    // A new performance starts when there are no lines yet or the previous visible
                    // track belongs to another performance. This adds a Performance header with no
                    // Info, a Section header if the track has a section name, and the first
                    // MultiPart line.
                    performanceline = new TrackLine { LineType = "Performance", Track = track, Info = null };
                    tracklines.Add(performanceline);

                    if (track.SectionName != null)
                    {
                        tracklines.Add(new TrackLine { LineType = "Section", Track = track, Info = null });
                    }

                    var line = new TrackLine { LineType = "MultiPart", Track = track, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, track) };
                    tracklines.Add(line);
                    performanceline.Parts.Add(line);
                }
                else
                {
                    if (track.SectionName != null)
                    {
                        // A continuing part gets a Section header only when its section name
                        // differs from the previous track's. For example, sections I, I, II give
                        // the lines Performance, Section I, part, part, Section II, part.
                        if ((previous != null ? previous.SectionName : null) != track.SectionName)
                        {
                            tracklines.Add(new TrackLine { LineType = "Section", Track = track, Info = null });
                        }
                    }

                    var line = new TrackLine { LineType = "MultiPart", Track = track, Info = new ComputedTrackInfo(isclassicalgenre, iscomposerreleventgenre, _album, track) };
                    tracklines.Add(line);
                    performanceline.Parts.Add(line);
                }

                previous = track;
            }

            // Must run after every line has its own Info, because it compares those infos and
            // clears them in place.
            _alltrackinfo = ComputeAllTrackInfo(isclassicalgenre, tracklines);

            // Any performer from the album's or the disc's main performers who still appears on
            // every line with Info is removed from those lines and the lines are flagged, so that
            // performer is not repeated per line.
            foreach (var mp in _album.MainPerformers.Concat(_alltrackinfo.MainPerformers).Distinct())
            {
                if (tracklines.Where(x => x.Info != null).All(x => x.Info.MainPerformers.Contains(mp)))
                {
                    foreach (var line in tracklines.Where(x => x.Info != null))
                    {
                        line.Info.MainPerformers.Remove(mp);
                        line.Info.AlsoMainPerformers = true;
                    }
                }
            }

            // The list is swapped in only after all hoisting is done, and the notification
            // follows, so listeners see the final lines and disc info.
            _tracklines = tracklines;
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Composer-type credits whose role is in this set are treated as arrangements. Matching is
        /// exact and case-sensitive, so a role spelled differently stays a plain composer credit.
        /// </summary>
        private static HashSet<string> _arranger_roles = new HashSet<string>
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
            "Synthesizer Orchestration"
        };

        /// <summary>
        /// Holds the credits, place, dates and live mark shown for one line, one performance or the
        /// whole disc. The hoisting code clears, fills and replaces its fields directly.
        /// </summary>
        public class ComputedTrackInfo
        {
            /// <summary>
            /// Gives empty lists and null strings; used for performance lines and for the
            /// disc-level result.
            /// </summary>
            public ComputedTrackInfo() { }
            public Credits           AllCredits;

            public Credits           property_all_credits { get { return AllCredits; } }

            public List<PerformerLite> Composers   = new List<PerformerLite>();
            public List<PerformerLite> Arrangers   = new List<PerformerLite>();
            public List<PerformerLite> Librettists = new List<PerformerLite>();
            public List<PerformerLite> Lyricists   = new List<PerformerLite>();
            public List<PerformerLite> Conductors  = new List<PerformerLite>();
            public List<PerformerLite> MainPerformers = new List<PerformerLite>();
            public List<PerformerLite> Ensembles   = new List<PerformerLite>();

           public List<PerformerLite> property_composers   { get { return Composers;   } }
           public List<PerformerLite> property_arrangers   { get { return Arrangers;   } }
           public List<PerformerLite> property_librettists { get { return Librettists; } }
           public List<PerformerLite> property_lyricists   { get { return Lyricists;   } }
           public List<PerformerLite> property_conductors  { get { return Conductors;  } }

            public List<PerformerLite> property_main_performers { get { return MainPerformers; } }
            public List<PerformerLite> property_ensembles   { get { return Ensembles;   } }

            public String Location;
            public String Date;
            public String CompositionDate;

            public String property_location         { get { return Location;         } }
            public String property_date             { get { return Date;             } }
            public String property_composition_date { get { return CompositionDate; } }

            public bool AlsoMainPerformers;

            public bool property_also_main_performers { get { return AlsoMainPerformers; } }

            public bool IsLive;
            public bool property_is_live { get { return IsLive; } }

            /// <summary>
            /// Composer popularity used for ranking; a null popularity ranks as 0.
            /// </summary>
            internal static double cbi(PerformerLite p) 
            { 
                return p.ComposerPopularity == null ? 0 : p.ComposerPopularity.Value; 
            }

            /// <summary>
            /// Builds one track's display credits in stages. First composers, from the track's
            /// credits or, for an interesting work, also from the work and the performance details.
            /// Then arrangers, librettists and lyricists are split out of the composers. Then date,
            /// location and live mark. Then performers by genre, main performers that merely repeat
            /// the album are dropped, and every list is trimmed to a size set by the composer
            /// verbosity.
            /// </summary>
            public ComputedTrackInfo(bool isclassicalgenre, bool iscomposerreleventgenre, Album album, Track t)
            {
                Librettists = new List<PerformerLite>();
                Lyricists = new List<PerformerLite>();
                Arrangers = new List<PerformerLite>();
                Composers = new List<PerformerLite>();
                Conductors = new List<PerformerLite>();
                MainPerformers = new List<PerformerLite>();
                Ensembles = new List<PerformerLite>();

                // This branch runs when there is no performance or IsWorkInteresting returns false
                // for the work; only the track's own credits are used.
                if (t.Performance == null || !DetailsUtil.IsWorkInteresting(t.Performance.Work))
                {
                    if (t.Credits.Count > 0)
                    {
                        AllCredits = new Credits(t.Credits);
                    }
                    else
                    {
                        AllCredits = null;
                    }

                    // For a track that has a performance, this list is replaced again further down
                    // by the genre-based performer step.
                    MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer).Distinct());

                    var composers = t.Credits.Where(x => x.Type == CreditType.Composer && !x.Performer.IsUnknownComposer).Select(x => x.Performer).Distinct().ToList();
                    // In this branch composers are shown only for Classical, Vocal or Jazz discs
                    // or at All verbosity; otherwise Composers stays empty.
                    if(iscomposerreleventgenre || RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All)
                    {
                        Composers.Replace(composers);
                    }
                }
                else
                {
                    // AllCredits joins track credits, the work's composers as Composer credits,
                    // and the performance detail credits, leaving out unknown composers and
                    // various-artists entries. It is null when nothing is left.
                    var allcreds = t.Credits.Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", CreditType.Composer))).Concat(t.PerformanceDetails.Credits).Where(x => !x.Performer.IsUnknownComposer && !x.Performer.IsVariousArtists).Distinct().ToArray();
                    if (allcreds.Length > 0)
                    {
                        AllCredits = new Credits(allcreds);
                    }
                    else
                    {
                        AllCredits = null;
                    }

                    // The composer candidates are composer-type credits from the same three
                    // sources, with unknown composers among the work's composers filtered out.
                    var composers = t.Credits.Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", CreditType.Composer)).Where(x => !x.Performer.IsUnknownComposer)).Concat(t.PerformanceDetails.Credits).Where(x => x.Type == CreditType.Composer).Select(x => x.Performer).Distinct().ToList();
                    if(iscomposerreleventgenre || RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All)
                    {
                        Composers.Replace(composers);
                    }
                    else if(RootBase.Instance.ComposerVerbosity == ComposerVerbosity.More)
                    {
                        // At More verbosity only composers who are not album main performers are
                        // kept. If none remain, Composers stays empty. For example, album [A] with
                        // composers [A,B] gives [B], and composers [A] gives none.
                        if (composers.Where(x => !album.MainPerformers.Contains(x)).Count() > 0)
                        {
                            Composers.Replace(composers.Where(x => !album.MainPerformers.Contains(x)));
                        }
                    }
                }

                // An arranger must be a composer-type credit with an arranger role whose performer
                // is already in Composers. If verbosity left Composers empty, no arrangers are
                // found.
                var arrangers = t.Credits.Where(x => x.Type == CreditType.Composer && _arranger_roles.Contains(x.Role)).Select(x => x.Performer).Where(x => Composers.Contains(x)).Distinct().ToList();
                if (arrangers.Count > 0)
                {
                    // Composers is then rebuilt from composer-type credits with non-arranger
                    // roles. For example, A as Composer and B as Arranger give Composers [A] and
                    // Arrangers [B]; a person credited in both roles stays in both lists.
                    var _composers = t.Credits.Where(x => x.Type == CreditType.Composer && !_arranger_roles.Contains(x.Role)).Select(x => x.Performer).Where(x => Composers.Contains(x)).Distinct().ToList();
                    Composers.Replace(_composers);
                    Arrangers.Replace(arrangers);
                }

                // Librettists are credits with the exact role Librettist whose performer is in
                // Composers.
                var librettists = t.Credits.Where(x => x.Role == "Librettist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
                if (librettists.Count > 0)
                {
                    // Composers is rebuilt from credits of any type whose role is not Librettist,
                    // limited to those already in Composers.
                    var _composers = t.Credits.Where(x => x.Role != "Librettist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
                    Composers.Replace(_composers);
                    Librettists.Replace(librettists);
                }

                // Lyricists are split out the same way, using the exact role Lyricist.
                var lyricists = t.Credits.Where(x => x.Role == "Lyricist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
                if (lyricists.Count > 0)
                {
                    var _composers = t.Credits.Where(x => x.Role != "Lyricist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
                    Composers.Replace(_composers);
                    Lyricists.Replace(lyricists);
                }

                // When lyricists and composers are the same people, compared by PerformerId, the
                // lyricists are dropped. For example, A credited as both Composer and Lyricist
                // gives Lyricists [A] and Composers [A], so Lyricists is cleared.
                if (Lyricists.OrderBy(x => x.PerformerId).SequenceEqual(Composers.OrderBy(x => x.PerformerId)))
                {
                    Lyricists.Clear();
                }

                Date = brooexposure_BROKERTrackLite.property_get_date(t);
                Location = t.PerformanceLocation;
                IsLive = t.IsLive;

                // Performer lists are replaced only for tracks that have a performance; otherwise
                // the list from the first branch stays.
                if (t.Performance != null)
                {
                    // On Classical discs, conductors and orchestras get their own lists, and a
                    // performer in an earlier list is removed from the later ones, so nobody
                    // appears twice.
                    if(isclassicalgenre)
                    {
                        Conductors.Replace(t.Credits.Where(x => x.Type == CreditType.Conductor).Select(x => x.Performer).Distinct());
                        Ensembles.Replace(t.Credits.Where(x => x.Type == CreditType.Orchestra).Select(x => x.Performer).Distinct().Except(Conductors));
                        MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
                    }
                    else
                    {
                        // On other discs, orchestra credits are merged into the main performers.
                        MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer || x.Type == CreditType.Orchestra).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
                    }

                    if (t.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre)
                    {
                        CompositionDate = brooexposure_BROKERWorkLite.property_get_date(t.Performance.Work);
                    }
                }

                /*mp3 tags frequently have incorrect track artists, but every time e.g. "Dvorak" is placed in Main Performers field. Do not want to include this info in models.
                */
                if(Ensembles.Count == 0 && MainPerformers.Count == t.Album.MainPerformers.Count)
                {
                    bool allmatchfound = true;
                    // A count match plus every member being found means the same members. Track
                    // [A,B] against album [B,A] is cleared; track [A] against album [A,B] is kept.
                    foreach(var mp in MainPerformers)
                    {
                        if(t.Album.MainPerformers.Contains(mp) == false)
                        {
                            allmatchfound = false;
                            break;
                        }
                    }
                    if(allmatchfound)
                    {
                        MainPerformers.Clear();
                    }
                }

                // The default caps are 2 composers and 1 each of arrangers, lyricists and
                // librettists. More raises them to 4, and All removes the cap.
                int totake = 2; int totake2 = 1;

                switch(RootBase.Instance.ComposerVerbosity)
                {
                    case ComposerVerbosity.More:
                    {
                        totake = 4; totake2 = 4;
                        break;
                    }
                    case ComposerVerbosity.All:
                    {
                        totake = int.MaxValue; totake2 = int.MaxValue;
                        break;
                    }
                }

                // Lists are sorted by composer popularity before cutting, so the most popular are
                // kept. Ties keep their earlier order because OrderByDescending is stable.
                Composers = Composers.OrderByDescending(x => cbi(x)).Take(totake).ToList();
                Arrangers = Arrangers.OrderByDescending(x => cbi(x)).Take(totake2).ToList();
                Lyricists = Lyricists.OrderByDescending(x => cbi(x)).Take(totake2).ToList();
                Librettists = Librettists.OrderByDescending(x => cbi(x)).Take(totake2).ToList();

                // One conductor and up to six main performers are kept, ranked by PopularityIndex,
                // so album main performers are ranked on the fixed score 1.0.
                Conductors = Conductors.OrderByDescending(delegate(PerformerLite x) { return PopularityIndex(album, x); }).Take(1).ToList();
                MainPerformers = MainPerformers.OrderByDescending(delegate(PerformerLite x) { return PopularityIndex(album, x); }).Take(6).ToList();

            }

            /// <summary>
            /// Album main performers score a fixed 1.0, while everyone else scores their performer
            /// popularity, or 0 when it is null.
            /// </summary>
            private double PopularityIndex(Album album, PerformerLite p)
            {
                if(!album.MainPerformers.Contains(p))
                {
                    return (p.PerformerPopularity == null ? 0 : p.PerformerPopularity.Value);
                }
                else return 1.0;
            }

        }

        /// <summary>
        /// One display row: a Track, SinglePart, Performance, Section or MultiPart line.
        /// Performance lines list their part lines in Parts, and a SinglePart line lists itself.
        /// </summary>
        public class TrackLine
        {
            public TrackLine()
            {
                Parts = new List<TrackLine>();
            }

            public String LineType {get;set;}
            public Track  Track    {get;set;}
            public ComputedTrackInfo Info {get;set;}
            public List<TrackLine> Parts {get;set;}

            public String      property_line_type        { get { return LineType;        } }
            public Track       property_track            { get { return Track;           } }
            public ComputedTrackInfo property_info       { get { return Info;            } }
            public List<TrackLine>    property_parts        { get { return Parts;           } }

			public WorkLite property_library_work_link  { get;set; }
			public WorkLite property_streaming_work_link  { get;set; }

            /// <summary>
            /// Lines are equal when their Tracks are equal. A Performance header, its Section
            /// header and its first MultiPart line share a track, so they compare equal.
            /// </summary>
            public override bool Equals(Object t)
            {
                if(t is TrackLine == false)
                {
                    return false;
                }
                return this.Track.Equals(((TrackLine)t).Track);
            }

            /// <summary>
            /// Hashes on TrackId to agree with Equals; a line with no Track hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                if(Track == null)
                {
                    return 0;
                }
                return Track.TrackId.GetHashCode();
            }
        }

        public class Perf
        {
            public PerformerLite P {get; set;}
            public int Flags {get; set;}
        }
    }
}
