/*
 * Sort orders for period lists; name is the only option.
 */
namespace Zalsabex.Broker.Api
{
	public enum PeriodOrdering
	{
		Name = 0
	}
}
