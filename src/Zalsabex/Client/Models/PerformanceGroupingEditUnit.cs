/*
 * Wraps a required or optional PerformanceGrouping edit as an edit unit, passing false as Init's
 * first argument in both cases.
 */
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class PerformanceGroupingEditUnit : EditRefUnit<PerformanceGrouping>
	{
		public PerformanceGroupingEditUnit(EditRequiredRefInfo<PerformanceGrouping> e)
		{
			Init(false, e);
		}

		public PerformanceGroupingEditUnit(EditOptionalRefInfo<PerformanceGrouping> e)
		{
			Init(false, e);
		}
	}
}
