/*
 * Declares a shared broker object for an account that can be logged in through OAuth, with a
 * chosen stream format and paged track, album and playlist queries. Every method returns void, so
 * results arrive only through callbacks or are absent. Changed passes the instance to its
 * handlers.
 */
using System;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Api
{
    public interface KKBox : Eldelin.Broker.SharedObject
    {
        /// <summary>
        /// Handlers receive the sender, so one handler can serve several instances.
        /// </summary>
        event Action<KKBox> Changed;

        bool SupportsDesiredStreamFormat
        {
            get;
        }

        /// <summary>
        /// The current choice is read separately, from DesiredStreamFormat.
        /// </summary>
        DataList<KKBoxStreamFormat> AvailableDesiredStreamFormat
        {
            get;
        }

        KKBoxStreamFormat DesiredStreamFormat
        {
            get;
        }

        LoginStatus LoginStatus
        {
            get;
        }

        string Username
        {
            get;
        }

        void SetDisabled(bool disabled, Base.ResultCallback cb_result);

        /// <summary>
        /// The OauthTransactionFinisher needed to complete the login comes through the callback,
        /// not as a return value.
        /// </summary>
        void StartOauth(string user_language, Base.ResultCallback<OauthTransactionFinisher> cb_result);

        void RetryOauth(Base.ResultCallback cb_result);

        /// <summary>
        /// These four methods take no callback, so they report nothing back to the caller directly.
        /// </summary>
        void PollOauth();

        void ClearLogin();

        void SyncLibrary();

        void SyncPlaylists();

        void SetDesiredStreamFormat(KKBoxStreamFormat target, Base.ResultCallback cb_result);

        /// <summary>
        /// Each query pages with offset and count, and delivers one PartialList per call.
        /// </summary>
        void GetFavoriteTracks(int offset, int count, Base.ResultCallback<PartialList<TrackLite>> cb_result);

        void GetFavoriteAlbums(int offset, int count, Base.ResultCallback<PartialList<AlbumLite>> cb_result);

        void GetCollectedPlaylists(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetNewHitsPlaylists(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetFeaturedPlaylists(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetSessionPlaylists(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetRecommendedSeeds(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        /// <summary>
        /// Genres, moods and radio categories also come back as pages of Playlist.
        /// </summary>
        void GetGenres(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetMoods(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

        void GetRadioCategories(int offset, int count,
            Base.ResultCallback<PartialList<Playlist>> cb_result);

    }
}
