/*
 * A GainDb value with its own callback setter, plus a list of related channels.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQGain
	{
		// Accessors
		// --- State ---
		double GainDb
		{
			get;
		}
		void SetGainDb(double gain_db, ResultCallback cb_result);
		// Methods
		// -- Many-to-Many Relation ---
		DataList<PEQChannel> Channels
		{
			get;
		}
		// Events
		event Action<PEQGain> Changed;
	}
	#endregion
}
