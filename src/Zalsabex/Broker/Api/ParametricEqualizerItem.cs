/*
 * An equalizer config that adds its own typed Changed event.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface ParametricEqualizerItem : ParametricEqualizerConfig
	{
		// Events
		event Action<ParametricEqualizerItem> Changed;
	}
	#endregion
}
