/*
 * Holds the settings for a performer search as one mutable set of properties: text filters,
 * language choices, paired Require/Exclude flags and lists, per-field modes, nullable year and
 * album-count bounds, an ordering object and a list of performers to compare against. The nested
 * PropertyIds enum gives each of the 59 properties a fixed number for the remoting adapter. The
 * constructor makes every list and the ordering non-null and empty. Clone builds a copy whose
 * lists can be edited without touching the source.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api;

/// <summary>
/// Each Require/Exclude pair is two independent members, and the class never checks that the halves
/// agree, so a caller can set both RequireIsFavorite and ExcludeIsFavorite at once.
/// </summary>
[ByVal]
public sealed class PerformerQueryCriteria
{
	/// <summary>
	/// The property numbers the remoting adapter writes and reads; 0 ends a record, so they start at 1.
	/// </summary>
	public enum PropertyIds
	{
		/// <summary>
		/// Values run from 1 to 59 with no gaps, in the same order as the property declarations
		/// below, and each member has the name of the property it stands for. Because these numbers
		/// are what the adapter writes, changing or reusing one makes records written earlier read
		/// back into a different property. A new property therefore takes the next free number, 60.
		/// </summary>
		Ordering = 1,
		LanguagePreferences = 2,
		UiLanguage = 3,
		IncludeHidden = 4,
		IncludeInterestingComposers = 5,
		IncludeUninterestingComposers = 6,
		RequireIsClassicalComposer = 7,
		ExcludeIsClassicalComposer = 8,
		RequiresMissingItems = 9,
		Substring = 10,
		TextFilter = 11,
		RequireIsMainPerformer = 12,
		ExcludeIsMainPerformer = 13,
		RequireIsComposer = 14,
		ExcludeIsComposer = 15,
		RequireIsConductor = 16,
		ExcludeIsConductor = 17,
		RequirePerformerTags = 18,
		ExcludePerformerTags = 19,
		RequireComposerTags = 20,
		ExcludeComposerTags = 21,
		RequireLocations = 22,
		ExcludeLocations = 23,
		RequireTypes = 24,
		ExcludeTypes = 25,
		BirthPlacesMode = 26,
		RequireBirthPlaces = 27,
		ExcludeBirthPlaces = 28,
		DeathPlacesMode = 29,
		RequireDeathPlaces = 30,
		ExcludeDeathPlaces = 31,
		CountriesMode = 32,
		RequireCountries = 33,
		ExcludeCountries = 34,
		PeriodsMode = 35,
		RequirePeriods = 36,
		ExcludePeriods = 37,
		GenresMode = 38,
		RequireGenres = 39,
		ExcludeGenres = 40,
		RequireGenreObjects = 41,
		ExcludeGenreObjects = 42,
		RequireIsFavorite = 43,
		ExcludeIsFavorite = 44,
		RequireIsBanned = 45,
		ExcludeIsBanned = 46,
		MinYearAlive = 47,
		MaxYearAlive = 48,
		MinYearActive = 49,
		MaxYearActive = 50,
		RequireHasGenres = 51,
		ExcludeHasGenres = 52,
		MinAlbumCount = 53,
		MaxAlbumCount = 54,
		RequireIsExportSupported = 55,
		ExcludeIsExportSupported = 56,
		RequireIsComposerExportSupported = 57,
		ExcludeIsComposerExportSupported = 58,
		SimilarToPerformers = 59,
	}

	/// <summary>
	/// Unlike the scalar properties, which MemberwiseClone copies directly, Clone replaces this
	/// with a separate object from the ordering's own Clone call.
	/// </summary>
	public PerformerQueryOrdering Ordering { get; set; }
	public IList<string> LanguagePreferences { get; set; }
	public string UiLanguage { get; set; }
	public bool IncludeHidden { get; set; }
	public bool IncludeInterestingComposers { get; set; }
	public bool IncludeUninterestingComposers { get; set; }
	public bool RequireIsClassicalComposer { get; set; }
	public bool ExcludeIsClassicalComposer { get; set; }
	public bool RequiresMissingItems { get; set; }
	/// <summary>
	/// Substring and TextFilter, like UiLanguage, are never set by the constructor and so start as
	/// null.
	/// </summary>
	public string Substring { get; set; }
	public string TextFilter { get; set; }
	public bool RequireIsMainPerformer { get; set; }
	public bool ExcludeIsMainPerformer { get; set; }
	public bool RequireIsComposer { get; set; }
	public bool ExcludeIsComposer { get; set; }
	public bool RequireIsConductor { get; set; }
	public bool ExcludeIsConductor { get; set; }
	public IList<TagLite> RequirePerformerTags { get; set; }
	public IList<TagLite> ExcludePerformerTags { get; set; }
	public IList<TagLite> RequireComposerTags { get; set; }
	public IList<TagLite> ExcludeComposerTags { get; set; }
	public IList<Location> RequireLocations { get; set; }
	public IList<Location> ExcludeLocations { get; set; }
	public IList<PerformerType> RequireTypes { get; set; }
	public IList<PerformerType> ExcludeTypes { get; set; }
	/// <summary>
	/// Each of the five Mode properties sits just before its own Require and Exclude list pair and
	/// starts at its type's default value.
	/// </summary>
	public CriteriaMode BirthPlacesMode { get; set; }
	public IList<string> RequireBirthPlaces { get; set; }
	public IList<string> ExcludeBirthPlaces { get; set; }
	public CriteriaMode DeathPlacesMode { get; set; }
	public IList<string> RequireDeathPlaces { get; set; }
	public IList<string> ExcludeDeathPlaces { get; set; }
	public CriteriaMode CountriesMode { get; set; }
	public IList<string> RequireCountries { get; set; }
	public IList<string> ExcludeCountries { get; set; }
	public CriteriaMode PeriodsMode { get; set; }
	public IList<string> RequirePeriods { get; set; }
	public IList<string> ExcludePeriods { get; set; }
	public CriteriaMode GenresMode { get; set; }
	public IList<string> RequireGenres { get; set; }
	public IList<string> ExcludeGenres { get; set; }
	public IList<GenreLite> RequireGenreObjects { get; set; }
	public IList<GenreLite> ExcludeGenreObjects { get; set; }
	public bool RequireIsFavorite { get; set; }
	public bool ExcludeIsFavorite { get; set; }
	public bool RequireIsBanned { get; set; }
	public bool ExcludeIsBanned { get; set; }
	/// <summary>
	/// The year bounds and the album-count bounds are nullable and start as null; nothing in this
	/// class checks that a minimum is at most its maximum.
	/// </summary>
	public int? MinYearAlive { get; set; }
	public int? MaxYearAlive { get; set; }
	public int? MinYearActive { get; set; }
	public int? MaxYearActive { get; set; }
	public bool RequireHasGenres { get; set; }
	public bool ExcludeHasGenres { get; set; }
	public int? MinAlbumCount { get; set; }
	public int? MaxAlbumCount { get; set; }
	public bool RequireIsExportSupported { get; set; }
	public bool ExcludeIsExportSupported { get; set; }
	public bool RequireIsComposerExportSupported { get; set; }
	public bool ExcludeIsComposerExportSupported { get; set; }
	public IList<PerformerLite> SimilarToPerformers { get; set; }

	/// <summary>
	/// Gives every list property a new empty list and creates a new ordering, so readers and Clone
	/// need no null check. Strings stay null, flags false and nullable bounds null.
	/// </summary>
	public PerformerQueryCriteria()
	{
		RequirePerformerTags = new List<TagLite>();
		ExcludePerformerTags = new List<TagLite>();
		RequireComposerTags = new List<TagLite>();
		ExcludeComposerTags = new List<TagLite>();
		RequireTypes = new List<PerformerType>();
		ExcludeTypes = new List<PerformerType>();
		RequireBirthPlaces = new List<string>();
		ExcludeBirthPlaces = new List<string>();
		RequireDeathPlaces = new List<string>();
		ExcludeDeathPlaces = new List<string>();
		RequireCountries = new List<string>();
		ExcludeCountries = new List<string>();
		RequirePeriods = new List<string>();
		ExcludePeriods = new List<string>();
		RequireLocations = new List<Location>();
		ExcludeLocations = new List<Location>();
		RequireGenres = new List<string>();
		ExcludeGenres = new List<string>();
		RequireGenreObjects = new List<GenreLite>();
		ExcludeGenreObjects = new List<GenreLite>();
		SimilarToPerformers = new List<PerformerLite>();
		Ordering = new PerformerQueryOrdering();
		LanguagePreferences = new List<string>();
	}

	/// <summary>
	/// MemberwiseClone first copies every property, including list and ordering references. Each
	/// list is then swapped for a new List built from the source, and the ordering for its own
	/// clone. Adding to or removing from a list in the copy leaves the source unchanged. Elements
	/// are carried over as they are, so any element of reference type is shared by both objects. A
	/// list property set to null makes its List constructor throw ArgumentNullException, and a null
	/// Ordering throws NullReferenceException.
	/// </summary>
	public PerformerQueryCriteria Clone()
	{
		PerformerQueryCriteria obj = (PerformerQueryCriteria)MemberwiseClone();
		obj.Ordering = Ordering.Clone();
		obj.LanguagePreferences = new List<string>(LanguagePreferences);
		obj.UiLanguage = UiLanguage;
		obj.RequirePerformerTags = new List<TagLite>(RequirePerformerTags);
		obj.ExcludePerformerTags = new List<TagLite>(ExcludePerformerTags);
		obj.RequireComposerTags = new List<TagLite>(RequireComposerTags);
		obj.ExcludeComposerTags = new List<TagLite>(ExcludeComposerTags);
		obj.RequireTypes = new List<PerformerType>(RequireTypes);
		obj.ExcludeTypes = new List<PerformerType>(ExcludeTypes);
		obj.RequireDeathPlaces = new List<string>(RequireDeathPlaces);
		obj.ExcludeDeathPlaces = new List<string>(ExcludeDeathPlaces);
		obj.RequireBirthPlaces = new List<string>(RequireBirthPlaces);
		obj.ExcludeBirthPlaces = new List<string>(ExcludeBirthPlaces);
		obj.RequireCountries = new List<string>(RequireCountries);
		obj.ExcludeCountries = new List<string>(ExcludeCountries);
		obj.RequirePeriods = new List<string>(RequirePeriods);
		obj.ExcludePeriods = new List<string>(ExcludePeriods);
		obj.RequireLocations = new List<Location>(RequireLocations);
		obj.ExcludeLocations = new List<Location>(ExcludeLocations);
		obj.RequireGenres = new List<string>(RequireGenres);
		obj.ExcludeGenres = new List<string>(ExcludeGenres);
		obj.RequireGenreObjects = new List<GenreLite>(RequireGenreObjects);
		obj.ExcludeGenreObjects = new List<GenreLite>(ExcludeGenreObjects);
		obj.SimilarToPerformers = new List<PerformerLite>(SimilarToPerformers);
		return obj;
	}
}
