/*
 * One message with templates, user data, tags, a rule, nullable timestamps and a status.
 * NotifySeen, NotifyEngaged and Dismiss take no callback and return nothing.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Message
	{
		// Accessors
		// --- State ---
		DataList<MessageTemplate> Templates
		{
			get;
		}
		DataDictionary<string, string> UserData
		{
			get;
		}
		DataList<string> Tags
		{
			get;
		}
		Rule Rule
		{
			get;
		}
		DateTime? ExpiresAt
		{
			get;
		}
		DateTime? CreatedAt
		{
			get;
		}
		MessageStatus Status
		{
			get;
		}
		// Methods
		void NotifySeen();
		void NotifyEngaged();
		void Dismiss();
		// Events
		event Action<Message> Changed;
	}
	#endregion
}
