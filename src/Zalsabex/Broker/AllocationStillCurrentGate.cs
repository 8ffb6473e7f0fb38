using Base;

namespace Zalsabex.Broker
{
    internal static class AllocationStillCurrentGate
    {
	public static bool MayApply(object captured, object current, bool refreshWasAbandoned)
	    => captured != null && ReferenceEquals(captured, current) && !refreshWasAbandoned;

	// What the callback should receive when the gate refuses.
	public static Status StatusWhenRefused(object current)
	    => current != null ? Status.Success : Status.NotLoggedIn;
    }
}
