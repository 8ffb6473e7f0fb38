/*
 * One rule with input and output channels, GainDb and an InvertPhase flag. Each has its own setter
 * with a callback, so updating all four takes four calls.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQRemixRule
	{
		// Accessors
		// --- State ---
		DspChannel InputChannel
		{
			get;
		}
		DspChannel OutputChannel
		{
			get;
		}
		double GainDb
		{
			get;
		}
		bool InvertPhase
		{
			get;
		}
		void SetInputChannel(DspChannel input_channel, ResultCallback cb_result);
		void SetOutputChannel(DspChannel output_channel, ResultCallback cb_result);
		void SetGainDb(double gain_db, ResultCallback cb_result);
		void SetInvertPhase(bool invert_phase, ResultCallback cb_result);
		// Methods
		// Events
		event Action<PEQRemixRule> Changed;
	}
	#endregion
}
