/*
 * Signs outgoing HTTP requests. Once the account layer reports that auth is ready, Authorize joins
 * the method, content hash, content type, current UTC date and URL path and query with newlines.
 * It passes the UTF-8 bytes of that summary to a native platform call and returns the header text
 * that call writes, together with the date it used.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Base;
using Zalsabex.ServiceProxies;
using Zalsabex.Media;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

internal class AuthProvider : IAuthProvider
{
    private const int SecurityAuthCall = 414350065;

    State _state;

    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    private static extern int zalsabex_security_auth(byte[] summarybuf, IntPtr summarybuf_len, byte[] out_authbuf, ref IntPtr inout_authbuflen);

    public AuthProvider(State state)
    {
        _state = state;
    }

    public async Task<AuthorizeResult> Authorize(string method, string url, string contenthash, string contenttype)
    {
        // A failed readiness check returns an unsuccessful result, while a non-zero native return
        // below throws instead.
        var embBufOrRes = await _state.Accounts.EnsureAuthReady(false);
        if (!embBufOrRes.IsSuccess)
        {
            Base.Log.WriteWarning("[auth] EnsureAuthReady failed: " + embBufOrRes);
            return new AuthorizeResult { IsSuccess = false };
        }

        contenttype = contenttype ?? "";
        // A missing content hash falls back to the shared empty-content hash, so a request without
        // a body still signs a fixed value.
        contenthash = contenthash ?? AuthProviderUtils.EmptyContentHash;
        var dateHeader = RealTime.UtcNow;
        // The "r" format gives RFC 1123 text, and the same DateTime is returned as DateHeader so
        // the date that is sent matches the one that was signed.
        var utcDate = dateHeader.ToString("r");
        var pathAndQuery = new Uri(url).PathAndQuery;
        var summary = $"{method}\n{contenthash}\n{contenttype}\n{utcDate}\n{pathAndQuery}";
        var utf_summary = Encoding.UTF8.GetBytes(summary);
        // utf_authlen goes in as the buffer capacity and comes back as the number of bytes
        // written, which limits the decode below.
        int utf_authlen = 4096;
        var authBuf = new byte[utf_authlen];
        var result = ZalsabexPlatform.Invoke(
            SecurityAuthCall,
            0,
            utf_summary, utf_summary.Length,
            authBuf, ref utf_authlen);
        if (result == 0)
        {
            var authHeader = Encoding.UTF8.GetString(authBuf, 0, utf_authlen);
            return new AuthorizeResult
            {
                IsSuccess = true,
                AuthorizationHeader = authHeader,
                DateHeader = dateHeader
            };
        }
        else
        {
            throw new InvalidOperationException("failed to authorize request");
        }
    }
}
