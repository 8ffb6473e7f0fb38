/*
 * Identity of a performance: a long id, its Broker and a MediaSource.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PerformanceBase
	{
		// Accessors
		// --- Metadata ---
		long PerformanceId
		{
			get;
		}
		Broker Broker
		{
			get;
		}
		MediaSource Source
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
