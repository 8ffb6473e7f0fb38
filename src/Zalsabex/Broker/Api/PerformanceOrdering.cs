/*
 * Performance sort keys; Date is 0 and the default value.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum PerformanceOrdering
	{
		Date,
		Album,
		Ensemble,
		Location,
		Conductor,
		MostPopular,
	}
	#endregion
}
