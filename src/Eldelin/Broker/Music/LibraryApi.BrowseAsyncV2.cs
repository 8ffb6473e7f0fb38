/*
 * Builds four browse results by combining items from the local library with a browse-service
 * query: works and tracks for a performer, and albums and tracks for a work. Each method takes the
 * entity's first source id and looks up its local library record. It converts the matching local
 * items into LibraryItem form and, unless a bypass condition holds, sends them with the caller's
 * spec to the matching _browse method. A failed service call posts an error result and stops.
 * Otherwise the GroupedBrowser and filter info, both null when bypassed, are used to build a
 * browser object, which is registered with _library.QueryManager and then posted to cb_result
 * through clientcx.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base;

namespace Eldelin.Broker.Music
{
  public partial class LibraryApi : Eldelin.Concurrency.SharedObject<LibraryApi, MediaThread>, Eldelin.Broker.Api.LocalLibrary, Eldelin.Broker.Api.Library
  {
    /// <summary>
    /// Builds the works browser for a performer; results reach the caller only through cb_result,
    /// never through the returned Task.
    /// </summary>
    public async Task PerformerWorksAsyncV2(Eldelin.Concurrency.ClientContext clientcx, Eldelin.Broker.Api.WorkBrowserSpec spec, Eldelin.Broker.Api.PerformerLite performer, Eldelin.Broker.Api.Profile profile, ResultCallback<Eldelin.Broker.Api.PerformerWorksBrowser> cb_result)
    {
      var streaming_context = _library.State.Metadata.StreamingContext;
      // FirstOrDefault yields 0 when the performer has no source ids, and the bypass check below
      // treats 0 as having no service id.
      var performerId = performer.GetSourceIds().FirstOrDefault();
      // Null when the performer is not in the local library; libraryItems then stays empty and the
      // browser is built with a null library record.
      var libraryDb = _library.GetPerformerById(performer, true, false);

      // If we end up creating a browser, this holds our result for remotable view.
      Zalsabex.ServiceProxies.BrowseService.GroupedBrowser browser = null;
      Zalsabex.ServiceProxies.BrowseService.WorkFilterInfo filterInfo = null;
      // Starts as the shared empty array, so the service request never carries a null item list
      // even when no local record exists.
      var libraryItems = EmptyArray<Zalsabex.ServiceProxies.BrowseService.LibraryItem>.Instance;

      if (libraryDb != null)
      {
        // The filter gets a default WorkBrowserSpec instead of spec, so the caller's filter
        // choices do not narrow which local works are collected here.
        var filter = new WorkBrowserLibraryFilter(_library, profile, new Eldelin.Broker.Api.WorkBrowserSpec(), libraryDb);
        libraryItems = _library.Works.Where(x => filter.Accepts(x)).ToBROWSELibraryItems(null);
      }

      // Skips the service when only in-library or favorite items are wanted, when there is no
      // source id, or when there are no streaming collections; for example RequireIsFavorite=true
      // leaves browser and filterInfo null. Unlike the other three methods, RequireIsPlayed is not
      // part of this check.
      var bypass = spec.Filter.RequireInLibrary || spec.Filter.RequireIsFavorite || performerId == 0 || streaming_context.Collections.Count == 0;
      if (!bypass)
      {
        var browser_spec = spec.ToBROWSE();

        var watch = Stopwatch.StartNew();
        // Local items travel inside LibraryInfo together with the streaming context's collections;
        // the id is sent as a string through TinySooid.
        var streaming_browser_result = await _browse.PerformerWorksV2(TinySooid.Get(performerId).ToString(), browser_spec, new Zalsabex.ServiceProxies.BrowseService.LibraryInfo { libraryItems = libraryItems },
            streaming_context.Collections);
        // The elapsed time covers only the awaited service call.
        Log.WriteTrace($"[performer/works] Browser load from service took {watch.ElapsedMilliseconds}ms");
        if (streaming_browser_result.IsSuccess)
        {
          browser = streaming_browser_result.Value;
          filterInfo = streaming_browser_result.Value.filterInfo;
        }
        else
        {
          // The failed service result is wrapped as an error result for the callback, and the
          // return prevents any browser from being built or handed to QueryManager.
          clientcx.Post(() => cb_result(new Result<Eldelin.Broker.Api.PerformerWorksBrowser>(streaming_browser_result)));
          return;
        }
      }

      // Reached both after a successful call and on bypass; on bypass, browser and filterInfo are
      // passed as null.
      var browserResults = new PerformerWorksBrowser(profile, _library, spec, libraryDb, browser, filterInfo);

      // Registration happens before the callback is posted, so the browser is already managed when
      // the client receives it.
      _library.QueryManager.Manage(browserResults);

      clientcx.Post(() => cb_result(browserResults));
    }

    /// <summary>
    /// Builds the albums browser for a work, following the same flow as the performer works method
    /// with an added SortEnv and a second count predicate.
    /// </summary>
    public async Task WorkAlbumsAsyncV2(Eldelin.Concurrency.ClientContext clientcx, Eldelin.Broker.Api.AlbumBrowserSpec spec,
        Eldelin.Broker.Api.WorkLite work, Eldelin.Broker.Api.Profile profile, ResultCallback<Eldelin.Broker.Api.WorkAlbumsBrowser> cb_result)
    {
      var streaming_context = _library.State.Metadata.StreamingContext;

      // One SortEnv built from the spec's language settings is shared by both library filters and
      // the resulting browser.
      var sortEnv = new SortEnv { Language = spec.UiLanguage, LanguagePreferences = spec.LanguagePreferences, Library = _library };

      var workId = work.GetSourceIds().FirstOrDefault();
      var libraryWork = _library.GetWorkById(work, true, false);

      // Unlike the performer works check, RequireIsPlayed also forces the local-only path here.
      var bypass = spec.Filter.RequireInLibrary || spec.Filter.RequireIsPlayed || spec.Filter.RequireIsFavorite || workId == 0 || streaming_context.Collections.Count == 0;

      // If we end up creating a browser, this holds our result for remotable view.
      Zalsabex.ServiceProxies.BrowseService.GroupedBrowser browser = null;
      Zalsabex.ServiceProxies.BrowseService.AlbumFilterInfo filterInfo = null;
      var libraryItems = EmptyArray<Zalsabex.ServiceProxies.BrowseService.LibraryItem>.Instance;

      if (libraryWork != null)
      {
        // Uses a default AlbumBrowserSpec, so the collected set depends on the work and profile
        // rather than on spec's filters.
        var filter = new AlbumBrowserLibraryFilter(_library, profile, new Eldelin.Broker.Api.AlbumBrowserSpec(), null, libraryWork, null, sortEnv);
        // countspec keeps spec's other criteria but has its source and quality require/exclude
        // lists emptied before countfilter is built from it.
        var countspec = spec.Clone();
        countspec.Filter.RequireSources.Clear();
        countspec.Filter.ExcludeSources.Clear();
        countspec.Filter.RequireQualities.Clear();
        countspec.Filter.ExcludeQualities.Clear();
        var countfilter = new AlbumBrowserLibraryFilter(_library, profile, countspec, null, libraryWork, null, sortEnv);
        // Albums accepted by filter become LibraryItems, and countfilter is passed as the second
        // predicate so each album is also tested under spec without source and quality limits.
        libraryItems = _library.Albums.Where(x => filter.Accepts(x))
            .ToBROWSELibraryItems(null, album => countfilter.Accepts(album));
      }

      if (!bypass)
      {
        var browser_spec = spec.ToBROWSE();

        var watch = Stopwatch.StartNew();
        // Besides the local items and collections, this call also sends the spec's language
        // preferences and ContentPreferencesString.
        var streaming_browser_result = await _browse.WorkAlbumsV2(TinySooid.Get(workId).ToString(), browser_spec, new Zalsabex.ServiceProxies.BrowseService.LibraryInfo { libraryItems = libraryItems },
                   sortEnv.LanguagePreferences, streaming_context.Collections, this.ContentPreferencesString);
        Log.WriteTrace($"[work/albums] Browser load from service took {watch.ElapsedMilliseconds}ms");
        if (streaming_browser_result.IsSuccess)
        {
          browser = streaming_browser_result.Value;
          filterInfo = streaming_browser_result.Value.filterInfo;
        }
        else
        {
          // Posts the wrapped failure and returns without building or registering a
          // WorkAlbumsBrowser.
          clientcx.Post(() => cb_result(new Result<Eldelin.Broker.Api.WorkAlbumsBrowser>(streaming_browser_result)));
          return;
        }
      }

      // sortEnv is passed on so the browser uses the same language settings as the filters above.
      var browserResults = new WorkAlbumsBrowser(profile, _library, spec, libraryWork, browser, filterInfo, sortEnv);
      _library.QueryManager.Manage(browserResults);
      clientcx.Post(() => cb_result(browserResults));
    }

    /// <summary>
    /// Builds the tracks browser for a work; it also works out whether any local item is a complete
    /// performance.
    /// </summary>
    public async Task WorkTracksAsyncV2(Eldelin.Concurrency.ClientContext clientcx, Eldelin.Broker.Api.TrackBrowserSpec spec, Eldelin.Broker.Api.WorkLite work, Eldelin.Broker.Api.Profile profile, ResultCallback<Eldelin.Broker.Api.WorkTracksBrowser> cb_result)
    {
      var streaming_context = _library.State.Metadata.StreamingContext;
      var sortEnv = new SortEnv { Language = spec.UiLanguage, LanguagePreferences = spec.LanguagePreferences, Library = _library };
      var workId = work.GetSourceIds().FirstOrDefault();
      var libraryWork = _library.GetWorkById(work, true, false);

      var bypass = spec.Filter.RequireInLibrary || spec.Filter.RequireIsPlayed || spec.Filter.RequireIsFavorite || workId == 0 || streaming_context.Collections.Count == 0;

      // If we end up creating a browser, this holds our result for remotable view.
      Zalsabex.ServiceProxies.BrowseService.GroupedBrowser browser = null;
      Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo filterInfo = null;
      var hasComplete = false;
      var libraryItems = EmptyArray<Zalsabex.ServiceProxies.BrowseService.LibraryItem>.Instance;

      if (libraryWork != null)
      {
        // The positional false is the same flag that the performer tracks method passes by name as
        // studioWork.
        var filter = new TrackBrowserLibraryFilter(_library, profile, new Eldelin.Broker.Api.TrackBrowserSpec(), null, libraryWork, false);
        var countspec = spec.Clone();
        countspec.Filter.RequireSources.Clear();
        countspec.Filter.ExcludeSources.Clear();
        countspec.Filter.RequireQualities.Clear();
        countspec.Filter.ExcludeQualities.Clear();
        var countfilter = new TrackBrowserLibraryFilter(_library, profile, countspec, null, libraryWork, false);
        // Each accepted track goes through MapTrackToPrimaryAlbum before conversion; track.Title
        // is the first selector and countfilter the second predicate.
        libraryItems = _library.Tracks.Where(x => filter.Accepts(x))
            .Select(t => MapTrackToPrimaryAlbum(t)).ToBROWSELibraryItems(track => track.Title, track => countfilter.Accepts(track));
        // True if at least one local item has isCompletePerformance set to true, with null counted
        // as false; it stays false when the work is not in the library.
        hasComplete = libraryItems.Any(x => x.isCompletePerformance.GetValueOrDefault());
      }

      if (!bypass)
      {
        var browser_spec = spec.ToBROWSE();
        // Grouping is forced to None whatever the caller's spec requested.
        browser_spec.Grouping = Zalsabex.ServiceProxies.BrowseService.TrackGrouping.None;

        var watch = Stopwatch.StartNew();
        var streaming_browser_result = await _browse.WorkTracksV2(TinySooid.Get(workId).ToString(), browser_spec, new Zalsabex.ServiceProxies.BrowseService.LibraryInfo { libraryItems = libraryItems },
                   sortEnv.LanguagePreferences, streaming_context.Collections, this.ContentPreferencesString);
        Log.WriteTrace($"[work/tracks] Browser load from service took {watch.ElapsedMilliseconds}ms");
        if (streaming_browser_result.IsSuccess)
        {
          browser = streaming_browser_result.Value;
          filterInfo = streaming_browser_result.Value.filterInfo;
        }
        else
        {
          // Posts the wrapped failure and returns before any WorkTracksBrowser exists.
          clientcx.Post(() => cb_result(new Result<Eldelin.Broker.Api.WorkTracksBrowser>(streaming_browser_result)));
          return;
        }
      }

      // hasComplete comes only from local items, not from the service response.
      var browserResults = new WorkTracksBrowser(profile, _library, spec, libraryWork, browser, filterInfo, hasComplete, sortEnv);
      _library.QueryManager.Manage(browserResults);
      clientcx.Post(() => cb_result(browserResults));
    }

    /// <summary>
    /// Builds the tracks browser for a performer in two layers: an optional browser over the
    /// service result, wrapped by the browser that is returned.
    /// </summary>
    public async Task PerformerTracksAsyncV2(Eldelin.Concurrency.ClientContext clientcx, Eldelin.Broker.Api.TrackBrowserSpec spec, Eldelin.Broker.Api.PerformerLite performer, Eldelin.Broker.Api.Profile profile, Base.ResultCallback<Eldelin.Broker.Api.PerformerTracksBrowser> cb_result)
    {
      var streaming_context = _library.State.Metadata.StreamingContext;
      var performerId = performer.GetSourceIds().FirstOrDefault();
      var libraryPerformer = _library.GetPerformerById(performer, true, false);

      var bypass = spec.Filter.RequireInLibrary || spec.Filter.RequireIsPlayed || spec.Filter.RequireIsFavorite || performerId == 0 || streaming_context.Collections.Count == 0;


      // If we end up creating a browser, this holds our result for remotable view.
      Zalsabex.ServiceProxies.BrowseService.GroupedBrowser browser = null;
      Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo filterInfo = null;
      var hasComplete = false;
      var libraryItems = EmptyArray<Zalsabex.ServiceProxies.BrowseService.LibraryItem>.Instance;

      if (libraryPerformer != null)
      {
        // The filter is tied to the library performer and uses a default spec, so the caller's
        // filters do not narrow the local tracks collected.
        var filter = new TrackBrowserLibraryFilter(_library, profile, new Eldelin.Broker.Api.TrackBrowserSpec(), null, libraryPerformer, studioWork: false);
        var countspec = spec.Clone();
        countspec.Filter.RequireSources.Clear();
        countspec.Filter.ExcludeSources.Clear();
        countspec.Filter.RequireQualities.Clear();
        countspec.Filter.ExcludeQualities.Clear();
        var countfilter = new TrackBrowserLibraryFilter(_library, profile, countspec, null, libraryPerformer, studioWork: false);
        libraryItems = _library.Tracks.Where(x => filter.Accepts(x))
          .Select(t => MapTrackToPrimaryAlbum(t)).ToBROWSELibraryItems(track => track.Title, track => countfilter.Accepts(track));
        hasComplete = libraryItems.Any(x => x.isCompletePerformance.GetValueOrDefault());
      }

      if (!bypass)
      {
        var browser_spec = spec.ToBROWSE();
        var watch = Stopwatch.StartNew();

        // Unlike the work tracks call, this one sends no language preferences and leaves the
        // spec's grouping unchanged.
        var streaming_browser_result = await _browse.PerformerTracksV2(TinySooid.Get(performerId).ToString(), browser_spec, new Zalsabex.ServiceProxies.BrowseService.LibraryInfo { libraryItems = libraryItems },
            streaming_context.Collections, this.ContentPreferencesString);

        Log.WriteTrace($"[performer/tracks] Browser load from service took {watch.ElapsedMilliseconds}ms");

        if (streaming_browser_result.IsSuccess)
        {
          browser = streaming_browser_result.Value;
          filterInfo = streaming_browser_result.Value.filterInfo;
        }
        else
        {
          // Posts the wrapped failure and returns, so neither browser layer is built.
          clientcx.Post(() => cb_result(new Result<Eldelin.Broker.Api.PerformerTracksBrowser>(streaming_browser_result)));
          return;
        }

      }

      // Stays null on bypass, and the outer browser then receives only libraryItems and local
      // state.
      PerformerTracksBrowser streamingBrowser = null;

      if (browser != null)
      {
        // A missing itemsChanged becomes 0 through GetValueOrDefault.
        var browserLastUpdate = browser.itemsChanged.GetValueOrDefault();
        // Only -1 is treated as invalid: it is logged and replaced with 0, while any other value
        // passes through unchanged.
        if (browserLastUpdate == -1)
        {
          Log.WriteError("[PerformerTracksAsync] Received browser with invalid value for ItemsChanged!");
          browserLastUpdate = 0;
        }

        // The inner browser receives the collections, the local items, the service browser and the
        // checked update value.
        streamingBrowser = new PerformerTracksBrowser(_library, spec, profile, streaming_context.Collections, performer, libraryItems, browser, filterInfo, browserLastUpdate, hasComplete);
      }

      // This outer browser is the one registered and returned, holding the inner browser (or null)
      // alongside libraryItems and hasComplete.
      var browserResults = new PerformerTracksBrowser(profile, _library, spec, performer, streamingBrowser, libraryItems, filterInfo, hasComplete);
      _library.QueryManager.Manage(browserResults);
      clientcx.Post(() => cb_result(browserResults));
    }
  }
}
