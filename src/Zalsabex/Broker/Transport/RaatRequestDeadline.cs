namespace Zalsabex.Broker.Transport;

using System;

/// <summary>
/// Bounds a RaatClient request that might never answer.
/// </summary>
public static class RaatRequestDeadline {
	// :: Run ONE request with a hard deadline. `send` receives the single settle callback,
	// which is called with the real completion result; if it never answers, `on_timeout`
	// runs and the callback fires `timedout` instead. Whichever lands first wins; the late
	// one is dropped so nothing is settled twice.
	//
	// deps: schedule — (ms, Action) -> Unit; on_timeout — () -> Unit;
	// send — (Action<T>) -> Unit; cb_result — the caller's callback, run exactly once.
	public static void Run<T>(Action<int, Action> schedule, int timeoutms, T timedout, Action on_timeout, Action<Action<T>> send, Action<T> cb_result) {
		var settled = false;
		Action<T> finish = delegate (T result) {
			if (settled) {
				return;
			}
			settled = true;
			cb_result(result);
		};
		// The timer is armed before send, so a send that never calls back is still bounded.
		schedule(timeoutms, delegate () {
			if (settled) {
				return;
			}
			// on_timeout runs only if no result arrived first; a later real result hits settled
			// and is dropped.
			on_timeout();
			finish(timedout);
		});
		send(finish);
	}
}
