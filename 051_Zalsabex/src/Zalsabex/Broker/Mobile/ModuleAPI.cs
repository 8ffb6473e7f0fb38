namespace Zalsabex.Broker.Mobile
{
  using System;
  using System.Collections.Concurrent;
  using System.Linq;
  using System.Threading.Tasks;
  using Base;
  using Zalsabex.Broker.Api;
  using Zalsabex;
  using Zalsabex.Concurrency;
  using Zalsabex.Http;
  using HttpMethod = Zalsabex.Http.HttpMethod;
  using Zalsabex.JSONExtensions;
  using Zalsabex.Logging;
  using System;
  using Zalsabex.ServiceProxies.DiscoveryService;
  using Zalsabex.ServiceProxies.MelveTro;
  using Zalsabex;

  /// <summary>
  /// This is the "mobile API" module. Several built in API calls, as well as
  /// proxies for the MobileService protocol.
  /// </summary>
  public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
  {
    /// <summary>
    /// This is the root HTTP request handler for the module.
    /// </summary>
    private async Task HandleRequest(HttpTransaction tx)
    {
      // Routing below matches on the path without its query string, so query parameters never
      // affect which handler is chosen.
      var path = tx.Request.Path;

      // This check comes before any logging or routing, so while the module is not connectible
      // every request, known or unknown, gets the same reply and reaches no handler.
      if (!this._isConnectible)
      {
        // Refused requests are always logged as warnings, even for paths in _nologprefix, since
        // the prefix filter below is not reached.
        this.Log.WriteWarning(path + " => ServiceUnavailable");
        tx.Response.Respond(HttpStatusCode.ServiceUnavailable);
        return;
      }

      // Paths starting with any prefix in _nologprefix skip the info line. The comparison is
      // ordinal, so case and culture do not change which paths are filtered.
      if (!_nologprefix.Any(x => path.StartsWith(x, StringComparison.Ordinal)))
      {
        this.Log.WriteInfo("GOT HTTP API " + path);
      }

      // Compression is switched on before dispatch so every handler's response, including error
      // replies written below, goes out with GZip content enabled.
      tx.Response.GZipContent = true;

      // Handlers run inside this try so a JSON parse failure maps to BadRequest and any other
      // exception maps to InternalServerError, and nothing escapes to the caller.
      try
      {
        // Routes are tested top to bottom and the first match wins, so order matters wherever one
        // pattern covers another. Exact paths such as "/tracks/match", "/download/smart" and
        // "/link/resolve" come before the "/tracks/", "/download/" and "/link/" prefixes, and
        // "/playback/info/" before "/playback/". Without that order they would reach the wrong
        // handler. "/tracks/" is tested before the looser "/tracks" prefix, so only POSTs whose
        // path has no slash after "tracks" (for example "/tracks" or "/tracksX") reach
        // GetTrackArt. The same prefix can map to different handlers by method: GET on "/mixes/"
        // returns art and POST queries info. Every route goes through Authorize except
        // "/portverify/" and "/playback/", whose handlers get the remainder of the path after the
        // prefix. For example "/playback/abc" passes "abc". When adding a route, put it above any
        // broader prefix that would also match it.
        if (path == "/hello" && tx.Request.Method == HttpMethod.Post)
        {
          // The handler is passed to Authorize rather than called directly, so it runs only if the
          // request passes authorization.
          await Authorize(tx, Hello);
        }
        else if (path == "/profiles" && tx.Request.Method == HttpMethod.Get)
        {
          // Only GET is accepted here. A POST to "/profiles" matches no route and falls through to
          // NotFound, not MethodNotAllowed.
          await Authorize(tx, Profiles);
        }

        else if (path == "/pages/album" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Albums);
        else if (path == "/pages/show" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Show);
        else if (path == "/pages/artist" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Artist);
        else if (path == "/pages/search" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Search);
        else if (path == "/pages/searchlanding" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, SearchLanding);
        else if (path == "/pages/instantsearch" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, InstantSearch);
        else if (path == "/pages/mix" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Mix);
        else if (path == "/pages/playlist" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Playlist);
        else if (path == "/pages/folderbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, FolderBrowser);
        else if (path == "/pages/folderdetails" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, FolderItems);
        else if (path == "/pages/station" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Station);
        else if (path == "/pages/genre" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Genre);
        else if (path == "/pages/landing-page/qobuz" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QobuzLandingPage);
        else if (path == "/pages/landing-page/tidal" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalLandingPage);
        else if (path == "/pages/landing-page/tidal/genre" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalLandingPageGenreBrowser);
        else if (path == "/pages/landing-page/tidal/mood" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalLandingPageMoodBrowser);
        else if (path.StartsWith("/tidal/mixes/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetMixes);
        else if (path.StartsWith("/tidal/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetPlaylist);
        else if (path.StartsWith("/tidal/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetAlbum);
        else if (path.StartsWith("/tidal/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetTracks);
        else if (path.StartsWith("/tidal/genre/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetGenrePlaylists);
        else if (path.StartsWith("/tidal/genre/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetGenreAlbums);
        else if (path.StartsWith("/tidal/genre/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TidalGetGenreTracks);
        else if (path == "/pages/landing-page/kkbox" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, KkboxLandingPage);
        else if (path.StartsWith("/kkbox/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, KkboxGetPlaylist);
        else if (path.StartsWith("/kkbox/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, KkboxGetAlbum);
        else if (path.StartsWith("/kkbox/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, KkboxGetTracks);

        else if (path.StartsWith("/qobuz/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QobuzGetAlbum);
        else if (path.StartsWith("/qobuz/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QobuzGetPlaylist);
        else if (path.StartsWith("/qobuz/artists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QobuzGetArtist);
        else if (path.StartsWith("/qobuz/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QobuzGetTracks);
        else if (path == "/pages/landing-page/zenvenex" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ZenvenexLandingPage);

        else if (path == "/pages/home" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Home);
        else if (path == "/pages/composition" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Composition);
        else if (path == "/pages/genrebrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, GenreBrowser);
        else if (path == "/pages/stationbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, StationBrowser);
        else if (path == "/pages/liveradio" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, LiveRadioBrowse);
        else if (path == "/pages/albumbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, AlbumBrowser);
        else if (path == "/pages/trackbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, TrackBrowser);
        else if (path == "/pages/artistbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, ArtistBrowser);
        else if (path == "/pages/composerbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, ComposerBrowser);
        else if (path == "/pages/compositionbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, CompositionBrowser);

        else if (path == "/focus/albumbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, AlbumBrowser);

        else if (path == "/focus/albumbrowser/artists" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, AlbumBrowserArtistFacets);

        else if (path == "/focus/albumbrowser/labels" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, AlbumBrowserLabelFacets);

        else if (path == "/focus/trackbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, TrackBrowser);

        else if (path == "/focus/trackbrowser/artists" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, TrackBrowserArtistFacets);

        else if (path == "/focus/artistbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, ArtistBrowser);

        else if (path == "/focus/artistbrowser/countries" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ArtistBrowserCountryFacets);

        else if (path == "/focus/composerbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ComposerBrowser);

        else if (path == "/focus/composerbrowser/countries" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ComposerBrowserCountryFacets);
        else if (path == "/focus/composerbrowser/birthplaces" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ComposerBrowserBirthplaceFacets);
        else if (path == "/focus/composerbrowser/deathplaces" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, ComposerBrowserDeathplaceFacets);

        else if (path == "/focus/compositionbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, CompositionBrowser);
        else if (path == "/focus/compositionbrowser/instrumentations" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, CompositionBrowserInstrumentationsFacets);
        else if (path == "/focus/compositionbrowser/forms" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, CompositionBrowserFormsFacets);
        else if (path == "/focus/compositionbrowser/composers" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, CompositionBrowserComposerFacets);

        else if (path == "/browse/artist/albums" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, AlbumsForArtistSubsearch);
        else if (path == "/browse/artist/shows" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, ShowsForArtistSubsearch);
        else if (path == "/browse/artist/recordings" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, RecordingsForArtistSubsearch);
        else if (path == "/browse/artist/compositions" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, CompositionsForArtistBrowse);
        else if (path == "/browse/composition/albums" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, AlbumsForCompositionSubsearch);
        else if (path == "/browse/composition/recordings" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, RecordingsForCompositionSubsearch);
        else if (path == "/sync" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Sync);
        else if (path == "/download/smart" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, SmartDownload);
        else if (path == "/metadata" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, Metadata);
        else if (path == "/tracks/match" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, MatchTrack);
        else if (path == "/search/voice" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, VoiceSearch);
        else if (path == "/link/resolve" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, LinkResolve);
        else if (path.StartsWith("/mixes/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetMixArt);
        else if (path.StartsWith("/mixes/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QueryMixInfo);
        else if (path.StartsWith("/playlists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetPlaylistArt);
        else if (path.StartsWith("/playlists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QueryPlaylistInfo);
        else if (path.StartsWith("/albums/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetAlbumArt);
        else if (path.StartsWith("/albums/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QueryAlbumInfo);
        else if (path.StartsWith("/tracks/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, QueryTracksArtwork);
        else if (path.StartsWith("/tracks/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QueryTrackInfo);
        else if (path.StartsWith("/tracks", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, GetTrackArt);
        else if (path.StartsWith("/compositions/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, QueryCompositionInfo);
        else if (path.StartsWith("/artists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, QueryArtistInfo);
        else if (path.StartsWith("/artists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, QueryArtistInfo);
        else if (path.StartsWith("/stations/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, QueryStationInfo);
        else if (path.StartsWith("/genres/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetGenreImage);
        else if (path.StartsWith("/folder", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, GetFolderArt);
        else if (path.StartsWith("/contentlocation", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetContentLocationArt);
        else if (path.StartsWith("/files", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetFilesArt);
        else if (path.StartsWith("/portverify/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await this.API_portverify(tx, path.Substring("/portverify/".Length));
        else if (path.StartsWith("/playback/info/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, PlaybackInfo);
        else if (path.StartsWith("/playback/", StringComparison.Ordinal) && (tx.Request.Method == HttpMethod.Get || tx.Request.Method == HttpMethod.Head))
          await this.API_playback(tx, path.Substring("/playback/".Length));
        else if (path.StartsWith("/download/", StringComparison.Ordinal) && (tx.Request.Method == HttpMethod.Get || tx.Request.Method == HttpMethod.Post))
          await Authorize(tx, GetDownload);
        else if (path.StartsWith("/radio/session/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, RadioPlayback);
        else if (path.StartsWith("/coreupdate", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, CoreUpdateHandler);
        else if (path.StartsWith("/link/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, GetLinkUrl);
        else if (path.StartsWith("/shows/venue/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetVenueArt);
        else if (path.StartsWith("/shows/song/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetShowArt);
        else if (path.StartsWith("/shows/artists/by_year/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetArtistsByYearArt);
        else if (path.StartsWith("/shows/by_artist/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, GetArtistShowsArt);
        else
        {
          // Any path or method pair not matched above ends here, including a known path sent with
          // the wrong method.
          this.Log.WriteWarning(path + " => NotFound");
          // NotFound is returned instead of an exception, so unmatched requests never reach the
          // catch blocks.
          tx.Response.Respond(HttpStatusCode.NotFound);
        }
      }
      catch (JSONException exn)
      {
        // This clause must stay ahead of the general Exception clause. C# rejects a more specific
        // catch placed after a broader one, and putting it second would also turn malformed input
        // into a server error.
        try
        {
          // The exception message goes back to the client as the reply body. These failures are
          // not logged, unlike the general case below.
          tx.Response.Respond(HttpStatusCode.BadRequest, exn.Message);
        }
        catch { }
      }
      catch (Exception err)
      {
        // The whole exception, with its stack trace, is logged. The client receives only the bare
        // status code.
        Log.WriteWarning("Error in HTTP request: " + err);
        // Sending the error reply can itself throw. Swallowing that keeps a failed reply from
        // escaping this method.
        try
        {
          // No detail is sent with the status, so internal error text never reaches the client.
          tx.Response.Respond(HttpStatusCode.InternalServerError);
        }
        catch { }
      }
    }

  }
}
