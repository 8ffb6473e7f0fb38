/*
 * Carries a change to library settings, member for member like LibrarySettingsInfo. Every flag
 * here is bool? rather than bool, so an edit can carry no value for a setting, and the string
 * members can likewise be null. The settings choose genre sources, whether local tag values win
 * over metadata for album, disc and track fields, import-date and ReplayGain handling, how album
 * versions are recognized, and tag delimiters.
 */
#region Using directives

using Zalsabex.Broker.Remoting;
using Eldelin;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class LibrarySettingsEdit
{
    /// <summary>
    /// Genre sources: metadata genres, local tag genres, or both when both are true.
    /// </summary>
    public bool? UseMetadataGenres { get; set; }
    public bool? UseLocalGenres { get; set; }
    public bool? AlbumPreferLocalTitle { get; set; }
    public bool? AlbumPreferLocalOriginalReleaseDate { get; set; }
    public bool? AlbumPreferLocalReleaseDate { get; set; }
    public bool? AlbumPreferLocalIsCompilation { get; set; }
    public bool? AlbumPreferLocalLabels { get; set; }
    /// <summary>
    /// Main image, disc image, the credit choices and import-date behavior are strings, not flags,
    /// so each holds a named choice rather than on or off.
    /// </summary>
    public string AlbumPreferLocalMainImage { get; set; }
    public bool? AlbumPreferLocalProductCode { get; set; }
    public bool? AlbumPreferLocalCatalogNumber { get; set; }
    public bool? AlbumPreferLocalCountry { get; set; }
    public bool? AlbumPreferLocalPerformedBy { get; set; }
    public bool? AlbumPreferLocalPerformanceGrouping { get; set; }
    public bool? DiscPreferLocalTitle { get; set; }
    public bool? DiscPreferLocalReleaseDate { get; set; }
    public string DiscPreferLocalImage { get; set; }
    public bool? TrackPreferLocalTitle { get; set; }
    public bool? TrackPreferLocalIsLive { get; set; }
    public bool? TrackPreferLocalLyrics { get; set; }
    public bool? TrackPreferLocalLRC { get; set; }
    public bool? TrackPreferLocalTrackNumber { get; set; }
    public bool? TrackPreferLocalMediaNumber { get; set; }
    public bool? TrackPreferLocalPerformanceLocation { get; set; }
    public bool? TrackPreferLocalPerformanceStartDate { get; set; }
    public bool? TrackPreferLocalPerformanceEndDate { get; set; }
    public string TrackPreferLocalMainPerformerCredits { get; set; }
    public string TrackPreferLocalComposerCredits { get; set; }
    public string TrackPreferLocalProductionCredits { get; set; }
    public string TrackPreferLocalPerformerCredits { get; set; }
    public string TrackPreferLocalEnsembleCredits { get; set; }
    public string TrackPreferLocalConductorCredits { get; set; }
    public string TrackImportDateBehavior { get; set; }
    public bool? TrackImportDateUseImportDateTag { get; set; }
    /// <summary>
    /// Two ReplayGain flags: whether the tags are used at all, and whether they are preferred.
    /// </summary>
    public bool? TrackUseReplayGainTags { get; set; }
    public bool? TrackPreferReplayGainTags { get; set; }
    /// <summary>
    /// Which bracket kinds may delimit an album version: parentheses, square brackets, braces or
    /// angle brackets.
    /// </summary>
    public bool? AlbumVersionSupportsParens { get; set; }
    public bool? AlbumVersionSupportsBrackets { get; set; }
    public bool? AlbumVersionSupportsBraces { get; set; }
    public bool? AlbumVersionSupportsAngles { get; set; }
    /// <summary>
    /// Where a version may be taken from: the album title tag, a version tag or file paths.
    /// </summary>
    public bool? AlbumVersionExtractFromAlbumTitleTag { get; set; }
    public bool? AlbumVersionExtractFromVersionTag { get; set; }
    public bool? AlbumVersionExtractFromPaths { get; set; }
    /// <summary>
    /// Strings of delimiters for splitting artist and genre tag values; null means no change in an
    /// edit.
    /// </summary>
    public string ArtistTagDelimiters { get; set; }
    public string GenreTagDelimiters { get; set; }
}
