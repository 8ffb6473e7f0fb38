/*
 * Wraps the Songkick HTTP API in callback methods that fetch pages of events, artists and
 * locations. Each public method names an endpoint and its query pairs and passes them to
 * _PerformRequest. _PerformRequest builds the URL and either answers from the optional cache or
 * issues an asynchronous GET; it then decodes the JSON and posts a Result through the calling
 * thread's context. _HandleResponse checks the status inside resultsPage and builds a PartialList
 * with the matching parser for the caller's callback. IO and web failures are retried once before
 * being reported.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using Base;
using CalriRio;

namespace Eldelin.Songkick
{
    public class Proxy
    {
        /// <summary>
        /// Sent URL-encoded as the apikey parameter on every request, and masked as *** in the
        /// debug log of the full URL.
        /// </summary>
        private const string Key = "YOUR_SONGKICK_API_KEY";
        private const string BaseUrl = "http://api.songkick.com/api/3.0/";

        /// <summary>
        /// Optional; when null, _PerformRequest neither looks up nor stores responses.
        /// </summary>
        private readonly IHttpCacheOld _cache;

        public Proxy(IHttpCacheOld cache = null)
        {
            _cache = cache;
        }

        public void GetMusicBrainzArtistTourDates(string musicBrainzId, ResultCallback<PartialList<Event>> cbResult, int page = 1)
        {
            // Calendar responses list their entries under results.event, so each one becomes an
            // Event; the artist is addressed by the mbid: prefixed MusicBrainz id.
            _PerformRequest("artists/mbid:" + musicBrainzId + "/calendar.json",
                            new object[] {"page", page},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Event>.FromJSONObj(x, "event", Event.FromJSONObj), cbResult); });
        }

        public void GetArtistTourDates(int id, ResultCallback<PartialList<Event>> cbResult, int page = 1)
        {
            // For id 42 and page 2 the request is artists/42/calendar.json with page=2 after the
            // apikey pair.
            _PerformRequest("artists/" + id + "/calendar.json",
                            new object[] {"page", page},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Event>.FromJSONObj(x, "event", Event.FromJSONObj), cbResult); });
        }

        public void GetMetroAreaTourDates(int id, ResultCallback<PartialList<Event>> cbResult, int page = 1)
        {
            _PerformRequest("metro_areas/" + id + "/calendar.json",
                            new object[] {"page", page},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Event>.FromJSONObj(x, "event", Event.FromJSONObj), cbResult); });
        }

        public void SearchArtists(string query, ResultCallback<PartialList<Artist>> cbResult, int page = 1)
        {
            _PerformRequest("search/artists.json",
                            new object[] {"page", page, "query", query},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Artist>.FromJSONObj(x, "artist", Artist.FromJSONObj), cbResult); });
        }

        public void SearchLocation(string location, ResultCallback<PartialList<Location>> cbResult, int page = 1)
        {
            // This is the free-text form: the text is sent as query, whereas SearchLocations sends
            // a geo string as location; both read results.location.
            _PerformRequest("search/locations.json",
                            new object[] {"page", page, "query", location},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Location>.FromJSONObj(x, "location", Location.FromJSONObj), cbResult); });
        }

        /// <summary>
        /// The coordinates are formatted with the invariant culture, so they always use a decimal
        /// point, as in "geo:51.5,-0.1".
        /// </summary>
        public void SearchLocations(double latitude, double longitude, ResultCallback<PartialList<Location>> cbResult, int page = 1)
        {
            _PerformRequest("search/locations.json",
                            new object[] {"page", page, "location", string.Format(System.Globalization.CultureInfo.InvariantCulture, "geo:{0},{1}", latitude, longitude)},
                            delegate(Result<JDictionary> result) { _HandleResponse(result, x => PartialList<Location>.FromJSONObj(x, "location", Location.FromJSONObj), cbResult); });
        }

        /// <summary>
        /// Runs inside the callback that _PerformRequest posts. A failed Result passes its Status
        /// straight through. A successful one must have resultsPage.status equal to ok, or the
        /// caller gets UnexpectedError. Only then does transform build T from resultsPage, which
        /// holds results and the paging numbers.
        /// </summary>
        private void _HandleResponse<T>(Result<JDictionary> result, Func<object, T> transform, ResultCallback<T> cb)
        {
            if (result.IsSuccess)
            {
                var resultsPage = (JDictionary)SongkickUtils.GetObject(result.Value, "resultsPage");
                if (SongkickUtils.GetOptString(resultsPage, "status") != "ok")
                {
                    cb(new Result<T>(Status.UnexpectedError));
                    return;
                }

                cb(transform(resultsPage));
            }
            else
            {
                cb(result.Status);
            }
        }

        /// <summary>
        /// Used by the public methods: it starts with tries set to 1, which allows one retry after
        /// an IO or web failure, so two attempts in all.
        /// </summary>
        private void _PerformRequest(string endpoint, object[] objparams, ResultCallback<JDictionary> cb_result, int? timeout = null)
        {
            _PerformRequest(1, endpoint, objparams, cb_result);
        }

        /// <summary>
        /// tries counts the retries still allowed; at 0 a failure is reported as NetworkError
        /// instead of being retried.
        /// </summary>
        private void _PerformRequest(int tries, string endpoint, object[] objparams, ResultCallback<JDictionary> cb_result, int? timeout = null)
        {
            string requesturl = (BaseUrl + endpoint);

            Debug.WriteTrace("[songkick] REQUEST {0}", requesturl);

            // Captured before any work so that every outcome, including those raised on the
            // response thread, is posted back through this context.
            var cx = CallingThread.Current;
            // Every exit path must call ResumeRequest with this context before invoking the
            // callback. A retry resumes this context before the nested call pauses again.
            var currentContext = Pebble.PauseRequest();

            try
            {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                var sb = new StringBuilder();
                sb.Append("?apikey=");
                sb.Append(Utils.UrlEncode(Key));

                // objparams holds alternating names and values; names are appended as given and
                // values are URL-encoded from ToString. For {"page", 2, "query", text} the string
                // becomes ?apikey=...&page=2&query= followed by the encoded text. An odd count
                // makes objparams[i + 1] throw, and the outer catch reports that as
                // UnexpectedError.
                if (objparams != null)
                {
                    for (int i = 0; i < objparams.Length; i += 2)
                    {
                        sb.Append("&");
                        sb.Append(objparams[i]);
                        sb.Append("=");
                        sb.Append(Utils.UrlEncode(objparams[i + 1].ToString()));
                    }
                }

                string fullUrl = requesturl + sb.ToString();
                Debug.WriteDebug("FULL: {0}", fullUrl.Replace(Utils.UrlEncode(Key), "***"));

                ByteBuffer inflatedContent;
                // The cache key is the full URL including apikey and page, so each page is stored
                // separately. A hit decodes the stored bytes as UTF-8 JSON and still delivers the
                // result through cx.Post, like the network path.
                if (_cache != null && _cache.TryGetCache(fullUrl, out inflatedContent))
                {
                    var json = SongkickUtils.Decode(Encoding.UTF8.GetString(inflatedContent.Data, 0, inflatedContent.Length));
                    cx.Post(delegate
                    {
                        Pebble.ResumeRequest(currentContext);
                        cb_result(json);
                    });
                    return;
                }

                WebRequest request = WebRequest.Create(fullUrl);

                // CacheIfAvailable lets the framework's own request cache answer as well,
                // separately from _cache.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
                
                if (timeout != null)
                {
                    // Aborting makes EndGetResponse throw a WebException, so a timed-out request
                    // goes through the retry path below.
                    cx.AddOneShotTimer(timeout.Value, () =>
                    {
                        try { request.Abort(); }
                        catch { }
                    });
                }

                // Runs on a thread the framework chooses once the response arrives or the request
                // fails; every outcome goes back through cx.Post.
                request.BeginGetResponse(delegate(IAsyncResult ar)
                {
                    try
                    {
                        using (var response = request.EndGetResponse(ar))
                        using (var responseStream = response.GetResponseStream())
                        {
                            // Any status other than 200 OK is reported as NetworkError without
                            // reading the body, and it is not retried.
                            if ((response as HttpWebResponse).StatusCode != HttpStatusCode.OK)
                            {
                                cx.Post(delegate
                                {
                                    Pebble.ResumeRequest(currentContext);
                                    cb_result(new Result<JDictionary>(Status.NetworkError));
                                });
                            }
                            else
                            {
                                var bb = ByteBuffer.FromStream(responseStream);

                                // The raw bytes are stored for 8 hours under fullUrl before
                                // decoding, so a later identical request is served by the cache
                                // branch above.
                                if (_cache != null) _cache.Cache(fullUrl, bb, TimeSpan.FromHours(8));

                                var json = SongkickUtils.Decode(Encoding.UTF8.GetString(bb.Data, 0, bb.Length));
                                cx.Post(delegate
                                {
                                    Pebble.ResumeRequest(currentContext);
                                    cb_result(new Result<JDictionary>(json));
                                });
                            }
                        }
                        // Logged after the result is posted, on both the OK and non-OK paths, with
                        // the time since the stopwatch started.
                        Debug.WriteTrace("[songkick] GOT  " + new System.Uri(requesturl).AbsolutePath + " in " + sw.ElapsedMilliseconds + "ms");
                    }
                    catch (System.IO.IOException)
                    {
                        Debug.WriteWarning("[songkick] FAIL (IO) " + new System.Uri(requesturl).AbsolutePath + " in " + sw.ElapsedMilliseconds + "ms");
                        // With tries at 1 the retry calls _PerformRequest with 0, which rebuilds
                        // the URL and checks the cache again; a second IO failure then yields
                        // NetworkError.
                        if (tries == 0)
                        {
                            cx.Post(delegate
                            {
                                Pebble.ResumeRequest(currentContext);
                                cb_result(new Result<JDictionary>(Status.NetworkError));
                            });
                        }
                        else
                        {
                            cx.Post(delegate { Pebble.ResumeRequest(currentContext); _PerformRequest(tries - 1, endpoint, objparams, cb_result); });
                        }
                    }
                    catch (WebException e)
                    {
                        Debug.WriteWarning("[songkick] FAIL (WEB) " + new System.Uri(requesturl).AbsolutePath + " in " + sw.ElapsedMilliseconds + "ms");
                        Debug.WriteWarning("[songkick] FAIL (WEB) " + e.Message);
                        // Web failures, including an aborted request, follow the same retry rule
                        // as IO failures.
                        if (tries == 0)
                        {
                            cx.Post(delegate
                            {
                                Pebble.ResumeRequest(currentContext);
                                cb_result(new Result<JDictionary>(Status.NetworkError));
                            });
                        }
                        else
                        {
                            cx.Post(delegate { Pebble.ResumeRequest(currentContext); _PerformRequest(tries - 1, endpoint, objparams, cb_result); });
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other exception is not retried and is reported as UnexpectedError
                        // with the exception text.
                        Debug.WriteError("[songkick] unexpected failure while ending request: " + e);
                        cx.Post(
                            delegate
                            {
                                Pebble.ResumeRequest(currentContext);
                                cb_result(new Result<JDictionary>(Status.UnexpectedError, e.ToString()));
                            });
                    }
                }, null);
            }
            catch (Exception e)
            {

                // Reached when building the URL, reading the cache or starting the request throws;
                // the result is UnexpectedError and is not retried.
                Debug.WriteWarning("[songkick] unexpected failure while starting request: " + e);
                cx.Post(delegate
                {
                    Pebble.ResumeRequest(currentContext);
                    cb_result(new Result<JDictionary>(Status.UnexpectedError, e.ToString()));
                });
            }
        }
    }
}
