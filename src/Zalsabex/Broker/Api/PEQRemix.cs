/*
 * Remix rules plus a channel list typed DspChannel, not PEQChannel as on its siblings. Rules are
 * removed as a list and created from a PEQRemixRuleCreate, both with callbacks.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQRemix
	{
		// Accessors
		// --- Collections ---
		DataList<PEQRemixRule> Rules
		{
			get;
		}
		DataList<DspChannel> Channels
		{
			get;
		}
		// Methods
		void RemoveRules(IList<PEQRemixRule> rules, ResultCallback cb_result);
		void CreateRule(PEQRemixRuleCreate data, ResultCallback cb_result);
		// Events
		event Action<PEQRemix> Changed;
	}
	#endregion
}
