/*
 * Builds an authorization header for an outgoing HTTP request. It first waits for the account
 * layer to report it is ready. It then joins the method, content hash, content type, RFC 1123 date
 * and request path into a newline-separated summary and passes its UTF-8 bytes to a native
 * platform call, which writes the header text into a buffer.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using MessagePack;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.ServiceProxies;

namespace Eldelin.Broker
{
    class AuthProvider : IAuthProvider
    {
        private State _state;

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern int zalsabex_security_auth(byte[] summarybuf, IntPtr summarybuf_len, byte[] out_authbuf, ref IntPtr inout_authbuflen);

        public AuthProvider(State state)
        {
            _state = state;
        }

        public async Task<AuthorizeResult> Authorize(string method, string url, string contenthash, string contenttype)
        {
            // A failed readiness check returns an unsuccessful result instead of throwing; only a
            // failed native call throws.
            var r = await _state.Accounts.EnsureAuthReady();
            if (!r.IsSuccess)
            {
                Log.WriteWarning("[auth] EnsureAuthReady failed: " + r);
                SentryHelper.AddBreadcrumb($"Auth: EnsureAuthReady failed - {r.Status}", "auth", level: Crumb.Warning);
                return new AuthorizeResult { IsSuccess = false };
            }

            // Nulls become an empty content type and the shared empty-content hash, so the summary
            // always has exactly five lines.
            contenttype ??= "";
            contenthash ??= AuthProviderUtils.EmptyContentHash;

            var dt = RealTime.UtcNow;
            // The "r" format gives the RFC 1123 GMT form; the same dt is returned as DateHeader so
            // the sent Date header matches what went into the summary.
            var dtheader = dt.ToString("r");
            var path = new Uri(url).PathAndQuery;
            var reqsummary = string.Join("\n", [method, contenthash, contenttype, dtheader, path]);
            var reqbytes = Encoding.UTF8.GetBytes(reqsummary);

            // outlen goes in as the buffer capacity of 4096 bytes and, on a zero return code, is
            // read back as the number of header bytes to decode.
            var outlen = 4096;
            var outbuf = new byte[outlen];
            var rc = ZalsabexPlatform.Invoke(414350065, 0, reqbytes, reqbytes.Length, outbuf, ref outlen);
            if (rc == 0)
            {
                var header = System.Text.Encoding.UTF8.GetString(outbuf, 0, outlen);
                return new AuthorizeResult { IsSuccess = true, AuthorizationHeader = header, DateHeader = dt };
            }

            throw new InvalidOperationException("failed to authorize request");
        }
    }
}
