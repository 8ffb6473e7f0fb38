/*
 * Routes each mobile API HTTP request to a handler by its path and method, after a connectivity
 * gate and optional request logging. HandleRequest builds one RequestScope per request, and most
 * branches hand one of its methods to Authorize; portverify and playback instead go straight to
 * the module's API_ methods with the text after their prefix. The if/else chain is checked top to
 * bottom and the first hit wins. So exact routes such as /tracks/match, /link/resolve and
 * /download/smart, and the /playback/info/ prefix, must stay above the broader prefixes that also
 * match them. Unmatched requests get 404, JSON errors 400, and other errors 500.
 */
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
    /// This is the root HTTP request handler for the module. The path is the request's path below
    /// the mobile API's root, without its query string, so query parameters never affect which
    /// handler is chosen.
    /// </summary>
    private async Task HandleRequest(HttpTransaction tx, string path)
    {
      // One scope per request carries the module, the transaction and the path, and its methods
      // are the handlers chosen below. This is why the branches can pass them as method groups
      // without repeating these arguments. It is built before the connectivity check, so it exists
      // even for requests that are refused with 503.
      var scope = new RequestScope(this, tx, path);

      // While the module is flagged as not connectible, every path and method gets 503 before any
      // routing or info logging of the request, so no handler runs.
      if (!this._isConnectible)
      {
        // Logged as a warning together with the path, so refused requests stand apart from the
        // normal info-level request entries in the log.
        this.Log.WriteWarning(path + " => ServiceUnavailable");
        tx.Response.Respond(HttpStatusCode.ServiceUnavailable);
        // Returning here skips both the GZip setting and the try block, so this 503 is sent
        // outside the error handlers below and any exception from Respond reaches the caller.
        return;
      }

      // Paths that start with any entry of _nologprefix are not logged; the comparison is ordinal
      // and so case-sensitive. For example, if it held "/playback/", a request for "/playback/x"
      // would not be logged while "/pages/home" would. If the collection is empty, Any returns
      // false, so every path is logged.
      if (!_nologprefix.Any(x => path.StartsWith(x, StringComparison.Ordinal)))
      {
        // Written before dispatch, so the entry appears even when the chosen handler later throws
        // or the path turns out to be unknown.
        this.Log.WriteInfo("GOT HTTP API " + path);
      }

      // Set before dispatch, so any body written through tx.Response after this point, whether
      // from a handler or from the error branches below, is marked for GZip compression.
      tx.Response.GZipContent = true;

      // Routing and every awaited handler run inside this try. An exception thrown by Authorize or
      // any handler therefore ends in one of the catch blocks below instead of escaping
      // HandleRequest.
      try
      {
        // Exact routes compare the whole path with ==, while object routes use StartsWith on a
        // prefix, which leaves the rest of the path, such as an id after "/albums/", for the
        // handler to read from the scope. Some prefixes are split by method: GET "/albums/1"
        // reaches ObjectAlbum and POST "/albums/1" reaches ObjectAlbumV2. Every branch also checks
        // the method, so a request with any other method falls through to NotFound.
        if (path == "/hello" && tx.Request.Method == HttpMethod.Post)
        {
          // Handlers are not called directly here. Each one is passed to Authorize together with
          // the transaction, and awaiting that call completes the request before the method
          // returns.
          await Authorize(tx, scope.Hello);
        }
        else if (path == "/profiles" && tx.Request.Method == HttpMethod.Get)
        {
          // /profiles is routed only for GET, while /hello and every /pages route are routed only
          // for POST.
          await Authorize(tx, scope.Profiles);
        }

        else if (path == "/pages/album" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Albums);
        else if (path == "/pages/show" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Show);
        else if (path == "/pages/artist" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Artist);
        else if (path == "/pages/search" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Search);
        else if (path == "/pages/searchlanding" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.SearchLanding);
        else if (path == "/pages/instantsearch" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.InstantSearch);
        else if (path == "/pages/mix" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Mix);
        else if (path == "/pages/playlist" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Playlist);
        else if (path == "/pages/folderbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FolderBrowser);
        else if (path == "/pages/folderdetails" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FolderItems);
        else if (path == "/pages/station" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Station);
        else if (path == "/pages/genre" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Genre);
        else if (path == "/pages/landing-page/qobuz" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.QobuzLandingPage);
        else if (path == "/pages/landing-page/tidal" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalLandingPage);
        else if (path == "/pages/landing-page/tidal/genre" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalLandingPageGenreBrowser);
        else if (path == "/pages/landing-page/tidal/mood" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalLandingPageMoodBrowser);
        else if (path.StartsWith("/tidal/mixes/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetMixes);
        else if (path.StartsWith("/tidal/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetPlaylist);
        else if (path.StartsWith("/tidal/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetAlbum);
        else if (path.StartsWith("/tidal/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetTracks);
        else if (path.StartsWith("/tidal/genre/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetGenrePlaylists);
        else if (path.StartsWith("/tidal/genre/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetGenreAlbums);
        else if (path.StartsWith("/tidal/genre/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TidalGetGenreTracks);
        else if (path == "/pages/landing-page/kkbox" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.KkboxLandingPage);
        else if (path.StartsWith("/kkbox/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.KkboxGetPlaylist);
        else if (path.StartsWith("/kkbox/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.KkboxGetAlbum);
        else if (path.StartsWith("/kkbox/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.KkboxGetTracks);

        else if (path.StartsWith("/qobuz/albums/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.QobuzGetAlbum);
        else if (path.StartsWith("/qobuz/playlists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.QobuzGetPlaylist);
        else if (path.StartsWith("/qobuz/artists/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.QobuzGetArtist);
        else if (path.StartsWith("/qobuz/tracks/") && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.QobuzGetTracks);
        else if (path == "/pages/landing-page/zenvenex" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ZenvenexLandingPage);

        else if (path == "/pages/home" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Home);
        else if (path == "/pages/composition" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Composition);
        else if (path == "/pages/genrebrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.GenreBrowser);
        else if (path == "/pages/stationbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.StationBrowser);
        else if (path == "/pages/liveradio" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.LiveRadioBrowse);
        else if (path == "/pages/albumbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.AlbumBrowser);
        else if (path == "/pages/trackbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.TrackBrowser);
        else if (path == "/pages/artistbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.ArtistBrowser);
        else if (path == "/pages/composerbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.ComposerBrowser);
        else if (path == "/pages/compositionbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.CompositionBrowser);

        else if (path == "/focus/albumbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.FocusAlbumBrowser);

        else if (path == "/focus/albumbrowser/artists" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusAlbumBrowserArtists);

        else if (path == "/focus/albumbrowser/labels" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusAlbumBrowserLabels);

        else if (path == "/focus/trackbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.FocusTrackBrowser);

        else if (path == "/focus/trackbrowser/artists" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusTrackBrowserArtists);

        else if (path == "/focus/artistbrowser" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.FocusArtistBrowser);

        else if (path == "/focus/artistbrowser/countries" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusArtistBrowserCountries);

        else if (path == "/focus/composerbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusComposerBrowser);

        else if (path == "/focus/composerbrowser/countries" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusComposerBrowserCountries);
        else if (path == "/focus/composerbrowser/birthplaces" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusComposerBrowserBirthplaces);
        else if (path == "/focus/composerbrowser/deathplaces" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusComposerBrowserDeathplaces);

        else if (path == "/focus/compositionbrowser" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusCompositionBrowser);
        else if (path == "/focus/compositionbrowser/instrumentations" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusCompositionBrowserInstrumentations);
        else if (path == "/focus/compositionbrowser/forms" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusCompositionBrowserForms);
        else if (path == "/focus/compositionbrowser/composers" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.FocusCompositionBrowserComposers);

        else if (path == "/browse/artist/albums" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseArtistAlbums);
        else if (path == "/browse/artist/shows" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseArtistShows);
        else if (path == "/browse/artist/recordings" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseArtistRecordings);
        else if (path == "/browse/artist/compositions" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseArtistCompositions);
        else if (path == "/browse/composition/albums" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseCompositionAlbums);
        else if (path == "/browse/composition/recordings" && tx.Request.Method == HttpMethod.Post)
          await this.Authorize(tx, scope.BrowseCompositionRecordings);
        else if (path == "/sync" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Sync);
        else if (path == "/download/smart" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.DownloadSmart);
        else if (path == "/metadata" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Metadata);
        else if (path == "/tracks/match" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.TracksMatch);
        else if (path == "/search/voice" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.VoiceSearch);
        else if (path == "/link/resolve" && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.LinkResolve);
        else if (path.StartsWith("/mixes/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectMix);
        else if (path.StartsWith("/mixes/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectMixV2);
        else if (path.StartsWith("/playlists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectPlaylist);
        else if (path.StartsWith("/playlists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectPlaylistV2);
        else if (path.StartsWith("/albums/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectAlbum);
        else if (path.StartsWith("/albums/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectAlbumV2);
        else if (path.StartsWith("/tracks/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectTrack);
        else if (path.StartsWith("/tracks/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectTrackV2);
        else if (path.StartsWith("/tracks", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectTracksPost);
        else if (path.StartsWith("/compositions/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectComposition);
        else if (path.StartsWith("/artists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectArtist);
        else if (path.StartsWith("/artists/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectArtistV2);
        else if (path.StartsWith("/stations/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectStation);
        else if (path.StartsWith("/genres/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectGenre);
        else if (path.StartsWith("/folder", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.ObjectFolderV2);
        else if (path.StartsWith("/contentlocation", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectContentLocation);
        else if (path.StartsWith("/files", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ObjectFiles);
        else if (path.StartsWith("/portverify/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await this.API_portverify(tx, path.Substring("/portverify/".Length));
        else if (path.StartsWith("/playback/info/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.PlaybackInfo);
        else if (path.StartsWith("/playback/", StringComparison.Ordinal) && (tx.Request.Method == HttpMethod.Get || tx.Request.Method == HttpMethod.Head))
          await this.API_playback(tx, path.Substring("/playback/".Length));
        else if (path.StartsWith("/download/", StringComparison.Ordinal) && (tx.Request.Method == HttpMethod.Get || tx.Request.Method == HttpMethod.Post))
          await Authorize(tx, scope.Download);
        else if (path.StartsWith("/radio/session/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.Radio);
        else if (path.StartsWith("/coreupdate", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.CoreUpdate);
        else if (path.StartsWith("/link/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Post)
          await Authorize(tx, scope.LinkGenerate);
        else if (path.StartsWith("/shows/venue/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ShowsByVenue);
        else if (path.StartsWith("/shows/song/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ShowsBySong);
        else if (path.StartsWith("/shows/artists/by_year/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ArtistsShowsByYear);
        else if (path.StartsWith("/shows/by_artist/", StringComparison.Ordinal) && tx.Request.Method == HttpMethod.Get)
          await Authorize(tx, scope.ShowsByArtist);
        else
        {
          // Reached only when no branch matched both the path and the method. A known path sent
          // with the wrong method, such as GET "/pages/home", therefore also gets 404 rather than
          // a method-specific status.
          this.Log.WriteWarning(path + " => NotFound");
          // The 404 is sent from inside the try, so a failure while responding falls to the
          // general catch below.
          tx.Response.Respond(HttpStatusCode.NotFound);
        }
      }
      catch (JSONException exn)
      {
        // The inner try guards the reply itself: if sending the 400 throws, that exception is
        // discarded so it cannot escape HandleRequest.
        try
        {
          // A JSONException from routing or any handler is answered with 400 and the exception's
          // message as the text. This catch is placed ahead of the general one, so such errors
          // never become a 500.
          tx.Response.Respond(HttpStatusCode.BadRequest, exn.Message);
        }
        catch { }
      }
      catch (Exception err)
      {
        // Any other exception is logged through string concatenation, which calls ToString and so
        // records its type, message and stack trace before the 500 is attempted.
        Log.WriteWarning("Error in HTTP request: " + err);
        // Guarded for the same reason as the 400 case: a failure while sending the error reply is
        // swallowed and does not propagate.
        try
        {
          // The 500 is sent with only a status code and none of the exception text, so the details
          // of the failure are recorded only in the log entry above.
          tx.Response.Respond(HttpStatusCode.InternalServerError);
        }
        catch { }
      }
    }

  }
}
