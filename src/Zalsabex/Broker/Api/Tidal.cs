/*
 * Exposes the Tidal service: turn it off, log in with OAuth, read login status and username, sync
 * library and playlists, pick a stream format and browse the catalog. Most list getters take
 * offset and count and return one PartialList page through a ResultCallback, while id-based
 * getters return one full object. Capability flags such as SupportsDesiredStreamFormat,
 * SupportsGetWorkLites, SupportsMasters and SupportsGenreBrowsing are declared beside the calls
 * they relate to. Changed fires with the Tidal instance, so listeners reread LoginStatus, Username
 * and the other properties from it.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Tidal
    {
        void SetDisabled(bool disabled, ResultCallback cb_result);
        /// <summary>
        /// Takes the user's language and yields an OauthTransactionFinisher through the callback;
        /// PollOauth has no callback or return value, so a caller watches LoginStatus and the
        /// Changed event instead.
        /// </summary>
        void StartOauth(string user_language, ResultCallback<OauthTransactionFinisher> cb_result);
        void RetryOauth(ResultCallback cb_result);
        void PollOauth();
        void ClearLogin();
        LoginStatus LoginStatus { get; }
        string Username { get; }
        /// <summary>
        /// FavoritesLimitBump is a plain int; FavoritesLimitItemType below says whether it concerns
        /// albums or tracks.
        /// </summary>
        int FavoritesLimitBump { get; }
        TidalFavoriteItemType FavoritesLimitItemType { get; }
        event Action<Tidal> Changed;
        void SyncLibrary();
        void SyncPlaylists();
        void ClearUserFeedCache();
        bool SupportsDesiredStreamFormat { get; }
        /// <summary>
        /// Lists the TidalStreamFormat values offered; SetDesiredStreamFormat takes one of these
        /// and reports its outcome through cb_result.
        /// </summary>
        DataList<TidalStreamFormat> AvailableDesiredStreamFormat { get; }
        TidalStreamFormat DesiredStreamFormat { get; }
        void SetDesiredStreamFormat(TidalStreamFormat target, ResultCallback cb_result);
        /// <summary>
        /// Performer, album and work ids are longs here, unlike GetPlaylistTrackLites, which takes
        /// a Sooid.
        /// </summary>
        void GetPerformer(long performerid, ResultCallback<Performer> cb_result);
        void GetAlbum(long albumid, ResultCallback<Album> cb_result);
        void GetWork(long workid, ResultCallback<Work> cb_result);

        //WorkLite bulk fetch
        bool SupportsGetWorkLites { get; }
        /// <summary>
        /// Takes many work ids at once and returns an unpaged IList of WorkLite objects.
        /// </summary>
        void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result);

        /// <summary>
        /// Each paged getter from here takes offset and count; for example offset 40 and count 20
        /// asks for the twenty items starting at position 40.
        /// </summary>
        void GetPromotions(int offset, int count, ResultCallback<PartialList<TidalPromotion>> cb_result);
        void GetNewPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetRecommendedPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetExclusivePlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetMastersPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetPopularPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetEssentialPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetNewAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetRecommendedAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetTopAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetNewTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);
        void GetRecommendedTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);
        void GetTopTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);
        void GetHiResHeadphoneClassicsPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetRecentlyUpdatedPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetForgottenFavoritePlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetRisingAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetRisingTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);

        void GetFavoriteAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetFavoriteArtists(int offset, int count, ResultCallback<PartialList<PerformerLite>> cb_result);
        void GetFavoriteTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);
        /// <summary>
        /// Unlike the paged getters, this returns the whole track list of one playlist as an IList.
        /// </summary>
        void GetPlaylistTrackLites(Sooid playlistid, ResultCallback<IList<TrackLite>> cb_result);

        bool SupportsMasters { get; }

        /// <summary>
        /// Paged like the others; SupportsMasters above is its related capability flag.
        /// </summary>
        void GetMastersAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);

        // flat list browsers
        bool SupportsGenreBrowsing { get; }
        /// <summary>
        /// GetGenres and GetMoods return unpaged lists; their TidalGenre and TidalMood values are
        /// what the paged genre and mood getters take.
        /// </summary>
        void GetGenrePlaylists(TidalGenre genre, int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetGenres(ResultCallback<IList<TidalGenre>> cb_result);
        void GetGenreAlbums(TidalGenre genre, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
        void GetGenreTracks(TidalGenre genre, int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);
        void GetMoods(ResultCallback<IList<TidalMood>> cb_result);
        void GetMoodPlaylists(TidalMood mood, int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);

        void GetDailyMixes(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);
        void GetHistoryMixes(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);

        /// <summary>
        /// Returns an unpaged IList of main albums for a long performer id.
        /// </summary>
        void GetPerformerMainAlbumLites(long performerid, ResultCallback<IList<AlbumLite>> cb_result);

        /// <summary>
        /// Read-only flag; no setter for it is declared here.
        /// </summary>
        bool TidalMaxEnabled { get; }
    }
}
