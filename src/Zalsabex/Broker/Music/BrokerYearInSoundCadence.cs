/*
 * Supplies a real-time IYearInSoundClock, an immutable record of one Year-in-Sound run's outcome,
 * and a set of tunable counts and durations with their defaults.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Http;

namespace Zalsabex.Broker.Music
{
    // The real clock: DateTime.UtcNow and Task.Delay.
    internal sealed class SystemYearInSoundClock : IYearInSoundClock
    {
        public DateTime UtcNow => DateTime.UtcNow;
        public Task Delay(TimeSpan span) => Task.Delay(span);
    }

    internal sealed class YearInSoundRunResult
    {
        /// <summary>
        /// Only Status is required; the check-in time, upload reason and attempt detail default to
        /// null, and ScheduleChanged defaults to false.
        /// </summary>
        public YearInSoundRunResult(YearInSoundRunStatus status, DateTime? next_checkin_after = null,
            bool schedule_changed = false, string next_upload_reason = null, string attempt_detail = null)
        {
            this.Status = status;
            this.NextCheckinAfterUtc = next_checkin_after;
            this.ScheduleChanged = schedule_changed;
            this.NextUploadReason = next_upload_reason;
            this.AttemptDetail = attempt_detail;
        }

        public YearInSoundRunStatus Status { get; }
        public DateTime? NextCheckinAfterUtc { get; }
        public bool ScheduleChanged { get; }
        public string NextUploadReason { get; }
        public string AttemptDetail { get; }
    }

    /// <summary>
    /// These are public mutable fields, so a caller can override any default on its own instance;
    /// for example, CheckinCadence defaults to 24 hours and DumpDelay to 30 seconds.
    /// </summary>
    internal sealed class YearInSoundOptions
    {
        public int MaxAttemptsPerStep = 6;
        public TimeSpan MinStartupDelay = TimeSpan.FromMinutes(1);
        public TimeSpan MaxStartupDelay = TimeSpan.FromMinutes(10);
        public TimeSpan BitRecheck = TimeSpan.FromHours(1);
        public TimeSpan FailureRetry = TimeSpan.FromHours(1);
        public TimeSpan RejectedRetry = TimeSpan.FromHours(6);
        public TimeSpan CheckinCadence = TimeSpan.FromHours(24);
        public TimeSpan DumpDelay = TimeSpan.FromSeconds(30);
        public TimeSpan MinCoreAge = TimeSpan.FromMinutes(10);

        public TimeSpan SettleInterval = TimeSpan.FromMinutes(2);
        public TimeSpan SettleTimeout = TimeSpan.FromMinutes(60);
    }
}
