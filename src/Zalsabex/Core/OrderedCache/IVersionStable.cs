/*
 * Lets an object return a stable version of itself, typed covariantly as T.
 */
namespace Zalsabex.Core.OrderedCache;

public interface IVersionStable<out T>
{
    T GetStableVersion();
}
