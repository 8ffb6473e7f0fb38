/*
 * One entry in PEQItem's filter list, with an enable switch and one getter per filter kind:
 * parametric EQ, delay, SOS, remix, gain, phase inversion and mute.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQFilter
	{
		// Accessors
		// --- State ---
		bool IsEnabled
		{
			get;
		}
		// Methods
		void SetEnabled(bool enabled, ResultCallback cb_result);
		// --- Containers ---
		PEQParametricEqualizer ParametricEqualizer
		{
			get;
		}
		PEQDelay Delay
		{
			get;
		}
		PEQSOS SOS
		{
			get;
		}
		PEQRemix Remix
		{
			get;
		}
		PEQGain Gain
		{
			get;
		}
		PEQInvertPhase InvertPhase
		{
			get;
		}
		PEQMute Mute
		{
			get;
		}
		// Events
		event Action<PEQFilter> Changed;
	}
	#endregion
}
