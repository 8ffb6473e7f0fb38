/*
 * Fetches an artist's releases for a performer. Each public method posts work that resolves the
 * performer's external artist IDs and stops early, with the lookup's own status or with NotFound
 * when no IDs come back. It then calls `_zenvenex_proxy` through `_HandleZenvenexReleaseRequest`
 * and posts the outcome to the caller's callback. The two `async_request_artist_releases`
 * overloads differ only in callback type: the `IList` one gathers releases in batches of 100, and
 * the `PartialList` one returns a single page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Concurrency;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Eldelin;
using Zalsabex.Zenvenex;

namespace Zalsabex.Broker.Zenvenex
{
	public partial class Module : SharedRequestProcessor<Module, MediaThread>,
		Api.Zenvenex,
		IZenvenexTokenRefreshHelper
	{
		/// <summary>
		/// Recent releases are requested across all of the performer's resolved artist IDs at once.
		/// </summary>
		public void
		async_request_artist_recent_releases(
			PerformerLite performer,
			ResultCallback<Api.PartialList<AlbumLite>> cb_result,
			int count,
			int offset ) {
			// The lookup and fetch run on the module thread, and the callback is always posted
			// back to the caller's context.
			Post( async clientcx => {
				var artistIdsResult = await GetZenvenexArtistIdsAsync( TinySooid.Get( performer.PerformerId ) );
				// A failed ID lookup passes its own status and error text through unchanged, so
				// the caller sees why it failed.
				if ( !artistIdsResult.IsSuccess ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( artistIdsResult.Status, artistIdsResult.ErrorText ) ) );
					return;
				}

				// A null list and an empty list are both reported as NotFound, so the proxy is
				// never called without IDs.
				if ( artistIdsResult.Value == null || artistIdsResult.Value.Count == 0 ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( Status.NotFound, "No Zenvenex artist IDs found for this performer" ) ) );
					return;
				}

				// The proxy takes offset before count, the reverse of this method's parameter
				// order.
				var result = await _HandleZenvenexReleaseRequest<Zalsabex.Zenvenex.Release>(
					() => _zenvenex_proxy.GetArtistRecentReleases( artistIdsResult.Value, offset, count ),
					"artist recent releases" );

				clientcx.Post( () => cb_result( result ) );
			} );
		}

		/// <summary>
		/// This overload returns one flat list instead of a page, built by requesting fixed batches
		/// of 100.
		/// </summary>
		public void
		async_request_artist_releases(
			PerformerLite performer,
			ResultCallback<IList<AlbumLite>> cb_result,
			int count,
			int offset ) {
			Post( async clientcx => {
				var artistIdsResult = await GetZenvenexArtistIdsAsync( TinySooid.Get( performer.PerformerId ) );
				if ( !artistIdsResult.IsSuccess ) {
					clientcx.Post( () => cb_result( new Result<IList<AlbumLite>>( artistIdsResult.Status, artistIdsResult.ErrorText ) ) );
					return;
				}

				if ( artistIdsResult.Value == null || artistIdsResult.Value.Count == 0 ) {
					clientcx.Post( () => cb_result( new Result<IList<AlbumLite>>( Status.NotFound, "No Zenvenex artist IDs found for this performer" ) ) );
					return;
				}

				// Get ALL items at once without pagination limits
				try {
					var allReleases = new List<AlbumLite>();
					var offset = 0;
			
					// With a TotalCount of 250, batches start at 0, 100 and 200; at 200 the check
					// 300 < 250 fails and the loop stops after three requests.
					while (true) {
						var batchResult = await _HandleZenvenexReleaseRequest<Zalsabex.Zenvenex.Release>(
							() => _zenvenex_proxy.GetArtistReleases( artistIdsResult.Value, offset, 100 ),
							"artist releases batch");
						
						// If any batch fails, the releases already collected are dropped and only
						// that batch's failure is reported.
						if (!batchResult.IsSuccess) {
							clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(batchResult.Status, batchResult.ErrorText)));
							return;
						}

						var paginatedResult = batchResult.Value;
						if (paginatedResult?.Items != null) {
							allReleases.AddRange(paginatedResult.Items);
						}
				
						// A missing result or TotalCount counts as 0, so the loop ends after the
						// first batch instead of repeating.
						if (offset + 100 < (paginatedResult?.TotalCount ?? 0)) {
							offset += 100;
						} else {
							break;
						}
					}
			
					clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(allReleases)));
				} catch (Exception ex) {
					clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(Status.UnexpectedError, ex.Message)));
				}
			} );
		}

		public void
		async_request_artist_recent_popular_releases( PerformerLite performer,
												 ResultCallback<Api.PartialList<AlbumLite>> cb_result,
												 int count,
												 int offset )
		{
			Post( async clientcx => {
				var artistIdsResult = await GetZenvenexArtistIdsAsync( TinySooid.Get( performer.PerformerId ) );
				if ( !artistIdsResult.IsSuccess ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( artistIdsResult.Status, artistIdsResult.ErrorText ) ) );
					return;
				}

				if ( artistIdsResult.Value == null || artistIdsResult.Value.Count == 0 ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( Status.NotFound, "No Zenvenex artist IDs found for this performer" ) ) );
					return;
				}

				// Artist IDs are held as strings here. The popular query uses only the first one,
				// converted with `int.Parse`, so any other IDs for the performer are not
				// consulted.
				var result = await _HandleZenvenexReleaseRequest<Zalsabex.Zenvenex.PopularRelease>(
					() => _zenvenex_proxy.GetPopularArtistReleases( int.Parse( artistIdsResult.Value.First() ), offset, count ),
					"artist popular releases" );

				clientcx.Post( () => cb_result( result ) );
			} );
		}

		/// <summary>
		/// This overload returns a single page at the caller's offset and count. The overload
		/// taking an `IList` callback gathers every batch instead.
		/// </summary>
		public void
		async_request_artist_releases(
			PerformerLite performer,
			ResultCallback<Api.PartialList<AlbumLite>> cb_result,
			int count,
			int offset ) {
			Post( async clientcx => {
				var artistIdsResult = await GetZenvenexArtistIdsAsync( TinySooid.Get( performer.PerformerId ) );
				if ( !artistIdsResult.IsSuccess ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( artistIdsResult.Status, artistIdsResult.ErrorText ) ) );
					return;
				}

				if ( artistIdsResult.Value == null || artistIdsResult.Value.Count == 0 ) {
					clientcx.Post( () => cb_result( new Result<Api.PartialList<AlbumLite>>( Status.NotFound, "No Zenvenex artist IDs found for this performer" ) ) );
					return;
				}

				var result = await _HandleZenvenexReleaseRequest<Zalsabex.Zenvenex.Release>(
					() => _zenvenex_proxy.GetArtistReleases( artistIdsResult.Value, offset, count ),
					"artist releases" );

				clientcx.Post( () => cb_result( result ) );
			} );
		}

	}
}
