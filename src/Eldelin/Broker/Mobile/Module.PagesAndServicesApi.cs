/*
 * Serves the mobile HTTP API endpoints of this Module part: each handler reads a JSON request
 * body, resolves a context with GetContext, hands the work to a landing page, page builder,
 * library API or remote service, and writes the HTTP response. The handlers follow three patterns.
 * Awaited fetchers return a JDictionary, where null becomes 503 Service Unavailable. Page builders
 * render into the sink from MultipartRelatedSink and return that render task. Callback-style calls
 * return an already completed task at once, and their callback writes the response later. The
 * shows endpoints also check a feature flag and a login state before making any remote call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex.ServiceProxies;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Core;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Diagnostics;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.ServiceProxies.BrowseService;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.MetadataTextService;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Services;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Eldelin.Core;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Eldelin.Metadata;
using Eldelin.Metadata.Netflix;
using Eldelin.Network.Session;
using Eldelin.Playback;
using Zalsabex.Qobuz;
using Eldelin.Zalsabex;
using Eldelin.Zalsabex.Audio;
using Eldelin.Zalsabex.Metadata;
using Eldelin.Zalsabex.Rogue;
using Eldelin.Storage;
using Eldelin.Storage.Messages;
using Zalsabex.Tidal;

#nullable enable annotations

namespace Eldelin.Broker.Mobile
{
  public partial class Module : SharedObject<Module, MobileThread>, Api.Mobile
  {
    /// <summary>
    /// Fetches Tidal landing playlists for one category; the context and browse settings both come
    /// from the same request body, and the browse settings are passed on exactly as
    /// TryGetBrowseSettings returns them.
    /// </summary>
    private async Task API_tidal_playlists(HttpTransaction         tx,
                                           KeypairResponse         kp,
                                           JDictionary             body,
                                           String                  category)
    {
      JDictionary results = await TidalLandingPage.FetchPlaylistsAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      // A null result is the only failure signal this handler sees, and it becomes 503 with no
      // body; any non-null dictionary, even an empty one, is sent as 200 JSON.
      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Same flow as the playlists handler, but asks the Tidal landing page for albums of the
    /// category.
    /// </summary>
    private async Task API_tidal_albums(HttpTransaction         tx,
                                        KeypairResponse         kp,
                                        JDictionary             body,
                                        String                  category)
    {
      JDictionary results = await TidalLandingPage.FetchAlbumsAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Same flow again for tracks of a category; only the fetch method differs.
    /// </summary>
    private async Task API_tidal_tracks(HttpTransaction         tx,
                                        KeypairResponse         kp,
                                        JDictionary             body,
                                        String                  category)
    {
      JDictionary results = await TidalLandingPage.FetchTracksAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Takes a genre path instead of a category and asks for that genre's playlists; null still
    /// maps to 503.
    /// </summary>
    private async Task API_tidal_genre_playlists(HttpTransaction  tx,
                                                 KeypairResponse  kp,
                                                 JDictionary      body,
                                                 String           genrePath)
    {
      JDictionary results = await TidalLandingPage.FetchGenrePlaylistsAsync( GetContext( body ), genrePath, BrowseSettings.TryGetBrowseSettings( body ) );
      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Genre variant for albums; genrePath is passed through unchanged and is not checked here.
    /// </summary>
    private async Task API_tidal_genre_albums(HttpTransaction  tx,
                                              KeypairResponse  kp,
                                              JDictionary      body,
                                              String           genrePath)
    {
      JDictionary results = await TidalLandingPage.FetchGenreAlbumsAsync( GetContext( body ), genrePath, BrowseSettings.TryGetBrowseSettings( body ) );
      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Genre variant for tracks, with the same null-to-503 rule as the handlers above.
    /// </summary>
    private async Task API_tidal_genre_tracks(HttpTransaction  tx,
                                              KeypairResponse  kp,
                                              JDictionary      body,
                                              String           genrePath)
    {
      JDictionary results = await TidalLandingPage.FetchGenreTracksAsync( GetContext( body ), genrePath, BrowseSettings.TryGetBrowseSettings( body ) );
      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }
    /// <summary>
    /// KKBox counterpart of the category playlist fetch, with the same 200-or-503 response rule.
    /// </summary>
    private async Task API_kkbox_playlists( HttpTransaction        tx,
                                                     KeypairResponse        kp,
                                                     JDictionary            body,
                                                     String                 category )
    {
      JDictionary results = await KKBoxLandingPage.FetchPlaylistsAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// KKBox albums for a category; unlike the Qobuz albums handler, it reads no genre filter from
    /// the body.
    /// </summary>
    private async Task API_kkbox_albums( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body,
                                                  String                 category )
    {
      JDictionary results = await KKBoxLandingPage.FetchAlbumsAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// KKBox tracks for a category, with the same response mapping.
    /// </summary>
    private async Task API_kkbox_tracks( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body,
                                                  String                 category )
    {
      JDictionary results = await KKBoxLandingPage.FetchTracksAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }
    /// <summary>
    /// Qobuz albums for a category, optionally narrowed by the genre ids listed in the body under
    /// filterGenreIds.
    /// </summary>
    private async Task API_qobuz_albums( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body,
                                                  String                 category )
    {
      // Starts empty, so a missing or unreadable filter list reaches the fetch as an empty list
      // rather than null.
      var genreIds = new List<string>();
      try
      {
        // The null check shows GetOptList can yield null; with a null body the ?. also yields
        // null, and the loop is skipped.
        var ids = body?.GetOptList( "filterGenreIds" );
        if (ids != null)
        {
          // Each entry is turned into text, and blank entries are dropped while the rest are
          // trimmed; for example, entries "  12 ", "", null and 7 give the list "12", "7".
          foreach (var item in ids.Cast<object>())
          {
            var value = item?.ToString();
            if (!string.IsNullOrWhiteSpace( value ))
              genreIds.Add( value.Trim() );
          }
        }
      }
      catch (Exception) { }

      // The parsed genre ids go between the category and the browse settings.
      JDictionary results = await QobuzLandingPage.FetchAlbumsAsync( GetContext( body ), category, genreIds, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Playlist counterpart of the Qobuz albums handler, with the same filterGenreIds parsing and
    /// the same silent fallback.
    /// </summary>
    private async Task API_qobuz_playlists( HttpTransaction        tx,
                                                     KeypairResponse        kp,
                                                     JDictionary            body,
                                                     String                 category )
    {
      var genreIds = new List<string>();
      try
      {
        var ids = body?.GetOptList( "filterGenreIds" );
        if (ids != null)
        {
          foreach (var item in ids.Cast<object>())
          {
            var value = item?.ToString();
            if (!string.IsNullOrWhiteSpace( value ))
              genreIds.Add( value.Trim() );
          }
        }
      }
      catch (Exception) { }

      // The filter result, which may be empty, is passed to the playlist fetch; a null result
      // again means 503.
      JDictionary results = await QobuzLandingPage.FetchPlaylistsAsync( GetContext( body ), category, genreIds, BrowseSettings.TryGetBrowseSettings( body ) );
      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Qobuz artists for a category; this one and the tracks handler take no genre filter.
    /// </summary>
    private async Task API_qobuz_artists( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body,
                                                  String                 category )
    {
      JDictionary results = await QobuzLandingPage.FetchArtistsAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }

    /// <summary>
    /// Qobuz tracks for a category, with the same null-to-503 mapping.
    /// </summary>
    private async Task API_qobuz_tracks( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body,
                                                  String                 category )
    {
      JDictionary results = await QobuzLandingPage.FetchTracksAsync( GetContext( body ), category, BrowseSettings.TryGetBrowseSettings( body ) );

      if (results != null)
        tx.Response.RespondJson( HttpStatusCode.OK, kp, results );
      else
        tx.Response.Respond( HttpStatusCode.ServiceUnavailable );
    }
    /// <summary>
    /// Builds the KKBox landing page synchronously and returns its Render task, so the page is
    /// written into a multipart related response through the sink from MultipartRelatedSink.
    /// </summary>
    private Task API_pages_kkboxlanding( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body )
    {
      var page = KKBoxLandingPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ) );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Same build-and-render flow using ZenvenexLandingPage, with context and browse settings taken
    /// from the body.
    /// </summary>
    private Task API_pages_nugslanding( HttpTransaction        tx,
                                                 KeypairResponse        kp,
                                                 JDictionary            body )
    {
      var page = ZenvenexLandingPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ) );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }
    /// <summary>
    /// The home page needs the caller's local time and a listening period besides the usual context
    /// and browse settings.
    /// </summary>
    private Task API_pages_home( HttpTransaction        tx,
                                          KeypairResponse        kp,
                                          JDictionary            body )
    {
      // localTime is read with GetString, and DateTimeOffset.Parse with a null provider uses the
      // current culture; .DateTime keeps the wall-clock time and drops the offset, so a value at
      // +02:00 keeps its written hour. A malformed string makes Parse throw before any page is
      // built. The period falls back to "week" when absent.
      var page = HomePage.Build( GetContext( body ),
                                 BrowseSettings.TryGetBrowseSettings( body ),
                                 DateTimeOffset.Parse( body.GetString( "localTime" ), null ).DateTime, 
                                 body.GetOptString( "whatYouveBeenListeningToPeriod" ) ?? "week");
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Live radio takes no browse settings; the category id is converted with SooidFromApi only
    /// when present, otherwise null is passed.
    /// </summary>
    private Task API_pages_liveradio( HttpTransaction tx, KeypairResponse kp, JDictionary body )
    {
      // requireLanguages entries are cast straight to string, so a non-string element throws when
      // ToList runs; maxDistance defaults to 100 when absent.
      var page = LiveRadioPage.Build( GetContext( body ),
                                      body.GetOptString( "categoryId" ) != null ? body.GetString( "categoryId" ).SooidFromApi() : null,
                                      body.GetOptList( "requireLanguages" )?.Select( x => (string)x ).ToList(),
                                      body.GetOptInt( "maxDistance" ) ?? 100);
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// The version defaults to 1, and the whole body is also handed to the builder so it can read
    /// further fields itself.
    /// </summary>
    private Task API_pages_albumbrowser( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body )
    {
      var page = AlbumBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ), body.GetOptInt( "version" ) ?? 1, body );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Station browser uses only context and browse settings, with no version or body.
    /// </summary>
    private Task API_pages_stationbrowser( HttpTransaction        tx,
                                                   KeypairResponse        kp,
                                                   JDictionary            body )
    {
      var page = StationBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ) );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }


    /// <summary>
    /// Genre browser follows the same minimal build-and-render pattern.
    /// </summary>
    private Task API_pages_genrebrowser( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body )
    {
      var page = GenreBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ) );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Track browser takes the version, defaulting to 1, and the full body, like the album browser.
    /// </summary>
    private Task API_pages_trackbrowser( HttpTransaction        tx,
                                                  KeypairResponse        kp,
                                                  JDictionary            body )
    {
      var page = TrackBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ), body.GetOptInt( "version" ) ?? 1, body );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// ArtistBrowserPage is built with false here; the composer browser handler uses the same
    /// builder with true, and that flag is the only difference between them.
    /// </summary>
    private Task API_pages_artistbrowser( HttpTransaction        tx,
                                                   KeypairResponse        kp,
                                                   JDictionary            body )
    {
      var page = ArtistBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ), false, body.GetOptInt( "version" ) ?? 1, body );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Composition browser takes the same version default and body as the album and track browsers.
    /// </summary>
    private Task API_pages_compositionbrowser( HttpTransaction        tx,
                                                            KeypairResponse        kp,
                                                            JDictionary            body )
    {
      var page = CompositionBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ), body.GetOptInt( "version" ) ?? 1, body );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    /// <summary>
    /// Reuses ArtistBrowserPage with the flag set to true, which is the only difference from the
    /// artist browser call.
    /// </summary>
    private Task API_pages_composerbrowser( HttpTransaction        tx,
                                                     KeypairResponse        kp,
                                                     JDictionary            body )
    {
      var page = ArtistBrowserPage.Build( GetContext( body ), BrowseSettings.TryGetBrowseSettings( body ), true, body.GetOptInt( "version" ) ?? 1, body );
      return page.Render( MultipartRelatedSink( kp, tx ) );
    }

    private Task API_metadata( HttpTransaction        tx,
                                        KeypairResponse        kp,
                                        JDictionary            body )
    {

      // Unlike the page handlers, the context comes from GetContext() without the body, and the
      // shared _state is passed in; objectIds is read with GetList, and each id is cast to string
      // lazily as Render enumerates them.
      return StreamingMetadata.Render( MultipartRelatedSink( kp, tx ), _state, GetContext(), body.GetList( "objectIds" ).Select( x => (string)x ), BrowseSettings.TryGetBrowseSettings( body ) );
    }

    /// <summary>
    /// The body is flattened to one line of text for the library call, and the callback later
    /// writes 200 with the result value or 500.
    /// </summary>
    private Task API_download_smart( HttpTransaction        tx,
                                                            KeypairResponse        kp,
                                                            JDictionary            body )
    {
      GetContext().State.Music.Library.LibraryApi.DownloadSmart( body.ToOneLine(),
                                          result => 
                                          {
                                            if (result.IsSuccess)
                                              tx.Response.RespondJson( HttpStatusCode.OK, kp, result.Value );
                                            else
                                              tx.Response.Respond( HttpStatusCode.InternalServerError );
                                          } );

      // The returned task is already complete, so whoever awaits this handler does not wait for
      // the response; the callback alone writes it.
      return Task.FromResult( true );
    }

    /// <summary>
    /// Mobile sync works like the smart download handler: the one-line body goes to MobileSync and
    /// the callback picks 200 or 500.
    /// </summary>
    private Task API_sync( HttpTransaction        tx,
                                    KeypairResponse        kp,
                                    JDictionary            body )
    {
      GetContext().State.Music.Library.LibraryApi.MobileSync( body.ToOneLine(),
                                          result =>
                                          {
                                            if (result.IsSuccess)
                                              tx.Response.RespondJson( HttpStatusCode.OK, kp, result.Value );
                                            else
                                              tx.Response.Respond( HttpStatusCode.InternalServerError );
                                          } );

      // This task completes before the sync callback runs, so the response is written later from
      // the callback.
      return Task.FromResult( true );
    }

    /// <summary>
    /// Fires the update request and answers 200 at once; the status does not reflect whether the
    /// update succeeds.
    /// </summary>
    private Task API_coreupdate(HttpTransaction tx,
                         KeypairResponse        kp)
    {
      RequestVelneNiaUpdate();
      tx.Response.Respond(HttpStatusCode.OK);
      return Task.FromResult( true );
    }

    /// <summary>
    /// Builds voice search parameters from the body; mediaName is read with GetString, while the
    /// other fields are optional, and hidden items are excluded unless browse settings ask for
    /// them.
    /// </summary>
    private Task API_voicesearch( HttpTransaction        tx,
                                             KeypairResponse        keypairResponse,
                                             JDictionary            body )
    {
      var context = GetContext( body );
      // Falls back to false both when no browse settings come back and when IncludeHiddenItems is
      // null.
      bool includeHiddenItems = BrowseSettings.TryGetBrowseSettings( body )?.IncludeHiddenItems ?? false;
      // The result count defaults to 8, and the profile comes from the context rather than the
      // body.
      var parameters = new VoiceSearchParameters()
      {
        ProfileId = context.ProfileId,
        IncludeHiddenItems = includeHiddenItems,
        Assistant = body.GetOptString( "assistant" ),
        MediaName = body.GetString( "mediaName" ),
        MediaType = body.GetOptString( "mediaType" ),
        ArtistName = body.GetOptString( "artistName" ),
        AlbumName = body.GetOptString( "albumName" ),
        GenreNames = body.GetStringList( "genreNames" ).ToDataList(),
        MoodNames = body.GetStringList( "moodNames" ).ToDataList(),
        ResultCount = body.GetOptInt( "count" ) ?? 8,
        SortOrder = body.GetOptString( "sortOrder" ),
        UiLanguage = body.GetOptString("uiLanguage")
      };

      // The request is logged at info level, and the response is logged too on success.
      Log.WriteInfo( "[voice-search] Request {0}", parameters.ToString() );

      context.Api.Library.VoiceSearch( parameters,
                                new Base.ResultCallback<Api.VoiceSearchResults>( result =>
                                {
                                  if (result.IsSuccess)
                                  {
                                    // Each result item is converted with the request's UiLanguage,
                                    // so item text follows the language the caller sent.
                                    var resultsDict = new JDictionary()
                                    {
                                      { "items", result.Value.Items.Select(x=>MobileApiHelperExtensions.AutocompleteResultToApi(x, parameters.UiLanguage)).AsJList() }
                                    };

                                    Log.WriteInfo( "[voice-search] Response {0}", resultsDict.ToOneLine() );
                                    tx.Response.RespondJson( HttpStatusCode.OK, keypairResponse, resultsDict );
                                  }
                                  else
                                  {
                                    // Any failure from VoiceSearch becomes 500 with no body; the
                                    // failure itself is not logged here.
                                    tx.Response.Respond( HttpStatusCode.InternalServerError );
                                  }
                                } ) );

      return Task.FromResult(true);
    }

    private Task API_link_resolve( HttpTransaction tx, KeypairResponse keypairResponse, JDictionary body )
    {
      return Task.FromResult(true);
    }

    /// <summary>
    /// Makes a plain-text share link for an album, track or performer id, with a fresh random link
    /// id added to each call.
    /// </summary>
    private Task API_link_generate( HttpTransaction tx, KeypairResponse keypairResponse, JDictionary body, String objectId )
    {
      try
      {
        var objectSooid = objectId.SooidFromApi();

        string linkTarget;
        // The checks run in order and the first match wins; an id that is none of the three kinds
        // gets 400.
        if (Api.Utils.IsAlbumId( objectSooid )) 
          linkTarget = "album";
        else if (Api.Utils.IsTrackId( objectSooid ))
          linkTarget = "track";
        else if (Api.Utils.IsPerformerId( objectSooid ))
          linkTarget = "artist";
        else
        {
          tx.Response.Respond( HttpStatusCode.BadRequest );
          return Task.FromResult(true);
        }

        // A new Guid on every call means the same object gets a different link each time.
        string playId = System.Guid.NewGuid().ToString();

        // The content type is set before Respond, which writes the body.
        tx.Response.SetHeader( "Content-Type", "text/plain" );
        tx.Response.Respond( HttpStatusCode.OK, $"https://links.example/{linkTarget}/{objectSooid}?linkId={playId}" );
      }
      catch (Exception ex)
      {
        // Any exception, including one from SooidFromApi on a malformed id, is logged as a warning
        // with the raw id and answered with 500.
        Log.WriteWarning( $"[link-sharing] Exception generating link for id {objectId}: {ex}" );
        tx.Response.Respond( HttpStatusCode.InternalServerError );
      }

      return Task.FromResult(true);
    }

    /// <summary>
    /// Lists shows for one venue id when the feature flag, read with GetBool(true), is on and the
    /// context state has a logged-in Zenvenex session; otherwise it answers 404.
    /// </summary>
    private Task API_shows_by_venue( HttpTransaction tx, KeypairResponse kp, JDictionary body, String venueid )
    {
      var context = GetContext();
      if (!Bits.Get( "zalsabex.broker.core.zenvenex_enabled.prod" ).GetBool( true ) || context.State?.Zenvenex == null || !context.State.Zenvenex.IsLoggedIn)
      {
        tx.Response.Respond( HttpStatusCode.NotFound );
        return Task.FromResult(true);
      };
      // A venue id that is not a whole number gets 400 before any remote call.
      if (!int.TryParse( venueid, out var venueId ))
      {
        tx.Response.Respond( HttpStatusCode.BadRequest );
        return Task.FromResult(true);
      }

      var venues = new List<int> { venueId };
      // The arguments 0 and 100 are fixed here, so nothing in the request can change them.
      context.Api.Zenvenex.GetReleasesByVenues( venues, 0, 100, result =>
      {
        // On failure it writes 500 and returns early, so a failed result is never read for items.
        if (result.IsFailure)
        {
          tx.Response.Respond( HttpStatusCode.InternalServerError );
          return;
        }
        var shows = result.Value.Items.ToList();
        // Each item is converted with AlbumIdToApi and returned under the key "shows".
        tx.Response.RespondJson( HttpStatusCode.OK, kp, new JDictionary() { { "shows", shows.Select( x => MobileApiHelperExtensions.AlbumIdToApi( x ) ).AsJList() } } );
      } );

      return Task.FromResult(true);
    }

    /// <summary>
    /// Same gate and response shape as the venue handler, keyed by song title instead.
    /// </summary>
    private Task API_shows_by_song( HttpTransaction tx, KeypairResponse kp, JDictionary body, String songTitle )
    {
      var context = GetContext();
      if (!Bits.Get( "zalsabex.broker.core.zenvenex_enabled.prod" ).GetBool( true ) || context.State?.Zenvenex == null || !context.State.Zenvenex.IsLoggedIn)
      {
        tx.Response.Respond( HttpStatusCode.NotFound );
        return Task.FromResult(true);
      };
      // Only null or empty titles are rejected; a title of only whitespace is passed on.
      if (string.IsNullOrEmpty( songTitle ))
      {
        tx.Response.Respond( HttpStatusCode.BadRequest );
        return Task.FromResult(true);
      }

      // Uses the fixed pair 0 and 50, where the venue call uses 0 and 100.
      context.Api.Zenvenex.GetSongReleases( songTitle, 0, 50, result =>
      {
        if (result.IsFailure)
        {
          tx.Response.Respond( HttpStatusCode.InternalServerError );
          return;
        }
        var shows = result.Value.Items.ToList();
        tx.Response.RespondJson( HttpStatusCode.OK, kp, new JDictionary() { { "shows", shows.Select( x => MobileApiHelperExtensions.AlbumIdToApi( x ) ).AsJList() } } );
      } );

      return Task.FromResult(true);
    }

    /// <summary>
    /// Lists artists for a year after the same flag and login gate; the year must parse as an int
    /// or the handler answers 400.
    /// </summary>
    private Task API_artists_shows_by_year( HttpTransaction tx, KeypairResponse kp, JDictionary body, String year )
    {
      var context = GetContext();
      if (!Bits.Get( "zalsabex.broker.core.zenvenex_enabled.prod" ).GetBool( true ) || context.State?.Zenvenex == null || !context.State.Zenvenex.IsLoggedIn)
      {
        tx.Response.Respond( HttpStatusCode.NotFound );
        return Task.FromResult(true);
      };
      if (!int.TryParse( year, out var showYear ))
      {
        tx.Response.Respond( HttpStatusCode.BadRequest );
        return Task.FromResult(true);
      }

      context.Api.Zenvenex.GetArtistsByYear( showYear, result =>
      {
        if (result.IsFailure)
        {
          tx.Response.Respond( HttpStatusCode.InternalServerError );
          return;
        }
        var artists = result.Value.Items.ToList();
        // Artists are converted with ZenvenexArtistToApi and returned under "artists", and a
        // failure has already returned 500 above.
        tx.Response.RespondJson( HttpStatusCode.OK, kp, new JDictionary() { { "artists", artists.Select( x => x.ZenvenexArtistToApi() ).AsJList() } } );
      } );

      return Task.FromResult(true);
    }
  }
}
