/*
 * Signal path element reporting a parametric EQ's filter count and preset name.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface ParametricEQSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		int FilterCount
		{
			get;
		}
		string PresetName
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
