using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music;

// Producer HTTP client for the year-in-sound detector: start / chunk / complete /
// checkin against the yearinsound server, and the sole code that turns a server
// answer into a `YearInSoundHttpOutcome` + `retry_after`.
internal sealed class YearInSoundHttpClient
{
    private readonly IYearInSoundHttp _http;
    private readonly Func<string> _base_url;
    private readonly Func<DateTime> _utc_now;

    public YearInSoundHttpClient()
        : this(new EasyHttpYearInSoundHttp(), () => "https://yearinsound.stg.example",
            // Injectable so the scenarios run on a pinned clock.
            () => DateTime.UtcNow)
    {
    }

    internal YearInSoundHttpClient(IYearInSoundHttp http, Func<string> base_url, Func<DateTime> utc_now)
    {
        _http = http;
        _base_url = base_url;
        _utc_now = utc_now;
    }

    // Pin this client's HTTP seam to one server (otherwise identical).
    public YearInSoundHttpClient ForServer(string server)
    {
        return new YearInSoundHttpClient(_http, () => server, _utc_now);
    }

    // Body is the core row's JSON line with one `target` field spliced in.
    public YearInSoundHttpResult Start(string token, YearInSoundCoreRow core, string target)
    {
        string jsonlineWithoutBrace = core.ToJsonLine();
        // Drops the closing brace and appends the field, e.g. {"a":1} becomes
        // {"a":1,"target":"x"}. This assumes ToJsonLine ends with '}'.
        string splicedLine = jsonlineWithoutBrace.Substring(0, jsonlineWithoutBrace.Length - 1) + ",\"target\":" + JSON.JsonEncode((object) target) + "}";
        return this._Post("/1/start", token, Encoding.UTF8.GetBytes(splicedLine), "application/json", null);
    }

    public YearInSoundHttpResult Chunk(string token, string upload_id, YearInSoundChunk chunk)
    {
        // The upload id is escaped and the index is formatted invariantly, so the path never
        // carries culture digits or raw slashes.
        return this._Post("/1/upload/" + Uri.EscapeDataString(upload_id) + "/chunk/" + chunk.Index.ToString((IFormatProvider) CultureInfo.InvariantCulture), token, chunk.Gzip, "application/octet-stream", chunk.Sha256Hex);
    }

    // `rows_by_kind` keys are emitted ordinally sorted.
    public YearInSoundHttpResult Complete(string token, string upload_id, int chunk_count, IReadOnlyDictionary<string, int> rows_by_kind)
    {
        // Ordinal sorting keeps the body byte-identical for the same counts, e.g. {"B":2,"a":1}
        // whatever order the dictionary enumerates in.
        string rowsFragment = string.Join(",", System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderBy(rows_by_kind, x => x.Key, System.StringComparer.Ordinal), x => JSON.JsonEncode((object) x.Key) + ":" + x.Value.ToString((IFormatProvider) CultureInfo.InvariantCulture)));
        string body = "{\"chunk_count\":" + chunk_count.ToString((IFormatProvider) CultureInfo.InvariantCulture) + ",\"rows_by_kind\":{" + rowsFragment + "}}";
        return this._Post("/1/upload/" + Uri.EscapeDataString(upload_id) + "/complete", token, Encoding.UTF8.GetBytes(body), "application/json", null);
    }

    public YearInSoundHttpResult Checkin(string token, string json)
    {
        return this._Post("/1/checkin", token, Encoding.UTF8.GetBytes(json), "application/json", null);
    }

    // One POST + the sole code that turns a server answer into a retry decision.
    // A connect/timeout failure is `Transient`, never `Abandon`.
    private YearInSoundHttpResult _Post(string path, string token, byte[] body, string content_type, string sha256)
    {
        // The token travels as a header on every call, including chunks.
        var headers = new Dictionary<string, string> { { "x-zalsabex-auth-token", token } };
        if (sha256 != null)
        {
            headers["X-Content-SHA256"] = sha256;
        }
        try
        {
            // The trailing slash is trimmed so a base URL ending in '/' does not produce
            // '//1/...'.
            Phase2HttpResponse response = this._http.Post(this._base_url().TrimEnd('/') + path, headers, body, content_type);
            YearInSoundHttpOutcome outcome;
            switch (response.StatusCode)
            {
                case 429:
                case 503:
                    outcome = YearInSoundHttpOutcome.Throttled;
                    break;

                case 200:
                    outcome = YearInSoundHttpOutcome.Accepted;
                    break;

                // Any other 4xx status means give up; 1xx, 3xx, other 2xx and 5xx count as
                // transient.
                default:
                    // 408 is a plain timeout: transient.
                    outcome = (response.StatusCode < 400 || response.StatusCode >= 500 || response.StatusCode == 408)
                        ? YearInSoundHttpOutcome.Transient
                        : YearInSoundHttpOutcome.Rejected;
                    break;
            }
            return new YearInSoundHttpResult(outcome, response.StatusCode, Phase2RetryAfter.Parse(response.RetryAfter, this._utc_now()), response.Body);
        }
        catch (Exception)
        {
            // Status 0 with no body marks a call that got no usable server answer, including a
            // transport exception or a parse failure.
            return new YearInSoundHttpResult(YearInSoundHttpOutcome.Transient, 0, null, null);
        }
    }
}
