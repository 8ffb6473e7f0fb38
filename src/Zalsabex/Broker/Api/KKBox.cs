using
    Zalsabex.Broker.Remoting; using
    Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// These are interfaces to services in this broker. The KKBox::Disable and KKBox::Enable
    /// can be used to disable or enable use of the service.
    /// </summary>
    [ByRef]
    public interface KKBox
    {
        /// <summary>
        /// even when enabled this service may not be usable because of login state.
        /// </summary>
        void SetDisabled(bool disabled, Base.ResultCallback cb_result);

        /***
            This supports oauth login to KKBox after first opening a connection to:
            https://account.kkbox.com/auth/oauth/authorize?client_id=<client_id>&response_type=code&scope=email+musicoverhttp

            then doing something like:
            POST: https://account.kkbox.com/auth/oauth/token
            client_id <client_id>
            client_secret <client_secret>
            grant_type authorization_code
         */
        void StartOauth(string user_language, Base.ResultCallback<OauthTransactionFinisher> cb_result);
        /// <summary>
        /// Retries the last OAuth attempt without starting over.
        /// </summary>
        void RetryOauth(Base.ResultCallback cb_result);

        /// <summary>
        /// polling for the result oauth transaction. Will call cb_result when it completes. Subsequent
        /// calls will silently do nothing
        /// </summary>
        void PollOauth();

        /// <summary>
        /// Forgets the stored login; LoginStatus then shows logged out.
        /// </summary>
        void ClearLogin();
        // these are for the cron jobs to do library and playlist sync.
        void SyncLibrary();
        /// <summary>
        /// Background sync, like SyncLibrary; no callback, so progress shows only through Changed.
        /// </summary>
        void SyncPlaylists();

        /// <summary>
        /// When false, ignore AvailableDesiredStreamFormat and the setter.
        /// </summary>
        bool                            SupportsDesiredStreamFormat                         { get; }
        DataList<KKBoxStreamFormat>     AvailableDesiredStreamFormat                        { get; }
        /// <summary>
        /// One of AvailableDesiredStreamFormat; NONE, at zero, is the default.
        /// </summary>
        KKBoxStreamFormat               DesiredStreamFormat                                 { get; }

        /// <summary>
        /// Choose from AvailableDesiredStreamFormat and read the result in cb_result.
        /// </summary>
        void SetDesiredStreamFormat(KKBoxStreamFormat target, Base.ResultCallback cb_result);

        LoginStatus LoginStatus {  get; }
        /// <summary>
        /// Meaningful only while LoginStatus shows a logged-in state.
        /// </summary>
        string Username {  get; }

        /// <summary>
        /// Raised on login, format or enabled-state changes.
        /// </summary>
        event Action<KKBox> Changed;

        /// <summary>
        /// This now uses the default partner codes to fetch a user token and calls more internal
        /// methods.
        /// </summary>
        void GetFavoriteTracks(int offset, int count, Base.ResultCallback<PartialList<TrackLite>> cb_result);
        /// <summary>
        /// Paged by offset and count, as with the other list calls.
        /// </summary>
        void GetFavoriteAlbums(int offset, int count, Base.ResultCallback<PartialList<AlbumLite>> cb_result);
        /// <summary>
        /// Returns the whole list at once, not paged.
        /// </summary>
        void GetPlaylistTrackLites(Sooid playlistid, Base.ResultCallback<System.Collections.Generic.IList<TrackLite>> cb_result);
        /// <summary>
        /// All playlist lists below share the offset and count paging scheme.
        /// </summary>
        void GetCollectedPlaylists(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Curated lists from the service, each returned as a Playlist page.
        /// </summary>
        void GetNewHitsPlaylists(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Featured playlists, paged by offset and count.
        /// </summary>
        void GetFeaturedPlaylists(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Session playlists, paged by offset and count.
        /// </summary>
        void GetSessionPlaylists(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Recommendation seeds, returned as Playlist entries.
        /// </summary>
        void GetRecommendedSeeds(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Genres come back as Playlist entries, not Genre objects.
        /// </summary>
        void GetGenres(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Moods come back as Playlist entries.
        /// </summary>
        void GetMoods(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);
        /// <summary>
        /// Radio categories come back as Playlist entries.
        /// </summary>
        void GetRadioCategories(int offset, int count, Base.ResultCallback<PartialList<Playlist>> cb_result);

    }

    /// <summary>
    /// List of sample rates currently supported by kostream. Only in order to support front end
    ///  selecting amonth these.
    /// </summary>
    public enum KKBoxStreamFormat
    {
        /// <summary>
        /// Higher values mean higher quality: 3 for 24-bit FLAC down to 0 for none.
        /// </summary>
        FLAC_24_PLAIN = 3,
        FLAC_16_PLAIN = 2,
        AAC_320_PLAIN = 1,
        /// <summary>
        /// Zero, NONE, is the default.
        /// </summary>
        NONE = 0,
    }
}
