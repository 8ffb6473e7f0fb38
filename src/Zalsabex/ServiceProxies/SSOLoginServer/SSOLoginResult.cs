/*
 * Turns a parsed JSON dictionary into a login result holding the user id, access and logout tokens
 * and group names, and formats it as text with both tokens hidden.
 */
using System.Collections.Generic;
using System.Linq;

using Zalsabex.JSONExtensions;

namespace Zalsabex.ServiceProxies.SSOLoginServer
{
    public sealed class SSOLoginResult
    {
        public string UserId { get; set; }
        public string Token { get; set; }
        public string LogoutToken { get; set; }
        public int Expiration { get; set; }
        public List<string> Groups { get; set; }

        public static SSOLoginResult FromJSON(Base.JDictionary data)
        {
            var result = new SSOLoginResult();
            result.UserId = data.GetString("userid");
            result.Token = data.GetString("access_token");
            result.LogoutToken = data.GetString("logout_token");
            // Always 30 and never read from data.
            result.Expiration = 30;
            // Each group entry is cast to string, and ToList produces the List the property holds.
            result.Groups = data.GetList<string>("groups", x => (string)x).ToList();
            return result;
        }

        public override string ToString()
        {
            return $"UserId: {UserId} \nToken: <redacted> \nLogoutToken: <redacted> \nExpiration: {Expiration} \nGroups: {(Groups != null ? string.Join(", ", Groups) : null)}";
        }
    }
}
