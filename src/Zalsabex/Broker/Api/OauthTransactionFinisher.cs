/*
 * Handed back by StartOauth; holds login and create URLs and raises Done with itself and a string.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface OauthTransactionFinisher
	{
		// Accessors
		// --- State ---
		string LoginUrl
		{
			get;
		}
		string CreateUrl
		{
			get;
		}
		// Methods
		// Events
		event Action<OauthTransactionFinisher, string> Done;
	}
	#endregion
}
