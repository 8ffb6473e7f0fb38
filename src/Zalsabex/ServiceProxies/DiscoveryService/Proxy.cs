/*
 * Sends discovery requests as JSON. Query, Register and Unregister each serialize their request
 * and post it to a named command through BaseProxy.PostJSON. On success the returned value is
 * parsed into the matching response type; a failed result is passed on without parsing.
 */
using Zalsabex;
using Zalsabex.JSONExtensions;
using Base;


namespace Zalsabex.ServiceProxies.DiscoveryService
{
    public class Proxy : BaseProxy
    {
        /// <summary>
        /// The lambdas read the static OverrideBaseUrl and Environment each time the base class
        /// calls them, so a change to those fields reaches every Proxy instance without rebuilding
        /// it.
        /// </summary>
        public Proxy(string baseurl = null) : base(
            defaultbaseurl: "https://discovery.service.example/",
            protocolversion: 1,
            commandlinearg: "discoveryservice",
            getoverridebaseurl:     () => OverrideBaseUrl,
            getenvironment:         () => Environment,
            proxybaseurl: baseurl
        )
        {}

        public async System.Threading.Tasks.Task<Result<QueryResponse>> Query(QueryRequest req, System.Threading.CancellationToken ctok = default)
        {
            var res = await PostJSON("query", req.ToJson() ,ctok);
            if (res.IsSuccess)
            {
                return new Result<QueryResponse>(QueryResponse.FromJson(res.Value));
            }
            else
            {
                // The failed result goes to Result's constructor as it is, and
                // QueryResponse.FromJson is not called.
                return new Result<QueryResponse>(res);
            }
        }

        public static string OverrideBaseUrl = null;

        public async System.Threading.Tasks.Task<Result<RegisterResponse>> Register(RegisterRequest req, System.Threading.CancellationToken ctok = default)
        {
            var res = await PostJSON("register", req.ToJson() ,ctok);
            if (res.IsSuccess)
            {
                return new Result<RegisterResponse>(RegisterResponse.FromJson(res.Value));
            }
            else
            {
                return new Result<RegisterResponse>(res);
            }
        }

        public async System.Threading.Tasks.Task<Result<UnregisterResponse>> Unregister(UnregisterRequest req, System.Threading.CancellationToken ctok = default)
        {
            var res = await PostJSON("unregister", req.ToJson() ,ctok);
            if (res.IsSuccess)
            {
                return new Result<UnregisterResponse>(UnregisterResponse.FromJson(res.Value));
            }
            else
            {
                return new Result<UnregisterResponse>(res);
            }
        }

        /// <summary>
        /// Static like OverrideBaseUrl, and read only through the getenvironment lambda passed to
        /// the base constructor.
        /// </summary>
        public static string Environment = null;
    };
}
