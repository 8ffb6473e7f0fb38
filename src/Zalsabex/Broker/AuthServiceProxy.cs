/*
 * Client for the auth service. AuthApp posts an AuthAppRequest to a fixed relative path and
 * decodes an AuthAppResponse, and MessagePack maps each field by its own name. The base URL and
 * the environment can be replaced for the whole process through two static fields.
 */
using System.Threading.Tasks;
using Base;
using static Base.EasyHttp;
using static Base.JSON;
using Zalsabex.ServiceProxies;
using System.Threading;
using MessagePack;

namespace Zalsabex.Broker;

internal class AuthServiceProxy : BaseProxy
{
    /// <summary>
    /// The lambdas read the static fields when the base invokes them, so values assigned after
    /// construction still take effect.
    /// </summary>
    public AuthServiceProxy(string baseurl = null)
        : base("https://auth.example/", 1, "authservice",
            () => OverrideBaseUrl,
            () => Environment,
            baseurl)
    {
    }

    public static string OverrideBaseUrl;
    public static string Environment;

    public Task<Result<AuthAppResponse>> AuthApp(AuthAppRequest req, CancellationToken ctok = default(CancellationToken))
    {
        return Post<AuthAppResponse>("auth/zalsabex3", req, ctok);
    }

    protected override Params DefaultParams()
    {
        var p = base.DefaultParams();
        // Tracing is turned off for every call made through this proxy.
        p.Trace = false;

        return p;
    }
}

[MessagePackObject(keyAsPropertyName: true)]
public class AuthAppRequest
{
    public string product;
    public string machineId;
    public string coreId;
    public string token;
    public string userId;
    public string publicKey;
}

[MessagePackObject(keyAsPropertyName: true)]
public class AuthAppResponse
{
    public string appEntitlement;
    public string servicesEntitlement;
    public string refreshTime;
}
