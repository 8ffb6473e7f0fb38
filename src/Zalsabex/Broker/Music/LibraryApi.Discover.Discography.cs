/*
 * Answers client discovery requests for this library: albums recommended from an album, performers
 * similar to a performer or to an album, and edit info for sets of tracks or works. Client-facing
 * methods never return values; each reply is posted to the callback through the client context.
 * The discovery methods answer NotFound when discovery features are off. They take the first
 * source id of the input, answer an empty list when that id is zero, and otherwise map the
 * metadata service's results into library objects. GetRecommendedAlbums wraps the album
 * recommendations as a query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Base;
using Messaging;
using Mono.Unix;
using Mono.Unix.Native;
using CalriRio;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using Eldelin;
using Zalsabex.Storage;
using Zalsabex;

namespace Zalsabex.Broker.Music
{
  public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
  {
    /// <summary>
    /// Albums are only fetched when the recommendation context has at least one collection and the
    /// album has a nonzero id. Otherwise the reply is an empty list, not an error.
    /// </summary>
    [ClientPublic]
    public async void Discover_DiscoographyAlbums(ClientContext clientcx, AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result)
    {
      if (!_library.State.Config.DiscoveryFeaturesSupported)
      {
        clientcx.Post(() => cb_result(Status.NotFound));
      }
      else
      {
        // FirstOrDefault yields 0 for an album with no source ids, and the check below treats that
        // as having no id.
        var albumid = album.GetSourceIds().FirstOrDefault();
        if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && albumid != 0)
        {
          var result = await _library.State.Metadata.Discover_AlbumRecommendedAlbums(_library.State.Metadata.RecommendationContext,
            albumid, _library.TasteSummary.UseProfile(profileid), ContentPreferencesString);
          if (result.IsSuccess)
          {
            // Removes the source album itself, keeps the first 20 remaining results, passes them
            // through Shuffle and returns 10. For example, 30 results that include the source
            // album leave 29; the first 20 are shuffled and 10 are sent, so repeated calls can
            // differ.
            var ret = _library.MapToLibrary(result.Value.Where(a => !a.GetSourceIds().Contains(albumid)).Take(20).Shuffle().Take(10)).ToDataList();
            clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>(ret)));
          }
          else
          {
            // The failure status is carried into the typed result by casting to Result.
            clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>((Result)result)));
          }
        }
        else
        {
          var ret = Array.Empty<AlbumLite>().ToDataList();
          clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>(ret)));
        }
      }
    }

    /// <summary>
    /// The albums recommended from an album (the album details' Recommended mode), as
    /// Discover_DiscoographyAlbums finds them, handed back as a query.
    /// </summary>
    public void GetRecommendedAlbums(AlbumLite album, Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result)
    {
      // Post supplies the client context. A successful list becomes a query, and a failure status
      // is passed on unchanged.
      Post(clientcx => Discover_DiscoographyAlbums(clientcx, album, profileid, result =>
        cb_result(result.IsSuccess ? new Result<Query<AlbumLite>>(result.Value.ToQuery()) : new Result<Query<AlbumLite>>((Result)result))));
    }

    /// <summary>
    /// All or nothing: if any track id is not found, the reply is NotFound and the edit info
    /// gathered so far is dropped.
    /// </summary>
    [ClientPublic]
    public void Games_GetInfoForTracks(ClientContext clientcx, IEnumerable<TrackBase> trackids, ResultCallback<IList<TrackEditInfo>> cb_result)
    {
      // When EnsureLoaded returns false, this method stops without posting a reply of its own.
      if (!EnsureLoaded(clientcx, cb_result))
      {
        return;
      }

      var ret = new List<TrackEditInfo>();
      foreach (TrackBase trackid in trackids)
      {
        var track = _library.GetTrackById(trackid);
        if (track == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        // Compute's result is cast to TrackEditInfo, the element type of this list.
        ret.Add((TrackEditInfo)LibraryEditInfo.Compute(_library, track));
      }

      clientcx.Post(() => cb_result(ret));
    }

    /// <summary>
    /// Works the same way as Games_GetInfoForTracks: a single unknown work id makes the whole reply
    /// NotFound.
    /// </summary>
    [ClientPublic]
    public void Games_GetInfoForWorks(ClientContext clientcx, IEnumerable<WorkBase> workids, ResultCallback<IList<WorkEditInfo>> cb_result)
    {
      if (!EnsureLoaded(clientcx, cb_result))
      {
        return;
      }

      var ret = new List<WorkEditInfo>();
      foreach (WorkBase workid in workids)
      {
        var work = _library.GetWorkById(workid);
        if (work == null)
        {
          clientcx.Post(() => cb_result(Status.NotFound));
          return;
        }

        ret.Add(LibraryEditInfo.Compute(_library, work));
      }

      clientcx.Post(() => cb_result(ret));
    }

    [ClientPublic]
    public async void Discover_DiscographyPerformers(ClientContext clientcx, PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
      if (!_library.State.Config.DiscoveryFeaturesSupported)
      {
        clientcx.Post(() => cb_result(Status.NotFound));
      }
      else
      {
        long performerid = 0;
        // Library performers are looked up by their first source id, and other performers by
        // PerformerId. An id of 0 leads to an empty list.
        if (performer is LibraryPerformer libraryPerformer)
        {
          performerid = libraryPerformer.SourceIds.FirstOrDefault();
        }
        else
        {
          performerid = performer.PerformerId;
        }

        if (performerid != 0)
        {
          var result = await _library.State.Metadata.Discover_PerformerSimilarComposers(_library.State.Metadata.RecommendationContext, performerid, profileid);

          if (result.IsSuccess)
          {
            // When the recommendation context has collections, every recommendable performer is
            // kept. Without collections, only results that map to a LibraryPerformer remain.
            DataList<PerformerWithExtras> ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0
                    ? _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p)))
                    : _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p))).Where(x => x.Performer is LibraryPerformer).ToDataList();

            clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
          }
          else
          {
            clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
          }
        }
        else
        {
          var ret = Array.Empty<PerformerWithExtras>().ToDataList();
          clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
        }
      }
    }

    /// <summary>
    /// Unlike album recommendations, this overload does not require any collections before
    /// querying. It passes null and the caller's language preferences through to the metadata
    /// service.
    /// </summary>
    [ClientPublic]
    public async void Discover_DiscographyPerformers(ClientContext clientcx, AlbumLite album, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
      if (!_library.State.Config.DiscoveryFeaturesSupported)
      {
        clientcx.Post(() => cb_result(Status.NotFound));
      }
      else
      {
        // An album without source ids gives 0 here, which produces an empty reply.
        var albumid = album.GetSourceIds().FirstOrDefault();
        if (albumid != 0)
        {
          var result = await _library.State.Metadata.Discover_AlbumSimilarPerformers(_library.State.Metadata.RecommendationContext, albumid, profileid, null,
            languagePreferences);
          if (result.IsSuccess)
          {
            // Uses the same filtering as the performer overload: without collections, only results
            // that map to a LibraryPerformer are returned.
            DataList<PerformerWithExtras> ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0
                    ? _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p)))
                    : _library.MapToLibrary(result.Value.Where(p => IsRecommendable(profileid, p))).Where(x => x.Performer is LibraryPerformer).ToDataList();

            clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
          }
          else
          {
            clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
          }
        }
        else
        {
          var ret = Array.Empty<PerformerWithExtras>().ToDataList();
          clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
        }
      }
    }
  }
}
