/*
 * Adds media to a profile's library, deletes or moves play history, and builds library exports:
 * inline CSV strings, registered CSV byte handles, Excel bytes and Soundiiz CSV files. Public
 * methods check their arguments on the caller's thread, then Post the work to the owning thread,
 * where EnsureLoaded gates every use of _library. Results go back through clientcx.Post, so
 * callbacks run on the client context, while argument errors are reported directly and
 * synchronously. Soundiiz exports resolve each requested id against local lites first, fetch the
 * rest from the metadata service in one batch, then emit results in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;


namespace Zalsabex.Broker.Music
{
  using Profile = Zalsabex.Broker.Api.Profile;
  public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
  {
    #region LocalLibrary client

    public void AddToLibrary(Profile profile, IEnumerable<TrackBase> tracks)
    {
      // A null sequence is ignored without any callback or error.
      if (tracks == null) return;
      // SelectRefIds runs inside the posted closure, so the caller's sequence is enumerated on the
      // owning thread after this method has returned.
      Post(() => _AddToLibrary(profile, SelectRefIds(tracks, x => x.TrackId), null));
    }

    public void AddToLibrary(Profile profile, IEnumerable<AlbumBase> albums)
    {
      if (albums == null) return;
      Post(() => _AddToLibrary(profile, SelectRefIds(albums, x => x.AlbumId), null));
    }

    public void AddToLibrary(Profile profile, IEnumerable<long> mediaids)
    {
      // Unlike the other overloads, mediaids is not null-checked here and is passed straight
      // through.
      Post(() => _AddToLibrary(profile, mediaids, null));
    }

    #endregion

    #region Library client

    /// <summary>
    /// Explicit interface member: yields null instead of a manager when EnsureLoaded reports the
    /// library is not loaded.
    /// </summary>
    Playlists Zalsabex.Broker.Api.Library.Playlists { get { return EnsureLoaded() ? _library.PlaylistManager : null; } }

    public void DeleteHistory(IEnumerable<HistoryPlayBase> plays)
    {
      if (plays == null) return;
      // ToArray reads the (BrokerId, HistoryPlayId) pairs now, on the caller's thread, so the
      // posted delete does not enumerate the caller's sequence later.
      var playids = SelectRefIds(plays, x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
      Post(() => _library.DeletePlays(playids));
    }

    public void DeleteHistory(IEnumerable<HistoryPlay> plays)
    {
      if (plays == null) return;
      var playids = SelectRefIds(plays, x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
      Post(() => _library.DeletePlays(playids));
    }

    public void DeleteHistory(System.Sooid profileid)
    {
      // Removes plays by profile, converting the id to the profile guid form DeletePlays takes.
      Post(() => _library.DeletePlays(profileid.ToProfileGuid()));
    }

    public void MoveHistory(IEnumerable<HistoryPlayBase> plays, Profile profile, Base.ResultCallback cb_result)
    {
      if (plays == null || profile == null)
      {
        // Argument failure is reported synchronously on the caller's thread, not through the
        // client context.
        cb_result(new Base.Result(Base.Status.InvalidArgument, "got null plays or profile parameter in MoveHistory"));
        return;
      }
      var playids = SelectRefIds(plays, x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
      Post((clientcx) =>
      {
        _library.MovePlays( playids, profile.ProfileId.ToProfileGuid() );
        // Success is posted back only after MovePlays has returned on the owning thread.
        clientcx.Post(() => cb_result(Base.Status.Success));
      });
    }

    public void DeleteHistory()
    {
      // Uses the parameterless DeletePlays overload, with no play or profile filter supplied.
      Post(() => _library.DeletePlays());
    }

    #endregion

    #region CSV dumps

    /// <summary>
    /// Maps database formats to dump media types; Aiff and Wav both map to Raw__WAV, and any format
    /// not listed throws InvalidOperationException.
    /// </summary>
    Eldelin.Msg.Music.Dump.MediaFileType _Convert(MusicDb.FileFormat format)
    {
      switch (format)
      {
        case MusicDb.FileFormat.Mp3: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__MP3;
        case MusicDb.FileFormat.Wav: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__WAV;
        case MusicDb.FileFormat.Aiff: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__WAV;
        case MusicDb.FileFormat.Alac: return Eldelin.Msg.Music.Dump.MediaFileType.Alac;
        case MusicDb.FileFormat.Flac: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__FLAC;
        case MusicDb.FileFormat.Aac: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__AAC;
        case MusicDb.FileFormat.Wma: return Eldelin.Msg.Music.Dump.MediaFileType.Wma;
        case MusicDb.FileFormat.Dff: return Eldelin.Msg.Music.Dump.MediaFileType.DsdIff;
        case MusicDb.FileFormat.Opus: return Eldelin.Msg.Music.Dump.MediaFileType.Opus;
        case MusicDb.FileFormat.Vorbis: return Eldelin.Msg.Music.Dump.MediaFileType.OggVorbis;
        case MusicDb.FileFormat.Hls: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__HLS;
        case MusicDb.FileFormat.Tidal: return Eldelin.Msg.Music.Dump.MediaFileType.TidalStreaming;
        case MusicDb.FileFormat.Deezer: return Eldelin.Msg.Music.Dump.MediaFileType.Deezer;
        default: throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Generates the whole track CSV in memory and returns it as a string only if it fits the
    /// inline limit.
    /// </summary>
    public void DumpTracksCSV(Base.ResultCallback<string> cb_result)
    {
      Post(clientcx =>
      {
        // When EnsureLoaded returns false this method posts nothing further itself.
        if (!EnsureLoaded(clientcx, cb_result)) return;
        try
        {
          var csv = CSVDump.GenerateTracks(_library);
          // The limit is checked in UTF-8 bytes, not characters: 1000 characters that each need
          // two bytes count as 2000 against MaxInlineExportBytes.
          int bytes = System.Text.Encoding.UTF8.GetByteCount(csv);
          if (bytes > MaxInlineExportBytes)
          {
            // An oversized CSV is discarded and only QuotaExceeded reaches the caller.
            clientcx.Post(() => cb_result(Base.Status.QuotaExceeded));
            return;
          }
          clientcx.Post(() => cb_result(csv));
        }
        catch (Exception ex)
        {
          // Any exception from generation is logged under this method's name and reported as
          // UnexpectedError.
          ExportLog.WriteException("DumpTracksCSV", ex);
          clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
        }
      });
    }

    /// <summary>
    /// Same flow as DumpTracksCSV, generating album rows instead.
    /// </summary>
    public void DumpAlbumsCSV(Base.ResultCallback<string> cb_result)
    {
      Post(clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;
        try
        {
          var csv = CSVDump.GenerateAlbums(_library);
          int bytes = System.Text.Encoding.UTF8.GetByteCount(csv);
          if (bytes > MaxInlineExportBytes)
          {
            clientcx.Post(() => cb_result(Base.Status.QuotaExceeded));
            return;
          }
          clientcx.Post(() => cb_result(csv));
        }
        catch (Exception ex)
        {
          ExportLog.WriteException("DumpAlbumsCSV", ex);
          clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
        }
      });
    }

    #endregion

    #region Excel Dumps
    public bool SupportsStreamedCsvExport { get { return true; } }
    /// <summary>
    /// Streamed alternative to the inline dumps: no size check is applied, and the bytes are
    /// registered for retrieval through the returned handle.
    /// </summary>
    public void RequestCsvExport(CsvExportSpec spec, Base.ResultCallback<CsvExportHandle> cb_result)
    {
      if (spec == null) { cb_result(new Base.Result<CsvExportHandle>(Base.Status.InvalidArgument, "got null spec parameter in RequestCsvExport")); return; }
      // Rejects both kinds set (true == true) and neither set (false == false); only one true flag
      // passes.
      if (spec.Tracks == spec.Albums)
      {
        cb_result(new Base.Result<CsvExportHandle>(Base.Status.InvalidArgument, "RequestCsvExport spec must select exactly one kind"));
        return;
      }
      // The flag is read now, so changes to spec after this call do not affect which kind is
      // generated.
      var wantTracks = spec.Tracks;
      Post(clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;
        try
        {
          var csv = wantTracks ? CSVDump.GenerateTracks(_library) : CSVDump.GenerateAlbums(_library);
          // The CSV is stored as UTF-8 bytes together with a matching content type.
          var handle = ExportRegistry.Register(Encoding.UTF8.GetBytes(csv), "text/csv; charset=utf-8");
          clientcx.Post(() => cb_result(handle));
        }
        catch (Exception ex)
        {
          ExportLog.WriteException("RequestCsvExport", ex);
          clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
        }
      });
    }

    public bool SupportsDumpToExcel2 { get { return true; } }
    /// <summary>
    /// ExcelDump delivers its bytes through a callback; that callback applies the checks and posts
    /// the result to the client context.
    /// </summary>
    public void DumpToExcel2(
      Zalsabex.Broker.Api.DumpToExcelSpec spec,
      Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result)
    {
      Post(clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;
        ExcelDump.DumpToExcel(
          _library,
          _state.Metadata,
          spec,
          new Base.Callback<byte[]>(xls =>
          {
            // A null workbook is reported as NotFound.
            if (xls == null) { clientcx.Post(() => cb_result(Base.Status.NotFound)); return; }
            // Workbooks larger than MaxInlineXlsBytes are dropped and reported as QuotaExceeded.
            if (xls.Length > MaxInlineXlsBytes) { clientcx.Post(() => cb_result(Base.Status.QuotaExceeded)); return; }
            var result = new Zalsabex.Broker.Api.DumpToExcelResult { Data = xls, FileExtension = ".xlsx" };
            clientcx.Post(() => cb_result(result));
          }));
      });
    }

    /// <summary>
    /// After the load check this method reports NotFound for every spec; DumpToExcel2 does the
    /// actual export.
    /// </summary>
    public void DumpToExcel(Zalsabex.Broker.Api.DumpToExcelSpec spec, Base.ResultCallback<byte[]> cb_result)
    {
      Post(clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;
        clientcx.Post(() => cb_result(Base.Status.NotFound));
      });
    }
    #endregion

    #region Soundiiz

    public void DumpTracksSoundiiz(IList<TrackBase> tracks, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result)
    {
      if (tracks == null)
      {
        cb_result(new Base.Result<DumpToExcelResult>(Base.Status.InvalidArgument, "got null tracks parameter in DumpTracksSoundiiz"));
        return;
      }

      Post(async clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;

        // Each lite is stored under its library TrackId and under each of its source ids, so an
        // input id matching any of them resolves to the same entry.
        var tracksbyid = new Dictionary<long, TrackLite>();
        var load_queue = new List<long>();
        foreach (var track in SkipNullBatchElements(tracks))
        {
          var lite = _library.GetTrackLite(track.TrackId);
          ExportLog.WriteDebug("[soundiiz][track] track: {0}, missing? {1}", track.TrackId, lite == null);
          if (lite != null)
          {
            tracksbyid[lite.TrackId] = lite;
            foreach (var srcid in lite.GetSourceIds())
            {
              ExportLog.WriteDebug("[soundiiz][track]     sourceid: {0}", srcid);
              tracksbyid[srcid] = lite;
            }
          }
          else
          {
            // Ids with no local lite are queued for a single batch lookup from the metadata
            // service.
            load_queue.Add(track.TrackId);
          }
        }

        if (load_queue.Count > 0)
        {
          // If the lookup fails, the queued ids stay unresolved and are left out of the output
          // without an error.
          var res = await _state.Metadata.GetTrackLitesAsync(load_queue.Select(x => TinySooid.Get(x)), null, ContentPreferencesString);
          if (res.IsSuccess)
          {
            foreach (var track in res.Value)
            {
              ExportLog.WriteDebug("[soundiiz][track] track from metadataservice: {0}", track);
              // Service results are keyed only by their source ids, so a queued id resolves only
              // when it appears among a returned track's source ids.
              foreach (var srcid in track.GetSourceIds())
              {
                ExportLog.WriteDebug("[soundiiz][track]     sourceid: {0}", srcid);
                tracksbyid[srcid] = track;
              }
            }
          }
        }

        var tracklist = new List<TrackLite>();
        // The second pass keeps the caller's order and repeats duplicates. Example: input [5, 9,
        // 5], 5 found locally, 9 missing and the lookup failing, gives [lite5, lite5].
        foreach (var track in SkipNullBatchElements(tracks))
        {
          ExportLog.WriteDebug("[soundiiz][track] track lookup for output: {0}", track.TrackId);
          TrackLite outtrack;
          if (tracksbyid.TryGetValue(track.TrackId, out outtrack))
            tracklist.Add(outtrack);
        }

        // The generated CSV is wrapped as a result with a .csv extension and posted to the client
        // context.
        SoundiizDump.DumpTracks(_library, tracklist, csv =>
        {
          var ret = new DumpToExcelResult() { Data = csv, FileExtension = ".csv" };
          clientcx.Post(() => cb_result(ret));
        });
      });
    }

    public void DumpAlbumsSoundiiz(IList<AlbumBase> albums, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result)
    {
      if (albums == null)
      {
        cb_result(new Base.Result<DumpToExcelResult>(Base.Status.InvalidArgument, "got null albums parameter in DumpAlbumsSoundiiz"));
        return;
      }

      Post(async clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;

        // Same two-pass resolution as for tracks, keyed by AlbumId and the albums' source ids.
        var albumsbyid = new Dictionary<long, AlbumLite>();
        var load_queue = new List<long>();
        foreach (var album in SkipNullBatchElements(albums))
        {
          var lite = _library.GetAlbumLite(album.AlbumId);
          if (lite != null)
          {
            albumsbyid[lite.AlbumId] = lite;
            foreach (var srcid in lite.GetSourceIds())
              albumsbyid[srcid] = lite;
          }
          else
          {
            load_queue.Add(album.AlbumId);
          }
        }

        if (load_queue.Count > 0)
        {
          // Album lookups pass ContentPreferencesString, as the track lookup does.
          var res = await _state.Metadata.GetAlbumLitesAsync(load_queue.Select(x => TinySooid.Get(x)), null, ContentPreferencesString);
          if (res.IsSuccess)
          {
            foreach (var album in res.Value)
            {
              foreach (var srcid in album.GetSourceIds())
                albumsbyid[srcid] = album;
            }
          }
        }

        var albumlist = new List<AlbumLite>();
        foreach (var album in SkipNullBatchElements(albums))
        {
          AlbumLite outalbum;
          // Albums that resolved neither locally nor from the service are omitted from the list.
          if (albumsbyid.TryGetValue(album.AlbumId, out outalbum))
            albumlist.Add(outalbum);
        }

        SoundiizDump.DumpAlbums(_library, albumlist, csv =>
        {
          var ret = new DumpToExcelResult() { Data = csv, FileExtension = ".csv" };
          clientcx.Post(() => cb_result(ret));
        });
      });
    }

    public void DumpPerformersSoundiiz(IList<PerformerBase> performers, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result)
    {
      if (performers == null)
      {
        cb_result(new Base.Result<DumpToExcelResult>(Base.Status.InvalidArgument, "got null performers parameter in DumpPerformersSoundiiz"));
        return;
      }

      Post(async clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;

        // Same two-pass resolution applied to performers.
        var performersbyid = new Dictionary<long, PerformerLite>();
        var load_queue = new List<long>();
        foreach (var performer in SkipNullBatchElements(performers))
        {
          var lite = _library.GetPerformerLite(performer.PerformerId);
          if (lite != null)
          {
            performersbyid[lite.PerformerId] = lite;
            foreach (var srcid in lite.GetSourceIds())
              performersbyid[srcid] = lite;
          }
          else
          {
            load_queue.Add(performer.PerformerId);
          }
        }

        if (load_queue.Count > 0)
        {
          // Unlike the track and album lookups, this call does not pass ContentPreferencesString.
          var res = await _state.Metadata.GetPerformerLitesAsync(load_queue.Select(x => TinySooid.Get(x)), null);
          if (res.IsSuccess)
          {
            foreach (var performer in res.Value)
            {
              foreach (var srcid in performer.GetSourceIds())
                performersbyid[srcid] = performer;
            }
          }
        }

        var performerlist = new List<PerformerLite>();
        foreach (var performer in SkipNullBatchElements(performers))
        {
          PerformerLite outperformer;
          // Output follows input order; unresolved performers are skipped.
          if (performersbyid.TryGetValue(performer.PerformerId, out outperformer))
            performerlist.Add(outperformer);
        }

        SoundiizDump.DumpPerformers(_library, performerlist, csv =>
        {
          var ret = new DumpToExcelResult() { Data = csv, FileExtension = ".csv" };
          clientcx.Post(() => cb_result(ret));
        });
      });
    }

    public void DumpPlaylistSoundiiz(Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result)
    {
      if (playlist == null)
      {
        cb_result(new Base.Result<DumpToExcelResult>(Base.Status.InvalidArgument, "got null playlist parameter in DumpPlaylistSoundiiz"));
        return;
      }

      Post(clientcx =>
      {
        if (!EnsureLoaded(clientcx, cb_result)) return;

        // The playlist supplies its items through a callback, and the export is built from those
        // items instead of from library lites.
        playlist.GetItemsForPlayback(null, res =>
        {
          if (!res.IsSuccess)
          {
            // A failed item fetch is reported as UnexpectedError; the underlying status is not
            // passed on.
            clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
            return;
          }
          // Tracks are taken in playlist order and are not resolved through the library or the
          // metadata service.
          var tracklist = res.Value.Select(x => x.Track).ToList();
          SoundiizDump.DumpTracks(_library, tracklist, csv =>
          {
            var ret = new DumpToExcelResult() { Data = csv, FileExtension = ".csv" };
            clientcx.Post(() => cb_result(ret));
          });
        });
      });
    }

    #endregion

  }
}
