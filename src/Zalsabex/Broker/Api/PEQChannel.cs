/*
 * One DSP channel as used by PEQ parts, with hidden and enabled flags; SetEnabled reports through
 * its callback.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQChannel
	{
		// Accessors
		// --- State ---
		DspChannel Channel
		{
			get;
		}
		bool IsEnabled
		{
			get;
		}
		bool IsHidden
		{
			get;
		}
		// Methods
		void SetEnabled(bool enabled, ResultCallback cb_result);
		// Events
		event Action<PEQChannel> Changed;
	}
	#endregion
}
