/*
 * A named equalizer preset whose only property is Name; Changed passes the preset.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface ParametricEqualizerPreset
	{
		// Accessors
		// --- State ---
		string Name
		{
			get;
		}
		// Methods
		// Events
		event Action<ParametricEqualizerPreset> Changed;
	}
	#endregion
}
