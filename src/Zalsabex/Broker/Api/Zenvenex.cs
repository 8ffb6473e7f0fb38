/*
 * Service client surface for paged release and artist lookups, search, sign-in through an OAuth
 * flow, subscription state and stream format choice. Most lookups take an offset and a count and
 * deliver a PartialList through a callback. Search is the only call here that returns a Task and
 * takes a CancellationToken, so it can be awaited and cancelled. StartOauth hands back an
 * OauthTransactionFinisher whose Done event carries a string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Zenvenex
	{
		// Accessors
		void GetFeaturedReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetRecentlyPlayedReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetRecentReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetPopularReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetRecommendedArtists(int offset, int count, ResultCallback<PartialList<ZenvenexArtist>> cb_result);
		void GetRecommendedReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetArtistRecentReleases(PerformerLite performer, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetArtistReleases(PerformerLite performer, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		/// <summary>
		/// Returns year strings with no paging; GetArtistShowsByYear takes its year as a string
		/// too, matching this list's element type.
		/// </summary>
		void GetArtistPerformanceYears(PerformerLite performer, ResultCallback<IList<string>> cb_result);
		void GetArtistShowsByYear(PerformerLite performer, string year, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetPopularArtistReleases(PerformerLite performer, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetFavoriteReleases(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetSongReleases(string songTitle, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void GetReleasesByVenues(IList<int> venueIds, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		Task<ZenvenexSearchResult> Search(string query, CancellationToken cancellationToken);
		void GetAllPerformanceYears(ResultCallback<IList<ZenvenexDecade>> cb_result);
		/// <summary>
		/// Takes the year as an int and has no offset or count, unlike GetArtistShowsByYear.
		/// </summary>
		void GetArtistsByYear(int year, ResultCallback<PartialList<ZenvenexArtist>> cb_result);
		void GetFavoriteArtists(int offset, int count, ResultCallback<PartialList<ZenvenexArtist>> cb_result);
		void GetFeaturedArtists(int offset, int count, ResultCallback<PartialList<ZenvenexArtist>> cb_result);
		void GetAllArtists(int offset, int count, ResultCallback<PartialList<ZenvenexArtist>> cb_result);
		void GetSimilarReleases(AlbumLite album, int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);
		void StartOauth(string lang, ResultCallback<OauthTransactionFinisher> cb_result);
		/// <summary>
		/// Takes no callback and returns nothing, so its effect is seen through state such as
		/// LoginStatus and the Changed event.
		/// </summary>
		void PollOauth();
		void RetryOauth(ResultCallback cb_result);
		/// <summary>
		/// Also returns nothing and takes no callback.
		/// </summary>
		void ClearLogin();
		void SetDisabled(bool disabled, ResultCallback cb_result);
		LoginStatus LoginStatus
		{
			get;
		}
		string Username
		{
			get;
		}
		string UserId
		{
			get;
		}
		bool IsStreamingCapable
		{
			get;
		}
		string SubscriptionType
		{
			get;
		}
		/// <summary>
		/// HasValidSubscription and IsStreamingCapable are separate flags kept beside
		/// SubscriptionType.
		/// </summary>
		bool HasValidSubscription
		{
			get;
		}
		bool SupportsDesiredStreamFormat
		{
			get;
		}
		/// <summary>
		/// SupportsDesiredStreamFormat, this list and SetDesiredStreamFormat together make up the
		/// stream format setting.
		/// </summary>
		DataList<ZenvenexStreamFormat> AvailableDesiredStreamFormat
		{
			get;
		}
		ZenvenexStreamFormat DesiredStreamFormat
		{
			get;
		}
		void SetDesiredStreamFormat(ZenvenexStreamFormat target, ResultCallback cb_result);
		// Events
		event Action<Zenvenex> Changed;
	}
	#endregion
}
