/*
 * On an Unauthorized or Banned status, clears the account token and fires the matching callback,
 * but only if the sent token was still held.
 */
using System;
using Base;

namespace Zalsabex.Broker
{
    internal static class AccountErrorStatus
    {
	public static void Apply(
	    IAccountToken token,
	    string sentToken,
	    Status status,
	    Action onLoggedOut,
	    Action onBanned)
	{
	    if (status == Status.Unauthorized)
	    {
		if (!token.ClearIfHeld(sentToken)) return;
		onLoggedOut();
	    }
	    if (status == new Status("Banned"))
	    {
		if (!token.ClearIfHeld(sentToken)) return;
		onBanned();
	    }
	}
    }
}
