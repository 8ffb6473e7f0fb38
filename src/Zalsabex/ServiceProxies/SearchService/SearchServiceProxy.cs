/*
 * Wraps the search service's HTTP endpoints in three proxy classes built on a shared base proxy.
 * Each method builds a relative path and query string, escaping caller text with
 * Uri.EscapeDataString. It then hands the path to the base Get, Post or GetJSON, along with
 * collections, a content-preferences string and a cancellation token where the method has them.
 * All three constructors pass the same default base URL and service name, and each sets a
 * 15-second RequestTimeout after the base constructor has run. GetIdsFromSearchResult turns an
 * untyped JSON result into a list of ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using Base;
using Zalsabex.ServiceProxies.InternetRadioService;
using Base;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.SearchService;

public class SearchServiceProxy : MetadataService2.BaseProxy
{
    /// <summary>
    /// These static fields are shared by every instance. The constructor passes the base lambdas
    /// that read these fields rather than their current values, so each read sees the field as it
    /// is at that moment.
    /// </summary>
    public static string OverrideBaseUrl;
    public static string Environment;
    public static string DefaultUrlParam;

    /// <summary>
    /// Static and set to true by every constructor call, so once any SearchServiceProxy exists,
    /// every Search request sends trace=true.
    /// </summary>
    private static bool RequestTrace;

    public SearchServiceProxy(string baseurl = null, int protocolVersion = 1)
        : base("https://search.audioservice.example/", protocolVersion, "searchservice", () => OverrideBaseUrl, () => Environment, baseurl, getdefaulturlparam: () => DefaultUrlParam)
    {
        RequestTimeout = TimeSpan.FromSeconds(15);
        RequestTrace = true;
    }

    public Task<Result<SearchResultsContainer>> Search(string terms, int count = 50, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
    {
        // Example: Search("bach cello", 20) builds "search?q=bach%20cello&count=20&trace=true".
        // bool.ToString yields "True", which is why the value is lowercased.
        var w = $"search?q={Uri.EscapeDataString(terms)}&count={count}&trace={RequestTrace.ToString().ToLowerInvariant()}";
        return Get<SearchResultsContainer>(w, collections, ctok, contentPreferences);
    }

    public Task<Result<ApiSearchResponse>> Search2(string terms, int count = 50, IList<string> collections = null, string contentPreferences = null, ApiSearchRequest apiSearchRequest = null, CancellationToken ctok = default)
    {
        var w = $"search2?q={Uri.EscapeDataString(terms)}&count={count}";
        // A null request is replaced with an empty one, so a body is always posted. The search
        // text still goes in the URL, not the body. Search3 and the two instant searches follow
        // the same pattern.
        return Post<ApiSearchResponse>(w, apiSearchRequest ?? new ApiSearchRequest(), collections, ctok, contentPreferences: contentPreferences);
    }

    public Task<Result<ApiInstantSearchResponse>> InstantSearch2(string terms, int count = 10, IList<string> collections = null, string contentPreferences = null, ApiSearchRequest apiSearchRequest = null, CancellationToken ctok = default)
    {
        var w = $"instantsearch2?q={Uri.EscapeDataString(terms)}&count={count}";
        return Post<ApiInstantSearchResponse>(w, apiSearchRequest ?? new ApiSearchRequest(), collections, ctok, contentPreferences: contentPreferences);
    }

    public Task<Result<ApiSearchResponse>> Search3(string terms, int count = 50, IList<string> collections = null, string contentPreferences = null, ApiSearch3Request apiSearchRequest = null, CancellationToken ctok = default)
    {
        var w = $"search3?q={Uri.EscapeDataString(terms)}&count={count}";
        return Post<ApiSearchResponse>(w, apiSearchRequest ?? new ApiSearch3Request(), collections, ctok, contentPreferences: contentPreferences);
    }

    public Task<Result<ApiInstantSearchResponse>> InstantSearch3(string terms, int count = 10, IList<string> collections = null, string contentPreferences = null, ApiSearch3Request apiSearchRequest = null, CancellationToken ctok = default)
    {
        var w = $"instantsearch3?q={Uri.EscapeDataString(terms)}&count={count}";
        return Post<ApiInstantSearchResponse>(w, apiSearchRequest ?? new ApiSearch3Request(), collections, ctok, contentPreferences: contentPreferences);
    }

    public Task<Result<QuerySuggestionResult>> SuggestQueries(string query, int count = 10, bool fuzzy = false, CancellationToken ctok = default)
    {
        // fuzzy is lowercased like the trace flag. This call passes neither collections nor
        // content preferences.
        string w = $"suggest?query={Uri.EscapeDataString(query)}&count={count}&fuzzy={fuzzy.ToString().ToLowerInvariant()}";
        return Get<QuerySuggestionResult>(w, ctok);
    }

    public Task<Result<InternetRadioSearchResultsContainer>> InternetRadioSearch(string terms, int count = 50, IList<string> collections = null, CancellationToken ctok = default)
    {
        var w = $"internetradiosearch?q={Uri.EscapeDataString(terms)}&count={count}";
        // Passes null content preferences explicitly and has no option to supply them.
        return Get<InternetRadioSearchResultsContainer>(w, collections, ctok, null);
    }

    public Task<Result<TrackMatchCandidateContainer>> QueryTrackMatchCandidates(string[] collections, QueryMatchCandidatesRequest request, CancellationToken ctok = default)
    {
        var w = "querytrackmatchcandidates";
        // The path has no query string, so apart from collections, which here is an array,
        // everything the service needs is in the request.
        return Post<TrackMatchCandidateContainer>(w, request, collections, ctok);
    }

    public Task<Result<ApiInstantSearchResponse>> VoiceSearch(ApiVoiceSearchRequest voiceSearchRequest, int count = 5, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
    {
        var w = $"voicesearch?count={count}";
        // Only count goes in the URL. The search fields travel in voiceSearchRequest, which is
        // passed to Post as given.
        return Post<ApiInstantSearchResponse>(w, voiceSearchRequest, collections, ctok, contentPreferences: contentPreferences);
    }
}

/// <summary>
/// Uses the same base URL and service name as SearchServiceProxy but pins protocol version 1 and
/// supplies no default URL parameter. Its static override fields are separate from
/// SearchServiceProxy's.
/// </summary>
public class ClassicalnessProxy : MetadataService2.BaseProxy
{
    public static string OverrideBaseUrl;
    public static string Environment;

    public ClassicalnessProxy(string baseurl = null)
        : base("https://search.audioservice.example/", 1, "searchservice", () => OverrideBaseUrl, () => Environment, baseurl)
    {
        RequestTimeout = TimeSpan.FromSeconds(15);
    }

    public Task<Result<JDictionary>> ClassicalGlossary(CancellationToken ctok = default)
    {
        // Returns the raw JSON as a JDictionary rather than a typed contract.
        return GetJSON("classicalness/glossary", ctok);
    }
}

/// <summary>
/// Its methods take no cancellation token and pass CancellationToken.None, so callers cannot cancel
/// these requests.
/// </summary>
public class MetadataServicesProxy : BaseProxy
{
    public static string OverrideBaseUrl;
    public static string Environment;

    public MetadataServicesProxy(string baseurl = null)
        : base("https://search.audioservice.example/", 1, "searchservice", () => OverrideBaseUrl, () => Environment, baseurl)
    {
        RequestTimeout = TimeSpan.FromSeconds(15);
    }

    public Task<Result<JDictionary>> AlbumSearch(string title, string artist, int count = 25, bool verbose = false)
    {
        // title and artist must be non-null, because Uri.EscapeDataString throws
        // ArgumentNullException on null. Every path in this class fixes format=json.
        var w = $"albumsearch?format=json&count={count}&title={Uri.EscapeDataString(title)}&artist={Uri.EscapeDataString(artist)}&verbose={verbose.ToString().ToLowerInvariant()}";
        return GetJSON(w, CancellationToken.None);
    }

    public Task<Result<JDictionary>> PerformerSearch(string name, int count = 25)
    {
        var w = $"performersearch?format=json&count={count}&name={Uri.EscapeDataString(name)}";
        return GetJSON(w, CancellationToken.None);
    }

    /// <summary>
    /// Same query as AlbumSearch without verbose, but under the internal/ path and deserialized
    /// into a typed result.
    /// </summary>
    public Task<Result<MetadataAlbumSearchApiResult>> AlbumSearchInternal(string title, string artist, int count = 25)
    {
        var w = $"internal/albumsearch?format=json&count={count}&title={Uri.EscapeDataString(title)}&artist={Uri.EscapeDataString(artist)}";
        return Get<MetadataAlbumSearchApiResult>(w, CancellationToken.None);
    }

    public Task<Result<MetadataPerformerSearchApiResult>> PerformerSearchInternal(string name, int count = 25)
    {
        var w = $"internal/performersearch?format=json&count={count}&name={Uri.EscapeDataString(name)}";
        return Get<MetadataPerformerSearchApiResult>(w, CancellationToken.None);
    }

    /// <summary>
    /// Maps "album" to the "album_ids" key and "performer" to "performer_ids", wrapping each string
    /// in a Sooid. Any other type returns an empty list.
    /// </summary>
    public static IList<Sooid> GetIdsFromSearchResult(JDictionary resultDict, string type)
    {
        try
        {
            JList idList;
            switch (type)
            {
                case "album":
                    idList = (JList)resultDict["album_ids"];
                    break;
                case "performer":
                    idList = (JList)resultDict["performer_ids"];
                    break;
                default:
                    return new List<Sooid>();
            }

            // ToList runs inside the try, so a failing cast or Sooid construction is caught here
            // rather than when the caller enumerates the result.
            return idList.Select(x => new Sooid((string)x)).ToList();
        }
        catch (Exception)
        {
            // A missing key, a value that is not a JList, or a non-string entry all end up here.
            // Callers therefore get the same empty list for no results and for malformed input.
            return new List<Sooid>();
        }
    }
}
