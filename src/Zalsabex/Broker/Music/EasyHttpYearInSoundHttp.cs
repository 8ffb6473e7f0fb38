using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

using Base;

namespace Zalsabex.Broker.Music;

// HTTP seam for the year-in-sound producer, built on EasyHttp with a bounded
// timeout. Trace logging stays off: the auth-token header rides every request.
//
// The response body is bounded at 4 KiB for the response only (EasyHttp reads it
// into a string).
internal sealed class EasyHttpYearInSoundHttp : IYearInSoundHttp
{
    private readonly TimeSpan _bound;

    /// <summary>
    /// The ten-minute bound applies both as the request timeout and as the cancellation deadline
    /// for reading the body.
    /// </summary>
    public EasyHttpYearInSoundHttp()
        : this(TimeSpan.FromMinutes(10))
    {
    }

    internal EasyHttpYearInSoundHttp(TimeSpan bound)
    {
        _bound = bound;
    }

    public Phase2HttpResponse Post(string url, IDictionary<string, string> headers,
        byte[] body, string content_type)
    {
        // The stream wraps the caller's array and lives until the method returns, so the content
        // stays readable for the whole query.
        using var stream = new MemoryStream(body);

        using var cts = new CancellationTokenSource(_bound);
        var p = new Base.EasyHttp.Params
        {
            Url = url,
            Headers = new Dictionary<string, string>(headers),
            Content = EasyHttp.ContentFromStream(stream, content_type),
            TimeOut = _bound,
            Trace = false
        };

        // The cancellation source is not passed here; the bound reaches the query only through
        // TimeOut.
        IHttpResult d = EasyHttp.QueryAsync(HttpMethod.Post, p, default(CancellationToken), null).GetAwaiter().GetResult();
        try
        {
            // A transport failure is a typed transient, checked first.
            if (Phase0CensusTransportException.IsTransportStatus(d.StatusCode))
            {
                throw new Phase0CensusTransportException(d.StatusCode, "transport failure");
            }

            // Stays null when the header is absent or the lookup throws; a missing Retry-After is
            // not an error.
            string retry_after = null;
            try
            {
                retry_after = d.Headers?["Retry-After"];
            }
            catch (Exception)
            {
            }

            // Read the body with the bound live: on expiry the in-flight response
            // is disposed.
            using (var registration = cts.Token.Register(d.Dispose))
            {
                string raw = d.GetStringAsync().GetAwaiter().GetResult() ?? "";
                // Only the first 4096 characters are kept, e.g. a 10000-character error page
                // becomes 4096 characters.
                if (raw.Length > 4096)
                {
                    raw = raw.Substring(0, 4096);
                }
                return new Phase2HttpResponse(d.StatusCode, retry_after, raw);
            }
        }
        finally
        {
            // Runs on every path, including the transport throw, so the result is disposed even
            // when no body was read.
            d?.Dispose();
        }
    }
}
