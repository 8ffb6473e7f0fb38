/*
 * Holds the message list and registers the device, with both calls reporting through callbacks.
 * RegisterDevice takes seven strings in a row, so swapped arguments still compile.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Messaging
	{
		// Accessors
		// --- State ---
		DataList<Message> Messages
		{
			get;
		}
		// Methods
		void RegisterDevice(string id, string token, string userid, string platform, string version, string product, string language, ResultCallback cb_result);
		void GetMessages(ResultCallback cb_result);
		// Events
		event Action<Messaging> Changed;
	}
	#endregion
}
