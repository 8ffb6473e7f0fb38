/*
 * Adapts the background-work object to the metadata refresh schedule interface: each member
 * forwards straight to the matching property or method of the instance passed to the constructor.
 */
using System;

namespace Zalsabex.Broker.Music;

// Delegates to the `BackgroundWork` instance it is given.
internal sealed class BackgroundWorkRefreshSchedule
    : IMetadataRefreshSchedule
{
    private readonly BackgroundWork _bgwork;

    public BackgroundWorkRefreshSchedule(BackgroundWork bgwork)
    {
        _bgwork = bgwork;
    }

    public bool SchedulingEnabled => _bgwork.BackgroundWorkSchedulingEnabled;

    public bool IsWithinWindow => _bgwork.IsWithinUserBackgroundUpdateTimeWindow;

    public bool ShouldSchedule(TimeSpan time_past_due) =>
        _bgwork.ShouldScheduleBackgroundWork(time_past_due);
}
