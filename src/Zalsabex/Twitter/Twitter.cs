// Stand-in for the Twitter sign-in service (a host this rebuild does not reach): it answers every
// request NotAvailable, so the profile page's Twitter link runs and reports that the service can't
// be reached.
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Twitter
{
    public class Twitter
    {
        /// <summary>The request token of a sign-in in progress.</summary>
        public class OAuth
        {
        }

        /// <summary>The credentials the profile keeps once sign-in succeeded.</summary>
        public string Credentials { get; private set; }

        public Task<Result<OAuth>> StartOAuth(CancellationToken cancel)
        {
            return Task.FromResult(new Result<OAuth>(Status.NotAvailable));
        }

        /// <summary>The page where the user approves the request token.</summary>
        public string RequestOAuthUrl(OAuth oauth)
        {
            return null;
        }

        public Task<Result> FinishOAuth(OAuth oauth, string code, CancellationToken cancel)
        {
            return Task.FromResult(new Result(Status.NotAvailable));
        }
    }
}
