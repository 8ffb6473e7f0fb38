/*
 * Edits a user can make to a disc link: identify, deny or revert.
 */
namespace Zalsabex.Broker.Api
{
    public enum DiscLinkEdit : int
    {
        Identify = 0,
        Deny = 1,
        Revert = 2,
    }
}
