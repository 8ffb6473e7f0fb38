using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Contains criteria for querying Work collections.
	/// </summary>
	[ByVal]
	public sealed class WorkQueryCriteria
	{
		/// <summary>
		/// The UI language, which is used to fetch multi-lingual resources such as Fuzzy Tags.
		/// </summary>
		public string UiLanguage { get; set; }

		/// <summary>
		/// The user has reading preferences for multi-lingual content. This contains language preferences sorted from high to low.
		/// </summary>
		public IList<string> LanguagePreferences { get; set; }

		/// <summary>
		/// Ordering determines how to order the results in addition to secondary rules.
		/// </summary>
		public WorkQueryOrdering Ordering { get; set; }

		/// <summary>
		/// Only include "interesting" Works, that are:
		/// - Have a composer.
		/// - Have a web page.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool IncludeUninterestingWorks { get; set; }

		/// <summary>
		/// Should works from hidden Artists be included?
		/// </summary>
		public bool IncludeHidden { get; set; }

		/// <summary>
		/// If true, require the Work to be hidden. A Work is hidden when its Artist is hidden.
		/// Setting this causes includeHidden to be ignored.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool RequireHidden { get; set; }

		/// <summary>
		/// If true, only include works that have classical composers attached.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool RequireHasClassicalComposer { get; set; }

		/// <summary>
		/// If true, exclude works that have any classical composers attached.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool ExcludeHasClassicalComposer { get; set; }

		/// <summary>
		/// If set, include only works that match the specified text with the Artist's name, the Work's title, period, form, or instrumentation.
		/// </summary>
		/// <remarks>
		/// If the query contains a colon (':'), the criteria uses the following special syntax:
		/// 	<![CDATA[<list>]]> ::= <![CDATA[<clause>[,<list>|]]>
		/// 	<![CDATA[<clause>]]> ::= <![CDATA[<name>:<value>]]>
		/// 	<![CDATA[<name>]]> ::= "title"|"composer"|"artist"|"period"|"form"|"instrumentation"|""
		/// If name is empty, then the match is performed for Work title, composer, or instrumentation.
		/// </remarks>
		public string TextFilter { get; set; }

		/// <summary>
		/// If set, include only works whose Title matches this string.
		/// </summary>
		public string WorkTitleTextFilter { get; set; }

		/// <summary>
		/// If set, include only works whose Composer's name matches this string.
		/// </summary>
		public string WorkComposerTextFilter { get; set; }

		/// <summary>
		/// If set, include only works whose Period matches this string.
		/// </summary>
		public string WorkPeriodTextFilter { get; set; }

		/// <summary>
		/// If set, include only works whose Form matches this string.
		/// </summary>
		public string WorkFormTextFilter { get; set; }

		/// <summary>
		/// If set, include only works whose Instrumentation matches this string.
		/// </summary>
		public string WorkInstrumentationTextFilter { get; set; }

		public bool RequiresMissingItems { get; set; }
		
		/// <summary>
		/// If RequireComposers is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode ComposersMode { get; set; }

		/// <summary>
		/// If not empty, then only Works with the given composers are included.
		/// </summary>
		public IList<PerformerLite> RequireComposers { get; set; }

		/// <summary>
		/// If not empty, then Works with the given composers are excluded.
		/// </summary>
		public IList<PerformerLite> ExcludeComposers { get; set; }

		/// <summary>
		/// If RequirePeriods is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode PeriodsMode { get; set; }

		/// <summary>
		/// If not empty, then only Works with the given periods are included.
		/// </summary>
		public IList<string> RequirePeriods { get; set; }

		/// <summary>
		/// If not empty, then Works with the given periods are excluded.
		/// </summary>
		public IList<string> ExcludePeriods { get; set; }

		/// <summary>
		/// If RequireGenres is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode GenresMode { get; set; }

		/// <summary>
		/// If not empty, then only Works with the given genres are included.
		/// </summary>
		public IList<string> RequireGenres { get; set; }

		/// <summary>
		/// If not empty then Works with the given genres are excluded.
		/// </summary>
		public IList<string> ExcludeGenres { get; set; }

		/// <summary>
		/// If RequireForms is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode FormsMode { get; set; }

		/// <summary>
		/// If not empty then only Works with the given forms are included.
		/// </summary>
		public IList<string> RequireForms { get; set; }

		/// <summary>
		/// If not empty then Works with the given forms are excluded.
		/// </summary>
		public IList<string> ExcludeForms { get; set; }

		/// <summary>
		/// If RequireInstrumentations is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode InstrumentationsMode { get; set; }

		/// <summary>
		/// If not empty, then only Works with the given instrumentations are included.
		/// </summary>
		public IList<string> RequireInstrumentations { get; set; }

		/// <summary>
		/// If not empty, then Works with the given instrumentations are excluded.
		/// </summary>
		public IList<string> ExcludeInstrumentations { get; set; }

		/// <summary>
		/// If RequireTags is not empty, this gives the mode to use with it.
		/// </summary>
		/// <remarks>
		/// The default value is Includes.
		/// </remarks>
		public CriteriaMode TagsMode { get; set; }

		/// <summary>
		/// If not empty, then only Works with the given Tags are included.
		/// </summary>
		public IList<TagLite> RequireTags { get; set; }

		/// <summary>
		/// If not empty, then Works with the given Tags are excluded.
		/// </summary>
		public IList<TagLite> ExcludeTags { get; set; }

		/// <summary>
		/// Require the Work to be in a Location (locationIds).
		/// </summary>
		public IList<Location> RequireLocations { get; set; }

		/// <summary>
		/// If not empty, then only Works that are not in the given Locations are included.
		/// </summary>
		public IList<Location> ExcludeLocations { get; set; }

		/// <summary>
		/// If true, include only "favorite" works (some kind of primary/alternate relationship exists).
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool RequireIsFavorite { get; set; }

		/// <summary>
		/// If true, exclude "favorite" works, leaving only "regular" works (no primary/alternate relationships exist).
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool ExcludeIsFavorite { get; set; }

		/// <summary>
		/// If true, include only banned works.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool RequireIsBanned { get; set; }

		/// <summary>
		/// If true, exclude banned works.
		/// </summary>
		/// <remarks>
		/// The default value is false.
		/// </remarks>
		public bool ExcludeIsBanned { get; set; }

		/// <summary>
		/// Include only works that have at least this many performances.
		/// </summary>
		public int? MinPerformanceCount { get; set; }

		/// <summary>
		/// Include only works that have not greater than this many programs.
		/// </summary>
		public int? MaxPerformanceCount { get; set; }

		/// <summary>
		/// Include only works composed on and after this date.
		/// </summary>
		public NullDate MinCompositionDate { get; set; }

		/// <summary>
		/// Include only works composed on and prior to this date.
		/// </summary>
		public NullDate MaxCompositionDate { get; set; }
		
		/// <summary>
		/// if true, invert the date range, meaning that the configured start and end dates specify a date range to exclude from the results.
		/// The default value is false.
		/// </summary>
		public bool InvertCompositionDateRange { get; set; }

		/// <summary>
		/// Clone
		/// </summary>
		public WorkQueryCriteria Clone()
		{
			// MemberwiseClone copies every scalar and string, so only the reference-typed members
			// below need new instances; anything else added later is shared with the original.
			var clone = (WorkQueryCriteria) MemberwiseClone();

			// Strings are immutable, so this assignment only restates what MemberwiseClone already
			// copied.
			clone.UiLanguage = UiLanguage;
			// LanguagePreferences is not set by the constructor and may be null, so a null stays
			// null instead of reaching the List copy constructor.
			clone.LanguagePreferences = LanguagePreferences == null ? null : new List<string>(LanguagePreferences);
			// Ordering must be non-null here, or Clone throws; the constructor sets it, but a
			// caller that assigns null breaks Clone.
			clone.Ordering = Ordering.Clone();
			// Each filter list is copied into a new List so the clone can be edited without
			// changing the original, but the elements are shared. A null list makes the List
			// constructor throw ArgumentNullException, so these lists must stay non-null.
			clone.RequireComposers = new List<PerformerLite>(RequireComposers);
			clone.ExcludeComposers = new List<PerformerLite>(ExcludeComposers);
			clone.RequirePeriods = new List<string>(RequirePeriods);
			clone.ExcludePeriods = new List<string>(ExcludePeriods);
			clone.RequireGenres = new List<string>(RequireGenres);
			clone.ExcludeGenres = new List<string>(ExcludeGenres);
			clone.RequireForms = new List<string>(RequireForms);
			clone.ExcludeForms = new List<string>(ExcludeForms);
			clone.RequireInstrumentations = new List<string>(RequireInstrumentations);
			clone.ExcludeInstrumentations = new List<string>(ExcludeInstrumentations);
			clone.RequireTags = new List<TagLite>(RequireTags);
			clone.ExcludeTags = new List<TagLite>(ExcludeTags);
			clone.RequireLocations = new List<Location>(RequireLocations);
			clone.ExcludeLocations = new List<Location>(ExcludeLocations);

			return clone;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public WorkQueryCriteria()
		{
			// Every filter list starts empty rather than null, which means "no restriction" and
			// lets Clone copy each list without null checks.
			RequireComposers = new List<PerformerLite>();
			ExcludeComposers = new List<PerformerLite>();
			RequirePeriods = new List<string>();
			ExcludePeriods = new List<string>();
			RequireGenres = new List<string>();
			ExcludeGenres = new List<string>();
			RequireForms = new List<string>();
			ExcludeForms = new List<string>();
			RequireInstrumentations = new List<string>();
			ExcludeInstrumentations = new List<string>();
			RequireTags = new List<TagLite>();
			ExcludeTags = new List<TagLite>();
			RequireLocations = new List<Location>();
			ExcludeLocations = new List<Location>();
            // Ordering starts non-null because Clone calls Ordering.Clone() on it.
            Ordering = new WorkQueryOrdering();
		}
	}
}
