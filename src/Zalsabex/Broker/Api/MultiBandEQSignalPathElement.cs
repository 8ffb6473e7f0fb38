/*
 * Signal path element for a multi-band EQ, with a nullable value and a preset name.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface MultiBandEQSignalPathElement
	{
		// Accessors
		// --- Metadata ---
		double? Value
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
