/*
 * Decides which library tracks a track browser shows, using a browser spec's filter with optional
 * fixed performer and work restrictions. The constructor turns the spec into ready-made matchers
 * once: a key-text regex and resolved performer and work arrays. Each candidate track then goes
 * through AcceptsImp, which may widen the test to the whole performance, and then through
 * AcceptsTrack. AcceptsTrack runs a fixed chain of require and exclude checks and rejects the
 * track at the first one that fails. CloneWith builds a changed copy of the filter without
 * touching the current one.
 */
using Zalsabex.Metadata.Credits;
using Eldelin.Broker.Api;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Eldelin.Broker.Music;

/// <summary>
/// All state is readonly and set in the constructor, so a spec change means building a new
/// instance, either directly or through CloneWith.
/// </summary>
public sealed class TrackBrowserLibraryFilter : BrowserLibraryFilterBase<LibraryTrack> {
	private readonly TrackBrowserSpec _spec;
	private readonly SortEnv _env;
	/// <summary>
	/// Stays null when the spec has no text filter, and a null value turns off the whole
	/// text-matching step in AcceptsTrack.
	/// </summary>
	private readonly Regex _keytextfilter;
	/// <summary>
	/// Fixed performer context: when set, a track must credit this performer, and the role criteria
	/// only count credits belonging to it.
	/// </summary>
	private readonly LibraryPerformer _performer;
	/// <summary>
	/// Fixed work context: when set, only tracks whose performance is of this work pass.
	/// </summary>
	private readonly LibraryWork _work;
	/// <summary>
	/// Require and exclude lists resolved against the library from the spec's filter, paired by
	/// credit type; AcceptsTrack reads these rather than the raw spec lists.
	/// </summary>
	private readonly LibraryPerformer[] _requirecomposers, _excludecomposers;
	private readonly LibraryPerformer[] _requireconductors, _excludeconductors;
	private readonly LibraryPerformer[] _requireproducers, _excludeproducers;
	private readonly LibraryPerformer[] _requireensembles, _excludeensembles;
	private readonly LibraryPerformer[] _requireperformers, _excludeperformers;
	private readonly LibraryWork[] _requireworks, _excludeworks;
	/// <summary>
	/// When false, both complete-performance criteria in the spec are ignored, so they cannot hide
	/// tracks.
	/// </summary>
	private readonly bool _has_complete_performances;

	/// <summary>
	/// The SortEnv built here carries the UI language and language preferences, so filter keys for
	/// albums and performers are produced the same way for every text match.
	/// </summary>
	public TrackBrowserLibraryFilter( Library library, Profile profile, TrackBrowserSpec spec, LibraryPerformer performer = null, LibraryWork work = null, bool has_complete_performances = false ) : base( library, profile ) {
		_spec = spec;
		_env = new SortEnv { Language = spec.UiLanguage, Library = library, LanguagePreferences = spec.LanguagePreferences };
		_performer = performer;
		_work = work;
		_has_complete_performances = has_complete_performances;

		// The regex is built once here and reused for every track tested.
		if( spec.Filter.TextFilter != null ) {
			_keytextfilter = TextFilterHelper.GenerateKeyTextFilter( spec.Filter.TextFilter );
		}

		// Each list goes through TransformPerformers with a require flag that tells a required
		// list apart from an excluded one; AcceptsTrack treats an empty result as no constraint.
		_requirecomposers = TransformPerformers( library, spec.Filter.RequireComposers, require: true );
		_excludecomposers = TransformPerformers( library, spec.Filter.ExcludeComposers, require: false );
		_requireconductors = TransformPerformers( library, spec.Filter.RequireConductors, require: true );
		_excludeconductors = TransformPerformers( library, spec.Filter.ExcludeConductors, require: false );
		_requireproducers = TransformPerformers( library, spec.Filter.RequireProducers, require: true );
		_excludeproducers = TransformPerformers( library, spec.Filter.ExcludeProducers, require: false );
		_requireensembles = TransformPerformers( library, spec.Filter.RequireEnsembles, require: true );
		_excludeensembles = TransformPerformers( library, spec.Filter.ExcludeEnsembles, require: false );
		_requireperformers = TransformPerformers( library, spec.Filter.RequirePerformers, require: true );
		_excludeperformers = TransformPerformers( library, spec.Filter.ExcludePerformers, require: false );
		_requireworks = TransformWorks( library, spec.Filter.RequireWorks, require: true );
		_excludeworks = TransformWorks( library, spec.Filter.ExcludeWorks, require: false );
	}

	/// <summary>
	/// The callback edits the value returned by _spec.Clone(). Building a new filter from it means
	/// the regex and resolved arrays are worked out again from the edited spec.
	/// </summary>
	public TrackBrowserLibraryFilter CloneWith( Action<TrackBrowserSpec> cb_spec ) {
		var spec = _spec.Clone();
		cb_spec( spec );

		// The performer, work and complete-performance flag are kept, so only the spec differs
		// from this filter.
		return new TrackBrowserLibraryFilter( _library, _profile, spec, _performer, _work, _has_complete_performances );
	}

	public TrackBrowserSpec Spec => _spec;

	/// <summary>
	/// Example: a performance has three tracks and only the second passes AcceptsTrack; under
	/// Performance grouping all three are accepted, so a performance's tracks are kept or dropped
	/// together.
	/// </summary>
	public override bool AcceptsImp( LibraryTrack track ) {
		// if this is a performance track and the grouping is performance then only filter out the performances (that match tracks of performances)
		if( track.Performance != null && _spec.Grouping == "Performance" ) {
			return track.Performance.Tracks.Any( x => AcceptsTrack( x ) );
		}

		return AcceptsTrack( track );
	}

	/// <summary>
	/// Returns false at the first failed criterion, so the order only affects cost, not the result.
	/// A criterion whose list is empty or whose flag is off is skipped. The exclude half of each
	/// mode pair is the same in And and Or mode; only the require half changes between All and Any.
	/// </summary>
	private bool AcceptsTrack( LibraryTrack track ) {

		var filter = _spec.Filter;

		// Hidden tracks are dropped before any other test unless the spec asks to include them.
		if( track.IsHidden && !_spec.IncludeHidden ) {
			return false;
		}

		// Compared by reference, so a track with no performance, or a performance of any other
		// work, is rejected.
		if( _work != null ) {
			if( track?.Performance?.Work != _work ) {
				return false;
			}
		}

		// if specific performer then check the credits for that performer
		if( _performer != null ) {
			if( !TestPerformer( track, _performer ) ) {
				return false;
			}
		}

		// filter the track by the text filter (if it has one)
		if( _keytextfilter != null ) {
			// filter track by album performer and album names
			if( !_keytextfilter.MatchKeyTextFilterFast( track.Album.GetPerformedByFilterKey( _env ) ) &&
				!_keytextfilter.MatchKeyTextFilterFast( track.Album.GetFilterKey( _env ) ) &&
				!_keytextfilter.MatchKeyTextFilterFast( track.FilterKey ) &&
				!TestForPerformerInComposerCredit( track ) ) {
				// Reached only when none of the four sources matched: the album's performed-by
				// key, the album key, the track's own key, and the keys of the track's
				// performer-type credits.
				return false;
			}
		}

		// Favourite and played state are read per profile through _profileidguid. If both the
		// require and exclude flags of a pair are set, no track can pass.
		if( filter.RequireIsFavorite ) {
			if( !track.GetIsFavorite( _profileidguid ) ) {
				return false;
			}
		}

		if( filter.ExcludeIsFavorite ) {
			if( track.GetIsFavorite( _profileidguid ) ) {
				return false;
			}
		}

		// A track counts as played when a last play is recorded for this profile.
		if( filter.RequireIsPlayed ) {
			if( track.GetLastPlay( _profileidguid ) == null ) {
				return false;
			}
		}

		if( filter.ExcludeIsPlayed ) {
			if( track.GetLastPlay( _profileidguid ) != null ) {
				return false;
			}
		}

		if( filter.RequireIsLive ) {
			if( !track.IsLive ) {
				return false;
			}
		}

		if( filter.ExcludeIsLive ) {
			if( track.IsLive ) {
				return false;
			}
		}

		// A track with no performance fails the require test and is never matched by the
		// exclude test.
		if( filter.RequireIsCompletePerformance && _has_complete_performances ) {
			if( track?.Performance?.IsComplete != true ) {
				return false;
			}
		}

		if( filter.ExcludeIsCompletePerformance && _has_complete_performances ) {
			if( track?.Performance?.IsComplete == true ) {
				return false;
			}
		}

		// Each listed value is compared against the one quality the track reports.
		if( filter.RequireQualities.Count > 0 ) {
			if( !filter.RequireQualities.All( x => track.GetBrowserQuality() == x ) ) {
				return false;
			}
		}

		if( filter.ExcludeQualities.Count > 0 ) {
			if( filter.ExcludeQualities.Any( x => track.GetBrowserQuality() == x ) ) {
				return false;
			}
		}

		// Sources work like qualities: each value is compared with the track's single
		// ContentSource.
		if( filter.RequireSources.Count > 0 ) {
			if( !filter.RequireSources.All( x => track.ContentSource == x ) ) {
				return false;
			}
		}

		if( filter.ExcludeSources.Count > 0 ) {
			if( filter.ExcludeSources.Any( x => track.ContentSource == x ) ) {
				return false;
			}
		}

		// Genres come from the track's album and are matched by name. In And mode the album needs
		// every required genre; in Or mode it needs at least one.
		if( filter.GenresMode == CriteriaMode.And ) {
			if( filter.RequireGenres.Count > 0 ) {
				if( !filter.RequireGenres.All( x => track.Album.Genres.Any( y => y.Name == x.Name ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeGenres.Count > 0 ) {
				if( filter.ExcludeGenres.Any( x => track.Album.Genres.Any( y => y.Name == x.Name ) ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireGenres.Count > 0 ) {
				if( !filter.RequireGenres.Any( x => track.Album.Genres.Any( y => y.Name == x.Name ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeGenres.Count > 0 ) {
				if( filter.ExcludeGenres.Any( x => track.Album.Genres.Any( y => y.Name == x.Name ) ) ) {
					return false;
				}
			}
		}


		// Labels are album labels matched by name against plain strings in the spec.
		if( filter.LabelsMode == CriteriaMode.And ) {
			if( filter.RequireLabels.Count > 0 ) {
				if( !filter.RequireLabels.All( x => track.Album.Labels.Any( y => y.Name == x ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeLabels.Count > 0 ) {
				if( filter.ExcludeLabels.Any( x => track.Album.Labels.Any( y => y.Name == x ) ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireLabels.Count > 0 ) {
				if( !filter.RequireLabels.Any( x => track.Album.Labels.Any( y => y.Name == x ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeLabels.Count > 0 ) {
				if( filter.ExcludeLabels.Any( x => track.Album.Labels.Any( y => y.Name == x ) ) ) {
					return false;
				}
			}
		}

		// Roles only count credits whose performer equals _performer. For example, with
		// RequireRoles holding one role name in Or mode, a track passes only if the fixed
		// performer is credited in that role on it.
		if( filter.RolesMode == CriteriaMode.And ) {
			if( filter.RequireRoles.Count > 0 ) {
				if( !filter.RequireRoles.All( role => track.AnyCredit( cred => cred.Role.Name == role && cred.Performer == _performer ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeRoles.Count > 0 ) {
				if( filter.ExcludeRoles.Any( role => track.AnyCredit( cred => cred.Role.Name == role && cred.Performer == _performer ) ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireRoles.Count > 0 ) {
				if( !filter.RequireRoles.Any( role => track.AnyCredit( cred => cred.Role.Name == role && cred.Performer == _performer ) ) ) {
					return false;
				}
			}

			if( filter.ExcludeRoles.Count > 0 ) {
				if( filter.ExcludeRoles.Any( role => track.AnyCredit( cred => cred.Role.Name == role && cred.Performer == _performer ) ) ) {
					return false;
				}
			}
		}

		// Composer, conductor and ensemble checks use the resolved arrays and compare credit
		// performers by reference, restricted to credits of the matching type.
		if( filter.ComposersMode == CriteriaMode.And ) {
			if( _requirecomposers.Length > 0 ) {
				if( !_requirecomposers.All( p => track.AnyCredit( cred => cred.Type == CreditType.Composer && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludecomposers.Length > 0 ) {
				if( _excludecomposers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Composer && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}
		else {
			if( _requirecomposers.Length > 0 ) {
				if( !_requirecomposers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Composer && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludecomposers.Length > 0 ) {
				if( _excludecomposers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Composer && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}

		if( filter.ConductorsMode == CriteriaMode.And ) {
			if( _requireconductors.Length > 0 ) {
				if( !_requireconductors.All( p => track.AnyCredit( cred => cred.Type == CreditType.Conductor && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeconductors.Length > 0 ) {
				if( _excludeconductors.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Conductor && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}
		else {
			if( _requireconductors.Length > 0 ) {
				if( !_requireconductors.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Conductor && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeconductors.Length > 0 ) {
				if( _excludeconductors.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Conductor && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}

		if( filter.EnsemblesMode == CriteriaMode.And ) {
			if( _requireensembles.Length > 0 ) {
				if( !_requireensembles.All( p => track.AnyCredit( cred => cred.Type == CreditType.Ensemble && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeensembles.Length > 0 ) {
				if( _excludeensembles.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Ensemble && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}
		else {
			if( _requireensembles.Length > 0 ) {
				if( !_requireensembles.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Ensemble && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeensembles.Length > 0 ) {
				if( _excludeensembles.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Ensemble && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}

		// Both Performer and Soloist credits count as performer credits here.
		if( filter.PerformersMode == CriteriaMode.And ) {
			if( _requireperformers.Length > 0 ) {
				if( !_requireperformers.All( p => track.AnyCredit( cred => ( cred.Type == CreditType.Performer || cred.Type == CreditType.Soloist ) && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeperformers.Length > 0 ) {
				if( _excludeperformers.Any( p => track.AnyCredit( cred => ( cred.Type == CreditType.Performer || cred.Type == CreditType.Soloist ) && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}
		else {
			if( _requireperformers.Length > 0 ) {
				if( !_requireperformers.Any( p => track.AnyCredit( cred => ( cred.Type == CreditType.Performer || cred.Type == CreditType.Soloist ) && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeperformers.Length > 0 ) {
				if( _excludeperformers.Any( p => track.AnyCredit( cred => ( cred.Type == CreditType.Performer || cred.Type == CreditType.Soloist ) && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}

		// Only production credits whose role CreditUtil.IsNotableProductionRole accepts count, so
		// other production roles never satisfy or trigger these lists.
		if( filter.ProducersMode == CriteriaMode.And ) {
			if( _requireproducers.Length > 0 ) {
				if( !_requireproducers.All( p => track.AnyCredit( cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole( cred.Role.Name ) && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeproducers.Length > 0 ) {
				if( _excludeproducers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole( cred.Role.Name ) && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}
		else {
			if( _requireproducers.Length > 0 ) {
				if( !_requireproducers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole( cred.Role.Name ) && cred.Performer == p ) ) ) {
					return false;
				}
			}

			if( _excludeproducers.Length > 0 ) {
				if( _excludeproducers.Any( p => track.AnyCredit( cred => cred.Type == CreditType.Production && CreditUtil.IsNotableProductionRole( cred.Role.Name ) && cred.Performer == p ) ) ) {
					return false;
				}
			}
		}

		// Periods are read through the performance's work. A track without a performance gives
		// null, which fails every non-null required period and is never excluded.
		if( filter.PeriodsMode == CriteriaMode.And ) {
			if( filter.RequirePeriods.Count > 0 ) {
				if( !filter.RequirePeriods.All( x => track.Performance?.Work.Period?.Name == x ) ) {
					return false;
				}
			}

			if( filter.ExcludePeriods.Count > 0 ) {
				if( filter.ExcludePeriods.Any( x => track.Performance?.Work.Period?.Name == x ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequirePeriods.Count > 0 ) {
				if( !filter.RequirePeriods.Any( x => track.Performance?.Work.Period?.Name == x ) ) {
					return false;
				}
			}

			if( filter.ExcludePeriods.Count > 0 ) {
				if( filter.ExcludePeriods.Any( x => track.Performance?.Work.Period?.Name == x ) ) {
					return false;
				}
			}
		}

		// Forms follow the same null rules as periods.
		if( filter.FormsMode == CriteriaMode.And ) {
			if( filter.RequireForms.Count > 0 ) {
				if( !filter.RequireForms.All( x => track.Performance?.Work.Form?.Name == x ) ) {
					return false;
				}
			}

			if( filter.ExcludeForms.Count > 0 ) {
				if( filter.ExcludeForms.Any( x => track.Performance?.Work.Form?.Name == x ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireForms.Count > 0 ) {
				if( !filter.RequireForms.Any( x => track.Performance?.Work.Form?.Name == x ) ) {
					return false;
				}
			}

			if( filter.ExcludeForms.Count > 0 ) {
				if( filter.ExcludeForms.Any( x => track.Performance?.Work.Form?.Name == x ) ) {
					return false;
				}
			}
		}

		// Instrumentations are compared by their display string, so a spec value must match
		// ToDisplayString exactly.
		if( filter.InstrumentationsMode == CriteriaMode.And ) {
			if( filter.RequireInstrumentations.Count > 0 ) {
				if( !filter.RequireInstrumentations.All( x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x ) ) {
					return false;
				}
			}

			if( filter.ExcludeInstrumentations.Count > 0 ) {
				if( filter.ExcludeInstrumentations.Any( x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireInstrumentations.Count > 0 ) {
				if( !filter.RequireInstrumentations.Any( x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x ) ) {
					return false;
				}
			}

			if( filter.ExcludeInstrumentations.Count > 0 ) {
				if( filter.ExcludeInstrumentations.Any( x => track.Performance?.Work.Instrumentation?.ToDisplayString() == x ) ) {
					return false;
				}
			}
		}

		// Works are matched by WorkId against the spec's own RequireWorks and ExcludeWorks lists.
		if( filter.WorksMode == CriteriaMode.And ) {
			if( filter.RequireWorks.Count > 0 ) {
				if( !filter.RequireWorks.All( x => track.Performance?.Work.WorkId == x.WorkId ) ) {
					return false;
				}
			}

			if( filter.ExcludeWorks.Count > 0 ) {
				if( filter.ExcludeWorks.Any( x => track.Performance?.Work.WorkId == x.WorkId ) ) {
					return false;
				}
			}
		}
		else {
			if( filter.RequireWorks.Count > 0 ) {
				if( !filter.RequireWorks.Any( x => track.Performance?.Work.WorkId == x.WorkId ) ) {
					return false;
				}
			}

			if( filter.ExcludeWorks.Count > 0 ) {
				if( filter.ExcludeWorks.Any( x => track.Performance?.Work.WorkId == x.WorkId ) ) {
					return false;
				}
			}
		}

		// Every criterion that applied has passed.
		return true;
	}

	// check the credits for that performer
	private bool TestPerformer( LibraryTrack track, LibraryPerformer performer ) {
		// Returns true on the first credit of the filter's performer whose type is Soloist,
		// Conductor or Ensemble. Credits of that performer with any other type do not count.
		foreach( var cred in track.Credits ) {
			if( cred.Performer == _performer ) {
				if( cred.Type == CreditType.Soloist ) {
					return true;
				}

				if( cred.Type == CreditType.Conductor ) {
					return true;
				}

				if( cred.Type == CreditType.Ensemble ) {
					return true;
				}
			}
		}

		return false;
	}

	// iterate through the performer credits looking for the text filter
	private bool TestForPerformerInComposerCredit( LibraryTrack track ) {
		// Only Conductor, Ensemble, Performer and Soloist credits are tested against the text
		// regex, each through its performer's filter key in _env. It is called only after the
		// regex exists, so _keytextfilter is not null here.
		foreach( var cred in track.Credits ) {
			if( cred.Type == CreditType.Conductor ||
				cred.Type == CreditType.Ensemble ||
				cred.Type == CreditType.Performer ||
				cred.Type == CreditType.Soloist ) {
				if( _keytextfilter.MatchKeyTextFilterFast( cred.Performer.GetFilterKey( _env ) ) ) {
					return true;
				}
			}
		}

		return false;
	}

}
