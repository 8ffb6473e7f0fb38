/*
 * A parametric equalizer config that also lists its related channels and raises its own typed
 * Changed.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQParametricEqualizer : ParametricEqualizerConfig
	{
		// Accessors
		// --- Many-to-Many Relation ---
		DataList<PEQChannel> Channels
		{
			get;
		}
		// Methods
		// Events
		event Action<PEQParametricEqualizer> Changed;
	}
	#endregion
}
