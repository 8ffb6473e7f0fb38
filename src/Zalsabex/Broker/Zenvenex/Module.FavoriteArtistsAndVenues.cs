/*
 * Answers the Zenvenex module's favorite-artist and release queries. Each public method hands an
 * async job to Post, awaits a helper that wraps the matching _zenvenex_proxy call together with a
 * text label, and then posts the callback through the context the job was given. Artist lists go
 * through _HandleZenvenexArtistRequest, and release lists go through
 * _HandleZenvenexReleaseRequest<Release>.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Zenvenex;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Zenvenex
{
  public partial class Module : SharedRequestProcessor<Module, MediaThread>
    , Broker.Api.Zenvenex , IZenvenexTokenRefreshHelper
  {
    public void GetFavoriteArtists( int offset, int count
      , ResultCallback<Broker.Api.PartialList<ZenvenexArtist>> cb_result )
    {
      Post( async clientcx =>
      {
        // The proxy call is passed as a lambda, so it runs only when the helper invokes it, and
        // the label names this kind of request.
        var result = await _HandleZenvenexArtistRequest(
          () => _zenvenex_proxy.GetFavoriteArtists( offset, count )
          , "favorite artists" );

        // The callback is posted through clientcx rather than called directly from the async
        // continuation.
        clientcx.Post( () => cb_result( result ) );
      }
      );
    }


    public void GetReleasesByVenues( IList<int> venueIds,  int offset, int count
      , ResultCallback<Broker.Api.PartialList<AlbumLite>> cb_result )
    {
      Post( async clientcx =>
      {
        // venueIds, offset and count are captured as they are and passed unchanged to the proxy.
        var result = await _HandleZenvenexReleaseRequest<Release>(
          () => _zenvenex_proxy.GetReleasesByVenues( venueIds, offset, count )
          , "releases by venues" );

        clientcx.Post( () => cb_result( result ) );
      }
      );
    }

    public void GetFavoriteArtistRecentReleases( int offset, int count
      , ResultCallback<Broker.Api.PartialList<AlbumLite>> cb_result )
    {
      Post( async clientcx =>
      {
        var result = await _HandleZenvenexReleaseRequest<Release>(
          () => _zenvenex_proxy.GetFavoriteArtistRecentReleases( offset, count )
          , "favorite artist recent releases" );

        clientcx.Post( () => cb_result( result ) );
      }
      );
    }

    #region Enums

    enum _LoginStatus
    {
      Disabled,
      NoAccountConfigured,
      AttemptingLogin,
      LoginSucceeded,
      StartupWithCredentials,

      UnknownError,
      ZenvenexError,

      InvalidSubscription,
      Suspended,
      AttemptExpired,
      HasValidSubscriptionNeedToken,
    }

    #endregion
  }

}
