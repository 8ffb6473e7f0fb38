/*
 * One channel's DelayMs and a hidden flag; for example SetDelayMs(2.5, cb) requests 2.5, and cb
 * receives the outcome.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQDelayRule
	{
		// Accessors
		// --- State ---
		DspChannel Channel
		{
			get;
		}
		bool IsHidden
		{
			get;
		}
		double DelayMs
		{
			get;
		}
		// Methods
		void SetDelayMs(double value, ResultCallback cb_result);
		// Events
		event Action<PEQDelayRule> Changed;
	}
	#endregion
}
