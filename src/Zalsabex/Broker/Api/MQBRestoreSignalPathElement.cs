/*
 * Records a bit-depth change in the signal path, for example FromBitsPerSample 16 to
 * ToBitsPerSample 24.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface MQBRestoreSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		int FromBitsPerSample
		{
			get;
		}
		int ToBitsPerSample
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
