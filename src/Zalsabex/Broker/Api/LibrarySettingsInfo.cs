/*
 * Reports the current library settings, with the same member names and order as
 * LibrarySettingsEdit so each edit member lines up with one here. Unlike the edit, every flag is a
 * plain bool and always has a value, false by default. The string members hold named choices for
 * images, credits, import-date behavior and tag delimiters and may be null.
 */
#region Using directives

using Zalsabex.Broker.Remoting;
using Eldelin;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class LibrarySettingsInfo
{
    /// <summary>
    /// Genre sources in use, from metadata, local tags, or both.
    /// </summary>
    public bool UseMetadataGenres { get; set; }
    public bool UseLocalGenres { get; set; }
    /// <summary>
    /// Prefer-local flags: when true the local tag value is chosen over metadata for that album,
    /// disc or track field.
    /// </summary>
    public bool AlbumPreferLocalTitle { get; set; }
    public bool AlbumPreferLocalOriginalReleaseDate { get; set; }
    public bool AlbumPreferLocalReleaseDate { get; set; }
    public bool AlbumPreferLocalIsCompilation { get; set; }
    public bool AlbumPreferLocalLabels { get; set; }
    public string AlbumPreferLocalMainImage { get; set; }
    public bool AlbumPreferLocalProductCode { get; set; }
    public bool AlbumPreferLocalCatalogNumber { get; set; }
    public bool AlbumPreferLocalCountry { get; set; }
    public bool AlbumPreferLocalPerformedBy { get; set; }
    public bool AlbumPreferLocalPerformanceGrouping { get; set; }
    public bool DiscPreferLocalTitle { get; set; }
    public bool DiscPreferLocalReleaseDate { get; set; }
    public string DiscPreferLocalImage { get; set; }
    public bool TrackPreferLocalTitle { get; set; }
    public bool TrackPreferLocalIsLive { get; set; }
    public bool TrackPreferLocalLyrics { get; set; }
    public bool TrackPreferLocalLRC { get; set; }
    public bool TrackPreferLocalTrackNumber { get; set; }
    public bool TrackPreferLocalMediaNumber { get; set; }
    public bool TrackPreferLocalPerformanceLocation { get; set; }
    public bool TrackPreferLocalPerformanceStartDate { get; set; }
    public bool TrackPreferLocalPerformanceEndDate { get; set; }
    /// <summary>
    /// Credit preferences per role are strings, so each role holds its own named choice.
    /// </summary>
    public string TrackPreferLocalMainPerformerCredits { get; set; }
    public string TrackPreferLocalComposerCredits { get; set; }
    public string TrackPreferLocalProductionCredits { get; set; }
    public string TrackPreferLocalPerformerCredits { get; set; }
    public string TrackPreferLocalEnsembleCredits { get; set; }
    public string TrackPreferLocalConductorCredits { get; set; }
    public string TrackImportDateBehavior { get; set; }
    public bool TrackImportDateUseImportDateTag { get; set; }
    /// <summary>
    /// Whether ReplayGain tags are used, and whether they are preferred when present.
    /// </summary>
    public bool TrackUseReplayGainTags { get; set; }
    public bool TrackPreferReplayGainTags { get; set; }
    /// <summary>
    /// Bracket kinds accepted around an album version, followed by the sources a version may be
    /// taken from.
    /// </summary>
    public bool AlbumVersionSupportsParens { get; set; }
    public bool AlbumVersionSupportsBrackets { get; set; }
    public bool AlbumVersionSupportsBraces { get; set; }
    public bool AlbumVersionSupportsAngles { get; set; }
    public bool AlbumVersionExtractFromAlbumTitleTag { get; set; }
    public bool AlbumVersionExtractFromVersionTag { get; set; }
    public bool AlbumVersionExtractFromPaths { get; set; }
    /// <summary>
    /// Delimiter strings used to split multi-valued artist and genre tags.
    /// </summary>
    public string ArtistTagDelimiters { get; set; }
    public string GenreTagDelimiters { get; set; }
}
