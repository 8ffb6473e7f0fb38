/*
 * Serves the mobile "focus" browse requests for tracks, performers, composers and works. Each
 * handler reads a JSON body, builds ordering and criteria from BrowseSettings, and awaits an
 * optional "focusCriteria" dictionary to adjust those criteria. It then asks the library API for a
 * disposable query-info object scoped to the caller's profile. From that object it either
 * serializes the whole result or pulls one histogram, sorted by descending count, into the JSON
 * response. When TryGetResult returns false the handler does nothing more, and every read from the
 * query info happens inside its using block, before disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Base;
using Messaging;

using Zalsabex.Audio;
using Zalsabex.Broker.Api;


using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MelveTro;

namespace Zalsabex.Broker.Mobile
{
public partial class Module :
  SharedObject< Module, MobileThread >, Zalsabex.Broker.Api.Mobile
{
  /// <summary>
  /// Returns a histogram of performer entries for the tracks matching the criteria. The optional
  /// "category" field picks among performers, production and composers.
  /// </summary>
  async Task API_focus_trackbrowser_artists( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );

    // Artist and composer name ordering are set independently, so a client can sort performers by
    // last name while leaving composers as they are.
    var ordering =
      new TrackQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new TrackQueryCriteria
      {
        Ordering = ordering,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    // Criteria are built from settings first, then handed to the helper together with the context.
    // Anything the helper writes lands on top of the settings-derived values. A missing key, or a
    // value that is not a dictionary, leaves the criteria untouched. The await matters: the query
    // below must see the finished criteria.
    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await TrackQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    // The query info is requested for the profile resolved from the body's context, so results are
    // limited to that profile's library.
    var resultQueryInfo = await cx.Api.Library.GetTrackQueryInfo( cx.Profile.ProfileId, criteria );

    // When the query-info lookup fails, TryGetResult writes the error response.
    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_trackbrowser_artists->GetTrackQueryInfo" ) )
    {
      // The query info is disposable and is read only inside this block, including the early
      // return for a bad category, so it is released on every path out.
      using( var queryInfo = resultQueryInfo.Value )
      {
        // A null filter is passed to the getter unchanged; only the log line substitutes "(none)"
        // for it.
        var textFilter = body.GetString( "textFilter" );
        // An absent category falls back to "performers", so older clients that never send the
        // field still get a result.
        var category = body.GetOptString( "category" ) ?? "performers";
        Log.WriteInfo( "API_focus_trackbrowser_artists: category=" + category + ", textFilter=" + ( textFilter ?? "(none)" ) );

        // The three getters share one signature (text filter plus callback), so a single delegate
        // lets everything after the switch ignore which category was chosen.
        Action< string, ResultCallback< IList< HistogramItem< PerformerLite > > > > action;
        switch( category )
        {
          case "performers":
            action = queryInfo.GetPerformers;
            break;
          case "production":
            action = queryInfo.GetProduction;
            break;
          case "composers":
            action = queryInfo.GetComposers;
            break;
          default:
            action = null;
            break;
        }

        // An unrecognized value such as "labels" is rejected with 400 and no body. The query info
        // has already been fetched at this point, so the lookup cost is paid even for bad
        // requests.
        if( action == null )
        {
          Log.WriteWarning( "API_focus_trackbrowser_artists: unknown category '" + category + "'" );
          tx.Response.Respond( HttpStatusCode.BadRequest );
          return;
        }

        // Taskify turns the callback-style getter into an awaitable result, letting the failure
        // check below use IsSuccess instead of inspecting callback arguments.
        var resultHItems =
          await BrokerApiExtensions.Taskify< IList< HistogramItem< PerformerLite > > >( callback => action( textFilter, callback ) );

        // A failed histogram fetch is not reported to the client. It becomes an empty list, and
        // the response below still goes out with status OK.
        var items = resultHItems.IsSuccess
                      ? resultHItems.Value
                      : new List< HistogramItem< PerformerLite > >();

        Log.WriteInfo( $"API_focus_trackbrowser_artists: {category} returned {items.Count} items" );

        // Sorting by descending count puts the most frequent entries first. OrderByDescending is
        // stable, so counts 3, 7, 3 come out as 7, 3, 3, with the two 3s keeping the getter's
        // order. Performer items need the context and settings to serialize, unlike the string
        // histograms elsewhere.
        var jitems = items.OrderByDescending( p => p.Count ).ToList().ToJsonList( cx, settings );

        Log.WriteInfo( $"API_focus_trackbrowser_artists: responding with {jitems.Count} JSON items" );

        // The list is flattened to a single line before sending, as is done for every histogram
        // response here.
        tx.Response.RespondJson( HttpStatusCode.OK, kp, ( jitems ).ToOneLine() );
      }
    }
  }

  /// <summary>
  /// Returns the full performer query info serialized, limited to performers flagged as main
  /// performers. The composer browser uses the same serializer with true as its last argument.
  /// </summary>
  async Task API_focus_artistbrowser( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );

    var ordering =
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsMainPerformer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };
    
    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await PerformerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_artistbrowser->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        // False is the argument that separates this call from the composer browser's otherwise
        // identical ToJson call.
        var jresult = queryInfo.ToJson( cx, settings, false );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, jresult );
      }
    }
  }

  /// <summary>
  /// Same criteria as the artist browser, but the answer is a country histogram instead of the full
  /// query info.
  /// </summary>
  async Task API_focus_artistbrowser_countries( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );

    var ordering = 
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsMainPerformer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await PerformerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_artistbrowser_countries->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        var textFilter = body.GetString( "textFilter" );
        Log.WriteInfo( "API_focus_artistbrowser_countries: textFilter=" + ( textFilter ?? "(none)" ) );

        // Country histograms are keyed by plain strings, so the parameterless ToJsonList is used
        // below rather than the context-aware overload.
        var resultHItems =
          await BrokerApiExtensions.Taskify< IList< HistogramItem< string > > >( callback => queryInfo.GetCountries( textFilter, callback ) );

        // As with the other histograms, a failed fetch yields an empty OK response rather than an
        // error status.
        var items = resultHItems.IsSuccess
                      ? resultHItems.Value
                      : new List< HistogramItem< string > >();

        Log.WriteInfo( $"API_focus_artistbrowser_countries: returned {items.Count} items" );

        var jitems = items.OrderByDescending( p => p.Count ).ToList().ToJsonList();

        Log.WriteInfo( $"API_focus_artistbrowser_countries: responding with {jitems.Count} JSON items" );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, ( jitems ).ToOneLine() );
      }
    }
  }

  /// <summary>
  /// Composer counterpart of the artist browser. It sets RequireIsComposer instead of
  /// RequireIsMainPerformer and fills focus criteria through the composer helper.
  /// </summary>
  async Task API_focus_composerbrowser( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );
    // This local holds the same value as settings.OrderComposersByLastFirstName; it is only a copy
    // used in the ordering below.
    var lastFirstName = settings.OrderComposersByLastFirstName;

    var ordering =
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = lastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsComposer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await ComposerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_composerbrowser->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        // True is the only argument that differs from the artist browser's ToJson call.
        var jresult = queryInfo.ToJson( cx, settings, true );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, jresult );
      }
    }
  }

  /// <summary>
  /// Country histogram over composers. It differs from the artist-country handler only in
  /// RequireIsComposer and the composer criteria helper.
  /// </summary>
  async Task API_focus_composerbrowser_countries( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );

    var ordering =
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsComposer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await ComposerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_composerbrowser_countries->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        var textFilter = body.GetString( "textFilter" );
        Log.WriteInfo( "API_focus_composerbrowser_countries: textFilter=" + ( textFilter ?? "(none)" ) );

        // The same GetCountries call as the artist variant; the composer restriction comes
        // entirely from the criteria used to build the query info.
        var resultHItems =
          await BrokerApiExtensions.Taskify< IList< HistogramItem< string > > >( callback => queryInfo.GetCountries( textFilter, callback ) );

        var items = resultHItems.IsSuccess
                      ? resultHItems.Value
                      : new List< HistogramItem< string > >();

        Log.WriteInfo( $"API_focus_composerbrowser_countries: returned {items.Count} items" );

        var jitems = items.OrderByDescending( p => p.Count ).ToList().ToJsonList();

        Log.WriteInfo( $"API_focus_composerbrowser_countries: responding with {jitems.Count} JSON items" );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, ( jitems ).ToOneLine() );
      }
    }
  }
  
  /// <summary>
  /// Birthplace histogram over composers. The setup matches the composer browser, and the result is
  /// one string histogram instead of the full query info.
  /// </summary>
  async Task API_focus_composerbrowser_birthplaces( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );
    var lastFirstName = settings.OrderComposersByLastFirstName;

    var ordering =
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = lastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsComposer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await ComposerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_composerbrowser_birthplaces->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        var textFilter = body.GetString( "textFilter" );
        Log.WriteInfo( "API_focus_composerbrowser_birthplaces: textFilter=" + ( textFilter ?? "(none)" ) );

        // GetBirthPlaces takes the same filter-and-callback shape as GetCountries, so the wrap,
        // fallback and sort match the country handlers.
        var resultHItems =
          await BrokerApiExtensions.Taskify< IList< HistogramItem< string > > >( callback => queryInfo.GetBirthPlaces( textFilter, callback ) );

        var items = resultHItems.IsSuccess
                      ? resultHItems.Value
                      : new List< HistogramItem< string > >();

        Log.WriteInfo( $"API_focus_composerbrowser_birthplaces: returned {items.Count} items" );

        // Entries with the highest counts come first, with ties kept in the order the query info
        // returned them.
        var jitems = items.OrderByDescending( p => p.Count ).ToList().ToJsonList();

        Log.WriteInfo( $"API_focus_composerbrowser_birthplaces: responding with {jitems.Count} JSON items" );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, ( jitems ).ToOneLine() );
      }
    }
  }

  /// <summary>
  /// Death-place histogram over composers, built exactly like the birthplace handler apart from the
  /// getter it calls.
  /// </summary>
  async Task API_focus_composerbrowser_deathplaces( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );
    var lastFirstName = settings.OrderComposersByLastFirstName;

    var ordering =
      new PerformerQueryOrdering
      {
        OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
        OrderComposersByLastFirstName = lastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new PerformerQueryCriteria
      {
        Ordering = ordering,
        RequireIsComposer = true,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };

    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      await ComposerQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    var resultQueryInfo = await cx.Api.Library.GetPerformerQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_composerbrowser_deathplaces->GetPerformerQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        var textFilter = body.GetString( "textFilter" );
        Log.WriteInfo( "API_focus_composerbrowser_deathplaces: textFilter=" + ( textFilter ?? "(none)" ) );

        // An unmatched or null filter is passed straight to GetDeathPlaces; any filtering happens
        // there.
        var resultHItems =
          await BrokerApiExtensions.Taskify< IList< HistogramItem< string > > >( callback => queryInfo.GetDeathPlaces( textFilter, callback ) );

        var items = resultHItems.IsSuccess
                      ? resultHItems.Value
                      : new List< HistogramItem< string > >();

        Log.WriteInfo( $"API_focus_composerbrowser_deathplaces: returned {items.Count} items" );

        var jitems = items.OrderByDescending( p => p.Count ).ToList().ToJsonList();

        Log.WriteInfo( $"API_focus_composerbrowser_deathplaces: responding with {jitems.Count} JSON items" );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, ( jitems ).ToOneLine() );
      }
    }
  }

  /// <summary>
  /// Browses works instead of people. WorkQueryOrdering has a single name-order flag, and it takes
  /// the composer preference, not the artist one.
  /// </summary>
  async Task API_focus_compositionbrowser( HttpTransaction tx, KeypairResponse kp, JDictionary body )
  {
    var cx = GetContext( body );
    var settings = new BrowseSettings( body );

    var ordering =
      new WorkQueryOrdering
      {
        OrderByLastFirstName = settings.OrderComposersByLastFirstName,
        AlbumDatePreference = settings.OrderAlbumsByDate
      };

    var criteria =
      new WorkQueryCriteria
      {
        Ordering = ordering,
        IncludeHidden = settings.IncludeHiddenItems,
        UiLanguage = settings.UiLanguage,
        LanguagePreferences = settings.LocalizationLanguages
      };
    
    if( body.ContainsKey( "focusCriteria" ) && body[ "focusCriteria" ] is JDictionary feedback )
    {
      // Works use their own criteria helper, so focus keys understood by the performer or composer
      // helpers may not apply here.
      await CompositionQueryCriteriaHelpers.PopulateFromDictionary( feedback, criteria, cx );
    }

    // Works come from a separate query-info call, and its result is serialized by a different
    // extension class than performers.
    var resultQueryInfo = await cx.Api.Library.GetWorkQueryInfo( cx.Profile.ProfileId, criteria );

    if( TryGetResult( tx, resultQueryInfo, out _, "API_focus_compositionbrowser->GetWorkQueryInfo" ) )
    {
      using( var queryInfo = resultQueryInfo.Value )
      {
        // The extension method is invoked in static form. The work serializer takes no flag,
        // unlike the performer ToJson calls above.
        var jresult = CompositionQueryInfoExtensions.ToJson( queryInfo, cx, settings );

        tx.Response.RespondJson( HttpStatusCode.OK, kp, jresult );
      }
    }
  }
}
}
