/*
 * Identity of a performer: a long id, its Broker and a MediaSource.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PerformerBase
	{
		// Accessors
		// --- Metadata ---
		long PerformerId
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
