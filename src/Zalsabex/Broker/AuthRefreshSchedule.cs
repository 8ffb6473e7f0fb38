using System;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Broker
{
    // Decides when the heartbeat asks Login to confirm the credential, and how to
    // react to the answer.
    internal sealed class AuthRefreshSchedule
    {
	public DateTime Next { get; private set; }

	public static readonly Status NothingRefreshed = new("NothingRefreshed");

	// One Login attempt: the renewal interval is paid up front, and
	// RefreshedNothing and Failed record how that payment is reversed.
	public sealed class Attempt
	{
	    // What Next was before the attempt began.
	    public DateTime Previous { get; }
	    public DateTime Deadline { get; }

	    Attempt(DateTime previous, DateTime deadline)
	    {
		Previous = previous;
		Deadline = deadline;
	    }

	    /// <summary>
	    /// Next is moved to the attempt's deadline at once, so overlapping heartbeats do not start
	    /// another attempt.
	    /// </summary>
	    internal static Attempt Open(AuthRefreshSchedule schedule, DateTime now, TimeSpan authinterval)
	    {
		var attempt = new Attempt(schedule.Next, now + authinterval);
		schedule.Next = attempt.Deadline;
		return attempt;
	    }
	}

	public enum HeartbeatAction { None, Forced, Due }

	int _failures;

	public void Reset(DateTime next)
	{
	    Next = next;
	    _failures = 0;
	}

	public bool IsDue(DateTime now) => now > Next;

	public HeartbeatAction OnHeartbeat(DateTime now, bool forceauth)
	{
	    if (forceauth) return HeartbeatAction.Forced;
	    return IsDue(now) ? HeartbeatAction.Due : HeartbeatAction.None;
	}

	public Attempt Begin(DateTime now, TimeSpan authinterval)
	    => Attempt.Open(this, now, authinterval);

	public static bool StillForced(bool force, Result login)
	    => force && !login.IsSuccess;

	/// <summary>
	/// Undoes the up-front move only if no later attempt or reset has changed Next since.
	/// </summary>
	public void RefreshedNothing(Attempt attempt)
	{
	    if (Next == attempt.Deadline)
		Next = attempt.Previous;
	}

	// Completes an attempt's TaskCompletionSource once; a failure is reported
	// through recordfailure before the source is completed.
	public static void Complete(TaskCompletionSource<Result> refresh, Result result, System.Action<Result> recordfailure)
	{
	    if (refresh.Task.IsCompleted)
		return;

	    // NothingRefreshed is not a failure and is never recorded.
	    if (!result.IsSuccess && result.Status != NothingRefreshed)
		recordfailure(result);

	    refresh.TrySetResult(result);
	}

	// Turns a login's result into the one the caller is handed, so that refreshing
	// nothing costs the caller nothing.
	public static Task<Result> Settle(Result result, Task<Result> login, bool hasaccount)
	{
	    if (result.Status != NothingRefreshed)
		return Task.FromResult(result);

	    // With no login task, the caller gets Success when an account exists and NotLoggedIn
	    // otherwise.
	    var settled = login ?? Task.FromResult<Result>(hasaccount ? Status.Success : Status.NotLoggedIn);
	    return settled;
	}

	// Only the attempt that still owns Next records its failure.
	public DateTime? Failed(Attempt attempt, Status status, bool accounttokencleared, DateTime now, TimeSpan floor, TimeSpan ceiling, double jitterfraction)
	{
	    // Another attempt or a reset has taken Next over, so this failure must not move it.
	    if (Next != attempt.Deadline)
		return null;

	    DateTime? written = null;

	    if (AuthRetryPolicy.ShouldRetry(status, accounttokencleared))
	    {
		_failures++;
		var delay = AuthRetryPolicy.Delay(_failures, floor, ceiling);
		// Jitter is a fraction of the delay: a 120 s delay with 0.25 gives 150 s.
		var retry = now + delay + TimeSpan.FromSeconds(jitterfraction * delay.TotalSeconds);
		if (AuthRetryPolicy.ShouldWrite(retry, Next, now))
		{
		    Next = retry;
		    written = retry;
		}
	    }

	    // The earliest pending refresh wins.
	    if (attempt.Previous > now && attempt.Previous < Next)
		Next = attempt.Previous;

	    return written;
	}

	public void Succeeded(DateTime now, TimeSpan authinterval, DateTime nextrefresh)
	{
	    _failures = 0;
	    Next = now + authinterval;
	    // A server-supplied earlier refresh time wins over the regular interval.
	    if (nextrefresh < Next)
		Next = nextrefresh;
	}
    }
}
