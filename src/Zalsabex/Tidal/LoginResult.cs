/*
 * Holds the ids from a login response and round-trips them through JSON, because ToJson writes the
 * same three keys that Parse reads. userId and countryCode are read with GetString, and sessionId
 * with the optional GetOptString.
 */
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tidal;

public class LoginResult
{
    public string UserId { get; set; }
    public string SessionId { get; set; }
    public string CountryCode { get; set; }

    public static LoginResult Parse(object o)
    {
        return new()
        {
            UserId = o.GetString("userId"),
            SessionId = o.GetOptString("sessionId"),
            CountryCode = o.GetString("countryCode")
        };
    }

    public object ToJson()
    {
        JDictionary result = new()
        {
            ["userId"] = UserId,
            ["sessionId"] = SessionId,
            ["countryCode"] = CountryCode
        };
        return result;
    }
}
