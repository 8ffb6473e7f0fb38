/*
 * Serves library queries and edits for clients. Each public method posts its work through Post,
 * where it reads or changes _library and _state, and hands the outcome back by posting cb_result
 * onto the caller's context clientcx. Most of the methods first call EnsureLoaded and stop if it
 * fails. Failures reach the caller as Status values through the same callback. The work covers
 * collecting alternate album versions through DuplicateOf links, ranking files by text and
 * relatedness scores into a bounded top list, setting an album's main image, reporting junk
 * content, and several lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MelveTro;

using Base;
using Zalsabex.Kv;
using Zalsabex.Logging;
using PribeNia;

using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Storage;


namespace Zalsabex.Broker.Music
{
  public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
  {

    /// <summary>
    /// Resolves the given albums to library albums, then widens the set through DuplicateOf links:
    /// the originals of matched albums, albums whose DuplicateOf is a matched album, and albums
    /// linked either way to one already collected. Null entries and unknown ids are dropped, so if
    /// nothing matches the result is an empty list.
    /// </summary>
    public void FindAlternateAlbumVersions(IEnumerable<AlbumBase> ealbums, ResultCallback<IList<AlternateAlbumVersion>> cb_result)
    {
      Post((clientcx) =>
      {
        if (!EnsureLoaded(clientcx, cb_result))
          return;

        HashSet<LibraryAlbum> matched_albums = new HashSet<LibraryAlbum>();

        foreach (AlbumBase a in SkipNullBatchElements(ealbums))
        {
          LibraryAlbum album = _library.GetAlbumById(a.AlbumId);
          if (album != null)
            matched_albums.Add(album);
        }

        HashSet<LibraryAlbum> all_albums = new HashSet<LibraryAlbum>();
        foreach (LibraryAlbum a in matched_albums)
        {
          if (a.DuplicateOf != null)
            all_albums.Add(a.DuplicateOf);
        }
        // A single pass over the index means indirect links depend on index order. With A matched
        // and B.DuplicateOf == A, a C whose DuplicateOf is B joins only if B was added before C
        // came up.
        foreach (LibraryAlbum a in _library.Index.Albums)
        {
          if (matched_albums.Contains(a.DuplicateOf))
            all_albums.Add(a);
          if (all_albums.Count > 0 && all_albums.Any(x => x.DuplicateOf == a || a.DuplicateOf == x))
            all_albums.Add(a);
        }
        // Matched albums are added last, so they appear even when they have no duplicate links at
        // all.
        foreach (LibraryAlbum a in matched_albums)
          all_albums.Add(a);

        // Sorted best quality first, as the album details order their alternate versions, then by
        // AlbumId, so albums of equal quality keep a stable order.
        List<AlternateAlbumVersion> ret = all_albums.
          OrderByDescending(x => x, AlbumLiteQualityComparer.Instance).
          ThenBy(x => x.AlbumId).
          Select(x => LibraryUtils.MakeAlternateAlbumVersion(_library, x)).
          ToList();

        clientcx.Post(() =>
        {
          cb_result(ret);
        });
      });
    }

    /// <summary>
    /// Scores every indexed track against the text filter and the relatedness filters and keeps the
    /// highest scoring ones in a TopN. A filter that is set also acts as a gate: a track scoring
    /// zero on it is skipped. Otherwise the text and relatedness scores are summed.
    /// </summary>
    public void FindFiles(FileSearchParameters ps, int maximumresults, ResultCallback<IList<FileSearchResult>> cb_result)
    {
      // Clamps the limit to at most 1000, and zero or negative means 100. For example, 5000 gives
      // 1000 and -1 gives 100.
      int count = maximumresults > 0 ? Math.Min(maximumresults, 1000) : 100;

      Post((clientcx) =>
      {
        if (!EnsureLoaded(clientcx, cb_result))
          return;

        TopN<FileSearchResult> topn = new TopN<FileSearchResult>(count);

        // Directories of the reference tracks. Unknown track ids and tracks without a clumping
        // directory are dropped, and the set collapses repeats.
        HashSet<string> dirs_to_match = ps.SameDirectoriesAsTracks.
          Select(x => _library.GetTrackById(x.TrackId)).
          Where(x => x != null).
          Select(x => x.ClumpingDirectory).
          Where(x => x != null).
          ToSet();

        // Each reference track gives an inclusive window around its import date. With
        // SameImportDateRangeSeconds of 60, an import at time T matches tracks imported from T-60s
        // to T+60s.
        List<Tuple<DateTime, DateTime>> import_date_times_to_match = ps.SameImportDateAsTracks.
            Select(x => _library.GetTrackById(x.TrackId)).
            Where(x => x != null).
            Select(x => Tuple.Create(x.ImportDate - TimeSpan.FromSeconds(ps.SameImportDateRangeSeconds), x.ImportDate + TimeSpan.FromSeconds(ps.SameImportDateRangeSeconds))).
            ToList();

        TextQuery qtext = ps.TextFilter != null ? new TextQuery(ps.TextFilter, false) : null;

        foreach (LibraryTrack lt in _library.Index.Tracks)
        {
          TrackLiteData line;
          // Tracks without a database entry never appear in the results.
          if (!_library.Database.TryGetValue(lt.TrackId, out line))
            continue;

          double tscore = 0;
          if (qtext != null)
          {
            // Tags are compared in their DefaultSortKey form. The path score is added on top, so a
            // track matching both tags and path ranks above one matching only one of them.
            if (ps.TextFilterMatchesTags)
              // intentionally *not* searching track artists or composers for now
              tscore += qtext.Score(new[] { line.ClumpingData.AlbumMainPerformer, line.ClumpingData.AlbumTitle, line.ClumpingData.Title }.Select(x => KeyNameHelper.DefaultSortKey(x)));
            if (ps.TextFilterMatchesUserVisiblePath && line.ClumpingData.ClumpingPath != null)
              tscore += qtext.Score(line.ClumpingData.ClumpingPath, true);
            if (tscore == 0) // no matches, so we can stop!
              continue;
          }

          double rscore = 0;
          // Each kind adds 10 at most once, because the date loop breaks on its first window hit.
          // A track in a matching directory and import window scores 20, and either match alone
          // scores 10.
          if (import_date_times_to_match.Count > 0 || dirs_to_match.Count > 0)
          {
            foreach (Tuple<DateTime, DateTime> t in import_date_times_to_match)
            {
              if (lt.ImportDate >= t.Item1 && lt.ImportDate <= t.Item2)
              {
                rscore += 10;
                break;
              }
            }

            if (dirs_to_match.Count > 0 && (lt.ClumpingDirectory != null && dirs_to_match.Contains(lt.ClumpingDirectory)))
              rscore += 10;

            if (rscore == 0) // no matches, so we can stop!
              continue;
          }

          double score = tscore + rscore;

          // Checked before the result is built, so tracks that cannot enter the top N skip that
          // allocation.
          if (!topn.WouldAdd(score))
            continue;

          // The file is shown under the path it was imported from.
          string path = _library.GetDisplayPath(lt);
          // UserVisibleDirectory is derived from the display path and stays null when there is no
          // display path.
          topn.Add(score, new FileSearchResult
          {
            Track = lt,
            ModificationTime = _GetModifiedTime(lt.TrackId),
            ImportDate = lt.ImportDate,
            UserVisiblePath = path,
            UserVisibleDirectory = path == null ? null : System.IO.Path.GetDirectoryName(path),
          });
        }

        List<FileSearchResult> ret = topn.ToList();
        clientcx.Post(() =>
        {
          cb_result(new Result<IList<FileSearchResult>>(ret));
        });
      });
    }

    public void GetSkippedFiles(ResultCallback<IList<Api.SkippedFile>> cb_result)
    {
      Post((clientcx) =>
      {
        if (!EnsureLoaded(clientcx, cb_result))
          return;

        // Lists the skipped files ordered by location id, then by relative path within the
        // location, in their API form.
        var ret = _library.SkippedFiles.OrderBy(x => x.ContentLocation.LocationId).ThenBy(x => x.ContentLocation.RelativePath).Select(x => x.ToApiSkippedFile()).ToList();

        clientcx.Post(() =>
        {
          cb_result(ret);
        });
      });
    }

    /// <summary>
    /// Sets an album's main image from an aux file. The file must carry image properties, otherwise
    /// the result is InvalidArgument. If its image id is found in the image store, the album is
    /// edited at once. Otherwise the data is loaded from the file's storage backend and added to
    /// the image store, the new id is recorded on the aux file record, and then the album is
    /// edited.
    /// </summary>
    public void SetMainImage(AlbumBase album, AuxFileBase apiauxfile, ResultCallback cb_result)
    {
      Post((clientcx) =>
      {
        if (!EnsureLoaded(clientcx, cb_result))
          return;

        LibraryAuxFile auxfile = (LibraryAuxFile)apiauxfile;
        if (auxfile.ImageProperties == null)
        {
          clientcx.Post(() =>
          {
            cb_result(Status.InvalidArgument);
          });
          return;
        }

        // Applies a single album edit that sets MainImage and relays the edit result to the
        // caller. Each successful path ends here.
        Action<Image> finish = (im) =>
        {
          var ae = new AlbumEdit() { AlbumId = album.AlbumId };
          ae.MainImage.EditValue = im;
          LibraryEdit ele = new LibraryEdit() { Albums = { ae } };
          Edit(ele, (result) =>
          {
            clientcx.Post(() =>
            {
              cb_result(result);
            });
          });
        };

        Image image = null;
        if (auxfile.ImageProperties.Value.ImageId != null)
          image = _state.Images.GetImage(auxfile.ImageProperties.Value.ImageId.Value);
        if (image != null)
        {
          // Already cached? Happy days, and done!
          finish(image);
          return;
        }

        // The aux file's LocationId selects the storage backend to read from. If no backend has
        // that id, the result is NotFound.
        var backend = _state.Storage.GetStorageBackendById(auxfile.LocationId);
        if (backend == null)
        {
          clientcx.Post(() =>
          {
            cb_result(Status.NotFound);
          });
          return;
        }

        // The steps below run in the loader's callback. Each failure reports to the client and
        // returns before finish is reached.
        ImportUtils.LoadImageData(backend, TinySooid.Get(auxfile.FileKey), (bb) =>
        {
          if (bb == null)
          {
            clientcx.Post(() =>
            {
              cb_result(Status.NotFound);
            });
            return;
          }

          _state.Images.AddImage(bb, (result) =>
          {
            if (!result.IsSuccess)
            {
              clientcx.Post(() =>
              {
                cb_result(Status.UnexpectedError);
              });
              return;
            }

            MusicDb.LocalAuxFile lim;
            // If the aux file record is missing, the image has already been added, but the album
            // is not edited and the caller gets UnexpectedError.
            if (_library.Database.TryGetValue(TinySooid.Get(auxfile.AuxFileId), out lim, true))
            {
              // The record is cloned, and the copy, carrying the new image id, is what is handed
              // to UpdateAuxFile.
              lim = (MusicDb.LocalAuxFile)lim.Clone();
              lim.ImageProperties.ImageId = result.Value.ImageId;
              _library.UpdateAuxFile(lim);
            }
            else
            {
              clientcx.Post(() =>
              {
                cb_result(Status.UnexpectedError);
              });
              return;
            }

            finish(result.Value);
          });

        });
      });
    }

    /// <summary>
    /// Maps each album to one source id and passes the collected ids to Slurp.ReportJunkContent.
    /// Null entries, unknown albums and albums without source ids are skipped. When no ids remain,
    /// Success is reported without making the call.
    /// </summary>
    public void ReportJunkContent(IList<AlbumBase> albums, ResultCallback cb_result)
    {
      Post((clientcx) =>
      {
        Sooid? JunkContentId(AlbumBase albumbase)
        {
          var album = _library.GetAlbumLite(albumbase.AlbumId);
          if (album == null)
            return null;
          var sourceids = Broker.Extensions.GetSourceIds(album);
          if (!sourceids.Any())
            return null;
          foreach (long id in sourceids)
          {
            // A source id of the type tested here is preferred, and the first source id is the
            // fallback.
            if (TinySooid.GetType(id) == 195)
              return TinySooid.Get(id);
          }
          return TinySooid.Get(sourceids.First());
        }

        var ids = SkipNullBatchElements(albums).Select(x => JunkContentId(x)).Where(x => x != null).Select(x => x.Value).ToList();

        if (ids.Count > 0)
        {
          Base.Log.WriteInfo("[library] reporting junk content: " + string.Join(",", ids.Select(x => x.ToString())));

          _library.Slurp.ReportJunkContent(ids, (junk_result) =>
          {
            clientcx.Post(() =>
            {
              cb_result(junk_result);
            });
          });
        }
        else
        {
          clientcx.Post(() =>
          {
            cb_result(Status.Success);
          });
        }
      });
    }

    /// <summary>
    /// Awaits Init on a new DiscoverResult, keeps it in _discover_results, and returns that same
    /// object to the caller.
    /// </summary>
    public void GetDiscoverData(GetDiscoverDataParameters p, ResultCallback<Api.DiscoverResult> cb_result)
    {
      Post(async (clientcx) =>
      {
        var res = new DiscoverResult(_library, p);
        await res.Init();
        _discover_results.Add(res);
        clientcx.Post(() => { cb_result(res); });
      });
    }

    /// <summary>
    /// Computes edit info for each requested album in request order. A single unknown album id
    /// fails the whole request with NotFound, and no partial list is returned.
    /// </summary>
    public void GetEditInfo(AlbumEditInfoParameters p, ResultCallback<IList<AlbumEditInfo>> cb_result)
    {
      Post((clientcx) =>
      {
        if (!EnsureLoaded(clientcx, cb_result))
          return;

        var ret = new List<AlbumEditInfo>();
        foreach (var albumid in p.Albums)
        {
          LibraryAlbum album = _library.GetAlbumById(albumid);
          if (album is null)
          {
            clientcx.Post(() =>
            {
              cb_result(Status.NotFound);
            });
            return;
          }

          ret.Add(LibraryEditInfo.Compute(_library, album, null));
        }
        clientcx.Post(() =>
        {
          cb_result(ret);
        });
      });
    }

    /// <summary>
    /// Asks the metadata service for albums similar to the album's first source id under the given
    /// profile. It keeps only albums that are recommendable for that profile and not already in the
    /// library. A failed lookup is reported as NotFound.
    /// </summary>
    public void Search(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result)
    {
      Post(async (clientcx) =>
      {
        var ci_result = await _library.State.Metadata.Discover_AlbumSimilarAlbums(_library.State.Metadata.RecommendationContext, album.GetSourceIds().FirstOrDefault(), profileid, ContentPreferencesString);
        if (!ci_result.IsSuccess)
        {
          clientcx.Post(() =>
          {
            cb_result(Status.NotFound);
          });
          return;
        }

        var ret = ci_result.Value.Albums.Where(a => IsRecommendable(profileid, a) && !IsInLibrary(a)).ToDataList();
        clientcx.Post(() =>
        {
          cb_result(new Result<DataList<AlbumLite>>(ret));
        });
      });
    }

  }
}
