/*
 * Sort orders for countries; Name is the only choice.
 */
namespace Zalsabex.Broker.Api
{
    public enum CountryOrdering : int
    {
        Name = 0,
    }
}
