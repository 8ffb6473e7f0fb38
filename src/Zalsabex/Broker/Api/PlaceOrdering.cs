/*
 * Sort orders for place lists; name is the only option.
 */
namespace Zalsabex.Broker.Api
{
	public enum PlaceOrdering
	{
		Name = 0
	}
}
