/*
 * Wraps a metadata HTTP service with typed calls for a user's favorite tracks, albums and artists
 * and for featured album lists. Each method builds a relative query string and hands it, with the
 * collection name and cancellation token, to the inherited Get, which returns a Result of the
 * container type.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.QobuzService
{
	public class Proxy : Zalsabex.ServiceProxies.MetadataService2.BaseProxy
	{
		/// <summary>
		/// The static fields are passed as lambdas, so the base reads their current values whenever
		/// it invokes them, not a copy taken at construction.
		/// </summary>
		public Proxy( string baseurl=null) : base( "https://qobuz.metadata.example/", 1, "qobuzservice", ()=>OverrideBaseUrl, ()=>Environment, baseurl, null, ()=>DefaultUrlParam ) {}
		public async Task<Result<TracksContainer>> FavoriteTracks(string userId, string userAuthToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken))
		{
			// Offset and count go in as plain integers, while userId and userAuthToken are
			// escaped; for example, offset 50 and count 50 request the second page of 50.
			return await base.Get<TracksContainer>("favorite/getUserFavorites/tracks?offset=" + offset + "&count=" + count + "&userId=" + Uri.EscapeDataString(userId) + "&userAuthToken=" + Uri.EscapeDataString(userAuthToken), collection, ctok);
		}

		public async Task<Result<AlbumsContainer>> FavoriteAlbums(string userId, string userAuthToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken))
		{
			return await base.Get<AlbumsContainer>("favorite/getUserFavorites/albums?offset=" + offset + "&count=" + count + "&userId=" + Uri.EscapeDataString(userId) + "&userAuthToken=" + Uri.EscapeDataString(userAuthToken), collection, ctok);
		}

		public async Task<Result<PerformersContainer>> FavoriteArtists(string userId, string userAuthToken, string collection, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken))
		{
			return await base.Get<PerformersContainer>("favorite/getUserFavorites/artists?offset=" + offset + "&count=" + count + "&userId=" + Uri.EscapeDataString(userId) + "&userAuthToken=" + Uri.EscapeDataString(userAuthToken), collection, ctok);
		}

		public async Task<Result<AlbumsContainer>> FeaturedAlbums(string userAuthToken, FeaturedAlbumsType featuredAlbumsType, string collection, string supplierId = null, IList<string> filterGenreIds = null, int offset = 0, int count = 50, CancellationToken ctok = default(CancellationToken))
		{
			// ToString gives the enum member's name, so NewReleases becomes
			// featuredAlbumsType=NewReleases.
			string url = "featured/albums?offset=" + offset + "&count=" + count + "&userAuthToken=" + Uri.EscapeDataString(userAuthToken) + "&featuredAlbumsType=" + featuredAlbumsType.ToString();

			// A null supplierId leaves the parameter out entirely; otherwise it is appended as
			// given, without escaping.
			if (supplierId != null)
				url = url + "&supplierId=" + supplierId;

			if (filterGenreIds != null)
			{
				// A list of "12" and "34" joins to "12,34"; an empty list still sends
				// filterGenreIds with an empty value.
				string filterGenreIdsParam = string.Join(",", filterGenreIds);
				url = url + "&filterGenreIds=" + filterGenreIdsParam;
			}

			return await base.Get<AlbumsContainer>(url, collection, ctok);
		}
		/// <summary>
		/// These statics are shared by every Proxy instance.
		/// </summary>
		public static string DefaultUrlParam;
		public static string OverrideBaseUrl;
		public static string Environment;
	}

	/// <summary>
	/// Member names are sent verbatim in the query, so renaming one changes the request.
	/// </summary>
	public enum FeaturedAlbumsType
	{
		MostStreamed,
		BestSellers,
		NewReleases,
		PressAwards,
		EditorPicks,
		MostFeatured,
		NewReleasesFull,
		RecentReleases,
		IdealDiscography,
		Qobuzissims,
	}
}
