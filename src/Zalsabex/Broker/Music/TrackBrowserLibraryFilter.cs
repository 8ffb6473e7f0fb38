/*
 * Decides whether a library track passes a track-browser filter spec, optionally narrowed to one
 * performer or one work. The constructor does the per-spec work once: it builds the sort
 * environment, compiles the text pattern and resolves the composer, conductor, producer, ensemble,
 * performer and work lists. AcceptsImp is the entry point. With "Performance" grouping it accepts
 * a track when any track of the same performance passes. AcceptsTrack runs the checks in a fixed
 * sequence and returns false at the first one that fails. CloneWith builds a fresh filter from an
 * edited copy of the spec.
 */
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata.Credits;
using CreditType = Zalsabex.Broker.Api.CreditType;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalsabex.Broker.Music
{
    public sealed class TrackBrowserLibraryFilter : BrowserLibraryFilterBase<LibraryTrack>
    {
        /// <summary>
        /// Kept so that Spec and CloneWith can hand it on; every check reads its Filter and
        /// IncludeHidden at match time.
        /// </summary>
        private readonly TrackBrowserSpec _spec;
        /// <summary>
        /// When set, a track must credit this performer in one of the types IsPerformerOk accepts,
        /// and the role criteria compare credits against it.
        /// </summary>
        private readonly LibraryPerformer _performer;
        /// <summary>
        /// When set, only tracks whose performance's work is this one (compared with ==) can pass;
        /// a track with no performance is rejected.
        /// </summary>
        private readonly LibraryWork _work;
        /// <summary>
        /// Supplies the UI language, library and language preferences that the album and performer
        /// filter-key lookups use.
        /// </summary>
        private readonly SortEnv _env;
        /// <summary>
        /// Null when the spec has no text filter, which switches the text check off entirely.
        /// </summary>
        private readonly Regex _keytextfilter;
        private readonly LibraryPerformer[] _requirecomposers;
        private readonly LibraryPerformer[] _excludecomposers;
        private readonly LibraryPerformer[] _requireconductors;
        private readonly LibraryPerformer[] _excludeconductors;
        private readonly LibraryPerformer[] _requireproducers;
        private readonly LibraryPerformer[] _excludeproducers;
        private readonly LibraryPerformer[] _requireensembles;
        private readonly LibraryPerformer[] _excludeensembles;
        private readonly LibraryPerformer[] _requireperformers;
        private readonly LibraryPerformer[] _excludeperformers;
        private readonly LibraryWork[] _requireworks;
        private readonly LibraryWork[] _excludeworks;
        /// <summary>
        /// Gates both complete-performance criteria; while false, RequireIsCompletePerformance and
        /// ExcludeIsCompletePerformance have no effect.
        /// </summary>
        private readonly bool _has_complete_performances;

        /// <summary>
        /// All spec-derived state is computed here once, so a later change to the spec object is
        /// not reflected in the regex or the resolved lists; use CloneWith instead.
        /// </summary>
        public TrackBrowserLibraryFilter(Library library, Api.Profile profile, TrackBrowserSpec spec, LibraryPerformer performer = null, LibraryWork work = null, bool has_complete_performances = false)
            : base(library, profile)
        {
            _spec = spec;
            _env = new SortEnv
            {
                Language = spec.UiLanguage,
                Library = library,
                LanguagePreferences = spec.LanguagePreferences,
            };

            _performer = performer;
            _work = work;
            _has_complete_performances = has_complete_performances;

            // The pattern is built only when a text filter exists; otherwise _keytextfilter keeps
            // its default null.
            if (spec.Filter.TextFilter != null)
            {
                _keytextfilter = TextFilterHelper.GenerateKeyTextFilter(spec.Filter.TextFilter, true);
            }

            // Each require/exclude list is resolved once here, so the per-track lambdas compare
            // credit performers against these arrays with == instead of looking performers up for
            // every track.
            _requirecomposers = TransformPerformers(library, spec.Filter.RequireComposers, true);
            _excludecomposers = TransformPerformers(library, spec.Filter.ExcludeComposers, false);
            _requireconductors = TransformPerformers(library, spec.Filter.RequireConductors, true);
            _excludeconductors = TransformPerformers(library, spec.Filter.ExcludeConductors, false);
            _requireproducers = TransformPerformers(library, spec.Filter.RequireProducers, true);
            _excludeproducers = TransformPerformers(library, spec.Filter.ExcludeProducers, false);
            _requireensembles = TransformPerformers(library, spec.Filter.RequireEnsembles, true);
            _excludeensembles = TransformPerformers(library, spec.Filter.ExcludeEnsembles, false);
            _requireperformers = TransformPerformers(library, spec.Filter.RequirePerformers, true);
            _excludeperformers = TransformPerformers(library, spec.Filter.ExcludePerformers, false);
            _requireworks = TransformWorks(library, spec.Filter.RequireWorks, true);
            _excludeworks = TransformWorks(library, spec.Filter.ExcludeWorks, false);
        }

        /// <summary>
        /// cb_spec edits the value returned by _spec.Clone(), and the new filter is built from it,
        /// which recomputes the regex and the resolved lists. The performer, the work and the
        /// complete-performance flag are carried over unchanged.
        /// </summary>
        public TrackBrowserLibraryFilter CloneWith(System.Action<TrackBrowserSpec> cb_spec)
        {
            var spec = _spec.Clone();
            cb_spec(spec);

            return new TrackBrowserLibraryFilter(_library, _profile, spec, _performer, _work, _has_complete_performances);
        }

        public TrackBrowserSpec Spec => _spec;

        public override bool AcceptsImp(LibraryTrack track)
        {
            // Under performance grouping, a whole performance shows or hides together, so a track
            // also passes when a sibling track matches. Example: tracks A (matches) and B (does
            // not) of one performance are both accepted.
            if (track.Performance != null && _spec.Grouping == "Performance")
            {
                // This check runs before the siblings are tried, so a hidden track cannot be
                // pulled in by a visible sibling that matches.
                if (track.IsHidden == true && !_spec.IncludeHidden)
                    return false;

                if (AcceptsTrack(track))
                    return true;

                foreach (var other in track.Performance.Tracks)
                {
                    // Skips the track just tested by AcceptsTrack so that it is not evaluated
                    // twice.
                    if (other == track)
                        continue;

                    if (AcceptsTrack(other))
                        return true;
                }

                return false;
            }

            return AcceptsTrack(track);
        }

        /// <summary>
        /// Each block below can only reject. A criterion whose list is empty, or whose bool flag is
        /// not true, is passed over, and the track is accepted only when it survives every block.
        /// </summary>
        private bool AcceptsTrack(LibraryTrack track)
        {
            var filter = _spec.Filter;

            if (track.IsHidden == true && !_spec.IncludeHidden)
                return false;

            // With _work set, a track whose Performance or Work is null yields null here, which
            // differs from _work, so the track is rejected.
            if (_work != null)
            {
                if (track?.Performance?.Work != _work)
                    return false;
            }

            if (_performer != null)
            {
                if (!IsPerformerOk(track))
                    return false;
            }

            // The track is dropped only when none of the keys matches. The && chain stops at the
            // first key that matches, and MatchesAnyCredit, which loops over credits, is tried
            // last.
            if ((_keytextfilter != null) &&
                !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, track.Album.GetPerformedByFilterKey(_env)) &&
                !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, track.Album.GetFilterKey(_env)) &&
                !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, track.FilterKey) &&

                !MatchesAnyCredit(track))
            {
                return false;
            }

            // Favorite and played state is looked up per profile through _profileidguid, so the
            // same track can pass for one profile and fail for another.
            if (filter.RequireIsFavorite == true && !track.GetIsFavorite(_profileidguid))
                return false;

            if (filter.ExcludeIsFavorite == true && track.GetIsFavorite(_profileidguid))
                return false;

            if (filter.RequireIsPlayed == true)
            {
                if (track.GetLastPlay(_profileidguid) == null)
                    return false;
            }

            if (filter.ExcludeIsPlayed == true)
            {
                if (track.GetLastPlay(_profileidguid) != null)
                    return false;
            }

            if (filter.RequireIsLive == true && !track.IsLive)
                return false;

            if (filter.ExcludeIsLive == true && track.IsLive)
                return false;

            // Both conditions compare with true and != true, so a track with no performance counts
            // as not complete. It fails the require check and passes the exclude check.
            if (filter.RequireIsCompletePerformance == true && _has_complete_performances && track?.Performance?.IsComplete != true)
                return false;

            if (filter.ExcludeIsCompletePerformance == true && _has_complete_performances && track?.Performance?.IsComplete == true)
                return false;

            // All compares every required quality with the one value GetBrowserQuality returns.
            // Example: {Lossless} passes only Lossless tracks.
            if (filter.RequireQualities.Count > 0 && !filter.RequireQualities.All(x => track.GetBrowserQuality() == x))
                return false;

            if (filter.ExcludeQualities.Count > 0 && filter.ExcludeQualities.Any(x => track.GetBrowserQuality() == x))
                return false;

            if (filter.RequireSources.Count > 0 && !filter.RequireSources.All(x => track.ContentSource == x))
                return false;

            if (filter.ExcludeSources.Count > 0 && filter.ExcludeSources.Any(x => track.ContentSource == x))
                return false;

            // In And mode, each required genre name must appear among the album's genres. In Or
            // mode, one is enough. Example: required {Jazz, Blues} on an album tagged {Jazz} fails
            // And but passes Or. The exclude check is the same in both modes: any match rejects.
            if (filter.GenresMode == CriteriaMode.And)
            {
                if (filter.RequireGenres.Count > 0 && !filter.RequireGenres.All(x => track.Album.Genres.Any(y => y.Name == x.Name)))
                    return false;

                if (filter.ExcludeGenres.Count > 0 && filter.ExcludeGenres.Any(x => track.Album.Genres.Any(y => y.Name == x.Name)))
                    return false;
            }
            else
            {
                if (filter.RequireGenres.Count > 0 && !filter.RequireGenres.Any(x => track.Album.Genres.Any(y => y.Name == x.Name)))
                    return false;

                if (filter.ExcludeGenres.Count > 0 && filter.ExcludeGenres.Any(x => track.Album.Genres.Any(y => y.Name == x.Name)))
                    return false;
            }

            // Labels follow the same And/Or pattern as genres, but they compare the label's Name
            // with the required string directly.
            if (filter.LabelsMode == CriteriaMode.And)
            {
                if (filter.RequireLabels.Count > 0 && !filter.RequireLabels.All(x => track.Album.Labels.Any(y => y.Name == x)))
                    return false;

                if (filter.ExcludeLabels.Count > 0 && filter.ExcludeLabels.Any(x => track.Album.Labels.Any(y => y.Name == x)))
                    return false;
            }
            else
            {
                if (filter.RequireLabels.Count > 0 && !filter.RequireLabels.Any(x => track.Album.Labels.Any(y => y.Name == x)))
                    return false;

                if (filter.ExcludeLabels.Count > 0 && filter.ExcludeLabels.Any(x => track.Album.Labels.Any(y => y.Name == x)))
                    return false;
            }

            // Role criteria count only credits whose performer equals _performer, so a role held
            // by someone else on the track does not satisfy RequireRoles or trigger ExcludeRoles.
            if (filter.RolesMode == CriteriaMode.And)
            {
                if (filter.RequireRoles.Count > 0 && !filter.RequireRoles.All(role => track.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;

                if (filter.ExcludeRoles.Count > 0 && filter.ExcludeRoles.Any(role => track.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
            }
            else
            {
                if (filter.RequireRoles.Count > 0 && !filter.RequireRoles.Any(role => track.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;

                if (filter.ExcludeRoles.Count > 0 && filter.ExcludeRoles.Any(role => track.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
            }

            // Composers, conductors and ensembles each match on one credit type. And mode needs
            // every resolved performer to hold such a credit, Or mode needs one, and any excluded
            // performer holding one rejects the track.
            if (filter.ComposersMode == CriteriaMode.And)
            {
                if (_requirecomposers.Length > 0 && !_requirecomposers.All(p => track.AnyCredit(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
                    return false;

                if (_excludecomposers.Length > 0 && _excludecomposers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requirecomposers.Length > 0 && !_requirecomposers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
                    return false;

                if (_excludecomposers.Length > 0 && _excludecomposers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Composer && cred.Performer == p)))
                    return false;
            }

            if (filter.ConductorsMode == CriteriaMode.And)
            {
                if (_requireconductors.Length > 0 && !_requireconductors.All(p => track.AnyCredit(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
                    return false;

                if (_excludeconductors.Length > 0 && _excludeconductors.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireconductors.Length > 0 && !_requireconductors.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
                    return false;

                if (_excludeconductors.Length > 0 && _excludeconductors.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Conductor && cred.Performer == p)))
                    return false;
            }

            if (filter.EnsemblesMode == CriteriaMode.And)
            {
                if (_requireensembles.Length > 0 && !_requireensembles.All(p => track.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;

                if (_excludeensembles.Length > 0 && _excludeensembles.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireensembles.Length > 0 && !_requireensembles.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;

                if (_excludeensembles.Length > 0 && _excludeensembles.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
            }

            if (filter.PerformersMode == CriteriaMode.And)
            {
                // Here the MainPerformer and Performer credit types both count, so a main
                // performer satisfies the performer criteria.
                if (_requireperformers.Length > 0 && !_requireperformers.All(p => track.AnyCredit(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer) && cred.Performer == p)))
                    return false;

                if (_excludeperformers.Length > 0 && _excludeperformers.Any(p => track.AnyCredit(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer) && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireperformers.Length > 0 && !_requireperformers.Any(p => track.AnyCredit(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer) && cred.Performer == p)))
                    return false;

                if (_excludeperformers.Length > 0 && _excludeperformers.Any(p => track.AnyCredit(cred => (cred.Type == CreditType.MainPerformer || cred.Type == CreditType.Performer) && cred.Performer == p)))
                    return false;
            }

            if (filter.ProducersMode == CriteriaMode.And)
            {
                // Only Production credits whose role name passes
                // CreditUtil.IsNotableProductionRole count. Other production credits neither
                // satisfy a required producer nor trigger an excluded one.
                if (_requireproducers.Length > 0 && !_requireproducers.All(p => track.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;

                if (_excludeproducers.Length > 0 && _excludeproducers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireproducers.Length > 0 && !_requireproducers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;

                if (_excludeproducers.Length > 0 && _excludeproducers.Any(p => track.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
            }

            if (filter.PeriodsMode == CriteriaMode.And)
            {
                // A track has at most one work period, so in And mode every required name must
                // equal that single name. A track with no performance or no period yields null and
                // fails any non-null requirement.
                if (filter.RequirePeriods.Count > 0 && !filter.RequirePeriods.All(x => track.Performance?.Work.Period?.Name == x))
                    return false;

                if (filter.ExcludePeriods.Count > 0 && filter.ExcludePeriods.Any(x => track.Performance?.Work.Period?.Name == x))
                    return false;
            }
            else
            {
                if (filter.RequirePeriods.Count > 0 && !filter.RequirePeriods.Any(x => track.Performance?.Work.Period?.Name == x))
                    return false;

                if (filter.ExcludePeriods.Count > 0 && filter.ExcludePeriods.Any(x => track.Performance?.Work.Period?.Name == x))
                    return false;
            }

            if (filter.FormsMode == CriteriaMode.And)
            {
                // Forms follow the same single-value comparison as periods, using the work's Form
                // name.
                if (filter.RequireForms.Count > 0 && !filter.RequireForms.All(x => track.Performance?.Work.Form?.Name == x))
                    return false;

                if (filter.ExcludeForms.Count > 0 && filter.ExcludeForms.Any(x => track.Performance?.Work.Form?.Name == x))
                    return false;
            }
            else
            {
                if (filter.RequireForms.Count > 0 && !filter.RequireForms.Any(x => track.Performance?.Work.Form?.Name == x))
                    return false;

                if (filter.ExcludeForms.Count > 0 && filter.ExcludeForms.Any(x => track.Performance?.Work.Form?.Name == x))
                    return false;
            }

            if (filter.InstrumentationsMode == CriteriaMode.And)
            {
                // Instrumentations compare the display string of the work's instrumentation, so
                // the required values must match ToDisplayString output exactly.
                if (filter.RequireInstrumentations.Count > 0 && !filter.RequireInstrumentations.All(x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x))
                    return false;

                if (filter.ExcludeInstrumentations.Count > 0 && filter.ExcludeInstrumentations.Any(x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x))
                    return false;
            }
            else
            {
                if (filter.RequireInstrumentations.Count > 0 && !filter.RequireInstrumentations.Any(x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x))
                    return false;

                if (filter.ExcludeInstrumentations.Count > 0 && filter.ExcludeInstrumentations.Any(x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x))
                    return false;
            }

            if (filter.WorksMode == CriteriaMode.And)
            {
                // These checks compare WorkId values from the spec's own RequireWorks and
                // ExcludeWorks lists. A track without a performance never equals a required work.
                if (filter.RequireWorks.Count > 0 && !filter.RequireWorks.All(x => track.Performance?.Work.WorkId == x.WorkId))
                    return false;

                if (filter.ExcludeWorks.Count > 0 && filter.ExcludeWorks.Any(x => track.Performance?.Work.WorkId == x.WorkId))
                    return false;
            }
            else
            {
                if (filter.RequireWorks.Count > 0 && !filter.RequireWorks.Any(x => track.Performance?.Work.WorkId == x.WorkId))
                    return false;

                if (filter.ExcludeWorks.Count > 0 && filter.ExcludeWorks.Any(x => track.Performance?.Work.WorkId == x.WorkId))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The track passes when any credit names _performer as conductor, ensemble or performer. A
        /// MainPerformer credit on its own does not qualify here.
        /// </summary>
        private bool IsPerformerOk(LibraryTrack track)
        {
            foreach (var cred in track.Credits)
            {
                if (cred.Performer == _performer)
                {
                    if (cred.Type == CreditType.Conductor)
                        return true;
                    if (cred.Type == CreditType.Ensemble)
                        return true;
                    if (cred.Type == CreditType.Performer)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only ensemble, conductor, main-performer and performer credits are matched against the
        /// text pattern, using each credited performer's filter key built with _env. Returns at the
        /// first match.
        /// </summary>
        private bool MatchesAnyCredit(LibraryTrack track)
        {
            foreach (LibraryCredit credit in track.Credits)
            {
                if (credit.Type == CreditType.Ensemble || credit.Type == CreditType.Conductor || credit.Type == CreditType.MainPerformer || credit.Type == CreditType.Performer)
                {
                    if (TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, credit.Performer.GetFilterKey(_env)))
                        return true;
                }
            }

            return false;
        }
    }
}
