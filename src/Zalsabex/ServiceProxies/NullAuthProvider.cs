/*
 * Authorize ignores its arguments and returns an already-completed task holding a default
 * AuthorizeResult, whose IsSuccess is false.
 */
using System.Threading.Tasks;

namespace Zalsabex.ServiceProxies
{
    public class NullAuthProvider : IAuthProvider
    {
        public Task<AuthorizeResult> Authorize(string method, string pathandquery, string contenthash = null, string contenttype = null)
            => Task.FromResult<AuthorizeResult>(new AuthorizeResult());
    }
}
