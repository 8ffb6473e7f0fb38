/*
 * Describes the contract for a music library reached through a broker. Counts and capability flags
 * are read directly as properties, while most operations return void and pass their result to a
 * Base.ResultCallback argument. Entities can be named in several ways: by long id, by a *Base
 * object, by Sooid, or by a Persistent*Id that the GetPersistent* calls produce and matching Get*
 * overloads accept. Many calls have a boolean Supports* or Is*Supported flag declared just before
 * them. Criteria objects such as AlbumQueryCriteria are accepted alike by the query, query-info,
 * virtual-query and serialize calls.
 */
using System;
using System.Collections.Generic;
using System;
using Messaging;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Library
    {
        /// <summary>
        /// The six AddToLibrary overloads take a track, an album or a long media id, either singly
        /// or as an IEnumerable. None takes a callback, so the signature gives the caller no
        /// completion or error signal. The Profile-taking set further down repeats these same six
        /// shapes.
        /// </summary>
        void AddToLibrary(TrackBase track);
        void AddToLibrary(AlbumBase album);
        void AddToLibrary(long mediaid);
        void AddToLibrary(IEnumerable<TrackBase> track);
        void AddToLibrary(IEnumerable<AlbumBase> album);
        void AddToLibrary(IEnumerable<long> mediaid);
        Broker Broker { get; }
        event Action<Library> Changed;
        Playlists Playlists { get; }

        /// <summary>
        /// The int counts from here to TracksInDatabase are plain getters with no callback, so they
        /// are read at once, unlike the callback-based calls. The interface sets no range on them.
        /// </summary>
        DateTime FirstRun { get; }
        int AlbumCount { get; }
        int PerformerCount { get; }
        int MainPerformerCount { get; }
        int MainPerformerCountIncludingHidden { get; }
        int ComposerCount { get; }
        int ClassicalComposerCount { get; }
        int TrackCount { get; }
        int WorkCount { get; }
        int ClassicalWorkCount { get; }
        int PerformanceCount { get; }
        int DuplicateAlbumCount { get; }
        int HiddenTrackCount { get; }
        int HiddenAlbumCount { get; }
        int HiddenWorkCount { get; }
        int TracksInDatabase { get; }
        bool IsStreamingContentPreferencesSupported { get; }
        bool IsStreamingContentPreferencesSupportedV2 { get; }
        string ContentPreferencesString { get; }
        /// <summary>
        /// PreferredStreamingService is a nullable MediaSource, so null is a legal value besides
        /// any MediaSource. Its setter takes a string rather than a MediaSource, so callers convert
        /// the value to text before calling SetPreferredStreamingService.
        /// </summary>
        MediaSource? PreferredStreamingService { get; }
        void SetPreferredStreamingService(string value, Base.ResultCallback cb_result);
        /// <summary>
        /// PreferEditedVersions is a bool?, which gives three states: true, false and null. The
        /// setter accepts only a plain bool, so these two members alone offer no way to write null
        /// back.
        /// </summary>
        bool? PreferEditedVersions { get; }
        void SetPreferEditedVersions(bool value, Base.ResultCallback cb_result);
        /// <summary>
        /// Unlike the two pairs above, MqaPreference is read and written as the same type, a
        /// string. The setter reports through a non-generic ResultCallback, which carries no value.
        /// </summary>
        string MqaPreference { get; }
        void SetMqaPreference(string value, Base.ResultCallback cb_result);
        /// <summary>
        /// The list's element type is the same MediaSource used by PreferredStreamingService, so a
        /// logged-in service can be compared with the preferred one directly.
        /// </summary>
        IList<MediaSource> LoggedInStreamingServices { get; }
        bool IsLocalizedNamesEnabled { get; }
        bool IsLocalizedContentSourcesEnabled { get; }
        /// <summary>
        /// The supported metadata languages and content sources come back as DataList values
        /// straight from properties, not through a callback.
        /// </summary>
        DataList<MetadataLanguage> SupportedMetadataLanguages { get; }
        DataList<MetadataContentSource> SupportedMetadataContentSources { get; }
        /// <summary>
        /// The two GetLocalizedEntityText overloads differ only in the long selfid. Both take a
        /// Sooid?, so the type admits null for the entity, plus a blob type string and a list of
        /// sources. Both return a LocalizedDescriptionContainer through the callback.
        /// </summary>
        void GetLocalizedEntityText( Sooid? sooid, long selfid, string blobtype, IList<string> sources,  Base.ResultCallback<LocalizedDescriptionContainer>  cb );
        void GetLocalizedEntityText( Sooid? sooid, string blobtype, IList<string> sources,  Base.ResultCallback<LocalizedDescriptionContainer>  cb );

        /// <summary>
        /// GetAlbum has four overloads here: the album is given as an AlbumBase or a long id, with
        /// or without a GetAlbumMode. GetPerformer and GetWork repeat the same four-way pattern
        /// with their own mode types. A further form taking a PersistentAlbumId sits among the
        /// persistent-id lookups.
        /// </summary>
        void GetAlbum(AlbumBase album, Base.ResultCallback<Album> cb_result);
        void GetAlbum(long albumid, Base.ResultCallback<Album> cb_result);
        void GetAlbum(AlbumBase album, GetAlbumMode mode, Base.ResultCallback<Album> cb_result);
        void GetAlbum(long albumid, GetAlbumMode mode, Base.ResultCallback<Album> cb_result);
        void GetPerformer(PerformerBase performer, Base.ResultCallback<Performer> cb_result);
        void GetPerformer(long performerid, Base.ResultCallback<Performer> cb_result);
        void GetPerformer(PerformerBase performer, GetPerformerMode mode, Base.ResultCallback<Performer> cb_result);
        void GetPerformer(long performerid, GetPerformerMode mode, Base.ResultCallback<Performer> cb_result);
        void GetWork(WorkBase work, Base.ResultCallback<Work> cb_result);
        void GetWork(long workid, Base.ResultCallback<Work> cb_result);
        void GetWork(WorkBase work, GetWorkMode mode, Base.ResultCallback<Work> cb_result);
        void GetWork(long workid, GetWorkMode mode, Base.ResultCallback<Work> cb_result);
        /// <summary>
        /// Genres are named by string rather than by id. Both calls take a GetGenreParameters
        /// value, and GetGenre adds the genre name.
        /// </summary>
        void GetToplevelGenres(GetGenreParameters p, Base.ResultCallback<ToplevelGenres> cb_result);
        void GetGenre(GetGenreParameters p, string genre, Base.ResultCallback<Genre> cb_result);
        /// <summary>
        /// The Lite calls return AlbumLite, TrackLite, PerformerLite or WorkLite values, each in a
        /// single and a list form. The list form returns an IList through the callback. Parameters
        /// named albumids, trackids and so on may be typed as *Base objects, so the declared type
        /// decides what is passed, not the name.
        /// </summary>
        void GetAlbumLite(long albumid, Base.ResultCallback<AlbumLite> cb_result);
        void GetAlbumLite(AlbumBase albumid, Base.ResultCallback<AlbumLite> cb_result);
        void GetAlbumLites(IEnumerable<long> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result);
        void GetAlbumLites(IEnumerable<AlbumBase> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result);
        /// <summary>
        /// The single form pairs one album id with one expected title. The plural form takes ids
        /// and titles as two separate lists, mirroring that pairing, and returns OpenableAlbum
        /// entries instead of AlbumLite.
        /// </summary>
        void GetOpenableAlbumForMetadataAlbum(long albumid, string expectedtitle, Base.ResultCallback<AlbumLite> cb_result);
        void GetOpenableAlbumsForMetadataAlbums(IList<long> albumids, IList<string> expectedtitles, Base.ResultCallback<IList<OpenableAlbum>> cb_result);
        /// <summary>
        /// SupportsGetGenreLites is declared alongside GetGenreLites, which takes genre names and
        /// returns GenreLite values.
        /// </summary>
        bool SupportsGetGenreLites { get; }
        void GetGenreLites(IEnumerable<string> genres, Base.ResultCallback<IList<GenreLite>> cb_result);
        void GetTrackLite(long trackid, Base.ResultCallback<TrackLite> cb_result);
        void GetTrackLite(TrackBase trackid, Base.ResultCallback<TrackLite> cb_result);
        void GetTrackLites(IEnumerable<long> trackids, Base.ResultCallback<IList<TrackLite>> cb_result);
        void GetTrackLites(IEnumerable<TrackBase> trackids, Base.ResultCallback<IList<TrackLite>> cb_result);
        /// <summary>
        /// Among the Lite lookups, only tracks also accept Sooid ids, besides long and TrackBase.
        /// GetAlbumIdsForTrackIds also starts from Sooids and returns each one paired with a long
        /// album id in a Tuple.
        /// </summary>
        void GetTrackLites(IEnumerable<Sooid> trackids, Base.ResultCallback<IList<TrackLite>> cb_result);
        void GetPerformerLite(long performerid, Base.ResultCallback<PerformerLite> cb_result);
        void GetPerformerLite(PerformerBase performerid, Base.ResultCallback<PerformerLite> cb_result);
        void GetPerformerLites(IEnumerable<long> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result);
        void GetPerformerLites(IEnumerable<PerformerBase> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result);
        void GetWorkLite(long workid, Base.ResultCallback<WorkLite> cb_result);
        void GetWorkLite(WorkBase workid, Base.ResultCallback<WorkLite> cb_result);
        void GetWorkLites(IEnumerable<long> workids, Base.ResultCallback<IList<WorkLite>> cb_result);
        void GetWorkLites(IEnumerable<WorkBase> workids, Base.ResultCallback<IList<WorkLite>> cb_result);
        void GetAlbumIdsForTrackIds(IEnumerable<Sooid> trackids, Base.ResultCallback<IList<Tuple<Sooid,long>>> cb_result);
        /// <summary>
        /// These two calls differ only in name, the second marked IncludingHidden. Both take an
        /// AlbumBase and return a list of TrackLite.
        /// </summary>
        void GetAlbumTrackLites(AlbumBase album, Base.ResultCallback<IList<TrackLite>> cb_result);
        void GetAlbumTrackLitesIncludingHidden(AlbumBase album, Base.ResultCallback<IList<TrackLite>> cb_result);
        /// <summary>
        /// Unified search, autocomplete and voice search each take their own parameter object and
        /// deliver their own result object through the callback.
        /// </summary>
        void UnifiedSearch(SearchParameters p, Base.ResultCallback<UnifiedSearchResults> cb_result);
        void UnifiedAutocomplete(AutocompleteParameters p, Base.ResultCallback<UnifiedAutocompleteSearchResults> callbackResult);
        void VoiceSearch(VoiceSearchParameters p, Base.ResultCallback<VoiceSearchResults> callbackResult);
        /// <summary>
        /// The eight GetExtendedTrackInfo overloads cover every combination of three choices: a
        /// TrackBase or a long id, a single value or a sequence, and with or without an
        /// ExtendedTrackInfoIntent. Sequence inputs yield an IList of ExtendedTrackInfo; single
        /// inputs yield one ExtendedTrackInfo.
        /// </summary>
        void GetExtendedTrackInfo(TrackBase track, Base.ResultCallback<ExtendedTrackInfo> cb_result);
        void GetExtendedTrackInfo(long trackid, Base.ResultCallback<ExtendedTrackInfo> cb_result);
        void GetExtendedTrackInfo(IEnumerable<TrackBase> tracks, Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result);
        void GetExtendedTrackInfo(IEnumerable<long> trackids, Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result);
        void GetExtendedTrackInfo(TrackBase track, ExtendedTrackInfoIntent intent, Base.ResultCallback<ExtendedTrackInfo> cb_result);
        void GetExtendedTrackInfo(long trackid, ExtendedTrackInfoIntent intent, Base.ResultCallback<ExtendedTrackInfo> cb_result);
        void GetExtendedTrackInfo(IEnumerable<TrackBase> tracks, ExtendedTrackInfoIntent intent, Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result);
        void GetExtendedTrackInfo(IEnumerable<long> trackids, ExtendedTrackInfoIntent intent, Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result);
        /// <summary>
        /// Looks up performers by a key name string and returns the PerformerLite matches as a
        /// list.
        /// </summary>
        void GetPerformersByKeyNameMatchRequest(string keyname, Base.ResultCallback<IList<PerformerLite>> cb_result);
        /// <summary>
        /// The values from CreditCount through TracksAwaitingAnalysis are more plain int getters,
        /// read without a callback like the counts above.
        /// </summary>
        int CreditCount { get; }
        int AlbumsWithExtendedMetadata { get; }
        int TracksWithExtendedMetadata { get; }
        int MainPerformersWithExtendedMetadata { get; }
        int PerformersWithExtendedMetadata { get; }
        int AlbumsWithCovers { get; }
        int MainPerformersWithImages { get; }
        int PerformersWithImages { get; }
        int TracksWithLyrics { get; }
        int AlbumsWithReview { get; }
        int MainPerformersWithBiography { get; }
        int PerformersWithBiography { get; }
        int TracksIdentified { get; }
        int TracksFailedToIdentify { get; }
        int TracksAwaitingIdentification { get; }
        int TracksAnalyzed { get; }
        int TracksAwaitingAnalysis { get; }

        /// <summary>
        /// These six overloads repeat the earlier AddToLibrary shapes with a leading Profile
        /// argument. Like the earlier set, they take no callback.
        /// </summary>
        void AddToLibrary(Profile profile, TrackBase track);
        void AddToLibrary(Profile profile, AlbumBase album);
        void AddToLibrary(Profile profile, long mediaid);
        void AddToLibrary(Profile profile, IEnumerable<TrackBase> track);
        void AddToLibrary(Profile profile, IEnumerable<AlbumBase> album);
        void AddToLibrary(Profile profile, IEnumerable<long> mediaid);
        /// <summary>
        /// The four DeleteHistory overloads select plays in different ways: by HistoryPlayBase, by
        /// HistoryPlay, by profile Sooid, or with no argument at all. None of them takes a
        /// callback. MoveHistory, by contrast, needs a target Profile and reports through a
        /// ResultCallback.
        /// </summary>
        void DeleteHistory(IEnumerable<HistoryPlayBase> plays);
        void DeleteHistory(IEnumerable<HistoryPlay> plays);
        void DeleteHistory(Sooid profileid);
        void DeleteHistory();
        void MoveHistory(IEnumerable<HistoryPlayBase> plays, Profile profile, Base.ResultCallback cb_result);

        /// <summary>
        /// Discover data is requested with a parameter object and returned as a DiscoverResult.
        /// </summary>
        void GetDiscoverData(GetDiscoverDataParameters ps, Base.ResultCallback<DiscoverResult> cb_result);
        
        /// <summary>
        /// Dump returns a collection type from a separate message namespace, written out in full.
        /// The two CSV dumps return their whole output as one string through the callback.
        /// </summary>
        void Dump(Base.ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result);
        void DumpTracksCSV(Base.ResultCallback<string> cb_result);
        void DumpAlbumsCSV(Base.ResultCallback<string> cb_result);
        /// <summary>
        /// DumpToExcel returns raw bytes. DumpToExcel2 takes the same DumpToExcelSpec but returns a
        /// DumpToExcelResult, and SupportsDumpToExcel2 is the flag declared with it.
        /// </summary>
        void DumpToExcel(DumpToExcelSpec spec, Base.ResultCallback<byte[]> cb_result);
       bool SupportsDumpToExcel2 { get; }
        void DumpToExcel2(DumpToExcelSpec spec, Base.ResultCallback<DumpToExcelResult> cb_result);

        /// <summary>
        /// Streamed CSV export has its own flag. RequestCsvExport returns a CsvExportHandle rather
        /// than the CSV content itself.
        /// </summary>
        bool SupportsStreamedCsvExport { get; }
        void RequestCsvExport(CsvExportSpec spec, Base.ResultCallback<CsvExportHandle> cb_result);

        /// <summary>
        /// The four dump calls for tracks, albums, performers and a playlist reuse
        /// DumpToExcelResult as their result type. The collection versions take an IList rather
        /// than an IEnumerable.
        /// </summary>
        void DumpTracksSoundiiz(IList<TrackBase> tracks, Base.ResultCallback<DumpToExcelResult> cb_result);
        void DumpAlbumsSoundiiz(IList<AlbumBase> albums, Base.ResultCallback<DumpToExcelResult> cb_result);
        void DumpPerformersSoundiiz(IList<PerformerBase> performers, Base.ResultCallback<DumpToExcelResult> cb_result);
        void DumpPlaylistSoundiiz(Playlist playlist, Base.ResultCallback<DumpToExcelResult> cb_result);
        /// <summary>
        /// Maps a sequence of ImportCandidate values to a list of ImportCandidateStatus values.
        /// </summary>
        void FindImportDuplicates(IEnumerable<ImportCandidate> candidates, Base.ResultCallback<IList<ImportCandidateStatus>> cb_result);

        /// <summary>
        /// Takes long ids and returns long ids. The result is an IEnumerable, not the IList used by
        /// most list results here.
        /// </summary>
        void GetTrackIds(IEnumerable<long> ids, Base.ResultCallback<IEnumerable<long>> cb_result);

        /// <summary>
        /// The GetTrackExportInfo family produces the same TrackExportInfo list from several
        /// inputs: long ids, albums, tracks, works, performances, composers or performers.
        /// Composers and performers are both passed as PerformerBase, so the method chosen is what
        /// sets their role.
        /// </summary>
        void GetTrackExportInfo(IEnumerable<long> ids, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForAlbums(IEnumerable<AlbumBase> albums, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForTracks(IEnumerable<TrackBase> tracks, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForWorks(IEnumerable<WorkBase> works, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForPerformances(IEnumerable<PerformanceBase> performances, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForComposers(IEnumerable<PerformerBase> composers, Base.ResultCallback<IList<TrackExportInfo>> cb_result);
        void GetTrackExportInfoForPerformers(IEnumerable<PerformerBase> performers, Base.ResultCallback<IList<TrackExportInfo>> cb_result);

        /// <summary>
        /// Lyrics can be fetched for a TrackBase, or by separate artist, album and track strings.
        /// </summary>
        void GetLyrics(TrackBase track, Base.ResultCallback<Lyrics> cb_result);
        void GetLyrics(string artist, string album, string track, Base.ResultCallback<Lyrics> cb_result);

        /// <summary>
        /// The rating is an int?, so the type admits null. The call is keyed by a profile Sooid and
        /// an album, and it reports only completion.
        /// </summary>
        void SetProfileRating(Sooid profileid, AlbumBase album, int? rating,Base.ResultCallback  cb_result);

        /// <summary>
        /// SupportsGlobalBans is declared just before the FavoriteOrBan group. That group has eight
        /// overloads here: single and sequence forms for tracks, albums, performers and works. Each
        /// takes a profile Sooid and a FavoriteBanState. Two more overloads, for Folder, appear
        /// with the folder browser.
        /// </summary>
        bool SupportsGlobalBans { get; }
        void FavoriteOrBan(Sooid profileid, TrackBase track, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, AlbumBase album, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, PerformerBase performer, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, WorkBase work, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, IEnumerable<TrackBase> track, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, IEnumerable<AlbumBase> album, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, IEnumerable<PerformerBase> performer, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, IEnumerable<WorkBase> work, FavoriteBanState state, Base.ResultCallback cb_result);

        /// <summary>
        /// SetListenLaterState has seven overloads. Six are single and sequence forms for tracks,
        /// albums and performers. The seventh takes a sequence of ListenLaterItem, the same element
        /// type GetListenLater returns, so items read back can be passed straight into a state
        /// change.
        /// </summary>
        bool SupportsListenLater { get; }
        void SetListenLaterState(Sooid profileid, TrackBase track, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, AlbumBase album, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, PerformerBase performer, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, IEnumerable<TrackBase> track, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, IEnumerable<AlbumBase> album, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, IEnumerable<PerformerBase> performer, ListenLaterState state, Base.ResultCallback cb_result);
        void SetListenLaterState(Sooid profileid, IEnumerable<ListenLaterItem> items, ListenLaterState state, Base.ResultCallback cb_result);
        void GetListenLater(Profile profile, IList<string> languageSettings, Base.ResultCallback<DataList<ListenLaterItem>> cb_result);
        /// <summary>
        /// The duration preference is an int, named seconds on the setter; the percent preference
        /// is a double. Each getter returns through a typed callback, and each setter through a
        /// plain one.
        /// </summary>
        void GetListenLaterDurationPreference(Sooid profileid, Base.ResultCallback<int> cb_result);
        void GetListenLaterPercentPreference(Sooid profileid, Base.ResultCallback<double> cb_result);
        void SetListenLaterDurationPreference(Sooid profileid, int seconds, Base.ResultCallback cb_result);
        void SetListenLaterPercentPreference(Sooid profileid, double percent, Base.ResultCallback cb_result);

        /// <summary>
        /// Each GetPersistent*Id call turns a *Base into a Persistent*Id, singly or as a list. The
        /// Get*Lite and Get* overloads below accept those id types, so an id obtained here can be
        /// passed straight to those lookups.
        /// </summary>
        void GetPersistentAlbumId(AlbumBase album, Base.ResultCallback<PersistentAlbumId> cb_result);
        void GetPersistentAlbumIds(IEnumerable<AlbumBase> albums, Base.ResultCallback<IList<PersistentAlbumId>> cb_result);
        void GetPersistentTrackId(TrackBase track, Base.ResultCallback<PersistentTrackId> cb_result);
        void GetPersistentTrackIds(IEnumerable<TrackBase> tracks, Base.ResultCallback<IList<PersistentTrackId>> cb_result);
        void GetPersistentPerformerId(PerformerBase performer, Base.ResultCallback<PersistentPerformerId> cb_result);
        void GetPersistentPerformerIds(IEnumerable<PerformerBase> performers, Base.ResultCallback<IList<PersistentPerformerId>> cb_result);
        void GetPersistentWorkId(WorkBase work, Base.ResultCallback<PersistentWorkId> cb_result);
        void GetPersistentWorkIds(IEnumerable<WorkBase> works, Base.ResultCallback<IList<PersistentWorkId>> cb_result);
        void GetPersistentPerformanceId(PerformanceBase performance, Base.ResultCallback<PersistentPerformanceId> cb_result);
        void GetPersistentPerformanceIds(IEnumerable<PerformanceBase> performances, Base.ResultCallback<IList<PersistentPerformanceId>> cb_result);

        void GetAlbumLite(PersistentAlbumId albumid, Base.ResultCallback<AlbumLite> cb_result);
        void GetAlbumLites(IEnumerable<PersistentAlbumId> albumids, Base.ResultCallback<IList<AlbumLite>> cb_result);
        void GetAlbum(PersistentAlbumId albumid, Base.ResultCallback<Album> cb_result);

        void GetTrackLite(PersistentTrackId trackid, Base.ResultCallback<TrackLite> cb_result);
        void GetTrackLites(IEnumerable<PersistentTrackId> trackids, Base.ResultCallback<IList<TrackLite>> cb_result);
        
        void GetPerformerLite(PersistentPerformerId performerid, Base.ResultCallback<PerformerLite> cb_result);
        void GetPerformerLites(IEnumerable<PersistentPerformerId> performerids, Base.ResultCallback<IList<PerformerLite>> cb_result);
        void GetPerformer(PersistentPerformerId performerid, Base.ResultCallback<Performer> cb_result);

        void GetWorkLite(PersistentWorkId workid, Base.ResultCallback<WorkLite> cb_result);
        void GetWorkLites(IEnumerable<PersistentWorkId> workids, Base.ResultCallback<IList<WorkLite>> cb_result);
        void GetWork(PersistentWorkId workid, Base.ResultCallback<Work> cb_result);

        /// <summary>
        /// Lookups by persistent performance id return PerformanceLite values, singly or as a list.
        /// </summary>
        void GetPerformanceLite(PersistentPerformanceId performanceid, Base.ResultCallback<PerformanceLite> cb_result);
        void GetPerformanceLites(IEnumerable<PersistentPerformanceId> performanceids, Base.ResultCallback<IList<PerformanceLite>> cb_result);

        /// <summary>
        /// Alternate versions are requested for a sequence of albums and returned as one flat list
        /// of AlternateAlbumVersion.
        /// </summary>
        void GetAlternateAlbumVersions(IEnumerable<AlbumBase> albums, Base.ResultCallback<IList<AlternateAlbumVersion>> cb_result);

        /// <summary>
        /// FileSearch takes a count as well as its parameter object. The interface sets no bounds
        /// on that int.
        /// </summary>
        bool SupportsFileSearch { get; }
        void FileSearch(FileSearchParameters ps, int count, Base.ResultCallback<IList<FileSearchResult>> cb_result);
        bool SupportsLayeredGenres { get; }
        /// <summary>
        /// ReIdentify, ReAnalyze and ReScan each accept a sequence of albums or a sequence of
        /// tracks. Each reports only completion through a plain ResultCallback.
        /// </summary>
        void ReIdentify(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result);
        void ReIdentify(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result);
        void ReAnalyze(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result);
        void ReAnalyze(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result);
        void ReScan(IEnumerable<AlbumBase> albums, Base.ResultCallback cb_result);
        void ReScan(IEnumerable<TrackBase> tracks, Base.ResultCallback cb_result);
        /// <summary>
        /// Maintenance follows a read-then-act shape: GetMaintenanceInfo returns a
        /// LibraryMaintenanceInfo, and PerformMaintenance takes a separate LibraryMaintenance
        /// value.
        /// </summary>
        void GetMaintenanceInfo(Base.ResultCallback<LibraryMaintenanceInfo> cb_result);
        void PerformMaintenance(LibraryMaintenance maintenance, Base.ResultCallback cb_result);

        /// <summary>
        /// Library settings follow a read-then-edit shape. GetSettingsInfo returns
        /// LibrarySettingsInfo, and EditSettings takes a separate LibrarySettingsEdit type.
        /// IsSettingsSupported is declared before both.
        /// </summary>
        bool IsSettingsSupported { get; }
        void GetSettingsInfo(Base.ResultCallback<LibrarySettingsInfo> cb_result);
        void EditSettings(LibrarySettingsEdit edit, Base.ResultCallback cb_result);

        bool IsSkippedFilesSupported { get; }
        void GetSkippedFiles(Base.ResultCallback<IList<SkippedFile>> cb_result);

        /// <summary>
        /// SetMainImage takes an album and an AuxFileBase, and reports only completion.
        /// </summary>
        bool SupportsSetMainImage { get; }
        void SetMainImage(AlbumBase album, AuxFileBase auxfile, Base.ResultCallback cb_result);
        /// <summary>
        /// GetRecents and GetRecentsv2 both take a Profile and a mode string; the v2 form adds
        /// language settings. Each form has its own Supports flag.
        /// </summary>
        bool SupportsGetRecents { get; }
        bool SupportsGetRecentsv2 { get; }
        void GetRecents(Profile profile, string mode, Base.ResultCallback<DataList<RecentItem>> cb_result); 
        void GetRecentsv2(Profile profile, string mode, IList<string> languageSettings, Base.ResultCallback<DataList<RecentItem>> cb_result); 

        /// <summary>
        /// GetProfileListening takes the current time from the caller as nowtime. GetProfileStats
        /// takes the period as a string.
        /// </summary>
        bool SupportsGetProfileListening { get; }
        void GetProfileListening(Profile profile, DateTime nowtime, Base.ResultCallback<ProfileListening> cb_result);
        bool SupportsGetProfileStats { get; }
        void GetProfileStats(Profile profile, string period, Base.ResultCallback<ProfileStats> cb_result);

        /// <summary>
        /// Top-level genre names are read as a DataList&lt;string&gt; property. GetToplevelGenres,
        /// by contrast, returns a ToplevelGenres object through a callback.
        /// </summary>
        DataList<string> ToplevelGenreNames { get; }

        /// <summary>
        /// Takes a type string and a Sooid id along with the profile, and returns no result.
        /// </summary>
        void NotifyLongNav(Sooid profileid, string type, Sooid id);

        /// <summary>
        /// Takes an IList of albums and reports completion through the callback.
        /// </summary>
        void ReportJunkContent(IList<AlbumBase> albums, Base.ResultCallback cb_result);

        /// <summary>
        /// AddRecentSearch has nine overloads: one for free text and one for each kind of object
        /// that can be recorded. None takes a callback. RemoveRecent takes a RecentItem, the
        /// element type GetRecents returns.
        /// </summary>
        bool SupportsAddRecentSearch { get; }
        void AddRecentSearch(Profile profile, string text);
        void AddRecentSearch(Profile profile, AlbumBase album);
        void AddRecentSearch(Profile profile, TrackBase track);
        void AddRecentSearch(Profile profile, PerformerBase performer);
        void AddRecentSearch(Profile profile, WorkBase work);
        void AddRecentSearch(Profile profile, TagBase tag);
        void AddRecentSearch(Profile profile, PlaylistBase playlist);
        void AddRecentSearch(Profile profile, Channel channel);
        void AddRecentSearch(Profile profile, BrowserGenre genre);
        void RemoveRecent(RecentItem item);

        void SimulateCorruptDatabase();

        /// <summary>
        /// Folders are reached by a location Guid plus a relative path, or from a track or an
        /// album. GetFolderBrowserToplevel gives the starting point for a profile. FolderItemQuery
        /// and its virtual form take a Folder such as these calls return.
        /// </summary>
        bool IsFolderBrowserSupported { get; }
        void GetFolder(Guid locationid, string relativepath, Base.ResultCallback<Folder> cb_result);
        void GetFolderBrowserToplevel(Sooid profileid,Base.ResultCallback<FolderBrowserToplevel> cb_result);
        void FavoriteOrBan(Sooid profileid, Folder folder, FavoriteBanState state, Base.ResultCallback cb_result);
        void FavoriteOrBan(Sooid profileid, IEnumerable<Folder> folders, FavoriteBanState state, Base.ResultCallback cb_result);
        void GetFolder(TrackBase track, Base.ResultCallback<Folder> cb_result);
        void GetFolder(AlbumBase album, Base.ResultCallback<Folder> cb_result);

        /// <summary>
        /// GetArtistDrops is keyed by a long performer id and a profile Sooid, while GetDropsTrack
        /// uses a string id. The play counter, reset and playback-report calls take no callback.
        /// DropsForceForYou is a read-only property, changed through SetDropsForceForYou.
        /// </summary>
        bool SupportsArtistDrops { get; }
        void GetArtistDrops(long performerId, Sooid profileId, Base.ResultCallback<ArtistDrops> cb_result);
        void SetDiscoveryStripHidden(Sooid profileid, PerformerBase performer, bool hidden, Base.ResultCallback cb_result);
        void ShowDiscoveryStripForAllPerformers(Sooid profileid, Base.ResultCallback cb_result);
        void GetHiddenDiscoveryStripCount(Sooid profileid, Base.ResultCallback<int> cb_result);
        void GetDropsTrack(string zalsabexTrackId, Base.ResultCallback<TrackLite> cb_result);
        void AddDropsPlay(Sooid profileid);
        bool DropsForceForYou { get; }
        void SetDropsForceForYou(bool on);
        void ResetDropsPlays(Sooid profileid);
        void ReportDropPlaybackStarted(DropPlaybackStartedRequest req);
        void ReportDropPlaybackEnded(DropPlaybackEndedRequest req);



        /// <summary>
        /// New releases for you come in a plain form and a Localized form that adds a textsources
        /// string. Each form has its own flag.
        /// </summary>
        bool SupportsGetNewReleasesForYou { get; }
        void GetNewReleasesForYou(Sooid profileid,Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);

        bool SupportsGetNewReleasesForYouLocalized { get; }
        void GetNewReleasesForYouLocalized(Sooid profileid, string textsources, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);


        /// <summary>
        /// Each OneBox getter in this block has a matching Supports flag declared before it and is
        /// keyed by a profile Sooid. The profile-level getters take nothing else.
        /// </summary>
        bool SupportsOneBoxFeaturedCoveredPerformer { get; }
        void GetOneBoxFeaturedCoveredPerformer(Sooid profileid, Base.ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result);
        bool SupportsOneBoxFeaturedCollaboration { get; }
        void GetOneBoxFeaturedCollaboration(Sooid profileid, Base.ResultCallback<OneBox_FeaturedCollaboration> cb_result);
        bool SupportsOneBoxGenresForYou { get; }
        void GetOneBoxGenresForYou(Sooid profileid, Base.ResultCallback<DataList<OneBox_GenreForYou>> cb_result);
        bool SupportsOneBoxTopPerformers { get; }
        void GetOneBoxTopPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result);
        bool SupportsOneBoxFeaturedPerformers { get; }
        void GetOneBoxFeaturedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result);

        /// <summary>
        /// The second overload puts preferredLanguages after the callback. The similar-performers
        /// overload below puts languagePreferences before it, so argument order has to be checked
        /// for each overload.
        /// </summary>
        bool SupportsOneBoxRecommendedPerformers { get; }
        void GetOneBoxRecommendedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        void GetOneBoxRecommendedPerformers(Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages);

        /// <summary>
        /// The heyday-albums calls take a PerformerLite. The Localized form adds textsources as a
        /// single string, not as a list of languages.
        /// </summary>
        bool SupportsOneBoxHeydayAlbums { get; }
        void GetOneBoxHeydayAlbums(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_HeydayAlbums> cb_result);

        bool SupportsOneBoxHeydayAlbumsLocalized { get; }
        void GetOneBoxHeydayAlbumsLocalized(PerformerLite performer, Sooid profileid, string textsources, Base.ResultCallback<OneBox_HeydayAlbums> cb_result);

        bool SupportsOneBoxSimilarPerformers { get; }
        void GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        void GetOneBoxSimilarPerformers(PerformerLite performer, Sooid profileid, IList<string> languagePreferences , Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        
        bool SupportsOneBoxSimilarComposers { get; }
        void GetOneBoxSimilarComposers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);

        bool SupportsOneBoxAlbumSimilarPerformers { get; }
        void GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        void GetOneBoxAlbumSimilarPerformers(AlbumLite album, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);

        /// <summary>
        /// The composer calls from here on take the composer as a PerformerLite, the same type the
        /// performer calls use.
        /// </summary>
        bool SupportsOneBoxPerformerNewReleases { get; }
        void GetOneBoxPerformerNewReleases(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);
        bool SupportsOneBoxPerformerRecommendedAlbums { get; }
        void GetOneBoxPerformerRecommendedAlbums(PerformerLite performer, Sooid profileid, Base.ResultCallback<PerformerRecommendedAlbums> cb_result);
        bool SupportsOneBoxComposerTopPerformers { get; }
        void GetOneBoxComposerTopPerformers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxComposerTopConductors { get; }
        void GetOneBoxComposerTopConductors(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxComposerTopEnsembles { get; }
        void GetOneBoxComposerTopEnsembles(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxComposerTopWorks { get; }
        void GetOneBoxComposerTopWorks(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<WorkLite>> cb_result);
        bool SupportsOneBoxComposerTopPerformances { get; }
        void GetOneBoxComposerTopPerformances(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result);
        bool SupportsOneBoxComposerWorksByForm { get; }
        void GetOneBoxComposerWorksByForm(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<OneBox_WorksByForm>> cb_result);


        bool SupportsOneBoxPerformerAlsoFrom { get; }
        void GetOneBoxPerformerAlsoFrom(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_PerformerAlsoFrom> cb_result);
        /// <summary>
        /// As with heyday albums, the Localized also-from call adds a single textsources string to
        /// the plain form.
        /// </summary>
        bool SupportsOneBoxPerformerAlsoFromLocalized { get; }
        void GetOneBoxPerformerAlsoFromLocalized(PerformerLite performer, Sooid profileid, string textsources, Base.ResultCallback<OneBox_PerformerAlsoFrom> cb_result);

        bool SupportsOneBoxPerformerFeaturedCoveredPerformer { get; }
        void GetOneBoxPerformerFeaturedCoveredPerformer(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result);

        bool SupportsOneBoxPerformerFeaturedCollaboration { get; }
        void GetOneBoxPerformerFeaturedCollaboration(PerformerLite performer, Sooid profileid, Base.ResultCallback<OneBox_FeaturedCollaboration> cb_result);
        bool SupportsOneBoxPerformerNotableBandMembers { get; }
        void GetOneBoxPerformerNotableBandMembers(PerformerLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result);
        bool SupportsOneBoxPerformerTopTracks { get; }
        /// <summary>
        /// The V2 flag is declared with GetOneBoxPerformerTopTracksV2, which returns a
        /// PerformerTopTracks object rather than a DataList.
        /// </summary>
        bool SupportsOneBoxPerformerTopTracksV2 { get; }
        void GetOneBoxPerformerTopTracksV2(PerformerLite performer, Sooid profileid, Base.ResultCallback<PerformerTopTracks> cb_result);

        /// <summary>
        /// The album OneBox calls from here key on an AlbumLite plus a profile Sooid. Some return a
        /// dedicated OneBox_ or album type, others a DataList.
        /// </summary>
        bool SupportsOneBoxSimilarAlbums { get; }
        void GetOneBoxSimilarAlbums(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_SimilarAlbums> cb_result);

        bool SupportsOneBoxTimelineAlbums { get; }
        void GetOneBoxTimelineAlbums(AlbumLite album, Sooid profileid, Base.ResultCallback<TimelineAlbums> cb_result);

        bool SupportsOneBoxAlbumMoreFromArtist { get; }
        void GetOneBoxAlbumMoreFromArtist(AlbumLite album, Sooid profileid, Base.ResultCallback<AlbumMoreFromArtist> cb_result);

        bool SupportsOneBoxMoreFromDateRange { get; }
        void GetOneBoxMoreFromDateRange(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_MoreFromDateRange> cb_result);

        bool SupportsOneBoxAlbumNewReleases { get; }
        void GetOneBoxAlbumNewReleases(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);

        bool SupportsOneBoxAlbumMoreFromCollaborators { get; }
        void GetOneBoxAlbumMoreFromCollaborators(AlbumLite album, Sooid profileid, Base.ResultCallback<OneBox_MoreFromCollaborators> cb_result);

        bool SupportsOneBoxMoreFromGenre { get; }
        void GetOneBoxMoreFromGenre(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result);

        bool SupportsOneBoxAlbumNotableContributors { get; }
        void GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        /// <summary>
        /// Like the recommended-performers call, this overload takes its language list after the
        /// callback.
        /// </summary>
        void GetOneBoxAlbumNotableContributors(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result, IList<string> preferredLanguages);

        bool SupportsOneBoxAlbumRecommendedForYou { get; }
        void GetOneBoxAlbumRecommendedForYou(AlbumLite album, Sooid profileid, Base.ResultCallback<DataList<AlbumLite>> cb_result);

        /// <summary>
        /// The work OneBox calls take a WorkLite and a profile Sooid. GetOneBoxWorkMoreForm returns
        /// a single OneBox_WorksByForm, whereas the composer and genre forms return a DataList of
        /// them.
        /// </summary>
        bool SupportsOneBoxWorkTopConductors { get; }
        void GetOneBoxWorkTopConductors(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxWorkTopEnsembles { get; }
        void GetOneBoxWorkTopEnsembles(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxWorkTopPerformers { get; }
        void GetOneBoxWorkTopPerformers(WorkLite performer, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        bool SupportsOneBoxWorkMoreForm { get; }
        void GetOneBoxWorkMoreForm(WorkLite work, Sooid profileid, Base.ResultCallback<OneBox_WorksByForm> cb_result);
        bool SupportsOneBoxWorkTopTracks { get; }
        void GetOneBoxWorkTopTracks(WorkLite work, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result);



        /// <summary>
        /// The genre OneBox calls key on a genre name string. Their recommended-performers overload
        /// with languages puts the list before the callback.
        /// </summary>
        bool SupportsOneBoxGenreTopPerformers { get; }
        void GetOneBoxGenreTopPerformers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result);

        bool SupportsOneBoxGenreTopAlbums { get; }
        void GetOneBoxGenreTopAlbums(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumLite>> cb_result);

        bool SupportsOneBoxGenreTopTracks { get; }
        void GetOneBoxGenreTopTracks(string genre, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result);

        bool SupportsOneBoxGenreTopWorks { get; }
        void GetOneBoxGenreTopWorks(string genre, Sooid profileid, Base.ResultCallback<DataList<WorkLite>> cb_result);

        bool SupportsOneBoxGenreTopComposers { get; }
        void GetOneBoxGenreTopComposers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);

        bool SupportsOneBoxGenreNewReleases { get; }
        void GetOneBoxGenreNewReleases(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);
        bool SupportsOneBoxGenreNewReleasesLocalized { get; }
        void GetOneBoxGenreNewReleasesLocalized(string genre, Sooid profileid, string textsources, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);

        bool SupportsOneBoxGenreRecommendedAlbums { get; }
        void GetOneBoxGenreRecommendedAlbums(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result);

        bool SupportsOneBoxGenreRecommendedPerformers { get; }
        void GetOneBoxGenreRecommendedPerformers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);
        void GetOneBoxGenreRecommendedPerformers(string genre, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result);

        bool SupportsOneBoxGenreWorksByForm { get; }
        void GetOneBoxGenreWorksByForm(string genre, Sooid profileid, Base.ResultCallback<DataList<OneBox_WorksByForm>> cb_result);

        /// <summary>
        /// GetMixes has four overloads: localtime is a DateTime or a string, each with or without a
        /// language list after the callback. GetMix fetches one mix by its Sooid and has the same
        /// optional trailing list.
        /// </summary>
        bool SupportsMixes { get; }
        void GetMixes(Sooid profileid, DateTime localtime, Base.ResultCallback<DataList<Mix>> cb_result);
        void GetMixes(Sooid profileid, DateTime localtime, Base.ResultCallback<DataList<Mix>> cb_result, IList<string> languagePreferences);
        void GetMixes(Sooid profileid, string localtime, Base.ResultCallback<DataList<Mix>> cb_result);
        void GetMixes(Sooid profileid, string localtime, Base.ResultCallback<DataList<Mix>> cb_result, IList<string> languagePreferences);
        void GetMix(Sooid mixid, Base.ResultCallback<Mix> cb_result);
        void GetMix(Sooid mixid, Base.ResultCallback<Mix> cb_result, IList<string> languagePreferences);

        /// <summary>
        /// Daily picks are requested with a DailyPicksParameters object. Each profile's blacklist
        /// can be cleared or counted.
        /// </summary>
        bool SupportsDailyPicks { get; }
        void GetDailyPicks(Sooid profileid, DailyPicksParameters parameters, Base.ResultCallback<DataList<DailyPicksBox>> cb_result);
        void ClearDailyPicksBlacklist(Sooid profileid, Base.ResultCallback cb_result);
        void GetDailyPicksBlacklistCount(Sooid profileid, Base.ResultCallback<int> cb_result);

        bool SupportsZalsabexEditorialPlaylists { get; }
        void GetZalsabexEditorialPlaylists(Sooid profileid, Base.ResultCallback<DataList<Playlist>> cb_result);

        /// <summary>
        /// DismissRecommendations takes a string rectype and an IList&lt;object&gt;, so the
        /// signature puts no constraint on the element type.
        /// </summary>
        void DismissRecommendations(string rectype, IList<object> objs, Base.ResultCallback  cb_result);
        /// <summary>
        /// GetAllTagLites lists tags for a Profile, and GetTag fetches one by TagBase or by Sooid.
        /// CreateTag and EditTag return result objects, while DeleteTag and DeleteTags report only
        /// completion.
        /// </summary>
        void GetAllTagLites(Profile p, Base.ResultCallback<DataList<TagLite>> cb_result);
        void GetTag(Profile p, TagBase tag, Base.ResultCallback<Tag> cb_result);
        void GetTag(Profile p, Sooid tag_id, Base.ResultCallback<Tag> cb_result);
        void CreateTag(CreateTagParameters ps, Base.ResultCallback<CreateTagResult> cb_result);
        void EditTag(TagBase tag, EditTagParameters ps, Base.ResultCallback<EditTagResult> cb_result);
        void DeleteTag(TagBase tag, Base.ResultCallback cb_result);
        void DeleteTags(IList<TagBase> tags, Base.ResultCallback cb_result);

        /// <summary>
        /// PreviewDelete turns media ids into DeletePreview values, the element type Delete takes.
        /// Delete returns a list of DeleteResult.
        /// </summary>
        void PreviewDelete(IEnumerable<long> mediaids, Base.ResultCallback<IList<DeletePreview>> cb_result);
        void Delete(IList<DeletePreview> tracks, Base.ResultCallback<IList<DeleteResult>> cb_result);

        /// <summary>
        /// Edit info comes in single and sequence forms for albums, tracks, works, performances,
        /// performers and genres. The V2 and Multi forms for albums and performers take parameter
        /// objects, and two Supports flags sit beside the V2 forms. One GetTrackEditInfo overload
        /// takes a single AlbumBase and returns an IList.
        /// </summary>
        bool SupportsGetAlbumEditInfoV2 { get; }
        void GetAlbumEditInfo(AlbumBase albumid, Base.ResultCallback<AlbumEditInfo> cb_result);
        void GetAlbumEditInfoV2(AlbumEditInfoParameters p, Base.ResultCallback<AlbumEditInfo> cb_result);
        void GetTrackEditInfo(TrackBase trackid, Base.ResultCallback<TrackEditInfo> cb_result);
        void GetWorkEditInfo(WorkBase workid, Base.ResultCallback<WorkEditInfo> cb_result);
        void GetPerformanceEditInfo(PerformanceBase performanceid, Base.ResultCallback<PerformanceEditInfo> cb_result);
        bool SupportsGetPerformerEditInfoV2 { get; }
        void GetPerformerEditInfo(PerformerBase performerid, Base.ResultCallback<PerformerEditInfo> cb_result);
        void GetPerformerEditInfoV2(PerformerEditInfoParameters p, Base.ResultCallback<PerformerEditInfo> cb_result);
        void GetGenreEditInfo(string genre, Base.ResultCallback<GenreEditInfo> cb_result);
        void GetTrackEditInfo(AlbumBase albumid, Base.ResultCallback<IList<TrackEditInfo>> cb_result);
        void GetAlbumEditInfo(IEnumerable<AlbumBase> albumids, Base.ResultCallback<IList<AlbumEditInfo>> cb_result);
        void GetMultiAlbumEditInfo(AlbumEditInfoParameters p, Base.ResultCallback<IList<AlbumEditInfo>> cb_result);
        void GetTrackEditInfo(IEnumerable<TrackBase> trackids, Base.ResultCallback<IList<TrackEditInfo>> cb_result);
        void GetWorkEditInfo(IEnumerable<WorkBase> workids, Base.ResultCallback<IList<WorkEditInfo>> cb_result);
        void GetPerformanceEditInfo(IEnumerable<PerformanceBase> performanceids, Base.ResultCallback<IList<PerformanceEditInfo>> cb_result);
        void GetPerformerEditInfo(IEnumerable<PerformerBase> performerids, Base.ResultCallback<IList<PerformerEditInfo>> cb_result);
        void GetMultiPerformerEditInfo(PerformerEditInfoParameters p, Base.ResultCallback<IList<PerformerEditInfo>> cb_result);
        void GetGenreEditInfo(IEnumerable<string> genres, Base.ResultCallback<IList<GenreEditInfo>> cb_result);
        /// <summary>
        /// Edit applies one LibraryEdit value and reports only completion.
        /// </summary>
        void Edit(LibraryEdit edit, Base.ResultCallback cb_result);

        /// <summary>
        /// Each mapping kind (genre, performer and work) has three members: a flag, a getter for
        /// its edit info, and an Edit*Mappings call that takes the matching edit type.
        /// </summary>
        bool IsGenreMappingSupported { get; }
        void GetGenreMappingEditInfo(Base.ResultCallback<GenreMappingEditInfo> cb_result);
        void EditGenreMappings(GenreMappingEdit edit, Base.ResultCallback cb_result);

        bool IsPerformerMappingSupported { get; }
        void GetPerformerMappingEditInfo(Base.ResultCallback<PerformerMappingEditInfo> cb_result);
        void EditPerformerMappings(PerformerMappingEdit edit, Base.ResultCallback cb_result);

        bool IsWorkMappingSupported { get; }
        void GetWorkMappingEditInfo(Base.ResultCallback<WorkMappingEditInfo> cb_result);
        void EditWorkMappings(WorkMappingEdit edit, Base.ResultCallback cb_result);

        /// <summary>
        /// Each query call takes a profile Sooid and a criteria object and returns a Query of
        /// items, mostly Lite types. TagQuery returns full Tag items and HistoryQuery returns
        /// HistoryPlay items. Where a GetXQueryInfo call exists, it takes the same criteria type
        /// and returns a separate info object.
        /// </summary>
        void GenreQuery(Sooid profileid, GenreQueryCriteria criteria, Base.ResultCallback<Query<GenreLite>> cb_result);
        void PeriodQuery(Sooid profileid, PeriodQueryCriteria criteria, Base.ResultCallback<Query<PeriodLite>> cb_result);
        void FormQuery(Sooid profileid, FormQueryCriteria criteria, Base.ResultCallback<Query<FormLite>> cb_result);
        void AlbumQuery(Sooid profileid, AlbumQueryCriteria criteria, Base.ResultCallback<Query<AlbumLite>> cb_result);
        void GetAlbumQueryInfo(Sooid profileid, AlbumQueryCriteria criteria, Base.ResultCallback<AlbumQueryInfo> cb_result);
        void PerformerQuery(Sooid profileid, PerformerQueryCriteria criteria, Base.ResultCallback<Query<PerformerLite>> cb_result);
        void GetPerformerQueryInfo(Sooid profileid, PerformerQueryCriteria criteria, Base.ResultCallback<PerformerQueryInfo> cb_result);
        void TrackQuery(Sooid profileid, TrackQueryCriteria criteria, Base.ResultCallback<Query<TrackLite>> cb_result);
        void GetTrackQueryInfo(Sooid profileid, TrackQueryCriteria criteria, Base.ResultCallback<TrackQueryInfo> cb_result);
        void WorkQuery(Sooid profileid, WorkQueryCriteria criteria, Base.ResultCallback<Query<WorkLite>> cb_result);
        void GetWorkQueryInfo(Sooid profileid, WorkQueryCriteria criteria, Base.ResultCallback<WorkQueryInfo> cb_result);
        void HistoryQuery(Sooid profileid, HistoryQueryCriteria criteria, Base.ResultCallback<Query<HistoryPlay>> cb_result);
        void GetHistoryQueryInfo(Sooid profileid, HistoryQueryCriteria criteria, Base.ResultCallback<HistoryQueryInfo> cb_result);
        void CountryQuery(Sooid profileid, CountryQueryCriteria criteria,Base.ResultCallback<Query<CountryLite>> cb_result);
        void PlaceQuery(Sooid profileid, PlaceQueryCriteria criteria, Base.ResultCallback<Query<PlaceLite>> cb_result);
        void LabelQuery(Sooid profileid, LabelQueryCriteria criteria, Base.ResultCallback<Query<LabelLite>> cb_result);
        void CreditRoleQuery(Sooid profileid, CreditRoleQueryCriteria criteria, Base.ResultCallback<Query<CreditRoleLite>> cb_result);
        void TagQuery(Sooid profileid, TagQueryCriteria criteria, Base.ResultCallback<Query<Tag>> cb_result);

        /// <summary>
        /// Each virtual query takes the same criteria as its plain counterpart, plus
        /// VirtualQueryParameters, and returns its own Virtual*Query type. Among the virtual
        /// queries, only the history one has its own Supports flag.
        /// </summary>
        void VirtualAlbumQuery(Sooid profileid, AlbumQueryCriteria criteria, VirtualQueryParameters queryparams,
            Base.ResultCallback<VirtualAlbumLiteQuery> cb_result);
        void VirtualWorkQuery(Sooid profileid, WorkQueryCriteria criteria, VirtualQueryParameters queryparams,
            Base.ResultCallback<VirtualWorkLiteQuery> cb_result);
        void VirtualPerformerQuery(Sooid profileid, PerformerQueryCriteria criteria,
            VirtualQueryParameters queryparams, Base.ResultCallback<VirtualPerformerLiteQuery> cb_result);
        void VirtualTrackQuery(Sooid profileid, TrackQueryCriteria criteria, VirtualQueryParameters queryparams,
            Base.ResultCallback<VirtualTrackLiteQuery> cb_result);

        bool SupportsVirtualHistoryQuery { get; }
        void VirtualHistoryQuery(Sooid profileid, HistoryQueryCriteria criteria, VirtualQueryParameters queryparams,
            Base.ResultCallback<VirtualHistoryPlayQuery> cb_result);

        /// <summary>
        /// Folder item queries need a Folder as well as the criteria.
        /// </summary>
        void FolderItemQuery(Sooid profileid, Folder folder, FolderItemQueryCriteria criteria, Base.ResultCallback<Query<FolderItem>> cb_result);

        void VirtualFolderItemQuery(Sooid profileid, Folder folder, FolderItemQueryCriteria criteria, VirtualQueryParameters queryparams, Base.ResultCallback<VirtualFolderItemQuery> cb_result);

        /// <summary>
        /// Each Serialize call returns its criteria as a byte array through the callback. The
        /// matching Deserialize call takes a byte array and returns that same criteria type.
        /// TagItemQueryCriteria and PlaylistItemQueryCriteria appear only in these pairs.
        /// </summary>
        void SerializeTagQuery(TagQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializeTagQuery(byte[] bytes, Base.ResultCallback<TagQueryCriteria> cb_result);
        void SerializeTagItemQuery(TagItemQueryCriteria criteria, Base.ResultCallback <byte[]> cb_result);
        void DeserializeTagItemQuery(byte[] bytes, Base.ResultCallback<TagItemQueryCriteria> cb_result);
        void SerializePlaylistItemQuery(PlaylistItemQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializePlaylistItemQuery(byte[] bytes, Base.ResultCallback<PlaylistItemQueryCriteria> cb_result);
        void SerializeAlbumQuery(AlbumQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializeAlbumQuery(byte[] bytes, Base.ResultCallback<AlbumQueryCriteria> cb_result);
        void SerializeTrackQuery(TrackQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializeTrackQuery(byte[] bytes, Base.ResultCallback<TrackQueryCriteria> cb_result);
        void SerializePerformerQuery(PerformerQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializePerformerQuery(byte[] bytes, Base.ResultCallback<PerformerQueryCriteria> cb_result);
        void SerializeWorkQuery(WorkQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializeWorkQuery(byte[] bytes, Base.ResultCallback<WorkQueryCriteria> cb_result);
        void SerializeHistoryQuery(HistoryQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result);
        void DeserializeHistoryQuery(byte[] bytes, Base.ResultCallback<HistoryQueryCriteria> cb_result);
        void SerializeFolderItemQuery(FolderItemQueryCriteria criteria , Base.ResultCallback<byte[]> cb_result);
        void DeserializeFolderItemQuery(byte[] bytes , Base.ResultCallback<FolderItemQueryCriteria> cb_result);

        /// <summary>
        /// Each Browse call takes a Profile and a Lite entity and returns a browser object for that
        /// relationship. All but BrowsePerformerShows also take a spec.
        /// </summary>
        void BrowsePerformerAlbums(Profile profile, PerformerLite performer, AlbumBrowserSpec spec,Base.ResultCallback<PerformerAlbumsBrowser> cb_result);
        void BrowseWorkAlbums(Profile profile, WorkLite work, AlbumBrowserSpec spec, Base.ResultCallback<WorkAlbumsBrowser> cb_result);
        void BrowsePerformerWorks(Profile profile, PerformerLite performer, WorkBrowserSpec spec, Base.ResultCallback<PerformerWorksBrowser> cb_result);
        void BrowseWorkTracks(Profile profile, WorkLite work, TrackBrowserSpec spec, Base.ResultCallback<WorkTracksBrowser> cb_result);
        void BrowsePerformerTracks(Profile profile, PerformerLite performer, TrackBrowserSpec spec, Base.ResultCallback<PerformerTracksBrowser> cb_result);
        void BrowsePerformerShows(Profile profile, PerformerLite performer, Base.ResultCallback<PerformerShowsBrowser> cb_result);
    }
}
