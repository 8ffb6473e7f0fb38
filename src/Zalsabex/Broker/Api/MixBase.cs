/*
 * Identity shared by mixes: a Sooid id and a Broker reference.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface MixBase
	{
		// Accessors
		// --- Metadata ---
		Sooid MixId
		{
			get;
		}
		Broker Broker
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
