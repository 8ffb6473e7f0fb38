/*
 * Holds the copyable query settings for album and track browsing. AlbumBrowserFilter and
 * TrackBrowserFilter pair a Require list with an Exclude list for each facet, add Require/Exclude
 * flags for library, favorite, played and live state, and carry a CriteriaMode for most
 * multi-valued facets. TrackBrowserSpec wraps a TrackBrowserFilter with UI language, grouping,
 * ordering and language preferences. Each class has Clone, which copies every list so a copy can
 * be edited without touching the source. The filters also have CloneWith, which clones and then
 * applies a caller's change to the copy.
 */
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Each Require/Exclude pair names one facet. A CriteriaMode exists only for genres, roles,
    /// labels and the five performer facets, not for qualities, groups or sources.
    /// </summary>
    [ByVal]
    public sealed class AlbumBrowserFilter
    {
        public string TextFilter { get; set; }
        /// <summary>
        /// The empty-list initializers matter to Clone: it calls ToList on every list, so each must
        /// be non-null when cloning.
        /// </summary>
        public IList<string> RequireQualities { get; set; } = new List<string>();
        public IList<string> ExcludeQualities { get; set; } = new List<string>();
        public bool RequireInLibrary { get; set; }
        public bool ExcludeInLibrary { get; set; }

        public bool RequireIsFavorite { get; set; }

        public bool ExcludeIsFavorite { get; set; }

        public bool RequireIsPlayed { get; set; }
        public bool ExcludeIsPlayed { get; set; }
        public bool RequireIsLive { get; set; }
        public bool ExcludeIsLive { get; set; }
        public IList<string> RequireGroups { get; set; } = new List<string>();
        public IList<string> ExcludeGroups { get; set; } = new List<string>();
        public IList<MediaSource> RequireSources { get; set; } = new List<MediaSource>();
        public IList<MediaSource> ExcludeSources { get; set; } = new List<MediaSource>();
        public IList<GenreLite> RequireGenres { get; set; } = new List<GenreLite>();
        public IList<GenreLite> ExcludeGenres { get; set; } = new List<GenreLite>();
        public IList<string> RequireRoles { get; set; } = new List<string>();
        public IList<string> ExcludeRoles { get; set; } = new List<string>();
        public IList<PerformerLite> RequireComposers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeComposers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireConductors { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeConductors { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireProducers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeProducers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireEnsembles { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeEnsembles { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequirePerformers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludePerformers { get; set; } = new List<PerformerLite>();
        public IList<string> RequireLabels { get; set; } = new List<string>();
        public IList<string> ExcludeLabels { get; set; } = new List<string>();

        /// <summary>
        /// Modes are set per facet, so one filter can treat its genre list with one mode and its
        /// composer list with another.
        /// </summary>
        public CriteriaMode GenresMode { get; set; }
        public CriteriaMode RolesMode { get; set; }
        public CriteriaMode ComposersMode { get; set; }
        public CriteriaMode ConductorsMode { get; set; }
        public CriteriaMode ProducersMode { get; set; }
        public CriteriaMode EnsemblesMode { get; set; }
        public CriteriaMode PerformersMode { get; set; }
        public CriteriaMode LabelsMode { get; set; }

        /// <summary>
        /// Applies the mutator to a fresh copy and returns that copy. A caller can derive, for
        /// example, a filter with one more required genre while the original stays as it was.
        /// </summary>
        public AlbumBrowserFilter CloneWith(System.Action<AlbumBrowserFilter> mutator)
        {
            var ret = Clone();
            mutator(ret);
            return ret;
        }

        public AlbumBrowserFilter Clone()
        {
            // MemberwiseClone copies strings, flags and modes, but every list would still be
            // shared with the original, which the lines below undo.
            var ret = (AlbumBrowserFilter)MemberwiseClone();
            // ToList builds a new List with the same elements, so adding to or removing from the
            // clone no longer reaches the original. The GenreLite, PerformerLite and other
            // elements are still the same objects.
            ret.RequireGroups = RequireGroups.ToList();
            ret.ExcludeGroups = ExcludeGroups.ToList();
            ret.RequireQualities = RequireQualities.ToList();
            ret.ExcludeQualities = ExcludeQualities.ToList();
            ret.RequireSources = RequireSources.ToList();
            ret.ExcludeSources = ExcludeSources.ToList();
            ret.RequireGenres = RequireGenres.ToList();
            ret.ExcludeGenres = ExcludeGenres.ToList();
            ret.RequireRoles = RequireRoles.ToList();
            ret.ExcludeRoles = ExcludeRoles.ToList();
            ret.RequireComposers = RequireComposers.ToList();
            ret.ExcludeComposers = ExcludeComposers.ToList();
            ret.RequireConductors = RequireConductors.ToList();
            ret.ExcludeConductors = ExcludeConductors.ToList();
            ret.RequireProducers = RequireProducers.ToList();
            ret.ExcludeProducers = ExcludeProducers.ToList();
            ret.RequireEnsembles = RequireEnsembles.ToList();
            ret.ExcludeEnsembles = ExcludeEnsembles.ToList();
            ret.RequirePerformers = RequirePerformers.ToList();
            ret.ExcludePerformers = ExcludePerformers.ToList();
            // All 22 list properties are reassigned here. A list property added to the class
            // without a matching line stays shared between original and clone.
            ret.RequireLabels = RequireLabels.ToList();
            ret.ExcludeLabels = ExcludeLabels.ToList();
            return ret;
        }
    }

    /// <summary>
    /// Describes a track listing by language, grouping, ordering and filter. Grouping starts as
    /// "Performance" and Ordering as "Popularity".
    /// </summary>
    [ByVal]
    public sealed class TrackBrowserSpec
    {
        public string UiLanguage { get; set; }
        public string Grouping { get; set; } = "Performance";
        public string Ordering { get; set; } = "Popularity";
        /// <summary>
        /// Nullable, giving a third, unset state besides ascending and descending.
        /// </summary>
        public bool? OrderingIsAscending { get; set; }
        public bool IncludeHidden { get; set; }
        public TrackBrowserFilter Filter { get; set; } = new TrackBrowserFilter();
        public IList<string> LanguagePreferences { get; set; } = new List<string>();

        public TrackBrowserSpec Clone()
        {
            // After MemberwiseClone, Filter and LanguagePreferences are still shared, so both are
            // replaced. Filter must be non-null here because its Clone is called.
            var ret = (TrackBrowserSpec)MemberwiseClone();
            // TrackBrowserFilter.Clone copies every list, so editing the cloned spec's filter
            // lists leaves the original spec's filter unchanged.
            ret.Filter = Filter.Clone();
            ret.LanguagePreferences = new List<string>(LanguagePreferences);
            return ret;
        }
    }

    /// <summary>
    /// Compared with the album filter, it adds complete-performance flags and lists for works,
    /// periods, forms and instrumentations, and drops groups. It also has a CriteriaMode for
    /// sources but none for qualities.
    /// </summary>
    [ByVal]
    public sealed class TrackBrowserFilter
    {
        public string TextFilter { get; set; }
        public IList<string> RequireQualities { get; set; } = new List<string>();
        public IList<string> ExcludeQualities { get; set; } = new List<string>();
        public bool RequireInLibrary { get; set; }
        public bool ExcludeInLibrary { get; set; }
        /// <summary>
        /// Each Require/Exclude flag pair is two independent booleans, so both can be set at once;
        /// nothing in this class reconciles them.
        /// </summary>
        public bool RequireIsCompletePerformance { get; set; }
        public bool ExcludeIsCompletePerformance { get; set; }

        public bool RequireIsFavorite { get; set; }

        public bool ExcludeIsFavorite { get; set; }

        public bool RequireIsPlayed { get; set; }
        public bool ExcludeIsPlayed { get; set; }
        public bool RequireIsLive { get; set; }
        public bool ExcludeIsLive { get; set; }
        public IList<MediaSource> RequireSources { get; set; } = new List<MediaSource>();
        public IList<MediaSource> ExcludeSources { get; set; } = new List<MediaSource>();
        public IList<GenreLite> RequireGenres { get; set; } = new List<GenreLite>();
        public IList<GenreLite> ExcludeGenres { get; set; } = new List<GenreLite>();
        public IList<string> RequireRoles { get; set; } = new List<string>();
        public IList<string> ExcludeRoles { get; set; } = new List<string>();
        public IList<WorkLite> RequireWorks { get; set; } = new List<WorkLite>();
        public IList<WorkLite> ExcludeWorks { get; set; } = new List<WorkLite>();
        public IList<PerformerLite> RequireComposers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeComposers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireConductors { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeConductors { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireProducers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeProducers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequireEnsembles { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludeEnsembles { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> RequirePerformers { get; set; } = new List<PerformerLite>();
        public IList<PerformerLite> ExcludePerformers { get; set; } = new List<PerformerLite>();
        public IList<string> RequireLabels { get; set; } = new List<string>();
        public IList<string> ExcludeLabels { get; set; } = new List<string>();
        public IList<string> RequirePeriods { get; set; } = new List<string>();
        public IList<string> ExcludePeriods { get; set; } = new List<string>();
        public IList<string> RequireForms { get; set; } = new List<string>();
        public IList<string> ExcludeForms { get; set; } = new List<string>();
        public IList<string> RequireInstrumentations { get; set; } = new List<string>();
        public IList<string> ExcludeInstrumentations { get; set; } = new List<string>();

        public CriteriaMode SourcesMode { get; set; }
        public CriteriaMode GenresMode { get; set; }
        public CriteriaMode RolesMode { get; set; }
        public CriteriaMode WorksMode { get; set; }
        public CriteriaMode ComposersMode { get; set; }
        public CriteriaMode ConductorsMode { get; set; }
        public CriteriaMode ProducersMode { get; set; }
        public CriteriaMode EnsemblesMode { get; set; }
        public CriteriaMode PerformersMode { get; set; }
        public CriteriaMode LabelsMode { get; set; }
        public CriteriaMode PeriodsMode { get; set; }
        public CriteriaMode FormsMode { get; set; }
        public CriteriaMode InstrumentationsMode { get; set; }

        /// <summary>
        /// Same contract as AlbumBrowserFilter.CloneWith: the mutator sees only the fresh copy, and
        /// that changed copy is returned.
        /// </summary>
        public TrackBrowserFilter CloneWith(System.Action<TrackBrowserFilter> mutator)
        {
            var ret = Clone();
            mutator(ret);
            return ret;
        }

        public TrackBrowserFilter Clone()
        {
            // MemberwiseClone leaves the 28 lists shared, so each is replaced below with a ToList
            // copy. The flags, modes and TextFilter need no copying.
            var ret = (TrackBrowserFilter)MemberwiseClone();
            ret.RequireQualities = RequireQualities.ToList();
            ret.ExcludeQualities = ExcludeQualities.ToList();
            ret.RequireSources = RequireSources.ToList();
            ret.ExcludeSources = ExcludeSources.ToList();
            ret.RequireGenres = RequireGenres.ToList();
            ret.ExcludeGenres = ExcludeGenres.ToList();
            ret.RequireRoles = RequireRoles.ToList();
            ret.ExcludeRoles = ExcludeRoles.ToList();
            ret.RequireWorks = RequireWorks.ToList();
            ret.ExcludeWorks = ExcludeWorks.ToList();
            ret.RequireComposers = RequireComposers.ToList();
            ret.ExcludeComposers = ExcludeComposers.ToList();
            ret.RequireConductors = RequireConductors.ToList();
            ret.ExcludeConductors = ExcludeConductors.ToList();
            ret.RequireProducers = RequireProducers.ToList();
            ret.ExcludeProducers = ExcludeProducers.ToList();
            ret.RequireEnsembles = RequireEnsembles.ToList();
            ret.ExcludeEnsembles = ExcludeEnsembles.ToList();
            ret.RequirePerformers = RequirePerformers.ToList();
            ret.ExcludePerformers = ExcludePerformers.ToList();
            ret.RequireLabels = RequireLabels.ToList();
            ret.ExcludeLabels = ExcludeLabels.ToList();
            ret.RequirePeriods = RequirePeriods.ToList();
            ret.ExcludePeriods = ExcludePeriods.ToList();
            ret.RequireForms = RequireForms.ToList();
            ret.ExcludeForms = ExcludeForms.ToList();
            ret.RequireInstrumentations = RequireInstrumentations.ToList();
            // This completes all 28 list properties. A new list property needs its own line here,
            // or the clone will share it with the original.
            ret.ExcludeInstrumentations = ExcludeInstrumentations.ToList();
            return ret;
        }
    }
}
