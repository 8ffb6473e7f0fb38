using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.ServiceProxies.SSOLoginServer
{
    /// <summary>
    /// Proxy for the single sign-on server: builds the browser login URL (PKCE, S256) and trades the
    /// code the browser brings back, with its verifier, for the account's tokens.
    /// </summary>
    public class Proxy : BaseProxy
    {
        public Proxy(string baseurl) : base(baseurl, 1, "ssologinserver", () => OverrideBaseUrl, () => Environment, null)
        {
        }

        public static string? OverrideBaseUrl;
        public static string? Environment;

        /// <summary>
        /// state is appended as it is (empty, or "&amp;state=...").
        /// </summary>
        public string GetAccountLoginUrl(string appid, string challenge, string state)
        {
            return BaseUrl + "/login?client_id=" + UrlEncoding.Encode(appid)
                 + "&code_challenge=" + UrlEncoding.Encode(challenge)
                 + "&code_challenge_method=S256" + state;
        }

        public async Task<Result<SSOLoginResult>> GetLogin(string verifier, string code)
        {
            var request = new JDictionary(
                "grant_type", "authorization_code",
                "code", code,
                "code_verifier", verifier);
            var result = await PostJSON("token", request, CancellationToken.None);
            if (result.IsFailure)
                return new Result<SSOLoginResult>(result);
            return SSOLoginResult.FromJSON(result.Value);
        }
    }
}
