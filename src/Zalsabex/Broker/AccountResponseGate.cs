// Decides whether a server response may be applied to an account.
using Base;

namespace Zalsabex.Broker
{
    internal static class AccountResponseGate
    {
	/// <summary>
	/// All four conditions must hold; accounts are compared by reference, so an equal but different
	/// object is refused.
	/// </summary>
	public static bool MayApply(object capturedAccount, object currentAccount, bool sentTokenHeld, bool refreshWasAbandoned)
	{
	    if (!sentTokenHeld) return false;
	    if (refreshWasAbandoned) return false;
	    if (capturedAccount == null || currentAccount == null) return false;
	    return capturedAccount == currentAccount;
	}
    }
}
