/*
 * Wraps a remote radio session service over HTTP: Begin posts a seed and collections to open a
 * session, and the other calls take the returned session id in the URL path. Each call rebuilds
 * the base URL from static settings shared by every instance, so changing Environment,
 * OverrideBaseUrl or DefaultUrlParam affects the next request. Begin throws on any non-200 status,
 * while the session calls report a 404 or other failure as an unsuccessful result and log only the
 * non-404 ones. Items sent back are the raw JSON each MLRadioItem was parsed from.
 */
using Base;
using static Base.EasyHttp;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Music.Radio;

/// <summary>
/// Thrown by every session call, before any request is made, when the session id is null; it
/// carries no message or data.
/// </summary>
public class InvalidSessionException : Exception
{
}

public class SwimProxy
{
    private const string BaseUrl = "https://swim.radio-service.example/";
    /// <summary>
    /// Evaluated on each access, so every request sees the current values of the static settings
    /// below.
    /// </summary>
    private string _baseurl => baseUrl();

    /// <summary>
    /// Picks the root URL in priority order: the command-line value as given with no version
    /// appended, then OverrideBaseUrl followed by the protocol version, then the default host
    /// followed by it.
    /// </summary>
    protected string baseUrl()
    {
        var baseUrl = CmdLineBaseUrl ?? (OverrideBaseUrl == null ? null : OverrideBaseUrl + ProtocolVersion) ?? (BaseUrl + ProtocolVersion);

        if (!string.IsNullOrWhiteSpace(Environment) && OverrideBaseUrl == null && CmdLineBaseUrl == null)
            try
            {
                baseUrl = baseUrl.Insert(baseUrl.IndexOf(value: ".radio-service.example", StringComparison.Ordinal), value: "-alpha");
            }
            catch (ArgumentOutOfRangeException)
            {
                Log.WriteWarning("[music_mlradio_proxy] Failed to create url for Environment {Environment}: '.radio-service.example' not found in base url");
            }

        return baseUrl;
    }


    /// <summary>
    /// Applied to every request this class sends.
    /// </summary>
    private readonly TimeSpan _timeout = TimeSpan.FromSeconds(value: 60);

    private const int ProtocolVersion = 1;
    /// <summary>
    /// Static and shared by all instances; read each time a URL is built, not when the proxy is
    /// constructed.
    /// </summary>
    public static string Environment = null;
    public static string OverrideBaseUrl = null;
    public static string DefaultUrlParam = null;
    /// <summary>
    /// Read once, when the class is first initialized, from the swimserver command-line option.
    /// </summary>
    public static string CmdLineBaseUrl = CommandLine.Get(name: "swimserver");

    /// <summary>
    /// Appends DefaultUrlParam as one escaped query fragment, using &amp; when the URL already has
    /// a query and ? otherwise; with DefaultUrlParam x=1, .../session/begin becomes
    /// .../session/begin?x=1. When it is null the URL is returned as is.
    /// </summary>
    string AddDefaultParams(string url)
    {
        if (DefaultUrlParam != null)
        {
            if (url.Contains(value: '?'))
                url += "&" + Uri.EscapeUriString(stringToEscape: DefaultUrlParam);
            else
                url += "?" + Uri.EscapeUriString(stringToEscape: DefaultUrlParam);
        }
        return url;
    }

    /// <summary>
    /// Opens a session and returns (session id, items, preplay items, description, TTL) in that
    /// order, with the TTL last.
    /// </summary>
    public async Task<(string, IList<MLRadioItem>, IList<MLRadioItem>, JDictionary, int)> Begin(string profile_id, string user_id, string broker_id, IList<string> collections, JDictionary seed, int n_items, int n_preplay,
                                                                                                string contentPreferences = null, bool verbose = false)
    {
        // The start type is taken from the seed and also sent as its own top-level field,
        // alongside the whole seed.
        var radioStartType = seed.GetOptString("radio_start_type");
        // The verbose flag fills both the verbose and log fields; collections are boxed to objects
        // to build the JList.
        var request = new Params
                      {
                          Url = _baseurl + "/session/begin",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary
                                                          {
                                                              ["profile_id"] = profile_id,
                                                              ["user_id"] = user_id,
                                                              ["broker_id"] = broker_id,
                                                              ["verbose"] = verbose,
                                                              ["log"] = verbose,
                                                              ["seed"] = seed,
                                                              ["collections"] = new JList(collections.Select(x => (object)x)),
                                                              ["n_items"] = n_items,
                                                              ["n_preplay"] = n_preplay,
                                                              ["is_dev"] = AppEnvironment.IsDevEnvironment,
                                                              ["content_preferences"] = contentPreferences,
                                                              ["radio_start_type"] = radioStartType
                                                          })
                      };
        // Default parameters are added after the path is complete, so they form the query string.
        request.Url = AddDefaultParams(url: request.Url);
        // The response is disposed when the method returns, after its body has been read below.
        using var res = await PostAsync(request);

        // A gateway timeout gets its own message, so callers can tell it apart from other
        // failures; any other non-200 status throws with the code in the message.
        if (res.StatusCode == 504) throw new Exception(message: "NetworkTimeout");

        if (res.StatusCode != 200) throw new Exception(message: $"/session/begin failed: {res.StatusCode}");

        var r = await res.GetJDictionaryAsync();
        var sessionId = r.GetString("session_id");
        var ttl = r.GetInt("ttl");
        // Each element is passed to MLRadioItem.FromJson, which accepts either a list of track
        // dictionaries or a single one.
        var items = r.GetList("items").Select(x => MLRadioItem.FromJson(json: x)).ToList();
        var preplay = r.GetList("preplay").Select(x => MLRadioItem.FromJson(json: x)).ToList();
        // The description is optional; the as cast yields null whenever the value is not a
        // JDictionary.
        var description = r.GetOptObject("description") as JDictionary;
        return (sessionId, items, preplay, description, ttl);
    }

    /// <summary>
    /// Hands items back to the session. The body carries each item's stored JSON exactly as
    /// received, so edits to an item's Tracks are not sent.
    /// </summary>
    public async Task<(bool Success, int? Ttl)> Return(string session_id, IList<MLRadioItem> tracks)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/return",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary
                                                          {
                                                              ["items"] = new JList(tracks.Select(x => x.ToJson()))
                                                          })
                      };
        request.Url = AddDefaultParams(url: request.Url);
        using var res = await PostAsync(request);

        // A 404 becomes a plain failure without logging, and other non-200 codes become the same
        // failure after a warning, so the result alone does not tell them apart.
        if (res.StatusCode == 404) return (Success: false, Ttl: (int?)null);

        // Only on 200 is the body read, to get the refreshed TTL.
        if (res.StatusCode == 200) return (Success: true, Ttl: (await res.GetJDictionaryAsync()).GetInt("ttl"));

        Log.WriteWarning($"/session/return failed: {res.StatusCode}");
        return (Success: false, Ttl: (int?)null);
    }

    /// <summary>
    /// Requests n_items more items for an existing session; on success it returns them with the new
    /// TTL, otherwise Tracks and Ttl are null.
    /// </summary>
    public async Task<(bool Success, IList<MLRadioItem> Tracks, int? Ttl)> Continue(string session_id, int n_items)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/continue",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary
                                                          {
                                                              ["n_items"] = n_items
                                                          })
                      };
        request.Url = AddDefaultParams(url: request.Url);
        using var res = await PostAsync(request);

        if (res.StatusCode == 404) return (Success: false, Tracks: null, Ttl: (int?)null);

        if (res.StatusCode == 200)
        {
            var json = await res.GetJDictionaryAsync();
            var ttl = json.GetInt("ttl");
            var trks = json.GetList("items").Select(x => MLRadioItem.FromJson(json: x)).ToList();
            return (Success: true, Tracks: trks, ttl);
        }

        Log.WriteWarning($"/session/continue failed: {res.StatusCode}");
        return (Success: false, Tracks: null, Ttl: (int?)null);
    }

    /// <summary>
    /// Closes the session with an empty JSON body; returns true only on 200.
    /// </summary>
    public async Task<bool> End(string session_id)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/end",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary())
                      };
        request.Url = AddDefaultParams(url: request.Url);

        using var res = await PostAsync(request);

        if (res.StatusCode == 404) return false;

        if (res.StatusCode == 200) return true;

        Log.WriteWarning($"/session/end failed: {res.StatusCode}");
        return false;
    }

    /// <summary>
    /// Sends an empty body to the ping endpoint and returns the TTL from a 200 response. No default
    /// URL parameter is appended here, unlike in Begin, Return, Continue and End.
    /// </summary>
    public async Task<(bool Success, int? Ttl)> Ping(string session_id)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/ping",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary())
                      };
        using var res = await PostAsync(request);
        if (res.StatusCode == 404) return (Success: false, Ttl: (int?)null);

        if (res.StatusCode == 200)
        {
            var json = await res.GetJDictionaryAsync();
            var ttl = json.GetInt("ttl");
            return (Success: true, Ttl: ttl);
        }
        Log.WriteWarning($"/session/ping failed: {res.StatusCode}");
        return (Success: false, Ttl: (int?)null);
    }

    /// <summary>
    /// Sends one entry per pair, with the item's stored JSON under track and the feedback string
    /// under feedback; the explicit Func cast gives the lambda its tuple-to-JDictionary type. As in
    /// Ping, no default URL parameter is appended.
    /// </summary>
    public async Task<(bool Success, int? Ttl)> Feedback(string session_id,
                                                         IList<(string Feedback, MLRadioItem Track)>
                                                             items)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/feedback",
                          TimeOut = _timeout,
                          Content = ContentFromJSON(new JDictionary
                                                          {
                                                              ["items"] = new JList(items.Select((
                                                                                                     Func<(string Feedback, MLRadioItem Track), JDictionary>)
                                                                                                 (item
                                                                                                  =>
                                                                                                  new
                                                                                                      JDictionary
                                                                                                          {
                                                                                                              ["track"] =
                                                                                                                  item
                                                                                                                      .
                                                                                                                      Track
                                                                                                                      .
                                                                                                                      ToJson(),
                                                                                                              ["feedback"] =
                                                                                                                  item
                                                                                                                      .
                                                                                                                      Feedback
                                                                                                          })))
                                                          })
                      };

        using var res = await PostAsync(request);

        if (res.StatusCode == 404) return (Success: false, Ttl: (int?)null);

        if (res.StatusCode == 200)
        {
            var json = await res.GetJDictionaryAsync();
            var ttl = json.GetInt("ttl");
            return (Success: true, Ttl: ttl);
        }
        Log.WriteWarning($"/session/feedback failed: {res.StatusCode}");
        return (Success: false, Ttl: (int?)null);
    }

    /// <summary>
    /// Fetches session details with a GET that has no body; on 200 the whole response dictionary is
    /// returned as Info.
    /// </summary>
    public async Task<(bool Success, JDictionary Info)> GetInfo(string session_id)
    {
        if (session_id == null) throw new InvalidSessionException();
        var request = new Params
                      {
                          Url = _baseurl + "/session/" + UrlEncoding.Encode(s: session_id) + "/info",
                          TimeOut = _timeout
                      };

        using var res = await GetAsync(request);

        if (res.StatusCode == 404) return (Success: false, Info: null);

        if (res.StatusCode == 200)
        {
            var json = await res.GetJDictionaryAsync();
            return (Success: true, Info: json);
        }
        Log.WriteWarning($"/session/info failed: {res.StatusCode}");
        return (Success: false, Info: null);
    }


}
