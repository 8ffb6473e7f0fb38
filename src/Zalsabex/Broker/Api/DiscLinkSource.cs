/*
 * Ways a disc link was made. None is 3, so a default value of 0 means IndexContainment.
 */
namespace Zalsabex.Broker.Api
{
    public enum DiscLinkSource : int
    {
        IndexContainment = 0,
        LocalMerge = 1,
        UserIdentified = 2,
        None = 3,
        Searched = 4,
    }
}
