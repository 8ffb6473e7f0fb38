/*
 * Holds the settings for a track search. These are free-text filters aimed at different fields,
 * Require/Exclude lists and flags with per-field modes for performers, composers, labels and
 * genres, and date and import-date ranges. They also cover play-count, audio-format and quality
 * bounds, plus a directory filter. TrackQueryOrdering carries the sort settings. The constructor
 * makes every list and the ordering non-null and empty, and Clone copies the criteria so that its
 * lists and ordering can be edited independently of the source.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api;

/// <summary>
/// There is no constructor, so a new instance starts with every property at its type's default
/// value, for example RandomSeed 0.
/// </summary>
[ByVal]
public sealed class TrackQueryOrdering
{
	public TrackOrdering Ordering { get; set; }

	public OrderingDirection Direction { get; set; }

	public bool OrderByLastFirstName { get; set; }

	public bool OrderComposersByLastFirstName { get; set; }

	public AlbumDatePreference AlbumDatePreference { get; set; }

	public int RandomSeed { get; set; }

	/// <summary>
	/// MemberwiseClone copies each of the six property values directly, so RandomSeed comes along
	/// and the clone carries the same seed as the source.
	/// </summary>
	public TrackQueryOrdering Clone()
	{
		return (TrackQueryOrdering)MemberwiseClone();
	}
}

[ByVal]
public sealed class TrackQueryCriteria
{
	public string UiLanguage { get; set; }

	public TrackQueryOrdering Ordering { get; set; }

	public string TextFilter { get; set; }

	public bool TextFilterIgnoresMainPerformer { get; set; }

	public string TrackTitleTextFilter { get; set; }

	public string AlbumTitleTextFilter { get; set; }

	public string AlbumPerformedByTextFilter { get; set; }

	public string TrackMainPerformerTextFilter { get; set; }

	public string TrackComposerTextFilter { get; set; }

	public string PathTextFilter { get; set; }

	public bool RequiresMissingItems { get; set; }

	/// <summary>
	/// Each Mode property sits just before its own Require and Exclude pair of performer lists.
	/// Five such groups cover main performers, performers, production, composers and conductors,
	/// and labels and genres follow the same layout further down.
	/// </summary>
	public CriteriaMode MainPerformersMode { get; set; }

	public IList<PerformerLite> RequireMainPerformers { get; set; }

	public IList<PerformerLite> ExcludeMainPerformers { get; set; }

	public CriteriaMode PerformersMode { get; set; }

	public IList<PerformerLite> RequirePerformers { get; set; }

	public IList<PerformerLite> ExcludePerformers { get; set; }

	public CriteriaMode ProductionMode { get; set; }

	public IList<PerformerLite> RequireProduction { get; set; }

	public IList<PerformerLite> ExcludeProduction { get; set; }

	public CriteriaMode ComposersMode { get; set; }

	public IList<PerformerLite> RequireComposers { get; set; }

	public IList<PerformerLite> ExcludeComposers { get; set; }

	public CriteriaMode ConductorsMode { get; set; }

	public IList<PerformerLite> RequireConductors { get; set; }

	public IList<PerformerLite> ExcludeConductors { get; set; }

	public IList<TagLite> RequireTags { get; set; }

	public IList<TagLite> ExcludeTags { get; set; }

	public IList<Location> RequireLocations { get; set; }

	public IList<Location> ExcludeLocations { get; set; }

	public CriteriaMode LabelsMode { get; set; }

	public IList<string> RequireLabels { get; set; }

	public IList<string> ExcludeLabels { get; set; }

	public CriteriaMode GenresMode { get; set; }

	public IList<string> RequireGenres { get; set; }

	public IList<string> ExcludeGenres { get; set; }

	public IList<GenreLite> RequireGenreObjects { get; set; }

	public IList<GenreLite> ExcludeGenreObjects { get; set; }

	/// <summary>
	/// The constructor leaves the date and import-date bounds unset, and each range has its own
	/// Invert flag stored beside it.
	/// </summary>
	public NullDate MinDate { get; set; }

	public NullDate MaxDate { get; set; }

	public bool InvertDateRange { get; set; }

	public NullDate MinImportDate { get; set; }

	public NullDate MaxImportDate { get; set; }

	public bool InvertImportDateRange { get; set; }

	/// <summary>
	/// The day-count limits here and the most-played limits below are nullable and begin as null in
	/// a new instance.
	/// </summary>
	public int? RequirePlayedInLastNDays { get; set; }

	public int? ExcludePlayedInLastNDays { get; set; }

	public int? RequireImportedInLastNDays { get; set; }

	public int? ExcludeImportedInLastNDays { get; set; }

	public IList<int> RequireRatings { get; set; }

	public IList<int> ExcludeRatings { get; set; }

	public bool RequireIsFavorite { get; set; }

	public bool ExcludeIsFavorite { get; set; }

	public bool RequireIsBanned { get; set; }

	public bool ExcludeIsBanned { get; set; }

	public bool RequireIsBannedAlbum { get; set; }

	public bool ExcludeIsBannedAlbum { get; set; }

	public bool RequireIsPick { get; set; }

	public bool ExcludeIsPick { get; set; }

	public bool RequireHasLyrics { get; set; }

	public bool ExcludeHasLyrics { get; set; }

	public int? RequireInTheMostPlayedN { get; set; }

	public int? ExcludeInTheMostPlayedN { get; set; }

	/// <summary>
	/// IncludeHidden and RequireHidden are independent booleans; the class never sets one from the
	/// other.
	/// </summary>
	public bool IncludeHidden { get; set; }

	public bool RequireHidden { get; set; }

	public bool RequireIsLive { get; set; }

	public bool ExcludeIsLive { get; set; }

	public bool RequireIsTidal { get; set; }

	public bool ExcludeIsTidal { get; set; }

	public bool RequireIsQobuz { get; set; }

	public bool ExcludeIsQobuz { get; set; }

	public bool RequireIsLossy { get; set; }

	public bool ExcludeIsLossy { get; set; }

	public bool RequireIsLossless { get; set; }

	public bool ExcludeIsLossless { get; set; }

	public bool RequireIsMQA { get; set; }

	public bool ExcludeIsMQA { get; set; }

	public bool RequireIsLocal { get; set; }

	public bool ExcludeIsLocal { get; set; }

	/// <summary>
	/// The play-count, lossy bit-rate and loudness-range bounds are each a nullable Min/Max pair
	/// that starts as null, and no check here ties a minimum to its maximum.
	/// </summary>
	public int? MinPlayCount { get; set; }

	public int? MaxPlayCount { get; set; }

	public bool RequireIsExportSupported { get; set; }

	public bool ExcludeIsExportSupported { get; set; }

	public bool RequireIsDownloadSupported { get; set; }

	public bool ExcludeIsDownloadSupported { get; set; }

	public bool RequireIsAvailable { get; set; }

	public bool ExcludeIsAvailable { get; set; }

	public IList<int> RequireSampleRates { get; set; }

	public IList<int> ExcludeSampleRates { get; set; }

	public int? MinLossyBitRate { get; set; }

	public int? MaxLossyBitRate { get; set; }

	public double? MinLoudnessRange { get; set; }

	public double? MaxLoudnessRange { get; set; }

	public IList<int> RequireBitsPerSample { get; set; }

	public IList<int> ExcludeBitsPerSample { get; set; }

	public IList<string> RequireChannelLayout { get; set; }

	public IList<string> ExcludeChannelLayout { get; set; }

	public IList<FileFormat> RequireFileFormats { get; set; }

	public IList<FileFormat> ExcludeFileFormats { get; set; }

	/// <summary>
	/// This is a single string rather than a list and starts as null.
	/// </summary>
	public string RequireInDirectory { get; set; }

	public bool RequireIsIdentified { get; set; }

	public bool ExcludeIsIdentified { get; set; }

	public bool RequireIsCorrupt { get; set; }

	public bool ExcludeIsCorrupt { get; set; }

	public IList<string> LanguagePreferences { get; set; }

	/// <summary>
	/// Gives every list property a new empty instance, including the rating, sample-rate,
	/// bit-depth, channel-layout and file-format lists, and creates a new ordering, so code reading
	/// them needs no null check. Strings, NullDate values and nullable numbers keep their defaults.
	/// </summary>
	public TrackQueryCriteria()
	{
		RequireMainPerformers = new List<PerformerLite>();
		ExcludeMainPerformers = new List<PerformerLite>();
		RequirePerformers = new List<PerformerLite>();
		ExcludePerformers = new List<PerformerLite>();
		RequireProduction = new List<PerformerLite>();
		ExcludeProduction = new List<PerformerLite>();
		RequireComposers = new List<PerformerLite>();
		ExcludeComposers = new List<PerformerLite>();
		RequireConductors = new List<PerformerLite>();
		ExcludeConductors = new List<PerformerLite>();
		RequireRatings = new List<int>();
		ExcludeRatings = new List<int>();
		RequireTags = new List<TagLite>();
		ExcludeTags = new List<TagLite>();
		RequireLabels = new List<string>();
		ExcludeLabels = new List<string>();
		RequireGenres = new List<string>();
		ExcludeGenres = new List<string>();
		RequireGenreObjects = new List<GenreLite>();
		ExcludeGenreObjects = new List<GenreLite>();
		RequireRatings = new List<int>();
		ExcludeRatings = new List<int>();
		RequireLocations = new List<Location>();
		ExcludeLocations = new List<Location>();
		RequireSampleRates = new List<int>();
		ExcludeSampleRates = new List<int>();
		RequireBitsPerSample = new List<int>();
		ExcludeBitsPerSample = new List<int>();
		RequireChannelLayout = new List<string>();
		ExcludeChannelLayout = new List<string>();
		RequireFileFormats = new List<FileFormat>();
		ExcludeFileFormats = new List<FileFormat>();
		Ordering = new TrackQueryOrdering();
		LanguagePreferences = new List<string>();
	}

	/// <summary>
	/// MemberwiseClone first copies all properties, including list references. Each list is then
	/// swapped for a new List holding the same items, and the ordering for its own clone. The int
	/// and string lists end up fully independent of the source. For the performer, tag, location,
	/// genre and file-format lists only the list is new, and elements are carried over as they are.
	/// A null list property makes its List constructor throw ArgumentNullException, and a null
	/// Ordering throws NullReferenceException.
	/// </summary>
	public TrackQueryCriteria Clone()
	{
		TrackQueryCriteria obj = (TrackQueryCriteria)MemberwiseClone();
		obj.UiLanguage = UiLanguage;
		obj.Ordering = Ordering.Clone();
		obj.LanguagePreferences = new List<string>(LanguagePreferences);
		obj.RequireMainPerformers = new List<PerformerLite>(RequireMainPerformers);
		obj.ExcludeMainPerformers = new List<PerformerLite>(ExcludeMainPerformers);
		obj.RequirePerformers = new List<PerformerLite>(RequirePerformers);
		obj.ExcludePerformers = new List<PerformerLite>(ExcludePerformers);
		obj.RequireProduction = new List<PerformerLite>(RequireProduction);
		obj.ExcludeProduction = new List<PerformerLite>(ExcludeProduction);
		obj.RequireComposers = new List<PerformerLite>(RequireComposers);
		obj.ExcludeComposers = new List<PerformerLite>(ExcludeComposers);
		obj.RequireConductors = new List<PerformerLite>(RequireConductors);
		obj.ExcludeConductors = new List<PerformerLite>(ExcludeConductors);
		obj.RequireTags = new List<TagLite>(RequireTags);
		obj.ExcludeTags = new List<TagLite>(ExcludeTags);
		obj.RequireLabels = new List<string>(RequireLabels);
		obj.ExcludeLabels = new List<string>(ExcludeLabels);
		obj.RequireGenres = new List<string>(RequireGenres);
		obj.ExcludeGenres = new List<string>(ExcludeGenres);
		obj.RequireGenreObjects = new List<GenreLite>(RequireGenreObjects);
		obj.ExcludeGenreObjects = new List<GenreLite>(ExcludeGenreObjects);
		obj.RequireRatings = new List<int>(RequireRatings);
		obj.ExcludeRatings = new List<int>(ExcludeRatings);
		obj.RequireLocations = new List<Location>(RequireLocations);
		obj.ExcludeLocations = new List<Location>(ExcludeLocations);
		obj.RequireSampleRates = new List<int>(RequireSampleRates);
		obj.ExcludeSampleRates = new List<int>(ExcludeSampleRates);
		obj.RequireBitsPerSample = new List<int>(RequireBitsPerSample);
		obj.ExcludeBitsPerSample = new List<int>(ExcludeBitsPerSample);
		obj.RequireChannelLayout = new List<string>(RequireChannelLayout);
		obj.ExcludeChannelLayout = new List<string>(ExcludeChannelLayout);
		obj.RequireFileFormats = new List<FileFormat>(RequireFileFormats);
		obj.ExcludeFileFormats = new List<FileFormat>(ExcludeFileFormats);
		return obj;
	}
}
