/*
 * Decides whether one library album passes the album browser's current filter. The constructor
 * stores the spec and optional context: a performer, a work, a group-key computation and a sort
 * environment. It also builds the text-filter regex and the ten credit-filter arrays once, so
 * per-album checks reuse them. AcceptsImp runs the checks in a fixed order and returns false at
 * the first failure. CloneWith builds a sibling filter with the same context from an edited copy
 * of the spec.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Metadata.Credits;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public sealed class AlbumBrowserLibraryFilter : BrowserLibraryFilterBase<LibraryAlbum>
    {
        /// <summary>
        /// The spec holds every criterion that AcceptsImp reads. It is exposed through Spec and
        /// copied by CloneWith.
        /// </summary>
        private readonly AlbumBrowserSpec _spec;
        private readonly SortEnv _sortEnv;
        /// <summary>
        /// When set, albums are checked against the group-key lists. Role criteria match credits
        /// whose performer is exactly this value.
        /// </summary>
        private readonly LibraryPerformer _performer;
        private readonly LibraryWork _work;
        /// <summary>
        /// Stays null when the spec has no text filter, and AcceptsImp then skips the text check
        /// entirely.
        /// </summary>
        private readonly Regex _keytextfilter;
        /// <summary>
        /// The require and exclude arrays pair up by credit type. AcceptsImp tests them by Length,
        /// so each must be non-null after construction.
        /// </summary>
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
        /// <summary>
        /// Only consulted when _performer is set. If this is null then, every album is rejected
        /// because no group key can be computed.
        /// </summary>
        private readonly PerformerAlbumsGroupKeyComputation _groupkey;

        public AlbumBrowserLibraryFilter(Library library, Profile profile, AlbumBrowserSpec spec, LibraryPerformer performer = null,
            LibraryWork work = null, PerformerAlbumsGroupKeyComputation groupkey = null, SortEnv sortEnv = null)
            : base(library, profile)
        {
            _spec = spec;
            _performer = performer;
            _work = work;
            _groupkey = groupkey;
            _sortEnv = sortEnv;

            // The regex is built once here instead of once per album inside AcceptsImp.
            if (spec.Filter.TextFilter != null)
                _keytextfilter = TextFilterHelper.GenerateKeyTextFilter(spec.Filter.TextFilter);

            // Each spec list is converted through TransformPerformers with true for require lists
            // and false for exclude lists. The later checks compare credit performers against
            // these results, not against the raw spec entries.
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
        }

        /// <summary>
        /// Lets a caller change a single criterion without touching this instance. The callback
        /// edits the value returned by _spec.Clone(), not _spec itself.
        /// </summary>
        public AlbumBrowserLibraryFilter CloneWith(Action<AlbumBrowserSpec> cb_spec)
        {
            var spec = _spec.Clone();

            cb_spec(spec);

            // A new instance is built from scratch, so the regex and performer arrays are
            // recomputed from the edited spec. Library, profile, performer, work, group key and
            // sort env carry over unchanged.
            return new AlbumBrowserLibraryFilter(_library, _profile, spec, _performer, _work, _groupkey, _sortEnv);
        }

        public AlbumBrowserSpec Spec
        {
            get { return _spec; }
        }

        /// <summary>
        /// The checks are ordered with hidden, work and group tests first and the credit scans
        /// last. The first failing check returns false, and only an album that passes every check
        /// reaches the final true.
        /// </summary>
        public override bool AcceptsImp(LibraryAlbum album)
        {
            var filter = _spec.Filter;

            if (album.IsHidden && !_spec.IncludeHidden)
                return false;

            // All returns true on an empty sequence, so an album with no tracks is rejected
            // whenever a work is set. Null track or performance entries never match the work.
            if (_work != null && album.Tracks.All(x => x?.Performance?.Work != _work))
                return false;

            if (_performer != null)
            {
                string groupKey = _groupkey?.GetGroupKey(album);
                if (groupKey == null)
                    return false;
                // Group lists are matched by exact string equality. An empty require list imposes
                // no condition.
                if (filter.RequireGroups.Count > 0 && !filter.RequireGroups.Any(x => groupKey == x))
                    return false;
                if (filter.ExcludeGroups.Count > 0 && filter.ExcludeGroups.Any(x => groupKey == x))
                    return false;
            }

            // The album passes if either its performed-by key or its general filter key matches.
            // It is rejected only when both keys miss.
            if (_keytextfilter != null && !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, album.GetPerformedByFilterKey(_sortEnv)) && 
                                          !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, album.GetFilterKey(_sortEnv)))
                return false;

            // Favorite and last-play state is looked up by _profileidguid. If both
            // RequireIsFavorite and ExcludeIsFavorite are set, no album can pass.
            if (filter.RequireIsFavorite && !album.GetIsFavorite(_profileidguid))
                return false;

            if (filter.ExcludeIsFavorite && album.GetIsFavorite(_profileidguid))
                return false;

            if (filter.RequireIsPlayed)
            {
                var lastplay = album.GetLastPlay(_profileidguid);
                if (lastplay == null)
                    return false;
            }

            if (filter.ExcludeIsPlayed)
            {
                var lastplay = album.GetLastPlay(_profileidguid);
                if (lastplay != null)
                    return false;
            }

            // An album counts as live if its own flag is set or every track is live. Because All
            // is true on an empty sequence, an album with no tracks counts as live here and in the
            // exclude check below.
            if (filter.RequireIsLive && !album.IsLive && !album.Tracks.All(x => x.IsLive))
                return false;

            if (filter.ExcludeIsLive && (album.IsLive || album.Tracks.All(x => x.IsLive)))
                return false;

            // Quality is compared against each listed value in turn, so GetBrowserQuality may be
            // called several times per album.
            if (filter.RequireQualities.Count > 0 && !filter.RequireQualities.Any(x => album.GetBrowserQuality() == x))
                return false;

            if (filter.ExcludeQualities.Count > 0 && filter.ExcludeQualities.Any(x => album.GetBrowserQuality() == x))
                return false;

            if (filter.RequireSources.Count > 0 && !filter.RequireSources.Any(x => album.ContentSource == x))
                return false;

            if (filter.ExcludeSources.Count > 0 && filter.ExcludeSources.Any(x => album.ContentSource == x))
                return false;

            // With CriteriaMode.Or, every required genre name must appear on the album. In the
            // other mode, one required genre is enough. The exclude check is identical in both
            // branches: any listed genre present rejects the album. Genres are matched by Name,
            // not by reference.
            if (filter.GenresMode == CriteriaMode.Or)
            {
                if (filter.RequireGenres.Count > 0 && !filter.RequireGenres.All(x => album.Genres.Any(y => y.Name == x.Name)))
                    return false;
                if (filter.ExcludeGenres.Count > 0 && filter.ExcludeGenres.Any(x => album.Genres.Any(y => y.Name == x.Name)))
                    return false;
            }
            else
            {
                if (filter.RequireGenres.Count > 0 && !filter.RequireGenres.Any(x => album.Genres.Any(y => y.Name == x.Name)))
                    return false;
                if (filter.ExcludeGenres.Count > 0 && filter.ExcludeGenres.Any(x => album.Genres.Any(y => y.Name == x.Name)))
                    return false;
            }

            // Labels follow the same All/Any split as genres. The difference is that spec entries
            // are compared directly with each label's Name.
            if (filter.LabelsMode == CriteriaMode.Or)
            {
                if (filter.RequireLabels.Count > 0 && !filter.RequireLabels.All(x => album.Labels.Any(y => y.Name == x)))
                    return false;
                if (filter.ExcludeLabels.Count > 0 && filter.ExcludeLabels.Any(x => album.Labels.Any(y => y.Name == x)))
                    return false;
            }
            else
            {
                if (filter.RequireLabels.Count > 0 && !filter.RequireLabels.Any(x => album.Labels.Any(y => y.Name == x)))
                    return false;
                if (filter.ExcludeLabels.Count > 0 && filter.ExcludeLabels.Any(x => album.Labels.Any(y => y.Name == x)))
                    return false;
            }

            // Role criteria only look at credits whose performer is _performer. For example, a
            // required role of Violin passes only if _performer holds a Violin credit on this
            // album.
            if (filter.RolesMode == CriteriaMode.Or)
            {
                if (filter.RequireRoles.Count > 0 && !filter.RequireRoles.All(role => album.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
                if (filter.ExcludeRoles.Count > 0 && filter.ExcludeRoles.Any(role => album.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
            }
            else
            {
                if (filter.RequireRoles.Count > 0 && !filter.RequireRoles.Any(role => album.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
                if (filter.ExcludeRoles.Count > 0 && filter.ExcludeRoles.Any(role => album.AnyCredit(cred => cred.Role.Name == role && cred.Performer == _performer)))
                    return false;
            }

            // Composer and other credit-type blocks share one pattern. A required performer must
            // hold a credit of that CreditType on the album: all of them in Or mode, or at least
            // one otherwise. Any excluded performer holding such a credit rejects the album.
            if (filter.ComposersMode == CriteriaMode.Or)
            {
                if (_requirecomposers.Length > 0 && !_requirecomposers.All(p => album.AnyCredit(cred => cred.Type == CreditType.Composition && cred.Performer == p)))
                    return false;
                if (_excludecomposers.Length > 0 && _excludecomposers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Composition && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requirecomposers.Length > 0 && !_requirecomposers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Composition && cred.Performer == p)))
                    return false;
                if (_excludecomposers.Length > 0 && _excludecomposers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Composition && cred.Performer == p)))
                    return false;
            }

            if (filter.ConductorsMode == CriteriaMode.Or)
            {
                if (_requireconductors.Length > 0 && !_requireconductors.All(p => album.AnyCredit(cred => cred.Type == CreditType.Conducting && cred.Performer == p)))
                    return false;
                if (_excludeconductors.Length > 0 && _excludeconductors.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Conducting && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireconductors.Length > 0 && !_requireconductors.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Conducting && cred.Performer == p)))
                    return false;
                if (_excludeconductors.Length > 0 && _excludeconductors.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Conducting && cred.Performer == p)))
                    return false;
            }

            if (filter.EnsemblesMode == CriteriaMode.Or)
            {
                if (_requireensembles.Length > 0 && !_requireensembles.All(p => album.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
                if (_excludeensembles.Length > 0 && _excludeensembles.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireensembles.Length > 0 && !_requireensembles.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
                if (_excludeensembles.Length > 0 && _excludeensembles.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Ensemble && cred.Performer == p)))
                    return false;
            }

            // Both Performance and Soloist credits count as a performer credit.
            if (filter.PerformersMode == CriteriaMode.Or)
            {
                if (_requireperformers.Length > 0 && !_requireperformers.All(p => album.AnyCredit(cred => (cred.Type == CreditType.Performance || cred.Type == CreditType.Soloist) && cred.Performer == p)))
                    return false;
                if (_excludeperformers.Length > 0 && _excludeperformers.Any(p => album.AnyCredit(cred => (cred.Type == CreditType.Performance || cred.Type == CreditType.Soloist) && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireperformers.Length > 0 && !_requireperformers.Any(p => album.AnyCredit(cred => (cred.Type == CreditType.Performance || cred.Type == CreditType.Soloist) && cred.Performer == p)))
                    return false;
                if (_excludeperformers.Length > 0 && _excludeperformers.Any(p => album.AnyCredit(cred => (cred.Type == CreditType.Performance || cred.Type == CreditType.Soloist) && cred.Performer == p)))
                    return false;
            }

            // Only production credits whose role name CreditUtil.IsNotableProductionRole accepts
            // are counted. A producer with other production roles therefore neither satisfies a
            // require entry nor triggers an exclude entry.
            if (filter.ProducersMode == CriteriaMode.Or)
            {
                if (_requireproducers.Length > 0 && !_requireproducers.All(p => album.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
                if (_excludeproducers.Length > 0 && _excludeproducers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
            }
            else
            {
                if (_requireproducers.Length > 0 && !_requireproducers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
                if (_excludeproducers.Length > 0 && _excludeproducers.Any(p => album.AnyCredit(cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer == p)))
                    return false;
            }

            // Reached only when no criterion rejected the album. A spec with every list empty and
            // every flag off accepts all albums that are not hidden.
            return true;
        }
    }
}
