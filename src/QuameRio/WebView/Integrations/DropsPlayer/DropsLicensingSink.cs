namespace QuameRio.WebView.Integrations.DropsPlayer;

/// <summary>Hands each playback event to the inner sink, then records it in the license
/// log: a "start" when a play begins, an "end" with the played and drop lengths when it
/// is released. It is a tap, not an actor; remove it and playback is unchanged.</summary>
public sealed class RecordingLicensingSink : IDropsPlaybackSink
{
    /// <summary>
    /// The inner sink may be null. Every call to it is guarded, so the log still records events
    /// when there is no inner sink.
    /// </summary>
    private readonly IDropsPlaybackSink _inner;
    public RecordingLicensingSink(IDropsPlaybackSink inner) => _inner = inner;

    public void PlaybackStarted(DropsPlay play)
    {
        // The inner sink sees the start before the log entry is written, so a throw from the inner
        // sink means that start is never recorded.
        _inner?.PlaybackStarted(play);
        var v = play?.variant;
        // A play with no variant is still logged, with empty track fields. The reporting sink
        // below skips such plays.
        DropsLicenseLog.Record(new DropsLicenseEvent("start", v?.collection, v?.mediaTrackId,
            v?.zalsabexTrackId, null, null, System.DateTime.UtcNow));
    }

    public void PlaybackEnded(DropsPlay play, double playedMs, double? dropMs, string why = null)
    {
        _inner?.PlaybackEnded(play, playedMs, dropMs, why);
        var v = play?.variant;
        DropsLicenseLog.Record(new DropsLicenseEvent("end", v?.collection, v?.mediaTrackId,
            v?.zalsabexTrackId, playedMs, dropMs, System.DateTime.UtcNow, why));
    }
}

public sealed class DropsLicensingSink : IDropsPlaybackSink
{
    private readonly IDropsLicensingReporter _reporter;

    public DropsLicensingSink(IDropsLicensingReporter reporter)
    {
        _reporter = reporter;
    }

    public void PlaybackStarted(DropsPlay play)
    {
        var v = play?.variant;
        // A play with no variant is never reported, at start or at end.
        if (v == null) return;
        _reporter?.PlaybackStarted(v.collection, v.mediaTrackId, v.zalsabexTrackId, v.collectionStated);
    }

    public void PlaybackEnded(DropsPlay play, double playedMs, double? dropMs, string why = null)
    {
        var v = play?.variant;
        if (v == null) return;
        var seconds = DropsLicensingAccounting.ReportableSeconds(playedMs);
        _reporter?.PlaybackEnded(v.zalsabexTrackId, seconds);
    }
}

public static class DropsLicensingAccounting
{
    public static long ReportableSeconds(double playedMs)
    {
        // NaN, zero and negative played times report 0. Anything else rounds up to whole seconds:
        // 1 ms gives 1, 1000 ms gives 1, and 1001 ms gives 2.
        if (double.IsNaN(playedMs) || playedMs <= 0) return 0;
        return (long)System.Math.Ceiling(playedMs / 1000.0);
    }
}
