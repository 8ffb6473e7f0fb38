/*
 * Immutable value holding the outcome, HTTP status code, optional retry delay and response body of
 * one Year in Sound request.
 */
using System;

namespace Zalsabex.Broker.Music;

internal readonly struct YearInSoundHttpResult
{
    public YearInSoundHttpOutcome Outcome { get; }
    public int StatusCode { get; }
    public TimeSpan? RetryAfter { get; }
    public string Body { get; }

    public YearInSoundHttpResult(YearInSoundHttpOutcome outcome, int status_code, TimeSpan? retry_after, string body)
    {
        Outcome = outcome;
        StatusCode = status_code;
        RetryAfter = retry_after;
        Body = body;
    }
}
