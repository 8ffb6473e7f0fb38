/*
 * Defines a client for an authentication service, plus the MessagePack request and response shapes
 * it posts and reads. The base URL can be overridden through static fields that are read via the
 * lambdas passed to the base proxy. AuthApp posts to the "auth/zalsabex3" path, and DefaultParams
 * turns tracing off for every call of this proxy.
 */
using Base;
using MessagePack;
using Zalsabex.ServiceProxies;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EasyHttp = Base.EasyHttp;

namespace Eldelin.Broker
{
    class AuthServiceProxy : BaseProxy
    {
        static public string OverrideBaseUrl;
        static public string Environment;

        public AuthServiceProxy(string baseurl = null)
            : base("https://auth.service.example/", 1, "authservice", () => OverrideBaseUrl, () => Environment, baseurl: baseurl)
        {
        }

        public Task<Base.Result<AuthAppResponse>> AuthApp(AuthAppRequest req, CancellationToken ctok = default(CancellationToken))
        {
            return Post<AuthAppResponse>("auth/zalsabex3", req, ctok);
        }

        protected override EasyHttp.Params DefaultParams()
        {
            var p = base.DefaultParams();
            p.Trace = false;
            return p;
        }
    }

    /// <summary>
    /// MessagePackObject(true) keys fields by name, so renaming a field changes the wire format.
    /// </summary>
    [MessagePackObject(true)] public class AuthAppRequest
    {
        public string product;
        public string machineId;
        public string coreId;

        public string token;
        public string userId;

        public string publicKey;
    }

    [MessagePackObject(true)] public class AuthAppResponse
    {
        public string appEntitlement;
        public string servicesEntitlement;
        public string refreshTime;
    }
}
