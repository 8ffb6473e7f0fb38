/*
 * Signal path element that carries its loudness setting as a string.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface LoudnessSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		string Value
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
