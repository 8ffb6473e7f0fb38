/*
 * Classifies a failed renewal as transient or needing intervention, and for transient ones
 * computes a doubling retry delay and whether that retry should replace the pending refresh time.
 */
using System;
using Base;

namespace Zalsabex.Broker
{
    internal static class AuthRetryPolicy
    {
	public const int DefaultFloorSeconds = 30;
	public const int DefaultAuthIntervalSeconds = 60 * 60;
	public const int DefaultMaxSeconds = 60 * 60;

	public static TimeSpan Delay(int failures, TimeSpan floor, TimeSpan ceiling)
	{
	    var max = ceiling.TotalSeconds;
	    var seconds = floor.TotalSeconds;

	    // A non-positive floor gives no delay; a non-positive ceiling returns the floor undoubled.
	    if (seconds <= 0) return TimeSpan.Zero;
	    if (max <= 0) return TimeSpan.FromSeconds(seconds);

	    // One doubling per failure after the first: with a 30s floor and 3600s ceiling, failure 1
	    // gives 30s, failure 3 gives 120s, and failure 8 reaches 3840s and is cut to 3600s.
	    for (int i = 1; i < failures && seconds < max; i++)
		seconds *= 2;

	    return TimeSpan.FromSeconds(Math.Min(seconds, max));
	}

	public enum FailureClass
	{
	    Transient,
	    InterventionRequired
	}

	public static FailureClass Classify(Status status, bool accounttokencleared)
	{
	    // A cleared account token needs intervention whatever the status.
	    if (accounttokencleared)
		return FailureClass.InterventionRequired;

	    if (status == Status.NetworkError ||
		status == Status.NetworkTimeout ||
		status == Status.ServiceUnavailable ||
		status == Status.UnexpectedError ||
		status == Status.InvalidRemoteData)
		return FailureClass.Transient;

	    return FailureClass.InterventionRequired;
	}

	public static bool ShouldRetry(Status status, bool accounttokencleared)
	    => Classify(status, accounttokencleared) == FailureClass.Transient;

	/// <summary>
	/// Writes the retry only if it comes before the pending refresh, or the pending one is already
	/// due.
	/// </summary>
	public static bool ShouldWrite(System.DateTime retry, System.DateTime nextauthrefresh, System.DateTime now)
	    => retry < nextauthrefresh || nextauthrefresh <= now;
    }
}
