/*
 * Decides whether a library album appears in an album browser by running it through a fixed series
 * of spec-driven rules. The constructor turns the spec's text filter and performer lists into a
 * regex and performer arrays once, and AcceptsImp reuses them for every album. AcceptsImp returns
 * false at the first rule the album fails, and true only if no rule rejects it. CloneWith rebuilds
 * the filter with an edited spec and keeps the same performer, work, group-key and sort context.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata.Credits;
using CreditType = Zalsabex.Broker.Api.CreditType;

namespace Zalsabex.Broker.Music {
	public sealed class AlbumBrowserLibraryFilter : BrowserLibraryFilterBase<LibraryAlbum> {
		private readonly AlbumBrowserSpec _spec;

		private readonly SortEnv _sortEnv;

		private readonly LibraryPerformer _performer;

		private readonly LibraryWork _work;

		/// <summary>
		/// Null when the spec has no text filter, and then the text rule is skipped.
		/// </summary>
		private readonly Regex _keytextfilter;

		private readonly LibraryPerformer[] _requirecomposers, _excludecomposers;
		private readonly LibraryPerformer[] _requireconductors, _excludeconductors;
		private readonly LibraryPerformer[] _requireproducers, _excludeproducers;
		private readonly LibraryPerformer[] _requireensembles, _excludeensembles;
		private readonly LibraryPerformer[] _requireperformers, _excludeperformers;

		/// <summary>
		/// May be null; with a performer context set, a null computation yields a null group key,
		/// which rejects every album.
		/// </summary>
		private readonly PerformerAlbumsGroupKeyComputation _groupkey;

		public AlbumBrowserLibraryFilter(Library library, Api.Profile profile, AlbumBrowserSpec spec, LibraryPerformer performer=null, LibraryWork work=null, PerformerAlbumsGroupKeyComputation groupkey = null, SortEnv sortEnv = null) : base(library, profile) {
			_spec=spec;
			_performer=performer;
			_work=work;
			_groupkey=groupkey;
			_sortEnv=sortEnv;

			if(spec.Filter.TextFilter!=null) {
				_keytextfilter = TextFilterHelper.GenerateKeyTextFilter(spec.Filter.TextFilter, true);
			}

			// Each require/exclude pair is resolved against the library here, so AcceptsImp
			// compares performer objects instead of re-reading the spec for each album.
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
		/// The callback edits the result of Clone, and a new instance is constructed, so the regex
		/// and performer arrays are rebuilt from the edited spec.
		/// </summary>
		public AlbumBrowserLibraryFilter CloneWith(Action<AlbumBrowserSpec> cb_spec) {
			var new_spec = _spec.Clone();
			cb_spec(new_spec);
			return new AlbumBrowserLibraryFilter(_library, _profile, new_spec, _performer, _work, _groupkey, _sortEnv);
		}

		public AlbumBrowserSpec Spec => _spec;

		/// <summary>
		/// Each rule whose list is empty or whose flag is off is skipped, so a spec with no
		/// criteria accepts every visible album.
		/// </summary>
		public override bool AcceptsImp(LibraryAlbum album) {
			var filter = _spec.Filter;

			if(album.IsHidden && !_spec.IncludeHidden) return false;

			if(_work!=null) {
				// Rejects the album when no track's performance is of this work; the
				// null-conditionals let null tracks or performances count as non-matching, and an
				// album with no tracks is rejected.
				if(album.Tracks.All(x => !(x?.Performance?.Work==_work))) return false;
			}

			if(_performer!=null) {
				// Group rules apply only in a performer context; an album without a group key is
				// rejected before the require and exclude group lists are checked.
				var groupkey=_groupkey?.GetGroupKey(album);
				if(groupkey==null) return false;

				if(filter.RequireGroups.Count>0 && !filter.RequireGroups.Any(x => groupkey==x) ) return false;
				if(filter.ExcludeGroups.Count>0 &&  filter.ExcludeGroups.Any(x => groupkey==x) ) return false;
			}

			// Passes if the regex matches either the performed-by key or the album's own filter
			// key; it rejects only when both fail.
			if(_keytextfilter!=null && !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, album.GetPerformedByFilterKey(_sortEnv)) && !TextFilterHelper.MatchKeyTextFilterFast(_keytextfilter, album.GetFilterKey(_sortEnv))) return false;

			// Favorite and played state are read per profile; setting both the require and exclude
			// flag of a pair rejects every album.
			if(filter.RequireIsFavorite && !album.GetIsFavorite(_profileidguid)) return false;
			if(filter.ExcludeIsFavorite &&  album.GetIsFavorite(_profileidguid)) return false;

			if(filter.RequireIsPlayed) {
				if(!album.GetLastPlay(_profileidguid).HasValue) return false;
			}
			if(filter.ExcludeIsPlayed) {
				if( album.GetLastPlay(_profileidguid).HasValue) return false;
			}

			// An album passes the live requirement if it is flagged live or every track is live;
			// with no tracks, All returns true, so such an album counts as live here and under the
			// exclusion below.
			if(filter.RequireIsLive && !album.IsLive) {
				if(!(album.Tracks.All(x => x.IsLive))) return false;
			}

			if(filter.ExcludeIsLive) {
				if(album.IsLive || album.Tracks.All(x => x.IsLive) ) return false;
			}

			// Qualities and sources are single values per album, so a match against any listed
			// value is enough to require or exclude.
			if(filter.RequireQualities.Count>0 && !filter.RequireQualities.Any(x => album.GetBrowserQuality()==x) ) return false;
			if(filter.ExcludeQualities.Count>0 &&  filter.ExcludeQualities.Any(x => album.GetBrowserQuality()==x) ) return false;

			if(filter.RequireSources.Count>0 && !filter.RequireSources.Any(x => album.ContentSource==x) ) return false;
			if(filter.ExcludeSources.Count>0 &&  filter.ExcludeSources.Any(x => album.ContentSource==x) ) return false;

			// And mode requires every listed genre, Or mode any one; for example, with required
			// genres Jazz and Blues and an album tagged only Jazz, And rejects and Or accepts.
			// Genres are matched by name. Exclusion is the same in both modes: any match rejects.
			if(filter.GenresMode==CriteriaMode.And) {
				if(filter.RequireGenres.Count>0 && !filter.RequireGenres.All(x => album.Genres.Any(y => y.Name==x.Name)) ) return false;
				if(filter.ExcludeGenres.Count>0 &&  filter.ExcludeGenres.Any(x => album.Genres.Any(y => y.Name==x.Name)) ) return false;
			} else {
				if(filter.RequireGenres.Count>0 && !filter.RequireGenres.Any(x => album.Genres.Any(y => y.Name==x.Name)) ) return false;
				if(filter.ExcludeGenres.Count>0 &&  filter.ExcludeGenres.Any(x => album.Genres.Any(y => y.Name==x.Name)) ) return false;
			}

			if(filter.LabelsMode==CriteriaMode.And) {
				if(filter.RequireLabels.Count>0 && !filter.RequireLabels.All(x => album.Labels.Any(y => y.Name==x)) ) return false;
				if(filter.ExcludeLabels.Count>0 &&  filter.ExcludeLabels.Any(x => album.Labels.Any(y => y.Name==x)) ) return false;
			} else {
				if(filter.RequireLabels.Count>0 && !filter.RequireLabels.Any(x => album.Labels.Any(y => y.Name==x)) ) return false;
				if(filter.ExcludeLabels.Count>0 &&  filter.ExcludeLabels.Any(x => album.Labels.Any(y => y.Name==x)) ) return false;
			}

			if(filter.RolesMode==CriteriaMode.And) {
				// Roles count only on credits whose performer is the filter's performer context,
				// so this checks that performer's roles on the album rather than any credit
				// holder's.
				if(filter.RequireRoles.Count>0 && !filter.RequireRoles.All(role => album.AnyCredit(cred => cred.Role.Name==role && cred.Performer==_performer)) ) return false;
				if(filter.ExcludeRoles.Count>0 &&  filter.ExcludeRoles.Any(role => album.AnyCredit(cred => cred.Role.Name==role && cred.Performer==_performer)) ) return false;
			} else {
				if(filter.RequireRoles.Count>0 && !filter.RequireRoles.Any(role => album.AnyCredit(cred => cred.Role.Name==role && cred.Performer==_performer)) ) return false;
				if(filter.ExcludeRoles.Count>0 &&  filter.ExcludeRoles.Any(role => album.AnyCredit(cred => cred.Role.Name==role && cred.Performer==_performer)) ) return false;
			}

			if(filter.ComposersMode==CriteriaMode.And) {
				// Credits are matched on credit type plus performer identity, so a composer listed
				// under another credit type does not satisfy this rule.
				if(_requirecomposers.Length>0 && !_requirecomposers.All(p => album.AnyCredit(cred => cred.Type==CreditType.Composer && cred.Performer==p)) ) return false;
				if(_excludecomposers.Length>0 &&  _excludecomposers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Composer && cred.Performer==p)) ) return false;
			} else {
				if(_requirecomposers.Length>0 && !_requirecomposers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Composer && cred.Performer==p)) ) return false;
				if(_excludecomposers.Length>0 &&  _excludecomposers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Composer && cred.Performer==p)) ) return false;
			}

			if(filter.ConductorsMode==CriteriaMode.And) {
				if(_requireconductors.Length>0 && !_requireconductors.All(p => album.AnyCredit(cred => cred.Type==CreditType.Conductor && cred.Performer==p)) ) return false;
				if(_excludeconductors.Length>0 &&  _excludeconductors.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Conductor && cred.Performer==p)) ) return false;
			} else {
				if(_requireconductors.Length>0 && !_requireconductors.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Conductor && cred.Performer==p)) ) return false;
				if(_excludeconductors.Length>0 &&  _excludeconductors.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Conductor && cred.Performer==p)) ) return false;
			}

			if(filter.EnsemblesMode==CriteriaMode.And) {
				if(_requireensembles.Length>0 && !_requireensembles.All(p => album.AnyCredit(cred => cred.Type==CreditType.Ensemble && cred.Performer==p)) ) return false;
				if(_excludeensembles.Length>0 &&  _excludeensembles.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Ensemble && cred.Performer==p)) ) return false;
			} else {
				if(_requireensembles.Length>0 && !_requireensembles.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Ensemble && cred.Performer==p)) ) return false;
				if(_excludeensembles.Length>0 &&  _excludeensembles.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Ensemble && cred.Performer==p)) ) return false;
			}

			if(filter.PerformersMode==CriteriaMode.And) {
				if(_requireperformers.Length>0 && !_requireperformers.All(p => album.AnyCredit(cred => (cred.Type==CreditType.Performer || cred.Type==CreditType.Performer) && cred.Performer==p)) ) return false;
				if(_excludeperformers.Length>0 &&  _excludeperformers.Any(p => album.AnyCredit(cred => (cred.Type==CreditType.Performer || cred.Type==CreditType.Performer) && cred.Performer==p)) ) return false;
			} else {
				if(_requireperformers.Length>0 && !_requireperformers.Any(p => album.AnyCredit(cred => (cred.Type==CreditType.Performer || cred.Type==CreditType.Performer) && cred.Performer==p)) ) return false;
				if(_excludeperformers.Length>0 &&  _excludeperformers.Any(p => album.AnyCredit(cred => (cred.Type==CreditType.Performer || cred.Type==CreditType.Performer) && cred.Performer==p)) ) return false;
			}

			if(filter.ProducersMode==CriteriaMode.And) {
				// Production credits count only when CreditUtil marks the role name as notable, so
				// minor production roles neither satisfy nor trigger these rules.
				if(_requireproducers.Length>0 && !_requireproducers.All(p => album.AnyCredit(cred => cred.Type==CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer==p)) ) return false;
				if(_excludeproducers.Length>0 &&  _excludeproducers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer==p)) ) return false;
			} else {
				if(_requireproducers.Length>0 && !_requireproducers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer==p)) ) return false;
				if(_excludeproducers.Length>0 &&  _excludeproducers.Any(p => album.AnyCredit(cred => cred.Type==CreditType.Production && CreditUtil.IsNotableProductionRole(cred.Role.Name) && cred.Performer==p)) ) return false;
			}

			// Reached only when no rule above rejected the album.
			return true;
		}
	}
}
