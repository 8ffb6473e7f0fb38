/*
 * Declares one asynchronous operation authorizing a request from its method, path and optional
 * content details.
 */
using System.Threading.Tasks;

namespace Zalsabex.ServiceProxies
{
    public interface IAuthProvider
    {
        Task<Zalsabex.ServiceProxies.AuthorizeResult> Authorize(string method, string pathandquery, string contenthash = null, string contenttype = null);
    }
}
