using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.ListenBrainz
{
    /// <summary>
    /// Client for the ListenBrainz API. Listens go to submit-listens with the user token in the
    /// Authorization header, and each reply's rate-limit headers are handed back with the result.
    /// </summary>
    public class WebServices
    {
        /// <summary>
        /// Root of the API, ending in a slash.
        /// </summary>
        public static string RootUrl { get; set; } = "https://api.listenbrainz.org/1/";

        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly string _token;

        public WebServices(string token = null)
        {
            _token = token;
        }

        public Task<SubmitResult> SubmitPlayingNow(string artist, string title, string album, string recordingMbid, List<string> artistMbids = null, string releaseMbid = null)
        {
            return _Submit("playing_now", new JList { _Listen(null, artist, title, album, null, recordingMbid, artistMbids, releaseMbid) });
        }

        public Task<SubmitResult> SubmitSingle(long timestampseconds, string artist, string title, string album, int? lengthseconds, string recordingMbid, List<string> artistMbids = null, string releaseMbid = null)
        {
            return _Submit("single", new JList { _Listen(timestampseconds, artist, title, album, lengthseconds, recordingMbid, artistMbids, releaseMbid) });
        }

        /// <summary>
        /// The listens are sent as they are, each with its own listened_at.
        /// </summary>
        public Task<SubmitResult> SubmitBatch(JList listens)
        {
            return _Submit("import", listens);
        }

        public void ValidateToken(string token, ResultCallback<UserInfo> cb_result)
        {
            _Validate(token, cb_result);
        }

        public void GetUserInformation(ResultCallback<UserInfo> cb_result)
        {
            _Validate(_token, cb_result);
        }

        static JDictionary _Listen(long? timestampseconds, string artist, string title, string album, int? lengthseconds, string recordingMbid, List<string> artistMbids, string releaseMbid)
        {
            var track_metadata = new JDictionary();
            track_metadata["artist_name"] = artist;
            track_metadata["track_name"] = title;
            if (!string.IsNullOrEmpty(album))
                track_metadata["release_name"] = album;

            var additional_info = new JDictionary();
            if (!string.IsNullOrEmpty(recordingMbid))
                additional_info["recording_mbid"] = recordingMbid;
            if (artistMbids != null && artistMbids.Count > 0)
                additional_info["artist_mbids"] = new JList(artistMbids);
            if (!string.IsNullOrEmpty(releaseMbid))
                additional_info["release_mbid"] = releaseMbid;
            if (lengthseconds.HasValue)
                additional_info["duration_ms"] = lengthseconds.Value * 1000;
            if (additional_info.Count > 0)
                track_metadata["additional_info"] = additional_info;

            var listen = new JDictionary();
            // A playing-now listen carries no timestamp.
            if (timestampseconds.HasValue)
                listen["listened_at"] = timestampseconds.Value;
            listen["track_metadata"] = track_metadata;
            return listen;
        }

        async Task<SubmitResult> _Submit(string listen_type, JList listens)
        {
            var body = new JDictionary();
            body["listen_type"] = listen_type;
            body["payload"] = listens;

            using var request = new HttpRequestMessage(HttpMethod.Post, RootUrl + "submit-listens");
            request.Headers.TryAddWithoutValidation("Authorization", "Token " + _token);
            request.Content = new StringContent(JSON.JsonEncode(body), Encoding.UTF8, "application/json");

            using var response = await _http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                Log.WriteWarning("ListenBrainz submit-listens ({0}) returned HTTP {1}", listen_type, (int)response.StatusCode);
            return new SubmitResult { Success = response.IsSuccessStatusCode, RateLimit = _RateLimit(response) };
        }

        /// <summary>
        /// Null when the reply carries none of the rate-limit headers.
        /// </summary>
        static RateLimitInfo _RateLimit(HttpResponseMessage response)
        {
            int? header(string name)
            {
                if (response.Headers.TryGetValues(name, out var values) && int.TryParse(values.FirstOrDefault(), out var v))
                    return v;
                return null;
            }
            var info = new RateLimitInfo
            {
                Remaining = header("X-RateLimit-Remaining"),
                Limit = header("X-RateLimit-Limit"),
                ResetInSeconds = header("X-RateLimit-Reset-In"),
            };
            return info.Remaining == null && info.Limit == null && info.ResetInSeconds == null ? null : info;
        }

        /// <summary>
        /// A token the service calls invalid gives Unauthorized; no reply gives NetworkError. The
        /// callback is posted back to the calling thread.
        /// </summary>
        static void _Validate(string token, ResultCallback<UserInfo> cb_result)
        {
            CallingThread cx = CallingThread.Current;
            Task.Run(async () =>
            {
                Result<UserInfo> result;
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, RootUrl + "validate-token");
                    request.Headers.TryAddWithoutValidation("Authorization", "Token " + token);
                    using var response = await _http.SendAsync(request);
                    using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                    var root = doc.RootElement;
                    bool valid = root.TryGetProperty("valid", out var v) && v.ValueKind == JsonValueKind.True;
                    if (response.IsSuccessStatusCode && valid)
                    {
                        string name = root.TryGetProperty("user_name", out var n) ? n.GetString() : null;
                        result = new Result<UserInfo>(new UserInfo { Username = name, Name = name });
                    }
                    else
                    {
                        result = new Result<UserInfo>(Status.Unauthorized);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteWarning("ListenBrainz validate-token failed: {0}", e.Message);
                    result = new Result<UserInfo>(Status.NetworkError);
                }
                cx.Post(() => cb_result(result));
            });
        }
    }
}
