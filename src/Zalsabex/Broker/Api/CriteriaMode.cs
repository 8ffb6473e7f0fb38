/*
 * Sets how multiple criteria combine: all must match (And) or any one may match (Or).
 */
namespace Zalsabex.Broker.Api
{
    public enum CriteriaMode : int
    {
        And = 0,
        Or = 1,
    }
}
