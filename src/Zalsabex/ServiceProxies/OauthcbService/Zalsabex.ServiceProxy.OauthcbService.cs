/*
 * Wraps a remote callback service that brokers OAuth logins and token refreshes for the tidal,
 * kkbox and zenvenex integrations. A caller first builds a login URL with one of the
 * Get…AuthAndCreateUrl methods, which creates a fresh GUID transaction id and sends it as the
 * OAuth state. The caller then passes that id to the matching …PollForAuth method, which reads the
 * issued tokens into an OauthTokenInfo. Later, the …RefreshToken methods exchange a refresh token
 * and turn the service's status and body into either tokens or a named failure code. The static
 * OverrideBaseUrl and Environment fields are shared by every Proxy, while each instance keeps its
 * own TidalEnvironment.
 */
using Zalsabex;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Base;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.OauthcbService
{
    /// <summary>
    /// Holds the token set produced by polling and refreshing; UserData comes from an optional
    /// object in the response, so it may be empty when that object is absent.
    /// </summary>
    public class OauthTokenInfo
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        public int ExpiresIn { get; set; }
        public JDictionary UserData { get; set; }
    }

    /// <summary>
    /// The private constructor limits this type to the two static instances below, and Proxy falls
    /// back to Production when none is given.
    /// </summary>
    public sealed class TidalEnvironment
    {
        public string ClientId { get; }
        public string LoginUrl { get; }

        private TidalEnvironment(string clientid, string loginurl)
        {
            this.ClientId = clientid;
            this.LoginUrl = loginurl;
        }

        public static readonly TidalEnvironment Production = new TidalEnvironment("<TIDAL_PRODUCTION_CLIENT_ID>", "https://login.tidal.com");
        public static readonly TidalEnvironment Staging = new TidalEnvironment("<TIDAL_STAGING_CLIENT_ID>", "https://login.stage.tidal.com");
    }

    public class Proxy : BaseProxy
    {
        /// <summary>
        /// Sets a 30-second request timeout; a null tidalenvironment selects
        /// TidalEnvironment.Production.
        /// </summary>
        public Proxy(
            string baseurl = null,
            TidalEnvironment tidalenvironment = null)
            : base("https://oauthcb.service.example/", 4, "oauthcbservice", () => OverrideBaseUrl, () => Environment, baseurl)
        {
            this.RequestTimeout = TimeSpan.FromSeconds( 30 );
            _tidal_environment = tidalenvironment ?? TidalEnvironment.Production;
        }

        /// <summary>
        /// Static, so a value set here applies to every Proxy instance through the lambdas handed
        /// to the base constructor.
        /// </summary>
        public static string OverrideBaseUrl;
        public static string Environment;

        readonly TidalEnvironment _tidal_environment;

        /// <summary>
        /// Issues one GET to "{integration_name}/check?tid={transaction_id}" and forwards any
        /// failure unchanged; for example, TidalPollForAuth("abc") requests "tidal/check?tid=abc".
        /// The userdata_key argument selects which response object becomes UserData. transaction_id
        /// is inserted without encoding, and the GUIDs made by the URL builders contain only hex
        /// digits and dashes.
        /// </summary>
        public async Task<Result<OauthTokenInfo>> PollForAuth( string transaction_id, string integration_name, string userdata_key, System.Threading.CancellationToken ctok = default )
        {
            var r = await this.GetJSON($"{integration_name}/check?tid={transaction_id}", ctok);
            if (r.IsFailure)
                return new Result<OauthTokenInfo>(r);

            // Returning OauthTokenInfo directly depends on an implicit conversion to a successful
            // Result, which the return type makes necessary.
            return new OauthTokenInfo()
            {
                AccessToken = r.Value.GetString("access_token"),
                RefreshToken = r.Value.GetString("refresh_token"),
                TokenType = r.Value.GetString("token_type"),
                ExpiresIn = r.Value.GetInt("expires_in"),
                UserData = r.Value.GetOptObject(userdata_key).ToJDictionary()
            };
        }

        public async Task<Result<OauthTokenInfo>> TidalPollForAuth( string transaction_id, System.Threading.CancellationToken ctok = default )
        {
            return await this.PollForAuth(transaction_id, "tidal", "user", ctok);
        }

        public async Task<Result<OauthTokenInfo>> TidalRefreshToken(string refresh_token, System.Threading.CancellationToken ctok = default)
        {
            // Declared before the branch so that both request styles assign the same variable.
            var r = default(Result<JDictionary>);
            // From protocol version 4 the refresh token travels in the X-Forwarded-Authorization
            // header; older versions put it in the query string.
            if (this.ProtocolVersion >= 4)
            {
                var headers = new Dictionary<string, string>() { { "X-Forwarded-Authorization", refresh_token } };
                r = await this.GetJSON("tidal/refresh", ctok, true, headers);
            } 
            else
            {
                r = await this.GetJSON($"tidal/refresh?token={refresh_token}", ctok);
            }

            if (r.IsFailure)
                return new Result<OauthTokenInfo>(r);

            // Field names follow the protocol version: 3 and above read service_status and
            // service_body, lower versions read tidal_status and tidal_body. Version 3 therefore
            // sends the token in the query string but reads the service_* fields.
            int tidal_status  = (this.ProtocolVersion >= 3) ? r.Value.GetInt("service_status") : r.Value.GetInt("tidal_status");
            JDictionary tidal_body = (this.ProtocolVersion >= 3) ? r.Value.EnsureJDictionary("service_body") : r.Value.EnsureJDictionary("tidal_body");

            // On success the caller's refresh_token is returned as RefreshToken, because this
            // branch never reads a refresh_token from the body.
            if (tidal_status == 200)
            {
                return new OauthTokenInfo()
                {
                    AccessToken = tidal_body.GetString("access_token"),
                    RefreshToken = refresh_token,
                    TokenType = tidal_body.GetString("token_type"),
                    ExpiresIn = tidal_body.GetInt("expires_in"),
                    UserData = tidal_body.GetOptObject("user").ToJDictionary()
                };
            }

            // sub_status is optional. Only the four listed values give TidalUnauthorized; a
            // non-200 status with any other sub_status, or none, gives TidalUnknownError.
            var sub_status = tidal_body.GetOptInt("sub_status");
            if (sub_status.HasValue && (sub_status.GetValueOrDefault() == 11001 || sub_status.GetValueOrDefault() == 11002 || sub_status.GetValueOrDefault() == 11003 || sub_status.GetValueOrDefault() == 11101))
            {
                return new Result<OauthTokenInfo>("TidalUnauthorized");
            }

            return new Result<OauthTokenInfo>("TidalUnknownError");
        }

        /// <summary>
        /// Both URLs share the same encoded redirect (BaseUrl + "/tidal/authorize"), client id and
        /// state. The caller must keep transaction_id and later pass it to TidalPollForAuth.
        /// </summary>
        public (string logonurl, string signupurl) GetTidalAuthAndCreateUrl(string lang, out string transaction_id)
        {
            transaction_id = Guid.NewGuid().ToString();
            string successUrlEncoded = UrlEncoding.Encode(this.BaseUrl + "/tidal/authorize");
            string logonUrl = $"{_tidal_environment.LoginUrl}/authorize?redirect_uri={successUrlEncoded}&client_id={_tidal_environment.ClientId}&state={transaction_id}";
            string signupUrl = $"http://go.service.example/app/tidaltrial?redirect_uri={successUrlEncoded}&client_id={_tidal_environment.ClientId}&state={transaction_id}";
            return (logonurl: logonUrl, signupurl: signupUrl);
        }
        
        /// <summary>
        /// Same request split as TidalRefreshToken, but it always reads service_status and
        /// service_body, whatever the protocol version.
        /// </summary>
        public async Task<Result<OauthTokenInfo>> KKBoxRefreshToken(string refresh_token, System.Threading.CancellationToken ctok = default)
        {
            var r = default(Result<JDictionary>);
            if (this.ProtocolVersion >= 4)
            {
                var headers = new Dictionary<string, string>() { { "X-Forwarded-Authorization", refresh_token } };
                r = await this.GetJSON("kkbox/refresh", ctok, true, headers);
            } 
            else
            {
                r = await this.GetJSON($"kkbox/refresh?token={refresh_token}", ctok);
            }

            if (r.IsFailure)
                return new Result<OauthTokenInfo>(r);

            int kkbox_status  = r.Value.GetInt("service_status");
            JDictionary kkbox_body  = r.Value.EnsureJDictionary("service_body");

            string error = kkbox_body.GetOptString("error");
            // An "error" field in the body counts as failure even when the status is 200, and here
            // the new refresh token comes from the body, not from the argument.
            if (error == null && kkbox_status == 200)
            {
                return new OauthTokenInfo()
                {
                    AccessToken = kkbox_body.GetString("access_token"),
                    RefreshToken = kkbox_body.GetString("refresh_token"),
                    TokenType = kkbox_body.GetString("token_type"),
                    ExpiresIn = kkbox_body.GetInt("expires_in"),
                    UserData = kkbox_body.GetOptObject("user").ToJDictionary()
                };
            }
            else if (error != null && error == "invalid_grant")
            {
                // Only "invalid_grant" is reported as unauthorized; any other error string or
                // non-200 status falls through to KKBoxUnknownError.
                return new Result<OauthTokenInfo>("KKBoxUnauthorized");
            }

            return new Result<OauthTokenInfo>("KKBoxUnknownError");
        }
        
        /// <summary>
        /// Scope and redirect are URL-encoded before insertion, and response_type=code requests an
        /// authorization-code flow with transaction_id as the state.
        /// </summary>
        public (string logonurl, string signupurl) GetKKBoxAuthAndCreateUrl(string lang, out string transaction_id)
        {
            transaction_id = Guid.NewGuid().ToString();
            string scope = UrlEncoding.Encode("streaming user_profile user_account_status user_service user_territory");
            string successUrlEncoded = UrlEncoding.Encode(this.BaseUrl + "/kkbox/authorize");
            string client_id = "<KKBOX_CLIENT_ID>";
            string logonUrl = $@"https://account.kkbox.com/oauth2/authorize?redirect_uri={successUrlEncoded}&scope={scope}&client_id={client_id}&response_type=code&state={transaction_id}";
            string signupUrl = @"";
            return (logonurl: logonUrl, signupurl: signupUrl);
        }
        
        /// <summary>
        /// Reads UserData from the "user" object of the check response.
        /// </summary>
        public async Task<Result<OauthTokenInfo>> KKBoxPollForAuth( string transaction_id, System.Threading.CancellationToken ctok = default )
        {
            return await this.PollForAuth(transaction_id, "kkbox", "user", ctok);
        }
        
        /// <summary>
        /// Same polling path as the other integrations, with "zenvenex" as the route prefix.
        /// </summary>
        public async Task<Result<OauthTokenInfo>> ZenvenexPollForAuth( string transaction_id, System.Threading.CancellationToken ctok = default )
        {
            return await this.PollForAuth(transaction_id, "zenvenex", "user", ctok);
        }

        /// <summary>
        /// Uses the same header-or-query choice as the other refresh methods and always reads the
        /// service_* fields.
        /// </summary>
        public async Task<Result<OauthTokenInfo>> ZenvenexRefreshToken(string refresh_token, System.Threading.CancellationToken ctok = default)
        {
            var r = default(Result<JDictionary>);
            if (this.ProtocolVersion >= 4)
            {
                var headers = new Dictionary<string, string>() { { "X-Forwarded-Authorization", refresh_token } };
                r = await this.GetJSON("zenvenex/refresh", ctok, true, headers);
            } 
            else
            {
                r = await this.GetJSON($"zenvenex/refresh?token={refresh_token}", ctok);
            }

            if (r.IsFailure)
                return new Result<OauthTokenInfo>(r);

            int zenvenex_status  = r.Value.GetInt("service_status");
            JDictionary zenvenex_body  = r.Value.EnsureJDictionary("service_body");

            string error = zenvenex_body.GetOptString("error");
            // Same rule as the KKBox refresh: an "error" field overrides a 200 status. Only
            // "invalid_grant" maps to "ZenvenexUnauthorized".
            if (error == null && zenvenex_status == 200)
            {
                return new OauthTokenInfo()
                {
                    AccessToken = zenvenex_body.GetString("access_token"),
                    RefreshToken = zenvenex_body.GetString("refresh_token"),
                    TokenType = zenvenex_body.GetString("token_type"),
                    ExpiresIn = zenvenex_body.GetInt("expires_in"),
                    UserData = zenvenex_body.GetOptObject("user").ToJDictionary()
                };
            }
            else if (error != null && error == "invalid_grant")
            {
                return new Result<OauthTokenInfo>("ZenvenexUnauthorized");
            }

            return new Result<OauthTokenInfo>("ZenvenexUnknownError");
        }
        
        /// <summary>
        /// Builds the authorize URL in the same way as the kkbox variant, with its own scope and
        /// client id. The signup URL is fixed and carries neither state nor redirect.
        /// </summary>
        public (string logonurl, string signupurl) GetZenvenexAuthAndCreateUrl(string lang, out string transaction_id)
        {
            transaction_id = Guid.NewGuid().ToString();
            string scope = UrlEncoding.Encode("roles email profile openid nugsnet:api nugsnet:legacyapi offline_access");
            string successUrlEncoded = UrlEncoding.Encode(this.BaseUrl + "/zenvenex/authorize");
            string client_id = "<ZENVENEX_CLIENT_ID>";
            string logonUrl = $@"https://id.zenvenex.net/connect/authorize?redirect_uri={successUrlEncoded}&scope={scope}&client_id={client_id}&response_type=code&state={transaction_id}";
            string signupUrl = @"https://go.service.example/app/zenvenex_signup";
            return (logonurl: logonUrl, signupurl: signupUrl);
        }

    }
}
