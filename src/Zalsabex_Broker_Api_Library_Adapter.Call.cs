/*
 * Turns a Library into bytes and turns byte-encoded method calls into calls on a Library.
 * Serialize walks the Library's members in a fixed id order and writes only those holding a
 * non-default value, then closes with a zero id. Call takes a method id, the byte array r and a
 * read position pos, reads the arguments by moving pos forward, and invokes the matching Library
 * member. Members that report a result get a callback made by one of the _Reply helpers, which
 * turns the typed outcome into bytes for cb_result. _Obj and _Prefixed are the object readers used
 * inside list reads and one special argument layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Messaging;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// The Library adapter's Serialize and Call, in the shape of the other generated adapters:
/// Serialize writes each property under its id (the proxy's Populate reads them), and Call reads a
/// method's arguments in the order the proxy writes them and calls the server's Library.
/// </summary>
public partial class Zalsabex_Broker_Api_Library_Adapter {

	/// <summary>
	/// Writes one record per set member: the member's id through WriteFlexInt, then its value
	/// through the writer that matches its type, with ids rising from 1 to 126 in the order shown.
	/// A member at its default (null, zero, false or the default date) is skipped outright, so a
	/// reader has to treat any id it never sees as that default. For example, a Library whose only
	/// set values are AlbumCount = 12 and IsSettingsSupported = true produces id 4, the integer 12,
	/// id 54, the boolean true and then the closing 0.
	/// </summary>
	public void Serialize(object obj, Stream stream) {
		// The cast throws InvalidCastException when obj is some other type, before anything is
		// written to stream, so a wrong object leaves the stream untouched. A null obj passes the
		// cast and then fails at the first member access on the next line.
		Library o = (Library)obj;
		// Reference-typed members such as Broker and Playlists are handed to _cx.PutObject after
		// their id instead of being written member by member here. A null reference writes neither
		// the id nor a value.
		if (o.Broker != null) { RemotingUtils.WriteFlexInt(1, stream); _cx.PutObject(o.Broker, stream); }
		if (o.Playlists != null) { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(o.Playlists, stream); }
		// FirstRun is compared with the default of its own type, so a Library whose FirstRun was
		// never set sends no id 3 at all. For both ends to agree, a reader that gets no id 3 has
		// to fall back to that same default.
		if (o.FirstRun != default) { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteDateTime(o.FirstRun, stream); }
		// Each count from here to id 18 goes out through WriteInteger only when it is not zero. A
		// negative count is non-zero and so is written; only the exact value 0 is dropped, which
		// means a reader cannot tell an explicit 0 from a count that was never filled in.
		if (o.AlbumCount != 0) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteInteger(o.AlbumCount, stream); }
		if (o.PerformerCount != 0) { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteInteger(o.PerformerCount, stream); }
		if (o.MainPerformerCount != 0) { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteInteger(o.MainPerformerCount, stream); }
		if (o.MainPerformerCountIncludingHidden != 0) { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteInteger(o.MainPerformerCountIncludingHidden, stream); }
		if (o.ComposerCount != 0) { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteInteger(o.ComposerCount, stream); }
		if (o.ClassicalComposerCount != 0) { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteInteger(o.ClassicalComposerCount, stream); }
		// The value is tied to the number written in front of it. Renumbering an entry, or giving
		// two entries the same number, would make a reader that goes by id put the value into the
		// wrong member, even if the line order stays the same.
		if (o.TrackCount != 0) { RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteInteger(o.TrackCount, stream); }
		if (o.WorkCount != 0) { RemotingUtils.WriteFlexInt(11, stream); RemotingUtils.WriteInteger(o.WorkCount, stream); }
		if (o.ClassicalWorkCount != 0) { RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteInteger(o.ClassicalWorkCount, stream); }
		if (o.PerformanceCount != 0) { RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteInteger(o.PerformanceCount, stream); }
		if (o.DuplicateAlbumCount != 0) { RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteInteger(o.DuplicateAlbumCount, stream); }
		if (o.HiddenTrackCount != 0) { RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteInteger(o.HiddenTrackCount, stream); }
		if (o.HiddenAlbumCount != 0) { RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteInteger(o.HiddenAlbumCount, stream); }
		if (o.HiddenWorkCount != 0) { RemotingUtils.WriteFlexInt(17, stream); RemotingUtils.WriteInteger(o.HiddenWorkCount, stream); }
		if (o.TracksInDatabase != 0) { RemotingUtils.WriteFlexInt(18, stream); RemotingUtils.WriteInteger(o.TracksInDatabase, stream); }
		// Flags are written only when true, so the boolean that follows id 19 is always true. The
		// presence of the id is what carries the value, and false is sent as absence.
		if (o.IsStreamingContentPreferencesSupported) { RemotingUtils.WriteFlexInt(19, stream); RemotingUtils.WriteBoolean(o.IsStreamingContentPreferencesSupported, stream); }
		// The plain flag and its V2 counterpart have separate ids, 19 and 20, so either can be set
		// without the other, and each is tested on its own.
		if (o.IsStreamingContentPreferencesSupportedV2) { RemotingUtils.WriteFlexInt(20, stream); RemotingUtils.WriteBoolean(o.IsStreamingContentPreferencesSupportedV2, stream); }
		// A null string at id 21 is skipped. Any non-null string is written in full with
		// WriteString.
		if (o.ContentPreferencesString != null) { RemotingUtils.WriteFlexInt(21, stream); RemotingUtils.WriteString(o.ContentPreferencesString, stream); }
		// The member is tested for null first and then cast to int? for WriteOptionalInteger, so
		// the optional writer only ever sees a value here. The cast turns the member's own type
		// into the nullable integer form that the writer accepts.
		if (o.PreferredStreamingService != null) { RemotingUtils.WriteFlexInt(22, stream); RemotingUtils.WriteOptionalInteger((int?)o.PreferredStreamingService, stream); }
		// Because the test is against null rather than against truth, a false value is written
		// here, unlike the plain flags. Id 23 can therefore carry true or false, and only its
		// absence stands for null.
		if (o.PreferEditedVersions != null) { RemotingUtils.WriteFlexInt(23, stream); RemotingUtils.WriteOptionalBoolean(o.PreferEditedVersions, stream); }
		// The preference at id 24 is a string and follows the same rule as id 21: it is written
		// whenever it is non-null.
		if (o.MqaPreference != null) { RemotingUtils.WriteFlexInt(24, stream); RemotingUtils.WriteString(o.MqaPreference, stream); }
		// The list at id 25 goes through WriteList with an element writer that casts each entry to
		// int and writes it with WriteInteger. A non-null empty list still emits id 25, unlike the
		// zero counts, so an empty list and a missing list remain distinguishable on the wire.
		if (o.LoggedInStreamingServices != null) { RemotingUtils.WriteFlexInt(25, stream); RemotingUtils.WriteList(o.LoggedInStreamingServices, stream, (v, w) => RemotingUtils.WriteInteger((int)v, w)); }
		if (o.IsLocalizedNamesEnabled) { RemotingUtils.WriteFlexInt(26, stream); RemotingUtils.WriteBoolean(o.IsLocalizedNamesEnabled, stream); }
		if (o.IsLocalizedContentSourcesEnabled) { RemotingUtils.WriteFlexInt(27, stream); RemotingUtils.WriteBoolean(o.IsLocalizedContentSourcesEnabled, stream); }
		// The collections at ids 28 and 29 go through _cx.PutObject as whole objects. By contrast,
		// the list at id 25 is written element by element right here.
		if (o.SupportedMetadataLanguages != null) { RemotingUtils.WriteFlexInt(28, stream); _cx.PutObject(o.SupportedMetadataLanguages, stream); }
		if (o.SupportedMetadataContentSources != null) { RemotingUtils.WriteFlexInt(29, stream); _cx.PutObject(o.SupportedMetadataContentSources, stream); }
		if (o.SupportsGetGenreLites) { RemotingUtils.WriteFlexInt(30, stream); RemotingUtils.WriteBoolean(o.SupportsGetGenreLites, stream); }
		// Ids 31 to 47 are more counts under the same non-zero rule as ids 4 to 18. They continue
		// the numbering after the flags at 26 to 30 rather than sitting next to the earlier
		// counts, so the order of ids mixes kinds of value.
		if (o.CreditCount != 0) { RemotingUtils.WriteFlexInt(31, stream); RemotingUtils.WriteInteger(o.CreditCount, stream); }
		if (o.AlbumsWithExtendedMetadata != 0) { RemotingUtils.WriteFlexInt(32, stream); RemotingUtils.WriteInteger(o.AlbumsWithExtendedMetadata, stream); }
		if (o.TracksWithExtendedMetadata != 0) { RemotingUtils.WriteFlexInt(33, stream); RemotingUtils.WriteInteger(o.TracksWithExtendedMetadata, stream); }
		if (o.MainPerformersWithExtendedMetadata != 0) { RemotingUtils.WriteFlexInt(34, stream); RemotingUtils.WriteInteger(o.MainPerformersWithExtendedMetadata, stream); }
		if (o.PerformersWithExtendedMetadata != 0) { RemotingUtils.WriteFlexInt(35, stream); RemotingUtils.WriteInteger(o.PerformersWithExtendedMetadata, stream); }
		if (o.AlbumsWithCovers != 0) { RemotingUtils.WriteFlexInt(36, stream); RemotingUtils.WriteInteger(o.AlbumsWithCovers, stream); }
		if (o.MainPerformersWithImages != 0) { RemotingUtils.WriteFlexInt(37, stream); RemotingUtils.WriteInteger(o.MainPerformersWithImages, stream); }
		if (o.PerformersWithImages != 0) { RemotingUtils.WriteFlexInt(38, stream); RemotingUtils.WriteInteger(o.PerformersWithImages, stream); }
		if (o.TracksWithLyrics != 0) { RemotingUtils.WriteFlexInt(39, stream); RemotingUtils.WriteInteger(o.TracksWithLyrics, stream); }
		if (o.AlbumsWithReview != 0) { RemotingUtils.WriteFlexInt(40, stream); RemotingUtils.WriteInteger(o.AlbumsWithReview, stream); }
		if (o.MainPerformersWithBiography != 0) { RemotingUtils.WriteFlexInt(41, stream); RemotingUtils.WriteInteger(o.MainPerformersWithBiography, stream); }
		if (o.PerformersWithBiography != 0) { RemotingUtils.WriteFlexInt(42, stream); RemotingUtils.WriteInteger(o.PerformersWithBiography, stream); }
		// Identified, failed and awaiting tracks have three separate ids, 43 to 45. Nothing here
		// checks that they add up to TrackCount or to any other total.
		if (o.TracksIdentified != 0) { RemotingUtils.WriteFlexInt(43, stream); RemotingUtils.WriteInteger(o.TracksIdentified, stream); }
		if (o.TracksFailedToIdentify != 0) { RemotingUtils.WriteFlexInt(44, stream); RemotingUtils.WriteInteger(o.TracksFailedToIdentify, stream); }
		if (o.TracksAwaitingIdentification != 0) { RemotingUtils.WriteFlexInt(45, stream); RemotingUtils.WriteInteger(o.TracksAwaitingIdentification, stream); }
		if (o.TracksAnalyzed != 0) { RemotingUtils.WriteFlexInt(46, stream); RemotingUtils.WriteInteger(o.TracksAnalyzed, stream); }
		if (o.TracksAwaitingAnalysis != 0) { RemotingUtils.WriteFlexInt(47, stream); RemotingUtils.WriteInteger(o.TracksAwaitingAnalysis, stream); }
		// From id 48 to id 126, every entry except 61 is a flag written only when true. A Library
		// with all of these false adds no bytes at all for that range.
		if (o.SupportsDumpToExcel2) { RemotingUtils.WriteFlexInt(48, stream); RemotingUtils.WriteBoolean(o.SupportsDumpToExcel2, stream); }
		if (o.SupportsStreamedCsvExport) { RemotingUtils.WriteFlexInt(49, stream); RemotingUtils.WriteBoolean(o.SupportsStreamedCsvExport, stream); }
		if (o.SupportsGlobalBans) { RemotingUtils.WriteFlexInt(50, stream); RemotingUtils.WriteBoolean(o.SupportsGlobalBans, stream); }
		if (o.SupportsListenLater) { RemotingUtils.WriteFlexInt(51, stream); RemotingUtils.WriteBoolean(o.SupportsListenLater, stream); }
		if (o.SupportsFileSearch) { RemotingUtils.WriteFlexInt(52, stream); RemotingUtils.WriteBoolean(o.SupportsFileSearch, stream); }
		if (o.SupportsLayeredGenres) { RemotingUtils.WriteFlexInt(53, stream); RemotingUtils.WriteBoolean(o.SupportsLayeredGenres, stream); }
		if (o.IsSettingsSupported) { RemotingUtils.WriteFlexInt(54, stream); RemotingUtils.WriteBoolean(o.IsSettingsSupported, stream); }
		if (o.IsSkippedFilesSupported) { RemotingUtils.WriteFlexInt(55, stream); RemotingUtils.WriteBoolean(o.IsSkippedFilesSupported, stream); }
		if (o.SupportsSetMainImage) { RemotingUtils.WriteFlexInt(56, stream); RemotingUtils.WriteBoolean(o.SupportsSetMainImage, stream); }
		if (o.SupportsGetRecents) { RemotingUtils.WriteFlexInt(57, stream); RemotingUtils.WriteBoolean(o.SupportsGetRecents, stream); }
		if (o.SupportsGetRecentsv2) { RemotingUtils.WriteFlexInt(58, stream); RemotingUtils.WriteBoolean(o.SupportsGetRecentsv2, stream); }
		if (o.SupportsGetProfileListening) { RemotingUtils.WriteFlexInt(59, stream); RemotingUtils.WriteBoolean(o.SupportsGetProfileListening, stream); }
		if (o.SupportsGetProfileStats) { RemotingUtils.WriteFlexInt(60, stream); RemotingUtils.WriteBoolean(o.SupportsGetProfileStats, stream); }
		// Id 61 is the only non-flag between 48 and 126. Like the other object members, it is
		// passed to _cx.PutObject when it is non-null.
		if (o.ToplevelGenreNames != null) { RemotingUtils.WriteFlexInt(61, stream); _cx.PutObject(o.ToplevelGenreNames, stream); }
		if (o.SupportsAddRecentSearch) { RemotingUtils.WriteFlexInt(62, stream); RemotingUtils.WriteBoolean(o.SupportsAddRecentSearch, stream); }
		if (o.IsFolderBrowserSupported) { RemotingUtils.WriteFlexInt(63, stream); RemotingUtils.WriteBoolean(o.IsFolderBrowserSupported, stream); }
		if (o.SupportsArtistDrops) { RemotingUtils.WriteFlexInt(64, stream); RemotingUtils.WriteBoolean(o.SupportsArtistDrops, stream); }
		if (o.DropsForceForYou) { RemotingUtils.WriteFlexInt(65, stream); RemotingUtils.WriteBoolean(o.DropsForceForYou, stream); }
		if (o.SupportsGetNewReleasesForYou) { RemotingUtils.WriteFlexInt(66, stream); RemotingUtils.WriteBoolean(o.SupportsGetNewReleasesForYou, stream); }
		// Localized variants such as ids 67, 75, 88 and 114 have their own ids instead of sharing
		// one with the base flag, so each can be true alone.
		if (o.SupportsGetNewReleasesForYouLocalized) { RemotingUtils.WriteFlexInt(67, stream); RemotingUtils.WriteBoolean(o.SupportsGetNewReleasesForYouLocalized, stream); }
		if (o.SupportsOneBoxFeaturedCoveredPerformer) { RemotingUtils.WriteFlexInt(68, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxFeaturedCoveredPerformer, stream); }
		if (o.SupportsOneBoxFeaturedCollaboration) { RemotingUtils.WriteFlexInt(69, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxFeaturedCollaboration, stream); }
		if (o.SupportsOneBoxGenresForYou) { RemotingUtils.WriteFlexInt(70, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenresForYou, stream); }
		if (o.SupportsOneBoxTopPerformers) { RemotingUtils.WriteFlexInt(71, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxTopPerformers, stream); }
		if (o.SupportsOneBoxFeaturedPerformers) { RemotingUtils.WriteFlexInt(72, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxFeaturedPerformers, stream); }
		if (o.SupportsOneBoxRecommendedPerformers) { RemotingUtils.WriteFlexInt(73, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxRecommendedPerformers, stream); }
		if (o.SupportsOneBoxHeydayAlbums) { RemotingUtils.WriteFlexInt(74, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxHeydayAlbums, stream); }
		if (o.SupportsOneBoxHeydayAlbumsLocalized) { RemotingUtils.WriteFlexInt(75, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxHeydayAlbumsLocalized, stream); }
		if (o.SupportsOneBoxSimilarPerformers) { RemotingUtils.WriteFlexInt(76, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxSimilarPerformers, stream); }
		if (o.SupportsOneBoxSimilarComposers) { RemotingUtils.WriteFlexInt(77, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxSimilarComposers, stream); }
		if (o.SupportsOneBoxAlbumSimilarPerformers) { RemotingUtils.WriteFlexInt(78, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumSimilarPerformers, stream); }
		if (o.SupportsOneBoxPerformerNewReleases) { RemotingUtils.WriteFlexInt(79, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerNewReleases, stream); }
		if (o.SupportsOneBoxPerformerRecommendedAlbums) { RemotingUtils.WriteFlexInt(80, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerRecommendedAlbums, stream); }
		if (o.SupportsOneBoxComposerTopPerformers) { RemotingUtils.WriteFlexInt(81, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerTopPerformers, stream); }
		if (o.SupportsOneBoxComposerTopConductors) { RemotingUtils.WriteFlexInt(82, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerTopConductors, stream); }
		if (o.SupportsOneBoxComposerTopEnsembles) { RemotingUtils.WriteFlexInt(83, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerTopEnsembles, stream); }
		if (o.SupportsOneBoxComposerTopWorks) { RemotingUtils.WriteFlexInt(84, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerTopWorks, stream); }
		if (o.SupportsOneBoxComposerTopPerformances) { RemotingUtils.WriteFlexInt(85, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerTopPerformances, stream); }
		if (o.SupportsOneBoxComposerWorksByForm) { RemotingUtils.WriteFlexInt(86, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxComposerWorksByForm, stream); }
		if (o.SupportsOneBoxPerformerAlsoFrom) { RemotingUtils.WriteFlexInt(87, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerAlsoFrom, stream); }
		if (o.SupportsOneBoxPerformerAlsoFromLocalized) { RemotingUtils.WriteFlexInt(88, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerAlsoFromLocalized, stream); }
		if (o.SupportsOneBoxPerformerFeaturedCoveredPerformer) { RemotingUtils.WriteFlexInt(89, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerFeaturedCoveredPerformer, stream); }
		if (o.SupportsOneBoxPerformerFeaturedCollaboration) { RemotingUtils.WriteFlexInt(90, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerFeaturedCollaboration, stream); }
		if (o.SupportsOneBoxPerformerNotableBandMembers) { RemotingUtils.WriteFlexInt(91, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerNotableBandMembers, stream); }
		if (o.SupportsOneBoxPerformerTopTracks) { RemotingUtils.WriteFlexInt(92, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerTopTracks, stream); }
		// The V2 flag at id 93 and the flag at id 92 are independent records; writing one says
		// nothing about the other.
		if (o.SupportsOneBoxPerformerTopTracksV2) { RemotingUtils.WriteFlexInt(93, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxPerformerTopTracksV2, stream); }
		if (o.SupportsOneBoxSimilarAlbums) { RemotingUtils.WriteFlexInt(94, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxSimilarAlbums, stream); }
		if (o.SupportsOneBoxTimelineAlbums) { RemotingUtils.WriteFlexInt(95, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxTimelineAlbums, stream); }
		if (o.SupportsOneBoxAlbumMoreFromArtist) { RemotingUtils.WriteFlexInt(96, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumMoreFromArtist, stream); }
		if (o.SupportsOneBoxMoreFromDateRange) { RemotingUtils.WriteFlexInt(97, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxMoreFromDateRange, stream); }
		if (o.SupportsOneBoxAlbumNewReleases) { RemotingUtils.WriteFlexInt(98, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumNewReleases, stream); }
		if (o.SupportsOneBoxAlbumMoreFromCollaborators) { RemotingUtils.WriteFlexInt(99, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumMoreFromCollaborators, stream); }
		if (o.SupportsOneBoxMoreFromGenre) { RemotingUtils.WriteFlexInt(100, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxMoreFromGenre, stream); }
		if (o.SupportsOneBoxAlbumNotableContributors) { RemotingUtils.WriteFlexInt(101, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumNotableContributors, stream); }
		if (o.SupportsOneBoxAlbumRecommendedForYou) { RemotingUtils.WriteFlexInt(102, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxAlbumRecommendedForYou, stream); }
		if (o.SupportsOneBoxWorkTopConductors) { RemotingUtils.WriteFlexInt(103, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxWorkTopConductors, stream); }
		if (o.SupportsOneBoxWorkTopEnsembles) { RemotingUtils.WriteFlexInt(104, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxWorkTopEnsembles, stream); }
		if (o.SupportsOneBoxWorkTopPerformers) { RemotingUtils.WriteFlexInt(105, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxWorkTopPerformers, stream); }
		if (o.SupportsOneBoxWorkMoreForm) { RemotingUtils.WriteFlexInt(106, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxWorkMoreForm, stream); }
		if (o.SupportsOneBoxWorkTopTracks) { RemotingUtils.WriteFlexInt(107, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxWorkTopTracks, stream); }
		if (o.SupportsOneBoxGenreTopPerformers) { RemotingUtils.WriteFlexInt(108, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreTopPerformers, stream); }
		if (o.SupportsOneBoxGenreTopAlbums) { RemotingUtils.WriteFlexInt(109, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreTopAlbums, stream); }
		if (o.SupportsOneBoxGenreTopTracks) { RemotingUtils.WriteFlexInt(110, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreTopTracks, stream); }
		if (o.SupportsOneBoxGenreTopWorks) { RemotingUtils.WriteFlexInt(111, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreTopWorks, stream); }
		if (o.SupportsOneBoxGenreTopComposers) { RemotingUtils.WriteFlexInt(112, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreTopComposers, stream); }
		if (o.SupportsOneBoxGenreNewReleases) { RemotingUtils.WriteFlexInt(113, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreNewReleases, stream); }
		if (o.SupportsOneBoxGenreNewReleasesLocalized) { RemotingUtils.WriteFlexInt(114, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreNewReleasesLocalized, stream); }
		if (o.SupportsOneBoxGenreRecommendedAlbums) { RemotingUtils.WriteFlexInt(115, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreRecommendedAlbums, stream); }
		if (o.SupportsOneBoxGenreRecommendedPerformers) { RemotingUtils.WriteFlexInt(116, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreRecommendedPerformers, stream); }
		if (o.SupportsOneBoxGenreWorksByForm) { RemotingUtils.WriteFlexInt(117, stream); RemotingUtils.WriteBoolean(o.SupportsOneBoxGenreWorksByForm, stream); }
		if (o.SupportsMixes) { RemotingUtils.WriteFlexInt(118, stream); RemotingUtils.WriteBoolean(o.SupportsMixes, stream); }
		if (o.SupportsDailyPicks) { RemotingUtils.WriteFlexInt(119, stream); RemotingUtils.WriteBoolean(o.SupportsDailyPicks, stream); }
		if (o.SupportsZalsabexEditorialPlaylists) { RemotingUtils.WriteFlexInt(120, stream); RemotingUtils.WriteBoolean(o.SupportsZalsabexEditorialPlaylists, stream); }
		if (o.SupportsGetAlbumEditInfoV2) { RemotingUtils.WriteFlexInt(121, stream); RemotingUtils.WriteBoolean(o.SupportsGetAlbumEditInfoV2, stream); }
		if (o.SupportsGetPerformerEditInfoV2) { RemotingUtils.WriteFlexInt(122, stream); RemotingUtils.WriteBoolean(o.SupportsGetPerformerEditInfoV2, stream); }
		if (o.IsGenreMappingSupported) { RemotingUtils.WriteFlexInt(123, stream); RemotingUtils.WriteBoolean(o.IsGenreMappingSupported, stream); }
		if (o.IsPerformerMappingSupported) { RemotingUtils.WriteFlexInt(124, stream); RemotingUtils.WriteBoolean(o.IsPerformerMappingSupported, stream); }
		if (o.IsWorkMappingSupported) { RemotingUtils.WriteFlexInt(125, stream); RemotingUtils.WriteBoolean(o.IsWorkMappingSupported, stream); }
		// Id 126 is the highest in use. A new member needs the next unused number and must be
		// placed before the terminator line so that it falls inside the record.
		if (o.SupportsVirtualHistoryQuery) { RemotingUtils.WriteFlexInt(126, stream); RemotingUtils.WriteBoolean(o.SupportsVirtualHistoryQuery, stream); }
		// The closing 0 is written unconditionally. For a Library with every member at its
		// default, it is the only thing written. Member ids start at 1, so 0 cannot be mistaken
		// for one of them.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// _Obj has the (byte[], ref int) shape of the element readers passed to
	/// RemotingUtils.ReadList, which lets the list cases read each element through _cx.GetObject
	/// and cast it to T. A decoded element of the wrong type throws InvalidCastException, while a
	/// null passes the cast when T is a reference type.
	/// </summary>
	T _Obj<T>(byte[] r, ref int pos) {
		// pos is passed through by ref, so any advance made inside _cx.GetObject is visible to the
		// next read of the list or of the case.
		return (T)_cx.GetObject(r, ref pos);
	}

	// One object inside a length prefix, as GetListenLater sends its language list.
	T _Prefixed<T>(byte[] r, ref int pos) {
		// The prefix integer is read only to move pos past it, and its value is discarded. The
		// object is then read from wherever pos stands, so the prefix is not used to check or
		// bound the object's size.
		RemotingUtils.ReadInteger(r, ref pos);
		// For case 572, T is IList<string>, so the decoded object must be castable to that
		// interface or the call fails here.
		return (T)_cx.GetObject(r, ref pos);
	}

	/// <summary>
	/// Adapts cb_result, which takes bytes, into a ResultCallback&lt;T&gt; that a Library member
	/// can call with its typed result. put decides how a T becomes bytes: Call passes _cx.PutObject
	/// for single objects, RemotingUtils.WriteList for lists, and the plain writers for int,
	/// double, string and byte[] replies.
	/// </summary>
	static ResultCallback<T> _Reply<T>(ResultCallback<byte[]> cb_result, Action<T, Stream> put) {
		// The returned lambda captures cb_result and put and does nothing until the Library member
		// invokes it. Call does not wait for that invocation itself.
		return result => {
			// Only a successful result is serialized. result.Value is never read on failure, and
			// put is never called then.
			if(result.IsSuccess) {
				// Each reply gets its own MemoryStream, so two replies never write into one
				// buffer. The using block disposes the stream after ToArray has copied its
				// contents out, and cb_result runs inside that block.
				using(var ms = new MemoryStream()) {
					// put writes into a new, empty stream, so the array passed on holds exactly
					// what put wrote. For a list reply that is WriteList's output; for an int
					// reply it is one WriteInteger.
					put(result.Value, ms);
					// If put or cb_result throws, the exception leaves the lambda after ms has
					// been disposed. Nothing here catches it.
					cb_result(new Result<byte[]>(ms.ToArray()));
				}
			} else {
				// On failure, the failed result goes to the Result<byte[]> constructor that takes
				// a result. The outcome travels on without any bytes being written.
				cb_result(new Result<byte[]>(result));
			}
		};
	}

	/// <summary>
	/// Serves Library members whose callback carries no value. Success becomes
	/// RemotingUtils.EmptyBytes, and failure is handed on the same way as in _Reply&lt;T&gt;. No
	/// MemoryStream is created because there is nothing to write.
	/// </summary>
	static ResultCallback _Reply(ResultCallback<byte[]> cb_result) {
		// The conditional picks the wrapping, so each invocation of the returned callback calls
		// cb_result exactly once, whichever way the call went.
		return result => cb_result(result.IsSuccess ? new Result<byte[]>(RemotingUtils.EmptyBytes) : new Result<byte[]>(result));
	}

	/// <summary>
	/// Reads the arguments of method methodid from r in the order the proxy wrote them and calls
	/// obj; calls that take a callback answer through cb_result, the others never do.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		// The cast happens once, before the switch, so every case calls the same Library instance.
		// An obj of another type throws InvalidCastException before pos has moved.
		Library obj1 = (Library)obj;
		// Each case reads its arguments with calls nested in the argument list of the Library
		// call. C# evaluates arguments left to right, so the reads consume r in the order they are
		// written, and that order has to match the order the proxy wrote them. Swapping two
		// arguments in a case would read each one from the other's bytes.
		switch(methodid) {
			// Cases 463 and 464 both call AddToLibrary. The cast on the decoded object, TrackBase
			// or AlbumBase, is what makes the compiler choose the overload. A decoded object of a
			// different type throws InvalidCastException instead of reaching the Library.
			case 463: obj1.AddToLibrary((TrackBase)_cx.GetObject(r, ref pos)); break;
			case 464: obj1.AddToLibrary((AlbumBase)_cx.GetObject(r, ref pos)); break;
			// Case 465 reads a long with ReadLong and so lands on the overload that takes a long.
			// Here the method id alone decides how the next bytes are read.
			case 465: obj1.AddToLibrary(RemotingUtils.ReadLong(r, ref pos)); break;
			// List cases pass ReadList an element reader: _Obj<T> for objects, and ReadLong or
			// ReadString for primitives. For case 466 the list's element type, TrackBase, selects
			// the overload.
			case 466: obj1.AddToLibrary(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>)); break;
			case 467: obj1.AddToLibrary(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>)); break;
			case 468: obj1.AddToLibrary(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong)); break;
			// Setters 469 to 471 report completion only. The non-generic _Reply turns their
			// success into EmptyBytes for cb_result.
			case 469: obj1.SetPreferredStreamingService(RemotingUtils.ReadString(r, ref pos), _Reply(cb_result)); break;
			case 470: obj1.SetPreferEditedVersions(RemotingUtils.ReadBoolean(r, ref pos), _Reply(cb_result)); break;
			case 471: obj1.SetMqaPreference(RemotingUtils.ReadString(r, ref pos), _Reply(cb_result)); break;
			// Case 472 reads four arguments in a fixed sequence: an optional Sooid, a long, a
			// string and then a list of strings. Case 473 is the same without the long. The reply
			// goes out through _cx.PutObject with false as the third argument, as in every object
			// reply in this switch.
			case 472: obj1.GetLocalizedEntityText(RemotingUtils.ReadOptionalSooid(r, ref pos), RemotingUtils.ReadLong(r, ref pos), RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<LocalizedDescriptionContainer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 473: obj1.GetLocalizedEntityText(RemotingUtils.ReadOptionalSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<LocalizedDescriptionContainer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Albums are fetched either by a decoded base object (474) or by a long (475). Cases
			// 476 and 477 add a mode read as an integer and cast to GetAlbumMode. An enum cast
			// accepts any integer, so an out-of-range number reaches GetAlbum as a value with no
			// named member rather than failing here.
			case 474: obj1.GetAlbum((AlbumBase)_cx.GetObject(r, ref pos), _Reply<Album>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 475: obj1.GetAlbum(RemotingUtils.ReadLong(r, ref pos), _Reply<Album>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 476: obj1.GetAlbum((AlbumBase)_cx.GetObject(r, ref pos), (GetAlbumMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Album>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 477: obj1.GetAlbum(RemotingUtils.ReadLong(r, ref pos), (GetAlbumMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Album>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetPerformer (478 to 481) and GetWork (482 to 485) repeat the four-way pattern of
			// GetAlbum: a base object or a long, each with or without a mode enum read after it.
			case 478: obj1.GetPerformer((PerformerBase)_cx.GetObject(r, ref pos), _Reply<Performer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 479: obj1.GetPerformer(RemotingUtils.ReadLong(r, ref pos), _Reply<Performer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 480: obj1.GetPerformer((PerformerBase)_cx.GetObject(r, ref pos), (GetPerformerMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Performer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 481: obj1.GetPerformer(RemotingUtils.ReadLong(r, ref pos), (GetPerformerMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Performer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 482: obj1.GetWork((WorkBase)_cx.GetObject(r, ref pos), _Reply<Work>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 483: obj1.GetWork(RemotingUtils.ReadLong(r, ref pos), _Reply<Work>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 484: obj1.GetWork((WorkBase)_cx.GetObject(r, ref pos), (GetWorkMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Work>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 485: obj1.GetWork(RemotingUtils.ReadLong(r, ref pos), (GetWorkMode)RemotingUtils.ReadInteger(r, ref pos), _Reply<Work>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Case 487 reads the GetGenreParameters object first and the string after it. Case 486
			// reads only the parameters object.
			case 486: obj1.GetToplevelGenres((GetGenreParameters)_cx.GetObject(r, ref pos), _Reply<ToplevelGenres>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 487: obj1.GetGenre((GetGenreParameters)_cx.GetObject(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<Genre>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 488: obj1.GetAlbumLite(RemotingUtils.ReadLong(r, ref pos), _Reply<AlbumLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 489: obj1.GetAlbumLite((AlbumBase)_cx.GetObject(r, ref pos), _Reply<AlbumLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// List replies wrap WriteList around an element writer. The inner lambda's v and w
			// shadow the outer ones: the outer v is the whole list, while the inner v is one
			// element written with _cx.PutObject.
			case 490: obj1.GetAlbumLites(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<AlbumLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 491: obj1.GetAlbumLites(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<IList<AlbumLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Case 492 pairs a long with a string. Case 493 takes two separate lists, longs and
			// then strings, read one after the other; nothing here checks that the two lists have
			// the same length.
			case 492: obj1.GetOpenableAlbumForMetadataAlbum(RemotingUtils.ReadLong(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<AlbumLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 493: obj1.GetOpenableAlbumsForMetadataAlbums(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<IList<OpenableAlbum>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 494: obj1.GetGenreLites(RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<IList<GenreLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 495: obj1.GetTrackLite(RemotingUtils.ReadLong(r, ref pos), _Reply<TrackLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 496: obj1.GetTrackLite((TrackBase)_cx.GetObject(r, ref pos), _Reply<TrackLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 497: obj1.GetTrackLites(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 498: obj1.GetTrackLites(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Case 499 reads its ids with ReadSooid as the element reader, while 497 uses ReadLong
			// and 498 reads decoded TrackBase objects. All three land on GetTrackLites overloads
			// that differ only by element type.
			case 499: obj1.GetTrackLites(RemotingUtils.ReadList<Sooid>(r, ref pos, RemotingUtils.ReadSooid), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 500: obj1.GetPerformerLite(RemotingUtils.ReadLong(r, ref pos), _Reply<PerformerLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 501: obj1.GetPerformerLite((PerformerBase)_cx.GetObject(r, ref pos), _Reply<PerformerLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 502: obj1.GetPerformerLites(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<PerformerLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 503: obj1.GetPerformerLites(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<IList<PerformerLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 504: obj1.GetWorkLite(RemotingUtils.ReadLong(r, ref pos), _Reply<WorkLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 505: obj1.GetWorkLite((WorkBase)_cx.GetObject(r, ref pos), _Reply<WorkLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 506: obj1.GetWorkLites(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<WorkLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 507: obj1.GetWorkLites(RemotingUtils.ReadList<WorkBase>(r, ref pos, _Obj<WorkBase>), _Reply<IList<WorkLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Case 508 replies with pairs. For each tuple, the Sooid in Item1 is written and then
			// the long in Item2, so every element takes two writes in that order without going
			// through _cx.PutObject.
			case 508: obj1.GetAlbumIdsForTrackIds(RemotingUtils.ReadList<Sooid>(r, ref pos, RemotingUtils.ReadSooid), _Reply<IList<Tuple<Sooid, long>>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => { RemotingUtils.WriteSooid(v.Item1, w); RemotingUtils.WriteLong(v.Item2, w); }))); break;
			case 509: obj1.GetAlbumTrackLites((AlbumBase)_cx.GetObject(r, ref pos), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 510: obj1.GetAlbumTrackLitesIncludingHidden((AlbumBase)_cx.GetObject(r, ref pos), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Search, autocomplete and voice search each read one decoded parameters object and
			// reply with one result object.
			case 511: obj1.UnifiedSearch((SearchParameters)_cx.GetObject(r, ref pos), _Reply<UnifiedSearchResults>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 512: obj1.UnifiedAutocomplete((AutocompleteParameters)_cx.GetObject(r, ref pos), _Reply<UnifiedAutocompleteSearchResults>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 513: obj1.VoiceSearch((VoiceSearchParameters)_cx.GetObject(r, ref pos), _Reply<VoiceSearchResults>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 514: obj1.GetExtendedTrackInfo((TrackBase)_cx.GetObject(r, ref pos), _Reply<ExtendedTrackInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 515: obj1.GetExtendedTrackInfo(RemotingUtils.ReadLong(r, ref pos), _Reply<ExtendedTrackInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetExtendedTrackInfo has eight forms, 514 to 521: single or list, base object or
			// long, each with or without an ExtendedTrackInfoIntent read after the subject. The
			// list forms reply through WriteList, and the single forms with one object.
			case 516: obj1.GetExtendedTrackInfo(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<IList<ExtendedTrackInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 517: obj1.GetExtendedTrackInfo(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<ExtendedTrackInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 518: obj1.GetExtendedTrackInfo((TrackBase)_cx.GetObject(r, ref pos), (ExtendedTrackInfoIntent)RemotingUtils.ReadInteger(r, ref pos), _Reply<ExtendedTrackInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 519: obj1.GetExtendedTrackInfo(RemotingUtils.ReadLong(r, ref pos), (ExtendedTrackInfoIntent)RemotingUtils.ReadInteger(r, ref pos), _Reply<ExtendedTrackInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 520: obj1.GetExtendedTrackInfo(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), (ExtendedTrackInfoIntent)RemotingUtils.ReadInteger(r, ref pos), _Reply<IList<ExtendedTrackInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 521: obj1.GetExtendedTrackInfo(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), (ExtendedTrackInfoIntent)RemotingUtils.ReadInteger(r, ref pos), _Reply<IList<ExtendedTrackInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 522: obj1.GetPerformersByKeyNameMatchRequest(RemotingUtils.ReadString(r, ref pos), _Reply<IList<PerformerLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Cases 523 to 528 mirror 463 to 468 with a Profile read first. Because the Profile
			// comes before the item in r, a proxy that wrote the item first would have its bytes
			// read as a Profile.
			case 523: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), (TrackBase)_cx.GetObject(r, ref pos)); break;
			case 524: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), (AlbumBase)_cx.GetObject(r, ref pos)); break;
			case 525: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadLong(r, ref pos)); break;
			case 526: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>)); break;
			case 527: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>)); break;
			case 528: obj1.AddToLibrary((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong)); break;
			// DeleteHistory has four forms: a list of HistoryPlayBase, a list of HistoryPlay, a
			// single Sooid, and, in case 532, no arguments at all. Case 532 reads nothing from r
			// and leaves pos where it was.
			case 529: obj1.DeleteHistory(RemotingUtils.ReadList<HistoryPlayBase>(r, ref pos, _Obj<HistoryPlayBase>)); break;
			case 530: obj1.DeleteHistory(RemotingUtils.ReadList<HistoryPlay>(r, ref pos, _Obj<HistoryPlay>)); break;
			case 531: obj1.DeleteHistory(RemotingUtils.ReadSooid(r, ref pos)); break;
			case 532: obj1.DeleteHistory(); break;
			// MoveHistory reads the list of plays first and then the target Profile, and reports
			// completion only.
			case 533: obj1.MoveHistory(RemotingUtils.ReadList<HistoryPlayBase>(r, ref pos, _Obj<HistoryPlayBase>), (Profile)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 534: obj1.GetDiscoverData((GetDiscoverDataParameters)_cx.GetObject(r, ref pos), _Reply<DiscoverResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 535 to 537 take no arguments, so only the callback is built. The two CSV dumps
			// answer with a single string through WriteString.
			case 535: obj1.Dump(_Reply<Eldelin.Msg.Music.Dump.Collection>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 536: obj1.DumpTracksCSV(_Reply<string>(cb_result, (v, w) => RemotingUtils.WriteString(v, w))); break;
			case 537: obj1.DumpAlbumsCSV(_Reply<string>(cb_result, (v, w) => RemotingUtils.WriteString(v, w))); break;
			// Cases 538 and 539 read the same spec object. Case 538 answers with raw bytes written
			// by WriteByteArray, while 539 answers with a result object through _cx.PutObject.
			case 538: obj1.DumpToExcel((DumpToExcelSpec)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 539: obj1.DumpToExcel2((DumpToExcelSpec)_cx.GetObject(r, ref pos), _Reply<DumpToExcelResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 540: obj1.RequestCsvExport((CsvExportSpec)_cx.GetObject(r, ref pos), _Reply<CsvExportHandle>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 541 to 544 each read one list or one Playlist object, and all of them reply
			// with the same result type as case 539.
			case 541: obj1.DumpTracksSoundiiz(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<DumpToExcelResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 542: obj1.DumpAlbumsSoundiiz(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<DumpToExcelResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 543: obj1.DumpPerformersSoundiiz(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<DumpToExcelResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 544: obj1.DumpPlaylistSoundiiz((Playlist)_cx.GetObject(r, ref pos), _Reply<DumpToExcelResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// FindImportDuplicates reads a list of ImportCandidate objects and answers with a list
			// of ImportCandidateStatus objects.
			case 545: obj1.FindImportDuplicates(RemotingUtils.ReadList<ImportCandidate>(r, ref pos, _Obj<ImportCandidate>), _Reply<IList<ImportCandidateStatus>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// GetTrackIds replies with an IEnumerable<long> rather than an IList, and the reply's
			// element writer is WriteLong, so the ids go out as plain longs.
			case 546: obj1.GetTrackIds(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IEnumerable<long>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => RemotingUtils.WriteLong(v, w)))); break;
			// Cases 547 to 553 all reply with lists of TrackExportInfo and differ only in input.
			// Cases 552 and 553 both read lists of PerformerBase, so only the method id tells the
			// composer form from the performer form.
			case 547: obj1.GetTrackExportInfo(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 548: obj1.GetTrackExportInfoForAlbums(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 549: obj1.GetTrackExportInfoForTracks(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 550: obj1.GetTrackExportInfoForWorks(RemotingUtils.ReadList<WorkBase>(r, ref pos, _Obj<WorkBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 551: obj1.GetTrackExportInfoForPerformances(RemotingUtils.ReadList<PerformanceBase>(r, ref pos, _Obj<PerformanceBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 552: obj1.GetTrackExportInfoForComposers(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 553: obj1.GetTrackExportInfoForPerformers(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<IList<TrackExportInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 554: obj1.GetLyrics((TrackBase)_cx.GetObject(r, ref pos), _Reply<Lyrics>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Case 555 reads three strings back to back with nothing between them, so their
			// meaning rests entirely on position. The first string read goes to GetLyrics' first
			// string parameter.
			case 555: obj1.GetLyrics(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<Lyrics>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// The rating is read with ReadOptionalInteger, so SetProfileRating can receive a
			// missing rating as well as a number.
			case 556: obj1.SetProfileRating(RemotingUtils.ReadSooid(r, ref pos), (AlbumBase)_cx.GetObject(r, ref pos), RemotingUtils.ReadOptionalInteger(r, ref pos), _Reply(cb_result)); break;
			// FavoriteOrBan reads a Sooid, then a subject, then a FavoriteBanState read as an
			// integer. Cases 557 to 564 cover single and list subjects for tracks, albums,
			// performers and works, and 633 and 634 add folders. As with the other enum casts, the
			// integer is not range-checked here.
			case 557: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), (TrackBase)_cx.GetObject(r, ref pos), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 558: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), (AlbumBase)_cx.GetObject(r, ref pos), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 559: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), (PerformerBase)_cx.GetObject(r, ref pos), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 560: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), (WorkBase)_cx.GetObject(r, ref pos), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 561: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 562: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 563: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 564: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<WorkBase>(r, ref pos, _Obj<WorkBase>), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			// SetListenLaterState follows the same order of Sooid, subject and state, with
			// ListenLaterState as the enum. Case 571 takes ListenLaterItem objects instead of a
			// base type.
			case 565: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), (TrackBase)_cx.GetObject(r, ref pos), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 566: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), (AlbumBase)_cx.GetObject(r, ref pos), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 567: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), (PerformerBase)_cx.GetObject(r, ref pos), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 568: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 569: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 570: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 571: obj1.SetListenLaterState(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<ListenLaterItem>(r, ref pos, _Obj<ListenLaterItem>), (ListenLaterState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			// GetListenLater is the only call whose second argument goes through _Prefixed: an
			// integer is read and skipped before the IList<string> object. Reading it with _Obj
			// instead would treat that integer as the start of the object.
			case 572: obj1.GetListenLater((Profile)_cx.GetObject(r, ref pos), _Prefixed<IList<string>>(r, ref pos), _Reply<DataList<ListenLaterItem>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 573 and 574 reply with a bare int or double. Cases 575 and 576 read the same
			// kinds of value back for the setters, the integer through ReadInteger and the percent
			// through ReadDouble.
			case 573: obj1.GetListenLaterDurationPreference(RemotingUtils.ReadSooid(r, ref pos), _Reply<int>(cb_result, (v, w) => RemotingUtils.WriteInteger(v, w))); break;
			case 574: obj1.GetListenLaterPercentPreference(RemotingUtils.ReadSooid(r, ref pos), _Reply<double>(cb_result, (v, w) => RemotingUtils.WriteDouble(v, w))); break;
			case 575: obj1.SetListenLaterDurationPreference(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 576: obj1.SetListenLaterPercentPreference(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadDouble(r, ref pos), _Reply(cb_result)); break;
			// Cases 577 to 586 map base objects to persistent ids, one at a time or as a list.
			// Cases 587 to 599 go the other way, taking persistent ids and returning lite or full
			// objects. The decoded ids are cast to their Persistent types, so a plain AlbumBase
			// sent under 587 would fail the cast.
			case 577: obj1.GetPersistentAlbumId((AlbumBase)_cx.GetObject(r, ref pos), _Reply<PersistentAlbumId>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 578: obj1.GetPersistentAlbumIds(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<IList<PersistentAlbumId>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 579: obj1.GetPersistentTrackId((TrackBase)_cx.GetObject(r, ref pos), _Reply<PersistentTrackId>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 580: obj1.GetPersistentTrackIds(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<IList<PersistentTrackId>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 581: obj1.GetPersistentPerformerId((PerformerBase)_cx.GetObject(r, ref pos), _Reply<PersistentPerformerId>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 582: obj1.GetPersistentPerformerIds(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<IList<PersistentPerformerId>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 583: obj1.GetPersistentWorkId((WorkBase)_cx.GetObject(r, ref pos), _Reply<PersistentWorkId>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 584: obj1.GetPersistentWorkIds(RemotingUtils.ReadList<WorkBase>(r, ref pos, _Obj<WorkBase>), _Reply<IList<PersistentWorkId>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 585: obj1.GetPersistentPerformanceId((PerformanceBase)_cx.GetObject(r, ref pos), _Reply<PersistentPerformanceId>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 586: obj1.GetPersistentPerformanceIds(RemotingUtils.ReadList<PerformanceBase>(r, ref pos, _Obj<PerformanceBase>), _Reply<IList<PersistentPerformanceId>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 587: obj1.GetAlbumLite((PersistentAlbumId)_cx.GetObject(r, ref pos), _Reply<AlbumLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 588: obj1.GetAlbumLites(RemotingUtils.ReadList<PersistentAlbumId>(r, ref pos, _Obj<PersistentAlbumId>), _Reply<IList<AlbumLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 589: obj1.GetAlbum((PersistentAlbumId)_cx.GetObject(r, ref pos), _Reply<Album>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 590: obj1.GetTrackLite((PersistentTrackId)_cx.GetObject(r, ref pos), _Reply<TrackLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 591: obj1.GetTrackLites(RemotingUtils.ReadList<PersistentTrackId>(r, ref pos, _Obj<PersistentTrackId>), _Reply<IList<TrackLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 592: obj1.GetPerformerLite((PersistentPerformerId)_cx.GetObject(r, ref pos), _Reply<PerformerLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 593: obj1.GetPerformerLites(RemotingUtils.ReadList<PersistentPerformerId>(r, ref pos, _Obj<PersistentPerformerId>), _Reply<IList<PerformerLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 594: obj1.GetPerformer((PersistentPerformerId)_cx.GetObject(r, ref pos), _Reply<Performer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 595: obj1.GetWorkLite((PersistentWorkId)_cx.GetObject(r, ref pos), _Reply<WorkLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 596: obj1.GetWorkLites(RemotingUtils.ReadList<PersistentWorkId>(r, ref pos, _Obj<PersistentWorkId>), _Reply<IList<WorkLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 597: obj1.GetWork((PersistentWorkId)_cx.GetObject(r, ref pos), _Reply<Work>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 598: obj1.GetPerformanceLite((PersistentPerformanceId)_cx.GetObject(r, ref pos), _Reply<PerformanceLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 599: obj1.GetPerformanceLites(RemotingUtils.ReadList<PersistentPerformanceId>(r, ref pos, _Obj<PersistentPerformanceId>), _Reply<IList<PerformanceLite>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// GetAlternateAlbumVersions reads a list of AlbumBase and answers with a list of
			// AlternateAlbumVersion objects.
			case 600: obj1.GetAlternateAlbumVersions(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<IList<AlternateAlbumVersion>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// FileSearch reads its parameters object and then a bare integer, in that order.
			case 601: obj1.FileSearch((FileSearchParameters)_cx.GetObject(r, ref pos), RemotingUtils.ReadInteger(r, ref pos), _Reply<IList<FileSearchResult>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Cases 602 to 607 pair album and track lists for ReIdentify, ReAnalyze and ReScan.
			// The element type, fixed by the method id, picks the overload, and each case reports
			// completion only.
			case 602: obj1.ReIdentify(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply(cb_result)); break;
			case 603: obj1.ReIdentify(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply(cb_result)); break;
			case 604: obj1.ReAnalyze(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply(cb_result)); break;
			case 605: obj1.ReAnalyze(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply(cb_result)); break;
			case 606: obj1.ReScan(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply(cb_result)); break;
			case 607: obj1.ReScan(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply(cb_result)); break;
			// Cases 608, 610 and 612 take no arguments, so nothing is read from r before the
			// callback is built.
			case 608: obj1.GetMaintenanceInfo(_Reply<LibraryMaintenanceInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 609: obj1.PerformMaintenance((LibraryMaintenance)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 610: obj1.GetSettingsInfo(_Reply<LibrarySettingsInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 611: obj1.EditSettings((LibrarySettingsEdit)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 612: obj1.GetSkippedFiles(_Reply<IList<SkippedFile>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 613: obj1.SetMainImage((AlbumBase)_cx.GetObject(r, ref pos), (AuxFileBase)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			// GetRecents reads a Profile and then a string. GetRecentsv2 in case 615 adds a list
			// of strings after them, so the two ids cannot be swapped even though both reply with
			// DataList<RecentItem>.
			case 614: obj1.GetRecents((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<DataList<RecentItem>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 615: obj1.GetRecentsv2((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<DataList<RecentItem>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// The DateTime is read with ReadDateTime, the counterpart of the WriteDateTime used
			// for FirstRun in Serialize.
			case 616: obj1.GetProfileListening((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadDateTime(r, ref pos), _Reply<ProfileListening>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 617: obj1.GetProfileStats((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<ProfileStats>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Case 618 reads a Sooid, a string and another Sooid, in that order, and builds no
			// callback.
			case 618: obj1.NotifyLongNav(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos)); break;
			case 619: obj1.ReportJunkContent(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply(cb_result)); break;
			// AddRecentSearch appears nine times, from 620 to 628, always with the Profile first.
			// Case 620 passes a string; the others pass a decoded object whose cast, from
			// AlbumBase through BrowserGenre, selects the overload.
			case 620: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadString(r, ref pos)); break;
			case 621: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (AlbumBase)_cx.GetObject(r, ref pos)); break;
			case 622: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (TrackBase)_cx.GetObject(r, ref pos)); break;
			case 623: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (PerformerBase)_cx.GetObject(r, ref pos)); break;
			case 624: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (WorkBase)_cx.GetObject(r, ref pos)); break;
			case 625: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (TagBase)_cx.GetObject(r, ref pos)); break;
			case 626: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (PlaylistBase)_cx.GetObject(r, ref pos)); break;
			case 627: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (Channel)_cx.GetObject(r, ref pos)); break;
			case 628: obj1.AddRecentSearch((Profile)_cx.GetObject(r, ref pos), (BrowserGenre)_cx.GetObject(r, ref pos)); break;
			case 629: obj1.RemoveRecent((RecentItem)_cx.GetObject(r, ref pos)); break;
			case 630: obj1.SimulateCorruptDatabase(); break;
			// GetFolder has three entry points: 631 by a Guid read with ReadGuid plus a string,
			// 635 by a track and 636 by an album.
			case 631: obj1.GetFolder(RemotingUtils.ReadGuid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<Folder>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 632: obj1.GetFolderBrowserToplevel(RemotingUtils.ReadSooid(r, ref pos), _Reply<FolderBrowserToplevel>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 633: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), (Folder)_cx.GetObject(r, ref pos), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 634: obj1.FavoriteOrBan(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<Folder>(r, ref pos, _Obj<Folder>), (FavoriteBanState)RemotingUtils.ReadInteger(r, ref pos), _Reply(cb_result)); break;
			case 635: obj1.GetFolder((TrackBase)_cx.GetObject(r, ref pos), _Reply<Folder>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 636: obj1.GetFolder((AlbumBase)_cx.GetObject(r, ref pos), _Reply<Folder>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetArtistDrops reads a long before the Sooid; reversing them would misread both.
			case 637: obj1.GetArtistDrops(RemotingUtils.ReadLong(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<ArtistDrops>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 638: obj1.SetDiscoveryStripHidden(RemotingUtils.ReadSooid(r, ref pos), (PerformerBase)_cx.GetObject(r, ref pos), RemotingUtils.ReadBoolean(r, ref pos), _Reply(cb_result)); break;
			case 639: obj1.ShowDiscoveryStripForAllPerformers(RemotingUtils.ReadSooid(r, ref pos), _Reply(cb_result)); break;
			case 640: obj1.GetHiddenDiscoveryStripCount(RemotingUtils.ReadSooid(r, ref pos), _Reply<int>(cb_result, (v, w) => RemotingUtils.WriteInteger(v, w))); break;
			case 641: obj1.GetDropsTrack(RemotingUtils.ReadString(r, ref pos), _Reply<TrackLite>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 642 to 646 read a single argument each and pass it straight on. The playback
			// reports in 645 and 646 each arrive as one request object.
			case 642: obj1.AddDropsPlay(RemotingUtils.ReadSooid(r, ref pos)); break;
			case 643: obj1.SetDropsForceForYou(RemotingUtils.ReadBoolean(r, ref pos)); break;
			case 644: obj1.ResetDropsPlays(RemotingUtils.ReadSooid(r, ref pos)); break;
			case 645: obj1.ReportDropPlaybackStarted((DropPlaybackStartedRequest)_cx.GetObject(r, ref pos)); break;
			case 646: obj1.ReportDropPlaybackEnded((DropPlaybackEndedRequest)_cx.GetObject(r, ref pos)); break;
			// Case 648 is the localized form of 647 and reads one extra string after the Sooid.
			case 647: obj1.GetNewReleasesForYou(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 648: obj1.GetNewReleasesForYouLocalized(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// OneBox cases 649 to 655 take just the Sooid. From 656 on they read a subject object
			// first (PerformerLite, AlbumLite or WorkLite) and then the Sooid; the genre ones from
			// 692 read a string in place of the subject.
			case 649: obj1.GetOneBoxFeaturedCoveredPerformer(RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_FeaturedCoveredPerformer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 650: obj1.GetOneBoxFeaturedCollaboration(RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_FeaturedCollaboration>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 651: obj1.GetOneBoxGenresForYou(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<OneBox_GenreForYou>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 652: obj1.GetOneBoxTopPerformers(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 653: obj1.GetOneBoxFeaturedPerformers(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 654: obj1.GetOneBoxRecommendedPerformers(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// In case 655 the callback stands before the list of strings in the argument list.
			// Building it reads nothing, so the list is still read straight after the Sooid. The
			// same holds for 685, 704, 706 and 708. Moving the callback after the list would need
			// a Library overload with that parameter order.
			case 655: obj1.GetOneBoxRecommendedPerformers(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false)), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString)); break;
			case 656: obj1.GetOneBoxHeydayAlbums((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_HeydayAlbums>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 657: obj1.GetOneBoxHeydayAlbumsLocalized((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<OneBox_HeydayAlbums>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 658: obj1.GetOneBoxSimilarPerformers((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 659, 662 and 701 put their list of strings before the callback, unlike 655 and
			// 685. In both layouts the list is read right after the Sooid.
			case 659: obj1.GetOneBoxSimilarPerformers((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 660: obj1.GetOneBoxSimilarComposers((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 661: obj1.GetOneBoxAlbumSimilarPerformers((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 662: obj1.GetOneBoxAlbumSimilarPerformers((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 663: obj1.GetOneBoxPerformerNewReleases((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 664: obj1.GetOneBoxPerformerRecommendedAlbums((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<PerformerRecommendedAlbums>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 665: obj1.GetOneBoxComposerTopPerformers((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 666: obj1.GetOneBoxComposerTopConductors((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 667: obj1.GetOneBoxComposerTopEnsembles((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 668: obj1.GetOneBoxComposerTopWorks((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<WorkLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 669: obj1.GetOneBoxComposerTopPerformances((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<TrackLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 670: obj1.GetOneBoxComposerWorksByForm((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<OneBox_WorksByForm>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 671: obj1.GetOneBoxPerformerAlsoFrom((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_PerformerAlsoFrom>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Localized variants such as 657 and 672 read an extra string after the Sooid, as the
			// last value taken from r.
			case 672: obj1.GetOneBoxPerformerAlsoFromLocalized((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<OneBox_PerformerAlsoFrom>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 673: obj1.GetOneBoxPerformerFeaturedCoveredPerformer((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_FeaturedCoveredPerformer>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 674: obj1.GetOneBoxPerformerFeaturedCollaboration((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_FeaturedCollaboration>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 675: obj1.GetOneBoxPerformerNotableBandMembers((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 676: obj1.GetOneBoxPerformerTopTracksV2((PerformerLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<PerformerTopTracks>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 677: obj1.GetOneBoxSimilarAlbums((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_SimilarAlbums>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 678: obj1.GetOneBoxTimelineAlbums((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<TimelineAlbums>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 679: obj1.GetOneBoxAlbumMoreFromArtist((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<AlbumMoreFromArtist>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 680: obj1.GetOneBoxMoreFromDateRange((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_MoreFromDateRange>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 681: obj1.GetOneBoxAlbumNewReleases((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 682: obj1.GetOneBoxAlbumMoreFromCollaborators((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_MoreFromCollaborators>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 683: obj1.GetOneBoxMoreFromGenre((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<OneBox_MoreFromGenre>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 684: obj1.GetOneBoxAlbumNotableContributors((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 685: obj1.GetOneBoxAlbumNotableContributors((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false)), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString)); break;
			case 686: obj1.GetOneBoxAlbumRecommendedForYou((AlbumLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 687: obj1.GetOneBoxWorkTopConductors((WorkLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 688: obj1.GetOneBoxWorkTopEnsembles((WorkLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 689: obj1.GetOneBoxWorkTopPerformers((WorkLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 690: obj1.GetOneBoxWorkMoreForm((WorkLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<OneBox_WorksByForm>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 691: obj1.GetOneBoxWorkTopTracks((WorkLite)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<TrackLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 692: obj1.GetOneBoxGenreTopPerformers(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 693: obj1.GetOneBoxGenreTopAlbums(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 694: obj1.GetOneBoxGenreTopTracks(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<TrackLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 695: obj1.GetOneBoxGenreTopWorks(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<WorkLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 696: obj1.GetOneBoxGenreTopComposers(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 697: obj1.GetOneBoxGenreNewReleases(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 698: obj1.GetOneBoxGenreNewReleasesLocalized(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 699: obj1.GetOneBoxGenreRecommendedAlbums(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<AlbumWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 700: obj1.GetOneBoxGenreRecommendedPerformers(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 701: obj1.GetOneBoxGenreRecommendedPerformers(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<DataList<PerformerWithExtras>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 702: obj1.GetOneBoxGenreWorksByForm(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<OneBox_WorksByForm>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetMixes has four forms: the second argument is either a DateTime (703, 704) or a
			// string (705, 706). Cases 704 and 706 also read a list of strings after it.
			case 703: obj1.GetMixes(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadDateTime(r, ref pos), _Reply<DataList<Mix>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 704: obj1.GetMixes(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadDateTime(r, ref pos), _Reply<DataList<Mix>>(cb_result, (v, w) => _cx.PutObject(v, w, false)), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString)); break;
			case 705: obj1.GetMixes(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<DataList<Mix>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 706: obj1.GetMixes(RemotingUtils.ReadSooid(r, ref pos), RemotingUtils.ReadString(r, ref pos), _Reply<DataList<Mix>>(cb_result, (v, w) => _cx.PutObject(v, w, false)), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString)); break;
			// Cases 707 and 708 read one Sooid each, and 708 then reads a list of strings.
			case 707: obj1.GetMix(RemotingUtils.ReadSooid(r, ref pos), _Reply<Mix>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 708: obj1.GetMix(RemotingUtils.ReadSooid(r, ref pos), _Reply<Mix>(cb_result, (v, w) => _cx.PutObject(v, w, false)), RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString)); break;
			// GetDailyPicks reads the Sooid and then a DailyPicksParameters object. Cases 710 and
			// 711 read only the Sooid.
			case 709: obj1.GetDailyPicks(RemotingUtils.ReadSooid(r, ref pos), (DailyPicksParameters)_cx.GetObject(r, ref pos), _Reply<DataList<DailyPicksBox>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 710: obj1.ClearDailyPicksBlacklist(RemotingUtils.ReadSooid(r, ref pos), _Reply(cb_result)); break;
			case 711: obj1.GetDailyPicksBlacklistCount(RemotingUtils.ReadSooid(r, ref pos), _Reply<int>(cb_result, (v, w) => RemotingUtils.WriteInteger(v, w))); break;
			case 712: obj1.GetZalsabexEditorialPlaylists(RemotingUtils.ReadSooid(r, ref pos), _Reply<DataList<Playlist>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// DismissRecommendations reads a string and then a list whose elements are cast only
			// to object, so any decoded element type is accepted here and passed on as is.
			case 713: obj1.DismissRecommendations(RemotingUtils.ReadString(r, ref pos), RemotingUtils.ReadList<object>(r, ref pos, _Obj<object>), _Reply(cb_result)); break;
			case 714: obj1.GetAllTagLites((Profile)_cx.GetObject(r, ref pos), _Reply<DataList<TagLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetTag takes the tag either as a decoded TagBase (715) or as a Sooid (716), in both
			// cases after the Profile.
			case 715: obj1.GetTag((Profile)_cx.GetObject(r, ref pos), (TagBase)_cx.GetObject(r, ref pos), _Reply<Tag>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 716: obj1.GetTag((Profile)_cx.GetObject(r, ref pos), RemotingUtils.ReadSooid(r, ref pos), _Reply<Tag>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 717: obj1.CreateTag((CreateTagParameters)_cx.GetObject(r, ref pos), _Reply<CreateTagResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 718: obj1.EditTag((TagBase)_cx.GetObject(r, ref pos), (EditTagParameters)_cx.GetObject(r, ref pos), _Reply<EditTagResult>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 719: obj1.DeleteTag((TagBase)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 720: obj1.DeleteTags(RemotingUtils.ReadList<TagBase>(r, ref pos, _Obj<TagBase>), _Reply(cb_result)); break;
			// PreviewDelete takes a list of longs and returns DeletePreview objects. Case 722
			// reads a list of DeletePreview objects from r for Delete and answers with a list of
			// DeleteResult objects.
			case 721: obj1.PreviewDelete(RemotingUtils.ReadList<long>(r, ref pos, RemotingUtils.ReadLong), _Reply<IList<DeletePreview>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 722: obj1.Delete(RemotingUtils.ReadList<DeletePreview>(r, ref pos, _Obj<DeletePreview>), _Reply<IList<DeleteResult>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Edit-info requests come in single and list forms for each entity type. The V2 and
			// Multi forms, 724, 729, 733 and 738, take a parameters object instead of an entity.
			case 723: obj1.GetAlbumEditInfo((AlbumBase)_cx.GetObject(r, ref pos), _Reply<AlbumEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 724: obj1.GetAlbumEditInfoV2((AlbumEditInfoParameters)_cx.GetObject(r, ref pos), _Reply<AlbumEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 725: obj1.GetTrackEditInfo((TrackBase)_cx.GetObject(r, ref pos), _Reply<TrackEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 726: obj1.GetWorkEditInfo((WorkBase)_cx.GetObject(r, ref pos), _Reply<WorkEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 727: obj1.GetPerformanceEditInfo((PerformanceBase)_cx.GetObject(r, ref pos), _Reply<PerformanceEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 728: obj1.GetPerformerEditInfo((PerformerBase)_cx.GetObject(r, ref pos), _Reply<PerformerEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 729: obj1.GetPerformerEditInfoV2((PerformerEditInfoParameters)_cx.GetObject(r, ref pos), _Reply<PerformerEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// GetGenreEditInfo takes the genre as a string, and its list form, 739, takes a list
			// of strings.
			case 730: obj1.GetGenreEditInfo(RemotingUtils.ReadString(r, ref pos), _Reply<GenreEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Case 731 reads an AlbumBase but calls GetTrackEditInfo and gets a list of
			// TrackEditInfo back. The cast to AlbumBase is what selects this overload rather than
			// the TrackBase one used in 725.
			case 731: obj1.GetTrackEditInfo((AlbumBase)_cx.GetObject(r, ref pos), _Reply<IList<TrackEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 732: obj1.GetAlbumEditInfo(RemotingUtils.ReadList<AlbumBase>(r, ref pos, _Obj<AlbumBase>), _Reply<IList<AlbumEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 733: obj1.GetMultiAlbumEditInfo((AlbumEditInfoParameters)_cx.GetObject(r, ref pos), _Reply<IList<AlbumEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 734: obj1.GetTrackEditInfo(RemotingUtils.ReadList<TrackBase>(r, ref pos, _Obj<TrackBase>), _Reply<IList<TrackEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 735: obj1.GetWorkEditInfo(RemotingUtils.ReadList<WorkBase>(r, ref pos, _Obj<WorkBase>), _Reply<IList<WorkEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 736: obj1.GetPerformanceEditInfo(RemotingUtils.ReadList<PerformanceBase>(r, ref pos, _Obj<PerformanceBase>), _Reply<IList<PerformanceEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 737: obj1.GetPerformerEditInfo(RemotingUtils.ReadList<PerformerBase>(r, ref pos, _Obj<PerformerBase>), _Reply<IList<PerformerEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 738: obj1.GetMultiPerformerEditInfo((PerformerEditInfoParameters)_cx.GetObject(r, ref pos), _Reply<IList<PerformerEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			case 739: obj1.GetGenreEditInfo(RemotingUtils.ReadList<string>(r, ref pos, RemotingUtils.ReadString), _Reply<IList<GenreEditInfo>>(cb_result, (v, w) => RemotingUtils.WriteList(v, w, (v, w) => _cx.PutObject(v, w, false)))); break;
			// Edit and the three mapping edits, 742, 744 and 746, each take one edit object and
			// report completion only. Their EditInfo counterparts, 741, 743 and 745, take no
			// arguments.
			case 740: obj1.Edit((LibraryEdit)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 741: obj1.GetGenreMappingEditInfo(_Reply<GenreMappingEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 742: obj1.EditGenreMappings((GenreMappingEdit)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 743: obj1.GetPerformerMappingEditInfo(_Reply<PerformerMappingEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 744: obj1.EditPerformerMappings((PerformerMappingEdit)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			case 745: obj1.GetWorkMappingEditInfo(_Reply<WorkMappingEditInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 746: obj1.EditWorkMappings((WorkMappingEdit)_cx.GetObject(r, ref pos), _Reply(cb_result)); break;
			// Query cases 747 to 764 read a Sooid and then a criteria object whose cast fixes the
			// criteria type. The reply is a Query<T> of the matching lite type, except for the
			// Get...QueryInfo ids, which return an info object for the same criteria.
			case 747: obj1.GenreQuery(RemotingUtils.ReadSooid(r, ref pos), (GenreQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<GenreLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 748: obj1.PeriodQuery(RemotingUtils.ReadSooid(r, ref pos), (PeriodQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<PeriodLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 749: obj1.FormQuery(RemotingUtils.ReadSooid(r, ref pos), (FormQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<FormLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 750: obj1.AlbumQuery(RemotingUtils.ReadSooid(r, ref pos), (AlbumQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<AlbumLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 751: obj1.GetAlbumQueryInfo(RemotingUtils.ReadSooid(r, ref pos), (AlbumQueryCriteria)_cx.GetObject(r, ref pos), _Reply<AlbumQueryInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 752: obj1.PerformerQuery(RemotingUtils.ReadSooid(r, ref pos), (PerformerQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<PerformerLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 753: obj1.GetPerformerQueryInfo(RemotingUtils.ReadSooid(r, ref pos), (PerformerQueryCriteria)_cx.GetObject(r, ref pos), _Reply<PerformerQueryInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 754: obj1.TrackQuery(RemotingUtils.ReadSooid(r, ref pos), (TrackQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<TrackLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 755: obj1.GetTrackQueryInfo(RemotingUtils.ReadSooid(r, ref pos), (TrackQueryCriteria)_cx.GetObject(r, ref pos), _Reply<TrackQueryInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 756: obj1.WorkQuery(RemotingUtils.ReadSooid(r, ref pos), (WorkQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<WorkLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 757: obj1.GetWorkQueryInfo(RemotingUtils.ReadSooid(r, ref pos), (WorkQueryCriteria)_cx.GetObject(r, ref pos), _Reply<WorkQueryInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 758: obj1.HistoryQuery(RemotingUtils.ReadSooid(r, ref pos), (HistoryQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<HistoryPlay>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 759: obj1.GetHistoryQueryInfo(RemotingUtils.ReadSooid(r, ref pos), (HistoryQueryCriteria)_cx.GetObject(r, ref pos), _Reply<HistoryQueryInfo>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 760: obj1.CountryQuery(RemotingUtils.ReadSooid(r, ref pos), (CountryQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<CountryLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 761: obj1.PlaceQuery(RemotingUtils.ReadSooid(r, ref pos), (PlaceQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<PlaceLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 762: obj1.LabelQuery(RemotingUtils.ReadSooid(r, ref pos), (LabelQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<LabelLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 763: obj1.CreditRoleQuery(RemotingUtils.ReadSooid(r, ref pos), (CreditRoleQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<CreditRoleLite>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 764: obj1.TagQuery(RemotingUtils.ReadSooid(r, ref pos), (TagQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<Tag>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Virtual queries read a VirtualQueryParameters object after the criteria. Case 771
			// reads four values: the Sooid, a Folder, the criteria and then those parameters.
			case 765: obj1.VirtualAlbumQuery(RemotingUtils.ReadSooid(r, ref pos), (AlbumQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualAlbumLiteQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 766: obj1.VirtualWorkQuery(RemotingUtils.ReadSooid(r, ref pos), (WorkQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualWorkLiteQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 767: obj1.VirtualPerformerQuery(RemotingUtils.ReadSooid(r, ref pos), (PerformerQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualPerformerLiteQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 768: obj1.VirtualTrackQuery(RemotingUtils.ReadSooid(r, ref pos), (TrackQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualTrackLiteQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 769: obj1.VirtualHistoryQuery(RemotingUtils.ReadSooid(r, ref pos), (HistoryQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualHistoryPlayQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Cases 770 and 771 read a Folder between the Sooid and the criteria.
			case 770: obj1.FolderItemQuery(RemotingUtils.ReadSooid(r, ref pos), (Folder)_cx.GetObject(r, ref pos), (FolderItemQueryCriteria)_cx.GetObject(r, ref pos), _Reply<Query<FolderItem>>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 771: obj1.VirtualFolderItemQuery(RemotingUtils.ReadSooid(r, ref pos), (Folder)_cx.GetObject(r, ref pos), (FolderItemQueryCriteria)_cx.GetObject(r, ref pos), (VirtualQueryParameters)_cx.GetObject(r, ref pos), _Reply<VirtualFolderItemQuery>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// The serialize and deserialize calls come in pairs of consecutive ids. The even id
			// takes a criteria object and replies with bytes from WriteByteArray; the odd id reads
			// bytes with ReadByteArray and replies with the criteria object.
			case 772: obj1.SerializeTagQuery((TagQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 773: obj1.DeserializeTagQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<TagQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 774: obj1.SerializeTagItemQuery((TagItemQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 775: obj1.DeserializeTagItemQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<TagItemQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 776: obj1.SerializePlaylistItemQuery((PlaylistItemQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 777: obj1.DeserializePlaylistItemQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<PlaylistItemQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 778: obj1.SerializeAlbumQuery((AlbumQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 779: obj1.DeserializeAlbumQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<AlbumQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 780: obj1.SerializeTrackQuery((TrackQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 781: obj1.DeserializeTrackQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<TrackQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 782: obj1.SerializePerformerQuery((PerformerQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 783: obj1.DeserializePerformerQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<PerformerQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 784: obj1.SerializeWorkQuery((WorkQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 785: obj1.DeserializeWorkQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<WorkQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 786: obj1.SerializeHistoryQuery((HistoryQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 787: obj1.DeserializeHistoryQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<HistoryQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 788: obj1.SerializeFolderItemQuery((FolderItemQueryCriteria)_cx.GetObject(r, ref pos), _Reply<byte[]>(cb_result, (v, w) => RemotingUtils.WriteByteArray(v, w))); break;
			case 789: obj1.DeserializeFolderItemQuery(RemotingUtils.ReadByteArray(r, ref pos), _Reply<FolderItemQueryCriteria>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Browse cases read a Profile, then a PerformerLite or WorkLite, then a spec object
			// whose type depends on what is browsed. Case 795 has no spec.
			case 790: obj1.BrowsePerformerAlbums((Profile)_cx.GetObject(r, ref pos), (PerformerLite)_cx.GetObject(r, ref pos), (AlbumBrowserSpec)_cx.GetObject(r, ref pos), _Reply<PerformerAlbumsBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 791: obj1.BrowseWorkAlbums((Profile)_cx.GetObject(r, ref pos), (WorkLite)_cx.GetObject(r, ref pos), (AlbumBrowserSpec)_cx.GetObject(r, ref pos), _Reply<WorkAlbumsBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 792: obj1.BrowsePerformerWorks((Profile)_cx.GetObject(r, ref pos), (PerformerLite)_cx.GetObject(r, ref pos), (WorkBrowserSpec)_cx.GetObject(r, ref pos), _Reply<PerformerWorksBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 793: obj1.BrowseWorkTracks((Profile)_cx.GetObject(r, ref pos), (WorkLite)_cx.GetObject(r, ref pos), (TrackBrowserSpec)_cx.GetObject(r, ref pos), _Reply<WorkTracksBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 794: obj1.BrowsePerformerTracks((Profile)_cx.GetObject(r, ref pos), (PerformerLite)_cx.GetObject(r, ref pos), (TrackBrowserSpec)_cx.GetObject(r, ref pos), _Reply<PerformerTracksBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			case 795: obj1.BrowsePerformerShows((Profile)_cx.GetObject(r, ref pos), (PerformerLite)_cx.GetObject(r, ref pos), _Reply<PerformerShowsBrowser>(cb_result, (v, w) => _cx.PutObject(v, w, false))); break;
			// Any id outside 463 to 795 ends here before anything is read, for example "unknown
			// method id: 796". The type is written out in full because System, which is also
			// imported, has its own MissingMethodException, and the bare name would be ambiguous.
			default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
