/*
 * Sort orders for credit role lists: by Name or by Precedence.
 */
namespace Zalsabex.Broker.Api
{
    public enum CreditRoleOrdering : int
    {
        Name = 0,
        Precedence = 1,
    }
}
