/*
 * Turns discover-service responses into API result objects for albums, performers and works. Each
 * public Discover_ method converts its numeric id with TinySooid.Get(...).ToString() and the
 * profile with GuidData.ToString(), calls the matching _discoverproxy method with
 * metacx.Collections, and awaits a Result. On success the response container goes to one of the
 * private mapping helpers, which turn raw id strings into lite objects. On failure the failed
 * result is passed into a new Result of the target type, so callers see one Result shape either
 * way.
 */
using Base;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Metadata
{
  public partial class Module : SharedObject<Module, MediaThread>, Api.Metadata
  {
    /// <summary>
    /// Builds one album lookup from the container and uses it for all three id lists. Each raw id
    /// goes through new Sooid(y) and then TinySooid.Get, so the keys match AlbumId. An id not
    /// present among the returned lites makes the indexer throw KeyNotFoundException. A null id
    /// list stays null through ?. rather than becoming an empty list.
    /// </summary>
    private Api.PerformerRecommendedAlbums GetPerformerRecommendedAlbums(Context metacx, ServiceProxies.DiscoverService.PerformerAlbumsContainer container)
    {
      // Keyed by AlbumId so every id list below resolves against the same batch of albums instead
      // of fetching each album separately.
      var dict = GetAlbumLites(metacx, container)
        .ToDictionaryDupsOk(x => x.AlbumId);

      return new Api.PerformerRecommendedAlbums()
      {
        RecommendedAlbums = container.recommendedAlbumIds?.Select(y => dict[TinySooid.Get(new Sooid(y))]).ToDataList(),
        LatestAlbums = container.latestAlbumIds?.Select(y => dict[TinySooid.Get(new Sooid(y))]).ToDataList(),
        AppearsOnAlbums = container.appearsOnAlbumIds?.Select(y => dict[TinySooid.Get(new Sooid(y))]).ToDataList(),
        IsComposer = container.isComposer,
      };
    }

    /// <summary>
    /// Albums come from a shared dictionary built from the whole response, while each performer is
    /// fetched one at a time through metacx.GetPerformerLite. Null touchstone or album lists stay
    /// null, but a null performers list would throw.
    /// </summary>
    internal IList<Api.PerformerWithExtras> GetNotablePerformers(Context metacx, ServiceProxies.DiscoverService.NotablePerformersResponse container)
    {
      var dict = GetAlbumLites(metacx, container)
        .ToDictionaryDupsOk(x => x.AlbumId);

      return container.performers.Select(x => new Api.PerformerWithExtras { Performer = metacx.GetPerformerLite(new Sooid(x.performerId)), Touchstones = x.touchstones?.ToDataList(), Albums = x.albumIds?.Select(y => dict[TinySooid.Get(new Sooid(y))]).ToDataList() }).ToList();
    }

    /// <summary>
    /// Here performers come from the batch dictionary and throw if missing, while albums and tracks
    /// are fetched one by one and any null lookups are filtered out. Two extras listing albums 5
    /// and 9, where only 5 resolves, give an Albums list holding just album 5.
    /// </summary>
    internal IList<Api.PerformerWithExtras> GetPerformersWithExtras(Context metacx, ServiceProxies.DiscoverService.PerformersWithExtrasContainer container)
    {
      var dict = this.GetPerformerLites(metacx, container)
        .ToDictionaryDupsOk(x => x.PerformerId);

      return container.performerExtras.Select(x => new Api.PerformerWithExtras
        {
          Performer = dict[TinySooid.Get(new Sooid(x.performerId))],
          Touchstones = x.touchstones?.ToDataList(),
          Biography = Music.LibraryUtils.StripBiography(x.biography),
          Albums = x.albumIds?.Select(y => metacx.GetAlbumLite(new Sooid(y))).Where(y => y != null).ToDataList(),
          Tracks = x.trackIds?.Select(y => metacx.GetTrackLite(new Sooid(y))).Where(y => y != null).ToDataList()
        }).ToList();
    }

    /// <summary>
    /// Overload for the metadata-service performer container: it wraps each lite performer with no
    /// extras. Which overload a caller gets depends on the static type of the container it passes.
    /// </summary>
    private List<Api.PerformerWithExtras> GetPerformersWithExtras(Context metacx, ServiceProxies.MetadataService2.PerformersContainer container)
    {
      return GetPerformerLites(metacx, container).Select(x => new Api.PerformerWithExtras { Performer = x }).ToList();
    }

    private List<Api.PerformerWithExtras> GetPerformersWithSampleWorks(Context metacx, ServiceProxies.DiscoverService.PerformersWithSampleWorksContainer container)
    {
      // Works are fetched in one batch and keyed by WorkId for the per-performer lookups below.
      var dict = GetWorkLites(metacx, container)
        .ToDictionaryDupsOk(x => x.WorkId);

      return container.performers.Select(x => new Api.PerformerWithExtras
      {
        Performer = metacx.GetPerformerLite(new Sooid(x.performerId)),
        Works = x.workIds.Select(y => dict[TinySooid.Get(new Sooid(y))]).ToDataList(),
        Biography = Music.LibraryUtils.StripBiography(x.biography),
      }).ToList();
    }

    internal IList<Api.AlbumWithExtras> GetAlbumsWithExtras(Context metacx, ServiceProxies.DiscoverService.AlbumsWithExtrasContainer container)
    {
      var dict = this.GetAlbumLites(metacx, container)
        .ToDictionaryDupsOk(x => x.AlbumId);

      return container.albumExtras.Select(x =>
        {
          var id = TinySooid.Get(new Sooid(x.albumId));
          // TryGetValue keeps a missing album from throwing: Album is left null while AlbumId is
          // still set, so the caller keeps the id even when no lite object was found.
          dict.TryGetValue(id, out var album);
          return new Api.AlbumWithExtras
          {
            Album = album,
            AlbumId = id,
            Review = Music.LibraryUtils.StripReview(x.review),
          };
        }).ToList();
    }

    internal async Task<Result<Api.OneBox_PerformerAlsoFrom>> Discover_PerformerAlsoFrom(Context metacx, long performerid, Sooid profileid, string textSources, int? count = null)
    {
      // Here the profile id comes before the performer id, which is the reverse of the album-based
      // calls below. The optional count and the textSources string are passed through unchanged.
      var ret = await _discoverproxy.PerformerAlsoFrom(profileid.GuidData.ToString(), TinySooid.Get(performerid).ToString(), count, metacx.Collections, textSources);
      if (ret.IsSuccess)
      {
        return new Result<Api.OneBox_PerformerAlsoFrom>(new Api.OneBox_PerformerAlsoFrom
        {
          Performers = GetPerformersWithExtras(metacx, ret.Value).ToDataList(),
          Location = ret.Value.location,
          IsGroupsOnly = ret.Value.isGroupsOnly,
        });
      }
      else
      {
        // The failed proxy result is wrapped in a Result of the new type, so no response fields
        // are read on this path.
        return new Result<Api.OneBox_PerformerAlsoFrom>(ret);
      }
    }

    internal async Task<Result<Api.OneBox_WorksByForm>> Discover_WorkMoreForm(Context metacx, long workid, Sooid profileid, int? count = null)
    {
      // Work id is converted the same way as performer ids, and the response supplies both the
      // works and the form name they share.
      var ret = await _discoverproxy.WorkMoreForm(profileid.GuidData.ToString(), TinySooid.Get(workid).ToString(), count, metacx.Collections);
      if (ret.IsSuccess)
      {
        return new Result<Api.OneBox_WorksByForm>(new Api.OneBox_WorksByForm
        {
          Works = GetWorkLites(metacx, ret.Value).ToDataList(),
          Form = ret.Value.form,
        });
      }
      else
      {
        return new Result<Api.OneBox_WorksByForm>(ret);
      }
    }

    internal async Task<Result<Api.OneBox_MoreFromDateRange>> Discover_AlbumMoreFromDateRange(Context metacx, long albumid, Sooid profileid, string contentPreferences, int? count = null)
    {
      // Album id is passed first and the profile second, and contentPreferences is forwarded
      // unchanged.
      var ret = await _discoverproxy.AlbumMoreFromDateRange(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        return new Result<Api.OneBox_MoreFromDateRange>(new Api.OneBox_MoreFromDateRange
        {
          Albums = GetAlbumLites(metacx, ret.Value).ToDataList(),
          StartYear = ret.Value.startYear,
          EndYear = ret.Value.endYear,
        });
      }
      else
      {
        return new Result<Api.OneBox_MoreFromDateRange>(ret);
      }
    }

    internal async Task<Result<Api.DataList<Api.PerformerWithExtras>>> Discover_AlbumNotableContributors(Context metacx, long albumid, Sooid profileid, IList<string> preferredLanguages = null)
    {
      // preferredLanguages defaults to null and is forwarded as is. The caller's count is not part
      // of this request.
      var ret = await _discoverproxy.AlbumNotableContributors(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), metacx.Collections, preferredLanguages);
      if (ret.IsSuccess)
      {
        // The response is mapped through GetNotablePerformers, so albums are looked up in a batch
        // and performers one at a time.
        return new Result<Api.DataList<Api.PerformerWithExtras>>(GetNotablePerformers(metacx, ret.Value).ToDataList());
      }
      else
      {
        return new Result<Api.DataList<Api.PerformerWithExtras>>(ret);
      }
    }

    internal async Task<Result<Api.DataList<Api.PerformerLite>>> Discover_PerformerNotableBandMembers(Context metacx, long performerid, Sooid profileid)
    {
      var ret = await _discoverproxy.PerformerNotableBandMembers(TinySooid.Get(performerid).ToString(), profileid.GuidData.ToString(), metacx.Collections);
      if (ret.IsSuccess)
      {
        // Band members come back as plain lite performers with no extras attached.
        return new Result<Api.DataList<Api.PerformerLite>>(GetPerformerLites(metacx, ret.Value).ToDataList());
      }
      else
      {
        return new Result<Api.DataList<Api.PerformerLite>>(ret);
      }
    }

    internal async Task<Result<Api.DataList<Api.OneBox_MoreFromGenre>>> Discover_AlbumMoreFromGenre(Context metacx, long albumid, Sooid profileid, string contentPreferences)
    {
      var ret = await _discoverproxy.AlbumMoreFromGenre(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        // Distinct runs before keying because the same album can appear under several genres. The
        // single dictionary then serves every genre's album list.
        var albums = GetAlbumLites(metacx, ret.Value).Distinct()
          .ToDictionaryDupsOk(x => x.AlbumId);

        // genres and each genre's albumIds are read without null checks, and every album id must
        // have been returned by GetAlbumLites, or the lookup throws. Each genre keeps its own
        // start and end years.
        return new Result<Api.DataList<Api.OneBox_MoreFromGenre>>(ret.Value.genres.Select(x => new Api.OneBox_MoreFromGenre
          {
            Genre = x.genre,
            Albums = x.albumIds.Select(a => albums[TinySooid.Get(new Sooid(a))]).ToDataList(),
            StartYear = x.startYear,
            EndYear = x.endYear,
          })
          .ToDataList());
      }
      else
      {
        return new Result<Api.DataList<Api.OneBox_MoreFromGenre>>(ret);
      }
    }

    internal async Task<Result<Api.OneBox_MoreFromCollaborators>> Discover_AlbumMoreFromCollaborators(Context metacx, long albumid, Sooid profileid, string contentPreferences, int? count = null)
    {
      var ret = await _discoverproxy.AlbumMoreFromCollaborators(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        return new Result<Api.OneBox_MoreFromCollaborators>(new Api.OneBox_MoreFromCollaborators
        {
          Albums = GetAlbumLites(metacx, ret.Value).ToDataList(),
          Performers = ret.Value.performerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToDataList()
        });
      }
      else
      {
        return new Result<Api.OneBox_MoreFromCollaborators>(ret);
      }
    }

    internal async Task<Result<Api.TimelineAlbums>> Discover_AlbumTimelineAlbums(Context metacx, long albumid, Sooid profileid, string contentPreferences, int? count = null)
    {
      var ret = await _discoverproxy.AlbumTimelineAlbums(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        return new Result<Api.TimelineAlbums>(new Api.TimelineAlbums
        {
          Albums = GetAlbumLites(metacx, ret.Value).ToDataList(),
          IsFallback = ret.Value.isFallback,
        });
      }
      else
      {
        return new Result<Api.TimelineAlbums>(ret);
      }
    }

    internal async Task<Result<Api.OneBox_SimilarAlbums>> Discover_AlbumSimilarAlbums(Context metacx, long albumid, Sooid profileid, string contentPreferences, int? count = null)
    {
      var ret = await _discoverproxy.AlbumSimilarAlbums(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        return new Result<Api.OneBox_SimilarAlbums>(new Api.OneBox_SimilarAlbums
        {
          SimilarityType = ret.Value.similarityType,
          Albums = GetAlbumLites(metacx, ret.Value).ToDataList()
        });
      }
      else
      {
        return new Result<Api.OneBox_SimilarAlbums>(ret);
      }
    }

    internal async Task<Result<IList<Api.PerformerWithExtras>>> Discover_PerformerSimilarComposers(Context metacx, long performerid, Sooid profileid, int? count = null)
    {
      var ret = await _discoverproxy.PerformerSimilarComposers(TinySooid.Get(performerid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections);
      if (ret.IsSuccess)
      {
        // The static type of ret.Value picks which GetPerformersWithExtras overload runs, and that
        // decides whether touchstones, biography, albums and tracks are filled.
        return new Result<IList<Api.PerformerWithExtras>>(GetPerformersWithExtras(metacx, ret.Value));
      }
      else
      {
        return new Result<IList<Api.PerformerWithExtras>>(ret);
      }
    }

    internal async Task<Result<IList<Api.PerformerWithExtras>>> Discover_AlbumSimilarPerformers(Context metacx, long albumid, Sooid profileid, int? count = null, IList<string> preferredLanguages = null)
    {
      var ret = await _discoverproxy.AlbumSimilarPerformers(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, preferredLanguages);
      if (ret.IsSuccess)
      {
        // Same mapping as the performer-based call, but seeded from an album id and with optional
        // preferred languages forwarded.
        return new Result<IList<Api.PerformerWithExtras>>(GetPerformersWithExtras(metacx, ret.Value));
      }
      else
      {
        return new Result<IList<Api.PerformerWithExtras>>(ret);
      }
    }

    internal async Task<Result<IList<Api.PerformerWithExtras>>> Discover_PerformerSimilarPerformers(Context metacx, long performerid, Sooid profileid, IList<string> preferredLanguages, int? count = null)
    {
      var ret = await _discoverproxy.PerformerSimilarPerformers(TinySooid.Get(performerid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, preferredLanguages);
      if (ret.IsSuccess)
      {
        // preferredLanguages is required here, unlike the album-based variant, and sits before the
        // optional count.
        return new Result<IList<Api.PerformerWithExtras>>(GetPerformersWithExtras(metacx, ret.Value));
      }
      else
      {
        return new Result<IList<Api.PerformerWithExtras>>(ret);
      }
    }

    internal async Task<Result<IList<Api.AlbumLite>>> Discover_AlbumRecommendedAlbums(Context metacx, long albumid, Sooid profileid, string contentPreferences, int? count = null)
    {
      var ret = await _discoverproxy.AlbumRecommendedAlbums(TinySooid.Get(albumid).ToString(), profileid.GuidData.ToString(), count, metacx.Collections, contentPreferences);
      if (ret.IsSuccess)
      {
        // The lite album list is returned directly because the result type is IList, so no
        // DataList conversion is needed.
        return new Result<IList<Api.AlbumLite>>(GetAlbumLites(metacx, ret.Value));
      }
      else
      {
        return new Result<IList<Api.AlbumLite>>(ret);
      }
    }
  }
}
