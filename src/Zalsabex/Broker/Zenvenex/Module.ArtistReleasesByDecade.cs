using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using ZalsabexApi = Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Zenvenex
{
  public partial class Module :
    SharedRequestProcessor<Module,MediaThread>,
    Api.Zenvenex,
    Zalsabex.Zenvenex.IZenvenexTokenRefreshHelper
  {

    /// <summary>
    /// The error a Zenvenex lookup reports at once, before any request: NotLoggedIn while no
    /// account is signed in, otherwise none (null).
    /// </summary>
    Result<T> _resultFromError<T>(ResultCallback<T> cb_result)
    {
      return IsLoggedIn ? null : new Result<T>(Status.NotLoggedIn);
    }

    /// <summary>
    /// Returns popular releases (shows) for a specific artist.
    /// </summary>
    public async void GetPopularReleasesByArtist(
      PerformerLite performer,
      ResultCallback<PartialList<Api.AlbumLite>> cb_result,
      int offset,
      int count)
    {
      // A pending error on the callback is reported at once and synchronously, before any lookup,
      // rather than posted to the performer's context.
      if (_resultFromError(cb_result) is { } andEmpty) {
        cb_result(andEmpty);
        return;
      }

      // The callback is posted back to the caller's thread, taken before the first await.
      var clientcx = CallingThread.Current;

      // Get the Zenvenex artist ID for this performer
      var artistIdsResult = await GetZenvenexArtistIdsAsync(TinySooid.Get(performer.PerformerId));
      if (!artistIdsResult.IsSuccess) {
        clientcx.Post(() => cb_result(new Result<PartialList<AlbumLite>>(artistIdsResult.Status, artistIdsResult.ErrorText)));
        return;
      }

      // A successful lookup can still yield a null or empty ID list; both are reported as NotFound
      // rather than treated as success.
      if (artistIdsResult.Value == null || artistIdsResult.Value.Count == 0) {
        clientcx.Post(() => cb_result(new Result<PartialList<AlbumLite>>(Status.NotFound, "No Zenvenex artist IDs found for this performer")));
        return;
      }

      // Fetch popular releases for the artist.
      var releasesResult = await _HandleZenvenexReleaseRequest(
        () => _zenvenex_proxy.GetPopularArtistReleases(
          int.Parse(artistIdsResult.Value.First()), // Use first artist ID
          offset,
          count),
        "popular artist releases");

      // Results are posted back on the performer's client context, so the callback runs there
      // rather than on the thread that resumed after the awaits.
      clientcx.Post(() => cb_result(releasesResult));
    }

    public async void GetReleasesByArtistByDecade(
      PerformerLite performer,
      ResultCallback<IList<string>> cb_result)
    {
      if (_resultFromError(cb_result) is { } andEmpty) {
        cb_result(andEmpty);
        return;
      }

      // The callback is posted back to the caller's thread, taken before the first await.
      var clientcx = CallingThread.Current;

      // Get the artist IDs from performer context
      var artistIdsResult = await GetZenvenexArtistIdsAsync(TinySooid.Get(performer.PerformerId));
      if (!artistIdsResult.IsSuccess) {
        clientcx.Post(() => cb_result(new Result<IList<string>>(artistIdsResult.Status, artistIdsResult.ErrorText)));
        return;
      }

      if (artistIdsResult.Value == null || artistIdsResult.Value.Count == 0) {
        clientcx.Post(() => cb_result(new Result<IList<string>>(Status.NotFound, "No Zenvenex artist IDs found for this performer")));
        return;
      }

      // Get the performance years for the artists
      var result = await _zenvenex_proxy.GetArtistPerformanceYears(artistIdsResult.Value);
      clientcx.Post(() => cb_result(result));
    }

    public async void GetReleasesByArtistByDecade(
      PerformerLite performer,
      ResultCallback<PartialList<AlbumLite>> cb_result,
      string year,
      int offset,
      int count)
    {
      if (_resultFromError(cb_result) is { } andEmpty) {
        cb_result(andEmpty);
        return;
      }

      // The callback is posted back to the caller's thread, taken before the first await.
      var clientcx = CallingThread.Current;

      // Get the artist IDs from performer context
      var artistIdsResult = await GetZenvenexArtistIdsAsync(TinySooid.Get(performer.PerformerId));
      if (!artistIdsResult.IsSuccess) {
        clientcx.Post(() => cb_result(new Result<PartialList<AlbumLite>>(artistIdsResult.Status, artistIdsResult.ErrorText)));
        return;
      }

      if (artistIdsResult.Value == null || artistIdsResult.Value.Count == 0) {
        clientcx.Post(() => cb_result(new Result<PartialList<AlbumLite>>(Status.NotFound, "No Zenvenex artist IDs found for this performer")));
        return;
      }

      // Get shows for the specified year
      var result = await _zenvenex_proxy.GetArtistShowsByYear(artistIdsResult.Value, year, offset, count);
      if (!result.IsSuccess) {
        clientcx.Post(() => cb_result(new Result<PartialList<AlbumLite>>(result.Status, result.ErrorText)));
        return;
      }

      var shows = result.Value;
      // Each show's ReleaseId becomes a Sooid under namespace 219, the form GetAlbumLitesAsync
      // takes to look the shows up in the Zenvenex metadata context.
      var showIds = shows.Select(show => new Sooid(219, show.ReleaseId.ToString())).ToList();

      // Convert show IDs to AlbumLite objects
      var albumLitesResult = await _state.Metadata.GetAlbumLitesAsync(showIds, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);
      clientcx.Post(() => {
        if (!albumLitesResult.IsSuccess) {
          // Only the status is carried over; the metadata error text is dropped.
          cb_result(new Result<PartialList<AlbumLite>>(albumLitesResult.Status));
        }
        else {
          var partialList = new PartialList<AlbumLite> {
            Items = albumLitesResult.Value,
            Offset = offset,
            TotalCount = shows.Count
          };
          cb_result(new Result<PartialList<AlbumLite>>(partialList));
        }
      });
    }
  } // class Module
} // namespace Zalsabex.Broker.Zenvenex
