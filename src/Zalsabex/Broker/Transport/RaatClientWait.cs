namespace Zalsabex.Broker.Transport;

using System;

/// <summary>
/// Waits for an alive but unconnected RaatClient endpoint to finish reconnecting.
/// </summary>
// :: Polls until the endpoint reconnects (Ready), goes away (Gone), or the deadline
// passes (timeout). Settles exactly once.
//
// deps: probe :: () -> readiness, now :: () -> DateTime,
// schedule :: (ms, Action) -> void.
public sealed class RaatClientWait {
	private readonly Func<RaatClientReadiness> _probe;
	private readonly Func<DateTime> _now;
	private readonly Action<int, Action> _schedule;
	private readonly int _pollms;
	private readonly int _timeoutms;
	public RaatClientWait(Func<RaatClientReadiness> probe, Func<DateTime> now, Action<int, Action> schedule, int pollms, int timeoutms) {
		_probe = probe;
		_now = now;
		_schedule = schedule;
		_pollms = pollms;
		_timeoutms = timeoutms;
	}
	// :: Start waiting; settle exactly once: true = became ready, false = gone/timed out.
	public void Run(Action<bool> cb_ready) {
		// The deadline is fixed once here and passed down, so rescheduled polls don't extend it;
		// timeoutms 5000 at 12:00:00 means no retry after 12:00:05.
		_Poll(_now() + TimeSpan.FromMilliseconds(_timeoutms), cb_ready);
	}
	private void _Poll(DateTime deadline, Action<bool> cb_ready) {
		switch (_probe()) {
			case RaatClientReadiness.Ready:
				cb_ready(true);
				return;
			case RaatClientReadiness.Gone:
				cb_ready(false);
				return;
			default:
				// The probe runs before the deadline check, so an endpoint that is ready exactly
				// at the deadline still reports true.
				if (_now() >= deadline) {
					cb_ready(false);
					return;
				}
				// Each poll schedules at most one successor, so only one chain is live and the
				// callback runs once.
				_schedule(_pollms, delegate () {
					_Poll(deadline, cb_ready);
				});
				return;
		}
	}
}
