/*
 * Maps numeric error codes from the proxy service onto Base.Status values, using shared statuses
 * where they exist and five service-specific ones declared here.
 */
namespace Zalsabex.Zenvenex;

using Base;

/// <summary>
/// ZENVENEX-specific response codes for the external HTTP proxy service
/// </summary>
public static class ZenvenexStatus
{
    public static readonly Base.Status BadRequest = new Base.Status("BadRequest");
    public static readonly Base.Status InvalidAccessToken = new Base.Status("InvalidAccessToken");
    public static readonly Base.Status InvalidAuthentication = new Base.Status("InvalidAuthentication");
    public static readonly Base.Status InvalidSubscription = new Base.Status("InvalidSubscription");
    public static readonly Base.Status Unauthorized = new Base.Status("Unauthorized");

    /// <summary>
    /// 401 maps to InvalidAuthentication and 403 to InvalidAccessToken. Both 500 and 503 map to
    /// ServiceUnavailable. Any other code, for example 502, is logged as a warning and becomes
    /// UnexpectedError.
    /// </summary>
    public static Base.Status ToStatus(this int zenvenex_error, string? message = null)
    {
        switch (zenvenex_error)
        {
            case 400: return ZenvenexStatus.BadRequest;
            case 401: return ZenvenexStatus.InvalidAuthentication;
            case 403: return ZenvenexStatus.InvalidAccessToken;
            case 404: return Base.Status.NotFound;
            case 429: return Base.Status.QuotaExceeded;
            case 500: return Base.Status.ServiceUnavailable;
            case 503: return Base.Status.ServiceUnavailable;
            default:
                Base.Log.WriteWarning("[zenvenex/proxy] unrecognized error code {0}", zenvenex_error);
                return Base.Status.UnexpectedError;
        }
    }
}
