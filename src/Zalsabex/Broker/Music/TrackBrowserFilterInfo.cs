/*
 * Builds the counts shown beside each filter choice in a track browser: tallies per genre, label,
 * role, composer, conductor, producer, ensemble, performer, work, period, form, instrumentation,
 * source and quality, plus yes/no counts for live, complete, played, favourite and in-library.
 * Counts from a precomputed TrackFilterInfo are merged in first, then a local pass over groups of
 * library tracks adds to them. For each facet whose selections are combined in Or mode, that pass
 * tests groups against a copy of the active filter with that facet's own criteria cleared. The
 * local function walkset fills shared per-group sets lazily, and each accepting filter feeds only
 * the facets bound to it. At the end every tally is converted into a read-only list or browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Metadata.Credits;
using CreditType = Zalsabex.Broker.Api.CreditType;
using Zalsabex.ServiceProxies.BrowseService;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Every property has a private setter and is assigned only during construction, so an instance is
/// a fixed snapshot of the counts.
/// </summary>
public class TrackBrowserFilterInfo : SharedObject<TrackBrowserFilterInfo, MediaThread>, Zalsabex.Broker.Api.TrackBrowserFilterInfo
{
    /// <summary>
    /// Each element of items and libraryunfiltered is one group of tracks, and a group adds at most
    /// one to any facet value. librarytrackset[0] supplies the album, work, source and quality for
    /// the whole group, so every library group must have at least one track. When performer is
    /// given, roles are collected only from that performer's credits.
    /// </summary>
    public TrackBrowserFilterInfo(Library library, TrackBrowserLibraryFilter topfilter, bool isinlibrary, Api.Profile profile, TrackFilterInfo browse_filterinfo, IEnumerable<TrackBrowserItem[]> items, IEnumerable<LibraryTrack[]> libraryunfiltered, SortEnv sortEnv, LibraryPerformer performer = null) {
        // Copied once here so the favourite and played lambdas inside walkset can read it.
        var profileidguid = profile.ProfileId.GuidData;
        var qualities = new Dictionary<string, int>();
        var sources = new Dictionary<MediaSource, int>();
        var genres = new Dictionary<string, int>();
        var genreObjects = new Dictionary<GenreLite, int>();
        var roles = new Dictionary<string, int>();
        var labels = new Dictionary<string, int>();
        // One builder per credit facet. Precomputed counts enter as id plus count, and the local
        // pass adds performer objects one at a time.
        var composerH = new PerformerHistogramBrowserBuilder(library);
        var conductorH = new PerformerHistogramBrowserBuilder(library);
        var producerH = new PerformerHistogramBrowserBuilder(library);
        var ensembleH = new PerformerHistogramBrowserBuilder(library);
        var performerH = new PerformerHistogramBrowserBuilder(library);
        var workH = new WorkHistogramBrowserBuilder(library);
        var periods = new Dictionary<string, int>();
        var forms = new Dictionary<string, int>();
        var instrumentations = new Dictionary<string, int>();
        IsInLibrary = isinlibrary;
        // With no precomputed info, only the local pass below contributes. It also counts sources
        // and qualities itself in that case.
        if (browse_filterinfo != null) {
            // Live and not-live counts come only from here, so they stay zero without precomputed
            // info.
            if (browse_filterinfo.isLive.TryGetValue(true, out var isLiveValue)) {
                IsLiveCount = isLiveValue;
            }
            if (browse_filterinfo.isLive.TryGetValue(false, out var isNotLiveValue)) {
                IsNotLiveCount = isNotLiveValue;
            }
            // The local pass later adds its own complete and not-complete groups to these starting
            // values.
            if (browse_filterinfo.isCompletePerformance.TryGetValue(true, out var isCompletePerformanceCount)) {
                IsCompletePerformanceCount = isCompletePerformanceCount;
            }
            if (browse_filterinfo.isCompletePerformance.TryGetValue(false, out var isNotCompletePerformanceCount)) {
                IsNotCompletePerformanceCount = isNotCompletePerformanceCount;
            }
            // Add-or-insert: a key already in the tally has its count added to the existing one.
            // For example, 3 followed by 2 for the same key gives 5.
            foreach ((var qualityString, var count) in browse_filterinfo.qualities) {
                qualities[qualityString] = qualities.TryGetValue(qualityString, out var prevcount) ? prevcount + count : count;
            }
            foreach ((var genreString, var count) in browse_filterinfo.genres) {
                genres[genreString] = genres.TryGetValue(genreString, out var prevcount) ? prevcount + count : count;
            }

            // Runs before the local tally below, which adds the genres counted from library
            // tracks to genreObjects too.
            foreach ((string genreString, int count) in genres) {
                // Keeps a parallel tally keyed by the library's genre object, for the sorted
                // GenreObjects list built at the end.
                GenreLite genre = library.GetGenre(genreString);
                genreObjects[genre] = count;
            }

            foreach ((var roleString, var count) in browse_filterinfo.roles) {
                roles[roleString] = roles.TryGetValue(roleString, out var prevcount) ? prevcount + count : count;
            }
            foreach ((var labelString, var count) in browse_filterinfo.labels) {
                labels[labelString] = labels.TryGetValue(labelString, out var prevcount) ? prevcount + count : count;
            }
            foreach ((var sourceString, var count) in browse_filterinfo.sources) {
                // Source strings become enum keys, so different strings that map to the same
                // MediaSource have their counts summed.
                var sourceEnum = LibraryUtils.StringToMediaSource(sourceString);
                sources[sourceEnum] = sources.TryGetValue(sourceEnum, out var prevcount) ? prevcount + count : count;
            }
            foreach (var (personId, count) in browse_filterinfo.composerIds) {
                composerH.Add(personId, count);
            }
            foreach (var (personId, count) in browse_filterinfo.conductorIds) {
                conductorH.Add(personId, count);
            }
            foreach (var (personId, count) in browse_filterinfo.producerIds) {
                producerH.Add(personId, count);
            }
            foreach (var (personId, count) in browse_filterinfo.ensembleIds) {
                ensembleH.Add(personId, count);
            }
            foreach (var (personId, count) in browse_filterinfo.performerIds) {
                performerH.Add(personId, count);
            }
            // Work ids go into the work builder, in the same shape as the credit facets above.
            foreach (var (personId, count) in browse_filterinfo.workIds) {
                workH.Add(personId, count);
            }
            foreach (var (periodString, count) in browse_filterinfo.periods) {
                periods[periodString] = periods.TryGetValue(periodString, out var prevcount) ? prevcount + count : count;
            }
            foreach (var (formString, count) in browse_filterinfo.forms) {
                forms[formString] = forms.TryGetValue(formString, out var prevcount) ? prevcount + count : count;
            }
            foreach (var (instrumentationString, count) in browse_filterinfo.instrumentations) {
                instrumentations[instrumentationString] = instrumentations.TryGetValue(instrumentationString, out var prevcount) ? prevcount + count : count;
            }
        }
        // Without an active filter the whole local pass is skipped. Only the precomputed counts
        // and the not-in-library loop contribute.
        if (topfilter != null) {
            // Each facet variable below is either topfilter itself or a copy added to this list.
            // The pass later compares filters by reference to decide which facets an accepting
            // filter feeds.
            var topfilters = new List<TrackBrowserLibraryFilter>() { topfilter };
            TrackBrowserLibraryFilter isplayedfilter = topfilter;
            // Copy without the complete-performance criteria, so the played, favourite, complete
            // and in-library counts still report both sides of the complete/not-complete choice.
            if (topfilter.Spec.Filter.RequireIsCompletePerformance || topfilter.Spec.Filter.ExcludeIsCompletePerformance) {
                topfilters.Add(isplayedfilter = topfilter.CloneWith((f) => { f.Filter.RequireIsCompletePerformance = false; f.Filter.ExcludeIsCompletePerformance = false; }));
            }
            TrackBrowserLibraryFilter genrefilter = topfilter;
            // Only Or mode is relaxed, because in Or mode picking another genre widens the result.
            // For example, with genres in Or mode and one genre selected, genrefilter clears
            // genres, so every genre's count reflects tracks that match all the other criteria.
            if (topfilter.Spec.Filter.RequireGenres.Count + topfilter.Spec.Filter.ExcludeGenres.Count > 0 && topfilter.Spec.Filter.GenresMode == CriteriaMode.Or) {
                topfilters.Add(genrefilter = topfilter.CloneWith((f) => { f.Filter.RequireGenres.Clear(); f.Filter.ExcludeGenres.Clear(); }));
            }
            TrackBrowserLibraryFilter labelfilter = topfilter;
            if (topfilter.Spec.Filter.RequireLabels.Count + topfilter.Spec.Filter.ExcludeLabels.Count > 0 && topfilter.Spec.Filter.LabelsMode == CriteriaMode.Or) {
                topfilters.Add(labelfilter = topfilter.CloneWith((f) => { f.Filter.RequireLabels.Clear(); f.Filter.ExcludeLabels.Clear(); }));
            }
            TrackBrowserLibraryFilter rolefilter = topfilter;
            if (topfilter.Spec.Filter.RequireRoles.Count + topfilter.Spec.Filter.ExcludeRoles.Count > 0 && topfilter.Spec.Filter.RolesMode == CriteriaMode.Or) {
                topfilters.Add(rolefilter = topfilter.CloneWith((f) => { f.Filter.RequireRoles.Clear(); f.Filter.ExcludeRoles.Clear(); }));
            }
            TrackBrowserLibraryFilter composerfilter = topfilter;
            if (topfilter.Spec.Filter.RequireComposers.Count + topfilter.Spec.Filter.ExcludeComposers.Count > 0 && topfilter.Spec.Filter.ComposersMode == CriteriaMode.Or) {
                topfilters.Add(composerfilter = topfilter.CloneWith((f) => { f.Filter.RequireComposers.Clear(); f.Filter.ExcludeComposers.Clear(); }));
            }
            TrackBrowserLibraryFilter conductorfilter = topfilter;
            if (topfilter.Spec.Filter.RequireConductors.Count + topfilter.Spec.Filter.ExcludeConductors.Count > 0 && topfilter.Spec.Filter.ConductorsMode == CriteriaMode.Or) {
                topfilters.Add(conductorfilter = topfilter.CloneWith((f) => { f.Filter.RequireConductors.Clear(); f.Filter.ExcludeConductors.Clear(); }));
            }
            TrackBrowserLibraryFilter producerfilter = topfilter;
            if (topfilter.Spec.Filter.RequireProducers.Count + topfilter.Spec.Filter.ExcludeProducers.Count > 0 && topfilter.Spec.Filter.ProducersMode == CriteriaMode.Or) {
                topfilters.Add(producerfilter = topfilter.CloneWith((f) => { f.Filter.RequireProducers.Clear(); f.Filter.ExcludeProducers.Clear(); }));
            }
            TrackBrowserLibraryFilter ensemblefilter = topfilter;
            if (topfilter.Spec.Filter.RequireEnsembles.Count + topfilter.Spec.Filter.ExcludeEnsembles.Count > 0 && topfilter.Spec.Filter.EnsemblesMode == CriteriaMode.Or) {
                topfilters.Add(ensemblefilter = topfilter.CloneWith((f) => { f.Filter.RequireEnsembles.Clear(); f.Filter.ExcludeEnsembles.Clear(); }));
            }
            TrackBrowserLibraryFilter performerfilter = topfilter;
            if (topfilter.Spec.Filter.RequirePerformers.Count + topfilter.Spec.Filter.ExcludePerformers.Count > 0 && topfilter.Spec.Filter.PerformersMode == CriteriaMode.Or) {
                topfilters.Add(performerfilter = topfilter.CloneWith((f) => { f.Filter.RequirePerformers.Clear(); f.Filter.ExcludePerformers.Clear(); }));
            }
            TrackBrowserLibraryFilter workfilter = topfilter;
            if (topfilter.Spec.Filter.RequireWorks.Count + topfilter.Spec.Filter.ExcludeWorks.Count > 0 && topfilter.Spec.Filter.WorksMode == CriteriaMode.Or) {
                topfilters.Add(workfilter = topfilter.CloneWith((f) => { f.Filter.RequireWorks.Clear(); f.Filter.ExcludeWorks.Clear(); }));
            }
            TrackBrowserLibraryFilter periodfilter = topfilter;
            if (topfilter.Spec.Filter.RequirePeriods.Count + topfilter.Spec.Filter.ExcludePeriods.Count > 0 && topfilter.Spec.Filter.PeriodsMode == CriteriaMode.Or) {
                topfilters.Add(periodfilter = topfilter.CloneWith((f) => { f.Filter.RequirePeriods.Clear(); f.Filter.ExcludePeriods.Clear(); }));
            }
            TrackBrowserLibraryFilter formfilter = topfilter;
            if (topfilter.Spec.Filter.RequireForms.Count + topfilter.Spec.Filter.ExcludeForms.Count > 0 && topfilter.Spec.Filter.FormsMode == CriteriaMode.Or) {
                topfilters.Add(formfilter = topfilter.CloneWith((f) => { f.Filter.RequireForms.Clear(); f.Filter.ExcludeForms.Clear(); }));
            }
            TrackBrowserLibraryFilter instrumentationfilter = topfilter;
            if (topfilter.Spec.Filter.RequireInstrumentations.Count + topfilter.Spec.Filter.ExcludeInstrumentations.Count > 0 && topfilter.Spec.Filter.InstrumentationsMode == CriteriaMode.Or) {
                topfilters.Add(instrumentationfilter = topfilter.CloneWith((f) => { f.Filter.RequireInstrumentations.Clear(); f.Filter.ExcludeInstrumentations.Clear(); }));
            }

            // These stay null when precomputed info exists, so the source and quality checks in
            // the pass never match. Unlike the facets above, they are relaxed whatever the mode.
            TrackBrowserLibraryFilter sourcefilter = default, qualityfilter = default;
            if (browse_filterinfo == null) {
                sourcefilter = topfilter;
                qualityfilter = topfilter;
                if (topfilter.Spec.Filter.RequireSources.Count + topfilter.Spec.Filter.ExcludeSources.Count > 0) {
                    topfilters.Add(sourcefilter = topfilter.CloneWith((f) => { f.Filter.RequireSources.Clear(); f.Filter.ExcludeSources.Clear(); }));
                }
                if (topfilter.Spec.Filter.RequireQualities.Count + topfilter.Spec.Filter.ExcludeQualities.Count > 0) {
                    topfilters.Add(qualityfilter = topfilter.CloneWith((f) => { f.Filter.RequireQualities.Clear(); f.Filter.ExcludeQualities.Clear(); }));
                }
            }

            // Reused for every group and cleared at the start of walkset. Being sets, they count a
            // value once per group even when several tracks share it.
            var labelset = new HashSet<string>();
            var genreset = new HashSet<string>();
            var roleset = new HashSet<string>();
            var composerset = new HashSet<LibraryPerformer>();
            var conductorset = new HashSet<LibraryPerformer>();
            var producerset = new HashSet<LibraryPerformer>();
            var ensembleset = new HashSet<LibraryPerformer>();
            var performerset = new HashSet<LibraryPerformer>();
            var workset = new HashSet<LibraryWork>();
            foreach (var librarytrackset in libraryunfiltered) {
                // The first track's work stands for the group's work in the period, form,
                // instrumentation and work tallies.
                var w1 = librarytrackset[0].Performance?.Work;
                bool iscomplete = false, isfavorite = false, isplayed = false;
                bool walked = false;
                // Runs at most once per group, and only after some filter accepts the group, so
                // groups that no filter accepts are never walked.
                void walkset() {
                    if (walked) {
                        return;
                    }
                    walked = true;
                    labelset.Clear();
                    genreset.Clear();
                    roleset.Clear();
                    composerset.Clear();
                    conductorset.Clear();
                    producerset.Clear();
                    ensembleset.Clear();
                    performerset.Clear();
                    workset.Clear();

                    // Labels and genres come from the first track's album only.
                    foreach (var label in librarytrackset[0].Album.Labels) {
                        labelset.Add(label.Name);
                    }

                    foreach (var genre in librarytrackset[0].Album.Genres) {
                        genreset.Add(genre.Name);
                    }

                    foreach (var track in librarytrackset) {
                        // A group counts as complete if any of its tracks has a complete
                        // performance.
                        iscomplete |= track.Performance?.IsComplete == true;

                        foreach (var credit in track.Credits) {
                            // Credits that are not filterable contribute neither roles nor people.
                            if (Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(credit.Type.CreditTypeName(), credit.Role.Name)) {
                                // Collects every role the given performer holds in this group.
                                // This feeds the role facet.
                                if (credit.Performer == performer) {
                                    roleset.Add(credit.Role.Name);
                                }

                                if (credit.Type == CreditType.Composer) {
                                    composerset.Add(credit.Performer);
                                }
                                else if (credit.Type == CreditType.Conductor) {
                                    conductorset.Add(credit.Performer);
                                }
                                else if (credit.Type == CreditType.Producer && CreditUtil.IsNotableProductionRole(credit.Role.Name)) {
                                    producerset.Add(credit.Performer); //producers
                                }
                                else if (credit.Type == CreditType.Ensemble) {
                                    ensembleset.Add(credit.Performer);
                                }
                                else if (credit.Type == CreditType.Performer || credit.Type == CreditType.MainPerformer) {
                                    performerset.Add(credit.Performer);
                                }
                            }
                        }

                        // Composers of each track's work are counted alongside the composer
                        // credits, and the set removes duplicates. "Composer" is added as a role
                        // when the given performer is one of them.
                        if (track.Performance != null) {
                            foreach (var composer in track.Performance.Work.Composers) {
                                if (composer == performer) {
                                    roleset.Add("Composer");
                                }

                                composerset.Add(composer);
                            }
                        }
                    }

                    // Only the first track's work goes into workset, although composers are taken
                    // from every track's work.
                    if (w1 != null) {
                        workset.Add(w1);
                    }

                    var profileId = profileidguid;
                    // Favourite and played are true if any track in the group is favourite or has
                    // a last play for this profile.
                    isfavorite = librarytrackset.Any(t => t.GetIsFavorite(profileId));
                    isplayed = librarytrackset.Any(t => t.GetLastPlay(profileId) != null);
                }

                // A group can be accepted by several filters. Several facet variables may all
                // reference topfilter, so one accepting filter can feed many facets at once.
                foreach (var filter in topfilters) {
                    // A group passes a filter when at least one of its tracks is accepted.
                    if (librarytrackset.Any(y => filter.Accepts(y))) {
                        walkset();
                        if (w1 != null) {
                            // Period, form and instrumentation each add one per accepted group,
                            // read from the first track's work. They are skipped when that value
                            // is missing.
                            if (filter == periodfilter && w1.Period != null) {
                                periods[w1.Period.Name] = periods.TryGetValue(w1.Period.Name, out var prevcount) ? prevcount + 1 : 1;
                            }
                            if (filter == formfilter && w1.Form != null) {
                                forms[w1.Form.Name] = forms.TryGetValue(w1.Form.Name, out var prevcount) ? prevcount + 1 : 1;
                            }
                            if (filter == instrumentationfilter) {
                                // Groups whose work has no instrumentation, or no display string
                                // for it, are not counted here.
                                var instrumentationstring = w1.Instrumentation?.ToDisplayString();
                                if (instrumentationstring != null) {
                                    instrumentations[instrumentationstring] = instrumentations.TryGetValue(instrumentationstring, out var prevcount) ? prevcount + 1 : 1;
                                }
                            }
                        }

                        // Played, favourite, complete and in-library counting use the filter
                        // without complete-performance criteria, so each group counts once.
                        if (filter == isplayedfilter) {
                            // Favourite, played and complete here are the values walkset computed
                            // for the group.
                            if (isfavorite) {
                                IsFavoriteCount += 1;
                            }
                            else {
                                IsNotFavoriteCount += 1;
                            }

                            if (isplayed) {
                                IsPlayedCount += 1;
                            }
                            else {
                                IsNotPlayedCount += 1;
                            }

                            if (iscomplete) {
                                // Added on top of any precomputed complete count set earlier.
                                IsCompletePerformanceCount += 1;
                            }
                            else {
                                IsNotCompletePerformanceCount += 1;
                            }

                            // Counts accepted groups. The IsInLibrary flag is taken from the
                            // parameter and not derived from this count.
                            IsInLibraryCount += 1;
                        }

                        if (filter == genrefilter) {
                            foreach (var str in genreset) {
                                genres[str] = genres.TryGetValue(str, out var prevcount) ? prevcount + 1 : 1;
                                // Adds the same one-per-group count to the genre-object tally,
                                // keyed by the library's object for this name.
                                var genreobject = library.GetGenre(str);
                                genreObjects[genreobject] = genreObjects.TryGetValue(genreobject, out prevcount) ? prevcount + 1 : 1;
                            }
                        }

                        if (filter == labelfilter) {
                            foreach (var str in labelset) {
                                labels[str] = labels.TryGetValue(str, out var prevcount) ? prevcount + 1 : 1;
                            }
                        }

                        if (filter == rolefilter) {
                            foreach (var str in roleset) {
                                roles[str] = roles.TryGetValue(str, out var prevcount) ? prevcount + 1 : 1;
                            }
                        }

                        if (filter == composerfilter) {
                            foreach (var comp in composerset) {
                                composerH.Add(comp, 1);
                            }
                        }

                        if (filter == conductorfilter) {
                            foreach (var comp in conductorset) {
                                conductorH.Add(comp, 1);
                            }
                        }

                        if (filter == producerfilter) {
                            foreach (var comp in producerset) {
                                producerH.Add(comp, 1);
                            }
                        }

                        if (filter == ensemblefilter) {
                            foreach (var comp in ensembleset) {
                                ensembleH.Add(comp, 1);
                            }
                        }

                        if (filter == performerfilter) {
                            foreach (var comp in performerset) {
                                performerH.Add(comp, 1);
                            }
                        }

                        if (filter == workfilter) {
                            foreach (var work in workset) {
                                workH.Add(work, 1);
                            }
                        }

                        if (sourcefilter == filter) {
                            // Source and quality come from the group's first track, one per
                            // accepted group.
                            sources[librarytrackset[0].ContentSource] = sources.TryGetValue(librarytrackset[0].ContentSource, out var prevcount) ? prevcount + 1 : 1;
                        }
                        if (qualityfilter == filter) {
                            var qualstr = librarytrackset[0].GetBrowserQuality();
                            qualities[qualstr] = qualities.TryGetValue(qualstr, out var prevcount) ? prevcount + 1 : 1;
                        }
                    }
                }
            }
        }

        // Runs whether or not a filter is active. A group with no library track is not in the
        // library, so it also counts as not played and not favourite. All returns true on an empty
        // group, so an empty group counts here too.
        foreach (var listItems in items) {
            if (listItems.All(x => x.LibraryTrack == null)) {
                IsNotInLibraryCount += 1;
                IsNotPlayedCount += 1; //Never played if not in library!
                IsNotFavoriteCount += 1; //Never favorite if not in library!
            }
        }

        {
            // Periods, instrumentations and forms are sorted by count, highest first, without
            // Finish. The stable sort leaves ties in the dictionary's enumeration order.
            Periods = (from x in periods.OrderByDescending(x => x.Value) select new HistogramItem<string>(x.Key, x.Value)).ToDataList();
            Instrumentations = (from x in instrumentations.OrderByDescending(x => x.Value) select new HistogramItem<string>(x.Key, x.Value)).ToDataList();
            Forms = (from x in forms.OrderByDescending(x => x.Value) select new HistogramItem<string>(x.Key, x.Value)).ToDataList();

            // Qualities and sources are finished with no mode and no selected values.
            Qualities = qualities.Finish(null, null, null);
            Sources = sources.Finish(null, null, null);

            // When topfilter is null the null-conditional chain short-circuits, so both the mode
            // and the selection argument are null and ExcludeGenres is never read.
            Genres = genres.Finish(topfilter?.Spec.Filter.GenresMode, topfilter?.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres).Select(x => x.Name));
            var localDict = global::Base.LocalizationDict.Instance;
            var sortLang = sortEnv.Language;
            // Orders genre objects by display name. Default genres are compared by their localized
            // name in the sort language, and others by their stored name.
            var comparer = System.Collections.Generic.Comparer<GenreLite>.Create(Compare);
            GenreObjects = genreObjects.Finish(topfilter?.Spec.Filter.GenresMode, topfilter?.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres), comparer);
            // Local function, valid before its declaration, that captures the localization
            // dictionary, sort language and sortEnv set up above.
            int Compare(Zalsabex.Broker.Api.GenreLite a, Zalsabex.Broker.Api.GenreLite b) {
                var aname = a.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, a.Name) : a.Name;
                var bname = b.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, b.Name) : b.Name;
                return sortEnv.LanguageStringCompare(aname, bname);
            }
            // Each remaining facet is finished with its mode and its required and excluded values
            // joined, the same way as genres.
            Roles = roles.Finish(topfilter?.Spec.Filter.RolesMode, topfilter?.Spec.Filter.RequireRoles.Concat(topfilter.Spec.Filter.ExcludeRoles));
            Labels = labels.Finish(topfilter?.Spec.Filter.LabelsMode, topfilter?.Spec.Filter.RequireLabels.Concat(topfilter.Spec.Filter.ExcludeLabels));
            Composers = composerH.Finish(topfilter?.Spec.Filter.ComposersMode, topfilter?.Spec.Filter.RequireComposers.Concat(topfilter.Spec.Filter.ExcludeComposers));
            Conductors = conductorH.Finish(topfilter?.Spec.Filter.ConductorsMode, topfilter?.Spec.Filter.RequireConductors.Concat(topfilter.Spec.Filter.ExcludeConductors));
            Ensembles = ensembleH.Finish(topfilter?.Spec.Filter.EnsemblesMode, topfilter?.Spec.Filter.RequireEnsembles.Concat(topfilter.Spec.Filter.ExcludeEnsembles));
            Performers = performerH.Finish(topfilter?.Spec.Filter.PerformersMode, topfilter?.Spec.Filter.RequirePerformers.Concat(topfilter.Spec.Filter.ExcludePerformers));
            Producers = producerH.Finish(topfilter?.Spec.Filter.ProducersMode, topfilter?.Spec.Filter.RequireProducers.Concat(topfilter.Spec.Filter.ExcludeProducers));
            Works = workH.Finish(topfilter?.Spec.Filter.WorksMode, topfilter?.Spec.Filter.RequireWorks.Concat(topfilter.Spec.Filter.ExcludeWorks));
        }
    }


    /// <summary>
    /// Wraps every item and library track in a one-element array, so each track counts as its own
    /// group in the main constructor.
    /// </summary>
    public TrackBrowserFilterInfo(Library library, TrackBrowserLibraryFilter topfilter, bool isinlibrary, Api.Profile profile, TrackFilterInfo browse_filterinfo, IEnumerable<TrackBrowserItem> items, IEnumerable<LibraryTrack> libraryunfiltered, SortEnv sortEnv, LibraryPerformer performer = null) : this(library, topfilter, isinlibrary, profile, browse_filterinfo, items.Select(x => new TrackBrowserItem[] { x }), libraryunfiltered.Select(x => new LibraryTrack[] { x }), sortEnv, performer) { }

    /// <summary>
    /// Copied from the constructor argument, not computed from the tracks.
    /// </summary>
    public bool IsInLibrary { get; private set; }

    /// <summary>
    /// Number of library groups accepted by the filter used for the played and favourite counts.
    /// </summary>
    public int IsInLibraryCount { get; private set; }

    /// <summary>
    /// Number of item groups where no item has a library track.
    /// </summary>
    public int IsNotInLibraryCount { get; private set; }

    public int IsPlayedCount { get; private set; }

    /// <summary>
    /// Counts unplayed accepted library groups plus every group that is not in the library.
    /// </summary>
    public int IsNotPlayedCount { get; private set; }

    public int IsFavoriteCount { get; private set; }

    public int IsNotFavoriteCount { get; private set; }

    /// <summary>
    /// Set only from the precomputed info. It stays zero otherwise.
    /// </summary>
    public int IsLiveCount { get; private set; }

    public int IsNotLiveCount { get; private set; }

    /// <summary>
    /// Precomputed count plus the complete groups found by the local pass.
    /// </summary>
    public int IsCompletePerformanceCount { get; private set; }

    public int IsNotCompletePerformanceCount { get; private set; }

    public DataList<HistogramItem<string>> Qualities { get; private set; }

    public DataList<HistogramItem<MediaSource>> Sources { get; private set; }

    public DataList<HistogramItem<string>> Genres { get; private set; }

    public DataList<HistogramItem<GenreLite>> GenreObjects { get; private set; }

    public DataList<HistogramItem<string>> Roles { get; private set; }

    public DataList<HistogramItem<string>> Labels { get; private set; }

    public PerformerHistogramBrowser Composers { get; private set; }

    public PerformerHistogramBrowser Conductors { get; private set; }

    public PerformerHistogramBrowser Producers { get; private set; }

    public PerformerHistogramBrowser Ensembles { get; private set; }

    public PerformerHistogramBrowser Performers { get; private set; }

    public WorkHistogramBrowser Works { get; private set; }

    /// <summary>
    /// The explicit interface members return the concrete browsers under their Api types.
    /// </summary>
    Api.PerformerHistogramBrowser Api.TrackBrowserFilterInfo.Composers => Composers;

    Api.PerformerHistogramBrowser Api.TrackBrowserFilterInfo.Conductors => Conductors;

    Api.PerformerHistogramBrowser Api.TrackBrowserFilterInfo.Producers => Producers;

    Api.PerformerHistogramBrowser Api.TrackBrowserFilterInfo.Ensembles => Ensembles;

    Api.PerformerHistogramBrowser Api.TrackBrowserFilterInfo.Performers => Performers;

    Api.WorkHistogramBrowser Api.TrackBrowserFilterInfo.Works => Works;

    /// <summary>
    /// Ordered by descending count, built directly rather than through Finish.
    /// </summary>
    public DataList<HistogramItem<string>> Periods { get; private set; }

    public DataList<HistogramItem<string>> Instrumentations { get; private set; }

    public DataList<HistogramItem<string>> Forms { get; private set; }
}
